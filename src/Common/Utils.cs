/*
 * Turns numbers into short display strings by scaling them to thousands, millions or billions and
 * adding a suffix.
 */
using System;

namespace UAClient.Common
{
    public static class Utils
    {
        /// <summary>
        /// Always scales by a thousand and adds k; e.g. 1500000 gives "1,500k", with the separator
        /// set by the current culture.
        /// </summary>
        public static string minifyLong(double num)
        {
            return (num / 1000.0).ToString("N00") + "k";
        }
        public static string minifyKMB(decimal value)
        {
            double d = Convert.ToDouble(value);
            // Checks go from largest to smallest; e.g. 2500000 gives "2.5M" and 1234 gives
            // "1.23K", while negatives skip every branch.
            if (d >= 1000000000)
            {
                return (d / 1000000000.0).ToString("0.##") + "B";
            }
            if (d >= 1000000)
            {
                return (d / 1000000.0).ToString("0.#") + "M";
            }
            if (d >= 1000)
            {
                return (d / 1000.0).ToString("0.##") + "K";
            }
            return d.ToString("0.##");
        }
    }
}
