namespace MineNo
{
    using System;
    using System.Linq;

    public static class intelHexRecordInfo
    {
        public const ushort MaxRecordLength = 43;

        // The start code semicolon.
        public const ushort SemicolonIndex = 0;
        /// <summary>
        /// The record layout is ':' at index 0, LL at 1-2, AAAA at 3-6, TT at 7-8, and data from
        /// index 9.
        /// </summary>
        public const ushort SemicolonLength = 1;

        // One byte giving the number of data bytes in the record, referred to in this document as LL.
        public const ushort LengthIndex = SemicolonIndex + SemicolonLength;
        public const ushort LengthLength = 2;

        // Two bytes giving the offset of the first data byte represented by this record, referred to in this document as AAAA.
        public const ushort AddressIndex = LengthIndex + LengthLength;
        public const ushort AddressLength = 4;

        // One byte describing the record type, referred to in this document as TT
        public const ushort RecordTypeIndex = AddressIndex + AddressLength;
        public const ushort RecordTypeLength = 2;

        // Data checksum, referred to in this document as CC.
        // Dynamicly allocated size so Data and Checksum has no determined Length and Index.
        public const ushort DataIndex = RecordTypeIndex + RecordTypeLength;

        // ignored: Line Feed (and/or) Carriage Return characters.
        public const uint flashSize = 0x10000;
        /// <summary>
        /// There are 16 address bits, matching flashSize 0x10000.
        /// </summary>
        public const ushort flashAddressSize = 0x10;

        public const UInt16 flashSectors = 0x200;
        /// <summary>
        /// 0x10000 / 0x200 sectors = 0x80 bytes per sector. That gives the 9 sector bits and the
        /// &gt;&gt; 7 in AddressToSectorAddress.
        /// </summary>
        public const ushort flashSectorAddressSize = 0x09;

        /// <summary>
        /// This is the standard Intel HEX end-of-file record: no data, address 0, type 01 and
        /// checksum FF.
        /// </summary>
        public const string EOFRecord = ":00000001FF";
        public const string eraseFlash = ":0100000301FB";

        public static ushort Length(string hex_record)
        {
            // LL counts data bytes, so the data field spans 2 * LL characters. Non-hex text throws
            // FormatException.
            ushort length = UInt16.Parse(hex_record.Substring(LengthIndex, LengthLength), System.Globalization.NumberStyles.HexNumber);

            return length;
        }


        public static ushort Address(string hex_record)
        {
            var address_str = hex_record.Substring(AddressIndex, AddressLength);
            ushort address = UInt16.Parse(address_str, System.Globalization.NumberStyles.HexNumber);

            return address;
        }


        public static ushort SectorAddress(string hex_record)
        {
            // Erase sector's data is not in the record itself. The sector address is 4th bytes of the record.
            if(IsEraseSectorCommand(hex_record))
            {
                // The four characters at index 11 follow the sub-function byte at 9-10. They are
                // combined high nibble first and then shifted by 7: "1234" gives 0x1234 >> 7 =
                // 0x24.
                ushort address = (ushort)((hex_record.ToArray().Skip(11).Take(4).Select((elem, index) => hexConverter.ToByte(elem) << (3 - index) * 4)
                                                            .Sum()) >> 7);

                return address;
            }

            return AddressToSectorAddress(Address(hex_record));
        }


        public static ushort AddressToSectorAddress(ushort address)
        {
            // For example, address 0x0100 gives sector 2.
            ushort sector_address = (ushort)((address >> 7) & 0xffff);

            return sector_address;
        }


        public static recordTypes RecordType(string hex_record)
        {
            // The two TT characters are combined high nibble first, so "01" gives 1. An undefined
            // value still casts to recordTypes without an exception.
            int type = hex_record.ToArray().
                                Skip(RecordTypeIndex).Take(RecordTypeLength).
                                Select((elem, index) => hexConverter.ToByte(elem) << (1 - index) * 4).
                                Sum();

            return (recordTypes)type;
        }


        public static miscellaneousWriteSubfunctions SubFunction(string hex_record)
        {
            // The sub-function is the first data byte at index 9. It is read whatever the record
            // type is.
            int sub_function = hex_record.ToArray().Skip(SemicolonLength + LengthLength + AddressLength + RecordTypeLength)
                                                   .Take(2).Select((elem, index) => hexConverter.ToByte(elem) << (1 - index) * 4)
                                                   .Sum();

            return (miscellaneousWriteSubfunctions)sub_function;
        }


        public static bool IsEraseSectorCommand(string hex_record)
        {
            // Both tests always run, so the data characters are converted even when the record is
            // not a miscellaneous write.
            var commmand = RecordType(hex_record) == recordTypes.MiscellaneousWrite;
            var subfunction = SubFunction(hex_record) == miscellaneousWriteSubfunctions.EraseSector;

            return commmand && subfunction;
        }
    }
}
