namespace Nexus
{
	/// <summary>
	/// IClient
    /// This interface defines the methods and properites that can be accessed by the client.
	/// </summary>
    public interface IClient
    {
        /// <summary>
        /// Call before Read; Read throws until a server address has been set.
        /// </summary>
        void Config (string IPAddress, short port);
        string Read();
        string GetLastErrorMsg { get; }

    }
}
