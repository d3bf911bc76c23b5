/*
 * Turns the gathered hardware facts and the user's choices into a lifespan assessment. Each part
 * gets a score from 0 to 100, a tone, a span of years left and a written reason. The whole machine
 * then gets a life range, an overall score, a verdict and a list of reasons. Assess is the entry
 * point and fixes the order: age, Windows release and Windows 11 readiness come first because
 * several part builders read them. Then the parts are built, then Life, TotalScore and Decide run
 * in that order, each reading what the previous step stored on the Assessment. The public
 * formatting helpers are shared with the display side.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    /// <summary>
    /// What the app works with and how every part is measured. Kept separate from the drawing so that a different design could
    /// show the same results, and so that the numbers can be argued about on their own.
    /// </summary>
    /// <remarks>
    /// THE LIFE RANGES are assumptions. The app uses them for parts that wear, and every part is summarised as "X to Y years",
    /// so the user sees the shape of the estimate rather than a fake certainty.
    /// </remarks>
    internal static class LifeModel
    {
        /// <summary>Above this the battery is treated as fine; below it the expected running time is too short to use.</summary>
        public const double BatteryReplaceAt = 60;

        /// <summary>The longest a part can be expected to last. Nothing in this model goes past twelve years.</summary>
        public const double MaxYears = 12;

        // Assumptions, kept together so they can be argued with in one place. Not measured anywhere.
        public const double LaptopLow = 4, LaptopHigh = 8;     // assumed service life of a laptop
        public const double DesktopLow = 5, DesktopHigh = 10;  // the same, for a desktop

        /// <summary>
        /// The invariant culture keeps numbers and dates written the same way whatever regional
        /// settings the user has.
        /// </summary>
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;

        /// <summary>How long the manufacturer is likely to keep a whole PC supported, as the app's own assumption.</summary>
        /// <remarks>
        /// There is no official lifespan for a laptop or a desktop, so the app needs its own. These are the assumption rather than
        /// a measurement.
        /// </remarks>
        public static double ServiceHigh(bool laptop)
        {
            // Body uses this both for the upper end of its range and as the age at which its score
            // bottoms out. Decide compares the age against it to spot machines past their assumed
            // service life.
            return laptop ? LaptopHigh : DesktopHigh;
        }

        /// <summary>The assumed service life, written out as a range of years.</summary>
        public static string ServiceText(bool laptop)
        {
            // Num drops a trailing ".0", so a laptop reads "4 to 8 years" and a desktop "5 to 10
            // years".
            return laptop ? Num(LaptopLow) + " to " + Num(LaptopHigh) + " years" : Num(DesktopLow) + " to " + Num(DesktopHigh) + " years";
        }

        /// <summary>The published figures this is taken from.</summary>
        public static string ServiceBasis(bool laptop)
        {
            // Appears twice: in the Body part's reason and again in Decide's reasons list.
            return "There is no official figure. " + (laptop
                ? "Published estimates run from about 3–5 years to 4–8 years, depending on the laptop."
                : "Published estimates for desktops run from about 3–8 years.")
                + " This app works with " + ServiceText(laptop) + " as its own assumption.";
        }

        /// <summary>
        /// The order below matters. Body, Battery and Drive read a.Age. Windows reads a.Release,
        /// a.Win11 and a.Win11Note. Life needs every part in place before it runs, and Decide reads
        /// the life range and Limit that Life sets.
        /// </summary>
        public static Assessment Assess(PcFacts f, UserInput input)
        {
            // A null input becomes the defaults, so the later reads of input.Esu and
            // input.CountCrashes need no null checks.
            input = input ?? new UserInput();
            var a = new Assessment();

            a.Age = AgeModel.Estimate(f, input);
            a.Release = WindowsSupport.Find(f.Build, f.EditionId);
            // Readiness hands its explanation back through an out parameter. It is stored
            // separately because the Windows part appends it to its own reason text.
            a.Win11 = Readiness(f, a.Release, out string note);
            a.Win11Note = note;

            a.Parts.Add(Body(f, a.Age));
            a.Parts.Add(Processor(f));
            a.Parts.Add(Windows(f, a, input));
            // Only laptops get a Battery part, so a desktop has one part fewer toward TotalScore's
            // minimum of four known parts.
            if (f.IsLaptop) { a.Parts.Add(Battery(f, a.Age)); }
            a.Parts.Add(Drive(f, a.Age));
            a.Parts.Add(Memory(f));
            a.Parts.Add(Space(f));
            a.Parts.Add(Stability(f, input));

            // Life has to run before TotalScore and Decide. Both read values Life leaves on the
            // Assessment, such as the Limit and the life range.
            Life(a);
            a.Score = TotalScore(a);
            Decide(f, a, input);
            return a;
        }

        // ----------------------------------------------------------------------------
        // Parts
        // ----------------------------------------------------------------------------

        private static double Clamp(double v, double lo, double hi) { return Math.Max(lo, Math.Min(hi, v)); }

        /// <summary>
        /// Every part starts neutral, with no span and not marked known. A builder that returns
        /// early for missing data leaves it that way, so the part drops out of Life and TotalScore
        /// and is listed as "Not counted".
        /// </summary>
        private static PartResult New(PartId id, string name)
        {
            return new PartResult { Id = id, Name = name, Tone = Tone.Neutral };
        }

        private static void Range(PartResult p, double lo, double hi)
        {
            // The low end is clamped first and the high end is then kept at or above it, so Hi is
            // never below Lo. Range(p, 5, 3) stores 5 to 5, and Range(p, -1, 20) stores 0 to 12.
            lo = Clamp(lo, 0, MaxYears);
            hi = Clamp(hi, lo, MaxYears);
            p.Lo = lo;
            p.Hi = hi;
        }

        private static void Score(PartResult p, double s)
        {
            // Score is the only place in this class that marks a part known. A part given a span
            // without a score stays out of every total.
            p.Known = true;
            // Rounding away from zero turns 64.5 into 65, which reaches the Good band. Scores from
            // 35 to 64 are Warn and anything lower is Bad.
            p.Score = (int)Math.Round(Clamp(s, 0, 100), MidpointRounding.AwayFromZero);
            p.Tone = p.Score >= 65 ? Tone.Good : (p.Score >= 35 ? Tone.Warn : Tone.Bad);
        }

        // Rounded to half years, so that lines don't read like "0.950122263932199 years".
        public static double Half(double y)
        {
            // Doubling, rounding and halving gives steps of 0.5: 0.95 becomes 1.0 and 2.25 becomes
            // 2.5.
            return Math.Round(y * 2, MidpointRounding.AwayFromZero) / 2.0;
        }

        private static string Num(double v)
        {
            // The format keeps at most one decimal and drops a zero one: 4 prints "4", 2.5 prints
            // "2.5".
            return v.ToString("0.#", C);
        }

        public static string RangeText(double lo, double hi)
        {
            // Both ends are rounded to half years before the checks, and the upper end is tested
            // first. Lo 0.3 and hi 3.2 become 0.5 and 3, giving "0.5 to 3 years". Lo 0.2 rounds to
            // 0, giving "up to 3 years". Any upper end of 12 or more prints as "N+ years".
            double a = Half(lo), b = Half(hi);
            if (b <= 0.5) { return "due now"; }
            if (b <= 1.0) { return "under 1 year"; }
            if (b >= MaxYears) { return Num(a) + "+ years"; }
            if (a < 0.5) { return "up to " + Num(b) + " years"; }
            if (a >= b) { return "about " + Num(b) + " years"; }
            return Num(a) + " to " + Num(b) + " years";
        }

        public static string Date(DateTime d)
        {
            // The day has no leading zero, the month is the abbreviated name in the invariant
            // culture, and the year has four digits.
            return d.ToString("d MMM yyyy", C);
        }

        // ----------------------------------------------------------------------------
        // Body, processor
        // ----------------------------------------------------------------------------

        private static PartResult Body(PcFacts f, AgeEstimate age)
        {
            var p = New(PartId.Body, f.IsLaptop ? "Body, screen and main board" : "Main board and power supply");
            // With no known age the part gets neither span nor score, so the machine-wide range
            // can only come from the processor.
            if (!age.Known) { p.Value = "age unknown"; p.Why = "The age isn't known. Enter the purchase year to include it."; return p; }
            // The span is the assumed service bounds minus the estimated age, with floors of 1 and
            // 2 years. A laptop about 3 years old gets max(1, 4−3)=1 to max(2, 8−3)=5 years. Its
            // score is 100 − 3×80/8 = 70.
            Range(p, Math.Max(1, (f.IsLaptop ? LaptopLow : DesktopLow) - age.Mid), Math.Max(2, ServiceHigh(f.IsLaptop) - age.Mid));
            // The score loses 80 points across the assumed service life and never drops below 5. A
            // 10-year-old laptop would compute 0 and is held at 5.
            Score(p, Math.Max(5, 100 - age.Mid * 80.0 / ServiceHigh(f.IsLaptop)));
            p.Why = ServiceBasis(f.IsLaptop)
                + (f.IsLaptop ? " Hinges, screen, ports, keyboard and main board are costly to replace." : " Single parts of a desktop are easier to swap.");
            p.Value = age.Text + " old";
            return p;
        }

        private static PartResult Processor(PcFacts f)
        {
            var p = New(PartId.Processor, "Processor");
            p.Value = f.Cpu.ShortName ?? "unknown";
            // A processor with no release year keeps only its name and is not counted.
            if (f.Cpu.Year == null) { p.Why = "Not in the app's list of release years, so its age isn't scored."; return p; }
            // Age is taken from the middle of the release year and is never negative.
            double age = Math.Max(0.0, AgeModel.Decimal(f.Now) - (f.Cpu.Year.Value + 0.5));
            // The penalty is 3 for one or two cores and 2 for an entry-level chip, otherwise 0. A
            // core count of 0 is treated as unreported and falls through to the entry-level check.
            double cores = f.Cores > 0 && f.Cores <= 2 ? 3 : (f.Cpu.EntryLevel ? 2 : 0);
            // A 4-year-old, four-core chip that is not entry level gets max(1, 10−4)=6 to max(2,
            // 14−4)=10 years and a score of 100−28=72. A two-core chip aged 8 gets 1 to 3 years
            // and a score of 100−56−24=20.
            Range(p, Math.Max(1, DesktopHigh - cores - age), Math.Max(2, 14 - cores - age));

            Score(p, Math.Max(5, 100 - age * 7.0 - cores * 8));
            // The sentence follows the core penalty first and only then the age bands: under 5,
            // under 9, and older.
            p.Why = f.Cpu.Family + ", sold since " + f.Cpu.Year.Value + (f.Cores > 0 ? ", " + f.Cores + (f.Cores == 1 ? " core" : " cores") : "") + ". "
                + (cores >= 3 ? "Two cores are little for today's browsers and video calls." : (cores > 0 ? "An entry-level chip, so it feels slow earlier." : (age < 5 ? "Plenty for everyday work for years." : age < 9 ? "Still fine for office work, browsing and video." : "Old, but it can still do simple tasks.")));
            return p;
        }

        /// <summary>
        /// Windows 11 on this hardware:
        /// whether it is already running, whether it could be, and why not.
        /// </summary>
        public static Win11State Readiness(PcFacts f, WindowsRelease r, out string note)
        {
            note = null;
            // A machine already on Windows 11 is Running whatever its hardware. The note is filled
            // only when the processor is off the supported list.
            if (r.Major == 11)
            {
                note = f.Cpu.Win11 == CpuSupport.No ? "Windows 11 runs here, but the processor isn't on Microsoft's supported list." : null;
                return Win11State.Running;
            }
            // The checks run from hardest block to softest. An unsupported processor or under 4 GB
            // of memory rules Windows 11 out. A total of 0 GB means unreported and is skipped. An
            // unknown processor stops with Unknown before TPM and firmware are looked at.
            if (f.Cpu.Win11 == CpuSupport.No) { note = (f.Cpu.ShortName ?? "The processor") + " isn't on Microsoft's Windows 11 list."; return Win11State.NotSupported; }
            if (f.Memory.TotalGb > 0 && f.Memory.TotalGb < 4) { note = "Windows 11 needs 4 GB of memory."; return Win11State.NotSupported; }
            if (f.Cpu.Win11 == CpuSupport.Unknown) { note = "The app doesn't know this processor, so check with Microsoft's PC Health Check."; return Win11State.Unknown; }
            var missing = new List<string>();
            // TPM version 1 is taken as the 1.2 that Windows reports. Version 0 counts as
            // "switched off" only when TpmKnown is set, and FirmwareType 1 as legacy BIOS mode.
            if (f.TpmVersion == 1) { missing.Add("a TPM 2.0 (Windows sees version 1.2)"); }
            else if (f.TpmVersion == 0 && f.TpmKnown) { missing.Add("the firmware TPM switched on in the BIOS setup"); }
            if (f.FirmwareType == 1) { missing.Add("UEFI boot instead of legacy BIOS mode"); }
            // Gaps that can be changed in setup give Settings, which the Windows part treats as
            // reachable just like Ready.
            if (missing.Count > 0) { note = "The processor qualifies. Still needed: " + string.Join(" and ", missing.ToArray()) + "."; return Win11State.Settings; }
            // Reached only when TpmVersion is 0 without TpmKnown, so the TPM state is simply not
            // known.
            if (f.TpmVersion == 0) { note = "The processor qualifies, but Windows didn't report the TPM. Check with Microsoft's PC Health Check."; return Win11State.Unknown; }
            note = "Processor, TPM 2.0 and firmware meet the Windows 11 requirements.";
            return Win11State.Ready;
        }

        private static PartResult Windows(PcFacts f, Assessment a, UserInput input)
        {
            WindowsRelease r = a.Release;
            var p = New(PartId.Windows, "Windows support");
            p.Value = r.Name;
            // A build of zero or less leaves the Windows part unknown.
            if (f.Build <= 0) { p.Why = "Windows didn't report its version."; return p; }

            DateTime now = f.Now;
            bool ended = r.Ended(now);
            // The years until the end of support. This is 0 when there is no end date or the date
            // has passed.
            double left = r.End == null ? 0 : Math.Max(0.0, AgeModel.Years(now, r.End.Value));
            string endText = r.End != null ? Date(r.End.Value) : null;

            if (r.Major == 11)
            {
                // Windows 11 on an unsupported processor, with a build the table knows, cannot
                // move on to a newer version. The span is the time left plus one year, and
                // Replaceable is not set here, so the part can limit the whole machine in Life.
                if (f.Cpu.Win11 == CpuSupport.No && !r.NewerThanTable)
                {
                    Range(p, left, left + 1); Score(p, ended ? 10 : 35);
                    p.Why = (ended ? "Updates for this version " + (endText != null ? "ended on " + endText : "have ended") : "Updates for this version run until " + endText)
                            + ", and Microsoft doesn't offer newer versions for this processor.";
                    return p;
                }
                // Any other Windows 11 install is replaceable and gets 5 to 12 years, because
                // later versions arrive through Windows Update.
                p.Replaceable = true; Range(p, 5, MaxYears);
                // A build newer than the date table is assumed to still be supported and scores
                // 95.
                if (r.NewerThanTable)
                {
                    Score(p, 95);
                    p.Why = "This build is newer than the app's date table (checked on " + Date(WindowsSupport.CheckedOn) + "), so it should still be supported.";
                }
                else if (ended)
                {
                    Score(p, 45); p.FreeFix = true;
                    p.Why = "Updates for this version " + (endText != null ? "ended on " + endText : "have ended") + ". Moving to 26H2 in Windows Update is free.";
                }
                else
                {
                    // Less than half a year of updates left lowers the score from 100 to 80.
                    Score(p, left < 0.5 ? 80 : 100);
                    p.Why = "Updates for this version run until " + endText + ". Newer versions are free, and no end date is known for this hardware.";
                }
                return p;
            }

            // A long-term servicing edition that is still supported keeps its own end date. The
            // low end is 5 years if Windows 11 is reachable, otherwise the years left. The high
            // end is years left plus 0.5 when Windows 11 is not supported, otherwise 12.
            if (r.Ltsc && !ended)
            {
                p.Value = r.Name;
                Range(p, a.Win11 == Win11State.Ready || a.Win11 == Win11State.Settings ? 5 : left, a.Win11 == Win11State.NotSupported ? left + 0.5 : MaxYears);
                p.Replaceable = a.Win11 != Win11State.NotSupported; Score(p, 80);
                p.Why = "A long-term servicing edition with updates until " + endText + ". " + a.Win11Note;
                return p;
            }

            DateTime esu = WindowsSupport.EsuEnd(r.Enterprise);
            // Paid updates are offered only for Windows 10 build 19045, and only until the
            // Extended Security Updates end date, which differs for Enterprise editions.
            bool paid = r.Major == 10 && r.Build == 19045 && esu >= now.Date;
            double paidYears = paid ? AgeModel.Years(now, esu) : 0;
            // The wording depends on two things: whether the user said they use Extended Security
            // Updates (input.Esu), and whether the edition is Enterprise, where they are bought
            // and renewed rather than enrolled into.
            string paidNote = !paid ? ""
                : input.Esu
                    ? " " + (r.Enterprise
                        ? "Extended Security Updates can cover it until " + Date(esu) + " if they are renewed every year."
                        : "Extended Security Updates cover it until " + Date(esu) + ".")
                    : " " + (r.Enterprise
                        ? "Organizations can buy Extended Security Updates until " + Date(esu) + "."
                        : "Extended Security Updates are available until " + Date(esu) + " after enrolling in Windows Update.");
            // A release with Major 0 is worded as past normal support, the same as an ended one.
            string baseNote = ended || r.Major == 0
                ? "Normal support ended" + (r.End != null ? " on " + endText : " long ago") + "."
                : "Supported until " + endText + ".";

            // If Windows 11 is Ready or only needs settings, the part is replaceable and a free
            // upgrade, with 5 to 12 years. It scores 65 when the user pays for extended updates,
            // otherwise 45.
            if (a.Win11 == Win11State.Ready || a.Win11 == Win11State.Settings)
            {
                p.Replaceable = true; p.FreeFix = true;
                Range(p, 5, MaxYears); Score(p, paid && input.Esu ? 65 : 45);
                p.Why = baseNote + paidNote + " " + a.Win11Note + " The upgrade is free.";
            }
            else if (a.Win11 == Win11State.Unknown)
            {
                // With readiness unknown the upgrade is still flagged free, but the part is not
                // marked replaceable. It can therefore count toward the machine-wide limit in
                // Life.
                p.FreeFix = true;
                Range(p, paid && input.Esu ? paidYears : 0, 5); Score(p, paid && input.Esu ? 55 : 35);
                p.Why = baseNote + paidNote + " " + a.Win11Note;
            }
            else
            {
                // When Windows 11 is not supported, the span depends on the paid updates. With
                // them chosen it runs from the paid years to half a year beyond. With them offered
                // but not chosen it runs from 0 to the paid years. With none it is 0 to 0.5. For
                // 1.2 paid years chosen, that is 1.2 to 1.7 years with a score of 40.
                p.FreeFix = paid && !input.Esu; // if the person chose to pay, it is no longer free
                Range(p, paid && input.Esu ? paidYears : 0, paid ? paidYears + (input.Esu ? 0.5 : 0) : 0.5);
                Score(p, paid ? (input.Esu ? 40 : 20) : 5);
                p.Why = baseNote + paidNote + " " + a.Win11Note + " When the updates end, another system such as Linux can keep it useful.";
            }
            return p;
        }

        // ----------------------------------------------------------------------------
        // Battery, drive, memory, free space
        // ----------------------------------------------------------------------------

        public static double? Health(IEnumerable<BatteryPack> packs)
        {
            // Combined across packs rather than judging the worst one, because what Windows calls one battery can be several.
            double design = 0, full = 0;
            // Each pack adds its design capacity and its current full capacity. 50,000 design with
            // 40,000 full plus 30,000 design with 33,000 full gives 70,000 of 80,000, which is
            // 87.5%.
            foreach (var b in packs)
            {
                // Packs missing either figure, or with a design capacity of zero or less, are left
                // out of both sums.
                if (b.DesignMWh == null || b.FullMWh == null || b.DesignMWh.Value <= 0) { continue; }
                design += b.DesignMWh.Value;
                // The current capacity is capped at the design figure, so one pack reading above
                // its rating can neither push health over 100 nor hide the wear of another pack.
                full += Math.Min(b.FullMWh.Value, b.DesignMWh.Value);
            }
            // Returns null when no pack gave usable figures. Battery then reports the capacity as
            // not reported.
            return design <= 0 ? (double?)null : full / design * 100.0;
        }

        public static int BatteryScore(double health)
        {
            // Three straight-line pieces that meet at the joins: 100% scores 100, 80% scores 75,
            // 60% scores 40, and below that the score falls 1.5 per point. So 70% gives 40 +
            // 10×1.75 = 57.5, which rounds to 58. About 33% and below ends at 0.
            double s = health >= 80
                ? 75 + (health - 80) * 1.25
                : health >= BatteryReplaceAt ? 40 + (health - BatteryReplaceAt) * 1.75 : 40 - (BatteryReplaceAt - health) * 1.5;
            return (int)Math.Round(Clamp(s, 0, 100), MidpointRounding.AwayFromZero);
        }

        private static PartResult Battery(PcFacts f, AgeEstimate age)
        {
            // A battery is always marked replaceable, so it never becomes the machine-wide limit
            // in Life.
            var p = New(PartId.Battery, "Battery"); p.Replaceable = true;
            // No battery still gives a known score of 10, so it counts as Bad rather than
            // vanishing from the totals.
            if (f.Batteries.Count == 0)
            {
                // The device is a laptop, so a missing battery is a fault rather than a desktop shape.
                Score(p, 10); p.Value = "not detected";
                p.Why = "Windows doesn't see a battery in this laptop. It may be removed, disconnected or dead, so there is nothing to measure.";
                return p;
            }
            double? combined = Health(f.Batteries);
            if (combined == null) { p.Value = "capacity not reported"; p.Why = "The battery doesn't report its capacity to Windows, so its wear can't be calculated."; return p; }
            double health = combined.Value;

            // The earliest manufacture date among the packs sets the battery's age.
            var dated = f.Batteries.Where(b => b.Manufactured != null).Select(b => b.Manufactured).OrderBy(d => d).FirstOrDefault();
            // Without any date, the estimated age of the PC stands in. If that is unknown too, the
            // years stay null and a fixed wear of 8% per year is used.
            double? years = dated != null ? AgeModel.Years(dated.Value, f.Now) : (age.Known ? age.Mid : (double?)null);
            // Wear per year is the capacity lost divided by that age, kept within 3 to 40. With no
            // date at all, 8 per year is assumed. Example: 85% after 3 years gives 5 per year.
            double loss = years != null ? Clamp((100 - health) / Math.Max(years.Value, 0.5), 3.0, 40.0) : 8.0;
            // The highest cycle count among the packs is used, with a missing count read as 0.
            int cycles = f.Batteries.Max(b => b.Cycles ?? 0);

            if (health < BatteryReplaceAt)
            {
                // Under 60% the battery is due now (0 to 0.5 years) and is flagged as a paid
                // replacement, which Decide turns into its battery verdict.
                Range(p, 0, 0.5); p.PaidFix = true;
            }
            else
            {
                // Time until the 60% limit at the wear speed this machine has had, capped at six years. None of
                // it is known, so the span is wide. More cycles than typical speeds the wear up.
                double left = Clamp((health - BatteryReplaceAt) / loss, 0.0, 6.0);
                // The span runs from 0.7 to 1.3 times the estimate, plus 0.3 on the high end. At
                // 85% health and 5% wear per year, left is 5, giving 3.5 to 6.8 years.
                double hi = left * 1.3 + 0.3;
                // At 800 cycles or more the low end is capped at 1 year and the high end at 1.5.
                // The same 85% battery with 900 cycles gets 1 to 1.5 years.
                Range(p, cycles >= 800 ? Math.Min(left * 0.7, 1) : left * 0.7, cycles >= 800 ? Math.Min(hi, 1.5) : hi);
            }
            // The score comes from health alone, not from the span just worked out.
            Score(p, BatteryScore(health));

            p.Value = Math.Round(health).ToString("0", C) + "% of new" + (cycles > 0 ? " · " + cycles.ToString(C) + " cycles" : "");
            var units = f.Batteries.Where(b => b.DesignMWh != null && b.FullMWh != null).ToList();
            // The watt-hour sentence is written only when every pack with both figures reports
            // real units. Dividing by 1000 turns the summed milliwatt-hours into watt-hours.
            bool inWattHours = units.All(b => !b.RelativeUnits);
            double fullWh = units.Sum(b => (double)b.FullMWh.Value) / 1000.0, designWh = units.Sum(b => (double)b.DesignMWh.Value) / 1000.0;
            string whole = inWattHours ? (f.Batteries.Count > 1 ? "The " + f.Batteries.Count + " batteries together hold " : "It holds ") + Fmt.WattHours(fullWh) + " of the original "
                               + Fmt.WattHours(designWh) + ". " : "";
            if (health < BatteryReplaceAt)
            { p.Why = whole + "Below 60% the running time is short and sudden shutdowns can happen. It is a part you can replace."; }
            else if (health < 80)
            { p.Why = whole + "Worn but usable. At about " + Num(Math.Round(loss, 1)) + "% lost per year it reaches 60% in the time shown."; }
            else { p.Why = whole + "In good shape."; }
            // The cycle warning is added only to batteries not already due.
            if (cycles >= 800 && health >= BatteryReplaceAt) { p.Why += " The cycle count is high, so wear can speed up."; }
            return p;
        }

        public static bool DriveFailing(DriveFacts d)
        {
            // A drive counts as failing if any of these holds: a predicted failure, HealthStatus
            // 2, any of bits 1, 4 or 8 set in CriticalWarning, or spare capacity below a positive
            // threshold.
            if (d.PredictFailure == true || d.HealthStatus == 2
                || (d.CriticalWarning & (1 | 4 | 8)) != 0
                || (d.SparePercent != null && d.SpareThreshold != null && d.SpareThreshold > 0 && d.SparePercent < d.SpareThreshold)) { return true; }
            if (d.IsHdd)
            {
                // For hard disks, any pending or uncorrectable sector, or more than 100
                // reallocated ones, also counts.
                if ((d.Pending ?? 0) > 0 || (d.Uncorrectable ?? 0) > 0) { return true; }
                return (d.Reallocated ?? 0) > 100;
            }
            return false;
        }

        private static PartResult Drive(PcFacts f, AgeEstimate age)
        {
            DriveFacts d = f.SystemDrive;
            var p = New(PartId.Drive, "Windows drive");
            // An eMMC drive is not replaceable, so it can become the machine-wide limit in Life. A
            // missing drive is left replaceable.
            p.Replaceable = d == null || !d.IsEmmc; // soldered eMMC can't be swapped
            // With no drive, or none of status, wear and failure prediction reported, the part
            // stays unknown and shows only its size and kind.
            if (d == null || (d.HealthStatus < 0 && d.PercentUsed == null && d.PredictFailure == null))
            { p.Value = d == null ? "not found" : Fmt.Bytes(d.SizeBytes) + " " + d.Kind; p.Why = "Windows doesn't report a health status for this drive."; return p; }
            p.Name = d.IsHdd ? "Windows drive (hard disk)" : (d.IsEmmc ? "Windows drive (soldered eMMC)" : (d.IsSsd ? "Windows drive (SSD)" : "Windows drive"));
            double onHours = d.PowerOnHours != null ? d.PowerOnHours.Value : 0;
            // 8766 hours is one year of 365.25 days. The drive's age is the larger of the PC's age
            // and its powered-on years, so 17,532 hours count as at least 2 years.
            double byPower = Math.Max(age.Known ? age.Mid : 0, onHours / 8766.0);
            bool knownAge = age.Known || onHours > 0;
            string head = (Fmt.Bytes(d.SizeBytes) + " " + d.Kind).Trim() + (onHours > 0 ? ", " + Fmt.N(onHours, 0) + " power-on hours" : "");

            if (DriveFailing(d))
            {
                Range(p, 0, 0.5);
                Score(p, 5);
                // A failing drive is urgent. It is flagged as a paid replacement only when it can
                // be swapped, and the urgent flag caps the total at 35 and drives the "Back up
                // now" verdict.
                p.PaidFix = p.Replaceable; p.Urgent = true; p.Value = "failure warning";
                p.Why = head + ". The drive or Windows reports a problem that often comes before a failure. Back up your files now and replace it.";
                return p;
            }
            if (d.IsHdd)
            {
                // A hard drive is given 25,000 to 50,000 powered-on hours; without an hour count the age is used instead.
                double perYear = onHours > 0 && age.Known ? Clamp(onHours / Math.Max(age.Mid, 0.5), 500, 8766) : 2500;
                // 20,000 hours over 5 years is 4000 a year. That gives a low end of
                // (25,000−20,000)/4000 = 1.25 years and a high end of 30,000/4000 = 7.5 years.
                if (onHours > 0) { Range(p, Clamp((25000 - onHours) / perYear, 0.5, 5), Clamp((50000 - onHours) / perYear, 2, 8)); }
                else { Range(p, Math.Max(0.5, 4 - byPower), Math.Max(2, 8 - byPower)); }

                // The score starts from 60, the same value as BatteryReplaceAt. It loses up to 35
                // for use, 20 for any reallocated sector and 25 for HealthStatus 1, so 20,000
                // hours alone gives 40. A working hard disk always gets PaidFix, which Decide
                // words as "an SSD".
                double s = BatteryReplaceAt - Math.Min(35, onHours > 0 ? onHours / 1000.0 : byPower * 4) - (d.Reallocated > 0 ? 20 : 0) - (d.HealthStatus == 1 ? 25 : 0);
                Score(p, s);
                p.PaidFix = true; p.Value = "works, but slow";
                p.Why = head + ". " + (d.Reallocated > 0 ? d.Reallocated + " bad sectors have been replaced, so keep backups. " : "No failure warning. ")
                        + "Moving Windows to an SSD is the biggest speed-up for a PC like this.";
                return p;
            }
            if (d.PercentUsed != null)
            {
                int used = d.PercentUsed.Value;
                // At 100% or more of rated life used, the span is 0.5 to 2 years with a score of
                // 25.
                if (used >= 100)
                {
                    Range(p, 0.5, 2); Score(p, 25); p.PaidFix = p.Replaceable; p.Value = used + "% of rated life used";
                    p.Why = head + ". It is past its rated write endurance. It may go on working, but plan the replacement and keep backups.";
                    return p;
                }
                // The wear rate is the percent used per year of age, at least 1. With no age
                // known, the use is spread over 5 years. 20% used over 2 years gives a rate of 10
                // and 8 years left, so 4.8 to 9.6 years and a score of 86.
                double rate = knownAge ? Math.Max(1, used / Math.Max(byPower, 0.5)) : Math.Max(1, used / 5.0);
                double left = (100 - used) / rate;
                Range(p, Math.Min(left * 0.6, Math.Max(2, 8 - byPower)), Math.Min(left * 1.2, Math.Max(4, 13 - byPower)));
                Score(p, 100 - used * 0.7 - (d.MediaErrors > 0 ? 20 : 0) - (d.HealthStatus == 1 ? 30 : 0));
                p.Value = used + "% of rated life used";
                p.Why = head + ". " + (d.MediaErrors > 0 ? "It has logged read or write errors, so keep backups." : (used >= 80 ? "Little rated endurance is left, so plan a replacement." : "No errors reported."));
                return p;
            }
            // Drives that report neither wear nor failure get a span from age alone. They score 40
            // with a Windows warning (HealthStatus 1), otherwise 75.
            Range(p, Math.Max(2, 8 - byPower), Math.Max(4, MaxYears - byPower)); Score(p, d.HealthStatus == 1 ? 40 : 75);
            p.Value = d.HealthStatus == 1 ? "Windows shows a warning" : "Windows says healthy";
            p.Why = head + ". " + (d.HealthStatus == 1 ? "Back up your files and check it with Disk Health."
                                                       : "The drive doesn't report its wear here, so only the age is used.");
            return p;
        }

        private static PartResult Memory(PcFacts f)
        {
            var p = New(PartId.Memory, "Memory");
            MemoryFacts m = f.Memory;
            // Fully soldered memory is not replaceable, so it can become the machine-wide limit,
            // which LimitText words as "the soldered memory".
            p.Replaceable = !m.AllSoldered;
            if (m.TotalGb <= 0) { p.Value = "unknown"; p.Why = "Windows didn't report the amount of memory."; return p; }
            int g = m.TotalGb;
            // Fixed bands by size: under 4 GB is due now, under 8 GB gives at most 1.5 years, and
            // 32 GB or more gives 7 to 12 years.
            if (g < 4) { Range(p, 0, 0.5); Score(p, 5); }
            else if (g < 8) { Range(p, 0, 1.5); Score(p, 25); }
            else if (g < 12) { Range(p, 1.5, 4); Score(p, 60); }
            else if (g < 16) { Range(p, 3, 6); Score(p, 75); }
            else if (g < 32) { Range(p, 5, 9); Score(p, 92); }
            else { Range(p, 7, MaxYears); Score(p, 100); }
            // Under 8 GB counts as a paid upgrade only when at least some memory is not soldered.
            p.PaidFix = g < 8 && p.Replaceable;
            p.Value = g + " GB" + (m.Type != null ? " " + m.Type : "");
            string soldered = m.AllSoldered ? " It is soldered, so it can't be upgraded." : (m.SolderedGb > 0 ? " " + m.SolderedGb + " GB is soldered; a module slot may be free." : "");
            p.Why = (g < 8 ? "Too little for today's Windows, browsers and video calls."
                     : g < 12 ? "Enough for light use today. More makes it last longer."
                     : g < 16 ? "Enough for most everyday work." : "Enough for years of everyday work.") + soldered;
            return p;
        }

        private static PartResult Space(PcFacts f)
        {
            var p = New(PartId.Space, "Free space");
            if (f.SystemSize <= 0) { p.Value = "unknown"; p.Why = "The size of the Windows drive could not be read."; return p; }
            // Sizes are in decimal gigabytes (1e9 bytes). Free space gets a score but never a
            // span, so it counts toward TotalScore but never toward Life.
            double frac = (double)f.SystemFree / f.SystemSize, gb = f.SystemFree / 1e9;
            p.Value = Fmt.Bytes(f.SystemFree) + " free";
            // Under 10 GB or under 5% free scores 20.
            if (gb < 10 || frac < 0.05)
            {
                Score(p, 20); p.FreeFix = true;
                p.Why = "Almost full. Windows needs room for updates and slows down without it.";
            }
            else if (gb < 25 || frac < 0.12 && gb < 100)
            {
                Score(p, 50); p.FreeFix = true;
                p.Why = "Getting tight: keep 10 to 15% of the Windows drive free.";
            }
            else
            {
                Score(p, 100);
                p.Why = Math.Round(frac * 100).ToString("0", C) + "% of the Windows drive is free.";
            }
            return p;
        }

        private static PartResult Stability(PcFacts f, UserInput input)
        {
            var p = New(PartId.Stability, "Crashes in 30 days");
            // With counting turned off or the log unreadable, the part stays unknown and the
            // reason says which of the two applies.
            if (!input.CountCrashes || !f.Crashes.Read) { p.Value = input.CountCrashes ? "not readable" : "not counted"; p.Why = input.CountCrashes ? "The Windows event log could not be read." : "Turned off. Tick \"Count crashes\" to include them."; return p; }
            int n = f.Crashes.Incidents;
            // Blue screens are counted in full, capped at the number of incidents.
            int w = Math.Min(n, f.Crashes.BlueScreens);
            // Integer division rounds odd halves up. For 5 incidents with 2 blue screens, w = 2 +
            // (3+1)/2 = 4, which scores 45.
            w += (n - w + 1) / 2; // Each one that left no record is counted, but for half as much, because it is not known whether it was a crash or the power being held off.
            Score(p, w == 0 ? 100 : w <= 2 ? 75 : w <= 5 ? 45 : 20);
            p.Value = n == 0 ? "none" : n.ToString(C);
            p.Why = n == 0 ? "No blue screens or unexpected restarts in the event log."
                    : (n == 1 ? "An unexpected restart" : "Unexpected restarts") + (f.Crashes.BlueScreens > 0 ? ", " + Fmt.Plural(f.Crashes.BlueScreens, "blue screen", "blue screens") + " among them" : (n == 1 ? " without a blue screen" : ", none with a blue screen"))
                    + ". Power cuts and a held power button look the same in the log." + (n >= 3 ? " Find the cause before you pay for a repair." : "");
            return p;
        }

        // ----------------------------------------------------------------------------
        // Whole picture
        // ----------------------------------------------------------------------------

        private static void Life(Assessment a)
        {
            // Only known parts with a span take part. Weakest is the one with the lowest Mid, with
            // ties going to the lower score.
            List<PartResult> known = a.Parts.Where(p => p.Known && p.Lo != null).ToList();
            a.Weakest = known.OrderBy(p => p.Mid).ThenBy(p => p.Score).FirstOrDefault();

            // Only parts that cannot be replaced on their own count as the limit of the whole machine.
            var fixedParts = known.Where(p => !p.Replaceable).ToList();
            // Body and Processor are never marked Replaceable here, so either one counts whenever
            // it is known. Without them the life range and Limit are left unset, which Decide
            // reports as not enough data.
            if (!fixedParts.Any(p => p.Id == PartId.Body || p.Id == PartId.Processor)) { return; } // Without the body or the processor there is no basis for the whole.
            a.LifeLo = fixedParts.Min(p => p.Lo);
            // LifeLo is the smallest low end, and LifeHi the smallest high end but not below
            // LifeLo. Body 1 to 5, processor 6 to 10 and soldered memory 1.5 to 4 give 1 to 4
            // years, and the memory becomes the Limit.
            a.LifeHi = Math.Max(a.LifeLo.Value, fixedParts.Min(p => p.Hi.Value));
            // The limit is the range that ends soonest. Several parts sometimes share the same upper end, so the one expected to run out sooner is picked from within those.
            a.Limit = fixedParts.OrderBy(p => p.Hi).ThenBy(p => p.Mid).First();
        }

        private static int Weight(PartId id)
        {
            // Battery weighs most at 20. Body, processor, Windows and drive weigh 15, memory 10,
            // and free space and crashes 5 each.
            switch (id)
            {
                case PartId.Battery: return 20;
                case PartId.Body: case PartId.Processor: case PartId.Windows: case PartId.Drive: return 15;
                case PartId.Memory: return 10;
                default: return 5;
            }
        }

        private static int? TotalScore(Assessment a)
        {
            // Nothing is shown when fewer than four parts are measured. A big number out of mostly guesses is the kind of mistake the app is trying to warn about.
            List<PartResult> known = a.Parts.Where(p => p.Known).ToList();
            // Fewer than four known parts leaves the total null.
            if (known.Count < 4) { return null; }
            // A weighted mean. Body 70 and processor 72 (weight 15 each), memory 92 (10) and space
            // 100 (5) give 3550/45 ≈ 78.9, which rounds to 79.
            double sum = known.Sum(p => p.Score * (double)Weight(p.Id)), wsum = known.Sum(p => (double)Weight(p.Id));
            double s = sum / wsum;
            // The overall number describes how long the whole machine will be used, not how well its pieces are doing. A part that has already run out drags it down far enough to tell that apart.
            if (a.PaidFixes.Count > 0) { s = Math.Min(s, 64); }
            // The caps only ever lower the score. Any paid replacement caps it at 64, just under
            // the Good band, and an urgent part caps it at 35.
            if (a.Parts.Any(p => p.Urgent)) { s = Math.Min(s, 35); }
            PartResult w = a.Part(PartId.Windows);
            // Windows that is known, not replaceable and scoring under 45 caps the total at 50.
            if (w != null && w.Known && !w.Replaceable && w.Score < 45) { s = Math.Min(s, 50); }
            return (int)Math.Round(s, MidpointRounding.AwayFromZero);
        }

        private static string List(IList<string> items)
        {
            // Joins items as "a, b and c". One item is returned as it is, and none gives an empty
            // string.
            if (items.Count == 0) { return ""; }
            if (items.Count == 1) { return items[0]; }
            return string.Join(", ", items.Take(items.Count - 1).ToArray()) + " and " + items[items.Count - 1];
        }

        private static void Decide(PcFacts f, Assessment a, UserInput input)
        {
            string device = f.Device;
            List<PartResult> fixes = a.PaidFixes;
            PartResult battery = a.Part(PartId.Battery), drive = a.Part(PartId.Drive), memory = a.Part(PartId.Memory), os = a.Part(PartId.Windows);
            // The names of every paid replacement, joined for the headlines and summaries below.
            string names = List(fixes.Select(FixName).ToList());

            // The branches run in order and the first match wins. With no life range the verdict
            // is NotEnoughData.
            if (a.LifeMid == null)
            {
                a.Verdict = Verdict.NotEnoughData;
                a.Headline = "Not enough data for an estimate";
                a.Summary = "The app found neither the age of this " + device + " nor a processor it knows. Enter the purchase year below.";
            }
            else if (a.LifeMid < 1.5 || (fixes.Count >= 2 && a.LifeMid < 2) || (fixes.Count >= 1 && a.Age.Known && a.Age.Mid >= ServiceHigh(f.IsLaptop)))
            {
                // ReplaceSoon applies when the expected life is under 1.5 years, or two paid
                // replacements meet less than 2 years, or any paid replacement meets an age at or
                // past the assumed service maximum. So an old machine with a failing drive gets
                // this rather than the drive verdict.
                a.Verdict = Verdict.ReplaceSoon;
                a.Headline = "Plan to replace this " + device;
                // The summary follows which condition fired. A short life names the limiting part,
                // and otherwise the needed replacements are listed.
                a.Summary = a.LifeMid < 1.5
                    ? "Expected useful life: " + a.LifeText + ", even with good parts. The limit is " + LimitText(a.Limit) + "."
                      + (a.Limit.Id == PartId.Windows ? " Another system such as Linux can extend it." : "")
                    : "It needs " + names + " and is near or past the end of the " + ServiceText(f.IsLaptop) + " this app works with. Compare the repair with a new one below.";
            }
            else if (drive != null && drive.Urgent)
            {
                // An urgent drive comes before the battery, so "Back up now" wins even when the
                // battery is also due.
                a.Verdict = Verdict.Upgrade;
                a.Headline = "Back up now and replace the drive";
                a.Summary = "The drive reports a problem. With a new one, the expected useful life of the " + device + " is " + a.LifeText + ".";
            }
            else if (battery != null && battery.PaidFix)
            {
                a.Verdict = Verdict.ReplaceBattery;
                a.Headline = "Replace the battery, keep the laptop";
                // Other paid replacements are listed with the battery itself left out.
                a.Summary = "The battery is the weakest part and is due now. "
                    + (fixes.Count > 1 ? "Also consider " + List(fixes.Where(x => x != battery).Select(FixName).ToList()) + ". " : "")
                    + "Expected useful life with that done: " + a.LifeText + ".";
            }
            else if (fixes.Count > 0)
            {
                a.Verdict = Verdict.Upgrade;
                a.Headline = "Worth an upgrade: " + names;
                a.Summary = "Expected useful life: " + a.LifeText + ". The upgrade makes that time much more pleasant.";
            }
            else
            {
                a.Verdict = Verdict.Keep;
                // The Keep headline mentions updating Windows when the Windows part is flagged as
                // a free upgrade.
                bool freeFixCaveat = os != null && os.FreeFix;
                a.Headline = freeFixCaveat ? "Keep using it, but update Windows" : "Keep using it";
                // A next part to watch is named only when the weakest part differs from the limit
                // and can be replaced on its own.
                a.Summary = "No part needs replacing now. Expected useful life: " + a.LifeText + "."
                    + (a.Weakest != null && a.Weakest != a.Limit && a.Weakest.Replaceable
                       ? " Next part to watch: " + Lower(a.Weakest) + " (" + a.Weakest.RangeText + ")." : "");
            }

            // The reasons are added after the verdict, in a fixed order. A user-entered age is
            // labelled as such, and an estimated one shows its confidence level in lower case.
            if (a.Age.Known) { a.Reasons.Add("Age: " + a.Age.Text + (a.Age.FromUser ? " (from the year you entered)." : " (an estimate, " + a.Age.Trust.ToString().ToLowerInvariant() + " confidence).")); }
            else { a.Reasons.Add("Age: unknown, so only the parts count."); }
            if (a.Limit != null) { a.Reasons.Add("What limits the whole " + device + ": " + Lower(a.Limit) + " (" + a.Limit.RangeText + "). Replacing one part doesn't change it."); }
            if (a.Weakest != null) { a.Reasons.Add("Weakest part: " + Lower(a.Weakest) + " (" + a.Weakest.RangeText + ")" + (a.Weakest.Replaceable ? ", and it can be replaced on its own." : ".")); }
            // Memory is mentioned only when it scores below the Good band and is not already
            // listed as the weakest part.
            if (memory != null && memory.Known && memory.Score < 65 && memory != a.Weakest) { a.Reasons.Add("Memory: " + memory.Value + " is on the low side" + (memory.Replaceable ? " and may be upgradable." : " and soldered.")); }
            // Every part without a score is named here, using the same lower-case form as the
            // other lists.
            List<string> unknown = a.Parts.Where(p => !p.Known).Select(p => Lower(p)).ToList();
            if (unknown.Count > 0) { a.Reasons.Add("Not counted: " + List(unknown) + "."); }
            a.Reasons.Add("Windows dates: from Microsoft's support pages, checked on " + Date(WindowsSupport.CheckedOn) + ".");
            a.Reasons.Add("Service life: " + ServiceBasis(f.IsLaptop));
            a.Reasons.Add("Not a prediction: the ranges are assumptions combined with what was measured. A part can fail earlier or last longer.");
        }

        public static string LimitText(PartResult p)
        {
            // Only parts that cannot be replaced reach this through Limit: body, processor,
            // Windows, soldered memory or an eMMC drive. The last of these falls to the default.
            switch (p.Id)
            {
                case PartId.Windows: return "Windows security support";
                case PartId.Body: return "its age";
                case PartId.Processor: return "the old processor";
                case PartId.Memory: return "the soldered memory";
                default: return "the soldered storage";
            }
        }

        public static string FixName(PartResult p)
        {
            switch (p.Id)
            {
                case PartId.Battery: return "a new battery";
                // A failing drive becomes "a new drive". A working hard disk that is flagged for
                // replacement becomes "an SSD".
                case PartId.Drive: return !p.Urgent ? "an SSD" : "a new drive";
                case PartId.Memory: return "more memory";
                default: return Lower(p);
            }
        }

        /// <summary>
        /// A part's name in the middle of a list of part names. 'Windows support' does not become 'windows support', because the
        /// name itself is what says why; every other one loses its capital so that it can follow 'the'.
        /// </summary>
        public static string Lower(PartResult p)
        {
            // The name is assumed to be non-empty, which holds for every name set in this class.
            return p.Name.StartsWith("Windows", StringComparison.Ordinal) ? p.Name : char.ToLowerInvariant(p.Name[0]) + p.Name.Substring(1);
        }
    }
}
