using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;


namespace MineNo
{
    /// <summary>
    /// Represents methods to read data from the EEPROM.
    /// </summary>
    public class EepromReader
    {
        #region Constants
        private const UInt16 FlashSize = 1024;

        /// <summary>
        /// The "read memory" command name.
        /// </summary>
        private const string ReadCommand = "DIAG:MEM:READ";
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EepromReader"/> class.
        /// </summary>
        /// <param name="serialPort">The serial port.</param>
        public EepromReader(xtrSerialPort serialPort)
        {
            SerialPort = serialPort;
        }
        #endregion
        #region Methods
        #region Public
        /// <summary>
        /// Gets a EEPROM data block.
        /// </summary>
        /// <param name="block_start_address">A start address of data block.</param>
        /// <param name="block_length">A length of data block.</param>
        /// <returns>A ushort array, filled with data block of message WORDs.</returns>
        public ushort[] GetDataBlock(ushort block_start_address, ushort block_length)
        {
            // A length of 0 returns an empty array without any serial traffic.
            ushort[] data_block = new UInt16[block_length];

            ushort address = block_start_address;

            // Each word is a separate command and reply, so reading time grows linearly with
            // block_length. The ushort address wraps after 0xFFFF.
            for (ushort i = 0; i != block_length; ++i)
            {
                data_block[i] = GetWordAt(address);

                ++address;
            }

            return data_block;
        }
        /// <summary>
        /// Reads one WORD from the EEPROM memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>
        /// A content of required WORD.
        /// </returns>
        /// <exception cref="MineNo.UnableToReadEepromData" />
        public ushort GetWordAt(ushort address)
        {
            // The reply must contain "0x", two hex digits, "= #h" and four hex digits. Other text
            // around it is ignored, and only the first match is used. The echoed address is
            // matched but not compared with the requested one.
            Regex match_exp = new Regex(@"0x[0-9a-fA-F]{2}= #h(?<hex_data>[0-9a-fA-F]{4})");

            String result = SerialPort.sendSCPICommand(FormReadCommand(address));

            Match match_result = match_exp.Match(result);

            if (!match_result.Success)
            {
                // A reply without the pattern ends the read. Callers such as
                // EepromWriter.WriteWordAt get this exception instead of a value.
                throw new UnableToReadEepromData("Unable to read power supply EEPROM");
            }

            // Exactly four hex digits always fit in a ushort, so this parse cannot overflow.
            return UInt16.Parse(match_result.Groups["hex_data"].Value, NumberStyles.HexNumber);
        }
        #endregion
        #region Private
        /// <summary>
        /// Forms the read command.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <returns>Formed command for read memory command.</returns>
        private string FormReadCommand(ushort address)
        {
            StringBuilder command = new StringBuilder(ReadCommand);

            // For example, address 0x110 gives "DIAG:MEM:READ #h0110".
            command.AppendFormat(" #h{0:X4}", address);

            return command.ToString();
        }
        #endregion
        #endregion

        #region Properties
        #region Private
        /// <summary>
        /// Gets or sets the serial port.
        /// </summary>
        /// <value>
        /// The serial port.
        /// </value>
        private xtrSerialPort SerialPort { get; set; }
        #endregion
        #endregion
    }
}
