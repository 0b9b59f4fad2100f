using System;

namespace Scorpion.Lib
{
    public static class StringHelper
    {
        public static byte[] ParseHex(string hex)
        {
            // Expects an even number of hex digits, two per output byte.
            int offset = hex.Length;

            var byteArray = new byte[offset / 2];

            for (int i = 0; i < offset; i += 2)
            {
                byteArray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return byteArray;
        }
    }
}
