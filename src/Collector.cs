using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using LanmeLio.Kit;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using Row = System.Collections.Generic.Dictionary<string, object>;

namespace LanmeLio.Lifespan {
    // ------------------------------------------------------------ reading this PC
    // Windows is the host: WMI, the registry, the System event log and the drives
    // themselves (DiskIo). No serial number, user name or computer name is selected anywhere,
    // as the privacy text promises.

    internal static class Collector {
        const string Cimv2 = @"root\cimv2", Wmi = @"root\WMI", Storage = @"root\Microsoft\Windows\Storage",
                     Tpm = @"root\CIMV2\Security\MicrosoftTpm";
        const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";
        static readonly CultureInfo C = CultureInfo.InvariantCulture;

        // Chassis types of a portable: 8 portable, 9 laptop, 10 notebook, 11 hand held,
        // 14 sub notebook, 30 tablet, 31 convertible, 32 detachable. 1 (other) and 2 (unknown)
        // say nothing; every other type is a desktop shape.
        static readonly int[] Portable = { 8, 9, 10, 11, 14, 30, 31, 32 };
        // SMBIOS memory types that are always soldered: LPDDR to LPDDR4 (27 to 30) and LPDDR5 (35).
        static readonly int[] Lpddr = { 27, 28, 29, 30, 35 };

