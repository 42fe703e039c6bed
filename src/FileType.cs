namespace MineNo
{
    /// <summary>
    /// Which flash file an error is about.
    /// </summary>
    public enum FileType
    {
        /// <summary>
        /// The power supply's own hex file.
        /// </summary>
        masterFlash,
        /// <summary>
        /// The slave board's hex file.
        /// </summary>
        slaveFlash
    }
}
