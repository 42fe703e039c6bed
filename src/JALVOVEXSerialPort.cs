/*
 * Wraps a serial port that sends ASCII text to a device which acknowledges what it receives, using
 * 8 data bits, no parity and one stop bit. The hiding Write and ReadTo methods turn the port's
 * InvalidOperationException and TimeoutException into the program's UpdaterException types. The
 * two send routines depend on that translation: a read timeout arrives as
 * SerialTimeoutForAcknowledgement, which they catch and retry. Closed-port and write-timeout
 * errors pass straight out to the caller.
 */
using System;
using System.Text;
using System.Threading;
using System.IO.Ports;

namespace MineNo
{
    internal class JALVOVEXSerialPort : SerialPort
    {
        private const Parity parity = Parity.None;
        private const StopBits stopBits = StopBits.One;
        private const UInt16 writeTimeout = 5000;
        private const UInt16 readTimeout = 1500;
        private const byte dataBits = 8;
        /// <summary>
        /// Checked before the counter grows, so 4 allows up to five sends of one command in
        /// sendAndWaitForAck.
        /// </summary>
        public const UInt16 MaxRetryAttempts = 4;
        /// <summary>
        /// Counts failed passes in sendMessageCharacterByCharacter: the first failure restarts the
        /// text from byte 0, and the second throws.
        /// </summary>
        private const UInt16 MaxRebootRetryAttemps = 2;

        public JALVOVEXSerialPort(string comPortName, Int32 baudRate)
            : base(comPortName, baudRate, parity, dataBits, stopBits)
        {
            this.Encoding = System.Text.Encoding.ASCII;
            this.Handshake = Handshake.None;
            // SerialPort timeouts are in milliseconds, so a write may block for 5 s and each
            // ReadTo waits 1.5 s.
            this.WriteTimeout = writeTimeout;
            this.ReadTimeout = readTimeout;
        }

        public void sendAndWaitForAck(string command, string expectedAcknowledge)
        {
            bool ackReceived = false;
            UInt16 retries = 0;

            while (ackReceived == false)
            {
                Write(command);

                // Gives the device time to reply before ReadTo's own 1500 ms wait begins.
                Thread.Sleep(200);

                try
                {
                    // Consumes and discards all input up to and including the acknowledgement, so
                    // earlier stray bytes are cleared from the buffer as well.
                    ReadTo(expectedAcknowledge);
                    ackReceived = true;
                }
                catch (SerialTimeoutForAcknowledgement)
                {
                    // Example: timeouts one to four raise retries to 4, so the fifth timeout
                    // throws.
                    if (retries == MaxRetryAttempts)
                    {
                        throw new SerialPortMaxRetriesException();
                    }
                    retries++;
                }
            }
        }

        public void sendMessageCharacterByCharacter(string text)
        {
            ASCIIEncoding encoder = new ASCIIEncoding();
            byte[] sendMe = encoder.GetBytes(text);
            UInt16 retries = 0;
            Int32 index = 0;

            // The index advances only once the device has echoed the current byte back.
            while (index != text.Length)
            {
                if (sendByteWithAck(sendMe, index))
                {
                    index++;
                }
                else
                {
                    retries++;
                    if (retries == MaxRebootRetryAttemps)
                    {
                        throw new SerialPortMaxRetriesException();
                    }
                    // After a missed echo, the upgrade command string is written and the whole
                    // text is sent again from the start.
                    index = 0;
                    Write("\rSYST01:UPGRADE\r");
                }
            }
        }

        private bool sendByteWithAck(byte[] sendMe, Int32 index)
        {
            bool success;
            try
            {
                Write(sendMe, index, 1);
                // Waits for the byte just sent to come back as a one-character string.
                ReadTo(String.Format("{0}", (Char)sendMe[index]));
                success = true;
            }
            catch (SerialTimeoutForAcknowledgement)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Declared with new, these methods hide the SerialPort members rather than override them,
        /// so a call through a SerialPort-typed reference gets the raw base exceptions.
        /// </summary>
        public new void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                base.Write(buffer, offset, count);
            }
            catch (InvalidOperationException)
            {
                throw new SerialWriteToClosedPort();
            }
            catch(TimeoutException)
            {
                throw new SerialWriteTimeoutException();
            }
        }

        public new void Write(string text)
        {
            try
            {
                base.Write(text);
            }
            catch (InvalidOperationException)
            {
                throw new SerialWriteToClosedPort();
            }
            catch (TimeoutException)
            {
                throw new SerialWriteTimeoutException();
            }
        }

        public new string ReadTo(string value)
        {
            string data;

            try
            {
                data = base.ReadTo(value);
            }
            catch (InvalidOperationException)
            {
                throw new SerialReadingFromClosedPort();
            }
            catch (TimeoutException)
            {
                throw new SerialTimeoutForAcknowledgement();
            }

            return data;
        }
    }
}
