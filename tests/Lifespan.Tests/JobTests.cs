/*
 * Runs each job of the program end to end, either through a Session that opens the window with
 * command-line arguments or through Started.Run, which runs the program and returns its exit code.
 * A test acts with Click, Type and Tick, waits with Until for a condition once background work has
 * finished, and reads window state through Facts, Result, Card, Controls and Session.Field for
 * private fields. Answer presses a button on the shown message and returns its text. Machine
 * descriptions come from Started.Machine files named by the LIFESPAN_MACHINE environment variable,
 * which is process-wide, so setting it in one test stays in effect for later reads. Each data
 * folder comes from Started.TempDir.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LanmeLio.Kit;
using Xunit;

namespace LanmeLio.Lifespan.Tests
{
    // One test for each job of the program, through the window or the program as its users start it.
    public class JobTests
    {
        [Fact]
        public void CheckThisPcShowsTheDescribedMachine()
        {
            // The first half expects the laptop description, a Dell with a Core i5 and 16 GB,
            // whose battery and Windows drive fill the two stat cards counted below.
            using (Session ui = Session.Open("--data", Started.TempDir()))
            {
                PcFacts f = ui.Facts;
                Assert.Equal("Dell Latitude 5430", f.DisplayName);
                Assert.Equal("Core i5-1245U", f.Cpu.ShortName);
                Assert.Contains("% of new", ui.Result.Part(PartId.Battery).Value);
                Assert.True(ui.Result.Part(PartId.Drive).Known);
                Assert.Equal(16, f.Memory.TotalGb);
                Assert.Equal("187 GB free", ui.Result.Part(PartId.Space).Value);
                // Exactly two stat cards carry these titles on a laptop; the desktop case later
                // swaps the battery card for memory.
                Assert.Equal(2, ui.Controls<StatCard>().Count(c => c.Title == "Battery health" || c.Title == "Windows drive"));
                Assert.NotNull(ui.Card<LifeBarsCard>());

                // A desktop has no battery: Refresh reads the other description, and the battery card gives way to memory.
                Environment.SetEnvironmentVariable("LIFESPAN_MACHINE", Started.Machine("desktop"));
                // Refresh does its work in the background, so the test waits until the new facts
                // are a non-laptop and a verdict card is back before it asserts anything.
                ui.Click("Refresh");
                ui.Until(delegate { PcFacts now = ui.Facts; return now != null && !now.IsLaptop && ui.Card<VerdictCard>() != null; });
                Assert.Null(ui.Result.Part(PartId.Battery));
                Assert.Contains(ui.Controls<StatCard>(), c => c.Title == "Memory");
                Assert.DoesNotContain(ui.Controls<StatCard>(), c => c.Title == "Battery health");
            }
        }

        [Fact]
        public void DemoShowsItsVerdictAndSwitchesToThisPc()
        {
            // --demo opens on canned facts whose verdict is ReplaceBattery, with a notice card
            // that has content.
            using (Session ui = Session.Open("--demo"))
            {
                Assert.Equal(Verdict.ReplaceBattery, ui.Result.Verdict);
                Assert.True(ui.Card<NoticeCard>().HasContent);
                // The demo compares its last saved check and charts its history.
                Assert.NotNull(ui.Card<CompareCard>());
                Assert.NotNull(ui.Card<ChartCard>());

                // Each wait also needs a verdict card, so a switch only counts as done once the
                // new facts have been assessed and shown.
                ui.Click("Check my PC");
                ui.Until(delegate { PcFacts f = ui.Facts; return f != null && !f.Demo && ui.Card<VerdictCard>() != null; });
                ui.Click("Demo");
                ui.Until(delegate { PcFacts f = ui.Facts; return f != null && f.Demo && ui.Card<VerdictCard>() != null; });
            }
            // --demo-case failing picks a demo whose Windows drive part is marked urgent.
            using (Session ui = Session.Open("--demo", "--demo-case", "failing"))
            {
                Assert.True(ui.Result.Part(PartId.Drive).Urgent);
            }
        }

        [Fact]
        public void AnswersChangeTheEstimateAndAreRemembered()
        {
            string data = Started.TempDir();
            using (Session ui = Session.Open("--data", data))
            {
                AnswersCard answers = ui.Card<AnswersCard>();
                // 2023 lies in the accepted range, so the estimate takes the age from the user and
                // the note confirms it.
                ui.Type(answers, "year", "2023");
                ui.Until(delegate { return ui.Result.Age.FromUser; });
                Assert.Equal("Used for the estimate.", Session.Field<string>(answers, "note"));

                // 1890 is below 1995, so the year is refused, the age falls back to what the
                // machine reports, and the note names the range; only its lower bound is asserted.
                ui.Type(answers, "year", "1890");
                ui.Until(delegate { return !ui.Result.Age.FromUser; });
                Assert.StartsWith("Type a year between 1995 and ", Session.Field<string>(answers, "note"));

                ui.Type(answers, "year", "2024");
                // Ticking remember writes answers.json into the data folder, and the second
                // session opened on the same folder reads 2024 back as a year from the user.
                ui.Tick(answers, "remember");
                Assert.True(File.Exists(Path.Combine(data, "answers.json")));
            }
            using (Session ui = Session.Open("--data", data))
            {
                Assert.Equal("2024", Session.Do(delegate { return ui.Card<AnswersCard>().YearText; }));
                Assert.True(ui.Result.Age.FromUser);
            }
        }

        [Fact]
        public void CalculatorAdvisesAndSaysWhatItCantRead()
        {
            using (Session ui = Session.Open("--demo"))
            {
                // The demo's 90 against 700: 60 a year over the default 1.5 years against 116.7 over 6.
                Assert.Equal(RepairAdvice.Repair, Session.Field<RepairResult>(ui.Window, "repair").Advice);

                // A price that isn't a number turns the advice into NeedInput, with a headline
                // saying which kind of problem stopped it.
                ui.Type(ui.Card<CalculatorCard>(), "price", "seven hundred");
                ui.Until(delegate { return Session.Field<RepairResult>(ui.Window, "repair").Advice == RepairAdvice.NeedInput; });
                Assert.Equal("One of the fields can't be read", Session.Field<RepairResult>(ui.Window, "repair").Headline);
            }
        }

        [Fact]
        public void SavedChecksFillTheHistoryFileAndTheChart()
        {
            string data = Started.TempDir();
            using (Session ui = Session.Open("--data", data))
            {
                // One save writes a history file holding a single check, and one point is not
                // enough for a chart, so no chart card appears.
                ui.Click("Save this check");
                ui.Until(delegate { return Session.Field<bool>(ui.Window, "savedNow"); });
                Assert.Single(Json.Arr(Json.Parse(File.ReadAllText(Path.Combine(data, "history.json"))), "checks"));
                Assert.Null(ui.Card<ChartCard>());

                // A new check beside the saved one makes two points.
                ui.Click("Refresh");
                ui.Until(delegate { return ui.Card<ChartCard>() != null; });
            }
        }

        [Fact]
        public void CompareAnotherCheckAndDeleteItAfterConfirming()
        {
            using (Session ui = Session.Open("--demo"))
            {
                // The demo opens already comparing one saved check; Compare moves to another, seen
                // as a change of comparedId.
                string first = Session.Field<string>(ui.Window, "comparedId");
                ui.Click("Compare");
                ui.Until(delegate { return Session.Field<string>(ui.Window, "comparedId") != first; });
                string compared = Session.Field<string>(ui.Window, "comparedId");

                // Cancel on the warning keeps all three demo checks, so nothing is deleted until
                // the user confirms.
                ui.Click("Delete this check");
                Assert.Contains("can't be undone", ui.Answer("Cancel"));
                Assert.Equal(3, Session.Field<System.Collections.Generic.List<SavedCheck>>(ui.Window, "demoChecks").Count);

                // OK removes the check being compared, after which the compare card is gone and
                // its id is no longer in the list.
                ui.Click("Delete this check");
                ui.Answer("OK");
                ui.Until(delegate { return ui.Card<CompareCard>() == null; });
                Assert.DoesNotContain(Session.Field<System.Collections.Generic.List<SavedCheck>>(ui.Window, "demoChecks"), c => c.Id == compared);
            }
        }

        [Fact]
        public void ExportWritesTheSummary()
        {
            string file = Path.Combine(Started.TempDir(), "summary.txt");
            // An exit code of 0 shows the export succeeded; the file holds the demo verdict line
            // and a DEMO DATA marker.
            Assert.Equal(0, Started.Run("--demo", "--background", "--export", file));
            string text = File.ReadAllText(file);
            Assert.Contains("Verdict: Replace the battery, keep the laptop", text);
            Assert.Contains("DEMO DATA", text);
        }

        [Fact]
        public void CopySummaryPutsTheReportOnTheClipboard()
        {
            using (Session ui = Session.Open("--demo"))
            {
                // The copy is checked through the clipboard once it holds text, and the report's
                // title line starts it.
                ui.Click("Copy summary");
                ui.Until(delegate { return Clipboard.ContainsText(); });
                Assert.StartsWith("Laptop lifespan check", Session.Do(delegate { return Clipboard.GetText(); }));
            }
        }

        [Fact]
        public void ALinkThatCantOpenIsShown()
        {
            // This machine has no browser, so opening the battery shop fails and says so.
            using (Session ui = Session.Open("--demo"))
            {
                ui.Click("Find the battery");
                // The message keeps the link's path in its text, so the user still sees where the
                // battery shop was.
                string shown = ui.Answer("OK");
                Assert.Contains("could not be opened", shown);
                Assert.Contains("/go/battery?", shown);
            }
        }

        [Fact]
        public void CaptureSavesThePageFromTheNamedCard()
        {
            string all = Started.TempDir(), calculator = Started.TempDir();
            // Each capture writes lifespan.png into its own folder; the second run starts the page
            // at the calculator card.
            Assert.Equal(0, Started.Run("--demo", "--capture", all));
            Assert.Equal(0, Started.Run("--demo", "--capture", calculator, "--view", "calculator"));
            using (Bitmap whole = new Bitmap(Path.Combine(all, "lifespan.png")))
            using (Bitmap view = new Bitmap(Path.Combine(calculator, "lifespan.png")))
            {
                // Both images have the same size, so the pixel compared below is at the same spot,
                // half the width across and a sixth of the height down.
                Assert.Equal(whole.Size, view.Size);
                // The notice band of the whole page is not where the calculator now starts.
                Assert.NotEqual(whole.GetPixel(whole.Width / 2, whole.Height / 6), view.GetPixel(view.Width / 2, view.Height / 6));
            }
        }

        [Fact]
        public void SelfTestWritesItsLogAndReturnsItsFailures()
        {
            string log = Path.Combine(Started.TempDir(), "selftest.log");
            // The exit code is the failure count, and the log text is passed as the assertion
            // message so any failure prints it.
            int failures = Started.Run("--selftest", log);
            string text = File.ReadAllText(log);
            Assert.True(failures == 0, text);
            Assert.EndsWith(" passed, 0 failed", text.TrimEnd());
        }

        [Fact]
        public void AFailedCheckOffersTryAgainAndTheDemo()
        {
            // A processor name whose digits aren't ASCII makes the processor table throw inside the check.
            string machine = Path.Combine(Started.TempDir(), "odd.json");
            // Only the processor name in the laptop description is changed, so everything else in
            // the check stays as in the first test.
            File.WriteAllText(machine, File.ReadAllText(Started.Machine("laptop")).Replace("i5-1245U", "i5-\u0661\u0662\u0664\u0665U"));
            // OpenOn starts the window on this machine file instead of a named description.
            using (Session ui = Session.OpenOn(machine, "--data", Started.TempDir()))
            {
                MessageCard first = ui.Card<MessageCard>();
                Assert.NotNull(first);
                ui.Click("Try again");
                // Try again runs the check again, which fails again; the test compares references
                // to tell the new message card from the first one.
                ui.Until(delegate { MessageCard again = ui.Card<MessageCard>(); return again != null && again != first; });
                // Show demo recovers from the failed check by loading demo facts, which then reach
                // a verdict card.
                ui.Click("Show demo");
                ui.Until(delegate { return ui.Card<VerdictCard>() != null; });
                Assert.True(ui.Facts.Demo);
            }
        }
    }
}
