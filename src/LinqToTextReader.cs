/*
 * Turns a TextReader into a lazy sequence of lines. Each iteration reads one line, and the
 * sequence ends when ReadLine returns null.
 */
using System.Collections.Generic;
using System.IO;

namespace MineNo
{
    public static class LinqToTextReader
    {
        public static IEnumerable<string> AsEnumerable(this TextReader reader)
        {
            string line;

            while ((line = reader.ReadLine()) != null)
            {
                yield return line;
            }
        }
    }
}
