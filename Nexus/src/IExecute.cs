namespace Nexus
{
    /// <summary>
	/// Defines a basic execute action.
	/// </summary>
	public interface IExecute
	{
        /// <summary>
        /// Executes the action.
        /// </summary>
        /// <param name="frame">The frame of data from which to read.</param>
        void Execute(Frame frame);
    }
}
