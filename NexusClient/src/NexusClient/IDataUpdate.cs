/*
 * Contract for the remote object that UpdateProxy reaches at the DataUpdate endpoint.
 */
namespace NexusClient
{
    public interface IDataUpdate
    {
        void SetValues(int heatNo, string data);
	}
}
