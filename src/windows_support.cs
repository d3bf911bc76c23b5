/*
 * Maps a Windows build number and edition ID to a release record holding its version name and
 * end-of-servicing date. Find looks in the LTSC table first for LTSC editions, then falls back to
 * the general table, choosing the longer end date for Enterprise-class editions. Builds that match
 * no entry are flagged as long ended or newer than the table. The resulting WindowsRelease answers
 * whether servicing has ended on a given day and gives the display name that SavedCheck stores.
 */
using System;
using System.Linq;

namespace LanmeLio.Lifespan
{
    internal sealed class WindowsVersion
    {
        /// <summary>
        /// ShortEnd is the date applied to consumer editions and LongEnd the one for
        /// Enterprise-class editions, or for IoT editions in the LTSC table.
        /// </summary>
        public WindowsVersion(int build, int major, string version,
            DateTime shortEnd, DateTime longEnd)
        {
            Build = build;
            Major = major;
            Version = version;
            ShortEnd = shortEnd;
            LongEnd = longEnd;
        }

        public int Build { get; private set; }
        public int Major { get; private set; }
        public string Version { get; private set; }
        public DateTime ShortEnd { get; private set; }
        public DateTime LongEnd { get; private set; }
    }

    // The end dates are published by Microsoft as the "end of servicing
    // updates" for Home, Pro and Education; Enterprise and the LTSC/LTSB
    // channels run longer. A day after a date no more patches arrive.
    internal static class WindowsSupport
    {
        /// <summary>
        /// A build above this that matches no table entry is flagged NewerThanTable; for example,
        /// 26400 would be flagged.
        /// </summary>
        public const int NewestBuild = 26300;
        public const string NewestVersion = "26H2";

        // When these were last checked against Microsoft's lifecycle pages.
        public static readonly DateTime CheckedOn = new DateTime(2026, 12, 3);

        // End of servicing for Windows 10 as a whole.
        public static readonly DateTime Windows10End = new DateTime(2025, 10, 14);

        // Extended Security Updates run until October 2027 for Home and Pro
        // and until October 2028 for Business.
        public static readonly DateTime EsuConsumerEnd = new DateTime(2027, 10, 12);
        public static readonly DateTime EsuBusinessEnd = new DateTime(2028, 10, 10);

        // The releases themselves, newest first: the PC has to sit on the
        // build the table names before it counts as that version.
        private static readonly WindowsVersion[] Versions =
        {
            new WindowsVersion(28000, 11, "26H1", new DateTime(2028, 3, 14), new DateTime(2029, 3, 13)),
            new WindowsVersion(26300, 11, "26H2", new DateTime(2028, 10, 10), new DateTime(2029, 10, 9)),
            new WindowsVersion(26200, 11, "25H2", new DateTime(2027, 10, 12), new DateTime(2028, 10, 10)),
            new WindowsVersion(26100, 11, "24H2", new DateTime(2026, 10, 13), new DateTime(2027, 10, 12)),
            new WindowsVersion(22631, 11, "23H2", new DateTime(2025, 11, 11), new DateTime(2026, 11, 10)),
            new WindowsVersion(22621, 11, "22H2", new DateTime(2024, 10, 8), new DateTime(2025, 10, 14)),
            new WindowsVersion(22000, 11, "21H2", new DateTime(2023, 10, 10), new DateTime(2024, 10, 8)),
            new WindowsVersion(19045, 10, "22H2", new DateTime(2025, 10, 14), new DateTime(2025, 10, 14)),
            new WindowsVersion(19044, 10, "21H2", new DateTime(2023, 6, 13), new DateTime(2024, 6, 11)),
            new WindowsVersion(19043, 10, "21H1", new DateTime(2022, 12, 13), new DateTime(2022, 12, 13)),
            new WindowsVersion(19042, 10, "20H2", new DateTime(2022, 5, 10), new DateTime(2023, 5, 9)),
        };

        /// <summary>
        /// Used only when the edition ID marks an LTSC edition, and only for an exact build match.
        /// </summary>
        private static readonly WindowsVersion[] Ltsc =
        {
            new WindowsVersion(26100, 11, "LTSC 2024", new DateTime(2029, 10, 9), new DateTime(2034, 10, 10)),
            new WindowsVersion(19044, 10, "LTSC 2021", new DateTime(2027, 1, 12), new DateTime(2032, 1, 13)),
            new WindowsVersion(17763, 10, "LTSC 2019", new DateTime(2029, 1, 9), new DateTime(2029, 1, 9)),
            new WindowsVersion(14393, 10, "LTSB 2016", new DateTime(2026, 10, 13), new DateTime(2026, 10, 13)),
        };

