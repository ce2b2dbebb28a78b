/*
 * Deserializes bytes received through IRelayServer and forwards only Table frames to
 * MessageManager.Send.
 */
using System;
using MessageCore;
using ModuleRelay;

namespace Nexus
{
	public class RelayAccessServer : MarshalByRefObject, IRelayServer
	{
		public void Send(byte[] message)
		{
			FrameBase frame = FrameHandler.Unserialize(message);

			if (frame is Table)
				MessageManager.Send((Table) frame);
		}
    }
}
