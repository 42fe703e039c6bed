namespace MineNo
{
    /// <summary>
    /// The boot loader's Intel HEX record types. Each value is sent as the record's TT byte.
    /// </summary>
    public enum recordTypes
    {
        /// <summary>
        /// Type 03: a write whose first data byte is a miscellaneousWriteSubfunctions value.
        /// </summary>
        MiscellaneousWrite = 0x03,
        /// <summary>
        /// Type 04: the device answers with its flash from the start to the end address.
        /// </summary>
        DisplayDeviceData = 0x04
    }
}