        /// <summary>
        /// A null edition ID matches no prefix, so it gets consumer dates and counts as neither
        /// Enterprise nor LTSC.
        /// </summary>
        private static bool Starts(string editionId, string prefix)
        {
            return editionId != null
                && editionId.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Every LTSC prefix also starts with Enterprise or IoTEnterprise, so any LTSC edition is
        /// also classed as Enterprise.
        /// </summary>
        public static bool IsLtsc(string editionId)
        {
            return Starts(editionId, "EnterpriseS") || Starts(editionId, "IoTEnterpriseS");
        }

        /// <summary>
        /// Education and ServerRdsh are grouped with Enterprise here, so they receive LongEnd from
        /// the general table.
        /// </summary>
        public static bool IsEnterprise(string editionId)
        {
            return Starts(editionId, "Enterprise") || Starts(editionId, "Education")
                || Starts(editionId, "IoTEnterprise") || Starts(editionId, "ServerRdsh");
        }

        /// <summary>
        /// Major is derived from the build alone: 22000 and up is 11, 10240 and up is 10, and
        /// anything lower is 0, which Name shows as 8.1 or older.
        /// </summary>
        public static WindowsRelease Find(int build, string editionId)
        {
            var r = new WindowsRelease
            {
                Build = build,
                Enterprise = IsEnterprise(editionId),
                Ltsc = IsLtsc(editionId),
                Major = build >= 22000 ? 11 : (build >= 10240 ? 10 : 0)
            };

            // IoT LTSC editions take the long date and other LTSC editions the short one. For
            // example, IoTEnterpriseS on 19044 gets the LTSC 2021 long end.
            var lt = r.Ltsc ? Ltsc.FirstOrDefault(x => x.Build == build) : null;
            if (lt != null)
            {
                r.Version = lt.Version;
                r.End = Starts(editionId, "IoT") ? lt.LongEnd : lt.ShortEnd;
                return r;
            }
            // An LTSC edition on a build the LTSC table lacks is treated as a general release, but
            // it keeps its Enterprise flag and therefore the long dates.
            r.Ltsc = false;

            // Requires an exact build match. A build that falls between entries, such as 22500,
            // gets no version and no end date, so Ended stays false.
            var v = Versions.FirstOrDefault(x => x.Build == build);
            if (v != null)
            {
                r.Version = v.Version;
                r.End = r.Enterprise ? v.LongEnd : v.ShortEnd;
            }
            else if (build > 0 && build < 19042)
            {
                r.LongEnded = true;          // 8.1, 8, 7: past everything by now
            }
            else if (build > NewestBuild)
            {
                r.NewerThanTable = true;     // newer than this copy of the list
            }
            return r;
        }

        /// <summary>
        /// Chooses the business or consumer Extended Security Updates end date based on the
        /// enterprise flag.
        /// </summary>
        public static DateTime EsuEnd(bool enterprise)
        {
            return enterprise ? EsuBusinessEnd : EsuConsumerEnd;
        }
    }

    internal sealed class WindowsRelease
    {
        public int Build { get; set; }
        public int Major { get; set; }
        public string Version { get; set; }
        public DateTime? End { get; set; }
        public bool Enterprise { get; set; }
        public bool Ltsc { get; set; }

        public bool LongEnded { get; set; }     // a release line that ended long ago
        public bool NewerThanTable { get; set; } // a build past the table

        /// <summary>
        /// Compares dates only, so a release still counts as serviced on its end day and as ended
        /// from the next day. With no end date, it reports ended only when LongEnded is set.
        /// </summary>
        public bool Ended(DateTime now)
        {
            return LongEnded || (End != null && End.Value.Date < now.Date);
        }

        /// <summary>
        /// Examples: build 0 gives "Windows", 9600 gives "Windows 8.1 or older", 22631 gives
        /// "Windows 11 23H2", and an unlisted 22500 gives "Windows 11 (build 22500)".
        /// </summary>
        public string Name
        {
            get
            {
                if (Build <= 0) return "Windows";
                if (Major == 0) return "Windows 8.1 or older";
                return "Windows " + Major + (Version == null ? " (build " + Build + ")"
                                                             : " " + Version);
            }
        }
    }
}
