namespace Nexus
{
    /// <summary>
    /// Defines a frame saver.
    /// </summary>
    /// <remarks>
    /// A frame saver should be able to store FrameContainer objects.
    /// </remarks>
    public interface IFrameSaver
    {
        /// <summary>
        /// Initializes the component.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Saves a FrameContainer object to storage.
        /// </summary>
        void Save(FrameContainer frameContainer);

        /// <summary>
        /// Starts the component.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the component.
        /// </summary>
        void Stop();
    }
}
