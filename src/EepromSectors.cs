namespace MineNo
{
    /// <summary>
    /// The sectors of the power supply EEPROM; EepromInformation gives each one's address and size.
    /// </summary>
    public enum EepromSectors
    {
        UserBlock,
        ConfigurationBlock,
        CalibrationBlock,
        FactoryCalibrationBlock,
        ImmutableBlock,
        LanBlock
    }
}
