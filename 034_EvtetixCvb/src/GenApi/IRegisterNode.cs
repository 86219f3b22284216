namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A node mapped to a register.
    /// </summary>
    public interface IRegisterNode : IValueNode
    {
        /// <summary>
        /// Gets the address of the register.
        /// </summary>
        long Address { get; }

        /// <summary>
        /// Gets the length of the register in bytes.
        /// </summary>
        long Length { get; }
    }
}
