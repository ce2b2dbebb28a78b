/*
 * Wraps a Win32 waitable timer so it can be waited on like any other WaitHandle. Each constructor
 * creates the kernel timer and stores its handle in WaitHandle.Handle. StartTimmer and
 * SetWaitableTimmer arm the timer, and CancelTimer stops it without changing whether it is
 * signaled.
 */
using System;
using System.Threading;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Utility
{
	public class WaitableTimerHandle : WaitHandle
	{
		/// <summary>
		/// Kept as a field because SetWaitableTimer takes the due time by reference.
		/// </summary>
		long _dueTime;
		[DllImport( "Kernel32.dll" )]
		static extern IntPtr CreateWaitableTimer(IntPtr timerAttributes, bool bManualReset, string timerName);
	
		[DllImport( "Kernel32.dll" )]
		static extern bool SetWaitableTimer ( IntPtr hTimer, ref long dueTime, int period, IntPtr pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine, bool fResume );
		[DllImport( "Kernel32.dll" )]
		static extern bool CancelWaitableTimer(IntPtr handle);
		
		
		public WaitableTimerHandle()
		{
			// Creates an unnamed auto-reset timer, where a signal releases one waiting thread and
			// then resets.
			this.Handle = CreateWaitableTimer(IntPtr.Zero, false, null);
		}
		public WaitableTimerHandle( bool bManualReset )
		{
			this.Handle = CreateWaitableTimer(IntPtr.Zero, bManualReset, null);
		}
		public WaitableTimerHandle(bool bManualReset, string name )
		{
			this.Handle = CreateWaitableTimer(IntPtr.Zero, bManualReset, name);
		}

		public bool StartTimmer( int period)
		{
			// A zero due time is an absolute time already past, so the first signal comes at once.
			_dueTime = 0;
			return SetWaitableTimer(Handle, ref _dueTime, period, IntPtr.Zero, IntPtr.Zero, false);
		}
		public bool CancelTimer ( )
		{
			return CancelWaitableTimer(Handle);
		}
		/// <summary>
		/// dueTime is in 100-nanosecond units, where negative values are relative to now and
		/// positive ones are an absolute UTC file time. period is in milliseconds, and zero signals
		/// only once.
		/// </summary>
		public bool SetWaitableTimmer( long dueTime, int period)
		{
			_dueTime = dueTime;
			return SetWaitableTimer(Handle, ref _dueTime, period, IntPtr.Zero, IntPtr.Zero, false);
		}
		


	}
}
