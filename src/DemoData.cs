/*
 * Builds fixed demo PcFacts instances and a short list of saved checks. Create() fills one base
 * machine. Create(demoCase) starts from that base and overwrites fields for the "old" and
 * "failing" cases. History builds each SavedCheck by editing a fresh base and running
 * LifeModel.Assess on it. Code below indexes Batteries[0] and Drives[0], which relies on the base
 * adding one battery pack and one drive.
 */
using System;
using System.Collections.Generic;

namespace LanmeLio.Lifespan
{
    /// <summary>
    /// Fixed sample machines for the demo cases, and the earlier checks used
    /// to show how the current reading compares.
    /// </summary>
    internal static class DemoData
    {
        /// <summary>
        /// Every demo instance uses this fixed value as Now, so repeated runs give the same
        /// results.
        /// </summary>
        public static readonly DateTime Today = new DateTime(2026, 12, 3, 10, 30, 0);
        public const string Quote = "90";
        public const string Price = "700";

        /// <summary>
        /// Any case other than "old" or "failing", including null, returns the base unchanged.
        /// </summary>
        public static PcFacts Create(string demoCase)
        {
            PcFacts f = Create();
            if (demoCase == "old")
            {
                // Only the name fields and the BIOS date change on Machine, so its other values,
                // including CpuName, stay as in the base. f.Cpu is parsed separately from the
                // older name.
                f.Machine.ProductVersion = f.Machine.Family = "ThinkPad T470";
                f.Cpu = CpuTable.Parse("Intel Core i5-7200U CPU @ 2.50GHz");
                f.Cores = 2;
                f.Build = 19045;
                f.EditionId = "Core";
                f.Machine.BiosDate = new DateTime(2017, 6, 2);
                f.WindowsFirstInstalled = new DateTime(2017, 9, 1);
                f.Memory = new MemoryFacts { TotalGb = 4, Type = "DDR4", Form = "sodimm", Speed = 2133,
                    Modules = 1, ModuleGb = 4, Slots = 2 };
                // Replaces the base drive with a new object, so base values such as PercentUsed
                // are not carried over.
                f.Drives[0] = new DriveFacts { IsSystem = true, BusType = 11, MediaType = 3,
                    HealthStatus = 0, SizeBytes = 500107862016, PowerOnHours = 21400, Reallocated = 8 };
                // The L suffix keeps the multiplication in long, because 499 * 1000000000 exceeds
                // the int range.
                f.SystemSize = 499L * 1000000000; f.SystemFree = 18L * 1000000000;
                f.Crashes = new CrashFacts { Tried = true, Read = true, Incidents = 5, BlueScreens = 4 };
            }
            else if (demoCase == "failing")
            {
                // The list is cleared first so the two packs replace the base pack instead of
                // being added to it.
                f.Batteries.Clear();
                f.Batteries.Add(new BatteryPack { Name = "internal", DesignMWh = 24000, FullMWh = 19900, Cycles = 310 });
                f.Batteries.Add(new BatteryPack { Name = "removable", DesignMWh = 48000, FullMWh = 35100 });
                // Edits the base drive in place, so its other health values are kept.
                f.Drives[0].CriticalWarning = 4;
                f.Drives[0].HealthStatus = 1;        // Warning
                f.Drives[0].MediaErrors = 12;
            }
            return f;
        }

        public static PcFacts Create()
        {
            var f = new PcFacts();
            f.Demo = true;
            f.Now = Today;
            var m = new Kit.MachineInfo();
            m.Manufacturer = "LENOVO"; m.Model = "20W000Q4US"; m.Family = "ThinkPad T14 Gen 2";
            m.ProductVersion = "ThinkPad T14 Gen 2"; m.ProductCode = "20W000Q4US";
            m.BiosDate = new DateTime(2021, 1, 12);
            m.IsLaptop = true; m.HasBattery = true;
            m.OsName = "Microsoft Windows 11 Pro"; m.OsBuild = 26200; m.OsDisplayVersion = "25H2";
            m.CpuName = "11th Gen Intel Core i5-1135G7 @ 2.40GHz"; m.CpuCores = 4; m.CpuThreads = 8;
            m.TotalRamBytes = 8589934592;
            f.Machine = m;
            // Parsed from the same string stored on Machine.CpuName, so the two agree in the base
            // case.
            f.Cpu = CpuTable.Parse(m.CpuName);
            f.Cores = 4; f.Build = 26200; f.EditionId = "Professional";
            f.WindowsFirstInstalled = new DateTime(2021, 2, 8);
            f.TpmKnown = true; f.TpmVersion = 2; f.FirmwareType = 2;

            f.Batteries.Add(new BatteryPack { Name = "5B10W13930", Maker = "Celxpert", Chemistry = "LiP",
                DesignMWh = 50490, FullMWh = 27260, Cycles = 684 });
            f.Drives.Add(new DriveFacts { Number = 0, Model = "Sample NVMe SSD 512GB", SizeBytes = 512110190592,
                BusType = 17, MediaType = 4, IsSystem = true, HealthStatus = 0, PercentUsed = 14,
                SparePercent = 100, SpareThreshold = 10, MediaErrors = 0, PowerOnHours = 9840 });
            f.Memory = new MemoryFacts { TotalGb = 8, Type = "DDR4", Form = "sodimm", Speed = 3200,
                Modules = 1, ModuleGb = 8, Slots = 2, SolderedGb = 8, AllSoldered = false, MaxGb = 40 };
            f.SystemSize = 510770802688;
            f.SystemFree = 148L * 1000000000;
            f.Crashes = new CrashFacts { Tried = true, Read = true, Incidents = 1, BlueScreens = 0 };
            return f;
        }

        public static List<SavedCheck> History()
        {
            // Entries run from latest to earliest time. Each one overrides only the arguments
            // passed to Check.
            return new List<SavedCheck>
            {
                Check("demo3", new DateTime(2026, 6, 14, 19, 5, 0), 31506, 601, 13, 8960, 171.2, 0, 26200),
                Check("demo2", new DateTime(2025, 12, 7, 11, 40, 0), 35747, 498, 11, 8010, 204.6, 2, 26100),
                Check("demo1", new DateTime(2025, 5, 18, 16, 20, 0), 39332, 402, 10, 7020, 232.9, 0, 26100)
            };
        }

        private static SavedCheck Check(string id, DateTime time, long fullMWh, int cycles, int driveUsed,
            double driveHours, double freeGb, int crashes, int build)
        {
            // Each check starts from a fresh base so that edits never leak between entries.
            PcFacts f = Create();
            f.Now = time;
            f.Build = build;
            f.Batteries[0].FullMWh = fullMWh;
            f.Batteries[0].Cycles = cycles;
            f.Drives[0].PercentUsed = driveUsed;
            f.Drives[0].PowerOnHours = driveHours;
            // Uses decimal gigabytes and truncates: 171.2 gives 171200000000 bytes.
            f.SystemFree = (long)(freeGb * 1000000000);
            f.Crashes.Incidents = crashes;
            // Assessed with a default UserInput. The Id is assigned after From has built the
            // record.
            SavedCheck sc = SavedCheck.From(f, LifeModel.Assess(f, new UserInput()));
            sc.Id = id;
            return sc;
        }
    }
}
