/*
 * Defines a serializable NexusException subtype for invalid configuration settings, and each
 * constructor passes its arguments straight to the matching base constructor.
 */
using System;
namespace Nexus
{
    /// <summary>
    /// Used for errors where a configuration setting is invalid.
    /// </summary>
    [Serializable]
    public class ConfigException : NexusException
    {
        public ConfigException() { }
        public ConfigException(string message) : base(message) { }
        public ConfigException(string message, System.Exception innerException)
            : base(message, innerException) { }
        /// <summary>
        /// The runtime uses this protected constructor to rebuild the exception from
        /// SerializationInfo.
        /// </summary>
        protected ConfigException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context)
            : base(info, context) { }
    }
}
