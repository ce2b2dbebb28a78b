namespace Nexus
{
    /// <summary>
    /// One run of holding registers read by <see cref="ModBusReader"/>. A struct, because callers
    /// allocate an array and fill each element's fields in place.
    /// </summary>
    public struct ModBusBlock
    {
        /// <summary>
        /// Size of the block in bytes (callers assign DriverModel.InBinarySize); an odd size reads
        /// one more register and drops its last byte.
        /// </summary>
        public ushort Length { get; set; }

        /// <summary>
        /// Protocol address of the first register, sent as is (0-based, as the Modbus TCP
        /// "reference number").
        /// </summary>
        public uint Reference { get; set; }
    }
}
