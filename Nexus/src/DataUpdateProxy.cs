/*
 * A remotable object, passed by reference, that forwards SetValues to the shared
 * DataUpdate.Instance.
 */
using System;

namespace Nexus;

public class DataUpdateProxy : MarshalByRefObject, NexusClient.IDataUpdate
{
    #region public methods

    public void SetValues(int heatNo, string data)
    {
        DataUpdate.Instance.SetValues(heatNo, data);
    }

    #endregion
}
