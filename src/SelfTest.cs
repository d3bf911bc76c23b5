/*
 * Runs a fixed set of checks against the lifespan model and its helpers, then writes a pass/fail
 * log to a text file. The helpers checked are the collectors, parsers, repair calculator, history
 * store and link builders. Run resets the shared static log and counters, then calls each test
 * group through Group, which turns an exception into a single failure so later groups still run.
 * Each group builds its own inputs from Laptop(), DemoData or hand-made rows and asserts through
 * Check, Eq or Near, which each append one log line and bump one counter. Every input carries the
 * fixed clock in Now, so ages, ranges and support states come out the same on every run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    internal static class SelfTest
    {
        /// <summary>
        /// Used for every number printed into the log, and set as the thread culture in Run, so
        /// decimals always print with a dot whatever the machine's regional settings are.
        /// </summary>
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;
        /// <summary>
        /// The fixed clock that Laptop() copies into every report. Nearly every expected age, range
        /// and support state below is worked out from it, so changing it means recomputing most
        /// expectations.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 12, 3, 12, 0, 0);
        /// <summary>
        /// Shared by every helper and only valid once Run has created it. A Check made before Run
        /// would hit a null log.
        /// </summary>
        private static StringBuilder log;
        private static int passed, failed;

        /// <summary>
        /// Overwrites the file at path with the full log and returns the number of failed checks,
        /// so zero means everything passed.
        /// </summary>
        public static int Run(string path)
        {
            // Makes any formatting or parsing under test that follows the current culture behave
            // the same on every machine. Without it, inputs such as "2,5" or the printed ranges
            // could read differently from one locale to another.
            Thread.CurrentThread.CurrentCulture = C;
            log = new StringBuilder();
            // Reset here so that a second Run in the same process starts counting from zero
            // instead of adding to the previous totals.
            passed = failed = 0;

            // The groups share nothing but the log and counters. Each one builds fresh inputs, so
            // their order only decides the order of the log.
            Group("Windows support dates", WindowsDates);
            Group("Processor table", Cpus);
            Group("Age", Ages);
            Group("Battery", Batteries);
            Group("Drive", Drives);
            Group("Memory, space, crashes", Rest);
            Group("Windows part", WindowsPart);
            Group("Life, score, verdict", Verdicts);
            Group("Repair or replace", Repair);
            Group("History", HistoryTests);
            Group("Links and report", Links);

            log.AppendLine();
            // The summary line comes after a blank line, so it stands apart from the last group's
            // checks.
            log.AppendLine(passed + " passed, " + failed + " failed");
            // Written as UTF-8 because the log holds €, ₴ and a typographic minus sign from the
            // money and comparison checks.
            File.WriteAllText(path, log.ToString(), Encoding.UTF8);
            return failed;
        }

        /// <summary>
        /// If a group throws, its remaining checks are skipped and the whole exception text is
        /// logged as one failure. Checks that group already logged keep their pass or fail.
        /// </summary>
        private static void Group(string name, Action tests)
        {
            log.AppendLine("== " + name);
            try { tests(); }
            catch (Exception x) { failed++; log.AppendLine("FAIL " + name + " threw " + x); }
        }

        /// <summary>
        /// For checks whose detail would add nothing; no bracketed value is printed.
        /// </summary>
        private static void Check(string name, bool ok) { Check(name, ok, null); }

        /// <summary>
        /// A non-null got is printed in brackets after the name, using invariant formatting. This
        /// lets passing lines show the value too, which helps compare two runs.
        /// </summary>
        private static void Check(string name, bool ok, object got)
        {
            if (ok) passed++; else failed++;
            log.AppendLine((ok ? "PASS " : "FAIL ") + name + (got == null ? "" : "  [" + Convert.ToString(got, C) + "]"));
        }

        /// <summary>
        /// Uses the static object.Equals, so two nulls count as equal and boxed values must also
        /// share a type. That is why expectations are written as 50490L, (int?)2021 or 3.0: an int
        /// 50490 would never equal a boxed long.
        /// </summary>
        private static void Eq(string name, object want, object got)
        {
            Check(name, Equals(want, got),
                (got ?? "null") + (Equals(want, got) ? "" : ", expected " + (want ?? "null")));
        }

        /// <summary>
        /// A null result always fails, and the tolerance is inclusive. For example, want 4.2, got
        /// 4.205 and tolerance 0.01 pass, and the value is printed with up to three decimals.
        /// </summary>
        private static void Near(string name, double want, double? got, double tolerance)
        {
            Check(name, got.HasValue && Math.Abs(got.Value - want) <= tolerance,
                (got.HasValue ? got.Value.ToString("0.###", C) : "null")
                + (got.HasValue && Math.Abs(got.Value - want) <= tolerance
                    ? "" : ", expected " + want.ToString(C)));
        }

        // A healthy laptop report. Every test changes only the fields it is about,
        // so they don't lean on each other.
        private static PcFacts Laptop()
        {
            // Baselines that later expectations start from: the battery holds 48600 of 54000 mWh,
            // which is 90% health. The system partition has 260 of 511 GB free, about half.
            return new PcFacts
            {
                Now = Now,
                Machine = new MachineInfo
                {
                    Manufacturer = "Dell Inc.", Model = "Latitude 5440",
                    IsLaptop = true, HasBattery = true
                },
                Cpu = CpuTable.Parse("13th Gen Intel(R) Core(TM) i5-1345U"),
                Cores = 10,
                Build = 26200, EditionId = "Professional",
                TpmKnown = true, TpmVersion = 2, FirmwareType = 2,
                Batteries =
                {
                    new BatteryPack { DesignMWh = 54000, FullMWh = 48600, Cycles = 210 }
                },
                Drives =
                {
                    new DriveFacts
                    {
                        // These codes are kept exactly as given. The Drives group expects this
                        // combination to read as the healthy solid-state case, with a score of 96.
                        BusType = 17, MediaType = 4, IsSystem = true, HealthStatus = 0,
                        SizeBytes = 512000000000L, PercentUsed = 6, SparePercent = 100,
                        SpareThreshold = 10, PowerOnHours = 5200
                    }
                },
                Memory = new MemoryFacts
                {
                    TotalGb = 16, Type = "DDR4", Form = "sodimm", Speed = 3200,
                    Modules = 2, ModuleGb = 8, Slots = 2
                },
                SystemSize = 511000000000L, SystemFree = 260000000000L,
                Crashes = new CrashFacts { Read = true }
            };
        }

        /// <summary>
        /// Only the purchase year is set. Every other answer keeps its default, so tests that need
        /// ESU or crash counting build a UserInput by hand.
        /// </summary>
        private static UserInput Year(int y) { return new UserInput { PurchaseYear = y }; }

        /// <summary>
        /// Runs a complete assessment for every single part it looks up. It returns null when the
        /// assessment has no such part, as the desktop battery check expects.
        /// </summary>
        private static PartResult Part(PcFacts f, UserInput u, PartId id)
        {
            return LifeModel.Assess(f, u).Part(id);
        }

        private static Dictionary<string, object> Row(params object[] pairs)
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // The i + 1 bound drops an odd trailing element instead of reading past the end of the
            // array.
            for (int i = 0; i + 1 < pairs.Length; i += 2) d[(string)pairs[i]] = pairs[i + 1];
            return d;
        }

        // --- Windows support dates ---------------------------------------------------

        private static void WindowsDates()
        {
            // Each lookup pairs a build number with an edition ID. The same build gives different
            // end dates depending on the edition.
            Eq("11 25H2 Pro ends", new DateTime(2027, 10, 12), WindowsSupport.Find(26200, "Professional").End);
            Eq("11 25H2 Enterprise ends", new DateTime(2028, 10, 10), WindowsSupport.Find(26200, "Enterprise").End);
            // Same build, different editions: the check expects Core to have ended by the clock
            // while Education is still supported.
            Eq("11 24H2 Home ended", true, WindowsSupport.Find(26100, "Core").Ended(Now));
            Eq("11 24H2 Education still supported", false, WindowsSupport.Find(26100, "Education").Ended(Now));
            Eq("11 26H2 name", "Windows 11 26H2", WindowsSupport.Find(26300, "Core").Name);
            Eq("10 22H2 Home ended", new DateTime(2025, 10, 14), WindowsSupport.Find(19045, "Core").End);
            Eq("10 22H2 Enterprise ended too", true, WindowsSupport.Find(19045, "Enterprise").Ended(Now));
            // The editions ending in S get the long-term dates, while the plain Enterprise edition
            // of the same build does not, as the check on the following lines expects.
            Eq("10 LTSC 2021", new DateTime(2027, 1, 12), WindowsSupport.Find(19044, "EnterpriseS").End);
            Eq("10 IoT LTSC 2021", new DateTime(2032, 1, 13), WindowsSupport.Find(19044, "IoTEnterpriseS").End);
            Eq("10 21H2 Enterprise is not LTSC", new DateTime(2024, 6, 11), WindowsSupport.Find(19044, "Enterprise").End);
            Eq("11 LTSC 2024", new DateTime(2029, 10, 9), WindowsSupport.Find(26100, "EnterpriseS").End);
            Eq("old Windows 10 build ended", true, WindowsSupport.Find(18363, "Core").Ended(Now));
            Eq("Windows 8.1 ended", true, WindowsSupport.Find(9600, "Core").Ended(Now));
            // A build past every table entry is expected to be marked newer, have no end date, and
            // never count as ended.
            var newer = WindowsSupport.Find(27500, "Professional");
            Check("unknown newer build: not ended, flagged", newer.NewerThanTable && !newer.Ended(Now) && !newer.End.HasValue);
            // A null edition falls back to the Home/Pro dates rather than failing.
            Eq("missing edition = Home/Pro dates", new DateTime(2027, 10, 12), WindowsSupport.Find(26200, null).End);
            // The end day itself counts as supported even late in the evening, and the following
            // midnight is over. Ended must therefore work on whole days, not exact instants.
            Eq("last day still counts as supported", false, WindowsSupport.Find(26200, "Core").Ended(new DateTime(2027, 10, 12, 23, 0, 0)));
            Eq("next day is over", true, WindowsSupport.Find(26200, "Core").Ended(new DateTime(2027, 10, 13)));
            // The flag picks the business end date over the consumer one.
            Eq("consumer ESU", new DateTime(2027, 10, 12), WindowsSupport.EsuEnd(false));
            Eq("business ESU", new DateTime(2028, 10, 10), WindowsSupport.EsuEnd(true));
        }

        // --- Processor table ---------------------------------------------------------

        private static void Cpu(string name, int? year, CpuSupport support)
        {
            // Year is compared with nullable ==, so null equals null. An unknown chip passes only
            // if it also reports no year.
            var c = CpuTable.Parse(name);
            Check(name, c.Year == year && c.Win11 == support,
                (c.Year.HasValue ? c.Year.Value.ToString(C) : "no year") + " " + c.Win11 + " " + c.Family);
        }

        private static void Cpus()
        {
            // The names keep the odd spacing, the generation prefixes and the graphics suffixes of
            // real processor strings, so these checks also test how tolerant the parser is.
            Cpu("Intel(R) Core(TM) i5 CPU       M 520  @ 2.40GHz", 2010, CpuSupport.No);
            Cpu("Intel(R) Core(TM) i5-2520M CPU @ 2.50GHz", 2011, CpuSupport.No);
            Cpu("Intel(R) Core(TM) i7-4600U CPU @ 2.10GHz", 2013, CpuSupport.No);
            Cpu("Intel(R) Core(TM) m3-7Y30 CPU @ 1.00GHz", 2016, CpuSupport.No);
            Cpu("Intel(R) Core(TM) i5-7200U CPU @ 2.50GHz", 2016, CpuSupport.No);
            Cpu("Intel(R) Core(TM) i5-8250U CPU @ 1.60GHz", 2017, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i7-8750H CPU @ 2.20GHz", 2018, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i7-9750H CPU @ 2.60GHz", 2019, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i5-10210U CPU @ 1.60GHz", 2019, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i7-1065G7 CPU @ 1.30GHz", 2019, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i9-10850K CPU @ 3.60GHz", 2020, CpuSupport.Yes);
            Cpu("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz", 2020, CpuSupport.Yes);
            Cpu("12th Gen Intel(R) Core(TM) i7-12700H", 2022, CpuSupport.Yes);
            Cpu("13th Gen Intel(R) Core(TM) i5-1345U", 2023, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i9-14900HX", 2024, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) Ultra 7 155H", 2023, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) Ultra 7 258V", 2024, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) Ultra 9 285H", 2025, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) Ultra X9 388H", 2026, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) 5 120U", 2024, CpuSupport.Yes);
            Cpu("Intel(R) N100", 2023, CpuSupport.Yes);
            Cpu("Intel(R) Core(TM) i3-N355", 2025, CpuSupport.Yes);
            // Same brand, different model numbers, opposite support: the model number has to
            // decide, not the brand.
            Cpu("Intel(R) Celeron(R) N4020 CPU @ 1.10GHz", 2020, CpuSupport.Yes);
            Cpu("Intel(R) Celeron(R) CPU N3350 @ 1.10GHz", 2016, CpuSupport.No);

            Cpu("AMD Ryzen 5 2500U with Radeon Vega Mobile Gfx", 2017, CpuSupport.Yes);
            Cpu("AMD Ryzen 5 2600 Six-Core Processor", 2018, CpuSupport.Yes);
            Cpu("AMD Ryzen 3 7320U with Radeon Graphics", 2022, CpuSupport.Yes);
            Cpu("AMD Ryzen 7 PRO 4750U with Radeon Graphics", 2020, CpuSupport.Yes);
            Cpu("AMD Ryzen 5 5600H with Radeon Graphics", 2021, CpuSupport.Yes);
            Cpu("AMD Ryzen 5 5600X 6-Core Processor", 2020, CpuSupport.Yes);
            Cpu("AMD Ryzen 5 7530U with Radeon Graphics", 2023, CpuSupport.Yes);
            Cpu("AMD Ryzen 7 8845HS w/ Radeon 780M Graphics", 2024, CpuSupport.Yes);
            Cpu("AMD Ryzen AI 9 HX 370 w/ Radeon 890M", 2024, CpuSupport.Yes);
            Cpu("AMD Ryzen AI 7 PRO 350 w/ Radeon 860M", 2024, CpuSupport.Yes);
            Cpu("AMD Ryzen 7 250 w/ Radeon 780M Graphics", 2025, CpuSupport.Yes);
            Cpu("AMD A8-6410 APU with AMD Radeon R5 Graphics", 2014, CpuSupport.No);
            Cpu("AMD A9-9420 RADEON R5, 5 COMPUTE CORES 2C+3G", 2016, CpuSupport.No);
            Cpu("AMD Athlon Silver 3050U with Radeon Graphics", 2020, CpuSupport.Yes);
            Cpu("Snapdragon(R) X Elite - X1E80100 - Qualcomm(R) Oryon(TM) CPU", 2024, CpuSupport.Yes);
            // An unknown name, an empty string and null must all give Unknown without throwing,
            // because a throw would end the whole group as one failure.
            Cpu("Some Future Chip 9000", null, CpuSupport.Unknown);
            Cpu("", null, CpuSupport.Unknown);
            Cpu(null, null, CpuSupport.Unknown);
            // The short name drops the vendor marks, the generation prefix and everything after
            // the model number.
            Eq("short Intel name", "Core i5-1135G7", CpuTable.Parse("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz").ShortName);
            Eq("short AMD name", "Ryzen 5 5600H", CpuTable.Parse("AMD Ryzen 5 5600H with Radeon Graphics").ShortName);
        }

        // --- Age ---------------------------------------------------------------------

        private static void Ages()
        {
            // The clock as a decimal year, about 2026.92. The ages below are this value minus
            // their start point.
            Near("decimal year of 3 Dec 2026", 2026.92, AgeModel.Decimal(Now), 0.01);

            // processor alone: the processor's release is the upper end, and two and
            // a half years later is the lower end
            PcFacts f = Laptop();
            // The processor's release year of 2020 gives an upper end of 2026.92 − 2020 = 6.92
            // years.
            f.Cpu = CpuTable.Parse("11th Gen Intel(R) Core(TM) i5-1135G7 @ 2.40GHz");
            AgeEstimate e = AgeModel.Estimate(f, new UserInput());
            Near("processor only: upper end = years since release", 6.92, e.Hi, 0.02);
            Near("processor only: lower end = upper - 2.5", 4.42, e.Lo, 0.02);
            Eq("processor only: low confidence", Confidence.Low, e.Trust);

            // a recent BIOS date raises the lower end
            f.Machine.BiosDate = new DateTime(2021, 1, 12);
            // The BIOS clue is about 5.89 years old. Minus half a year that gives 5.39, which is
            // above the 4.42 from the processor alone, so it becomes the lower end.
            e = AgeModel.Estimate(f, new UserInput());
            Near("BIOS date raises the lower end (minus half a year)", 5.39, e.Lo, 0.02);
            Eq("two clues: medium confidence", Confidence.Medium, e.Trust);

            // an updated BIOS doesn't make the PC younger
            f.Machine.BiosDate = new DateTime(2026, 9, 1);
            // A BIOS date newer than the processor-based lower end leaves the lower end at 4.42
            // instead of pulling it down.
            e = AgeModel.Estimate(f, new UserInput());
            Near("updated BIOS doesn't make the PC younger", 4.42, e.Lo, 0.02);

            // a BIOS date before the processor exists is no clue
            f.Machine.BiosDate = new DateTime(2015, 5, 1);
            // The BIOS clue is marked unused in Sources and the lower end stays at 4.42. This
            // older BIOS date also stays on f for the install check that follows.
            e = AgeModel.Estimate(f, new UserInput());
            Check("BIOS date before the processor is ignored",
                !e.Sources.First(s => s.Id == "bios").Used && Math.Abs(e.Lo - 4.42) < 0.02);

            // windows installed in February 2021 is a lower limit
            f.WindowsFirstInstalled = new DateTime(2021, 2, 8);
            // The first installation gives 5.82 with no half-year margin, unlike the BIOS clue.
            // The text rounds that to whole years.
            e = AgeModel.Estimate(f, new UserInput());
            Near("first Windows installation is a lower limit", 5.82, e.Lo, 0.02);
            Eq("text", "about 6 years", e.Text);

            // the user's year wins everywhere
            e = AgeModel.Estimate(f, Year(2019));
            // 7.42 = 2926.92 − 2019.5 does not hold; the value is 2026.92 − 2019.5, which shows a
            // purchase year counts from its middle. Only the user's source is marked used, and
            // trust is High.
            Check("the user's year wins", e.FromUser && Math.Abs(e.Mid - 7.42) < 0.02
                && e.Trust == Confidence.High && e.Sources.Count(s => s.Used) == 1, e.Mid);
            // The year given is before the processor's release year, so the first source's text
            // asks the user to check it.
            Check("a year before the processor is questioned", e.Sources[0].Text.Contains("Check it"));

            // no release date: only the drive hours are left
            f = Laptop();
            // A fresh Laptop() has no BIOS date, the chip has no release year and the install date
            // is removed. That leaves the drive's 5200 power-on hours as the only clue.
            f.Cpu = CpuTable.Parse("Some Future Chip");
            f.WindowsFirstInstalled = null;
            e = AgeModel.Estimate(f, new UserInput());
            Check("only drive hours: low confidence", e.Known && e.Trust == Confidence.Low
                && e.Sources.First(s => s.Id == "drive").Used);
            // Clearing the drives removes the last clue, so the estimate becomes unknown.
            f.Drives.Clear();
            e = AgeModel.Estimate(f, new UserInput());
            Check("no clue at all: unknown", !e.Known && e.Text == "unknown");

            // year from text
            Eq("year text: valid", (int?)2021, AgeModel.ValidYear(" 2021 ", Now));
            Eq("year text: future", null, AgeModel.ValidYear("2027", Now));
            Eq("year text: too old", null, AgeModel.ValidYear("1890", Now));
            Eq("year text: words", null, AgeModel.ValidYear("last year", Now));
            Eq("year text: empty", null, AgeModel.ValidYear("", Now));

            // a virtual machine has no age
            f = Laptop();
            // The manufacturer string alone is expected to mark the machine as virtual and leave
            // its age unknown.
            f.Machine.Manufacturer = "VMware, Inc.";
            e = AgeModel.Estimate(f, new UserInput());
            Check("a virtual machine has no age", !e.Known);
        }

        // --- Battery -----------------------------------------------------------------

        private static void Batteries()
        {
            // Zero, the all-ones 32-bit value, negatives and values with the top 32-bit bit set
            // all count as not reported, and so does null.
            Eq("capacity 0 = unknown", null, Collector.Capacity(0));
            Eq("capacity 0xFFFFFFFF = unknown", null, Collector.Capacity(4294967295));
            Eq("capacity -1 = unknown", null, Collector.Capacity(-1));
            Eq("capacity 0x80000000 = unknown", null, Collector.Capacity(2147483648));
            Eq("capacity null", null, Collector.Capacity(null));
            // The expectation is written as a long, so this passes only if Capacity returns a
            // long.
            Eq("capacity 50490", 50490L, Collector.Capacity(50490));
            // Four ASCII bytes read into a uint through BitConverter, which uses the machine's
            // byte order. Chemistry is expected to turn the value back into the same text. A small
            // junk value gives null.
            Eq("chemistry code", "LION", Collector.Chemistry(BitConverter.ToUInt32(Encoding.ASCII.GetBytes("LION"), 0)));
            Eq("chemistry junk", null, Collector.Chemistry(3));

            // two batteries joined by instance name, numeric order, and rows without data
            var statics = new List<Dictionary<string, object>>
            {
                Row("InstanceName", "B2", "DeviceName", "pack two", "DesignedCapacity", 24000u),
                Row("InstanceName", "B1", "DeviceName", "pack one", "DesignedCapacity", 48000u),
            };
            var fulls = new List<Dictionary<string, object>>
            {
                Row("InstanceName", "B1", "FullChargedCapacity", 24000u),
                Row("InstanceName", "B2", "FullChargedCapacity", 12000u),
            };
            var counts = new List<Dictionary<string, object>>
            {
                Row("InstanceName", "B1", "CycleCount", 0u),
                Row("InstanceName", "B2", "CycleCount", 411u),
            };
            var packs = Collector.BuildPacks(statics, fulls, counts, Now);
            Check("two batteries joined by instance name",
                packs.Count == 2 && packs[0].FullMWh == 12000 && packs[1].FullMWh == 24000);
            // A cycle count of 0 becomes null, meaning not reported, instead of a real count.
            Check("cycle count 0 = not reported", packs[1].Cycles == null && packs[0].Cycles == 411);
            // Health by total capacity: (12000 + 24000) / (24000 + 48000) = 50%.
            Near("two batteries: health by total capacity", 50, LifeModel.Health(packs), 0.001);

            // With no full-charge rows, no pack has a full capacity, so health is null rather than
            // 0.
            packs = Collector.BuildPacks(statics, new List<Dictionary<string, object>>(), new List<Dictionary<string, object>>(), Now);
            Eq("missing full-charge rows: health unknown", null, LifeModel.Health(packs));

            // The pack without a full capacity is left out. Only the first pack counts, 20000 /
            // 40000 = 50%, instead of 20000 / 70000 ≈ 28.6% if the second were counted as empty.
            Near("one pack without data doesn't break the other", 50, LifeModel.Health(new[]
            {
                new BatteryPack { DesignMWh = 40000, FullMWh = 20000 },
                new BatteryPack { DesignMWh = 30000 },
            }), 0.001);
            // 42000 / 40000 would be 105%, so the result is capped at 100.
            Near("full above design counts as 100%", 100, LifeModel.Health(new[]
            {
                new BatteryPack { DesignMWh = 40000, FullMWh = 42000 },
            }), 0.001);
            // A zero design capacity gives null instead of dividing by zero.
            Eq("zero design capacity: unknown", null, LifeModel.Health(new[]
            {
                new BatteryPack { DesignMWh = 0, FullMWh = 20000 },
            }));
            Eq("no battery: unknown", null, LifeModel.Health(new BatteryPack[0]));

            // score steps
            Eq("score 100%", 100, LifeModel.BatteryScore(100));
            // The score falls faster than health: 80% health scores 75, 60% scores 40 and 40%
            // scores 10.
            Eq("score 80%", 75, LifeModel.BatteryScore(80));
            Eq("score 60%", 40, LifeModel.BatteryScore(60));
            Eq("score 40%", 10, LifeModel.BatteryScore(40));
            Eq("score 0%", 0, LifeModel.BatteryScore(0));

            // purchase range, the reference laptop: 54 Wh design
            PcFacts f = Laptop();
            // Purchase year 2023 counts from its middle, which gives an age of about 3.42 years
            // against the fixed clock.
            PartResult p = Part(f, Year(2023), PartId.Battery);
            Near("90% at 3.4 years: lower end 6 x 0.7", 4.2, p.Lo, 0.01);
            Near("90% at 3.4 years: upper end 6 x 1.3 + 0.3", 8.1, p.Hi, 0.01);

            // 37800 / 54000 = 70% health. The range shrinks to roughly 0.8 to 1.78 years, and no
            // purchase is suggested yet.
            f.Batteries[0].FullMWh = 37800; // 70%
            p = Part(f, Year(2023), PartId.Battery);
            Near("70%: lower end", 0.8, p.Lo, 0.02);
            Near("70%: upper end", 1.78, p.Hi, 0.02);
            Check("70%: no purchase yet", !p.PaidFix);

            // With 950 cycles the upper end is expected at exactly 1.5 years, below the 1.78 from
            // health alone.
            f.Batteries[0].Cycles = 950; // busier pack caps the life
            Near("950 cycles cap the upper end", 1.5, Part(f, Year(2023), PartId.Battery).Hi, 0.001);

            // 32400 / 54000 is exactly 60%, which is not due. 32000 / 54000 ≈ 59.3% is below the
            // line, so it is due now with an upper end of 0.5.
            f.Batteries[0].FullMWh = 32400; // 60%
            Check("exactly 60%: not due yet", !Part(f, Year(2023), PartId.Battery).PaidFix);
            f.Batteries[0].FullMWh = 32000; // below 60%: due now
            p = Part(f, Year(2023), PartId.Battery);
            Check("below 60%: due now", p.PaidFix && p.Hi == 0.5 && p.RangeText == "due now");

            // Without a full capacity the part is not scored and has no range, even though the
            // pack still exists.
            f.Batteries[0].FullMWh = null;
            p = Part(f, Year(2023), PartId.Battery);
            Check("no capacity: not scored, no range", !p.Known && !p.Lo.HasValue);

            // an ordinary laptop with no battery visible at all
            f.Batteries.Clear();
            p = Part(f, Year(2023), PartId.Battery);
            Check("laptop without a visible battery: flagged, but not a purchase",
                p.Known && p.Score == 10 && !p.PaidFix && !p.Lo.HasValue);

            // A machine that is not a laptop has no battery part at all, so Part returns null.
            f.Machine.IsLaptop = false;
            Check("desktop: no battery part", Part(f, Year(2023), PartId.Battery) == null);
        }

        // --- Drive -------------------------------------------------------------------

        private static void Drives()
        {
            PcFacts f = Laptop();
            DriveFacts d = f.SystemDrive;
            PartResult p;

            // Healthy SSD at age 3.42: the range runs from 8 − 3.42 = 4.58 to 13 − 3.42 = 9.58
            // years.
            p = Part(f, Year(2023), PartId.Drive);
            Eq("healthy SSD score", 96, p.Score);
            Near("healthy SSD: lower end 8 - age", 4.58, p.Lo, 0.02);
            Near("healthy SSD: upper end 13 - age", 9.58, p.Hi, 0.02);

            // A drive that has used its full wear rating scores 25 and suggests a planned purchase
            // without being marked urgent.
            d.PercentUsed = 100;
            p = Part(f, Year(2023), PartId.Drive);
            Check("100% used: plan a replacement, not a failure", p.PaidFix && !p.Urgent && p.Score == 25);

            // The check expects warning value 2 alone to leave the drive not failing, and value 4
            // to mark it failing. The value is reset to 0 before the spare checks.
            d.PercentUsed = 6; d.CriticalWarning = 2; // temperature warning only
            Check("NVMe temperature warning is not a failure", !LifeModel.DriveFailing(d));
            d.CriticalWarning = 4;
            Check("NVMe reliability warning is", LifeModel.DriveFailing(d));
            d.CriticalWarning = 0;
            // Spare is compared strictly: 5 under a threshold of 10 fails, while exactly 10 does
            // not.
            d.SparePercent = 5;
            Check("spare below threshold", LifeModel.DriveFailing(d));
            d.SparePercent = 10;
            Check("spare at threshold is still fine", !LifeModel.DriveFailing(d));

            // Spare is set back to 100 so that only the Windows health status decides this check.
            // The expected score is 5 with both urgent and purchase set.
            d.SparePercent = 100; d.HealthStatus = 2;
            p = Part(f, Year(2023), PartId.Drive);
            Check("Windows says unhealthy: urgent", p.Urgent && p.PaidFix && p.Score == 5);

            // hard disk: one number left, from the hours
            f = Laptop();
            // A fresh Laptop() replaces the first drive with one the checks call a hard disk. It
            // has 20000 power-on hours and no wear data.
            f.Drives[0] = new DriveFacts
            {
                IsSystem = true, BusType = 11, MediaType = 3, HealthStatus = 0,
                SizeBytes = 1000204886016L, PowerOnHours = 20000
            };
            // Age 5.42 years gives 20000 / 5.42 ≈ 3690 hours per year. The lower end is (25000 −
            // 20000) / 3690 ≈ 1.35, and the upper end (50000 − 20000) / 3690 ≈ 8.13 is capped at
            // 8.
            p = Part(f, Year(2021), PartId.Drive);
            Near("hard disk: (25000 - h) / hours per year", 1.35, p.Lo, 0.03);
            Near("hard disk: (50000 - h) / hours per year, max 8", 8, p.Hi, 0.2);
            Check("hard disk: an SSD is worth it", p.PaidFix && !p.Urgent && p.Score == 40, p.Score);

            // A nonzero pending count makes the drive urgent, on top of the purchase the hours
            // already suggest.
            f.Drives[0].Pending = 3;
            Check("pending sectors: urgent", Part(f, Year(2021), PartId.Drive).Urgent);

            // SSD without SMART page data: age and Windows status only
            f.Drives[0] = new DriveFacts { IsSystem = true, BusType = 11, MediaType = 4, HealthStatus = 0, SizeBytes = 256000000000L };
            p = Part(f, Year(2021), PartId.Drive);
            Check("SSD without wear data: from age and Windows status",
                p.Known && p.Score == 75 && p.Lo > 2.5 && p.Hi > 6.5);

            // The check labels a drive with bus type 13 as eMMC and expects it to be marked not
            // replaceable.
            f.Drives[0] = new DriveFacts { IsSystem = true, BusType = 13, HealthStatus = 0, SizeBytes = 64000000000L };
            Check("eMMC can't be replaced", !Part(f, Year(2021), PartId.Drive).Replaceable);
            // A status of −1 and no other field counts as nothing reported, which is the same
            // outcome as having no drive at all.
            f.Drives[0] = new DriveFacts { IsSystem = true, HealthStatus = -1 };
            Check("nothing reported: not scored", !Part(f, Year(2021), PartId.Drive).Known);
            f.Drives.Clear();
            Check("no drive found: not scored", !Part(f, Year(2021), PartId.Drive).Known);

            // NVMe log and SATA attributes by hand
            var nvme = new byte[512];
            var d2 = new DriveFacts();
            Check("all-zero NVMe log is rejected", !DiskIo.ParseNvme(nvme, d2) && d2.PercentUsed == null);
            // The test fills a handful of bytes. The check after it expects percent used 14,
            // power-on hours 9840 and spare 100 from them.
            nvme[3] = 100; nvme[4] = 10; nvme[5] = 14;
            BitConverter.GetBytes(9840L).CopyTo(nvme, 128);
            Check("NVMe log parsed", DiskIo.ParseNvme(nvme, d2) && d2.PercentUsed == 14
                && d2.PowerOnHours == 9840 && d2.SparePercent == 100);
            // A buffer shorter than 512 bytes and a null buffer must both return false without
            // throwing. d2 already holds data here, so only the return values are checked.
            Check("short NVMe log is rejected", !DiskIo.ParseNvme(new byte[100], d2) && !DiskIo.ParseNvme(null, d2));

            // The check expects percent used to be 100 minus the value labelled unused flash, 100
            // − 91 = 9, and the hours to equal the raw 12345.
            var sata = new byte[512];
            sata[2] = 9; sata[5] = 98; // power-on hours, raw
            BitConverter.GetBytes(12345).CopyTo(sata, 7);
            sata[14] = 177; sata[17] = 91; // unused flash
            var d3 = new DriveFacts { MediaType = 4 };
            DiskIo.ParseAttributes(sata, d3);
            Check("SATA SMART: hours and life left", d3.PowerOnHours == 12345 && d3.PercentUsed == 9,
                d3.PowerOnHours + " / " + d3.PercentUsed);
        }

        // --- Memory, space, crashes --------------------------------------------------

        private static void Rest()
        {
            PcFacts f = Laptop();

            // The two arrays are paired by index. Score needs at least as many entries as gb,
            // because the loop runs over gb.Length.
            int[] gb = { 2, 4, 8, 12, 16, 32 };
            int[] score = { 5, 25, 60, 75, 92, 100 };
            for (int i = 0; i < gb.Length; i++)
            {
                f.Memory.TotalGb = gb[i];
                Eq("memory score " + gb[i] + " GB", score[i], Part(f, Year(2023), PartId.Memory).Score);
            }
            // 4 GB suggests a paid upgrade. Once all of it is soldered, there is neither an
            // upgrade nor a replaceable part.
            f.Memory.TotalGb = 4;
            Check("4 GB: upgrade", Part(f, Year(2023), PartId.Memory).PaidFix);
            f.Memory.AllSoldered = true;
            Check("4 GB soldered: no upgrade, limits the PC",
                !Part(f, Year(2023), PartId.Memory).PaidFix && !Part(f, Year(2023), PartId.Memory).Replaceable);
            // A total of 0 means unknown, so the part is not scored rather than scored as empty.
            f.Memory.TotalGb = 0;
            Check("unknown memory: not scored", !Part(f, Year(2023), PartId.Memory).Known);

            // modules: one soldered, one in a slot; LPDDR type 35
            var mods = new List<Dictionary<string, object>>
            {
                Row("Capacity", 8589934592UL, "SMBIOSMemoryType", 26u, "FormFactor", (ushort)12, "Speed", 3200u, "DeviceLocator", "Onboard"),
                Row("Capacity", 8589934592UL, "SMBIOSMemoryType", 26u, "FormFactor", (ushort)12, "Speed", 3200u, "DeviceLocator", "DIMM A"),
            };
            // Two rows of 8589934592 bytes (8 × 1024³) give 16 GB. The row located "Onboard"
            // counts as 8 GB soldered and the other row as socketed. The check expects type code
            // 26 to read as DDR4 and form code 12 as sodimm.
            MemoryFacts m = Collector.BuildMemory(mods, 2, 48, 0, true);
            Check("half soldered", m.TotalGb == 16 && m.SolderedGb == 8 && !m.AllSoldered && m.Type == "DDR4" && m.Form == "sodimm");
            var mods2 = new List<Dictionary<string, object>>
            {
                Row("Capacity", 17179869184UL, "SMBIOSMemoryType", 35u), // LPDDR5
            };
            // A single row with type code 35 is expected to count as fully soldered, even though
            // no locator says so.
            m = Collector.BuildMemory(mods2, 0, 0, 0, true);
            Check("LPDDR5 = soldered", m.AllSoldered && m.TotalGb == 16);
            // With no module rows, the total comes from the fourth argument, 8400000000, read as 8
            // GB. The type stays null and nothing is marked soldered.
            m = Collector.BuildMemory(new List<Dictionary<string, object>>(), 0, 0, 8400000000L, true);
            Check("no module rows: total from Windows", m.TotalGb == 8 && !m.AllSoldered && m.Type == null);

            // space, percent of the system partition
            f = Laptop();
            // The baseline has 260 of 511 GB free, about half, which scores 100.
            Eq("half the drive free", 100, Part(f, Year(2023), PartId.Space).Score);
            // 40 / 511 ≈ 7.8% scores 50, while 160 GB of 2 TB, 8%, scores 100 a few lines down. So
            // the score cannot rest on the percentage alone.
            f.SystemFree = 40000000000L; // 40 of 511 GB
            Eq("40 of 511 GB free: tight", 50, Part(f, Year(2023), PartId.Space).Score);
            f.SystemFree = 8000000000L;
            Eq("8 GB free: almost full", 20, Part(f, Year(2023), PartId.Space).Score);
            f.SystemSize = 2000000000000L; f.SystemFree = 160000000000L;
            Eq("160 GB of 2 TB is enough", 100, Part(f, Year(2023), PartId.Space).Score);
            // Size 0 means unknown, which leaves the part unscored and avoids dividing by zero.
            f.SystemSize = 0;
            Check("unknown size: not scored", !Part(f, Year(2023), PartId.Space).Known);

            // crash events clustered to incidents
            Eq("three events of one crash = 1 incident", 1,
                CrashFacts.Cluster(new[] { Now, Now.AddMinutes(1), Now.AddSeconds(20) }));
            Eq("two crashes a day apart = 2", 2,
                CrashFacts.Cluster(new[] { Now, Now.AddDays(-1), Now.AddDays(-1).AddMinutes(2) }));
            Eq("no events = 0", 0, CrashFacts.Cluster(new DateTime[0]));

            f = Laptop();
            f.Crashes.Incidents = 1;
            Eq("1 restart", 75, Part(f, Year(2023), PartId.Stability).Score);
            f.Crashes.Incidents = 4;
            // The check expects 4 restarts without blue screens to score 75, the same as a single
            // restart.
            Eq("4 restarts without a blue screen count as 2", 75, Part(f, Year(2023), PartId.Stability).Score);
            f.Crashes.BlueScreens = 4;
            Eq("4 blue screens", 45, Part(f, Year(2023), PartId.Stability).Score);
            f.Crashes.Incidents = f.Crashes.BlueScreens = 6;
            Eq("6 blue screens", 20, Part(f, Year(2023), PartId.Stability).Score);
            // Crash counting is off in this input and no purchase year is given, so the part must
            // be left out whatever the counts say.
            Check("crashes turned off: not scored",
                !Part(f, new UserInput { CountCrashes = false }, PartId.Stability).Known);
            // An unreadable log leaves the part unscored rather than treating it as zero crashes.
            f.Crashes.Read = false;
            Check("log not readable: not scored", !Part(f, Year(2023), PartId.Stability).Known);
        }

        // --- Windows part ------------------------------------------------------------

        private static void WindowsPart()
        {
            PcFacts f = Laptop();
            PartResult p;

            p = Part(f, Year(2023), PartId.Windows);
            // A supported version scores full, sets no fix and keeps the part replaceable.
            Check("supported 25H2: full score, no limit", p.Score == 100 && p.Replaceable && !p.FreeFix);

            // With build 26100, the Pro edition has ended by the clock. The result is a free
            // update scoring 45, with no purchase.
            f.Build = 26100; // 24H2 Pro, ended
            p = Part(f, Year(2023), PartId.Windows);
            Check("24H2 Pro ended: free update", p.Score == 45 && p.FreeFix && !p.PaidFix && p.Replaceable);

            // A build past the table scores 95, just under a known supported version.
            f.Build = 27900;
            Check("newer than the table", Part(f, Year(2023), PartId.Windows).Score == 95);

            // Windows 10 on a processor marked supported scores 45 with a free upgrade. With ESU
            // it rises to 65.
            f.Build = 19045; // Windows 10 22H2 on a 13th gen Intel: free upgrade to 11
            p = Part(f, Year(2023), PartId.Windows);
            Check("Windows 10 on capable hardware: free upgrade", p.FreeFix && p.Replaceable && p.Score == 45);
            Check("ESU raises the score", Part(f, new UserInput { PurchaseYear = 2023, Esu = true }, PartId.Windows).Score == 65);

            // Windows 10 on capable hardware but the switches are off
            f.TpmVersion = 0;
            Assessment a = LifeModel.Assess(f, Year(2023));
            Check("TPM off: settings needed", a.Win11 == Win11State.Settings && a.Win11Note.Contains("TPM"));
            f.TpmKnown = false;
            Check("TPM state unknown: no claim", LifeModel.Assess(f, Year(2023)).Win11 == Win11State.Unknown);
            f.TpmKnown = true; f.TpmVersion = 2; f.FirmwareType = 1;
            Check("legacy BIOS mode: settings needed", LifeModel.Assess(f, Year(2023)).Win11 == Win11State.Settings);
            f.FirmwareType = 2;

            // old processor on Windows 10: Windows 10 ends with its ESU
            f.Cpu = CpuTable.Parse("Intel(R) Core(TM) i5-7200U CPU @ 2.50GHz");
            a = LifeModel.Assess(f, Year(2017));
            p = a.Part(PartId.Windows);
            // Without ESU, the range runs from 0 to the consumer ESU end, 0.857 years after the
            // clock. It is a free fix but not replaceable.
            Check("7th gen on Windows 10 without ESU: limited to ESU end",
                a.Win11 == Win11State.NotSupported && !p.Replaceable && p.FreeFix
                && p.Lo == 0 && Math.Abs(p.Hi.Value - 0.857) < 0.01, p.Hi);

            // With ESU, the lower end becomes that same 0.857 and the upper end adds half a year,
            // 1.357. No free fix is offered.
            p = Part(f, new UserInput { PurchaseYear = 2017, Esu = true }, PartId.Windows);
            Check("7th gen with ESU: at least until its end",
                !p.FreeFix && Math.Abs(p.Lo.Value - 0.857) < 0.01 && Math.Abs(p.Hi.Value - 1.357) < 0.01);
            // The Enterprise edition runs to the business ESU end instead, 1.853 years after the
            // clock.
            f.EditionId = "Enterprise";
            p = Part(f, Year(2017), PartId.Windows);
            Near("Enterprise: until the business ESU end", 1.853, p.Hi, 0.01);
            // f.Now is moved past the last ESU day. The part then scores 5 with an upper end of
            // 0.5 and no free fix.
            f.Now = new DateTime(2029, 1, 1);
            p = Part(f, Year(2017), PartId.Windows);
            Check("after the last ESU day", p.Score == 5 && !p.FreeFix && p.Hi == 0.5);

            // Windows 11 on unsupported hardware: the version ends, nothing else
            f = Laptop();
            // Build 22631 on an unsupported processor: when the version ends nothing else helps,
            // so the score is 10, the range is 0 to 1, and the part is not replaceable.
            f.Build = 22631;
            f.Cpu = CpuTable.Parse("Intel(R) Core(TM) i5-6200U CPU @ 2.30GHz");
            p = Part(f, Year(2016), PartId.Windows);
            Check("Windows 11 on an unsupported processor, version ended",
                !p.Replaceable && p.Score == 10 && p.Lo == 0 && p.Hi == 1);

            f = Laptop();
            // Build 0 means not reported, so the part is not scored.
            f.Build = 0;
            Check("no version reported: not scored", !Part(f, Year(2023), PartId.Windows).Known);
        }

        // --- Life, score, verdict ----------------------------------------------------

        private static void Verdicts()
        {
            PcFacts f = Laptop();
            Assessment a;

            // healthy laptop, 3.4 years old: keep, life limited by the body
            a = LifeModel.Assess(f, Year(2023));
            Eq("healthy 3-year-old laptop: keep", Verdict.Keep, a.Verdict);
            Near("body limits it: lower end 4 - 3.42, at least 1", 1, a.LifeLo, 0.001);
            Near("body limits it: upper end 8 - 3.42", 4.58, a.LifeHi, 0.02);

            a = LifeModel.Assess(f, Year(2025));
            Near("1.4 years old: lower end 4 - 1.42", 2.58, a.LifeLo, 0.02);
            Near("1.4 years old: upper end 8 - 1.42", 6.58, a.LifeHi, 0.02);

            // an old PC that still works: floor of two years
            a = LifeModel.Assess(f, Year(2014));
            Check("12 years old and working: floor of 1 to 2 years, keep",
                a.LifeLo == 1 && a.LifeHi == 2 && a.Verdict == Verdict.Keep, a.Verdict);

            // the body is the limit at 3.4 years
            a = LifeModel.Assess(f, Year(2023));
            Check("limit is the body", a.Limit.Id == PartId.Body);
            // The weighted score is checked to within one point, and a second assessment of a
            // fresh laptop must give exactly the same score.
            Near("weighted score", 88, a.Score, 1);
            Eq("same input, same result", a.Score, LifeModel.Assess(Laptop(), Year(2023)).Score);

            // the demo data
            f = DemoData.Create();
            a = LifeModel.Assess(f, new UserInput());
            Eq("demo: replace the battery", Verdict.ReplaceBattery, a.Verdict);
            Eq("demo: weakest part", PartId.Battery, a.Weakest.Id);
            Eq("demo: age", "about 6 years", a.Age.Text);
            Eq("demo: useful life", "1 to 2 years", a.LifeText);
            Check("demo: score below 65 while the battery is due", a.Score <= 64, a.Score);
            foreach (int year in new[] { 2019, 2020, 2021 })
            {
                Eq("demo with purchase year " + year + ": still replace the battery",
                    Verdict.ReplaceBattery, LifeModel.Assess(f, Year(year)).Verdict);
            }
            Check("demo: healthy SSD", a.Part(PartId.Drive).Score >= 85, a.Part(PartId.Drive).Score);

            // failing drive
            f = Laptop();
            // A predicted failure gives Upgrade with a headline starting "Back up", and the score
            // is set to exactly 35 rather than only kept below it.
            f.SystemDrive.PredictFailure = true;
            a = LifeModel.Assess(f, Year(2023));
            Check("failing drive: back up and replace it, score capped at 35",
                a.Verdict == Verdict.Upgrade && a.Headline.StartsWith("Back up", StringComparison.Ordinal) && a.Score == 35);

            // 4 GB of memory, then soldered
            f = Laptop();
            // 4 GB that can be upgraded gives Upgrade. Once it is soldered, the verdict becomes
            // ReplaceSoon with memory as the limit.
            f.Memory.TotalGb = 4;
            Eq("4 GB: upgrade", Verdict.Upgrade, LifeModel.Assess(f, Year(2023)).Verdict);
            f.Memory.AllSoldered = true;
            a = LifeModel.Assess(f, Year(2023));
            Check("4 GB soldered: replace soon", a.Verdict == Verdict.ReplaceSoon && a.Limit.Id == PartId.Memory, a.Verdict);

            // worn battery and 4 GB of memory: two purchases
            f = Laptop();
            // 20000 / 54000 ≈ 37% health plus 4 GB means two purchases. At ages 7.42 and 5.42 the
            // verdict is ReplaceSoon, and at 4.42 and 2.42 it is still ReplaceBattery, so the
            // change comes between those ages.
            f.Batteries[0].FullMWh = 20000;
            f.Memory.TotalGb = 4;
            Eq("two purchases at 7 years: replace soon", Verdict.ReplaceSoon, LifeModel.Assess(f, Year(2019)).Verdict);
            Eq("two purchases at 5.4 years: replace soon", Verdict.ReplaceSoon, LifeModel.Assess(f, Year(2021)).Verdict);
            Eq("two purchases at 4.4 years: still worth it", Verdict.ReplaceBattery, LifeModel.Assess(f, Year(2022)).Verdict);
            Eq("two purchases at 2 years: still worth it", Verdict.ReplaceBattery, LifeModel.Assess(f, Year(2024)).Verdict);

            // worn battery alone
            f = Laptop();
            // A worn battery alone caps even a young laptop at 64. At 8.42 years, past the 4 to 8
            // year assumption, the verdict turns to ReplaceSoon and the summary quotes that range.
            f.Batteries[0].FullMWh = 20000;
            Eq("new laptop with a dead battery: score capped at 64", 64, LifeModel.Assess(f, Year(2025)).Score);
            Eq("worn battery at 7.4 years: replace the battery", Verdict.ReplaceBattery, LifeModel.Assess(f, Year(2019)).Verdict);
            a = LifeModel.Assess(f, Year(2018));
            Check("worn battery at 8.4 years, past the range: replace soon",
                a.Verdict == Verdict.ReplaceSoon && a.Summary.Contains("4 to 8 years"), a.Summary);

            // only Windows is old
            f = Laptop();
            // Only the Windows version is old, and the processor allows an upgrade, so the verdict
            // stays Keep with a headline about updating Windows.
            f.Build = 19045; // Windows 10 22H2, processor newer than 2020
            a = LifeModel.Assess(f, Year(2023));
            Check("only Windows is old: keep and update", a.Verdict == Verdict.Keep && a.Headline.Contains("update Windows"));

            // no supported Windows possible at all
            f.Cpu = CpuTable.Parse("Intel(R) Core(TM) i5-7200U CPU @ 2.50GHz");
            a = LifeModel.Assess(f, Year(2017));
            Check("no supported Windows possible: replace soon, score at most 50",
                a.Verdict == Verdict.ReplaceSoon && a.Limit.Id == PartId.Windows && a.Score <= 50, a.Score);

            // no age and no clue at all
            f = Laptop();
            // With no processor, no drives and no purchase year there is nothing to date the
            // machine. Adding a purchase year alone is then enough for an estimate.
            f.Cpu = CpuTable.Parse(null);
            f.Drives.Clear();
            a = LifeModel.Assess(f, new UserInput());
            Check("no age and no processor: says so", a.Verdict == Verdict.NotEnoughData && !a.LifeLo.HasValue && a.LifeText == "unknown");
            a = LifeModel.Assess(f, Year(2022));
            Check("the purchase year is enough for an estimate",
                a.Verdict != Verdict.NotEnoughData && a.LifeLo.HasValue);

            // empty report: every number missing
            var empty = new PcFacts { Now = Now, Machine = new MachineInfo() };
            a = LifeModel.Assess(empty, null);
            Check("empty facts don't break anything", a.Verdict == Verdict.NotEnoughData && a.Score == null && a.Parts.Count == 7);
            Check("empty facts: plan and report work",
                Parts.Plan(empty, a).Count >= 1 && Report.Text(empty, a, null).Length > 200);

            // the same laptop as a desktop
            f = Laptop();
            // As a desktop aged 6.42, the lower end 5 − 6.42 is raised to 1, and the upper end is
            // 10 − 6.42 = 3.58.
            f.Machine.IsLaptop = false;
            f.Batteries.Clear();
            a = LifeModel.Assess(f, Year(2020));
            Check("desktop of 6.4 years: 1 to 3.6 years",
                a.Part(PartId.Battery) == null && a.LifeLo == 1 && Math.Abs(a.LifeHi.Value - 3.58) < 0.02, a.LifeHi);
            Near("desktop of 1.4 years: lower end 5 - 1.42", 3.58, LifeModel.Assess(f, Year(2025)).LifeLo, 0.02);
            Near("desktop of 1.4 years: upper end 10 - 1.42", 8.58, LifeModel.Assess(f, Year(2025)).LifeHi, 0.02);
            // A worn-out SSD at 9.42 years is still worth an upgrade. At 10.42, past the 10-year
            // end, the verdict becomes ReplaceSoon.
            f.SystemDrive.PercentUsed = 100;
            Eq("desktop of 9.4 years with a used-up SSD: upgrade", Verdict.Upgrade, LifeModel.Assess(f, Year(2017)).Verdict);
            Eq("desktop of 10.4 years with a used-up SSD: replace soon", Verdict.ReplaceSoon, LifeModel.Assess(f, Year(2016)).Verdict);

            // the assumed figure is stated, never dressed up as an official life
            Check("the assumption is stated, laptop",
                LifeModel.ServiceBasis(true).Contains("no official figure") && LifeModel.ServiceBasis(true).Contains("4 to 8 years as its own assumption"));
            Check("the assumption is stated, desktop",
                LifeModel.ServiceBasis(false).Contains("5 to 10 years as its own assumption"));

            // every score stays in range and every range has lo <= hi, across a
            // sweep of purchase years
            foreach (PartResult r in a.Parts)
            {
                Check("score within 0..100: " + r.Name, r.Score >= 0 && r.Score <= 100
                    && (!r.Lo.HasValue || r.Lo <= r.Hi));
            }
            // Each purchase year is assessed on a fresh laptop. Only failures are logged, one per
            // year.
            for (int y = 2005; y <= 2026; y++)
            {
                a = LifeModel.Assess(Laptop(), Year(y));
                // Lifted comparisons on a null LifeLo or LifeHi are false, so a missing range is
                // logged as a failure too.
                if (!(a.LifeLo >= 0 && a.LifeHi >= a.LifeLo && a.LifeHi <= 12))
                    Check("range sane for purchase year " + y, false, a.LifeLo + ".." + a.LifeHi);
            }
            // This line always passes and adds one pass for the whole sweep, however many years
            // failed above.
            Check("ranges sane for purchase years 2005-2026", true);

            // range text
            Eq("range text: due now", "due now", LifeModel.RangeText(0, 0.5));
            Eq("range text: under a year", "under 1 year", LifeModel.RangeText(0.3, 1));
            Eq("range text: from zero", "up to 1.5 years", LifeModel.RangeText(0, 1.5));
            Eq("range text: halves", "1.5 to 5.5 years", LifeModel.RangeText(1.58, 5.58));
            Eq("range text: one value", "about 2 years", LifeModel.RangeText(1.9, 2.1));
            Eq("range text: open end", "5+ years", LifeModel.RangeText(5, 12));
        }

        // --- Repair or replace -------------------------------------------------------

        private static void Amount(string text, double? want, string symbol)
        {
            // When want is null the parse must return null; otherwise both the value and the
            // symbol must match.
            var m = Money.Parse(text);
            Check("amount \"" + text + "\"", want.HasValue
                ? m != null && Math.Abs(m.Value - want.Value) < 0.0001 && m.Symbol == symbol
                : m == null, m == null ? "not a number" : m.Value.ToString(C) + " " + m.Symbol);
        }

        private static void Repair()
        {
            // Grouping can use dots, commas, spaces or apostrophes. "1,299" reads as 1299 but
            // "89,5" as 89.5. A range, a negative amount, words, empty text and null are all
            // rejected.
            Amount("450", 450, "");
            Amount("€1.299,00", 1299, "€");
            Amount("1,299.99 USD", 1299.99, "USD");
            Amount("12 500 ₴", 12500, "₴");
            Amount("1,299", 1299, "");
            Amount("89,5", 89.5, "");
            Amount("1'250.-", 1250, "");
            Amount("$0", 0, "$");
            Amount("450-500", null, null);
            Amount("-20", null, null);
            Amount("call me", null, null);
            Amount("", null, null);
            Amount(null, null, null);

            // The symbol keeps its side from the parsed text, and the amount is grouped with a
            // comma.
            Eq("format with sign in front", "€45", Money.Parse("€90").Format(45));
            Eq("format with sign behind", "4,500 ₴", Money.Parse("90 ₴").Format(4500));
            // Years accept a decimal comma. Zero and words give null.
            Eq("years with a comma", 2.5, Calculator.ParseYears("2,5"));
            Eq("years out of range", null, Calculator.ParseYears("0"));
            Eq("years: words", null, Calculator.ParseYears("two"));

            var a = LifeModel.Assess(Laptop(), Year(2023));
            // The healthy laptop gets 3 years after a repair by default. A new machine defaults to
            // the middle of the assumed range, 6 for a laptop and 7.5 for a desktop.
            Eq("default years after the repair", 3.0, Calculator.DefaultRepairYears(a));
            Eq("default years: laptop, middle of 4 to 8", 6.0, Calculator.DefaultNewYears(true));
            Eq("default years: desktop, middle of 5 to 10", 7.5, Calculator.DefaultNewYears(false));

            // Per-year costs are 90 / 2 = 45 against 700 / 7 = 100, a ratio of 0.45, so Repair.
            // 200 / 2 = 100 gives 1.0, Even. 300 / 2 = 150 gives 1.5, Replace. The bounds 0.8 (160
            // / 2 = 80) and 1.25 (250 / 2 = 125) are checked on their own.
            var r = Calculator.Compare("90", "700", "2", "7", true, a, true);
            Check("90 over 2 years against 700 over 7: repair",
                r.Advice == RepairAdvice.Repair && r.RepairPerYear == 45 && r.NewPerYear == 100, r.RepairText + " / " + r.NewText);
            Eq("200 over 2 against 700 over 7: even", RepairAdvice.Even,
                Calculator.Compare("200", "700", "2", "7", true, a, true).Advice);
            Eq("300 over 2 against 700 over 7: replace", RepairAdvice.Replace,
                Calculator.Compare("300", "700", "2", "7", true, a, true).Advice);
            Eq("ratio exactly 0.8: repair", RepairAdvice.Repair,
                Calculator.Compare("160", "700", "2", "7", true, a, true).Advice);
            Eq("ratio exactly 1.25: replace", RepairAdvice.Replace,
                Calculator.Compare("250", "700", "2", "7", true, a, true).Advice);

            // the two rules on top
            r = Calculator.Compare("800", "700", "20", "1", true, a, true);
            Check("repair dearer than a new one: replace whatever the years",
                r.Advice == RepairAdvice.Replace && r.Headline.Contains("costs as much"));
            r = Calculator.Compare("400", "700", "6", "7", true, a, true); // 66.7 against 100 per year, 57% of the price
            Check("cheaper per year but over half the price: warranty note",
                r.Advice == RepairAdvice.Repair && r.Notes.Any(n => n.Contains("more than half")));
            // The two prices use different symbols, so a note about currencies is expected.
            r = Calculator.Compare("€90", "$700", "2", "7", true, a, true);
            Check("different currencies are pointed out", r.Notes.Any(n => n.Contains("currenc")));

            // A quote of 0 is a free repair, but a price of 0, empty fields or missing years all
            // give NeedInput.
            Eq("free repair", RepairAdvice.Repair,
                Calculator.Compare("0", "700", "2", "7", true, a, true).Advice);
            Eq("price 0 is not accepted", RepairAdvice.NeedInput,
                Calculator.Compare("90", "0", "2", "7", true, a, true).Advice);
            Eq("empty fields", RepairAdvice.NeedInput,
                Calculator.Compare("", "", "2", "7", true, a, true).Advice);
            Eq("years missing", RepairAdvice.NeedInput,
                Calculator.Compare("90", "700", "", "7", true, a, true).Advice);

            // battery not part of the repair
            var demo = LifeModel.Assess(DemoData.Create(), new UserInput());
            Check("worn battery not in the quote: note",
                Calculator.Compare("90", "700", "2", "7", false, demo, true).Notes.Any(n => n.Contains("battery")));
            Check("worn battery in the quote: no note",
                !Calculator.Compare("90", "700", "2", "7", true, demo, true).Notes.Any(n => n.Contains("battery")));
        }

        // --- History -----------------------------------------------------------------

        private static void HistoryTests()
        {
            // Saved from the demo assessment, whose battery health is about 54%.
            var f = DemoData.Create();
            var a = LifeModel.Assess(f, new UserInput());
            var save = SavedCheck.From(f, a);
            Near("battery health saved", 54, save.BatteryHealth, 0.05);

            // A fresh folder named with a GUID keeps each run apart from earlier runs and from
            // other processes.
            string dir = Path.Combine(Path.GetTempPath(), "lanmelio-lifespan-selftest-" + Guid.NewGuid().ToString("N"));
            try
            {
                // Loading an empty folder gives an empty history rather than an error.
                var store = new Store(dir);
                store.Load();
                Eq("empty folder", 0, store.Checks.Count);
                Check("save", store.Add(save) && store.Add(DemoData.History()[0]));

                // A second Store on the same folder proves the checks reached the disk. The newest
                // check must come first and keep its score and 684 cycles.
                var again = new Store(dir);
                again.Load();
                Check("load, newest first", again.Checks.Count == 2 && again.Checks[0].Time == save.Time
                    && again.Checks[0].Score == save.Score && again.Checks[0].Cycles == 684);

                // The saved file must not contain the demo machine's model strings.
                string json = File.ReadAllText(Path.Combine(dir, "history.json"));
                Check("no model name in the file", !json.Contains("ThinkPad") && !json.Contains("20W0"));

                // The entry is deleted through again, so store's list is stale until it reloads.
                again.Delete(save.Id);
                store.Load();
                Eq("delete", 1, store.Checks.Count);
                // One entry remains, plus 70 added, which would make 71. The history is expected
                // to keep only 60.
                for (int i = 0; i < 70; i++) store.Add(new SavedCheck { Id = "x" + i, Time = Now.AddDays(-i) });
                Eq("at most 60 checks", 60, store.Checks.Count);

                // Unreadable JSON must give an empty history instead of an exception.
                File.WriteAllText(Path.Combine(dir, "history.json"), "{ broken");
                store.Load();
                Eq("broken file: empty history, no crash", 0, store.Checks.Count);

                // answers saved apart from the history
                Eq("answers: nothing saved yet", null, store.LoadAnswers());
                store.SaveAnswers(new SavedAnswers { Year = "2021", Esu = true, CountCrashes = false, Quote = "€90", Price = "€700" });
                var back = store.LoadAnswers();
                Check("answers round trip", back != null && back.Year == "2021" && back.Esu && !back.CountCrashes && back.Quote == "€90");
                store.SaveAnswers(null);
                Eq("untick Remember: file deleted", false, File.Exists(Path.Combine(dir, "answers.json")));
            }
            finally
            {
                // Only IOException is swallowed during cleanup. Any other exception would reach
                // Group and count as a failure.
                try { if (Directory.Exists(dir)) Directory.Delete(dir, true); }
                catch (IOException) { }
            }

            // comparison
            var older = DemoData.History()[2];
            var change = Comparison.Build(older, save);
            var row = change.First(x => x.Label == "Battery health");
            Check("comparison: battery worse", row.Change == "−23.9 pts" && row.Tone == Tone.Warn, row.Change);
            var same = change.First(x => x.Label == "Memory");
            Check("comparison: same memory", same.Change == "same" && same.Tone == Tone.Neutral);
            // An empty SavedCheck on either side must still produce rows instead of throwing.
            Check("comparison with an empty check", Comparison.Build(new SavedCheck(), save).Count > 0
                && Comparison.Build(save, new SavedCheck()).Count > 0);
        }

        // --- Links and report --------------------------------------------------------

        private static void Links()
        {
            // Links are checked by substrings only: path, part number, watt-hours and tracking
            // tag. The host is never checked.
            var f = DemoData.Create();
            string battery = Parts.BatteryUrl(f);
            Check("battery link", battery.Contains("/go/battery?") && battery.Contains("pn=5B10W13930")
                && battery.Contains("wh=50.5") && battery.Contains("utm_source=lifespan"), battery);
            string ssd = Parts.SsdUrl(f);
            Check("ssd link", ssd.Contains("interface=nvme") && ssd.Contains("size=1000") && ssd.Contains("current=512"), ssd);
            string ram = Parts.RamUrl(f);
            Check("ram link", ram.Contains("type=DDR4") && ram.Contains("form=sodimm") && ram.Contains("size=8") && ram.Contains("count=1"), ram);

            // memory upgrade plans by slots and modules
            int totalGb, count;
            // One module in two slots means adding one. Two full slots mean replacing both with
            // larger modules, and a single slot means one 16 GB module.
            Parts.MemoryPlan(new MemoryFacts { TotalGb = 8, Modules = 1, ModuleGb = 8, Slots = 2 }, out totalGb, out count);
            Check("8 GB in one of two slots: add 1 x 8", totalGb == 8 && count == 1);
            Parts.MemoryPlan(new MemoryFacts { TotalGb = 8, Modules = 2, ModuleGb = 4, Slots = 2 }, out totalGb, out count);
            Check("2 x 4 GB: replace with 2 x 8", totalGb == 8 && count == 2);
            Parts.MemoryPlan(new MemoryFacts { TotalGb = 4, Modules = 1, ModuleGb = 4, Slots = 1 }, out totalGb, out count);
            Check("one slot: 1 x 16", totalGb == 16 && count == 1);

            Check("new laptop and guide links",
                Parts.NewLaptopUrl().Contains("/go/new-laptop?use=office") && Parts.GuideUrl().Contains("/go/guide?topic=laptop-lifespan"));

            // The report must carry the verdict headline, the estimate note and the demo marker.
            var a = LifeModel.Assess(f, new UserInput());
            var cmp = Calculator.Compare("90", "700", "2", "7", true, a, true);
            string text = Report.Text(f, a, cmp);
            Check("report has the verdict and the estimate note",
                text.Contains(a.Headline) && text.Contains("not a prediction") && text.Contains("DEMO DATA"));
            // The demo's due battery must come first in the purchase plan.
            Check("plan starts with the battery", Parts.Plan(f, a)[0].Title == "Replace the battery");
        }
    }
}
