/*
 * Holds the result of License.GetAll as a serializable pair: the licenses, and the magic-number
 * entries not tied to any serial number.
 */
using System;
using System.Runtime.Serialization;

namespace SystemBrowser.SysInfo
{
  [DataContract(Namespace = "")]
  internal class SystemLicenses
  {
    #region Constructor

    /// <summary>
    /// Both arrays must be non-null, but empty arrays are accepted.
    /// </summary>
    public SystemLicenses(License[] licenses, ToolLicense[] unassociatedMagicNumbers)
    {
      Licenses = licenses ?? throw new ArgumentNullException(nameof(licenses));
      UnassociatedMagicNumbers = unassociatedMagicNumbers ?? throw new ArgumentNullException(nameof(unassociatedMagicNumbers));
    }

    #endregion // Constructor

    #region Properties

    [DataMember]
    public License[] Licenses { get; private set; }

    [DataMember]
    public ToolLicense[] UnassociatedMagicNumbers { get; private set; }

    #endregion // Properties
  }
}
