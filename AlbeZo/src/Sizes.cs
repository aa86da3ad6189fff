/*
 * Converts values between size units as powers of 1024, using each Size member's integer value as
 * the exponent.
 */
using System;
using System.Linq;
using System.Text;

namespace AlbeZo
{
    public static class Sizes
    {
        private const double baseSize = 1024;
        public static double GetBytes(this Size size)
        {
            return Math.Pow(baseSize, (int)size);
        }

        public static double Convert(double value, Size from, Size to)
        {
            return value * (from.GetBytes() / to.GetBytes());
        }
    }
}
