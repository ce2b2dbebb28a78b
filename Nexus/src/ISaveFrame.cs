using System.Collections;

namespace Nexus
{
    /// <summary>
    /// Defines the methods to save a frame.
    /// </summary>
    public interface ISaveFrame
    {
        /// <summary>
        /// Returns an arraylist of the IDs of the variables.
        ///  Used to determine if a variable is enabled in the frame.
        /// </summary>
        /// <returns>An arraylist of the IDs of the variables.</returns>
        ArrayList VarArray();

        /// <summary>
        /// Gets the name of the stored procedure configured for the frame.
        /// </summary>
        /// <returns>The name of the stored procedure.</returns>
        string GetSPName();

        /// <summary>
        /// Gets the <see cref="FrameType"/>.
        /// </summary>
        FrameType GetFrameType();
    }
}
