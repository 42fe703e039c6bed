// Device stand-in: a plain replacement for the power supply and its slave board, for the tests
// only. It opens a pseudo-terminal pair, and the serial ports of the program open its slave side
// as their port name. It answers the EEPROM commands from a 1024-word EEPROM, the boot loader's
// Intel HEX records into a 64 KiB flash image, and, after SYST01:UPGRADE, the slave board's
// echoed commands. It is not the device's firmware.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace MineNo.Stubs
{
    /// <summary>
    /// Serves one pseudo-terminal on a background thread until the process ends.
    /// </summary>
    public sealed class DeviceStandIn
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr winsize);

        [DllImport("libc")]
        private static extern IntPtr ttyname(int fd);

        /// <summary>
        /// The EEPROM, in words.
        /// </summary>
        public readonly ushort[] Eeprom = new ushort[1024];

        /// <summary>
        /// The flash image that type 00 records are stored into.
        /// </summary>
        public readonly byte[] Flash = new byte[0x10000];

        /// <summary>
        /// While set, EEPROM writes are dropped, as in a write-protected block.
        /// </summary>
        public bool WriteProtected;

        private readonly FileStream master;

        /// <summary>
        /// Kept open so that the pair lives on while no port has the slave side open.
        /// </summary>
        private readonly int slave;

        private bool slaveBoard;

        public DeviceStandIn()
        {
            int master_fd;

            if (openpty(out master_fd, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed: " + Marshal.GetLastWin32Error());
            }

            PortName = Marshal.PtrToStringAnsi(ttyname(slave));
            master = new FileStream(new SafeFileHandle((IntPtr)master_fd, true), FileAccess.ReadWrite, 0);

            new Thread(serve) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The device path of the pseudo-terminal's slave side.
        /// </summary>
        public string PortName { get; private set; }

        private void serve()
        {
            StringBuilder line = new StringBuilder();
            int b;

            while ((b = master.ReadByte()) != -1)
            {
                char c = (char)b;

                if (slaveBoard)
                {
                    send(c.ToString());
                }
                else if (c == ':' && line.Length == 0)
                {
                    answerRecord();

                    continue;
                }

                if (c != '\r' && c != '\n')
                {
                    line.Append(c);
                }
                else if (line.Length != 0)
                {
                    answerLine(line.ToString());
                    line.Clear();
                }
            }
        }

        /// <summary>
        /// Reads the rest of one boot loader record, framed by its length byte.
        /// </summary>
        private void answerRecord()
        {
            string length = read(2);
            string record = ":" + length + read(8 + 2 * Convert.ToInt32(length, 16));

            if (!checksumIsRight(record.Substring(1)))
            {
                send("X\r");

                return;
            }

            if (record.Substring(7, 2) == "00")
            {
                int address = Convert.ToInt32(record.Substring(3, 4), 16);
                byte[] data = Convert.FromHexString(record.Substring(9, record.Length - 11));

                data.CopyTo(Flash, address);
            }

            send(record + ".\r");
        }

        private void answerLine(string text)
        {
            Match read_match = Regex.Match(text, @"^DIAG:MEM:READ #h([0-9A-F]{4})$");
            Match write_match = Regex.Match(text, @"^DIAG:MEM:WRITE #h([0-9A-F]{4}),#h([0-9A-F]{4})$");

            if (slaveBoard)
            {
                answerSlaveLine(text);
            }
            else if (read_match.Success)
            {
                int address = Convert.ToInt32(read_match.Groups[1].Value, 16);

                send(address < Eeprom.Length ? $"0x{address & 0xFF:X2}= #h{Eeprom[address]:X4}\r\n" : "-222,\"Data out of range\"\r\n");
            }
            else if (write_match.Success && !WriteProtected)
            {
                Eeprom[Convert.ToInt32(write_match.Groups[1].Value, 16)] = Convert.ToUInt16(write_match.Groups[2].Value, 16);
            }
            else if (text == "SYST01:UPGRADE")
            {
                slaveBoard = true;
            }
        }

        private void answerSlaveLine(string text)
        {
            if (text == "#01vers")
            {
                send("SLAVE 1.00\x0C");
            }
            else if (text == "#01erase")
            {
                send("\n!");
            }
            else if (text.StartsWith("@01:") && checksumIsRight(text.Substring(4)))
            {
                send(text + (text.Substring(10, 2) == "01" ? "\r\n" : "\r\n +\r\n"));
            }
        }

        /// <summary>
        /// The bytes of a record, its checksum among them, add up to zero modulo 256.
        /// </summary>
        private static bool checksumIsRight(string hex)
        {
            int sum = 0;

            foreach (byte b in Convert.FromHexString(hex))
            {
                sum += b;
            }

            return (sum & 0xFF) == 0;
        }

        private string read(int count)
        {
            StringBuilder text = new StringBuilder();

            while (text.Length != count)
            {
                text.Append((char)master.ReadByte());
            }

            return text.ToString();
        }

        private void send(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);

            master.Write(bytes, 0, bytes.Length);
            master.Flush();
        }
    }
}
