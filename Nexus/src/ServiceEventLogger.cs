using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace Nexus
{
    /// <summary>
    /// Writes events to the windows event log 
    /// </summary>
    public sealed class ServiceEventLogger
    {
        /// <summary>
        /// Only static members are used, so no instances are made.
        /// </summary>
        private ServiceEventLogger() { }

        private static void ServiceInitialize()
        {
            try
            {
                // Checking or creating the source needs enough rights. A SecurityException here is
                // ignored and the write is still attempted.
                if (!EventLog.SourceExists("VM2 Logger"))
                {
                    EventLog.CreateEventSource("VM2 Logger", "VM2Logger");
                }
            }
            catch (System.Security.SecurityException) { }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg("ServiceEventLogger: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Writes a message to the Virtual Modular Server Service Log.  Automatically breaks into 16k chunks.
        /// </summary>
        /// <param name="log">String to write</param>
        [EnvironmentPermission(SecurityAction.LinkDemand, Unrestricted = true)]
        public static void WriteEntry(string log)
        {
            ServiceInitialize();

            //Make sure that each chunk is no greater than 16K
            try
            {
                using (EventLog el = new EventLog("VM2Logger", ".", "VM2 Logger"))
                {
                    // Each piece of at most 16384 characters becomes a separate entry, written in
                    // order.
                    System.Collections.Generic.List<string> logList = System.Linq.Enumerable.ToList(StringHelper.Split(log, 16384));
                    foreach (string item in logList)
                    {
                        el.WriteEntry(item);
                    }
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                // Only thread interruption reaches the caller. Security failures are dropped, and
                // other errors go to Diagnostic instead of being thrown.
                throw;
            }
            catch (System.Security.SecurityException) { }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg("ServiceEventLogger.WriteEntry: " + ex.Message, ex));
            }
        }

        /// <summary>
        /// Writes a message to the Virtual Modular Server Service Log.  Automatically breaks into 16k chunks.
        /// </summary>
        /// <param name="log">String to write</param>
        /// <param name="type">Event Log Entry Type</param>
        public static void WriteEntry(string log, EventLogEntryType type)
        {
            ServiceInitialize();

            //Make sure that each chunk is no greater than 16K
            try
            {
                using (EventLog el = new EventLog("VM2Logger", ".", "VM2 Logger"))
                {
                    System.Collections.Generic.List<string> logList = System.Linq.Enumerable.ToList(StringHelper.Split(log, 16384));
                    foreach (string item in logList)
                    {
                        // The same entry type is applied to every chunk.
                        el.WriteEntry(item, type);
                    }
                }
            }
            catch (System.Threading.ThreadInterruptedException)
            {
                throw;
            }
            catch (System.Security.SecurityException) { }
            catch (Exception ex)
            {
                Diagnostic.Send(new DiagnosticMsg("ServiceEventLogger.WriteEntry: " + ex.Message, ex));
            }
        }
    }
}
