/*
 * Moves the old power supply EEPROM layout into the layout given by EepromInformation. Each block
 * is read through EepromReader from its old address. It is then copied one word higher into an
 * array of the new block size, given a checksum in word 0, and written back through EepromWriter
 * at its new address. RemapFlash reads and builds all three blocks it writes before the first
 * write. The same calibration block is written twice, to the calibration and factory calibration
 * addresses.
 */
using System;
using System.Windows;


namespace MineNo
{
    public class FlashRemapper_219 : FlashRemapper
    {
        /// <summary>
        /// Old-layout addresses and sizes. Each block is read as one word fewer than its size, so 8
        /// - 1 = 7 configuration words are read from 0x78 to 0x7E.
        /// </summary>
        private const ushort UserBlockSize = 21;

        private const ushort UserBlockStartAddress = 0x00;

        private const ushort ConfigurationStartAddress = 0x78;

        private const ushort ConfigurationSize = 8;

        private const ushort CalibrationStartAddress = 0x80;

        private const ushort CalibrationSize = 32;

        private const ushort ImmutableStartAddress = 0xf0;

        private const ushort ImmutableSize = 16;

        private const ushort LanStartAddress = 0x100;

        private const ushort LanSize = 49;

        /// <summary>
        /// Holds 4, the user block count from EepromInformation, which sets how many blocks
        /// GetNewUserBlock converts.
        /// </summary>
        private ushort UserBlockNumber = EepromInformation.UserBlockNumber();

        public FlashRemapper_219(xtrSerialPort serial_port)
        {
            Reader = new EepromReader(serial_port);

            Writer = new EepromWriter(serial_port);
        }

        /// <summary>
        /// An exception from any word write, after EepromWriter's read-back retries, stops the
        /// sequence and leaves the blocks already written in place.
        /// </summary>
        public void RemapFlash()
        {
            ushort[] immutable_block = GetNewImmutableBlock();
            ushort[] configuration_block = GetNewConfigurationBlock();
            ushort[] calibration_block = GetNewCalibrationBlock();

            Writer.WriteDataBlock(EepromInformation.GetAddress(EepromSectors.CalibrationBlock), calibration_block);
            Writer.WriteDataBlock(EepromInformation.GetAddress(EepromSectors.ImmutableBlock), immutable_block);
            Writer.WriteDataBlock(EepromInformation.GetAddress(EepromSectors.ConfigurationBlock), configuration_block);
            Writer.WriteDataBlock(EepromInformation.GetAddress(EepromSectors.FactoryCalibrationBlock), calibration_block);
        }

        /// <summary>
        /// Old user blocks sit back to back at multiples of 21. Block 2 starts at 2 * 21 = 42 and
        /// is read as 20 words, 42 to 61.
        /// </summary>
        private ushort[] GetUserBlock(ushort block_number)
        {
            ushort[] user_block = Reader.GetDataBlock((UInt16)(block_number * UserBlockSize), UserBlockSize -1);

            return user_block;
        }

        /// <summary>
        /// FactoryCalibrationBlock reads the same old calibration words as CalibrationBlock;
        /// block_number is used only for UserBlock.
        /// </summary>
        private ushort[] GetOldBlock(EepromSectors sector, ushort block_number = 0)
        {
            ushort[] old_block;

            switch (sector)
            {
                case EepromSectors.CalibrationBlock:
                    {
                        old_block = GetCalibrationBlock();

                        break;
                    }

                case EepromSectors.ConfigurationBlock:
                    {
                        old_block = GetConfigurationBlock();

                        break;
                    }

                case EepromSectors.FactoryCalibrationBlock:
                    {
                        old_block = GetCalibrationBlock();

                        break;
                    }

                case EepromSectors.ImmutableBlock:
                    {
                        old_block = GetImmutableBlock();

                        break;
                    }

                case EepromSectors.LanBlock:
                    {
                        old_block = GetLanBlock();

                        break;
                    }

                case EepromSectors.UserBlock:
                    {
                        old_block = GetUserBlock(block_number);

                        break;
                    }

                default:
                    {
                        throw new UnknownFlashSector("Unkown flash sector");
                    }
            }

            return old_block;
        }

        private ushort[] GetConfigurationBlock()
        {
            return Reader.GetDataBlock(ConfigurationStartAddress, ConfigurationSize - 1);
        }

        private ushort[] GetCalibrationBlock()
        {
            // Reads 32 - 1 = 31 words, 0x80 to 0x9E, which fill indices 1 to 31 of the 32-word new
            // calibration block exactly.
            return Reader.GetDataBlock(CalibrationStartAddress, CalibrationSize - 1);
        }

