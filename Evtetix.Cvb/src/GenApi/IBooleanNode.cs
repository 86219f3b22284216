namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A boolean node.
    /// </summary>
    public interface IBooleanNode : IValueNode
    {
    }
}
