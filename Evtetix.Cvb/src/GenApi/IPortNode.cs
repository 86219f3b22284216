namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A port node giving raw access to device memory.
    /// </summary>
    public interface IPortNode : INode
    {
    }
}
