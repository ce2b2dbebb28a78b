/*
 * Contract that takes an ExecuteEventHandler at initialization, returns a Frame from CloneFrame
 * and exposes a plain EventHandler.
 */
using System;

namespace Nexus
{
	public interface IFrameArrange
	{
        void Initialize(ExecuteEventHandler handler);Frame CloneFrame();
        EventHandler Handler { get; }
    }
}
