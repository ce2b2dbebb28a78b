/*
 * Client-side contract: set a server address, then send heat values and get a status string.
 */
namespace NexusClient
{
    public interface IUpdateProxy
    {
        void Config(string IPAddress, short port);
        string SetValues(int heatNo, string data);
    }
}
