using System;

namespace Nexus
{
    /// <summary>
    /// One temperature reading of one sensor.
    /// </summary>
    [Serializable]
    public class AM_TemperatureSensor
    {
        public short SensorNumber { get; set; }

        public short Temperature { get; set; }
    }
}
