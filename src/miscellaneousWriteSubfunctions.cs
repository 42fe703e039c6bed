namespace MineNo
{
    /// <summary>
    /// The sub-functions of a MiscellaneousWrite record, sent as its first data byte.
    /// </summary>
    public enum miscellaneousWriteSubfunctions
    {
        /// <summary>
        /// Erases block 0 (":0100000301FB").
        /// </summary>
        EraseBlock0 = 0x01,
        /// <summary>
        /// Programs the security bit (bytes 05 01).
        /// </summary>
        ProgramSecurityBit = 0x05,
        /// <summary>
        /// Sets the double clock bit (bytes 05 05).
        /// </summary>
        DoubleClock = 0x06,
        /// <summary>
        /// Erases the sector whose address follows the sub-function byte.
        /// </summary>
        EraseSector = 0x08
    }
}
