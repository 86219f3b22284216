namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A string node.
    /// </summary>
    public interface IStringNode : IValueNode
    {
    }
}
