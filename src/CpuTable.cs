/*
 * Turns a raw processor name into a CpuFacts record holding a short display name, a family label,
 * an estimated year, a CpuSupport verdict and an entry-level flag. Parse lowercases the name,
 * strips trademark marks and sends it to one vendor method by keyword. Each vendor method tries
 * its patterns in a fixed order, and the first match calls Set and returns, so earlier patterns
 * take precedence over later ones. IntelCoreYear, AtomClassYear and RyzenYear turn numbers decoded
 * from the name into years. Short and Ordinal are public and also work on their own.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace LanmeLio.Lifespan
{
    internal static class CpuTable
    {
        /// <summary>
        /// Used by Short's case-insensitive replacements so that matching does not depend on the
        /// current culture.
        /// </summary>
        private const RegexOptions IgnoreCaseInvariant = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// Null or empty input gives a CpuFacts whose Name and ShortName are null and whose family
        /// fields are unset. A name that matches no vendor keyword also comes back with only the
        /// name fields filled.
        /// </summary>
        public static CpuFacts Parse(string name)
        {
            var f = new CpuFacts();
            f.Name = string.IsNullOrWhiteSpace(name) ? null : name.Trim();
            f.ShortName = Short(f.Name);
            // " cpu " is removed only when it has spaces on both sides, so words containing those
            // letters stay intact. Doubled spaces are then collapsed so the single-space patterns
            // below can match. Example: "Intel(R) Core(TM) i5-7200U CPU @ 2.50GHz" becomes "intel
            // core i5-7200u @ 2.50ghz".
            var n = (name ?? "").ToLowerInvariant()
                .Replace("(r)", "").Replace("(tm)", "").Replace(" cpu ", " ");
            while (n.Contains("  ")) n = n.Replace("  ", " ");
            // Only null or empty input stops here. A whitespace-only name collapses to one space,
            // passes this check and then matches no keyword.
            if (n.Length == 0) return f;

            // Arm keywords are tested first and Amd before Intel. The Intel test accepts the bare
            // word "core", which also appears in names ending in an "N-Core Processor" phrase (the
            // phrase Short strips), so this order keeps such names out of Intel().
            if (n.Contains("snapdragon") || n.Contains("qualcomm") || n.Contains("microsoft sq"))
                Arm(n, f);
            else if (n.Contains("amd") || n.Contains("ryzen") || n.Contains("athlon"))
                Amd(n, f);
            else if (n.Contains("intel") || n.Contains("core") || n.Contains("celeron") || n.Contains("pentium"))
                Intel(n, f);
            return f;
        }

        /// <summary>
        /// Every path through Intel, Amd and Arm ends in exactly one Set call, so a name routed to
        /// a vendor always gets a Family.
        /// </summary>
        private static void Set(CpuFacts f, string family, int? year, CpuSupport support, bool entry)
        {
            f.Family = family; f.Year = year; f.Win11 = support; f.EntryLevel = entry;
        }

        // --------------------------------------------------------------- Intel

        private static void Intel(string n, CpuFacts f)
        {
            // Core Ultra, with or without the "processor" word
            var cu = Regex.Match(n, @"core ultra x?[3579] (?:processor )?(\d)\d{2}");
            // Group 1 is the first digit of the three-digit model number and is used as the
            // series, so "core ultra 7 155h" gives series 1. A series outside 1 to 3 leaves the
            // year null, but support stays Yes.
            if (cu.Success)
            {
                int series = cu.Groups[1].Value[0] - '0';
                int? y = series == 3 ? 2026 : series == 2 ? 2025 : series == 1 ? 2023 : default(int?);
                // Only series 2 numbers followed by v get this separate year. This pattern does
                // not allow the optional x, so x-prefixed names keep the plain series 2 year.
                if (series == 2 && Regex.IsMatch(n, @"core ultra [3579] (?:processor )?2\d{2}v")) y = 2024;
                Set(f, "Intel Core Ultra (Series " + series + ")", y, CpuSupport.Yes, false);
                return;
            }
            // i3-N350 and i3-N355 are the 2025 parts below, so this branch leaves them out.
            if (Regex.IsMatch(n, @"\bi3-n(?!35[05]\b)\d{3}\b") || Regex.IsMatch(n, @"\bn(50|95|97|100|200)\b"))
            {
                // Reached by i3-N parts other than the two excluded numbers and by bare N50 to
                // N200 names. The \b anchors stop matches inside longer numbers.
                Set(f, "Intel N-series", 2023, CpuSupport.Yes, true); return;
            }
            // "i3-n350" fails both patterns above (the lookahead and the number list), so it lands
            // here.
            if (Regex.IsMatch(n, @"\bn(150|250|350|355)\b"))
            {
                Set(f, "Intel N-series", 2025, CpuSupport.Yes, true); return;
            }

            // Matches Core i names with a 4 or 5 digit number. Group 3 takes letters plus one
            // optional digit, so "i5-1135g7" yields the suffix "g7".
            var g = Regex.Match(n, @"\bi([3579])-(\d{4,5})([a-z]*\d?)");
            if (g.Success)
            {
                string num = g.Groups[2].Value, suffix = g.Groups[3].Value;
                int model = int.Parse(num, CultureInfo.InvariantCulture);
                // A 5-digit number, or a 4-digit number starting with 1, takes its first two
                // digits as the generation. Otherwise the first digit is used. So "i7-10750h"
                // gives 10, "i5-1135g7" gives 11 and "i5-7200u" gives 7.
                int gen = num.Length == 5 || num[0] == '1' ? int.Parse(num.Substring(0, 2), CultureInfo.InvariantCulture) : num[0] - '0';
                // Gen 8 and up is Yes. Gen 7 is Yes only for x-suffix models numbered 7800 or
                // more, and Unknown for exactly 7820 with "hq". Everything else is No, so
                // "i5-7200u" ends as No.
                CpuSupport s = gen >= 8 ? CpuSupport.Yes
                    : gen == 7 && suffix.StartsWith("x", StringComparison.Ordinal) && model >= 7800 ? CpuSupport.Yes
                    : gen == 7 && model == 7820 && suffix == "hq" ? CpuSupport.Unknown
                    : CpuSupport.No;
                Set(f, Ordinal(gen) + " gen Intel Core", IntelCoreYear(gen, suffix), s, false);
                return;
            }
            // Handles numbering without the "i" and hyphen, for example "core 5 120u" gives series
            // 1. This pattern is tried only after the hyphenated i-pattern has failed.
            g = Regex.Match(n, @"\bcore [3579] (?:processor )?(\d)\d{2}[a-z]*\b");
            if (g.Success)
            {
                int series = g.Groups[1].Value[0] - '0';
                int? y = series == 3 ? 2026 : series == 2 ? 2025 : series == 1 ? 2024 : default(int?);
                Set(f, "Intel Core (Series " + series + ")", y, CpuSupport.Yes, false); return;
            }
            // Handles Y parts with a four-digit number, such as "m3-8100y". The generation comes
            // from the first digit, and the year and the Yes verdict are fixed whatever the
            // generation.
            g = Regex.Match(n, @"\bm[357]-(\d)\d{3}y");
            if (g.Success)
            {
                int gen = g.Groups[1].Value[0] - '0';
                Set(f, Ordinal(gen) + " gen Intel Core m", 2018, CpuSupport.Yes, false); return;
            }
            // Handles names where y follows a single generation digit, as in "core m3-6y30" or
            // "m-5y10". Gens 5 to 7 get a year and No, gens 8 and 9 would give Yes, and any other
            // gen gets no year.
            g = Regex.Match(n, @"\b(?:m[357]?|i[57])-?(\d)y\d{2}");
            if (g.Success)
            {
                int gen = g.Groups[1].Value[0] - '0';
                int? y = gen == 7 ? 2016 : gen == 6 ? 2015 : gen == 5 ? 2014 : default(int?);
                Set(f, Ordinal(gen) + " gen Intel Core m / Y", y, gen >= 8 ? CpuSupport.Yes : CpuSupport.No, false); return;
            }
            // Three-digit model numbers, in space form ("i5 m 520") or hyphen form ("i7-920"),
            // miss the 4 to 5 digit pattern above. All of them are labelled first generation with
            // No.
            if (Regex.IsMatch(n, @"\bi[3579] [a-z]?\s*\d{3}[a-z]*\b") || Regex.IsMatch(n, @"\bi[3579]-\d{3}[a-z]*\b"))
            { Set(f, "1st gen Intel Core", 2010, CpuSupport.No, false); return; }
            // These checks run after every numbered Core pattern. Atom gets no year.
            if (n.Contains("core2") || n.Contains("core 2")) { Set(f, "Intel Core 2", 2007, CpuSupport.No, false); return; }
            if (n.Contains("atom")) { Set(f, "Intel Atom", null, CpuSupport.No, true); return; }

            if (n.Contains("pentium") || n.Contains("celeron"))
            {
                // When both words appear, the Pentium label wins.
                string fam = n.Contains("pentium") ? "Intel Pentium" : "Intel Celeron";
                // Handles N or J followed by exactly four digits. Numbers from 4000 up are Yes
                // except 4200, so "j4125" is Yes and "n3450" is No. The year comes from
                // AtomClassYear.
                var c = Regex.Match(n, @"\b([nj])(\d{4})\b");
                if (c.Success)
                {
                    int num = int.Parse(c.Groups[2].Value, CultureInfo.InvariantCulture);
                    Set(f, fam, AtomClassYear(num), num >= 4000 && num != 4200 ? CpuSupport.Yes : CpuSupport.No, true); return;
                }
                c = Regex.Match(n, @"\b(\d{4})u\b");
                if (c.Success)
                {
                    int num = int.Parse(c.Groups[1].Value, CultureInfo.InvariantCulture);
                    // Handles four-digit U parts. Listed numbers are Yes, unlisted numbers below
                    // 4000 are No, and unlisted numbers from 4000 up are Unknown. Only some of the
                    // listed numbers get a year.
                    bool yes = new[] { 4205, 4305, 4417, 4425, 5205, 5305, 5405, 6305, 6405, 7505 }.Contains(num);
                    int? y = num == 4205 || num == 5205 || num == 5305 || num == 5405 || num == 6405 ? 2019
                        : num == 6305 || num == 7505 ? 2020 : default(int?);
                    Set(f, fam, y, yes ? CpuSupport.Yes : num < 4000 ? CpuSupport.No : CpuSupport.Unknown, true);
                    return;
                }
                // A Pentium or Celeron name with neither number form keeps its family but gets no
                // year and Unknown.
                Set(f, fam, null, CpuSupport.Unknown, true); return;
            }
            if (n.Contains("xeon"))
            {
                // E-2xxx, W-1xxxx and W-2xxx/W-3xxx count as Yes. E3, E5 or E7 with a four-digit
                // number is No, and any other name is Unknown.
                bool consumer = Regex.IsMatch(n, @"\be-2\d{3}") || Regex.IsMatch(n, @"\bw-(1\d{4}|[23]\d{3})");
                Set(f, "Intel Xeon", null, consumer ? CpuSupport.Yes
                    : Regex.IsMatch(n, @"\be[357]-\d{4}") ? CpuSupport.No : CpuSupport.Unknown, false); return;
            }
            // Fallback for names routed here by keyword that matched none of the patterns above.
            Set(f, "Intel processor", null, CpuSupport.Unknown, false);
        }

        /// <summary>
        /// The suffix is classed by its first letter. Empty, k, f, t, s or x counts as desktop, h
        /// counts as high power, and anything else (u, g, y) counts as neither. For gen 7, "u"
        /// takes the earlier year and "hq" the later one. Gens outside 2 to 14 return null.
        /// </summary>
        private static int? IntelCoreYear(int gen, string suffix)
        {
            string s = suffix ?? "";
            bool desktop = s.Length == 0 || s[0] == 'k' || s[0] == 'f' || s[0] == 't' || s[0] == 's' || s[0] == 'x';
            bool highPower = s.Length > 0 && s[0] == 'h';
            switch (gen)
            {
                case 2: return 2011;
                case 3: return 2012;
                case 4: return 2013;
                case 5: return 2015;
                case 6: return 2015;
                case 7: return desktop || highPower ? 2017 : 2016;
                case 8: return highPower ? 2018 : 2017;
                case 9: return desktop ? 2018 : 2019;
                case 10: return desktop || highPower ? 2020 : 2019;
                case 11: return desktop || highPower ? 2021 : 2020;
                case 12: return desktop ? 2021 : 2022;
                case 13: return desktop ? 2022 : 2023;
                case 14: return desktop ? 2023 : 2024;
                default: return null;
            }
        }

        /// <summary>
        /// The checks run top to bottom and the first hit wins. For example, 5105 falls in the
        /// first range, 4125 is in the second list and 3455 is in the fourth. Numbers in no check
        /// return null.
        /// </summary>
        private static int? AtomClassYear(int num)
        {
            if ((num >= 4500 && num < 4600) || (num >= 5100 && num < 5200) || (num >= 6000 && num < 6100)) return 2021;
            if (num == 4020 || num == 4025 || num == 4120 || num == 4125 || num == 5030 || num == 5040) return 2020;
            if (num == 4000 || num == 4005 || num == 4100 || num == 4105 || num == 5000 || num == 5005) return 2018;
            if (num == 3350 || num == 3450 || num == 3355 || num == 3455 || num == 4200) return 2016;
            if ((num >= 3000 && num < 3200) || num == 3700 || num == 3710) return 2015;
            if ((num >= 2800 && num < 3000) || (num >= 3500 && num < 3600)) return 2013;
            return null;
        }

        // ----------------------------------------------------------------- AMD

        private static void Amd(string n, CpuFacts f)
        {
            // EPYC wins when both words appear. Neither family gets a year, and both get Unknown.
            if (n.Contains("threadripper") || n.Contains("epyc"))
            { Set(f, n.Contains("epyc") ? "AMD EPYC" : "AMD Ryzen Threadripper", null, CpuSupport.Unknown, false); return; }

            if (n.Contains("ryzen"))
            {
                // The optional words must appear in the order the pattern allows. Series is the
                // first digit of the three-digit number, so "ryzen ai 9 hx 370" gives series 3.
                // "ai max" changes only the label and the series 3 year.
                var ai = Regex.Match(n, @"ryzen ai (?:max\+? )?(?:pro )?(?:[3579] )?(?:pro )?(?:hx )?(?:pro )?(\d)\d{2}");
                if (ai.Success)
                {
                    int series = ai.Groups[1].Value[0] - '0';
                    bool max = n.Contains("ai max");
                    int? y = series == 4 ? 2026 : series == 3 ? (max ? 2025 : 2024) : default(int?);
                    Set(f, "AMD Ryzen AI " + (max ? "Max " : "") + series + "00 series", y, CpuSupport.Yes, false);
                    return;
                }
                // Any "ryzen z" followed by a digit gets Yes with no year.
                if (Regex.IsMatch(n, @"ryzen z\d"))
                { Set(f, "AMD Ryzen Z-series", null, CpuSupport.Yes, false); return; }
                // Series is num / 1000, so "ryzen 7 5800x" gives series 5 with suffix "x". A u, h
                // or c suffix marks the part as mobile. Mobile series 7 numbers ending in 20 (7520
                // % 100 == 20) skip RyzenYear and get their own year. Series 1 is No, and series 2
                // and up are Yes.
                var r = Regex.Match(n, @"ryzen (?:pro )?(?:[3579] )?(?:pro )?(\d{4})([a-z0-9]*)");
                if (r.Success)
                {
                    int num = int.Parse(r.Groups[1].Value, CultureInfo.InvariantCulture);
                    string suffix = r.Groups[2].Value;
                    int series = num / 1000;
                    bool mobile = suffix.StartsWith("u", StringComparison.Ordinal) || suffix.StartsWith("h", StringComparison.Ordinal) || suffix.StartsWith("c", StringComparison.Ordinal);
                    int? y = mobile && series == 7 && num % 100 == 20 ? 2022 : RyzenYear(series, mobile);
                    Set(f, "AMD Ryzen " + series + "000 series", y, series >= 2 ? CpuSupport.Yes : CpuSupport.No, false);
                    return;
                }
                // Handles three-digit numbers after a tier digit, for example "ryzen 5 220" gives
                // series 2. Only series 1 and 2 get a year. Four-digit names never get here
                // because the pattern above takes them first.
                var p = Regex.Match(n, @"ryzen (?:pro )?[3579] (?:pro )?(\d)\d{2}\b");
                if (p.Success)
                {
                    int series = p.Groups[1].Value[0] - '0';
                    Set(f, "AMD Ryzen " + series + "00 series", series == 1 || series == 2 ? 2025 : default(int?), CpuSupport.Yes, false); return;
                }
                // Fallback for a Ryzen name with no recognised number: no year and Unknown.
                Set(f, "AMD Ryzen", null, CpuSupport.Unknown, false); return;
            }

            if (n.Contains("athlon"))
            {
                // The series comes from the first digit of the four-digit number. Only 7xxx and
                // 3xxx get a year, and every match is Yes and entry-level.
                var g = Regex.Match(n, @"athlon (gold|silver) (?:pro )?(\d)\d{3}");
                if (g.Success)
                {
                    int series = g.Groups[2].Value[0] - '0';
                    Set(f, "AMD Athlon", series == 7 ? 2022 : series == 3 ? 2020 : default(int?), CpuSupport.Yes, true); return;
                }
                if (Regex.IsMatch(n, @"athlon (pro )?300u"))
                { Set(f, "AMD Athlon", 2019, CpuSupport.Yes, true); return; }
                // Any other Athlon with a 3 followed by three digits is Yes. The rest are Unknown.
                Set(f, "AMD Athlon", null, Regex.IsMatch(n, @"athlon (pro )?3\d{3}") ? CpuSupport.Yes : CpuSupport.Unknown, true);
                return;
            }

            // Group 2 is the first digit of the four-digit number and picks the year, so
            // "a10-9600p" gives series 9. FX parts get a year only with a p suffix. A4, A6, E1 and
            // E2 are marked entry-level and take a different year for series 7. Support is always
            // No.
            var a = Regex.Match(n, @"\b(a4|a6|a8|a9|a10|a12|e1|e2|fx)-(\d)(\d{3})([a-z]?)");
            if (a.Success)
            {
                int series = a.Groups[2].Value[0] - '0';
                string fam = a.Groups[1].Value;
                bool small = fam == "a4" || fam == "a6" || fam == "e1" || fam == "e2";
                int? y = null;
                if (fam != "fx" || a.Groups[4].Value == "p")
                    switch (series)
                    {
                        case 3: y = 2011; break;
                        case 4: y = 2012; break;
                        case 5: y = 2013; break;
                        case 6: y = 2014; break;
                        case 7: y = small ? 2015 : 2014; break;
                        case 8: y = 2015; break;
                        case 9: y = 2016; break;
                    }
                Set(f, "AMD " + fam.ToUpperInvariant() + " (before Ryzen)", y, CpuSupport.No, small);
                return;
            }
            // Older family names without a recognised number are No and entry-level.
            if (n.Contains("phenom") || n.Contains("sempron") || n.Contains("turion"))
            { Set(f, "AMD processor from before Ryzen", null, CpuSupport.No, true); return; }
            Set(f, "AMD processor", null, CpuSupport.Unknown, false);
        }

        /// <summary>
        /// The mobile flag changes the year only for series 2, 5, 7 and 9. Series 0 or above 9
        /// returns null.
        /// </summary>
        private static int? RyzenYear(int series, bool mobile)
        {
            switch (series)
            {
                case 1: return 2017;
                case 2: return mobile ? 2017 : 2018;
                case 3: return 2019;
                case 4: return 2020;
                case 5: return mobile ? 2021 : 2020;
                case 6: return 2022;
                case 7: return mobile ? 2023 : 2022;
                case 8: return 2024;
                case 9: return mobile ? 2025 : 2024;
                default: return null;
            }
        }

        // ----------------------------------------------------------------- Arm

        private static void Arm(string n, CpuFacts f)
        {
            // X2 forms are tested before the X patterns, so a name carrying either marker is
            // labelled by the first check it meets.
            if (Regex.IsMatch(n, @"\bx2 |x2e?\d|x2p")) { Set(f, "Snapdragon X2", 2026, CpuSupport.Yes, false); return; }
            if (Regex.IsMatch(n, @"x1[ep]?-?\d|x elite|x plus|snapdragon x\b")) { Set(f, "Snapdragon X", 2024, CpuSupport.Yes, false); return; }
            if (n.Contains("8cx gen 3")) { Set(f, "Snapdragon 8cx Gen 3", 2022, CpuSupport.Yes, false); return; }
            if (n.Contains("sq3")) { Set(f, "Microsoft SQ3", 2022, CpuSupport.Yes, false); return; }
            if (n.Contains("sq2")) { Set(f, "Microsoft SQ2", 2020, CpuSupport.Yes, false); return; }
            if (n.Contains("sq1")) { Set(f, "Microsoft SQ1", 2019, CpuSupport.Yes, false); return; }
            // 835 and 850 are matched only as whole numbers. 835 is No and 850 is Likely, and both
            // are entry-level.
            if (Regex.IsMatch(n, @"\b835\b")) { Set(f, "Snapdragon 835", 2018, CpuSupport.No, true); return; }
            if (Regex.IsMatch(n, @"\b850\b")) { Set(f, "Snapdragon 850", 2018, CpuSupport.Likely, true); return; }
            Set(f, "Arm processor", null, CpuSupport.Unknown, false);
        }

        // --------------------------------------------------------------- Short

        public static string Short(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return null;
            // The steps keep the original casing and run in order. "11th Gen Intel(R) Core(TM)
            // i5-1135G7 @ 2.40GHz" loses its marks, then the "@" tail, then "11th Gen ", then
            // "Intel ", leaving "Core i5-1135G7".
            string s = Regex.Replace(name, @"\((R|TM)\)", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s*@.*$", "");
            s = Regex.Replace(s, @"\s+(with|w/)\s+Radeon.*$", "", IgnoreCaseInvariant);
            // Each of these steps cuts a tail: the graphics description, an "N-Core Processor"
            // phrase, a trailing "Processor", or anything after a comma.
            s = Regex.Replace(s, @"\s+\S+-Core\s+Processor.*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s+Processor\s*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\s*,.*$", "");
            s = Regex.Replace(s, @"\s+RADEON\s+R\d.*$", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"\bCPU\b", "", IgnoreCaseInvariant);
            // The generation prefix is removed before the vendor prefix because it comes first in
            // the name. Only a "th" ordinal matches here.
            s = Regex.Replace(s, @"^\s*\d{1,2}th\s+Gen\s+", "", IgnoreCaseInvariant);
            s = Regex.Replace(s, @"^\s*(Intel|AMD)\s+", "", IgnoreCaseInvariant);
            while (s.Contains("  ")) s = s.Replace("  ", " ");
            s = s.Trim();
            // If cleanup leaves nothing, the trimmed original is returned instead of an empty
            // string.
            return s.Length > 0 ? s : name.Trim();
        }

        public static string Ordinal(int n)
        {
            // Using n % 100 puts 11 to 13 and 111 to 113 on "th": 12 gives "12th", 21 gives "21st"
            // and 112 gives "112th".
            int m = n % 100;
            string suffix = m >= 11 && m <= 13 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th";
            return n.ToString(CultureInfo.InvariantCulture) + suffix;
        }
    }
}
