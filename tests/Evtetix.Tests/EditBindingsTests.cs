/*
 * Runs the EditBindings console program in-process by calling its non-public static Main through
 * reflection, collects what it writes to the console, and checks the messages for device listing,
 * bindings, links, exports, error cases and XML validation. Each test instance gets a fresh
 * temporary folder, and the constructor points the CVREGISTRY_DIR environment variable at a db
 * folder inside it, so every test starts with an empty registry. Dispose deletes the folder again.
 * The environment variable is process-wide, so these tests share the SimCam collection and are not
 * run in parallel with DeviceTests.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Evtetix.Tests
{
    /// <summary>
    /// Runs EditBindings' Main with its switches against the registry and camera stand-ins, in a
    /// registry folder of the test's own.
    /// </summary>
    [Collection("SimCam")]
    public class EditBindingsTests : IDisposable
    {
        /// <summary>
        /// Looked up once for the whole class; if the EditBindings assembly or its Program type
        /// cannot be found, the class's static initialisation fails and so do all its tests.
        /// </summary>
        private static readonly MethodInfo Main = Assembly.Load("EditBindings")
            .GetType("EditBindings.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>
        /// Five levels up from the test output folder; the stubs folder and SimCam.vin are located
        /// from here.
        /// </summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(
            AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", ".."));

        private static readonly string SimCamXml = Path.Combine(Root, "stubs", "native", "SimCam.xml");

        /// <summary>
        /// A Guid in format N gives 32 hex digits without dashes; xunit creates a new instance for
        /// each test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "evtetix-registry-" + Guid.NewGuid().ToString("N"));

        public EditBindingsTests() { Environment.SetEnvironmentVariable("CVREGISTRY_DIR", Path.Combine(_dir, "db")); Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>
        /// Standard output and standard error go into the same StringWriter, so the returned text
        /// holds both normal and error messages. The finally block restores both writers even if
        /// Main throws, which Invoke reports as a TargetInvocationException.
        /// </summary>
        private static string Run(params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            var output = new StringWriter();
            Console.SetOut(output);
            Console.SetError(output);
            // The string array is wrapped in an object array so that Invoke passes it as Main's
            // single parameter instead of treating its items as separate arguments.
            try { Main.Invoke(null, new object[] { args }); }
            finally { Console.SetOut(oldOut); Console.SetError(oldError); }
            return output.ToString();
        }

        [Fact]
        public void NoArgumentsPrintsHelp()
        {
            // Parser.Default keeps the error writer of its first use, so help is read from a process.
            var start = new System.Diagnostics.ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EditBindings.exe") + "\"")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Both streams are read to the end before WaitForExit.
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                Assert.Contains("--listdevices", output);
            }
        }

        [Fact]
        public void ListsTheSimulatedCamera()
        {
            string output = Run("--listdevices");
            Assert.Contains("### Socket Driver ###", output);
            Assert.Contains("SIM00001", output);
        }

        [Fact]
        public void BindingIsAddedListedExportedAndRemoved()
        {
            Assert.Contains("No bindings configured", Run("--listbindings"));
            // Arguments are given as serial number and file path joined by a comma.
            Assert.Contains("Successfully bound", Run("--addbinding", "SIM00001," + SimCamXml));
            string listed = Run("--allbindings");
            // In a fresh registry the first binding gets id 0, and the later export and remove
            // calls rely on that id.
            Assert.Contains("Binding ID:  0", listed);
            Assert.Contains("SIM00001", listed);
            string exported = Path.Combine(_dir, "binding.xml");
            Assert.Contains("Successfully exported", Run("--exportbindingxml", "0," + exported));
            // The exported XML must match the source file byte for byte.
            Assert.Equal(File.ReadAllBytes(SimCamXml), File.ReadAllBytes(exported));
            Assert.Contains("Successfully removed binding with id 0", Run("--removebinding", "0"));
            Assert.Contains("No bindings configured", Run("--listbindings"));
        }

        [Fact]
        public void LinkIsAddedExportedAndFeedsALinkedBinding()
        {
            // The word linked in place of a file path uses a link for the serial number; before
            // any link exists the binding fails.
            Assert.Contains("No linked file found", Run("--addbinding", "SIM00001,linked"));
            Assert.Contains("Successfully linked", Run("--addlink", "SIM00001," + SimCamXml));
            Assert.Contains("Link ID:     0", Run("--alllinks"));
            string exported = Path.Combine(_dir, "link.xml");
            Assert.Contains("Successfully exported", Run("--exportlinkxml", "0," + exported));
            Assert.Equal(File.ReadAllBytes(SimCamXml), File.ReadAllBytes(exported));
            // The same call that failed at the start now succeeds, because a link for SIM00001 now
            // exists.
            Assert.Contains("Successfully bound", Run("--addbinding", "SIM00001,linked"));
            Assert.Contains("Successfully removed link with id 0", Run("--removelink", "0"));
            Assert.Contains("No links configured", Run("--listlinks"));
        }

        [Fact]
        public void UnknownIdsDevicesAndFilesGiveTheProgramsMessages()
        {
            // Id 9 is never created in this registry, serial NOSUCH matches no device, and
            // missing.xml is never written.
            Assert.Contains("No binding with id 9 found", Run("--exportbindingxml", "9," + Path.Combine(_dir, "x.xml")));
            Assert.Contains("No device with serial number NOSUCH found", Run("--addlink", "NOSUCH," + SimCamXml));
            Assert.Contains("Error adding binding", Run("--addbinding", "SIM00001," + Path.Combine(_dir, "missing.xml")));
        }

        [Fact]
        public void ValidatesGoodAndMalformedXml()
        {
            Assert.Contains("The given XML file is valid!", Run("--validate", SimCamXml));
            string bad = Path.Combine(_dir, "bad.xml");
            // The XML has opening tags that are never closed, so it is not well formed.
            File.WriteAllText(bad, "<RegisterDescription><Integer Name=\"A\">");
            Assert.Contains("Error validating XML", Run("--validate", bad));
            Assert.Contains("Couldn't find requested xml file", Run("--validate", Path.Combine(_dir, "missing.xml")));
        }
    }
}
