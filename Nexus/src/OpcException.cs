using System;
using System.Runtime.Serialization;

namespace Nexus
{
    /// <summary>
    /// A OPC Nexus exception class.
    /// </summary>
    [Serializable]
    public class OpcException:NexusException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:OpcException"/> class.
        /// </summary>
        public OpcException() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:OpcException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public OpcException(string message):base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:OpcException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public OpcException(string message, Exception innerException):base(message, innerException) {}

        /// <summary>
        /// Initializes a new instance of the <see cref="T:OpcException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected OpcException(SerializationInfo info, StreamingContext context):base(info, context) { }
    }
}
