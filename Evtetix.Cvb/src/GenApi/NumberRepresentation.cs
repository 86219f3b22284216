namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// How the value of a numeric node should be shown (GenICam standard values).
    /// </summary>
    public enum NumberRepresentation
    {
        Linear = 0,
        Logarithmic = 1,
        Boolean = 2,
        PureNumber = 3,
        HexNumber = 4,
        IPV4Address = 5,
        MACAddress = 6
    }
}
