/*
 * Gives remoting clients the frame string held by Server.Instance.
 */
using System;

namespace Nexus
{
    public class RemoteObject : MarshalByRefObject, IRemoteObject
    {
        public string GetFrame()
        {
            return Server.Instance.GetFrameString();
        }
    }
}
