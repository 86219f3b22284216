namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A command node.
    /// </summary>
    public interface ICommandNode : IValueNode
    {
    }
}
