/*
 * Gathers diagnostic facts about the machine and writes them as one indented XML report. A service
 * counts as working when its executable exists in the Windows System32 folder and a process with
 * the same base name is running. ExportFile collects these flags together with file versions under
 * the install path and data for every camera in the shared list. It also collects the environment
 * variables prefixed CVB or GENICAM, the network interfaces, camera keys from the registry and
 * licenses from SysInfo. The whole set is serialized with DataContractSerializer.
 */
using Microsoft.Win32;
using Evtetix.Cvb.Utilities;
using SystemBrowser.Cameras;
using SystemBrowser.Diagnostics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;

namespace SystemBrowser.SysInfo
{
  class Diagnostics
  {
    public ObservableCollection<CameraViewModel> Cameras { get; }
    public ObservableCollection<CameraViewModel> NotReachableCameras { get; }
    readonly SysInfo _sysInfo;
    /// <summary>
    /// Built from windir with a trailing backslash, so executable names can be appended directly.
    /// </summary>
    readonly string _sys32Dir = Environment.GetEnvironmentVariable("windir") + @"\System32\";    

    public Diagnostics(ObservableCollection<CameraViewModel> cameras, ObservableCollection<CameraViewModel> notReachableCams, SysInfo sysInfo)
    {
      Cameras = cameras;
      NotReachableCameras = notReachableCams;
      _sysInfo = sysInfo;
    }

    #region Services
    /// <summary>
    /// Each read checks the file and the process list again; nothing is cached.
    /// </summary>
    public bool SiGevSvc => ServiceCheck(_sys32Dir + "siGevSvc.exe");

    public bool CVMgmtSVC => ServiceCheck(_sys32Dir + "CVMgmtSvc.exe");

    public bool SILogSvc => ServiceCheck(_sys32Dir + "SILogSvc.exe");

    private bool ServiceCheck(string fullPath)
    {
      return (FileExists(fullPath) && IsProcessRunning(fullPath));
    }

    private bool IsProcessRunning(string FullPath)
    {
      // Only the base name is compared, so a process of that name started from any folder counts
      // as running.
      string processName = Path.GetFileNameWithoutExtension(FullPath).ToLower();
      Process[] processList = Process.GetProcessesByName(processName);
      return processList.Length > 0;
    }

    private bool FileExists(string FullPath)
    {
      return File.Exists(FullPath);
    }
    #endregion

    public void ExportFile(string path)
    {
      XmlWriterSettings settings = new XmlWriterSettings();
      settings.Indent = true;
      // Disposing the writer flushes and closes the file; XmlWriter.Create replaces any existing
      // file at the path.
      using (XmlWriter writer = XmlWriter.Create(path, settings))
      {
        DataContractSerializer serializer = new DataContractSerializer(typeof(ExportData));
        ExportData data = new ExportData()
        {
          FileVersions = GetAllFileVersions(),
          Cameras = Cameras.Select(cam => new SystemBrowser.Diagnostics.CameraData(cam.CameraProxy)).ToArray(),
          EnvironmentVariables = GetCvbEnvironmentVariables().ToEnvVariable(),
          NetworkInterfaces = _sysInfo.NetworkInterfaces.Select(nw => new SystemBrowser.Diagnostics.IPv4InterfaceData(nw)).ToArray(),
          Services = new SystemBrowser.Diagnostics.ServiceData[]
          {
            new SystemBrowser.Diagnostics.ServiceData("CVMgmtSVC", CVMgmtSVC),
            new SystemBrowser.Diagnostics.ServiceData("SiGevSvc", SiGevSvc),
            new SystemBrowser.Diagnostics.ServiceData("SILogSvc", SILogSvc),
          },
          CameraSuiteKeys = GetAllCameraSuiteKeys(),
          Licenses = _sysInfo.Licenses
        };
        serializer.WriteObject(writer, data);
      }
    }
        
    private CameraKey[] GetAllCameraSuiteKeys()
    {
      // With a null default, a missing key or value yields null and falls through to the empty
      // array. A string value gives one key, and a multi-string value gives one key per entry.
      var camsuite = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Common Vision Blox\Image Manager", @"Camera Suite", null);
      if (camsuite?.GetType() == typeof(string)) // Single Key
      {
        return new CameraKey[] { new CameraKey((string)camsuite) };
      }
      if (camsuite?.GetType() == typeof(string[])) // Multiple Keys                      
      {
        return ((string[])camsuite).Select(license => new CameraKey(license)).ToArray();
      }
      return new CameraKey[] { };
    }

    private FileVersion[] GetAllFileVersions()
    {
      // Each pattern is enumerated over the whole install tree. Any path containing "Tutorial",
      // matched case-sensitively, is dropped before its version is read.
      return new string[] { "*.exe", "*.opi", "*.dll", "*.ocx", "*.sys", "*.vin", "*.cvb" }
        .SelectMany(pattern => Directory.EnumerateFiles(SystemInfo.InstallPath, pattern, SearchOption.AllDirectories))
        .Where(path => path.Contains("Tutorial") == false) // Tutorial have no valid version information
        .Select(path => new FileVersion(path.MakeRelative(SystemInfo.InstallPath), path.GetFileVersion().ToString())) // Remove install path from path and add file version
        .ToArray();
    }

    private IDictionary<string,string> GetCvbEnvironmentVariables()
    {
      // The prefix match is case-sensitive, and each value is read again by name.
      return Environment.GetEnvironmentVariables().Keys.Cast<string>().Where(name => name.StartsWith("CVB") || name.StartsWith("GENICAM")).ToDictionary(variable => variable, variable => Environment.GetEnvironmentVariable(variable));        
    }
  }
}
