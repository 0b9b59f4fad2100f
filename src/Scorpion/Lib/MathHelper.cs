/*
 * Converts between 16-bit fixed-point fractions and floats scaled by 32767, and cuts doubles to a
 * given number of decimals.
 */
using System;


namespace Scorpion.Lib
{
    public static class MathHelper
    {
        public static float Fraction2Float(Int16 value)
        {
            // The factor is about 1/32767, the inverse of Float2Fraction's scale.
            return value * 3.051851e-05f;
        }


        public static Int16 Float2Fraction(float value)
        {
            return (Int16)Math.Round(value * 32767.0f);
        }



        public static double Truncate(double value, int decimalDigits)
        {
            // Rounding first means 1.236 at two digits gives 1.24, not 1.23.
            value = Math.Round(value, decimalDigits);

            var moveTen = Math.Pow(10, decimalDigits);

            return Math.Truncate(value * moveTen) / moveTen;
        }
    }
}
