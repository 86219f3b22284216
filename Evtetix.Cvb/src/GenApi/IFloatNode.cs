namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A floating point node.
    /// </summary>
    public interface IFloatNode : IValueNode
    {
    }
}
