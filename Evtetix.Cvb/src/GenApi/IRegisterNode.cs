namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A node mapped to a register.
    /// </summary>
    public interface IRegisterNode : IValueNode
    {
    }
}
