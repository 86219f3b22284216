namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Represent information about an SDK license.
  /// </summary>
  public readonly struct LicenseInfo
  {
    /// <summary>
    /// The serial number of the license.
    /// </summary>
    public readonly int SerialNumber;

    /// <summary>
    /// Informs whether th license is a foundation license.
    /// </summary>
    public readonly bool IsFoundationLicense;

    internal LicenseInfo(int serialNumber, bool isFoundationLicense)
    {
      SerialNumber = serialNumber;
      IsFoundationLicense = isFoundationLicense;
    }

    public override string ToString()
    {
      // Foundation licenses get an "F" prefix. Example: serial 1234 gives "F1234", or otherwise
      // "1234".
      return (IsFoundationLicense ? "F" : "") + SerialNumber;
    }
  }

}
