using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanmeLio.Lifespan
{
    // One line of a then / now / change table.
    internal sealed class CompareRow
    {
        public string Label { get; set; }
        public string Then { get; set; }
        public string Now { get; set; }
        public string Change { get; set; }
        public LanmeLio.Kit.Tone Tone { get; set; }
    }

    // The same headline numbers measured at two different moments, laid out as
    // then / now / change, so wear and worsening read as trends rather than
    // single points. A value measured at only one end shows a dash at the other.
    internal static class Comparison
    {
        public static List<CompareRow> Build(SavedCheck then, SavedCheck now)
        {
            var rows = new List<CompareRow>();

            // Scores are whole numbers, so a move of 3 or more gets a tone. A move of 1 or 2 stays
            // neutral as noise.
            Add(rows, "Condition score", then.Score, now.Score, "", "0", 3, true);
            rows.Add(new CompareRow
            {
                Label = "Expected useful life",
                Then = then.Life ?? "—", Now = now.Life ?? "—",
                Change = "",
                Tone = LanmeLio.Kit.Tone.Neutral
            });

            // Wear: the battery and the drive only change this way.
            if (then.BatteryHealth != null || now.BatteryHealth != null)
            {
                // The battery rows appear when either check had a battery. A machine that gained
                // or lost one shows a dash on the side without it.
                Add(rows, "Battery health", then.BatteryHealth, now.BatteryHealth, "%", "0.#", 1);
                Add(rows, "Battery full charge", then.BatteryWh, now.BatteryWh, " Wh", "0.#",
                    matters: 0.5);
                // double.MaxValue as the threshold means the tone is never set. Cycles only climb,
                // and the count alone says nothing good or bad.
                Add(rows, "Battery cycles", then.Cycles, now.Cycles, "", "#,##0", double.MaxValue);
            }
            Add(rows, "Drive life used", then.DriveUsed, now.DriveUsed, "%", "0", 1, false);
            Add(rows, "Drive hours", then.DriveHours, now.DriveHours, " h", "#,##0",
                double.MaxValue);

            // Changes you can act on.
            Add(rows, "Memory", then.MemoryGb, now.MemoryGb, " GB", "0", 1);
            Add(rows, "Free space", then.FreeGb, now.FreeGb, " GB", "#,##0.#", 5);
            // Fewer crashes is the good direction. For example, 4 → 1 reads "−3" in the Good tone.
            Add(rows, "Crashes in 30 days", then.Crashes, now.Crashes, "", "0", 1, false);

            if (then.Windows != null || now.Windows != null)
            {
                rows.Add(new CompareRow
                {
                    Label = "Windows",
                    Then = then.Windows ?? "—", Now = now.Windows ?? "—",
                    Change = then.Windows == now.Windows ? "same" : "changed",
                    Tone = LanmeLio.Kit.Tone.Neutral
                });
            }
            return rows;
        }

        // An up or down in the number is not the same as it having got worse:
        // more memory is up, fewer crashes is down. higherIsBetter says which is which.
        private static void Add(List<CompareRow> rows, string label,
            double? then, double? now, string unit, string format,
            double matters = 0, bool higherIsBetter = true)
        {
            // A figure missing from both checks gets no row at all, rather than a row of dashes.
            if (then == null && now == null) return;
            var r = new CompareRow { Label = label };
            r.Then = then == null ? "—" : then.Value.ToString(format, C) + unit;
            r.Now = now == null ? "—" : now.Value.ToString(format, C) + unit;
            r.Change = "";

            if (then != null && now != null)
            {
                // Rounding to one decimal comes before the zero test, so drift below 0.05, such as
                // 120.02 → 120.04 GB of free space, reads "same".
                var d = Math.Round(now.Value - then.Value, 1);
                // Percent values change in percentage points. For example, 92% → 88% reads "−4
                // pts", not "−4%".
                r.Change = d == 0 ? "same"
                    : (d > 0 ? "+" : "−") + Math.Abs(d).ToString(format, C)
                      + (unit == "%" ? " pts" : unit);
                // With the default threshold of 0, any difference that survives rounding gets a
                // tone. Free space uses 5, so 120.0 → 116.5 GB stays neutral.
                if (Math.Abs(d) >= matters)
                    r.Tone = (d > 0) == higherIsBetter ? LanmeLio.Kit.Tone.Good : LanmeLio.Kit.Tone.Warn;
            }
            rows.Add(r);
        }

        /// <summary>
        /// Invariant culture keeps the decimal point and the grouping comma the same on every
        /// locale.
        /// </summary>
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;
    }
}
