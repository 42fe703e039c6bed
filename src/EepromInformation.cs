namespace MineNo
{
    /// <summary>
    /// Represents information about the power supply EEPROM memory.
    /// </summary>
    public static class EepromInformation
    {
        #region Constants
        /// <summary>
        /// The start address of user block.
        /// </summary>
        private const ushort UserBlockStartAddress = 0;
        /// <summary>
        /// The start address of configuration block.
        /// </summary>
        private const ushort ConfigurationBlockStartAddress = 0x100;
        /// <summary>
        /// The start address of calibration block.
        /// </summary>
        private const ushort CalibrationBlockStartAddress = 0x110;
        /// <summary>
        /// The start address of factory calibration block.
        /// </summary>
        private const ushort FactoryCalibrationBlockStartAddress = 0x300;
        /// <summary>
        /// The start address of immutable block.
        /// </summary>
        private const ushort ImmutableBlockStartAddress = 0x320;
        /// <summary>
        /// The start address of LAN block.
        /// </summary>
        private const ushort LanBlockStartAddress = 0x160;
        /// <summary>
        /// The lenght of user block in WORDs.
        /// </summary>
        private const ushort UserBlockSize = 0x40;
        /// <summary>
        /// The user blocks count.
        /// </summary>
        private const ushort UserBlocks = 4;
        /// <summary>
        /// The lenght of configuration block in WORDs.
        /// </summary>
        private const ushort ConfigurationBlockSize = 0x10;
        /// <summary>
        /// The lenght of calibration block in WORDs.
        /// </summary>
        private const ushort CalibrationBlockSize = 0x20;
        /// <summary>
        /// The lenght of factory calibration block in WORDs.
        /// </summary>
        private const ushort FactoryCalibrationBlockSize = 0x20;
        /// <summary>
        /// The lenght of immutable block in WORDs.
        /// </summary>
        private const ushort ImmutableBlockSize = 0x20;
        /// <summary>
        /// The lenght of LAN block in WORDs.
        /// </summary>
        private const ushort LanBlockSize = 0x40;
        #endregion
        #region EepromSector properties getters
        /// <summary>
        /// Gets address for particular sector.
        /// </summary>
        /// <param name="sector">The required sector.</param>
        /// <returns>Address for required sector.</returns>
        public static ushort GetAddress(EepromSectors sector)
        {
            ushort address;

            // Addresses are in words. User blocks take 4 x 0x40 = 0x100 words, ending exactly at
            // configuration (0x100). Calibration is 0x110-0x12F, LAN 0x160-0x19F, factory
            // calibration 0x300-0x31F and immutable 0x320-0x33F.
            switch (sector)
            {
                case EepromSectors.CalibrationBlock:
                    {
                        address = CalibrationBlockStartAddress;

                        break;
                    }

                case EepromSectors.ConfigurationBlock:
                    {
                        address = ConfigurationBlockStartAddress;

                        break;
                    }

                case EepromSectors.FactoryCalibrationBlock:
                    {
                        address = FactoryCalibrationBlockStartAddress;

                        break;
                    }

                case EepromSectors.ImmutableBlock:
                    {
                        address = ImmutableBlockStartAddress;

                        break;
                    }

                case EepromSectors.LanBlock:
                    {
                        address = LanBlockStartAddress;

                        break;
                    }

                // This is the start of the first of the UserBlockNumber() user blocks only.
                case EepromSectors.UserBlock:
                    {
                        address = UserBlockStartAddress;

                        break;
                    }

                // Any sector value without a case here throws rather than returning a default
                // address.
                default:
                    {
                        throw new UnknownFlashSector("Unkown flash sector");
                    }
            }
            
            return address;
        }


        /// <summary>
        /// Gets size for particular sector.
        /// </summary>
        /// <param name="sector">The required sector.</param>
        /// <returns>Size for required sector.</returns>
        public static ushort GetSize(EepromSectors sector)
        {
            ushort size;

            // Sizes are word counts and include word 0. Once a block is remapped, word 0 holds the
            // checksum of the words after it.
            switch (sector)
            {
                case EepromSectors.CalibrationBlock:
                    {
                        size = CalibrationBlockSize;

                        break;
                    }

                case EepromSectors.ConfigurationBlock:
                    {
                        size = ConfigurationBlockSize;

                        break;
                    }

                case EepromSectors.FactoryCalibrationBlock:
                    {
                        size = FactoryCalibrationBlockSize;

                        break;
                    }

                case EepromSectors.ImmutableBlock:
                    {
                        size = ImmutableBlockSize;

                        break;
                    }

                case EepromSectors.LanBlock:
                    {
                        size = LanBlockSize;

                        break;
                    }

                case EepromSectors.UserBlock:
                    {
                        size = UserBlockSize;

                        break;
                    }

                // This must list the same sectors as GetAddress, so that an address and its size
                // come from the same layout.
                default:
                    {
                        throw new UnknownFlashSector("Unkown flash sector");
                    }
            }

            return size;
        }


        /// <summary>
        /// Gets a count of user block.
        /// </summary>
        /// <returns>Value of user blocks count.</returns>
        public static ushort UserBlockNumber()
        {
            // The count is shared by the remapper, which converts this many user blocks.
            return UserBlocks;
        }
        #endregion
    }
}