        public static PcFacts Collect(bool countCrashes) {
            var f = new PcFacts();
            f.Now = DateTime.Now;
            var m = new MachineInfo();
            f.Machine = m;

            // ---- the machine
            Try(() => {
                var r = One(Cimv2, "SELECT Manufacturer, Model, SystemFamily FROM Win32_ComputerSystem");
                m.Manufacturer = Text(r, "Manufacturer"); m.Model = Text(r, "Model"); m.Family = Text(r, "SystemFamily");
            });
            // Name here is the product's type code (Lenovo "20W000Q4US"), not the computer name.
            Try(() => {
                var r = One(Cimv2, "SELECT Name, Version FROM Win32_ComputerSystemProduct");
                m.ProductCode = Text(r, "Name"); m.ProductVersion = Text(r, "Version");
            });
            Try(() => m.BiosDate = Date(Get(One(Cimv2, "SELECT ReleaseDate FROM Win32_BIOS"), "ReleaseDate"), f.Now));
            var chassis = new List<int>();
            Try(() => {
                foreach (var r in Query(Cimv2, "SELECT ChassisTypes FROM Win32_SystemEnclosure")) {
                    var types = Get(r, "ChassisTypes") as IEnumerable;
                    if (types != null) chassis.AddRange(types.Cast<object>().Select(t => (int)(Long(t) ?? 0)));
                }
            });
            var cells = new List<Row>();
            Try(() => cells = Query(Cimv2, "SELECT Name, DesignCapacity, FullChargeCapacity FROM Win32_Battery"));
            m.HasBattery = cells.Count > 0;
            // A UPS shows up as a battery too, so the battery decides only when the chassis type
            // doesn't: chassis 3 (desktop) with a battery is still a desktop.
            m.IsLaptop = chassis.Any(t => Portable.Contains(t)) || (!chassis.Any(t => t > 2) && m.HasBattery);
            string systemDrive = null;
            Try(() => {
                var r = One(Cimv2, "SELECT Caption, BuildNumber, TotalVisibleMemorySize, SystemDrive FROM Win32_OperatingSystem");
                m.OsName = Text(r, "Caption");
                systemDrive = Text(r, "SystemDrive");
                f.Build = m.OsBuild = (int)(Long(Get(r, "BuildNumber")) ?? 0);
                // Kilobytes: 16434564 KB is 16.8 billion bytes.
                m.TotalRamBytes = (Long(Get(r, "TotalVisibleMemorySize")) ?? 0) * 1024;
            });
            Try(() => {
                // Cores and threads of every socket; the name of the first, as all are alike.
                var cpus = Query(Cimv2, "SELECT Name, NumberOfCores, NumberOfLogicalProcessors FROM Win32_Processor");
                m.CpuName = cpus.Select(r => Text(r, "Name")).FirstOrDefault();
                f.Cores = m.CpuCores = (int)cpus.Sum(r => Long(Get(r, "NumberOfCores")) ?? 0);
                m.CpuThreads = (int)cpus.Sum(r => Long(Get(r, "NumberOfLogicalProcessors")) ?? 0);
            });
            f.Cpu = CpuTable.Parse(m.CpuName);
            Try(() => m.OsDisplayVersion = RegValue(CurrentVersion, "DisplayVersion") as string);
            Try(() => f.EditionId = RegValue(CurrentVersion, "EditionID") as string);
            Try(() => f.WindowsFirstInstalled = FirstInstalled());
            Try(() => {
                // 1 is legacy BIOS, 2 UEFI; anything else stays unknown (0).
                var type = RegValue(@"SYSTEM\CurrentControlSet\Control", "PEFirmwareType") as int?;
                if (type == 1 || type == 2) f.FirmwareType = type.Value;
            });
            // Known once Windows answered: no TPM row means no TPM switched on (version 0).
            // "2.0, 0, 1.59" is version 2, "1.2, 2, 3" version 1.
            f.TpmKnown = Try(() => {
                var rows = Query(Tpm, "SELECT SpecVersion FROM Win32_Tpm");
                if (rows.Count == 0) return;
                var spec = Text(rows[0], "SpecVersion") ?? "";
                if (!spec.StartsWith("2.", StringComparison.Ordinal) && !spec.StartsWith("1.", StringComparison.Ordinal)) throw new FormatException("TPM version " + spec);
                f.TpmVersion = spec[0] - '0';
            });

            // ---- batteries
            List<Row> statics = new List<Row>(), fulls = new List<Row>(), counts = new List<Row>();
            Try(() => statics = Query(Wmi, "SELECT InstanceName, DeviceName, ManufactureName, Chemistry, DesignedCapacity, ManufactureDate FROM BatteryStaticData"));
            Try(() => fulls = Query(Wmi, "SELECT InstanceName, FullChargedCapacity FROM BatteryFullChargedCapacity"));
            Try(() => counts = Query(Wmi, "SELECT InstanceName, CycleCount FROM BatteryCycleCount"));
            Try(() => f.Batteries.AddRange(BuildPacks(statics, fulls, counts, f.Now)));
            // A laptop whose battery driver has no static data still has its battery: it is
            // listed with what Win32_Battery gives (often no capacity), not left out as missing.
            if (f.Batteries.Count == 0 && m.IsLaptop) {
                foreach (var r in cells)
                    f.Batteries.Add(new BatteryPack { Name = Text(r, "Name"), DesignMWh = Capacity(Get(r, "DesignCapacity")), FullMWh = Capacity(Get(r, "FullChargeCapacity")) });
            }

            // ---- memory
            var modules = new List<Row>();
            int slots = 0; long maxKb = 0;
            Try(() => modules = Query(Cimv2, "SELECT Capacity, SMBIOSMemoryType, FormFactor, Speed, DeviceLocator FROM Win32_PhysicalMemory"));
            Try(() => {
                // Use 3 is system memory; other arrays (flash, video) don't hold its slots.
                foreach (var r in Query(Cimv2, "SELECT Use, MemoryDevices, MaxCapacity, MaxCapacityEx FROM Win32_PhysicalMemoryArray")) {
                    if ((Long(Get(r, "Use")) ?? 3) != 3) continue;
                    slots += (int)(Long(Get(r, "MemoryDevices")) ?? 0);
                    // Kilobytes; MaxCapacity 0x80000000 means "see MaxCapacityEx", which Capacity drops.
                    maxKb += Capacity(Get(r, "MaxCapacityEx")) ?? Capacity(Get(r, "MaxCapacity")) ?? 0;
                }
            });
            Try(() => f.Memory = BuildMemory(modules, slots, (int)(maxKb / (1024 * 1024)), m.TotalRamBytes, m.IsLaptop));

            // ---- drives
            Try(() => {
                foreach (var r in Query(Storage, "SELECT DeviceId, FriendlyName, Size, BusType, MediaType, HealthStatus FROM MSFT_PhysicalDisk").OrderBy(r => Long(Get(r, "DeviceId")))) {
                    var d = new DriveFacts {
                        Number = (int)(Long(Get(r, "DeviceId")) ?? -1), Model = Text(r, "FriendlyName"), SizeBytes = Long(Get(r, "Size")) ?? 0,
                        BusType = (int)(Long(Get(r, "BusType")) ?? 0), MediaType = (int)(Long(Get(r, "MediaType")) ?? 0)
                    };
                    // 0 healthy, 1 warning, 2 unhealthy; 5 (unknown) keeps -1.
                    var health = Long(Get(r, "HealthStatus"));
                    if (health >= 0 && health <= 2) d.HealthStatus = (int)health.Value;
                    f.Drives.Add(d);
                }
            });
            Try(() => {
                foreach (var r in Query(Storage, "SELECT DeviceId, Wear, PowerOnHours, ReadErrorsUncorrected, WriteErrorsUncorrected FROM MSFT_StorageReliabilityCounter")) {
                    var d = Drive(f, Long(Get(r, "DeviceId")));
                    if (d == null) continue;
                    // On a SATA SSD or a hard disk Wear 0 mostly means "not reported"; on NVMe it
                    // is the health log's percentage used, so 0 is a new drive.
                    var wear = Long(Get(r, "Wear"));
                    if (wear > 0 || (wear == 0 && d.IsNvme)) d.PercentUsed = (int)wear.Value;
                    var hours = Long(Get(r, "PowerOnHours"));
                    if (hours > 0) d.PowerOnHours = hours;
                    long? read = Long(Get(r, "ReadErrorsUncorrected")), write = Long(Get(r, "WriteErrorsUncorrected"));
                    if (read.HasValue || write.HasValue) d.MediaErrors = (read ?? 0) + (write ?? 0);
                }
            });
            // The boot partition is the one holding Windows (the system partition is the EFI one).
            Try(() => {
                foreach (var r in Query(Storage, "SELECT DiskNumber, IsBoot FROM MSFT_Partition")) {
                    var d = Drive(f, Long(Get(r, "DiskNumber")));
                    if (d != null && Get(r, "IsBoot") is bool && (bool)Get(r, "IsBoot")) d.IsSystem = true;
                }
            });
            // The failure prediction names each disk only by its device instance, which for a USB
            // disk holds its serial number, so it is never matched against the disks: it is used
            // when there is one disk and one prediction, and they can only be the same drive.
            Try(() => {
                var rows = Query(Wmi, "SELECT PredictFailure FROM MSStorageDriver_FailurePredictStatus");
                if (rows.Count == 1 && f.Drives.Count == 1 && Get(rows[0], "PredictFailure") is bool) f.Drives[0].PredictFailure = (bool)Get(rows[0], "PredictFailure");
            });
            // The drive's own record, where Windows hands it out (SMART needs an administrator).
            foreach (var d in f.Drives.Where(x => x.Number >= 0)) {
                var drive = d;
                if (drive.IsNvme) Try(() => DiskIo.ParseNvme(DiskIo.ReadNvmeLog(drive.Number), drive));
                else if (drive.BusType == 11 || drive.BusType == 3) Try(() => DiskIo.ParseAttributes(DiskIo.ReadAttributes(drive.Number), drive));
            }
            // The drive Windows runs from ("C:"), as Windows names it.
            Try(() => {
                var disk = Query(Cimv2, "SELECT DeviceID, Size, FreeSpace FROM Win32_LogicalDisk").First(r => string.Equals(Text(r, "DeviceID"), systemDrive, StringComparison.OrdinalIgnoreCase));
                // Both read before either is set, so a failure can't leave a size with no free space.
                long size = Long(Get(disk, "Size")) ?? 0, free = Long(Get(disk, "FreeSpace")) ?? 0;
                f.SystemSize = size; f.SystemFree = free;
            });

            // ---- crashes
            f.Crashes.Tried = countCrashes;
            if (countCrashes) f.Crashes.Read = Try(() => ReadCrashes(f.Crashes, f.Now));
            return f;
        }

