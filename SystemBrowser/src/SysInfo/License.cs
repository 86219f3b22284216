/*
 * Reads the installed licenses and tool magic numbers from the library and groups them. GetAll
 * fetches the magic-number entries first. It then builds one License per license record, giving
 * each the entries that share its serial number. Entries with serial number 0 are also collected
 * separately as tools not tied to a license.
 */
using System.Linq;
using System.Runtime.Serialization;
using Evtetix.Cvb;
using Evtetix.Cvb.Utilities;

namespace SystemBrowser.SysInfo
{
  [DataContract(Namespace = "")]
  internal class License
  {
    #region Static Methods

    public static SystemLicenses GetAll()
    {
      MagicNumberEntry[] magicNumbers = new MagicNumberEntry[0];
      // A CvbException while reading magic numbers is swallowed and leaves the array empty, so
      // licenses are still listed but with no tools.
      try
      {
        magicNumbers = SystemInfo.GetMagicNumberEntries();
      }
      catch (CvbException)
      {
      }

      License[] licenses = SystemInfo.GetLicenseInfo()
                                     .Select(info => new License(info, magicNumbers))
                                     .ToArray();
      ToolLicense[] unassocToolLicenses = magicNumbers.Where(mn => mn.SerialNumber == 0)
                                                      .Select(mn => new ToolLicense(mn.ToolID, mn.MagicNumber))
                                                      .ToArray();

      return new SystemLicenses(licenses, unassocToolLicenses);
    }

    #endregion // Static Methods

    #region Constructor

    private License(LicenseInfo license, MagicNumberEntry[] magicNumbers)
    {
      SerialNumber = license.SerialNumber;
      IsFoundation = license.IsFoundationLicense;
      // Matching is by equal serial number, so one entry can attach to only one license, while a
      // serial-0 license also gets the serial-0 entries.
      AssociatedMagicNumbers = magicNumbers.Where(mn => mn.SerialNumber == license.SerialNumber)
                                           .Select(mn => new ToolLicense(mn.ToolID, mn.MagicNumber))
                                           .ToArray();
    }

    #endregion // Constructor

    #region Properties

    [DataMember]
    public int SerialNumber { get; private set; }

    /// <summary>
    /// Serial 999 makes the view show All tools instead of a list. This property has no DataMember,
    /// so it is not serialized.
    /// </summary>
    public bool HasAllTools { get { return SerialNumber == 999; } }

    [DataMember]
    public bool IsFoundation { get; private set; }

    [DataMember]
    public ToolLicense[] AssociatedMagicNumbers { get; private set; }

    #endregion // Properties
  }
}
