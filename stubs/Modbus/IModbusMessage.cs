// Stand-in for the NModbus4 slave library, written for this project.

namespace Modbus.Message
{
    /// <summary>
    /// A request as the slave's request handlers see it.
    /// </summary>
    public interface IModbusMessage
    {
        /// <summary>
        /// The function code the slave will execute; a handler may change it.
        /// </summary>
        byte FunctionCode { get; set; }
    }
}