        /// <summary>
        /// Runs one source and tells whether it answered. Any failure (WMI, COM, access, a missing
        /// kernel32 or registry, a value of the wrong shape) leaves that source's facts unknown
        /// and the check goes on: the model reads every unknown.
        /// </summary>
        static bool Try(Action read) {
            try { read(); return true; } catch (Exception) { return false; }
        }

        // ---------------------------------------------------------------- WMI rows

        /// <summary>Every instance the query finds, each as a row of its properties by name, case ignored.</summary>
        static List<Row> Query(string scope, string wql) {
            var rows = new List<Row>();
            using (var searcher = new ManagementObjectSearcher(scope, wql))
            using (var found = searcher.Get()) {
                foreach (ManagementBaseObject o in found) {
                    var row = new Row(StringComparer.OrdinalIgnoreCase);
                    foreach (PropertyData p in o.Properties) row[p.Name] = p.Value;
                    rows.Add(row);
                }
            }
            return rows;
        }

        static Row One(string scope, string wql) { return Query(scope, wql).FirstOrDefault(); }

        static object Get(Row r, string key) {
            object v;
            return r != null && r.TryGetValue(key, out v) ? v : null;
        }

        /// <summary>Trimmed text, null when empty: firmware pads names with spaces.</summary>
        static string Text(Row r, string key) {
            var s = Convert.ToString(Get(r, key), C);
            return string.IsNullOrWhiteSpace(s) ? null : s.Trim();
        }

