namespace Evtetix.Cvb.Utilities
{
  /// <summary>
  /// Represent information about an SDK magic number.
  /// </summary>
  public readonly struct MagicNumberEntry
  {
    /// <summary>
    /// Name for the provider of this magic number
    /// </summary>
    public readonly string ProviderName;

    /// <summary>
    /// Identifier of the product for which this magic number applies
    /// </summary>
    public readonly string ToolID;

    /// <summary>
    /// Activation code (as a shorttag string)
    /// </summary>
    public readonly string MagicNumber;

    /// <summary>
    /// serial number of the product to which this magic number applies
    /// </summary>
    public readonly int SerialNumber;

    internal MagicNumberEntry(string provider, string id, string mn, int serial)
    {
      ProviderName = provider;
      ToolID = id;
      MagicNumber = mn;
      SerialNumber = serial;
    }

    public override string ToString()
    {
      // Example: provider "P" with code "X" gives "P=X".
      string result = ProviderName + "=" + MagicNumber;
      // A serial of zero is left out. A serial of 1234 gives "P=X for 1234".
      if (SerialNumber != 0)
        result += " for " + SerialNumber;
      return result;
    }
  }

}
