namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An entry of an enumeration node.
    /// </summary>
    public interface IEnumEntryNode : IValueNode
    {
    }
}
