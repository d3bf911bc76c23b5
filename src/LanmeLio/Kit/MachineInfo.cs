using System;
using System.Linq;

namespace LanmeLio.Kit
{
    // What the firmware and Windows say the machine is. The raw fields are filled by the
    // collector (or the demo); the read-only ones turn them into names a person knows.
    internal sealed class MachineInfo
    {
        public string Manufacturer { get; set; }
        /// <summary>The model field. Lenovo puts its type code here ("20W000Q4US"), others the name.</summary>
        public string Model { get; set; }
        public string Family { get; set; }
        /// <summary>Lenovo puts the model name here ("ThinkPad T14 Gen 2").</summary>
        public string ProductVersion { get; set; }
        public string ProductCode { get; set; }
        public string OsName { get; set; }
        public string OsDisplayVersion { get; set; }
        public string CpuName { get; set; }
        public DateTime? BiosDate { get; set; }
        public bool IsLaptop { get; set; }
        public bool HasBattery { get; set; }
        public int OsBuild { get; set; }
        public int CpuCores { get; set; }
        public int CpuThreads { get; set; }
        public long TotalRamBytes { get; set; }

        // Text that firmware puts in a field nobody filled in. Compared without case.
        private static readonly string[] Placeholders =
        {
            "to be filled by o.e.m.", "to be filled by oem", "system manufacturer", "system product name",
            "system version", "default string", "o.e.m.", "oem", "not applicable", "not specified",
            "n/a", "none", "unknown", "undefined", "invalid", "x.x"
        };

        // Plain names of makers that firmware spells out in full. The key is the first word of the
        // manufacturer field in lower case: "ASUSTeK COMPUTER INC." starts with "asustek".
        private static readonly string[,] Makers =
        {
            { "lenovo", "Lenovo" }, { "dell", "Dell" }, { "hp", "HP" }, { "hewlett-packard", "HP" },
            { "hewlett", "HP" }, { "asustek", "ASUS" }, { "asus", "ASUS" }, { "acer", "Acer" },
            { "microsoft", "Microsoft" }, { "samsung", "Samsung" }, { "micro-star", "MSI" },
            { "msi", "MSI" }, { "toshiba", "Toshiba" }, { "dynabook", "Dynabook" },
            { "fujitsu", "Fujitsu" }, { "apple", "Apple" }, { "huawei", "Huawei" },
            { "gigabyte", "Gigabyte" }, { "razer", "Razer" }, { "lg", "LG" }, { "sony", "Sony" }
        };

        // Company endings dropped from an unlisted maker: "Contoso Co., Ltd." gives "Contoso".
        private static readonly string[] Endings = { "Co., Ltd.", "Co.,Ltd.", "Corporation", "Corp.", "Inc.", "Inc" };

        // Hypervisors name themselves in the manufacturer or model field. "Microsoft Corporation"
        // alone is not one (Surface); its Hyper-V model is "Virtual Machine".
        private static readonly string[] VirtualMarks =
        {
            "vmware", "virtualbox", "innotek", "qemu", "kvm", "parallels", "bochs", "virtual machine", "hvm domu"
        };

        /// <summary>
        /// True for a hypervisor's machine: "VMware, Inc.", "innotek GmbH" (VirtualBox), QEMU,
        /// KVM, Xen, Parallels, Bochs, or Hyper-V's "Virtual Machine".
        /// </summary>
        public bool IsVirtualMachine
        {
            get
            {
                string text = ((Manufacturer ?? "") + " " + (Model ?? "")).ToLowerInvariant();
                return VirtualMarks.Any(mark => text.Contains(mark))
                    || string.Equals((Manufacturer ?? "").Trim(), "Xen", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// The maker's plain name: "LENOVO" gives "Lenovo", "Dell Inc." "Dell", "ASUSTeK COMPUTER
        /// INC." "ASUS". An unlisted maker is kept with its company ending dropped. Null when the
        /// field is empty or a placeholder.
        /// </summary>
        public string Maker
        {
            get
            {
                string name = Clean(Manufacturer);
                if (name == null) return null;
                string first = name.Split(' ', ',')[0].ToLowerInvariant();
                for (int i = 0; i < Makers.GetLength(0); i++)
                {
                    if (first == Makers[i, 0]) return Makers[i, 1];
                }
                foreach (string end in Endings)
                {
                    if (name.EndsWith(end, StringComparison.OrdinalIgnoreCase))
                    {
                        name = name.Substring(0, name.Length - end.Length).TrimEnd(' ', ',');
                        break;
                    }
                }
                return name.Length == 0 ? null : name;
            }
        }

        /// <summary>
        /// The model name a person knows. A Lenovo keeps it in ProductVersion or Family and only
        /// its type code in Model, so its Model is never used; other makers keep it in Model.
        /// Null when there is only a placeholder, or only the maker's own name.
        /// </summary>
        public string FriendlyModel
        {
            get
            {
                string maker = Maker;
                if (maker == "Lenovo") return Named(ProductVersion, maker) ?? Named(Family, maker);
                return Named(Model, maker);
            }
        }

        /// <summary>
        /// Maker and model without saying the maker twice: "Dell Latitude 5440", and Model "HP
        /// EliteBook 840 G8" stays "HP EliteBook 840 G8". Either part alone when the other is unknown.
        /// </summary>
        public string DisplayName
        {
            get
            {
                string maker = Maker, model = FriendlyModel;
                if (model == null) return maker;
                if (maker == null || StartsWithWord(model, maker)) return model;
                return maker + " " + model;
            }
        }

        private static string Named(string value, string maker)
        {
            string name = Clean(value);
            return name == null || string.Equals(name, maker, StringComparison.OrdinalIgnoreCase) ? null : name;
        }

        private static bool StartsWithWord(string text, string word)
        {
            return text.StartsWith(word, StringComparison.OrdinalIgnoreCase)
                && (text.Length == word.Length || text[word.Length] == ' ');
        }

        // The trimmed value, or null when it is empty or a placeholder.
        private static string Clean(string value)
        {
            if (value == null) return null;
            string s = value.Trim();
            if (s.Length == 0) return null;
            string lower = s.ToLowerInvariant();
            return Placeholders.Contains(lower) ? null : s;
        }
    }
}
