using System;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Evtetix.Cvb.Driver;
using Evtetix.Cvb.Properties;
using Evtetix.Cvb.Runtime.InteropServices;

namespace Evtetix.Cvb.Utilities
{
  public static class SystemInfo
  {
    #region Constants

    private const int ErrorStringLengthMax = 1024;

    /// <summary>
    /// Reported when a failure is forced but no native error was recorded.
    /// </summary>
    private const int UnknownError = -2147483647;

    #endregion

    #region Fields

    /// <summary>
    /// Serializes the refresh-then-enumerate sequences, so index-based reads see the list that the
    /// refresh produced.
    /// </summary>
    internal static readonly object LockAnchor = new object();

    #endregion

    #region Licensing

    /// <summary>
    /// Gets the SDK licenses.
    /// </summary>
    /// <returns>Array of license information. If no license is available, the array will be empty.</returns>
    public static LicenseInfo[] GetLicenseInfo()
    {
      var result = new System.Collections.Generic.List<LicenseInfo>();
      lock (LockAnchor)
      {
        // The native license list is refreshed before it is counted.
        int error = ImgLib.UpdateLicenses();
        if (error < 0)
        {
          throw CvbException.FromCvbResult(error,
            string.Format(Messages.EntityInaccessible, "License Information"));
        }
        int count = ImgLib.GetLicenseCount();
        for (int i = 0; i < count; i++)
        {
          int serialNumber;
          bool flags;
          // Any single failing entry aborts the whole call; no partial array is returned.
          error = ImgLib.GetLicenseInfoEx(i, out serialNumber, out flags);
          if (error < 0)
          {
            throw CvbException.FromCvbResult(error,
              string.Format(Messages.EntityInaccessible, "License Information"));
          }
          result.Add(new LicenseInfo(serialNumber, flags));
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// Waits the for a license becoming available.
    /// </summary>
    /// <param name="timeout">Maximum time to wait for a license to become accessible</param>
    public static WaitStatus WaitForLicense(TimeSpan timeout)
    {
      // Uses wall-clock time. The do-while queries at least once, even for a zero or negative
      // timeout.
      var startTime = DateTime.Now;

      do
      {
        try
        {
          var licenses = GetLicenseInfo();
          if (licenses.Length > 0)
          {
            return WaitStatus.Ok;
          }
        }
        catch // intentionally no exception details to avoid issues when polling for stuff when not available
        {
          // Sleeps only after a failed query; an empty result is polled again at once.
          Thread.Sleep(1);
        }
      } while (DateTime.Now - startTime <= timeout);

      return WaitStatus.Timeout;
    }


    /// <summary>
    /// Returns a task that will complete when a license becomes available or the timeout occured.
    /// </summary>
    /// <param name="timeout">Maximum time to wait for a license to become accessible</param>
    /// <returns>Task<see cref="WaitStatus"/>.</returns>
    public static Task<WaitStatus> WaitForLicenseAsync(TimeSpan timeout)
    {
      // Blocks a scheduler thread for up to the timeout while polling.
      var task = new Task<WaitStatus>(() => WaitForLicense(timeout));
      task.Start();
      return task;
    }

    #endregion

    #region Magic number

    /// <summary>
    /// Returns all available magic numbers.
    /// </summary>
    /// <returns>Array of magic numbers. If no magic numbers has been set, the array will be empty.</returns>
    public static MagicNumberEntry[] GetMagicNumberEntries()
    {
      var result = new System.Collections.Generic.List<MagicNumberEntry>();
      lock (LockAnchor)
      {
        int error = ImgLib.UpdateLicensesDeep();
        if (error < 0)
        {
          throw CvbException.FromCvbResult(error,
            string.Format(Messages.EntityInaccessible, "Magic Number Collection"));
        }
        int numberOfEntries = ImgLib.GetMagicNumberCount();
        for (int i = 0; i < numberOfEntries; i++)
        {
          var provider = new StringBuilder();
          var id = new StringBuilder();
          var magicNumber = new StringBuilder();
          IntPtr providerSize = IntPtr.Zero;
          IntPtr idSize = IntPtr.Zero;
          IntPtr magicNumberSize = IntPtr.Zero;
          int serialNumber;
          // The first call runs with empty builders to learn the required sizes. An entry that
          // fails here is skipped rather than aborting the call.
          error = ImgLib.GetMagicNumber(new IntPtr(i), provider, ref providerSize, id, ref idSize, magicNumber,
            ref magicNumberSize, out serialNumber);
          if (error < 0)
            continue;
          // The builders are sized from the reported lengths before the second call fills them.
          provider.Capacity = providerSize.ToInt32();
          id.Capacity = idSize.ToInt32();
          magicNumber.Capacity = magicNumberSize.ToInt32();
          ImgLib.GetMagicNumber(new IntPtr(i), provider, ref providerSize, id, ref idSize, magicNumber,
            ref magicNumberSize, out serialNumber);
          result.Add(new MagicNumberEntry(provider.ToString(), id.ToString(), magicNumber.ToString(), serialNumber));
        }
      }
      return result.ToArray();
    }

    #endregion

    #region CVB Information

    /// <summary>
    /// Queries the version of the Common Vision Blox installation.
    /// </summary>
    public static Version Version
    {
      get
      {
        // The version string must fit into 32 characters and parse as a Version.
        var sb = new StringBuilder(32);

        bool result = UtilitiesLib.GetCVBVersion(sb, (IntPtr)sb.Capacity);

        if (!result)
        {
          throw new IOException(
            string.Format(Messages.EntityInaccessible, "CVB version information"));
        }

        try
        {
          return new Version(sb.ToString());
        }
        catch (Exception ex)
        {
          // A parse failure is rethrown as FormatException, carrying the parse message.
          throw new FormatException(ex.Message);
        }

      }
    }

    /// <summary>
    /// Gets the CVB installation path.
    /// </summary>
    public static string InstallPath
    {
      get
      {
        // Buffer of 260 characters for the directory query. A null or empty result throws
        // IOException.
        const int bufferSize = 260;

        String result = StringUtilities.GetUnmanagedString(new[] {
          new StringUtilities.StringQueryFixedLength<bool>(
            (s, size) => UtilitiesLib.GetCVBDirectoryW(s, new IntPtr(size))),
          new StringUtilities.StringQueryFixedLength<bool>(
            (s, size) => UtilitiesLib.GetCVBDirectory(s, new IntPtr(size))) },
          bufferSize, (x => x));

        if (string.IsNullOrEmpty(result))
        {
          throw new IOException(
            string.Format(Messages.EntityInaccessible, "CVB path"));
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the CVB data path.
    /// </summary>
    public static string DataPath
    {
      get
      {
        const int bufferSize = 260;

        String result = StringUtilities.GetUnmanagedString(new[] {
          new StringUtilities.StringQueryFixedLength<bool>(
            (s, size) => UtilitiesLib.GetCVBDataDirectoryW(s, new IntPtr(size))),
          new StringUtilities.StringQueryFixedLength<bool>(
            (s, size) => UtilitiesLib.GetCVBDataDirectory(s, new IntPtr(size))) },
          bufferSize, (x => x));

        if (string.IsNullOrEmpty(result))
        {
          throw new IOException(
            string.Format(Messages.EntityInaccessible, "CVB path"));
        }

        return result;
      }
    }

    /// <summary>
    /// Gets or sets the default timeout. 
    /// </summary>
    /// <exception cref="UnauthorizedAccessException">
    /// The account does not have write permission.
    /// </exception>
    public static UsTimeSpan DefaultTimeout
    {
      get
      {
        // When the native read fails, the getter falls back to 10000 ms.
        int milliseconds;
        // Default is 10 s
        return UtilitiesLib.GetDefaultTimeout(out milliseconds)
                 ? UsTimeSpan.FromMilliseconds(milliseconds)
                 : UsTimeSpan.FromMilliseconds(10000);
      }
      set
      {
        // Only members of the Administrators role may change the timeout.
        var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
        if (!principal.IsInRole(WindowsBuiltInRole.Administrator))
          throw new UnauthorizedAccessException();

        // The cast truncates to whole milliseconds. Example: 1.9 ms is stored as 1.
        if (!UtilitiesLib.SetDefaultTimeout((int)value.TotalMilliseconds))
        {
          throw new IOException(
            string.Format(Messages.EntityInaccessible, "default timeout"));
        }
      }
    }

    /// <summary>
    /// List of camera file formats.
    /// </summary>
    public static string DeviceFileLoadFormatFilter
    {
      get
      {
        return Properties.Resources.DeviceFileFilter;
      }
    }

    /// <summary>
    /// List of image file formats.
    /// </summary>
    public static string ImageFileLoadFormatFilter
    {
      get
      {
        // get CVB image formats
        var sb = new StringBuilder(FileLib.GetCompleteFormatStringLength() + 1);
        // The builder holds the reported length plus one for the terminator.
        FileLib.GetCompleteFormatString(sb, sb.MaxCapacity, '|');
        // The fixed bmp and mio prefix keeps the string non-empty, so the trailing-bar loop can
        // always read the last character.
        var formatsString = String.Format(
          "Windows Bitmap (*.bmp)|*.bmp|Common Vision Blox Image Object (*.mio)|*.mio|{0}",
          sb);

        // remove last character if it is a '|'
        while (formatsString[formatsString.Length - 1] == '|')
        {
          formatsString = formatsString.Substring(0, formatsString.Length - 1);
        }

        // remove emulation filter if there is one
        int iEmu = formatsString.IndexOf(@"CVB Emulator");
        int cEmu = formatsString.IndexOf(@"|*.emu|");
        if (iEmu > -1 && cEmu > -1)
        {
          // The removal runs from the description start through the seven characters of "|*.emu|".
          // Example: "…|CVB Emulator (*.emu)|*.emu|TIFF…" becomes "…|TIFF…".
          formatsString = formatsString.Remove(iEmu, cEmu - iEmu + 7);
          // Removes the emulator pattern from any combined pattern list as well.
          formatsString = formatsString.Replace(@";*.emu", string.Empty);
        }

        // remove video formats (NOT supported by built-in .NET control)
        formatsString = formatsString.Replace(@";*.vin", string.Empty);

        return formatsString;
      }
    }
    
    /// <summary>
    /// List of image file formats.
    /// </summary>
    public static string ImageFileSaveFormatFilter
    {
      get
      {
        var sb = new StringBuilder(FileLib.GetSaveFormatStringLength() + 1);
        FileLib.GetSaveFormatString(sb, sb.MaxCapacity, '|');
        var formatsString = String.Format(
          "Windows Bitmap (*.bmp)|*.bmp|Common Vision Blox Image Object (*.mio)|*.mio|{0}",
          sb);

        // remove last character if it is a '|'
        while (formatsString[formatsString.Length - 1] == '|')
        {
          formatsString = formatsString.Substring(0, formatsString.Length - 1);
        }
        return formatsString;
      }
    }

    /// <summary>
    /// Gets the number of errors which are logged in the log file of the GenICam driver. 
    /// </summary>
    internal static long LoggedErrors
    {
      get
      {
        return ImgLib.GetCVBErrorCount().ToInt64();
      }
    }

    internal static string GetLastErrorMessage()
    {
      // Returns an empty string when no error is recorded.
      return GetLastError()?.Message ?? string.Empty;
    }

    internal static System.Exception GetLastError()
    {
      long lastErrorSize;
      // The first call asks only for the message size; the second fills a builder of that size.
      if (CVCoreLib.GetLastError(out int errorValue, IntPtr.Zero, out lastErrorSize) >= 0)
        // error was recorded
      {
        var name = new StringBuilder((int)lastErrorSize);
        // A recorded error is returned only when its value is negative; otherwise the method
        // returns null.
        if (CVCoreLib.GetLastError(out errorValue, name, ref lastErrorSize) >= 0 && errorValue < 0)
          // now we have a error message
        {
          return CvbException.FromCvbResult(errorValue, name.ToString());
        }
      }
      return null;
    }

    /// <summary>
    /// With force, this always throws. Without force, it returns silently when nothing is recorded.
    /// </summary>
    public static void ThrowLastError(bool force = true)
    {
      var exception = GetLastError();
      if (exception != null)
      {
        throw exception;
      }
      if (force)
      {
        throw CvbException.FromCvbResult(UnknownError);
      }
    }
    #endregion
  }
}
