namespace Nexus
{
	/// <summary>
    /// IRemoteObject
    /// This interface defines the Remote Methods and Properties that will be accessed from the 
    /// client code. 
	/// </summary>
    public interface IRemoteObject
	{
        /// <summary>
        /// Called through a remoting proxy, so each call can cross the network.
        /// </summary>
        string GetFrame();
    }
}
