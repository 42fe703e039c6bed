/*
 * Converts between hexadecimal text and numbers, one nibble per character. ToByte and ToChar
 * handle a single digit, and the other methods apply them across strings and arrays.
 */
using System;
using System.Linq;


namespace MineNo
{
    public static class hexConverter
    {
        // convert HEX char to byte
        public static byte ToByte(char ch)
        {
            byte ret;
            if (Char.IsDigit(ch))
            {
                ret = (byte)(ch - '0');
            }

            else if (Char.IsLetter(ch))
            {
                // Case is folded, so 'f' and 'F' both give 15.
                ret = (byte)(Char.ToUpper(ch) - 'A' + 10);
            }

            else
            {
                throw new ArgumentException();
            }

            return ret;
        }


        // convert 4 bits to HEX char
        public static char ToChar(byte bt)
        {
            if (bt > 0xF)
            {
                throw new ArgumentException();
            }

            // Maps 0 to 9 onto '0' to '9', and 10 to 15 onto 'A' to 'F'.
            return bt < 10 ? (char)(bt + '0') : (char)(bt - 10 + 'A');
        }


        public static string ToString(byte[] bt_array)
        {
            // Each byte must be a single nibble of 0 to 15, otherwise ToChar throws.
            return new string(bt_array.Select(a_byte => ToChar(a_byte)).ToArray());
        }

        
        public static byte[] DataCompressor(string str)
        {
            // Two characters make one byte, so an odd trailing character is dropped.
            byte[] ret = new byte[str.Length / 2];
            for (int i = 0; i < ret.Length; ++i)
            {
                // The high nibble comes first, so "3A" gives 0x3A.
                ret[i] = (byte)((ToByte(str[2 * i]) << 4) + ToByte(str[2 * i + 1]));
            }

            return ret;
        }


        public static byte[] ToArray(string str)
        {
            // Gives one nibble per character, so "3A" yields two bytes, 3 and 10.
            return str.Select(character => ToByte(character)).ToArray();
        }
    }
}
