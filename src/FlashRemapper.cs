namespace MineNo
{
    /// <summary>
    /// Base of the classes that move an old firmware's EEPROM contents to the EepromInformation
    /// layout.
    /// </summary>
    public abstract class FlashRemapper
    {
    }
}
