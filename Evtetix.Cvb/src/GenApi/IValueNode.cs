namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A node with a single value.
    /// </summary>
    public interface IValueNode : INode
    {
    }
}