        /// <summary>A whole number from any WMI integer type or digits in text ("26100"); null otherwise.</summary>
        static long? Long(object value) {
            long n;
            return value != null && !(value is bool) && long.TryParse(Convert.ToString(value, C), NumberStyles.Integer, C, out n) ? n : (long?)null;
        }

        static DriveFacts Drive(PcFacts f, long? number) {
            return number == null ? null : f.Drives.FirstOrDefault(d => d.Number == number);
        }

        /// <summary>
        /// The day of a WMI date ("20220415000000.000000+000" is 15 Apr 2022). Null for an empty
        /// or zero date and for one before 1990 or after now, which firmware writes when unset.
        /// </summary>
        static DateTime? Date(object value, DateTime now) {
            DateTime d;
            var s = value is DateTime ? ((DateTime)value).ToString("yyyyMMdd", C) : Convert.ToString(value, C) ?? "";
            if (s.Length < 8 || !DateTime.TryParseExact(s.Substring(0, 8), "yyyyMMdd", C, DateTimeStyles.None, out d)) return null;
            return d.Year >= 1990 && d <= now ? d : (DateTime?)null;
        }

        // ------------------------------------------------------------- registry

        static object RegValue(string path, string name) {
            // The 64-bit view, so a 32-bit process reads the same keys as Windows itself.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var key = hklm.OpenSubKey(path)) {
                return key == null ? null : key.GetValue(name);
            }
        }