        private ushort[] GetImmutableBlock()
        {
            return Reader.GetDataBlock(ImmutableStartAddress, ImmutableSize - 1);
        }

        private ushort[] GetLanBlock()
        {
            return Reader.GetDataBlock(LanStartAddress, LanSize - 1);
        }

        /// <summary>
        /// Each result is a 64-word block with the 20 old words at 1 to 20. It gets fixed values at
        /// 21 to 28, and its checksum is taken after those values are set.
        /// </summary>
        private ushort[][] GetNewUserBlock()
        {
            ushort[][] user_block = AllocateNewUserBlock();

            for (ushort i = 0; i != UserBlockNumber; ++i)
            {
                user_block[i] = ConvertBlock(EepromSectors.UserBlock, i);

                user_block[i][21] = 0x00;
                user_block[i][22] = 0x00;
                user_block[i][23] = 0x00;
                user_block[i][24] = 0x00;
                user_block[i][25] = 0x3ccc;
                user_block[i][26] = 0xcccd;
                user_block[i][27] = 0x38d1;
                user_block[i][28] = 0xb717;

                user_block[i] = AddChecksumToBlock(user_block[i]);
            }

            return user_block;
        }

        private ushort[] GetNewConfigurationBlock()
        {
            ushort[] configuration_block = ConvertBlock(EepromSectors.ConfigurationBlock);

            // Word 10 is set before the checksum is taken, so it counts as zero in the sum.
            configuration_block[10] = 0x00;

            configuration_block = AddChecksumToBlock(configuration_block);

            return configuration_block;
        }

        private ushort[] GetNewCalibrationBlock()
        {
            ushort[] calibration_block = ConvertBlock(EepromSectors.CalibrationBlock);

            calibration_block = AddChecksumToBlock(calibration_block);

            return calibration_block;
        }

        private ushort[] GetNewImmutableBlock()
        {
            ushort[] immutable_block = ConvertBlock(EepromSectors.ImmutableBlock);

            immutable_block = AddChecksumToBlock(immutable_block);

            return immutable_block;
        }

        private ushort[] GetNewLanBlock()
        {
            ushort[] lan_block = ConvertBlock(EepromSectors.LanBlock);

            return lan_block;
        }

        /// <summary>
        /// Index 0 is left for the checksum, so old word k lands at new index k + 1. The 7 old
        /// configuration words go to 1 to 7 of a 16-word block, and 8 to 15 are zero. CopyTo throws
        /// if the old block plus one word is longer than the new size.
        /// </summary>
        private ushort[] ConvertBlock(EepromSectors sector, ushort block_number = 0)
        {
            ushort[] old_block = GetOldBlock(sector, block_number);

            ushort new_block_size = EepromInformation.GetSize(sector);

            ushort[] new_block = new UInt16[new_block_size];

            // Old word k lands at new index k + 1, leaving index 0 for the checksum; the zero-fill
            // starts after the last copied word.
            old_block.CopyTo(new_block, 1);

            // When the copy fills the block exactly, as with calibration (31 + 1 = 32), the loop
            // does not run.
            for (int i = old_block.Length + 1; i != EepromInformation.GetSize(sector); ++i)
            {
                new_block[i] = 0x0000;
            }

            return new_block;
        }

        /// <summary>
        /// The checksum is computed in place, so the array passed in is changed and also returned.
        /// Words 1 to the end are summed with 16-bit wraparound into word 0. For example, 0xFFFF
        /// and 0x0002 give 0x0001.
        /// </summary>
        public ushort[] AddChecksumToBlock(ushort[] old_block)
        {
            ushort checksum = ChecksumCalculator.GetChecksum(old_block, index: 1, length: (ushort)(old_block.Length - 1));

            old_block[0] = checksum;

            return old_block;
        }

        /// <summary>
        /// Builds one zeroed 64-word array for each of the 4 user blocks.
        /// </summary>
        private ushort[][] AllocateNewUserBlock()
        {
            ushort[][] user_block = new UInt16[EepromInformation.UserBlockNumber()][];

            for(ushort i = 0; i != EepromInformation.UserBlockNumber(); ++i)
            {
                user_block[i] = AllocateBlock(EepromInformation.GetSize(EepromSectors.UserBlock));
            }

            return user_block;
        }

        private ushort[] AllocateBlock(ushort length)
        {
            ushort[] allocated_block = new UInt16[length];

            Array.Clear(allocated_block, 0, length);

            return allocated_block;
        }

        private EepromReader Reader { get; set; }

        private EepromWriter Writer { get; set; }
    }
}
