/*
 * Command-line tool that lists, adds, exports and removes device bindings and links held in a
 * native registry database, and can check an XML file. Main normalizes the arguments and lets the
 * CommandLine parser fill an Options object. It then either validates one XML file, or opens the
 * shared _registry and runs each requested action in a fixed order. Device discovery is lazy and
 * cached in _devices, so listing and adding share one discovery pass. Batch actions check their
 * whole argument list first, then report failures per item and continue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evtetix.Cvb;
using Evtetix.Cvb.Driver;
using CommandLine;

namespace EditBindings
{
    class Program
    {
        /// <summary>
        /// Set in Main before any list, add, export or remove step runs. Those helpers read it
        /// without a null check, so they must not be called before OpenRegistry.
        /// </summary>
        private static Registry _registry;
        private static DiscoveryInformation[] _devices = null;

        /// <summary>
        /// Discovers devices on first use and caches the array, so a run that both lists devices
        /// and adds several bindings discovers only once. An empty result is cached too, while a
        /// throwing discovery leaves the field null and is retried on the next access.
        /// </summary>
        private static DiscoveryInformation[] Devices {
            get {
                if (_devices == null) {
                    _devices = GetDevices();
                }
                return _devices;
            }
        }
        /// <summary>
        /// Returns the help switch if no arguments are given and adds the list switches implied by --allbindings and --alllinks.
        /// </summary>
        private static string[] PrepareArgs(string[] args)
        {
            if (args == null || args.Length == 0)
                return new string[] { "--help" };
            else
            {
                // Example: ["--allbindings"] becomes ["--allbindings", "-b"]. If -b or
                // --listbindings is already present nothing is appended, so the switch is never
                // duplicated.
                if (args.Contains("--allbindings") && !args.Contains("--listbindings") && !args.Contains("-b"))
                    args = args.Append("-b").ToArray();
                if (args.Contains("--alllinks") && !args.Contains("--listlinks") && !args.Contains("-l"))
                    args = args.Append("-l").ToArray();
                return args;
            }
        }

        static void Main(string[] args)
        {
            args = PrepareArgs(args);
            // Parser.Default writes help or parse errors itself, and the WithParsed callback runs
            // only when parsing succeeds.
            var parser = Parser.Default.ParseArguments<Options>(args);
            parser.WithParsed<Options>(o =>
            {
                try
                {
                    // XML validation is exclusive: it returns before the registry is opened, so
                    // any other switches given with it are ignored.
                    if (o.XMLToValidate != null)
                    {
                        ValidateXML(o.XMLToValidate);
                        return;
                    }
                    _registry = OpenRegistry();

                    // Steps run in this order whatever the argument order, so listings show the
                    // state before any adds, exports or removals in the same run.
                    if (o.ListDevices)
                        ListDevices();

                    if (o.ListBindings)
                        ListBindings(o.ListAllBindings);

                    if (o.ListLinks)
                        ListLinks(o.ListAllLinks);

                    if (o.BindingsToAdd != null && o.BindingsToAdd.Count() > 0)
                        AddBindings(o.BindingsToAdd);

                    if (o.LinksToAdd != null && o.LinksToAdd.Count() > 0)
                        AddLinks(o.LinksToAdd);

                    if (o.BindingsToExport != null && o.BindingsToExport.Count() > 0)
                        ExportBindings(o.BindingsToExport);

                    if (o.LinksToExport != null && o.LinksToExport.Count() > 0)
                        ExportLinks(o.LinksToExport);

                    if (o.BindingsToRemove != null && o.BindingsToRemove.Count() > 0)
                        RemoveBindings(o.BindingsToRemove);

                    if (o.LinksToRemove != null && o.LinksToRemove.Count() > 0)
                        RemoveLinks(o.LinksToRemove);
                } catch(Exception e) 
                {
                    // An exception escaping any step lands here, stops all later steps and is
                    // reported only by its message.
                    Console.WriteLine(e.Message);
                }
            });
        }

        private static Registry OpenRegistry()
        {
            try
            {
                return new Registry();
            }
            catch
            {
                // The constructor's own exception is replaced by one carrying the registry's last
                // error text.
                throw new Exception("Error opening registry: " + Registry.GetLastError());
            }
        }

        private static DiscoveryInformation[] GetDevices()
        {
            Console.WriteLine("Getting devices...");
            // The result is turned into an array so Devices can be counted and enumerated several
            // times without discovering again.
            return DeviceFactory.Discover(DiscoverFlags.IgnoreVins).ToArray();
        }

        private static void ListBindings(bool all)
        {
            IEnumerable<Binding> bindings = _registry.Bindings;
            // Unless all entries are requested, only those whose TLModule is ModuleType.device are
            // kept.
            if (!all)
                bindings = bindings.Where(b => b.TLModule == ModuleType.device);
            // Count() walks the collection once and the foreach walks it again, each time
            // re-reading entries through the index-based enumerator.
            if (bindings.Count() == 0)
                Console.WriteLine("No bindings configured / found");
            else
            {
                Console.WriteLine("Available bindings:");
                Console.WriteLine();
                foreach (var binding in bindings)
                {
                    Console.WriteLine(binding);
                    Console.WriteLine();
                }
            }
        }

        private static void ListLinks(bool all)
        {
            IEnumerable<Link> links = _registry.Links;
            // Same filtering rule as ListBindings: without --alllinks only device-module links are
            // listed.
            if (!all)
                links = links.Where(l => l.TLModule == ModuleType.device);
            if (links.Count() == 0)
                Console.WriteLine("No links configured / found");
            else
            {
                Console.WriteLine("Available links:");
                Console.WriteLine();
                foreach (var link in links)
                {
                    Console.WriteLine(link);
                    Console.WriteLine();
                }
            }
        }


        private static void ListDevices()
        {
            if (Devices.Length == 0)
            {
                Console.WriteLine("No devices found");
                return;
            }
            // Devices are grouped by interface driver type and by transport layer type. A device
            // matching none of these three tests is not printed, and one matching more than one is
            // printed in each matching group.
            var filterDevices = Devices.Where(d => d[DiscoveryProperties.InterfaceDriverType] == "FILTER").ToArray();
            var socketDevices = Devices.Where(d => d[DiscoveryProperties.InterfaceDriverType] == "SOCKET").ToArray();
            var usbDevices = Devices.Where(d => d[DiscoveryProperties.InterfaceTLType] == "U3V").ToArray();
            if (filterDevices.Length > 0)
            {
                Console.WriteLine("### Filter Driver ###");
                Console.WriteLine();
                PrintDevices(filterDevices);
            }
            if (socketDevices.Length > 0)
            {
                Console.WriteLine();
                Console.WriteLine("### Socket Driver ###");
                Console.WriteLine();
                PrintDevices(socketDevices);
            }
            if (usbDevices.Length > 0)
            {
                Console.WriteLine();
                Console.WriteLine("### USB Devices ###");
                Console.WriteLine();
                PrintDevices(usbDevices);
            }
        }
        private static void PrintDevices(DiscoveryInformation[] devices)
        {
            // Numbering restarts at 0 in each group, so "Device #0" is a position within the
            // printed group, not an index into Devices.
            for (int i = 0; i < devices.Length; i++)
            {
                Console.WriteLine($"Device #{i}:");
                var device = devices[i];
                // The IP property is optional and replaced by "None" when absent; the other
                // properties are read through the indexer directly.
                if (!device.TryGetProperty(DiscoveryProperties.DeviceIP, out string ipAddress))
                    ipAddress = "None";
                Console.WriteLine("Vendor:         " + device[DiscoveryProperties.DeviceVendor] + 
                Environment.NewLine + "Model:          "+ device[DiscoveryProperties.DeviceModel] + 
                Environment.NewLine + "Username:       " + device[DiscoveryProperties.DeviceUsername] + 
                Environment.NewLine + "Serial number:  " + device[DiscoveryProperties.DeviceSerialNumber] + 
                Environment.NewLine + "IP Address:     " + ipAddress +
                Environment.NewLine + "ID:             " + device[DiscoveryProperties.DeviceTransportLayerID]);
                Console.WriteLine();
            }
        }

        private static void ValidateXML(string xml)
        {
            try
            {
                // Validate throws ArgumentNullException for a null path and FileNotFoundException
                // for a missing file, and the first two handlers turn these into specific
                // messages. Any load failure falls through to the general handler.
                XMLValidator.Validate(xml);
                Console.WriteLine("The given XML file is valid!");
            }
            catch (ArgumentNullException e)
            {
                Console.WriteLine($"Please provide a xml file  ({e.Message})");
            }
            catch (System.IO.FileNotFoundException e)
            {
                Console.WriteLine($"Couldn't find requested xml file ({e.Message})");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error validating XML: " + e.Message);
            }
        }

        private static void AddBindings(IEnumerable<string> bindingsToAdd)
        {
            // The arguments are a flat list read as pairs of serial number and XML path. An odd
            // count rejects the whole batch before anything is added; for example ["A", "a.xml",
            // "B"] has count 3 and adds nothing.
            var count = bindingsToAdd.Count();
            if (count == 0)
                throw new ArgumentException("No bindings given to add");
            if (count % 2 != 0)
                throw new ArgumentException("Incorrect number of arguments given for adding bindings. No bindings added.");
            for (int i = 0; i < count; i+=2)
            {
                // Each pair runs in its own try, so a failing pair is reported and the remaining
                // pairs are still processed.
                try
                {
                    AddBinding(bindingsToAdd.ElementAt(i), bindingsToAdd.ElementAt(i+1));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error adding binding: " + e.Message);
                }
            }
        }

        private static void AddBinding(string deviceSerial, string file)
        {
            Console.WriteLine("Trying to bind " + file + " to device with serial " + deviceSerial);
            DiscoveryInformation discoveryInformation;
            try
            {
                // Matching is an exact string comparison on the serial number. First throws
                // InvalidOperationException when nothing matches, which is rethrown as an
                // ArgumentException with a readable message.
                discoveryInformation = Devices.First(d => d[DiscoveryProperties.DeviceSerialNumber] == deviceSerial);
            }
            catch (InvalidOperationException)
            {
                throw new ArgumentException("No device with serial number " + deviceSerial + " found");
            }
            
            File f;
            // The literal path "linked" takes the file from this device's best existing link
            // instead of loading an XML file from disk.
            if (file == "linked")
                f = GetLinkedFile(discoveryInformation);
            else
                f = _registry.GetFileFromPath(file);

            _registry.Bindings.Add(discoveryInformation, f);
            Console.WriteLine("Successfully bound device with serial " + deviceSerial + " with " + file);
        }

        private static void AddLinks(IEnumerable<string> linksToAdd)
        {
            // Same pair layout and all-or-nothing count check as AddBindings, applied to links.
            var count = linksToAdd.Count();
            if (count == 0)
                throw new ArgumentException("No links given to add");
            if (count % 2 != 0)
                throw new ArgumentException("Incorrect number of arguments given for adding links. No links added.");
            for (int i = 0; i < count; i+=2)
            {
                try
                {
                    AddLink(linksToAdd.ElementAt(i), linksToAdd.ElementAt(i+1));
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error adding link: " + e.Message);
                }
            }
        }

        private static File GetLinkedFile(DiscoveryInformation device)
        {
            var vendor = device[DiscoveryProperties.DeviceVendor];
            var model = device[DiscoveryProperties.DeviceModel];
            // Reading the version string opens the device, so this step can fail for a device that
            // is discovered but cannot be opened.
            var version = Registry.GetDeviceVersionString(device);
            // Among links whose vendor, model and version string all equal the device's, the file
            // with the strictly highest Version wins. For example, matching files at 1.0.0 and
            // 1.2.0 give 1.2.0. Because the comparison is strict and starts from 0.0.0, a file
            // whose version is 0.0.0 is never picked.
            Version highestVersion = new Version(0, 0, 0);
            File highestFile = null;
            foreach (var link in _registry.Links)
            {
                if (link.DeviceVendor == vendor && link.DeviceModel == model && link.DeviceVersion == version && link.File.Version > highestVersion)
                {
                    highestFile = link.File;
                    highestVersion = highestFile.Version;
                }
            }
            // No matching link leaves highestFile null, which becomes an exception that
            // AddBindings reports for this pair.
            if (highestFile == null)
                throw new Exception("No linked file found for device with serial number " + device[DiscoveryProperties.DeviceSerialNumber]);
            return highestFile;

        }

        private static void AddLink(string deviceSerial, string file)
        {
            DiscoveryInformation discoveryInformation;

            Console.WriteLine("Trying to link " + file + " to device with serial " + deviceSerial);
            try
            {
                discoveryInformation = Devices.First(d => d[DiscoveryProperties.DeviceSerialNumber] == deviceSerial);
            }
            catch (System.InvalidOperationException)
            {
                throw new ArgumentException("No device with serial number " + deviceSerial + " found");
            }
            // Unlike AddBinding there is no "linked" shortcut: the file argument always goes
            // through GetFileFromPath, which demands a .xml path.
            _registry.Links.Add(discoveryInformation, _registry.GetFileFromPath(file));
            Console.WriteLine("Successfully linked device with serial " + deviceSerial + " with " + file);
        }

        private static void RemoveBindings(IEnumerable<int> bindingsToRemove)
        {
            // The bindings are copied into an array first because the live collection re-reads
            // Count and indexes on every step. Deleting entries while walking it directly could
            // shift later entries out of reach of the loop.
            foreach (var binding in _registry.Bindings.ToArray())
            {
                // Ids not present in the registry are silently ignored, and a repeated id has no
                // extra effect since each entry is checked once.
                if (bindingsToRemove.Contains(binding.ID))
                {
                    try
                    {
                        var result = CVRegistryLib.CVRBindingDelete(binding.Handle);
                        // A negative native result becomes an exception with the registry's last
                        // error text. It is caught just below, so the remaining ids are still
                        // tried.
                        if (result < 0)
                            throw CvbException.FromCvbResult(result, Registry.GetLastError());
                        Console.WriteLine($"Successfully removed binding with id {binding.ID}"); 
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine($"Error removing binding with id {binding.ID}: {e.Message}");
                    }
                }
            }
        }
        private static void RemoveLinks(IEnumerable<int> linksToRemove)
        {
            // Same snapshot-then-delete pattern as RemoveBindings, using the link delete call.
            foreach (var link in _registry.Links.ToArray())
            {
                if (linksToRemove.Contains(link.ID))
                {
                    try
                    {
                        var result = CVRegistryLib.CVRLinkDelete(link.Handle);
                        if (result < 0)
                            throw CvbException.FromCvbResult(result, Registry.GetLastError());
                        Console.WriteLine($"Successfully removed link with id {link.ID}"); 
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine($"Error removing link with id {link.ID}: {e.Message}");
                    }
                }
            }
        }

        private static void ExportBindings(IEnumerable<string> bindingsToExport)
        {
            // Read as pairs of id and output path, for example ["1", "out1.xml", "2", "out2.xml"];
            // an odd count rejects the whole batch.
            var count = bindingsToExport.Count();
            if (count == 0)
                throw new ArgumentException("No xml files given to export");
            if (count % 2 != 0)
                throw new ArgumentException("Incorrect number of arguments given for exporting xmls.");
            for (int i = 0; i < count; i+=2)
            {
                try
                {
                    // A non-numeric id fails only its own pair, and the error message reprints the
                    // raw id and path strings.
                    if (!int.TryParse(bindingsToExport.ElementAt(i), out int id))
                        throw new ArgumentException("Given id is not a number");
                    ExportBinding(id, bindingsToExport.ElementAt(i+1));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error exporting xml from binding with id {bindingsToExport.ElementAt(i)} to \"{bindingsToExport.ElementAt(i+1)}\": " + e.Message);
                }
            }
        }

        private static void ExportBinding(int id, string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path", "Path is empty");
            var binding = _registry.Bindings.FirstOrDefault(b => b.ID == id);
            if (binding == null)
                throw new ArgumentException($"No binding with id {id} found");
            // The bound file is copied from its registry path to the target, overwriting any
            // existing file there.
            System.IO.File.Copy(binding.File.FilePath, path, true);
            Console.WriteLine("Successfully exported xml file to " + path);
        }

        private static void ExportLinks(IEnumerable<string> linksToExport)
        {
            var count = linksToExport.Count();
            if (count == 0)
                throw new ArgumentException("No xml files given to export");
            if (count % 2 != 0)
                throw new ArgumentException("Incorrect number of arguments given for exporting xmls.");
            for (int i = 0; i < count; i+=2)
            {
                try
                {
                    if (!int.TryParse(linksToExport.ElementAt(i), out int id))
                        throw new ArgumentException("Given id is not a number");
                    ExportLink(id, linksToExport.ElementAt(i+1));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Error exporting xml from link with id {linksToExport.ElementAt(i)} to {linksToExport.ElementAt(i+1)}: " + e.Message);
                }
            }
        }

        private static void ExportLink(int id, string path)
        {
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("path", "Path is empty");
            // Mirrors ExportBinding but searches the link collection.
            var link = _registry.Links.FirstOrDefault(b => b.ID == id);
            if (link == null)
                throw new ArgumentException($"No link with id {id} found");
            System.IO.File.Copy(link.File.FilePath, path, true);
            Console.WriteLine("Successfully exported xml file to " + path);
        }
    }
}
