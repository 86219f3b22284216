namespace Evtetix.Cvb.GenApi
{
    /// <summary>
    /// A command node.
    /// </summary>
    public interface ICommandNode : IValueNode
    {
        /// <summary>
        /// Executes the command.
        /// </summary>
        void Execute();

        /// <summary>
        /// Gets whether the command has been executed.
        /// </summary>
        bool IsDone { get; }
    }
}
