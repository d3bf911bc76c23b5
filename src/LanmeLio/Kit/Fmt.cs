using System;
using System.Globalization;

namespace LanmeLio.Kit
{
    // Numbers as a person reads them. Always invariant, so a report reads the same on every PC.
    internal static class Fmt
    {
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;
        private static readonly string[] ByteUnits = { "B", "KB", "MB", "GB", "TB", "PB" };

        /// <summary>With thousands separators: N(9840, 0) gives "9,840", N(1234.5, 1) "1,234.5".</summary>
        public static string N(double value, int decimals)
        {
            return value.ToString("N" + decimals.ToString(C), C);
        }

        /// <summary>
        /// A running time in hours, as days or years of non-stop running: under two days in hours
        /// ("30 hours"), under a year in days (2,000 h gives "about 83 days"), and from a year on
        /// in years with one decimal (9,840 h gives "about 1.1 years"). A year is 8,766 hours,
        /// 365.25 days.
        /// </summary>
        public static string Age(double hours)
        {
            if (hours < 48) return Plural((int)Math.Round(hours), "hour", "hours");
            if (hours < 8766) return "about " + N(Math.Round(hours / 24), 0) + " days";
            string years = (hours / 8766).ToString("0.#", C);
            return "about " + years + (years == "1" ? " year" : " years");
        }

        /// <summary>
        /// Decimal units, as drives are sold: 512,110,190,592 bytes gives "512 GB", 10^12 "1 TB",
        /// 3,450,000,000 "3.5 GB" (one decimal below 10). The unit steps up once the rounded value
        /// reaches 1000, so 999,600,000,000 gives "1 TB", not "1000 GB". 0 or less is an unknown
        /// size and gives "": callers trim what follows it.
        /// </summary>
        public static string Bytes(long bytes)
        {
            if (bytes <= 0) return "";
            double v = bytes;
            int unit = 0;
            while (unit < ByteUnits.Length - 1 && Math.Round(v, v < 10 ? 1 : 0) >= 1000)
            {
                v /= 1000;
                unit++;
            }
            return v.ToString(v < 10 ? "0.#" : "0", C) + " " + ByteUnits[unit];
        }

        /// <summary>One decimal at most: 27.26 gives "27.3 Wh", 45 gives "45 Wh".</summary>
        public static string WattHours(double wh)
        {
            return wh.ToString("0.#", C) + " Wh";
        }

        /// <summary>Plural(1, "blue screen", "blue screens") gives "1 blue screen", 2 gives "2 blue screens".</summary>
        public static string Plural(int count, string one, string many)
        {
            return count.ToString(C) + " " + (count == 1 ? one : many);
        }
    }
}
