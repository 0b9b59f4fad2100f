/*
 * Turns a hex string into bytes, two characters per byte.
 */
using System;

namespace Scorpion.Lib
{
    public static class StringHelper
    {
        public static byte[] ParseHex(string hex)
        {
            int length = hex.Length;

            var byteArray = new byte[length / 2];

            for (int i = 0; i < length; i += 2)
            {
                // With an odd length, the last Substring call throws.
                byteArray[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            }
            return byteArray;
        }
    }
}
