using System.Threading;


namespace MineNo
{
    /// <summary>
    /// Represents methods to write data to the EEPROM.
    /// </summary>
    public class EepromWriter
    {
        #region Constants
        /// <summary>
        /// The "write memory" command name.
        /// </summary>
        private const string WriteCommand = "DIAG:MEM:WRITE";

        /// <summary>
        /// The most writes of one word before the write gives up.
        /// </summary>
        private const ushort MaxWriteAttempts = 8;
        #endregion


        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EepromWriter"/> class.
        /// </summary>
        /// <param name="serialPort">The serial port.</param>
        public EepromWriter(xtrSerialPort serialPort)
        {
            SerialPort = serialPort;
        }
        #endregion
        #region Methods
        #region Public
        #region WriteWordAt
        /// <summary>
        /// Writes the one WORD to the EEPROM memory.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        public void WriteWordAt(ushort address, ushort data)
        {
            bool success = false;
            ushort attempts = 0;

            // The read-back uses the same serial port as the write, so both share one link and its
            // timing.
            EepromReader reader = new EepromReader(SerialPort);

            while (!success)
            {

                    // No reply is read after the write command. The stored value is confirmed only
                    // by the read-back below.
                    SerialPort.WriteLine(FormWriteCommand(address, data));


                // The fixed 150 ms pause comes before each read-back. A 32-word block therefore
                // needs at least 4.8 s.
                Thread.Sleep(150);

                // The loop repeats the write until the word reads back equal, and throws
                // SerialPortMaxRetriesException after MaxWriteAttempts writes that do not. A reply
                // that cannot be parsed throws UnableToReadEepromData out of the loop.
                if (reader.GetWordAt(address) == data)
                {
                    success = true;
                }
                else
                {
                    success = false;

                    if (++attempts == MaxWriteAttempts)
                    {
                        throw new SerialPortMaxRetriesException();
                    }
                }
            }
        }


        /// <summary>
        /// Writes the data block.
        /// </summary>
        /// <param name="startAddress">The start address.</param>
        /// <param name="dataArray">The data array.</param>
        public void WriteDataBlock(ushort startAddress, ushort[] dataArray)
        {
            ushort address = startAddress;

            // Words are written in order and each is checked before the next. If an exception is
            // thrown partway, the earlier words stay written.
            foreach (ushort data in dataArray)
            {
                WriteWordAt(address, data);

                ++address;
            }
        }
        #endregion
        #endregion
        #region Private
        /// <summary>
        /// Forms the write command.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="data">The data.</param>
        /// <returns>Formed command for write memory command.</returns>
        private string FormWriteCommand(ushort address, ushort data)
        {
            // For example, address 0x100 and data 0x1234 give "DIAG:MEM:WRITE #h0100,#h1234".
            string command = $"{WriteCommand} #h{address:X4},#h{data:X4}";

            return command;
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