        /// <summary>
        /// InstallDate counts seconds from 1970. Each feature update (22H2 to 23H2...) writes a
        /// new one and keeps the one before under SYSTEM\Setup\Source OS (Updated on …), so the
        /// first installation is the earliest of them all. Null when none is there.
        /// </summary>
        static DateTime? FirstInstalled() {
            var seconds = new List<long>();
            var now = Long(RegValue(CurrentVersion, "InstallDate"));
            if (now > 0) seconds.Add(now.Value);
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var setup = hklm.OpenSubKey(@"SYSTEM\Setup")) {
                foreach (var name in setup == null ? new string[0] : setup.GetSubKeyNames().Where(n => n.StartsWith("Source OS", StringComparison.OrdinalIgnoreCase))) {
                    using (var old = setup.OpenSubKey(name)) {
                        var s = old == null ? null : Long(old.GetValue("InstallDate"));
                        if (s > 0) seconds.Add(s.Value);
                    }
                }
            }
            return seconds.Count == 0 ? (DateTime?)null : DateTimeOffset.FromUnixTimeSeconds(seconds.Min()).LocalDateTime;
        }

        // ------------------------------------------------------------ event log

        /// <summary>
        /// Unexpected restarts (Kernel-Power 41) and blue screens (BugCheck 1001) of the last 30
        /// days. A blue screen also leaves a 41 at the next start, and the two fall in one
        /// incident through Cluster.
        /// </summary>
        static void ReadCrashes(CrashFacts c, DateTime now) {
            var from = now.AddDays(-30);
            var all = new List<DateTime>(); var blue = new List<DateTime>();
            using (var log = new EventLog("System")) {
                var entries = log.Entries;
                // Windows writes to this log at every start, so an empty one was not really read.
                if (entries.Count == 0) throw new InvalidOperationException("The System event log has no entries.");
                // Newest last: walk back until the 30 days are over.
                for (int i = entries.Count - 1; i >= 0; i--) {
                    var e = entries[i];
                    if (e.TimeGenerated < from) break;
                    // The low 16 bits are the event id; the rest are qualifiers.
                    var id = e.InstanceId & 0xFFFF;
                    var source = e.Source ?? "";
                    if (id == 41 && source.EndsWith("Kernel-Power", StringComparison.OrdinalIgnoreCase)) all.Add(e.TimeGenerated);
                    if (id == 1001 && (source.Equals("BugCheck", StringComparison.OrdinalIgnoreCase) || source.EndsWith("WER-SystemErrorReporting", StringComparison.OrdinalIgnoreCase))) {
                        all.Add(e.TimeGenerated); blue.Add(e.TimeGenerated);
                    }
                }
            }
            c.Incidents = CrashFacts.Cluster(all);
            c.BlueScreens = CrashFacts.Cluster(blue);
        }

        // ------------------------------------------------------- turning rows into facts

        /// <summary>
        /// Null for what firmware writes when it has no value: null, 0, -1 and all ones as a
        /// 32-bit number (0xFFFFFFFF), or the sign bit alone (0x80000000). 50490 stays 50490.
        /// </summary>
        public static long? Capacity(object value) {
            var v = Long(value);
            return v == null || v == 0 || v == -1 || v == 0xFFFFFFFF || v == 0x80000000 ? null : v;
        }

        /// <summary>
        /// The battery's chemistry code holds four ASCII letters, the first in the lowest byte:
        /// 0x4E4F494C is "LION". Trailing zero bytes end it ("RAM"). Anything that is not two to
        /// four letters, digits or dashes is junk and gives null: 3 is one control character.
        /// </summary>
        public static string Chemistry(uint code) {
            var s = new string(new[] { (char)(code & 0xFF), (char)((code >> 8) & 0xFF), (char)((code >> 16) & 0xFF), (char)(code >> 24) }).TrimEnd('\0');
            return s.Length >= 2 && s.All(ch => ch < 128 && (char.IsLetterOrDigit(ch) || ch == '-')) ? s : null;
        }

        /// <summary>
        /// One pack per static row, in its order; its full capacity and cycle count come from
        /// the rows of the same InstanceName. A cycle count of 0 is a pack that doesn't count
        /// (null), and a manufacture date after now or before 1990 is unset.
        /// </summary>
        public static List<BatteryPack> BuildPacks(List<Row> statics, List<Row> fulls, List<Row> counts, DateTime now) {
            var packs = new List<BatteryPack>();
            foreach (var s in statics) {
                var id = Text(s, "InstanceName");
                Func<List<Row>, Row> same = rows => rows.FirstOrDefault(r => string.Equals(Text(r, "InstanceName"), id, StringComparison.OrdinalIgnoreCase));
                var code = Long(Get(s, "Chemistry"));
                var cycles = Capacity(Get(same(counts), "CycleCount"));
                packs.Add(new BatteryPack {
                    Name = Text(s, "DeviceName"), Maker = Text(s, "ManufactureName"),
                    Chemistry = code >= 0 && code <= uint.MaxValue ? Chemistry((uint)code.Value) : null,
                    DesignMWh = Capacity(Get(s, "DesignedCapacity")), FullMWh = Capacity(Get(same(fulls), "FullChargedCapacity")),
                    Cycles = cycles > 0 && cycles < int.MaxValue ? (int)cycles.Value : (int?)null,
                    Manufactured = Date(Get(s, "ManufactureDate"), now)
                });
            }
            return packs;
        }

        /// <summary>
        /// The memory from its module rows (Win32_PhysicalMemory), the slot count and largest
        /// size the board reports. totalBytes is the memory Windows sees, used for the total when
        /// there are no module rows: 8,400,000,000 bytes is 7.8 GiB and rounds to 8 GB. laptop
        /// gives the module shape when the rows don't name it: a laptop takes SO-DIMMs, a desktop
        /// DIMMs.
        /// A module is soldered when its type is LPDDR or its locator says "Onboard".
        /// </summary>
        public static MemoryFacts BuildMemory(List<Row> modules, int slots, int maxGb, long totalBytes, bool laptop) {
            long total = 0, soldered = 0, largest = 0;
            int type = 0, form = 0, speed = 0;
            foreach (var r in modules) {
                var size = Long(Get(r, "Capacity")) ?? 0;
                var t = (int)(Long(Get(r, "SMBIOSMemoryType")) ?? 0);
                total += size; largest = Math.Max(largest, size);
                if (Lpddr.Contains(t) || (Text(r, "DeviceLocator") ?? "").IndexOf("onboard", StringComparison.OrdinalIgnoreCase) >= 0) soldered += size;
                if (type == 0) type = t;
                if (form == 0) form = (int)(Long(Get(r, "FormFactor")) ?? 0);
                speed = Math.Max(speed, (int)(Long(Get(r, "Speed")) ?? 0));
            }
            var m = new MemoryFacts {
                TotalGb = Gb(total > 0 ? total : totalBytes), Modules = modules.Count, ModuleGb = Gb(largest),
                Slots = slots, MaxGb = maxGb, SolderedGb = Gb(soldered), AllSoldered = total > 0 && soldered == total,
                Speed = speed, Type = MemoryType(type),
                // Win32 form factor 12 is SODIMM and 8 DIMM; with no module rows it stays unknown.
                Form = form == 12 ? "sodimm" : form == 8 ? "dimm" : modules.Count == 0 ? null : (laptop ? "sodimm" : "dimm")
            };
            return m;
        }

        // Memory is sold in binary gigabytes: 8,589,934,592 bytes is 8 GB.
        static int Gb(long bytes) { return (int)Math.Round(bytes / 1073741824.0); }

        static string MemoryType(int smbios) {
            switch (smbios) {
                case 18: return "DDR";
                case 19: return "DDR2";
                case 24: return "DDR3";
                case 26: return "DDR4";
                case 27: return "LPDDR";
                case 28: return "LPDDR2";
                case 29: return "LPDDR3";
                case 30: return "LPDDR4";
                case 34: return "DDR5";
                case 35: return "LPDDR5";
                default: return null;
            }
        }
    }

    // ------------------------------------------------------------ the drives' records

    internal static class DiskIo {
        const uint QueryProperty = 0x002D1400;    // IOCTL_STORAGE_QUERY_PROPERTY, any access
        const uint SmartReceive = 0x0007C088;     // SMART_RCV_DRIVE_DATA, read and write access
        const uint ReadWrite = 0xC0000000, ShareReadWrite = 3, OpenExisting = 3;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool DeviceIoControl(SafeFileHandle device, uint code, byte[] input, int inputSize, byte[] output, int outputSize, out int returned, IntPtr overlapped);

        /// <summary>
        /// The NVMe health log (log page 2) of \\.\PhysicalDriveN, through the storage driver.
        /// The request is a STORAGE_PROPERTY_QUERY (8 bytes) whose STORAGE_PROTOCOL_SPECIFIC_DATA
        /// (40 bytes) asks for 512 bytes placed right after it; the answer comes back in the same
        /// buffer behind an 8-byte descriptor header, at 8 + the offset it names (48).
        /// </summary>
        public static byte[] ReadNvmeLog(int disk) {
            var buffer = new byte[8 + 40 + 512];
            Put(buffer, 0, 50);   // StorageDeviceProtocolSpecificProperty
            Put(buffer, 4, 0);    // PropertyStandardQuery
            Put(buffer, 8, 3);    // ProtocolTypeNvme
            Put(buffer, 12, 2);   // NVMeDataTypeLogPage
            Put(buffer, 16, 2);   // NVME_LOG_PAGE_HEALTH_INFO
            Put(buffer, 24, 40);  // ProtocolDataOffset
            Put(buffer, 28, 512); // ProtocolDataLength
            Ask(disk, 0, QueryProperty, buffer, buffer.Length, buffer);
            int offset = BitConverter.ToInt32(buffer, 8 + 16), length = BitConverter.ToInt32(buffer, 8 + 20);
            if (length < 512 || 8 + offset + 512 > buffer.Length) throw new InvalidDataException("NVMe log of " + length + " bytes at " + offset);
            var log = new byte[512];
            Array.Copy(buffer, 8 + offset, log, 0, 512);
            return log;
        }

        /// <summary>
        /// The ATA SMART attribute table (READ DATA), 512 bytes. The request is a SENDCMDINPARAMS
        /// of 32 bytes: buffer size, then the IDE registers (feature 0xD0 read data, one sector,
        /// 0x4F/0xC2 the SMART signature, 0xA0 the drive, 0xB0 the SMART command). The answer
        /// starts after the 16-byte SENDCMDOUTPARAMS header.
        /// </summary>
        public static byte[] ReadAttributes(int disk) {
            var input = new byte[32];
            Put(input, 0, 512);
            input[4] = 0xD0; input[5] = 1; input[6] = 1; input[7] = 0x4F; input[8] = 0xC2; input[9] = 0xA0; input[10] = 0xB0;
            var output = new byte[16 + 512];
            Ask(disk, ReadWrite, SmartReceive, input, input.Length, output);
            // The driver's own error byte.
            if (output[4] != 0) throw new InvalidDataException("SMART read failed with driver error " + output[4]);
            var data = new byte[512];
            Array.Copy(output, 16, data, 0, 512);
            return data;
        }

        static void Ask(int disk, uint access, uint code, byte[] input, int inputSize, byte[] output) {
            using (var h = CreateFile(@"\\.\PhysicalDrive" + disk.ToString(CultureInfo.InvariantCulture), access, ShareReadWrite, IntPtr.Zero, OpenExisting, 0, IntPtr.Zero)) {
                if (h.IsInvalid) throw new Win32Exception(Marshal.GetLastWin32Error());
                int returned;
                if (!DeviceIoControl(h, code, input, inputSize, output, output.Length, out returned, IntPtr.Zero)) throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        static void Put(byte[] b, int at, int value) { BitConverter.GetBytes(value).CopyTo(b, at); }

        /// <summary>
        /// The NVMe health log: byte 0 critical warning, 3 available spare %, 4 its threshold,
        /// 5 percentage used, then 16-byte counters, power-on hours at 128 and media errors at 160.
        /// A null or short log, or one of zeros only (a driver that answered without filling it,
        /// which would read as a new drive), is refused and d stays untouched.
        /// </summary>
        public static bool ParseNvme(byte[] log, DriveFacts d) {
            if (log == null || log.Length < 512 || log.All(b => b == 0)) return false;
            d.CriticalWarning = log[0];
            d.SparePercent = log[3]; d.SpareThreshold = log[4]; d.PercentUsed = log[5];
            d.PowerOnHours = Counter(log, 128);
            d.MediaErrors = Counter(log, 160);
            return true;
        }

        // A 16-byte little-endian counter; the high half only matters past 2^64.
        static double Counter(byte[] b, int at) { return BitConverter.ToUInt64(b, at) + BitConverter.ToUInt64(b, at + 8) * 18446744073709551616.0; }

        /// <summary>
        /// The ATA SMART attribute table: up to 30 entries of 12 bytes from offset 2. In each,
        /// byte 0 is the id, 3 the current value (a score from 100 or so down), 5 to 10 the raw
        /// value, lowest byte first. Read: 5 reallocated, 9 power-on hours, 197 pending and 198
        /// uncorrectable sectors, and on an SSD the life left of 177, 202, 231 or 233 (on a hard
        /// disk those ids mean other things): a value of 91 is 9% used.
        /// </summary>
        public static void ParseAttributes(byte[] data, DriveFacts d) {
            if (data == null) return;
            bool wear = false;
            for (int at = 2; at + 12 <= data.Length && at < 2 + 30 * 12; at += 12) {
                int id = data[at], value = data[at + 3];
                long raw = 0;
                for (int i = 5; i >= 0; i--) raw = (raw << 8) | data[at + 5 + i];
                switch (id) {
                    case 5: d.Reallocated = raw; break;
                    // Some drives keep minutes in the upper raw bytes: the hours are the low four.
                    case 9: d.PowerOnHours = raw & 0xFFFFFFFF; break;
                    case 197: d.Pending = raw; break;
                    case 198: d.Uncorrectable = raw; break;
                    case 177: case 202: case 231: case 233:
                        if (d.IsSsd && !wear && value >= 1 && value <= 100) { d.PercentUsed = 100 - value; wear = true; }
                        break;
                }
            }
        }
    }
}
