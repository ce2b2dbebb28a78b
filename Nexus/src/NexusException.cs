/*
 * Defines the serializable base exception that ConfigException derives from. Its constructors
 * forward to System.Exception.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Nexus
{
    /// <summary>
    /// Base exception for other exceptions.
    /// </summary>
    [Serializable()]
    public class NexusException : System.Exception
    {
        public NexusException() : base() { }
        public NexusException(string message) : base(message) { }
        public NexusException(string message, System.Exception innerException) : base(message, innerException) { }
        protected NexusException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Requires the SerializationFormatter permission before serializing. The body adds no data
        /// beyond what the base class stores.
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
