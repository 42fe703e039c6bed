/*
 * Builds one Intel HEX text record from a record type, a four-character address and a queue of hex
 * data characters. Every byte is handled as a high and low nibble pair: the static helpers split
 * and join nibble pairs, and hexConverter maps nibbles to and from characters. Length and
 * checksumByte recompute their values from the current fields on every call. AsString joins ':',
 * length, address, type, any miscellaneous-write subfunction, data and checksum in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MineNo
{
    public class intelHexRecord
    {
        #region Constructors
        /// <summary>
        /// Creates an empty record of the given record type.
        /// </summary>
        public intelHexRecord(recordTypes rt)
        {
            recordData = new Queue<char>();

            // checksumByte reads indexes 0 through 3, so a replacement address needs at least four
            // characters.
            address = new char[] { '0', '0', '0', '0' };

            recordType = rt;
        }
        #endregion

        #region Fields

        #endregion

        #region Properties

        /// <summary>
        /// A calculated property returning the length of the Intel Hex record data as a character array.
        /// </summary>
        public char[] Length
        {
            get
            {
                // Each data byte takes two characters, so six characters give a length of 3.
                byte length_byte = (byte)(recordData.Count() / 2);

                if (this.recordType == recordTypes.MiscellaneousWrite)
                {
                    // The subfunction nibbles are written ahead of the data, so they count toward
                    // the length. DoubleClock, for example, adds 4 / 2 = 2 bytes.
                    byte[] write_subfunction_byte_array = writeSubfunctionsToByteArray(this.writeSubfunction);

                    length_byte += (byte)(write_subfunction_byte_array.Length / 2);
                }

                // The length byte becomes two nibbles, and each nibble is mapped to one character
                // of the length field.
                char[] length = ByteToByteArray(length_byte).Select(b => hexConverter.ToChar(b)).ToArray();

                return length;
            }
        }

        /// <summary>
        /// The recordType property provides get and set accessors for an intel hex record's record type.
        /// </summary>
        public recordTypes recordType { get; set; }

        /// <summary>
        /// The address property provides get and set accessors for an Intel Hex record's address.
        /// </summary>
        public char[] address { get; set; }

        public Queue<char> recordData
        {
            get
            {
                return _recordData;
            }

            set
            {
                _recordData = value;
            }
        }

        private Queue<char> _recordData;

        /// <summary>
        /// Read only when recordType is MiscellaneousWrite.
        /// </summary>
        public miscellaneousWriteSubfunctions writeSubfunction { get; set; }
        #endregion

        #region Static operations
        /// <summary>
        /// Returns the type as a nibble pair with a zero high nibble. Only types 0 to 15 survive
        /// ByteArrayToByte, which keeps the low four bits of each element.
        /// </summary>
        public static byte[] recordTypesToByteArray(recordTypes rt)
        {
            byte[] byte_array = new byte[] { 0, (byte)rt };

            return byte_array;
        }

        /// <summary>
        /// Each element is a nibble, not a byte: { 0, 0x05, 0, 0x01 } stands for the bytes 0x05 and
        /// 0x01.
        /// </summary>
        public static byte[] writeSubfunctionsToByteArray(miscellaneousWriteSubfunctions sub)
        {
            switch (sub)
            {
                case miscellaneousWriteSubfunctions.DoubleClock:
                    return new byte[] { 0, 0x05, 0, 0x05 };
                case miscellaneousWriteSubfunctions.EraseBlock0:
                    return new byte[] { 0, 0x01 };
                case miscellaneousWriteSubfunctions.EraseSector:
                    return new byte[] { 0, 0x08 };
                case miscellaneousWriteSubfunctions.ProgramSecurityBit:
                    return new byte[] { 0, 0x05, 0, 0x01 };
                default:
                    return null;
            }
        }
        public static byte ByteArrayToByte(byte[] ba)
        {
            // Joins a high and a low nibble, so { 0xA, 0x3 } gives 0xA3.
            byte b = (byte)(((ba[0] & 0xF) << 4) + (ba[1] & 0xF));
            return b;
        }

        public static byte[] ByteToByteArray(byte b)
        {
            byte[] array = new byte[2];

            array[0] = (byte)((b & 0xF0) >> 4);
            array[1] = (byte)(b & 0x0F);

            return array;
        }

        public static byte CharPairToByte(char[] record_data)
        {
            // Only the first two characters are read, which is why the address is passed as two
            // separate pairs.
            byte[] tuple_byte_array = new byte[] { hexConverter.ToByte(record_data[0]), hexConverter.ToByte(record_data[1]) };

            return ByteArrayToByte(tuple_byte_array);
        }
        #endregion

        #region Operations
        /// <summary>
        /// Sums the length, address, type, subfunction and data bytes, then negates the sum mod
        /// 256. For length 01, address 0000, type 00 and data "10", the sum is 0x11 and the
        /// checksum is 0xEF, so the whole record adds to zero mod 256.
        /// </summary>
        public byte checksumByte()
        {
            byte checksum_byte = CharPairToByte(Length);
            checksum_byte += CharPairToByte(new char[] { address[0], address[1] });
            checksum_byte += CharPairToByte(new char[] { address[2], address[3] });
            checksum_byte += ByteArrayToByte(recordTypesToByteArray(recordType));

            if (recordType == recordTypes.MiscellaneousWrite)
            {
                byte[] write_subfunction_byte_array = writeSubfunctionsToByteArray(writeSubfunction);

                // Shifting each even-index nibble left by 4 and adding the odd one sums the pairs
                // as whole bytes. The byte cast keeps the low eight bits, which is all a mod-256
                // sum needs.
                checksum_byte += (byte)write_subfunction_byte_array.Select((bt, index) => index % 2 == 0 ? bt << 4 : bt).Sum();
            }

            // The same pairing applies to the data: the even-index character is the high nibble of
            // its byte.
            checksum_byte += (byte)recordData.AsParallel().Select((element, index) => (index % 2 == 0) ? hexConverter.ToByte(element) << 4 : hexConverter.ToByte(element)).Sum();

            checksum_byte = (byte)(-checksum_byte & 0xFF);

            return checksum_byte;
        }
        public string AsString()
        {
            StringBuilder sb = new StringBuilder(string.Empty);

            // ':' is the record start mark.
            sb.Append(':');
            sb.Append(Length);
            sb.Append(address);

            IEnumerable<char> record_type = recordTypesToByteArray(recordType).Select(b => hexConverter.ToChar(b));
            foreach (char c in record_type)
            {
                sb.Append(c);
            }

            if(recordType == recordTypes.MiscellaneousWrite)
            {
                IEnumerable<char> write_subfunction = writeSubfunctionsToByteArray(writeSubfunction).Select(bt => hexConverter.ToChar(bt));

                foreach(char ch in write_subfunction)
                {
                    sb.Append(ch);
                }
            }
            foreach (char c in recordData)
            {
                sb.Append(c);
            }

            // The checksum is recomputed here, so the text reflects the fields as they are now.
            IEnumerable<char> checksumBytes = ByteToByteArray(checksumByte()).Select(b => hexConverter.ToChar(b));

            foreach (char c in checksumBytes)
            {
                sb.Append(c);
            }

            string hex_record = sb.ToString();

            return hex_record;
        }
        #endregion
    }
}
