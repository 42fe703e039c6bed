using System;
using Xunit;

namespace MineNo.Tests
{
    /// <summary>
    /// Boot loader records as the updater builds and reads them.
    /// </summary>
    public class HexRecordTests
    {
        [Fact]
        public void BuildsTheDisplayAndEraseRecords()
        {
            // The display record as SerialFlashReader builds it: start, end, then 00.
            intelHexRecord display = new intelHexRecord(recordTypes.DisplayDeviceData);
            foreach (char c in "0000007F00")
            {
                display.recordData.Enqueue(c);
            }

            intelHexRecord erase = new intelHexRecord(recordTypes.MiscellaneousWrite) { writeSubfunction = miscellaneousWriteSubfunctions.EraseBlock0 };

            Assert.Equal(":050000040000007F0078", display.AsString());
            Assert.Equal(intelHexRecordInfo.eraseFlash, erase.AsString());
        }

        [Fact]
        public void ReadsTheFieldsOfRecords()
        {
            const string data = ":10010000214601360121470136007EFE09D2190140";
            const string eraseSector = ":03000003081200E0";

            Assert.Equal(0x10, intelHexRecordInfo.Length(data));
            Assert.Equal(0x0100, intelHexRecordInfo.Address(data));
            Assert.False(intelHexRecordInfo.IsEraseSectorCommand(data));
            Assert.Equal(2, intelHexRecordInfo.SectorAddress(data));

            Assert.Equal(recordTypes.MiscellaneousWrite, intelHexRecordInfo.RecordType(eraseSector));
            Assert.Equal(miscellaneousWriteSubfunctions.EraseSector, intelHexRecordInfo.SubFunction(eraseSector));
            Assert.True(intelHexRecordInfo.IsEraseSectorCommand(eraseSector));
            // The sector's address is in the data: 0x1200 >> 7.
            Assert.Equal(0x24, intelHexRecordInfo.SectorAddress(eraseSector));
        }

        [Fact]
        public void RefusesACharacterThatIsNotAHexDigit()
        {
            Assert.Throws<ArgumentException>(() => hexConverter.ToByte(':'));
        }
    }
}
