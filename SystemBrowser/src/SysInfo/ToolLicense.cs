/*
 * Serializable pair of a tool name and its magic-number string. Both must be non-null and stay
 * fixed once constructed. License fills Name from an entry's tool ID.
 */
using System;
using System.Runtime.Serialization;

namespace SystemBrowser.SysInfo
{
  [DataContract(Namespace = "")]
  internal class ToolLicense
  {
    #region Constructor

    public ToolLicense(string name, string magicNumber)
    {
      Name = name ?? throw new ArgumentNullException(nameof(name));
      MagicNumber = magicNumber ?? throw new ArgumentNullException(nameof(magicNumber));
    }

    #endregion // Constructor

    #region Properties

    [DataMember]
    public string Name { get; private set; }

    [DataMember]
    public string MagicNumber { get; private set; }

    #endregion // Properties
  }
}
