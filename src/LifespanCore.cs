/*
 * Holds what was read about one PC (batteries, drives, memory, crash counts, CPU and Windows) and
 * what only the user can answer. It turns those facts and an Assessment into an ordered list of
 * plan steps and a plain-text report. Parts.Plan reads each part's result from the Assessment,
 * decides which steps apply and builds shop links through SiteLinks, with query values taken from
 * the facts. Report.Text writes the verdict, the age sources, the part scores and the reasons,
 * then calls Parts.Plan again for the numbered steps. It adds calculator figures only when the
 * RepairResult has enough input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan {
    // ---------------------------------------------------------------- the facts
    // Everything the checker knows about one PC, kept apart from the model that
    // guesses its age.

    internal sealed class BatteryPack {
        public string Name { get; set; }
        public string Maker { get; set; }
        public string Chemistry { get; set; }
        /// <summary>Design capacity, as Windows reports it. Some PCs report relative units rather than
        /// milliwatt-hours; see RelativeUnits.</summary>
        public long? DesignMWh { get; set; }
        public long? FullMWh { get; set; }
        public int? Cycles { get; set; }
        public DateTime? Manufactured { get; set; }
        /// <summary>
        /// True only when a design capacity is known and is below 2000. For example, 1500 counts as
        /// relative units and 45000 does not. A missing value gives false, and BatteryUrl leaves
        /// out the watt-hour figure when this is true.
        /// </summary>
        public bool RelativeUnits { get { return DesignMWh.HasValue && DesignMWh.Value < 2000; } }
    }

    internal sealed class DriveFacts {
        /// <summary>
        /// HealthStatus starts at -1 rather than 0, so a drive whose health was never read does not
        /// look like it reported status 0.
        /// </summary>
        public DriveFacts() { HealthStatus = -1; }
        public int Number { get; set; }
        public string Model { get; set; }
        public long SizeBytes { get; set; }
        public int BusType { get; set; }
        public int MediaType { get; set; }
        public bool IsSystem { get; set; }

        /// <summary>
        /// The nullable counters stay null when the drive did not report them, which keeps "not
        /// reported" apart from a real zero.
        /// </summary>
        public int HealthStatus { get; set; }
        public bool? PredictFailure { get; set; }
        public int CriticalWarning { get; set; }
        public int? PercentUsed { get; set; }
        public int? SparePercent { get; set; }
        public int? SpareThreshold { get; set; }
        public double? MediaErrors { get; set; }
        public double? PowerOnHours { get; set; }
        public long? Reallocated { get; set; }
        public long? Pending { get; set; }
        public long? Uncorrectable { get; set; }

        public bool IsUsb { get { return BusType == 7; } }
        public bool IsNvme { get { return BusType == 17; } }
        public bool IsEmmc { get { return BusType == 12 || BusType == 13; } }
        /// <summary>
        /// IsHdd excludes NVMe even when the media type says 3, while IsSsd is true for any NVMe
        /// drive whatever its media type.
        /// </summary>
        public bool IsHdd { get { return MediaType == 3 && !IsNvme; } }
        public bool IsSsd { get { return IsNvme || MediaType == 4; } }
        /// <summary>
        /// The checks run in order, so an eMMC drive reads "eMMC storage" even when its media type
        /// marks it as an SSD. Plan compares against this exact text, so renaming it changes the
        /// free-space advice.
        /// </summary>
        public string Kind {
            get {
                if (IsEmmc) return "eMMC storage";
                if (IsNvme) return "NVMe SSD";
                if (IsSsd) return "SSD";
                if (IsHdd) return "hard drive";
                return "drive";
            }
        }
    }

    internal sealed class MemoryFacts {
        public int TotalGb { get; set; }
        public string Type { get; set; }
        public string Form { get; set; }
        public int Speed { get; set; }
        public int Modules { get; set; }
        public int ModuleGb { get; set; }
        public int Slots { get; set; }
        public int SolderedGb { get; set; }
        public bool AllSoldered { get; set; }
        public int MaxGb { get; set; }
    }

    internal sealed class CrashFacts {
        public bool Tried { get; set; }
        public bool Read { get; set; }
        public int Incidents { get; set; }
        public int BlueScreens { get; set; }

        /// <summary>
        /// Counts bursts of events rather than events. The times are sorted, and a new group starts
        /// whenever the gap from the previous event is over 10 minutes. For example, 9:00, 9:05,
        /// 9:14 and 9:30 give 2, because each step up to 9:14 is under 10 minutes and 9:30 is 16
        /// minutes later. Empty input returns 0.
        /// </summary>
        public static int Cluster(IEnumerable<DateTime> times) {
            var day = 0; DateTime? prev = null;
            foreach (var t in times.OrderBy(x => x)) {
                if (!prev.HasValue || (t - prev.Value).TotalMinutes > 10) day++;
                prev = t;
            }
            return day;
        }
    }

    internal sealed class CpuFacts {
        public string Name { get; set; }
        public string ShortName { get; set; }
        public string Family { get; set; }
        public int? Year { get; set; }
        public CpuSupport Win11 { get; set; }
        public bool EntryLevel { get; set; }
    }

    internal sealed class PcFacts {
        /// <summary>
        /// The constructor creates every collection and sub-object, so none of them is null at
        /// first. Batteries and Drives have private setters: callers can fill the lists but not
        /// replace them.
        /// </summary>
        public PcFacts() { Batteries = new List<BatteryPack>(); Drives = new List<DriveFacts>(); Memory = new MemoryFacts(); Crashes = new CrashFacts(); Cpu = new CpuFacts(); }

        public DateTime Now { get; set; }
        public bool Demo { get; set; }

        public MachineInfo Machine { get; set; }
        public CpuFacts Cpu { get; set; }
        public int Cores { get; set; }

        public List<BatteryPack> Batteries { get; private set; }
        public List<DriveFacts> Drives { get; private set; }
        /// <summary>
        /// Returns the first drive flagged as the system drive, or null when none is flagged; the
        /// callers in Parts check for null.
        /// </summary>
        public DriveFacts SystemDrive { get { return Drives.FirstOrDefault(d => d.IsSystem); } }
        public MemoryFacts Memory { get; set; }
        public CrashFacts Crashes { get; set; }

        public long SystemSize { get; set; }
        public long SystemFree { get; set; }

        public int Build { get; set; }
        public string EditionId { get; set; }
        /// <summary>When Windows was installed on this drive. The PC is usually at least as old as that.</summary>
        public DateTime? WindowsFirstInstalled { get; set; }

        public int TpmVersion { get; set; }
        public bool TpmKnown { get; set; }
        public int FirmwareType { get; set; }

        /// <summary>
        /// Without machine information the PC is treated as a desktop, so Device reads "PC".
        /// </summary>
        public bool IsLaptop { get { return Machine != null && Machine.IsLaptop; } }
        public string Device { get { return IsLaptop ? "laptop" : "PC"; } }
        /// <summary>
        /// Falls back in order: the machine's display name when a friendly model is known, then the
        /// maker plus "laptop" or "PC", then "This laptop" or "This PC".
        /// </summary>
        public string DisplayName {
            get {
                if (Machine != null && Machine.FriendlyModel != null) return Machine.DisplayName;
                if (Machine != null && Machine.Maker != null) return Machine.Maker + " " + Device;
                return "This " + Device;
            }
        }
    }

    /// <summary>What only the person knows.</summary>
    internal sealed class UserInput {
        /// <summary>
        /// CountCrashes starts as true; the purchase year stays unset and Esu stays false until the
        /// user answers.
        /// </summary>
        public UserInput() { CountCrashes = true; }
        public int? PurchaseYear { get; set; }
        public bool Esu { get; set; }
        public bool CountCrashes { get; set; }
    }

    // -------------------------------------------------------------------- plan

    internal sealed class PlanStep {
        public Tone Tone { get; set; }
        public string Glyph { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string Tag { get; set; }
        public string Button { get; set; }
        public string ButtonGlyph { get; set; }
        public string Url { get; set; }
    }

    internal static class Parts {
        /// <summary>The most worn battery that reports both capacities, or the first one when none does.</summary>
        public static string BatteryUrl(PcFacts f) {
            // Starts from the machine's query values and adds the chosen battery's name and, where
            // known, its size.
            var query = SiteLinks.Machine(f.Machine);
            // Picks the lowest full-to-design ratio. For example, 30000/50000 = 0.6 wins over
            // 40000/45000 ≈ 0.89. When no pack reports both values it takes the first pack, and
            // with no packs use is null and only the machine values are sent.
            var use = f.Batteries.Where(b => b.DesignMWh.HasValue && b.FullMWh.HasValue).OrderBy(b => (double)b.FullMWh.Value / b.DesignMWh.Value).FirstOrDefault()
                      ?? f.Batteries.FirstOrDefault();
            if (use != null) {
                query["pn"] = use.Name;
                // Converts milliwatt-hours to watt-hours to one decimal, so 45230 becomes 45.2.
                if (use.DesignMWh.HasValue && !use.RelativeUnits) query["wh"] = SiteLinks.Num(Math.Round(use.DesignMWh.Value / 1000.0, 1));
            }
            return SiteLinks.Go("battery", query);
        }

        public static string SsdUrl(PcFacts f) {
            var q = SiteLinks.Machine(f.Machine);
            var d = f.SystemDrive;
            // Size is counted in decimal gigabytes: 512110190592 bytes gives 512. With no system
            // drive it is 0, so "current" is left out and the suggested size is 500.
            var gb = d == null ? 0 : (int)Math.Round(d.SizeBytes / 1e9);
            // NVMe is sent as "nvme", and a hard disk or bus type 11 as "sata". Only hard disks
            // also get the 2.5in form; any other drive sends no interface.
            if (d != null && d.IsNvme) q["interface"] = "nvme";
            else if (d != null && (d.IsHdd || d.BusType == 11)) { q["interface"] = "sata"; if (d.IsHdd) q["form"] = "2.5in"; }
            // Offer one step more than what is there now.
            q["size"] = (gb >= 900 ? 2000 : gb >= 400 ? 1000 : 500).ToString(C);
            // The size tiers above map under 400 GB to 500, 400–899 to 1000 and 900 or more to
            // 2000, so a 512 GB drive suggests 1000.
            if (gb > 0) q["current"] = gb.ToString(C);
            return SiteLinks.Go("ssd", q);
        }

        /// <summary>How much memory to plan on: 16 GB, or 32 GB when there is already 16 GB or more.</summary>
        public static void MemoryPlan(MemoryFacts m, out int size, out int count) {
            var target = m.TotalGb >= 16 ? 32 : 16;
            var need = target - m.SolderedGb;
            // With soldered memory one free slot is assumed. Otherwise it uses the slot count, or
            // the module count (at least 1) when slots are reported as 0. This counts all slots,
            // not only the empty ones.
            var free = m.SolderedGb > 0 ? 1 : (m.Slots > 0 ? m.Slots : Math.Max(1, m.Modules));
            count = 1;
            // Soldered memory gets one module sized to cover the gap, capped at 16. For example, 8
            // GB soldered with 8 GB total gives target 16, need 8, so 8 GB. With 16 GB total the
            // target is 32 and need is 24, which still gives 16.
            if (m.SolderedGb > 0) { size = need <= 8 ? 8 : 16; return; }
            // With one module and a free slot, a second one of the same size reaches the target.
            if (m.Modules == 1 && m.Slots > 1 && m.ModuleGb * 2 >= target) { size = m.ModuleGb; return; }
            // Otherwise the target is split evenly. With 8 GB total and two or more slots the plan
            // is 2 × 8 GB; with a single slot it is 1 × 16 GB.
            count = free >= 2 ? 2 : 1;
            size = target / count;
        }

        public static string RamUrl(PcFacts f) {
            var q = SiteLinks.Machine(f.Machine);
            var m = f.Memory;
            int size, count; MemoryPlan(m, out size, out count);
            // Type and form are passed as they were read; speed is added only when it is known,
            // that is above zero.
            q["type"] = m.Type; q["form"] = m.Form; if (m.Speed > 0) q["speed"] = m.Speed.ToString(C);
            q["size"] = size.ToString(C); q["count"] = count.ToString(C);
            return SiteLinks.Go("ram", q);
        }

        public static string NewLaptopUrl() { return SiteLinks.Go("new-laptop", SiteLinks.P("use", "office")); }
        public static string GuideUrl() { return SiteLinks.Go("guide", SiteLinks.P("topic", "laptop-lifespan")); }

        // -------------------------------------------------------- the whole plan

        public static List<PlanStep> Plan(PcFacts f, Assessment a) {
            // Steps are added in a fixed order: backup, replacement, battery, Windows, drive,
            // memory, space, stability, then care. Drive, Windows, memory, space and stability
            // parts are used without a null check, so the Assessment must return them; only the
            // battery part may be absent.
            var steps = new List<PlanStep>();
            var bat = a.Part(PartId.Battery); var drv = a.Part(PartId.Drive); var mem = a.Part(PartId.Memory);
            var win = a.Part(PartId.Windows); var spc = a.Part(PartId.Space); var sta = a.Part(PartId.Stability);
            var sysd = f.SystemDrive;

            if (drv.Urgent) {
                steps.Add(new PlanStep { Tone = Tone.Bad, Glyph = Glyphs.Warning, Title = "Back up your files today", Tag = "Do this first",
                    Text = "Copy documents and photos to an external drive or cloud storage before anything else. A drive that reports a problem can stop at any time." });
            }
            // A ReplaceSoon verdict drops the drive and memory upgrade steps and turns the battery
            // step into a neutral "only if you keep it".
            var retiring = a.Verdict == Verdict.ReplaceSoon;
            if (retiring) {
                steps.Add(new PlanStep { Tone = Tone.Warn, Glyph = Glyphs.Computer, Title = "Start looking for a replacement", Tag = "Within the year",
                    Text = "You don't have to hurry if it still works. Avoid expensive repairs, keep backups and compare new models while you have time to choose.",
                    Button = "Compare new laptops", ButtonGlyph = Glyphs.Cart, Url = NewLaptopUrl() });
            }

            if (bat != null && bat.PaidFix) {
                steps.Add(new PlanStep { Tone = retiring ? Tone.Neutral : Tone.Info, Glyph = Glyphs.Battery, Title = "Replace the battery", Tag = retiring ? "Only if you keep it" : "Due now",
                    Text = "Match the part number, the voltage and the connector of the old one. If it bulges or the touchpad lifts, stop charging and have it removed by a professional.",
                    Button = "Find the battery", ButtonGlyph = Glyphs.Cart, Url = BatteryUrl(f) });
            } else if (bat != null && f.Batteries.Count == 0) {
                // Reached when the battery part exists but no battery pack was read and no paid
                // fix is flagged.
                steps.Add(new PlanStep { Tone = Tone.Warn, Glyph = Glyphs.Battery, Title = "Find out why no battery is seen", Tag = "Check",
                    Text = "Shut down, unplug the charger, hold the power button for 30 seconds and start again. If Windows still sees none, the battery is disconnected or dead.",
                    Button = "Battery Analyzer", ButtonGlyph = Glyphs.Globe, Url = AppInfo.SiteUrl("/battery-analyzer") });
            } else if (bat != null && bat.Known && bat.Hi.HasValue && bat.Hi.Value <= 2) {
                // A value of 1 or less reads "next year" and 2 reads "next two years"; larger or
                // unknown values add no battery step.
                steps.Add(new PlanStep { Tone = Tone.Info, Glyph = Glyphs.Battery, Title = "Plan a battery in the next " + (bat.Hi.Value <= 1 ? "year" : "two years"), Tag = "Later",
                    Text = "Batteries are easier to find while a model is still common. Keep the charge between 20% and 80% where you can: it slows down wear.",
                    Button = "See the battery", ButtonGlyph = Glyphs.Cart, Url = BatteryUrl(f) });
            }

            if (win.FreeFix) {
                // The title, tag and text depend on Windows 11 support: unsupported PCs get
                // Extended Security Updates, a PC already on 11 gets the version update, and
                // others get the move to 11. The text mentions the BIOS only for the Settings
                // state.
                var unsupported = a.Win11 == Win11State.NotSupported;
                steps.Add(new PlanStep { Tone = Tone.Warn, Glyph = Glyphs.Shield,
                    Title = unsupported ? "Enroll in Extended Security Updates" : (a.Release.Major == 11 ? "Update to Windows 11 26H2" : "Move to Windows 11"), Tag = unsupported ? "Security" : "Free",
                    Text = unsupported
                        ? "Without them Windows 10 gets no security fixes. Enrollment is in Windows Update, for PCs on version 22H2. Work and school PCs get them through their organization."
                        : (a.Release.Major == 11 ? "An old version gets no security fixes. Windows Update offers the new one when your PC is ready for it."
                           : "Back up first, then check for the upgrade in Windows Update. " + (a.Win11 == Win11State.Settings ? "Switch on what is missing in the BIOS setup before that." : "Your files and programs stay.")),
                    Button = "Open Windows Update", ButtonGlyph = Glyphs.Settings, Url = "ms-settings:windowsupdate" });
            }

            // An urgent drive gets Info tone and the plain "Replace the drive" title, because the
            // Bad-toned backup step already leads the list. A hard disk that is not urgent is
            // offered a swap to an SSD.
            if (drv.PaidFix && drv.Replaceable && !retiring) {
                steps.Add(new PlanStep { Tone = drv.Urgent ? Tone.Info : Tone.Warn, Glyph = Glyphs.HardDrive,
                    Title = drv.Urgent ? "Replace the drive" : (sysd != null && sysd.IsHdd ? "Swap the hard disk for an SSD" : "Replace the worn SSD"), Tag = drv.Urgent ? "Due now" : "Worth it",
                    Text = "Windows can be copied to the new drive, so nothing has to be installed again. Check the size and type your " + f.Device + " takes before you buy.",
                    Button = "See SSDs that fit", ButtonGlyph = Glyphs.Cart, Url = SsdUrl(f) });
            }

            // The memory step needs a known, replaceable part scoring under 75. PaidFix then
            // chooses between a Warn "Add memory" and an optional Teal step.
            if (mem.Known && mem.Replaceable && mem.Score < 75 && !retiring) {
                steps.Add(new PlanStep { Tone = mem.PaidFix ? Tone.Warn : Tone.Teal, Glyph = Glyphs.Memory,
                    Title = mem.PaidFix ? "Add memory" : "More memory would help it last", Tag = mem.PaidFix ? "Worth it" : "Optional",
                    Text = "16 GB is a comfortable amount today. " + (f.Memory.SolderedGb > 0 ? "Part of the memory is soldered, so check that there is a free slot." : "Match the type and check how many slots are free."),
                    Button = "Find compatible RAM", ButtonGlyph = Glyphs.Cart, Url = RamUrl(f) });
            }

            // Drives under 260e9 bytes, such as a 256 GB SSD, get the bigger-SSD hint unless they
            // are eMMC storage.
            if (spc.Known && spc.FreeFix) {
                steps.Add(new PlanStep { Tone = Tone.Warn, Glyph = Glyphs.HardDrive, Title = "Free up space", Tag = "Free",
                    Text = "Empty the recycle bin, remove programs you don't use and move videos to another drive." + (sysd != null && sysd.SizeBytes < 260e9 && sysd.Kind != "eMMC storage" ? " A bigger SSD solves it for good." : ""),
                    Button = "Open Storage settings", ButtonGlyph = Glyphs.Settings, Url = "ms-settings:storagesense" });
            }

            // Needs three or more incidents. With no blue screens the text points to power cuts
            // first, and it suggests a UPS only for desktops.
            if (sta.Known && f.Crashes.Incidents >= 3) {
                steps.Add(new PlanStep { Tone = Tone.Warn, Glyph = Glyphs.Warning, Title = "Find out why it restarts", Tag = "Before any repair",
                    Text = f.Crashes.Incidents + " unexpected restarts in 30 days. " + (f.Crashes.BlueScreens == 0 ? "If they match power cuts, the " + f.Device + " is fine" + (f.IsLaptop ? "" : " and a UPS stops them") + ". Otherwise the" : "The") + " cause can be a driver, heat, memory or power, and some of these cost nothing to fix.",
                    Button = "Crash Analyzer", ButtonGlyph = Glyphs.Globe, Url = AppInfo.SiteUrl("/apps/crash-analyzer") });
            }

            // Always last.
            steps.Add(new PlanStep { Tone = Tone.Good, Glyph = Glyphs.Fan, Title = f.IsLaptop ? "Care that adds time" : "Keep it clean and cool", Tag = "Free",
                Text = f.IsLaptop ? "Clean the vents once a year, don't block them on a bed or sofa, carry it closed and asleep or off, and don't leave it at 100% on the charger all the time."
                     : "Once a year, shut down, unplug and blow the dust out of the case and the vents. Leave space around it." });
            // The care step is always appended, so the list is never empty and ends with it.
            return steps;
        }

        /// <summary>
        /// Used by SsdUrl and RamUrl so that numbers in links do not depend on the user's locale.
        /// </summary>
        static readonly CultureInfo C = CultureInfo.InvariantCulture;
    }

    internal static class Report {
        /// <summary>
        /// calc may be null. The steps come from a fresh call to Parts.Plan with the same facts and
        /// assessment, so the report lists the same steps the plan builds.
        /// </summary>
        public static string Text(PcFacts f, Assessment a, RepairResult calc) {
            var t = new StringBuilder();
            t.AppendLine("Laptop lifespan check · " + f.Now.ToString("d MMM yyyy", CultureInfo.InvariantCulture) + (f.Demo ? " · DEMO DATA" : ""));
            t.AppendLine(f.DisplayName + (f.Cpu.ShortName != null ? " · " + f.Cpu.ShortName : "") + " · " + a.Release.Name);
            t.AppendLine();
            t.AppendLine("Verdict: " + a.Headline);
            t.AppendLine(a.Summary);
            t.AppendLine("Expected useful life (estimate): " + a.LifeText);
            // With no score the line reads "not enough data" instead of "N of 100 (word)".
            t.AppendLine("Condition score: " + (a.Score.HasValue ? (a.Score.Value.ToString(CultureInfo.InvariantCulture) + " of 100 (" + a.ScoreWord.ToLowerInvariant() + ")") : "not enough data"));
            t.AppendLine();
            // Confidence is shown only for a known age that the user did not enter. Sources not
            // used in the estimate are still listed, marked "(not used)".
            t.AppendLine("Estimated age: " + a.Age.Text + (a.Age.Known && !a.Age.FromUser ? " (" + a.Age.Trust.ToString().ToLowerInvariant() + " confidence)" : ""));
            foreach (var s in a.Age.Sources) t.AppendLine("- " + s.Title + ": " + s.Value + (s.Used ? "" : " (not used)"));
            t.AppendLine();
            t.AppendLine("Part by part");
            foreach (var p in a.Parts) {
                // "(replaceable)" appears only when a range is shown, and never for the Windows
                // part.
                t.AppendLine("- " + p.Name + ": " + p.Value + (p.Known ? " · " + p.Score.ToString(CultureInfo.InvariantCulture) + "/100" : " · not scored") + (p.RangeText != null ? " · " + p.RangeText : "") + (p.Replaceable && p.RangeText != null && p.Id != PartId.Windows ? " (replaceable)" : ""));
                t.AppendLine("  " + p.Why);
            }
            t.AppendLine();
            t.AppendLine("Why");
            foreach (var r in a.Reasons) t.AppendLine("- " + r);
            t.AppendLine();
            t.AppendLine("What to do");
            var n = 1;
            // Every step built by Plan sets Tag, which is lowered here, so the tags stay
            // capitalised in the plan itself.
            foreach (var s in Parts.Plan(f, a)) t.AppendLine(n++ + ". " + s.Title + " (" + s.Tag.ToLowerInvariant() + "): " + s.Text);
            // The calculator section is skipped when calc is null or still needs input. Years use
            // "0.#", so 3.5 prints as 3.5 and 4.0 as 4.
            if (calc != null && calc.Advice != RepairAdvice.NeedInput) {
                t.AppendLine();
                t.AppendLine("Calculator. " + calc.Headline);
                t.AppendLine("- Repair: " + calc.RepairText + " over " + calc.RepairYears.ToString("0.#", CultureInfo.InvariantCulture) + " years");
                t.AppendLine("- New one: " + calc.NewText + " over " + calc.NewYears.ToString("0.#", CultureInfo.InvariantCulture) + " years");
                foreach (var note in calc.Notes) t.AppendLine("- " + note);
            }
            t.AppendLine();
            // The footer states the date the Windows support dates were checked, in the same
            // format as the rest of the report.
            t.AppendLine("An estimate, not a prediction of a failure. Windows support dates checked on " + LifeModel.Date(WindowsSupport.CheckedOn) + ".");
            t.AppendLine(AppInfo.Banner);
            return t.ToString();
        }
    }
}
