/*
 * Runs the lifespan check window: it gathers facts about this PC, or sample data in demo mode,
 * scores them with LifeModel.Assess and shows the result as a stack of cards. Start does the
 * gathering through RunAsync and hands the PcFacts to Reassess, which rebuilds every card from the
 * stored facts and the current answers. Most user actions (changing answers, saving, comparing,
 * deleting) only change state and call Reassess again; only Start collects from the machine again.
 * The fields facts, result, repair, comparedId and savedNow are shared by all the renderers, so
 * facts and result must be set before any render, copy or export runs. Saved checks and remembered
 * answers go through Store, gated by MayWrite; in demo mode the history lives in an in-memory
 * list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan
{
    internal sealed class MainWindow : AppWindow
    {
        private const string SitePath = "/apps/laptop-lifespan-checker";
        /// <summary>
        /// Invariant culture for every number and date format here, so output such as "2.5" or
        /// "88%" does not change with the user's regional settings.
        /// </summary>
        private static readonly CultureInfo C = CultureInfo.InvariantCulture;

        private readonly string[] args;
        private readonly FlatButton demoButton;
        /// <summary>
        /// True while sample data is shown; it selects the data source in Start, the history list,
        /// and whether anything may be written to disk.
        /// </summary>
        private bool demo;

        private readonly NoticeCard notice;
        private readonly VerdictCard verdict;
        private readonly ScoreCard score;
        private readonly StatCard statAge, statBattery, statDrive, statWindows, statMemory;
        private readonly LifeBarsCard bars;
        private readonly ItemsCard partsCard, planCard, whyCard, ageCard, historyCard;
        private readonly AnswersCard answers;
        private readonly CalculatorCard calculator;
        private readonly CompareCard compareCard;
        private readonly ChartCard chart;
        private readonly CtaCard newCta, guideCta;
        private readonly ToolsCard tools;
        private readonly Store store;
        /// <summary>
        /// In-memory history used in demo mode in place of store.Checks; Start refills it each time
        /// demo data is loaded.
        /// </summary>
        private readonly List<SavedCheck> demoChecks = new List<SavedCheck>();

        /// <summary>
        /// Last collected facts; null until the first Start completes and cleared again by
        /// ToggleDemo, which is why the answers handler and Calculate check it.
        /// </summary>
        private PcFacts facts;
        private Assessment result;
        /// <summary>
        /// Latest repair-versus-new comparison from Calculate; it goes into the copied and exported
        /// text reports with facts and result.
        /// </summary>
        private RepairResult repair;
        /// <summary>
        /// Id of the saved check shown in the compare card; null when nothing is compared.
        /// </summary>
        private string comparedId;
        /// <summary>
        /// The repair-years default the app last put into the calculator, kept so Reassess can tell
        /// an untouched field from one the user typed.
        /// </summary>
        private string lastRepairYears;
        /// <summary>
        /// True once the current check has been saved; Start resets it. It changes the save item
        /// and stops ChartPoints from adding the current check a second time.
        /// </summary>
        private bool savedNow;

        public MainWindow(string[] args)
            : base(AppMark())
        {
            // A null args array is replaced with an empty one so the KitProgram.HasFlag and Option
            // calls below and later always get an array.
            this.args = args ?? new string[0];
            demo = KitProgram.HasFlag(this.args, "--demo");
            // The --data option, which may be null, is passed to Store; its presence also lets
            // MayWrite allow writes in capture or background runs.
            store = new Store(KitProgram.Option(this.args, "--data"));
            InitialSize = new Size(1240, 880);
            PrivacyText = "Laptop Lifespan Checker reads the model, processor, memory, battery, drive health, Windows version and, if you leave it ticked, the crash events of the last 30 days. It changes nothing and uploads nothing. No serial numbers, user names or computer names are read. Checks are saved on this PC only when you click Save, and your answers only when you tick Remember. Links open lanmelio.com in your browser.";

            AddHeaderButton("Refresh", Glyphs.Refresh, ButtonKind.Secondary, "Check again (F5)", Start);
            demoButton = AddHeaderButton(demo ? "My PC" : "Demo", demo ? Glyphs.Computer : Glyphs.Play, ButtonKind.Secondary, "Switch between sample data and this PC", ToggleDemo);
            AddHeaderButton("Copy summary", Glyphs.Copy, ButtonKind.Secondary, "Copy the result as text", CopySummary);
            AddStandardButtons(SitePath);

            notice = new NoticeCard(T);
            verdict = new VerdictCard(T);
            score = new ScoreCard(T, "Condition");
            score.Span = 4;
            statAge = new StatCard(T, "Estimated age");
            statBattery = new StatCard(T, "Battery health");
            statDrive = new StatCard(T, "Windows drive");
            statWindows = new StatCard(T, "Windows support");
            statMemory = new StatCard(T, "Memory");
            bars = new LifeBarsCard(T);
            partsCard = new ItemsCard(T, "Part by part");
            planCard = new ItemsCard(T, "What to do, in this order");
            whyCard = new ItemsCard(T, "How the estimate was made");
            whyCard.Span = 5;
            ageCard = new ItemsCard(T, "How old is it?");
            ageCard.Span = 7;
            answers = new AnswersCard(T);
            calculator = new CalculatorCard(T);
            historyCard = new ItemsCard(T, "History");
            historyCard.EmptyText = "No saved checks yet.";
            compareCard = new CompareCard(T);
            chart = new ChartCard(T, "Battery health and condition over time");
            chart.YMin = 0;
            chart.YMax = 100;
            chart.YFormat = "0";
            newCta = new CtaCard(T);
            newCta.Accent = Palette.Indigo;
            guideCta = new CtaCard(T);
            tools = new ToolsCard(T, this);

            // Answers are saved first, then the current facts are scored again without collecting
            // them anew. Ticking crash counting when the last collection did not try to read
            // crashes needs the event log, so that case runs a full Start instead of Reassess.
            answers.Changed += delegate
            {
                SaveAnswers();
                if (facts != null)
                {
                    if (!demo && answers.CountCrashes && !facts.Crashes.Tried) { Start(); return; }
                    Reassess(false);
                }
            };
            answers.RememberChanged += delegate { SaveAnswers(); };
            // Only the calculator result is recomputed here, not the full assessment; Relayout
            // then updates the layout for the changed calculator card.
            calculator.Changed += delegate
            {
                Calculate();
                SaveAnswers();
                Relayout();
            };
            compareCard.DeleteAction = DeleteCompared;
        }

        /// <summary>
        /// When Parse hands back the shared MarkStyle.Analyzer instance, a gauge mark with
        /// Palette.Teal and a fixed second color is built instead; any other parsed style is used
        /// as is.
        /// </summary>
        private static MarkStyle AppMark()
        {
            MarkStyle style = MarkStyle.Parse("lifespan");
            if (!ReferenceEquals(style, MarkStyle.Analyzer)) return style;
            return new MarkStyle(MarkGlyph.Gauge, Palette.Teal, Color.FromArgb(124, 58, 237));
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Inputs are loaded before Start so that Start reads the loaded crash-counting choice
            // rather than the card's initial state.
            if (demo) LoadDemoInputs(); else LoadSavedInputs();
            Start();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.F5) { Start(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        private void LoadDemoInputs()
        {
            // Demo starts with no year, the Esu choice off and crash counting on; the last
            // argument differs from the saved-answers path, which passes true.
            answers.Load(string.Empty, false, true, false);
            calculator.Load(DemoData.Quote, DemoData.Price, string.Empty, string.Empty, true, null);
            // In demo mode the calculator treats the quote as covering all paid fixes;
            // LoadSavedInputs turns this off again.
            calculator.CoversAll = true;
            // Cleared so the next Reassess treats the repair-years field as untouched and fills in
            // its default.
            lastRepairYears = null;
        }

        private void LoadSavedInputs()
        {
            calculator.CoversAll = false;
            SavedAnswers saved = store.LoadAnswers();
            // Without remembered answers both cards are loaded with empty values; with them, quote
            // and price fall back to empty strings when they were stored as null.
            if (saved != null)
            {
                answers.Load(saved.Year, saved.Esu, saved.CountCrashes, true);
                calculator.Load(saved.Quote ?? string.Empty, saved.Price ?? string.Empty, string.Empty, string.Empty, true, null);
            }
            else
            {
                answers.Load(string.Empty, false, true, false);
                calculator.Load(string.Empty, string.Empty, string.Empty, string.Empty, true, null);
            }
            lastRepairYears = null;
        }

        private bool MayWrite
        {
            // && binds tighter than ||, so this reads: not demo, and either a normal interactive
            // run (no capture folder and not in the background) or an explicit --data folder given
            // on the command line.
            get { return !demo && (KitProgram.CaptureDir == null && !KitProgram.Background || KitProgram.Option(args, "--data") != null); }
        }

        private void SaveAnswers()
        {
            // In demo mode, and in capture or background runs without --data, nothing is written.
            if (!MayWrite) return;
            // With Remember unticked, null is passed to the store in place of an answers record.
            store.SaveAnswers(!answers.Remember ? null : new SavedAnswers
            {
                Year = answers.YearText, Esu = answers.Esu, CountCrashes = answers.CountCrashes,
                Quote = calculator.Quote, Price = calculator.Price
            });
        }

        private UserInput ReadInput()
        {
            // Reads facts.Now, so it may only run once facts is set; Reassess is its only caller.
            // The typed year goes through AgeModel.ValidYear against that date before it reaches
            // the model.
            return new UserInput { PurchaseYear = AgeModel.ValidYear(answers.YearText, facts.Now), Esu = answers.Esu, CountCrashes = answers.CountCrashes };
        }

        /// <summary>
        /// Flips the data source, relabels the header button to name the other source, drops the
        /// facts and comparison of the old source, loads the matching inputs and checks again.
        /// </summary>
        private void ToggleDemo()
        {
            demo = !demo;
            demoButton.Glyph = demo ? Glyphs.Computer : Glyphs.Play;
            Header.Relabel(demoButton, demo ? "My PC" : "Demo");
            facts = null;
            comparedId = null;
            if (demo) LoadDemoInputs(); else LoadSavedInputs();
            Start();
        }

        private void ShowDemo()
        {
            // Used by buttons that only make sense outside demo mode; it does nothing when the
            // demo is already shown.
            if (!demo) ToggleDemo();
        }

        private void Start()
        {
            // Mode and crash choice are copied before the work starts, so a toggle or answer
            // change while it runs does not change what this run collects.
            bool useDemo = demo;
            bool crashes = answers.CountCrashes;
            string demoCase = KitProgram.Option(args, "--demo-case");
            savedNow = false;
            SetSubtitle(useDemo ? "Demo data" : "Checking this PC…");
            ShowBusy(useDemo ? "Loading the demo" : "Checking this PC", "Model, processor, battery, drive health, memory, Windows support and the event log. It takes a few seconds and changes nothing.");
            this.RunAsync(
                delegate
                {
                    // The first delegate produces the facts; its result goes to the second
                    // delegate and any exception to the third, which offers a retry or the demo.
                    if (useDemo) return DemoData.Create(demoCase);
                    PcFacts f = Collector.Collect(crashes);
                    // Store.Load runs here, after collection and before the completion delegate
                    // renders History from store.Checks. Demo runs skip it and use demoChecks.
                    store.Load();
                    return f;
                },
                delegate(PcFacts f)
                {
                    facts = f;
                    if (useDemo)
                    {
                        // Demo history is rebuilt on every demo load, and its last entry is
                        // preselected for comparison so the compare card has something to show.
                        demoChecks.Clear();
                        demoChecks.AddRange(DemoData.History());
                        comparedId = demoChecks[demoChecks.Count - 1].Id;
                    }
                    // True scrolls back to the top, because this is a fresh check; the other
                    // callers pass false and keep the scroll position.
                    Reassess(true);
                    // Runs after Reassess because the report needs result; repair is set inside
                    // Reassess through Calculate.
                    WriteExport();
                    ContentReady();
                },
                delegate(Exception ex)
                {
                    KitProgram.LogError(ex);
                    SetSubtitle("Something went wrong");
                    MessageCard msg = ShowMessage(Tone.Bad, "Could not check this PC", ex.Message);
                    msg.AddAction("Try again", ButtonKind.Primary, Glyphs.Refresh, Start);
                    msg.AddAction("Show demo", ButtonKind.Secondary, Glyphs.Play, ShowDemo);
                    ContentReady();
                });
        }

        /// <summary>--export writes the text report to the given file.</summary>
        private void WriteExport()
        {
            string path = KitProgram.Option(args, "--export");
            if (path == null) return;
            // Write failures are only logged, with no message box, so the window still shows the
            // result.
            try
            {
                File.WriteAllText(path, Report.Text(facts, result, repair), Encoding.UTF8);
            }
            catch (IOException ex)
            {
                KitProgram.LogError(ex);
            }
            catch (UnauthorizedAccessException ex)
            {
                KitProgram.LogError(ex);
            }
        }

        /// <summary>
        /// Rebuilds every card from the stored facts and the current answers, then picks and orders
        /// the cards to show. It assumes facts is set and replaces result on each call.
        /// </summary>
        private void Reassess(bool scrollToTop)
        {
            PcFacts f = facts;
            result = LifeModel.Assess(f, ReadInput());
            Assessment r = result;
            SetSubtitle((f.Demo ? "Demo data · " : "") + f.DisplayName + (f.Cpu.ShortName != null ? " · " + f.Cpu.ShortName : ""));

            RenderNotice(f);

            verdict.Set(r, f.IsLaptop);

            // The score note depends on the result: no score gets an explanation, and when
            // PaidFixes is not empty it adds that the score is kept under 65.
            score.Set(r.Score, null, r.ScoreWord, r.ScoreTone,
                r.Score == null ? "Too few parts could be read for a score."
                : "Weighted mean of the parts below, 100 = like new." + (r.PaidFixes.Count > 0 ? " Kept under 65 while a part needs replacing." : ""));
            RenderStats(f, r);
            bars.Set(r);
            RenderParts(f, r);
            RenderPlan(f, r);

            // Each reason line is split at its first ": " into a heading and detail text, as Head
            // and Tail do.
            whyCard.SetItems(r.Reasons.Select(delegate(string s)
            {
                return new Item(Tone.Info, Head(s), Tail(s)) { Glyph = Glyphs.Info };
            }));

            RenderAge(f, r);
            RenderAnswers(f, r);

            // The repair-years default is passed only when keepRepair holds. Example: the app last
            // set "2.5"; if the field still reads "2.5" or is empty the new default is passed, but
            // if the user typed "3" it differs from lastRepairYears and null is passed.
            string repairDefault = Years(Calculator.DefaultRepairYears(r));
            bool keepRepair = calculator.RepairYears.Length == 0 || calculator.RepairYears == lastRepairYears;
            // Quote and price go in as null here while the loaders pass strings; new years get the
            // laptop or desktop default only when that field is empty.
            calculator.Load(null, null, keepRepair ? repairDefault : null,
                calculator.NewYears.Length == 0 ? Years(Calculator.DefaultNewYears(f.IsLaptop)) : null, f.IsLaptop,
                f.Demo ? "The amounts here are sample numbers for the demo, not real prices." : "Nothing you type here is sent anywhere. It is saved on this PC only if you tick \"Remember my answers\".");
            // Recording the default just set makes the next Reassess see it as untouched, so a
            // changed assessment can update it.
            if (keepRepair) lastRepairYears = repairDefault;
            Calculate();

            RenderHistory();
            RenderCtas(f, r);

            // Card order: optional notice, verdict, score, four stat cards (battery for laptops,
            // memory for desktops), optional life bars, then the fixed cards, optional compare and
            // chart, and the links and tools.
            List<CardBase> cards = new List<CardBase>();
            if (notice.HasContent) cards.Add(notice);
            cards.Add(verdict);
            cards.Add(score);
            cards.Add(statAge);
            cards.Add(f.IsLaptop ? statBattery : statMemory);
            cards.Add(statDrive);
            cards.Add(statWindows);
            if (bars.HasRows) cards.Add(bars);
            cards.AddRange(new CardBase[] { answers, planCard, partsCard, calculator, ageCard, whyCard, historyCard });
            // Compare is shown only while comparedId matches a check in the current history, and
            // the chart only with at least two points.
            bool hasCompare = History.Any(delegate(SavedCheck c) { return c.Id == comparedId; });
            bool hasChart = ChartPoints().Count >= 2;
            // Compare and chart share a row when both are shown, otherwise each takes a full row.
            compareCard.Span = hasChart ? 6 : 12;
            chart.Span = hasCompare ? 6 : 12;
            if (hasCompare) cards.Add(compareCard);
            if (hasChart) cards.Add(chart);
            cards.Add(newCta);
            cards.Add(guideCta);
            cards.Add(tools);

            // FromView may drop the leading cards when a --view start card is requested.
            ShowCards(scrollToTop, FromView(cards).ToArray());
        }

        /// <summary>
        /// The --view option is honoured only when KitProgram.CaptureDir is set. If the named card
        /// is not in the list, such as life bars with no rows or a compare card not shown, the full
        /// list is kept.
        /// </summary>
        private IEnumerable<CardBase> FromView(List<CardBase> cards)
        {
            CardBase start = LeadsWith(KitProgram.CaptureDir == null ? null : KitProgram.Option(args, "--view"));
            int at = start == null ? -1 : cards.IndexOf(start);
            return at < 0 ? cards : cards.Skip(at);
        }

        private CardBase LeadsWith(string view)
        {
            // Maps --view names to their cards; unknown names and null give null, which keeps
            // every card.
            return view == "years" ? bars
                : view == "plan" ? planCard
                : view == "parts" ? partsCard
                : view == "calculator" ? calculator
                : view == "age" ? ageCard
                : view == "history" ? historyCard
                : view == "compare" ? (CardBase)compareCard
                : null;
        }

        /// <summary>
        /// Formats a year count with at most one decimal: 3.0 gives "3", 2.5 gives "2.5", and null
        /// gives an empty string.
        /// </summary>
        private static string Years(double? y)
        {
            return !y.HasValue ? string.Empty : y.Value.ToString("0.#", C);
        }

        /// <summary>
        /// The heading is the text before the first ": " only when that separator starts at an
        /// index from 1 to 44; otherwise the whole line is the heading. For "Battery: worn to 72%"
        /// the index is 7, so the heading is "Battery".
        /// </summary>
        private static string Head(string s)
        {
            int i = s.IndexOf(": ", StringComparison.Ordinal);
            return i > 0 && i < 45 ? s.Substring(0, i) : s;
        }

        /// <summary>
        /// Uses the same index rule as Head, so a line either splits into both parts or has no
        /// detail. For "Battery: worn to 72%" this gives "Worn to 72%", with the first letter
        /// upper-cased; an empty remainder gives null.
        /// </summary>
        private static string Tail(string s)
        {
            int i = s.IndexOf(": ", StringComparison.Ordinal);
            if (i <= 0 || i >= 45) return null;
            string rest = s.Substring(i + 2);
            return rest.Length == 0 ? null : char.ToUpperInvariant(rest[0]) + rest.Substring(1);
        }

        // ------------------------------------------------------------------ cards

        private void RenderNotice(PcFacts f)
        {
            // Only the first matching case sets a notice: demo, virtual machine, desktop, then a
            // laptop with no battery. Otherwise the notice is cleared, and Reassess leaves it out
            // because it has no content.
            if (f.Demo)
            {
                notice.Set(Tone.Info, "Demo data: a laptop of about six years with a worn battery and a healthy SSD, as of " + LifeModel.Date(f.Now) + ". Click \"My PC\" to check this computer.", "Check my PC", ToggleDemo);
            }
            else if (f.Machine.IsVirtualMachine)
            {
                notice.Set(Tone.Info, "This is a virtual machine: it has no age, battery or drive wear of its own. Open the demo to see the check of a real laptop.", "Show demo", ShowDemo);
            }
            else if (!f.IsLaptop)
            {
                notice.Set(Tone.Info, "This looks like a desktop PC, so there is no battery card. For desktops the app works with " + LifeModel.ServiceText(false) + " of service, its own assumption. Everything else works the same.", "Show demo", ShowDemo);
            }
            else if (f.Batteries.Count == 0)
            {
                notice.Set(Tone.Warn, "Windows doesn't see a battery in this laptop. The other parts are checked as usual. Open the demo to see the battery part.", "Show demo", ShowDemo);
            }
            else
            {
                notice.Set(Tone.Neutral, null, null, null);
            }
        }

        private void RenderStats(PcFacts f, Assessment a)
        {
            AgeEstimate age = a.Age;
            // Turns the age text into a short number by removing words. For example "about 6
            // years" becomes "6", "about 5 to 7 years" becomes "5–7", and "under a year" becomes
            // "under a", which the next line turns into "< 1".
            string number = age.Known ? age.Text.Replace("about ", "").Replace(" years", "").Replace(" year", "").Replace(" to ", "–") : "?";
            if (number == "under a") number = "< 1";
            // The unit is singular only for "1" and "< 1". The caption names the source: the year
            // the user entered, or the model's confidence level.
            statAge.Set(number, age.Known ? (number == "1" || number == "< 1" ? "year" : "years") : null,
                !age.Known ? "Enter the purchase year below" : age.FromUser ? "from the year you entered" : "estimate, " + age.Trust.ToString().ToLowerInvariant() + " confidence", Tone.Neutral);
            statAge.ChipText = age.FromUser ? "Your answer" : null;

            PartResult b = a.Part(PartId.Battery);
            // The battery card is set only when the assessment has a battery part. Cycles are the
            // highest count over all packs, with unreported counts taken as 0, so 0 means none
            // were reported.
            if (b != null)
            {
                double? health = LifeModel.Health(f.Batteries);
                int cycles = f.Batteries.Count == 0 ? 0 : f.Batteries.Max(delegate(BatteryPack x) { return x.Cycles ?? 0; });
                statBattery.Set(!health.HasValue ? "—" : Math.Round(health.Value).ToString("0", C) + "%", health.HasValue ? "of new" : null,
                    !health.HasValue ? b.Value
                        : (cycles > 0 ? Fmt.N(cycles, 0) + " cycles" + (f.Batteries.Count > 1 ? " · " + f.Batteries.Count + " packs" : "") : "cycles not reported"),
                    b.Known ? b.Tone : Tone.Neutral);
                // The gauge fraction is health over 100, so 72% fills 0.72; it is null when no
                // health figure exists.
                statBattery.Fraction = !health.HasValue ? null : (double?)health.Value / 100;
            }
            PartResult mem = a.Part(PartId.Memory);
            statMemory.Set(f.Memory.TotalGb > 0 ? f.Memory.TotalGb.ToString(C) : "—", f.Memory.TotalGb > 0 ? "GB" : null,
                f.Memory.Type ?? "type not reported", mem.Known ? mem.Tone : Tone.Neutral);

            PartResult s = a.Part(PartId.Drive);
            DriveFacts d = f.SystemDrive;
            string driveType = d == null ? "not found" : Fmt.Bytes(d.SizeBytes) + " " + d.Kind;
            // Cases in order: a failing drive; an SSD with a wear figure, where 100 minus
            // PercentUsed is clamped at 0, so 12 used shows "88%"; a hard disk, which works but is
            // slow; otherwise OK, or Warning when HealthStatus is 1.
            if (s.Urgent)
            {
                statDrive.Set("Failing", null, driveType, Tone.Bad);
            }
            else if (s.Known && d.PercentUsed != null && d.IsSsd)
            {
                statDrive.Set(Math.Max(0, 100 - d.PercentUsed.Value).ToString(C) + "%", "life left", driveType, s.Tone);
            }
            else if (s.Known && d.IsHdd)
            {
                statDrive.Set("Works", "but slow", driveType, Tone.Warn);
            }
            else
            {
                statDrive.Set(s.Known ? (d.HealthStatus == 1 ? "Warning" : "OK") : "—", null,
                    driveType, s.Known ? s.Tone : Tone.Neutral);
            }
            // The gauge is filled only in the SSD wear case above, with 88% remaining as 0.88.
            statDrive.Fraction = s.Known && !s.Urgent && d.PercentUsed != null && d.IsSsd
                ? (double?)Math.Max(0, 100 - d.PercentUsed.Value) / 100 : null;

            PartResult w = a.Part(PartId.Windows);
            WindowsRelease rel = a.Release;
            // A release with Major 0 is treated as ended and shown as "Old". The note gives the
            // end date when the table has one, or says the build is newer than the table.
            bool ended = rel.Ended(f.Now) || rel.Major == 0;
            string ver = rel.Major == 0 ? "Old" : rel.Major.ToString(C);
            string note = !rel.NewerThanTable
                ? (!ended ? (rel.End == null ? "support date unknown" : "updates until " + LifeModel.Date(rel.End.Value))
                    : "support ended" + (rel.End == null ? "" : " " + LifeModel.Date(rel.End.Value)))
                : "newer than this app's table";
            // A build number of zero or below means the version could not be read, so the card
            // shows a dash whatever the release lookup gave.
            if (f.Build <= 0)
                statWindows.Set("—", null, "version not reported", Tone.Neutral);
            else
                statWindows.Set(ver, rel.Version, note, w.Tone);
        }

        private static string PartGlyph(PartId id)
        {
            switch (id)
            {
                case PartId.Body: return Glyphs.Computer;
                case PartId.Processor: return Glyphs.Processor;
                case PartId.Windows: return Glyphs.Shield;
                case PartId.Battery: return Glyphs.Battery;
                case PartId.Memory: return Glyphs.Memory;
                case PartId.Stability: return Glyphs.Warning;
                // Any part id not listed above, including the drive, gets the hard-drive glyph.
                default: return Glyphs.HardDrive;
            }
        }

        private void RenderParts(PcFacts f, Assessment a)
        {
            List<Item> items = new List<Item>();
            foreach (PartResult p in a.Parts)
            {
                // Unscored parts are neutral and show their value plainly; scored parts get their
                // tone, a score chip and, when known, the remaining range ("due now" becomes a red
                // "Due now").
                Item i = new Item(p.Known ? p.Tone : Tone.Neutral, p.Name, p.Why);
                i.Glyph = PartGlyph(p.Id);
                i.Value = p.Value;
                i.PlainValue = !p.Known || p.Tone == Tone.Good;
                if (!p.Known) i.Chip("Not scored", Tone.Neutral);
                else i.Chip(p.Score + " / 100", p.Tone);
                if (p.RangeText != null) i.Chip(p.RangeText == "due now" ? "Due now" : p.RangeText + " left", p.RangeText == "due now" ? Tone.Bad : Tone.Neutral);
                if (p == a.Weakest) i.Chip("Weakest part", Tone.Warn);
                // Only scored parts with a Lo value get this chip. Replaceable Windows means free
                // updates and replaceable memory means upgradable; a part that can't be replaced
                // limits the whole device.
                if (p.Known && p.Lo != null)
                    i.Chip(p.Id == PartId.Windows && p.Replaceable ? "Free updates"
                        : p.Replaceable ? (p.Id == PartId.Memory ? "Upgradable" : "Replaceable")
                        : "Limits the whole " + f.Device, Tone.Info);
                items.Add(i);
                // With more than one battery, one row per pack follows directly after the battery
                // row.
                if (p.Id == PartId.Battery && f.Batteries.Count > 1) AddPacks(f, items);
            }
            partsCard.SetItems(items);
        }

        private static void AddPacks(PcFacts f, List<Item> items)
        {
            for (int n = 0; n < f.Batteries.Count; n++)
            {
                BatteryPack pack = f.Batteries[n];
                double? h = LifeModel.Health(new[] { pack });
                // Capacity is shown only when both readings exist in absolute units: 45000 mWh
                // full of 50000 mWh design is passed to Fmt.WattHours as 45 and 50.
                string cap = (pack.FullMWh == null || pack.DesignMWh == null || pack.RelativeUnits)
                    ? "capacity not reported"
                    : Fmt.WattHours(pack.FullMWh.Value / 1000.0) + " of " + Fmt.WattHours(pack.DesignMWh.Value / 1000.0);
                // Packs are numbered from 1 and each gets its own health figure from
                // LifeModel.Health on that single pack.
                items.Add(new Item(Tone.Neutral, "Battery " + (n + 1) + (pack.Name == null ? "" : " · " + pack.Name),
                    cap + (pack.Cycles == null ? "" : " · " + pack.Cycles + " cycles"))
                { Glyph = Glyphs.Battery, Value = h.HasValue ? Math.Round(h.Value).ToString("0", C) + "%" : "—" });
            }
        }

        private void RenderPlan(PcFacts f, Assessment a)
        {
            List<Item> items = new List<Item>();
            foreach (PlanStep p in Parts.Plan(f, a))
            {
                Item i = new Item(p.Tone, p.Title, p.Text);
                i.Glyph = p.Glyph;
                i.Chip(p.Tag, p.Tone);
                if (p.Url != null)
                {
                    // The URL is copied into a local that the action delegate captures, so each
                    // step's button opens its own link.
                    string url = p.Url;
                    i.WithAction(p.Button, p.ButtonGlyph, delegate { Open(url); });
                }
                items.Add(i);
            }
            planCard.SetItems(items);
        }

        private void RenderAge(PcFacts f, Assessment a)
        {
            List<Item> items = new List<Item>();
            foreach (AgeSource s in a.Age.Sources)
            {
                Item i = new Item(Tone.Neutral, s.Title, s.Text);
                i.Value = s.Value;
                // Picks the glyph from the source id; ids other than user, cpu, drive and windows
                // get the settings glyph.
                i.Glyph = s.Id == "user" ? Glyphs.Star : s.Id == "cpu" ? Glyphs.Processor : s.Id == "drive" ? Glyphs.HardDrive : s.Id == "windows" ? Glyphs.Display : Glyphs.Settings;
                if (s.Trust != Confidence.None)
                    i.Chip(s.Trust + " confidence", s.Trust == Confidence.High ? Tone.Good : s.Trust == Confidence.Medium ? Tone.Info : Tone.Neutral);
                // A source that was not used is labelled "Hint only" when it still had some
                // confidence, and "Not used" when its confidence is None.
                i.Chip(s.Used ? "Used" : (s.Trust == Confidence.None ? "Not used" : "Hint only"), s.Used ? Tone.Good : Tone.Neutral);
                items.Add(i);
            }
            ageCard.TitleNote = a.Age.Known ? a.Age.Text : "unknown";
            ageCard.SetItems(items);
        }

        private void RenderAnswers(PcFacts f, Assessment a)
        {
            string y = answers.YearText.Trim();
            string msg;
            Tone tone = Tone.Neutral;
            if (y.Length == 0)
            {
                msg = "The year it was bought new. It replaces the estimate. Bought it used? The year it was first sold.";
            }
            else if (a.Age.FromUser)
            {
                // An entered year earlier than the processor's first sale year is flagged. For
                // example, 2015 on a processor from 2018 asks the user to check; an unknown
                // processor year always passes.
                bool plausible = f.Cpu.Year == null || !(AgeModel.ValidYear(y, f.Now) < f.Cpu.Year);
                msg = plausible ? "Used for the estimate." : "Please check: the processor was first sold in about " + f.Cpu.Year + ".";
                // The tone follows from which message was chosen: good for the used message,
                // warning for the check request.
                tone = msg.StartsWith("Used", StringComparison.Ordinal) ? Tone.Good : Tone.Warn;
            }
            else
            {
                // Reached when a year was typed but the model did not take it from the user.
                msg = "Type a year between 1995 and " + f.Now.Year + ".";
                tone = Tone.Warn;
            }
            // The first argument is true only for a Windows 10 release that is not LTSC.
            answers.SetState(a.Release.Major == 10 && !a.Release.Ltsc, msg, tone);
        }

        private void Calculate()
        {
            // The calculator can change before the first assessment exists; without facts and
            // result there is nothing to compare against.
            if (facts == null || result == null) return;
            repair = Calculator.Compare(calculator.Quote, calculator.Price, calculator.RepairYears, calculator.NewYears,
                calculator.CoversAll, result, facts.IsLaptop);
            // Tells the calculator whether paid fixes exist and names them as a comma-separated
            // list of lower-case part names.
            calculator.SetResult(repair, result.PaidFixes.Count > 0,
                string.Join(", ", result.PaidFixes.Select(delegate(PartResult p) { return LifeModel.Lower(p); }).ToArray()));
        }

        private void RenderCtas(PcFacts f, Assessment a)
        {
            // Only the title changes with the verdict; the link targets stay the same.
            bool replace = a.Verdict == Verdict.ReplaceSoon;
            newCta.Set(replace ? "Choosing a replacement" : "If you decide to replace it",
                "See current laptops for office and everyday work, with the specs that keep a new one useful for longer.",
                "Compare new laptops", null);
            newCta.PrimaryAction = delegate { Links.Open(this, Parts.NewLaptopUrl()); };
            guideCta.Set("How long do laptops last?",
                "The lanmelio.com guide to the average life of a laptop, what ends it and what makes it longer.",
                "Open the guide", f.IsLaptop ? "Battery Analyzer" : null);
            guideCta.PrimaryAction = delegate { Links.Open(this, Parts.GuideUrl()); };
            guideCta.SecondaryAction = delegate { Links.Open(this, AppInfo.SiteUrl("/battery-analyzer")); };
        }

        private List<SavedCheck> History
        {
            // Every history reader goes through this getter, so demo mode never touches the
            // store's list.
            get { return demo ? demoChecks : store.Checks; }
        }

        private void RenderHistory()
        {
            List<Item> items = new List<Item>();
            // Once saved, the item changes to a confirmation and loses its save button, so the
            // same check is not saved twice from one run.
            Item save = new Item(Tone.Info, savedNow ? "This check is saved" : "Save this check",
                savedNow ? "Run the app again in a few months and compare."
                    : "Keeps the result on this PC" + (demo ? " (in the demo nothing is written to the disk)" : "") + ". No model name, serial number or user name is stored.");
            save.Glyph = Glyphs.Save;
            if (!savedNow) save.WithAction("Save this check", Glyphs.Save, SaveCheck);
            items.Add(save);

            Item export = new Item(Tone.Info, "Export the summary", "Saves the verdict, the parts and the plan as a text file you choose, for yourself or a repair shop.");
            export.Glyph = Glyphs.Download;
            items.Add(export.WithAction("Save as text…", Glyphs.Download, ExportText));
            // At most 12 checks are listed, in the order the history list holds them. The compared
            // one gets a chip in place of a Compare button.
            foreach (SavedCheck c in History.Take(12))
            {
                // A per-iteration copy is captured so each Compare button passes its own check's
                // id.
                SavedCheck captured = c;
                Item i = new Item(Tone.Neutral, c.Time.ToString("d MMM yyyy", C), c.Verdict);
                i.Glyph = Glyphs.Clock;
                if (c.Score != null) i.Chip("Condition " + c.Score.Value, Tone.Neutral);
                if (c.BatteryHealth != null) i.Chip("Battery " + Math.Round(c.BatteryHealth.Value).ToString("0", C) + "%", Tone.Neutral);
                if (c.Life != null) i.Chip("Life " + c.Life, Tone.Neutral);
                if (c.Id == comparedId) i.Chip("Compared below", Tone.Info);
                else i.WithAction("Compare", Glyphs.Chart, delegate { Compare(captured.Id); });
                items.Add(i);
            }
            historyCard.TitleNote = History.Count == 0 ? "no saved checks yet" : Fmt.Plural(History.Count, "saved check", "saved checks");
            historyCard.SetItems(items);

            // The compare card is updated only when the compared id is still in the history, and
            // it compares that check with the current one built from facts and result.
            SavedCheck then = History.FirstOrDefault(delegate(SavedCheck c) { return c.Id == comparedId; });
            if (then != null) compareCard.Set(then.Time.ToString("d MMM yyyy", C), Comparison.Build(then, SavedCheck.From(facts, result)));
            RenderChart();
        }

        private List<SavedCheck> ChartPoints()
        {
            // Saved checks are sorted oldest first. The current check is added as the last point
            // only if it is unsaved and at least one saved check exists. Only the last 24 points
            // are kept: 30 saved plus the current one make 31, so the first 7 are skipped.
            List<SavedCheck> pts = History.OrderBy(delegate(SavedCheck c) { return c.Time; }).ToList();
            if (!savedNow && pts.Count > 0) pts.Add(SavedCheck.From(facts, result));
            return pts.Skip(Math.Max(0, pts.Count - 24)).ToList();
        }

        private void RenderChart()
        {
            List<SavedCheck> pts = ChartPoints();
            List<ChartSeries> series = new List<ChartSeries>();
            chart.Title = facts.IsLaptop ? "Battery health and condition over time" : "Condition over time";
            // The battery series is drawn only if some point has a battery figure. Missing values
            // become NaN in both series so each point keeps its place on the time axis.
            if (pts.Any(delegate(SavedCheck p) { return p.BatteryHealth != null; }))
                series.Add(new ChartSeries("Battery health, %", Palette.Green,
                    pts.Select(delegate(SavedCheck p) { return p.BatteryHealth == null ? double.NaN : p.BatteryHealth.Value; }).ToList()));
            series.Add(new ChartSeries("Condition score", Palette.Indigo,
                pts.Select(delegate(SavedCheck p) { return p.Score == null ? double.NaN : p.Score.Value; }).ToList()));
            chart.SetData(series, pts.Select(delegate(SavedCheck p) { return p.Time.ToString("MMM yy", C); }).ToList());
            // Laptops get a reference line at LifeModel.BatteryReplaceAt marking where the battery
            // is due; desktops get none.
            chart.SetLines(facts.IsLaptop ? new ChartLine[] { new ChartLine(LifeModel.BatteryReplaceAt, "battery due", Palette.Amber) } : null);
        }

        private void SaveCheck()
        {
            SavedCheck check = SavedCheck.From(facts, result);
            // Demo checks go to the front of the in-memory list and never touch the disk. Outside
            // the demo, a blocked write or a failed Store.Add shows the folder and leaves savedNow
            // false.
            if (demo)
            {
                demoChecks.Insert(0, check);
            }
            else if (!MayWrite || !store.Add(check))
            {
                MessageBox.Show(this, "The check could not be saved in\n" + store.Folder, AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Setting savedNow before Reassess switches the save item to its confirmation and
            // stops ChartPoints from adding the current check again.
            savedNow = true;
            Reassess(false);
        }

        private void Compare(string id)
        {
            // Only the comparison target changes; Reassess redraws the history, compare card and
            // layout from it.
            comparedId = id;
            Reassess(false);
        }

        private void DeleteCompared()
        {
            // Asks for confirmation first. A demo check is removed from memory; otherwise the
            // store delete runs only when MayWrite allows it. The comparison is cleared either
            // way.
            SavedCheck check = History.FirstOrDefault(delegate(SavedCheck x) { return x.Id == comparedId; });
            if (check == null) return;
            if (MessageBox.Show(this, "Delete the saved check of " + check.Time.ToString("d MMM yyyy", C) + "? This can't be undone.", AppInfo.ProductName, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK) return;
            if (demo) demoChecks.Remove(check);
            else if (MayWrite) store.Delete(check.Id);
            comparedId = null;
            Reassess(false);
        }

        private void CopySummary()
        {
            // Nothing is copied before the first assessment exists.
            if (result == null) return;
            try
            {
                // The text stays on the clipboard after the app exits, and the call is retried up
                // to 5 times, 100 ms apart, while another program holds the clipboard;
                // ExternalException is thrown when that still fails.
                Clipboard.SetDataObject(Report.Text(facts, result, repair), true, 5, 100);
                SetSubtitle("Summary copied to the clipboard");
            }
            catch (ExternalException ex)
            {
                MessageBox.Show(this, "The clipboard is busy. Please try again.\n\n" + ex.Message, AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void ExportText()
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Title = "Save the summary";
                dialog.Filter = "Text file (*.txt)|*.txt";
                // The suggested file name carries the check date from facts.Now in yyyy-MM-dd
                // form, so exports from different days sort by date.
                dialog.FileName = "laptop-lifespan-" + facts.Now.ToString("yyyy-MM-dd", C) + ".txt";
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                try
                {
                    File.WriteAllText(dialog.FileName, Report.Text(facts, result, repair), Encoding.UTF8);
                }
                catch (IOException ex)
                {
                    ShowError(ex);
                }
                catch (UnauthorizedAccessException ex)
                {
                    ShowError(ex);
                }
            }
        }

        private void Open(string url)
        {
            // ms-settings: links are launched through the shell so Windows opens the Settings
            // page; every other link goes to Links.Open.
            if (url.StartsWith("ms-settings:", StringComparison.Ordinal))
            {
                try
                {
                    ProcessStartInfo info = new ProcessStartInfo(url);
                    info.UseShellExecute = true;
                    // Process.Start may return null when no new process is started; using on null
                    // is allowed and only disposes a returned process.
                    using (Process.Start(info))
                    {
                    }
                }
                catch (System.ComponentModel.Win32Exception ex)
                {
                    ShowError(ex);
                }
                catch (InvalidOperationException ex)
                {
                    ShowError(ex);
                }
                return;
            }
            Links.Open(this, url);
        }
    }
}
