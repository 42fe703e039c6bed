/*
 * Subclasses SerialPort with fixed 8-N-1, no-handshake, ASCII settings and rethrows its null,
 * not-open and timeout errors as custom serial-port exceptions. sendSCPICommand writes a line and
 * returns the first "\r\n"-terminated reply. transmitCommand writes raw text and waits for a
 * "\r"-terminated reply that both echoes the command and contains the success mark. Both methods
 * resend only after a timeout. Because ReadLine resets NewLine, the terminator that WriteLine
 * appends depends on whether a read has already happened.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace MineNo
{
    public class xtrSerialPort : SerialPort
    {
        private const byte dataBits = 8;
        private const Parity parity = Parity.None;
        private const StopBits stopBits = StopBits.One;
        private const Handshake handShake = Handshake.None;
        /// <summary>
        /// Timeouts are in milliseconds, so a read waits up to 10 s.
        /// </summary>
        private const ushort readTimeout = 10000;
        private const ushort writeTimeout = 1000; // 1s
        /// <summary>
        /// transmitCommand accepts a reply only when it contains this mark and also contains the
        /// command text.
        /// </summary>
        private const string successfulExecutionCode = ".";
        private const string checksumFailureCode = "X";
        private const string flashFailureCode = "F";
        private const string unsupportedCommandCode = "N";
        private const string invalidResponseCode = "E";
        /// <summary>
        /// This is the total number of tries: attempts 0 through 7 each send the command.
        /// </summary>
        private const ushort retryAttempts = 8;

        public xtrSerialPort(string comPort, ushort baudRate) : base(comPort, baudRate, parity, dataBits, stopBits)
        {
            Encoding = Encoding.ASCII;
            Handshake = handShake;
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
            // Off by default, so Write sends the text exactly as given.
            NewLineForWrite = false;
        }

        public bool NewLineForWrite { get; set; }
        #region xtrSerialPort Methods
        public string ReadLine(string newLine = "\r")
        {
            // NewLine is reset to "\r" on every call, so a NewLine set earlier does not carry into
            // later writes. The read stops at newLine, "\r" unless the caller names another.
            NewLine = "\r";
            string return_string;

            try
            {
                // ReadTo returns the text before newLine, without the delimiter.
                return_string = ReadTo(newLine);
            }
            catch(InvalidOperationException e)
            {
                throw new SlaveGPIBSerialPortInvalidOperationException("Attempting to read on a COM port that is not open", e);
            }
            catch(TimeoutException e)
            {
                throw new SerialPortTimeoutException("Read operation timed out", e);
            }

            return return_string;
        }

        /// <summary>
        /// base.WriteLine appends the current NewLine, which is "\r" after any ReadLine call.
        /// </summary>
        public new void WriteLine(string text)
        {
            try
            {
                base.WriteLine(text);
            }
            catch (ArgumentNullException e)
            {
                throw new SerialPortArgumentNullException("Writing a null string to the serial port", e);
            }
            catch (InvalidOperationException e)
            {
                throw new SlaveGPIBSerialPortInvalidOperationException("Writing to a serial port that is not open", e);
            }
            catch (TimeoutException e)
            {
                throw new SerialPortTimeoutException("Write to the serial port has timed out", e);
            }
        }

        public new void Write(string text)
        {
            if (NewLineForWrite)
            {
                text += "\x0D";
            }

            try
            {
                base.Write(text);
            }
            catch (ArgumentNullException e)
            {
                throw new SerialPortArgumentNullException("Writing a null string to the serial port", e);
            }
            catch (InvalidOperationException e)
            {
                throw new SlaveGPIBSerialPortInvalidOperationException("Writing to a serial port that is not open", e);
            }
            catch (TimeoutException e)
            {
                throw new SerialPortTimeoutException("Write to the serial port has timed out", e);
            }
        }

        /// <summary>
        /// Returns the first reply received. A not-open error leaves the method at once without a
        /// retry.
        /// </summary>
        public string sendSCPICommand(string command)
        {
            string response_string = null;

            bool error = false;
            string newLine = "\r";

            for (ushort attempts = 0; attempts != retryAttempts; ++attempts)
            {
                // The command ends with whatever NewLine holds at this point.
                WriteLine(command);
                try
                {
                    // Responses from SDS is delimited with a '\r\n'
                    NewLine = "\r\n";
                    // The argument is evaluated before ReadLine resets NewLine to "\r", so the
                    // read still waits for "\r\n".
                    response_string = ReadLine(NewLine);
                    // Restores "\r" so the next WriteLine ends the command with a carriage return.
                    NewLine = newLine;
                }
                catch (SerialPortTimeoutException)
                {
                    // On the eighth timeout, the SerialPortTimeoutException reaches the caller
                    // instead of triggering another try.
                    if (attempts == (retryAttempts - 1))
                    {
                        // This is the final attempt before rethrowing the SerialPortTimeout Exception
                        throw;
                    }
                    error = true;
                }

                if (error == false)
                {
                    return response_string;
                }
                else
                {
                    error = false;
                }
            }

            throw new SerialPortImproperDeviceResponseException();
        }

        /// <summary>
        /// Send a command to a ZdsAppStudio/ZilPE slave via the serial port.
        /// </summary>
        /// <param name="command">Command to be translated and sent to the communications link</param>
        public void transmitCommand(string command)
        {
            string response_string = null;

            bool error = false;
            for (ushort attempts = 0; attempts != retryAttempts; ++attempts)
            {
                // Appends a carriage return only if NewLineForWrite is set.
                Write(command);
                try
                {
                    response_string = ReadLine();
                }
                catch (SerialPortTimeoutException)
                {
                    if (attempts == (retryAttempts - 1))
                    {
                        // This is the final attempt before rethrowing the SerialPortTimeout Exception
                        throw;
                    }
                    error = true;
                }

                if (error == false)
                {
                    // A reply without both the mark and the echo, such as "X", falls through, and
                    // the loop sends the command again.
                    if (response_string.Contains(successfulExecutionCode) && response_string.Contains(command))
                    {
                        return;
                    }
                }
                else
                {
                    error = false;
                }
            }


            // Reached when the final attempt gets a reply that fails the check; a timeout on that
            // attempt throws the timeout instead.
            throw new SerialPortImproperDeviceResponseException();
        }

        #endregion
    }
}
