/*
 * Forwards heat data to a remote IDataUpdate object over a .NET Remoting TCP channel, and turns
 * any call failure into a status string instead of throwing.
 */
using System;
using Nexus;

namespace NexusClient
{
    public class UpdateProxy : IUpdateProxy
    {
        private IDataUpdate _dataUpdate;

        public UpdateProxy()
        {
            // Make sure the communications channel is initiated when UpdateProxy is instantiated.
            ChannelSingleton.Instance.Load();
        }

        // IUpdateProxy Methods

        public void Config(string IPAddress, short port)
        {
            string uri = "tcp://" + IPAddress + ":" + port.ToString() + "/DataUpdate";
            _dataUpdate = (IDataUpdate)Activator.GetObject(Type.GetType("NexusClient.IDataUpdate"), uri);
        }

        public string SetValues(int heatNo, string data)
        {
            string result;
            try
            {
                // If Config was never called, _dataUpdate is null, and the resulting exception is
                // returned as an "Error: " string.
                _dataUpdate.SetValues(heatNo, data);
                result = "Ok";
            }
            catch (Exception exc)
            {
                result = "Error: " + exc.Message;
            }
            return result;
        }
    }
}
