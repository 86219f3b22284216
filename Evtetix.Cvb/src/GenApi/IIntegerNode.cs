namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// An integer node.
    /// </summary>
    public interface IIntegerNode : ISelectorNode
    {
    }
}
