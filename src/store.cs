/*
 * Turns one assessment into a small summary record and keeps a history of those records on disk,
 * alongside the answers a person typed in. SavedCheck.From builds the summary from the live facts
 * and the assessment; ToJson and FromJson carry it to and from history.json. Store holds the list
 * newest first and capped at MaxChecks, and every Add or Delete rewrites the whole file. Load must
 * run before Checks reflects what is on disk; answers.json is read and written on its own through
 * LoadAnswers and SaveAnswers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    // What is worth keeping, and nothing more. The readings themselves are never
    // written down: a battery's serial number or a disk's serial number would
    // identify the machine once the file left it. Only the summary a person
    // could write on a sticky note is kept.
    internal sealed class SavedCheck
    {
        /// <summary>
        /// A 32-character hex GUID; Delete matches on it, and FromJson invents a fresh one when the
        /// file has none.
        /// </summary>
        public string Id { get; set; }
        public DateTime Time { get; set; }

        public string Verdict { get; set; }
        public string Life { get; set; }
        public int? Score { get; set; }
        public double? Age { get; set; }

        public double? BatteryHealth { get; set; }
        public double? BatteryWh { get; set; }
        public int? Cycles { get; set; }

        public int? DriveUsed { get; set; }
        public double? DriveHours { get; set; }

        public int? MemoryGb { get; set; }
        public double? FreeGb { get; set; }
        public int? Crashes { get; set; }
        public string Windows { get; set; }

        public static SavedCheck From(PcFacts f, Assessment a)
        {
            var s = new SavedCheck
            {
                Id = Guid.NewGuid().ToString("N"),
                Time = f.Now,
                Verdict = a.Headline,
                Life = a.LifeText,
                Score = a.Score
            };
            // Age is stored only when known, rounded to one decimal place.
            if (a.Age.Known) s.Age = Math.Round(a.Age.Mid, 1);

            // A null health leaves all three battery fields null, so the comparison shows a dash
            // rather than a zero.
            var health = LifeModel.Health(f.Batteries);
            if (health != null)
            {
                s.BatteryHealth = Math.Round(health.Value, 1);
                // Watt-hours are stored only when every battery reports absolute units; missing
                // capacities count as 0. For example, 41,260 mWh plus a battery with no reading
                // gives 41.3 Wh.
                if (f.Batteries.All(b => !b.RelativeUnits))
                    s.BatteryWh = Math.Round(f.Batteries.Sum(b => (double)(b.FullMWh ?? 0))
                                             / 1000.0, 1);
                // Takes the highest cycle count over all batteries, treating missing counts as 0;
                // a result of 0 leaves Cycles null.
                var cycles = f.Batteries.Max(b => b.Cycles ?? 0);
                if (cycles > 0) s.Cycles = cycles;
            }

            // With no system drive, both drive fields stay null.
            var disk = f.SystemDrive;
            if (disk != null)
            {
                s.DriveUsed = disk.PercentUsed;
                s.DriveHours = disk.PowerOnHours;
            }
            if (f.Memory.TotalGb > 0) s.MemoryGb = f.Memory.TotalGb;
            // Free space is stored in decimal gigabytes: 128,430,000,000 bytes becomes 128.4. It
            // is skipped when the system size is 0 or less.
            if (f.SystemSize > 0) s.FreeGb = Math.Round(f.SystemFree / 1e9, 1);

            var stability = a.Part(PartId.Stability);
            // Crashes are kept only when the stability part is known, so an unknown count is never
            // saved as zero.
            if (stability != null && stability.Known) s.Crashes = f.Crashes.Incidents;

            s.Windows = a.Release.Name;
            return s;
        }

        /// <summary>
        /// Keys here must match the ones FromJson reads. Time is written to the second with no
        /// offset, so fractions of a second and the time zone kind are lost on the way back.
        /// </summary>
        public JsonObject ToJson()
        {
            return new JsonObject
            {
                { "id", Id },
                { "time", Time.ToString("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) },
                { "verdict", Verdict },
                { "life", Life },
                { "score", Score },
                { "age", Age },
                { "batteryHealth", BatteryHealth },
                { "batteryWh", BatteryWh },
                { "cycles", Cycles },
                { "driveUsed", DriveUsed },
                { "driveHours", DriveHours },
                { "memoryGb", MemoryGb },
                { "freeGb", FreeGb },
                { "crashes", Crashes },
                { "windows", Windows }
            };
        }

        /// <summary>
        /// A time missing from or not in exactly the written format makes the whole entry null, and
        /// Load drops it; every other field may be absent and is left null.
        /// </summary>
        public static SavedCheck FromJson(object o)
        {
            var s = new SavedCheck();
            DateTime when;
            if (!DateTime.TryParseExact(Json.Str(o, "time") ?? "", "yyyy-MM-dd'T'HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out when)) return null;

            s.Id = Json.Str(o, "id") ?? Guid.NewGuid().ToString("N");
            s.Time = when;
            s.Verdict = Json.Str(o, "verdict");
            s.Life = Json.Str(o, "life");
            s.Score = Int(o, "score");
            s.Age = Json.Num(o, "age");
            s.BatteryHealth = Json.Num(o, "batteryHealth");
            s.BatteryWh = Json.Num(o, "batteryWh");
            s.Cycles = Int(o, "cycles");
            s.DriveUsed = Int(o, "driveUsed");
            s.DriveHours = Json.Num(o, "driveHours");
            s.MemoryGb = Int(o, "memoryGb");
            s.FreeGb = Json.Num(o, "freeGb");
            s.Crashes = Int(o, "crashes");
            s.Windows = Json.Str(o, "windows");
            return s;
        }

        /// <summary>
        /// Rounds to the nearest integer using Math.Round's default rule, so a stored 2.5 reads
        /// back as 2 and 3.5 as 4.
        /// </summary>
        private static int? Int(object o, string key)
        {
            var v = Json.Num(o, key);
            return v == null ? (int?)null : (int)Math.Round(v.Value);
        }
    }

    // What the PC could not say about itself, and what the person therefore
    // answered. Held separately from the checks.
    internal sealed class SavedAnswers
    {
        public string Year { get; set; }
        public bool Esu { get; set; }
        public bool CountCrashes { get; set; }
        public string Quote { get; set; }
        public string Price { get; set; }
    }

    // A small folder of JSON files that outlives the run.
    //
    // Everything is written through a temporary file and then swapped in, so a
    // power cut half way through turns into "that check was not saved" and not
    // "the history file is now unreadable". A history the tool cannot read is
    // treated as an empty one, because a hard failure here would cost far more
    // than the comparison it was trying to preserve.
    internal sealed class Store
    {
        /// <summary>
        /// Sort trims the list to this many entries after every load and add, dropping the oldest,
        /// so adding a 61st check discards the earliest one.
        /// </summary>
        public const int MaxChecks = 60;

        private readonly string dir;
        private readonly List<SavedCheck> checks = new List<SavedCheck>();

        /// <summary>
        /// A null folder falls back to LanmeLio\LaptopLifespan under local application data. The
        /// folder is created only when Write first runs.
        /// </summary>
        public Store(string folder)
        {
            dir = folder
                ?? System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LanmeLio", "LaptopLifespan");
        }

        public string Folder { get { return dir; } }

        private string HistoryFile { get { return System.IO.Path.Combine(dir, "history.json"); } }
        private string AnswersFile { get { return System.IO.Path.Combine(dir, "answers.json"); } }

        public List<SavedCheck> Checks { get { return checks; } }

        /// <summary>
        /// Clears first, so calling Load again replaces the list rather than appending to it.
        /// Entries that FromJson rejects are skipped, and Sort then orders and trims what remains.
        /// </summary>
        public void Load()
        {
            checks.Clear();
            var root = ReadJson(HistoryFile);
            foreach (var o in Json.Arr(root, "checks"))
            {
                var s = SavedCheck.FromJson(o);
                if (s != null) checks.Add(s);
            }
            Sort();
        }

        private void Sort()
        {
            // Compares b to a so the newest time comes first. List.Sort is not stable, so checks
            // with equal times may swap places.
            checks.Sort((a, b) => b.Time.CompareTo(a.Time));
            if (checks.Count > MaxChecks) checks.RemoveRange(MaxChecks, checks.Count - MaxChecks);
        }

        /// <summary>
        /// The list changes before the write. A false return means the check is in memory but may
        /// not be in the file, and a check older than 60 others is trimmed at once.
        /// </summary>
        public bool Add(SavedCheck s)
        {
            checks.Add(s);
            Sort();
            return SaveHistory();
        }

        /// <summary>
        /// Removes every check with that id and rewrites the file even when nothing matched.
        /// </summary>
        public bool Delete(string id)
        {
            checks.RemoveAll(c => c.Id == id);
            return SaveHistory();
        }

        /// <summary>
        /// Writes the whole list each time, tagged with version 1.
        /// </summary>
        private bool SaveHistory()
        {
            var root = new JsonObject();
            root.Add("version", 1);
            root.Add("checks", checks.Select(c => (object)c.ToJson()).ToArray());
            return Write(HistoryFile, Json.Serialize(root, true));
        }

        /// <summary>
        /// Returns null both when the file is absent and when ReadJson could not read or parse it.
        /// </summary>
        public SavedAnswers LoadAnswers()
        {
            var o = ReadJson(AnswersFile);
            if (o == null) return null;
            return new SavedAnswers
            {
                Year = Json.Str(o, "year"),
                Esu = Json.Bool(o, "esu"),
                CountCrashes = Json.Bool(o, "countCrashes"),
                Quote = Json.Str(o, "quote"),
                Price = Json.Str(o, "price")
            };
        }

        /// <summary>
        /// Passing null deletes answers.json; an already absent file also counts as success.
        /// </summary>
        public bool SaveAnswers(SavedAnswers a)
        {
            if (a == null)
            {
                try { if (System.IO.File.Exists(AnswersFile)) System.IO.File.Delete(AnswersFile); return true; }
                catch (System.IO.IOException e) { KitProgram.LogError(e); return false; }
                catch (UnauthorizedAccessException e) { KitProgram.LogError(e); return false; }
            }
            var o = new JsonObject();
            o.Add("year", a.Year);
            o.Add("esu", a.Esu);
            o.Add("countCrashes", a.CountCrashes);
            o.Add("quote", a.Quote);
            o.Add("price", a.Price);
            return Write(AnswersFile, Json.Serialize(o, true));
        }

        /// <summary>
        /// Logs and returns null for I/O, access and format errors; other exception types still
        /// propagate to the caller.
        /// </summary>
        private static object ReadJson(string path)
        {
            try
            {
                return System.IO.File.Exists(path)
                    ? Json.Parse(System.IO.File.ReadAllText(path, Encoding.UTF8)) : null;
            }
            catch (System.IO.IOException e) { KitProgram.LogError(e); }
            catch (UnauthorizedAccessException e) { KitProgram.LogError(e); }
            catch (FormatException e) { KitProgram.LogError(e); }
            return null;
        }

        /// <summary>
        /// The temporary file sits next to the target with .tmp appended and is written as UTF-8
        /// without a byte order mark. Directory.CreateDirectory does nothing when the folder
        /// already exists.
        /// </summary>
        private bool Write(string path, string text)
        {
            try
            {
                System.IO.Directory.CreateDirectory(dir);
                var tmp = path + ".tmp";
                System.IO.File.WriteAllText(tmp, text, new UTF8Encoding(false));
                // On .NET Framework, File.Move will not overwrite an existing file. File.Replace
                // swaps the old file for the new one in one step, so the path never goes missing.
                if (System.IO.File.Exists(path)) System.IO.File.Replace(tmp, path, null);
                else System.IO.File.Move(tmp, path);
                return true;
            }
            catch (System.IO.IOException e) { KitProgram.LogError(e); }
            catch (UnauthorizedAccessException e) { KitProgram.LogError(e); }
            return false;
        }
    }
}
