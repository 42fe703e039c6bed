using System;
using System.Threading.Tasks;
using MineNo.Stubs;
using Xunit;

namespace MineNo.Tests
{
    /// <summary>
    /// The serial jobs against the device stand-in.
    /// </summary>
    public class SerialTests
    {
        private readonly DeviceStandIn device = new DeviceStandIn();

        private xtrSerialPort openPort()
        {
            xtrSerialPort port = new xtrSerialPort(device.PortName, 9600);
            port.Open();

            return port;
        }

        [Fact]
        public void RemapMovesEveryOldWordUpOneAndAddsTheChecksum()
        {
            for (int i = 0; i != 0x100; ++i)
            {
                device.Eeprom[i] = (ushort)(0x1000 + i);
            }

            using (xtrSerialPort port = openPort())
            {
                new FlashRemapper_219(port).RemapFlash();
            }

            // Each sector: the old start, the number of old words, the new sector.
            var sectors = new[]
            {
                (0x80, 31, EepromSectors.CalibrationBlock),
                (0x80, 31, EepromSectors.FactoryCalibrationBlock),
                (0xF0, 15, EepromSectors.ImmutableBlock),
                (0x78, 7, EepromSectors.ConfigurationBlock)
            };

            foreach (var (oldStart, oldWords, sector) in sectors)
            {
                ushort start = EepromInformation.GetAddress(sector);
                ushort size = EepromInformation.GetSize(sector);
                ushort[] block = new ushort[size];
                Array.Copy(device.Eeprom, start, block, 0, size);

                for (int k = 0; k != oldWords; ++k)
                {
                    Assert.Equal(0x1000 + oldStart + k, block[k + 1]);
                }

                Assert.Equal(ChecksumCalculator.GetChecksum(block, 1, (ushort)(size - 1)), block[0]);
            }

            Assert.Equal(0, device.Eeprom[EepromInformation.GetAddress(EepromSectors.ConfigurationBlock) + 10]);
        }

        [Fact(Timeout = 60000)]
        public async Task EepromReadsWholeRepliesAndFailsOnAWordItCannotReadOrWrite()
        {
            device.Eeprom[0x10] = 0x1234;

            using (xtrSerialPort port = openPort())
            {
                // Each reply ends in "\r\n"; the "\n" of one must not begin the next.
                Assert.Equal("0x10= #h1234", port.sendSCPICommand("DIAG:MEM:READ #h0010"));
                Assert.Equal("0x10= #h1234", port.sendSCPICommand("DIAG:MEM:READ #h0010"));
                Assert.Throws<UnableToReadEepromData>(() => new EepromReader(port).GetWordAt(0x400));

                device.WriteProtected = true;
                await Assert.ThrowsAsync<SerialPortMaxRetriesException>(() => Task.Run(() => new EepromWriter(port).WriteWordAt(0x10, 0)));
            }
        }

        [Fact]
        public void TransmitCommandProgramsARecordAndRefusesABadChecksum()
        {
            using (xtrSerialPort port = openPort())
            {
                port.transmitCommand(":0301000012345660");

                Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, device.Flash[0x100..0x103]);
                Assert.Throws<SerialPortImproperDeviceResponseException>(() => port.transmitCommand(":0301000012345661"));
            }
        }

        [Fact]
        public void SlaveBoardTakesTheSequenceAndGivesUpOnABadRecord()
        {
            using (JALVOVEXSerialPort port = new JALVOVEXSerialPort(device.PortName, 19200))
            {
                port.Open();

                // As FlashLoader.programSlave and processSlaveFile run it.
                port.Write("SYST01:UPGRADE\r");
                port.sendMessageCharacterByCharacter("#01vers\r");
                port.ReadTo("\x0C");
                port.sendAndWaitForAck("#01erase\r", "#01erase\r\n!");
                port.sendAndWaitForAck("@01:0301000012345660\n\r", "@01:0301000012345660\r\n +\r\n");
                port.sendAndWaitForAck("@01:00000001FF\n\r", "@01:00000001FF\r\n");

                Assert.Throws<SerialPortMaxRetriesException>(() => port.sendAndWaitForAck("@01:0301000012345661\n\r", "@01:0301000012345661\r\n +\r\n"));
            }
        }
    }
}
