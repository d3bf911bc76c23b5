using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LanmeLio.Kit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanmeLio.Lifespan.Tests
{
    // The program's window driven as a person would: one UI thread for every test, the window
    // shown on it, buttons clicked and fields typed there, and the test thread waiting for what
    // the window shows.
    internal sealed class Session : IDisposable
    {
        private static readonly Control Host = StartUiThread();

        public MainWindow Window { get; private set; }

        private static Control StartUiThread()
        {
            // As Program.Main does before it makes the window.
            AppInfo.Init("LanmeLio Laptop Lifespan Checker", "lifespan", "1.0");
            Control host = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(delegate()
            {
                host = new Control();
                host.CreateControl();
                IntPtr unused = host.Handle;
                ready.Set();
                Application.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.WaitOne();
            return host;
        }

        /// <summary>Opens the window on the stand-in's laptop and waits until its first check is shown.</summary>
        public static Session Open(params string[] args)
        {
            return OpenOn(Started.Machine("laptop"), args);
        }

        public static Session OpenOn(string machine, params string[] args)
        {
            Environment.SetEnvironmentVariable("LIFESPAN_MACHINE", machine);
            var ui = new Session();
            ui.Window = Do(delegate { var w = new MainWindow(args); w.Show(); return w; });
            ui.Until(delegate { return ui.Card<VerdictCard>() != null || ui.Card<MessageCard>() != null; });
            return ui;
        }

        /// <summary>Runs on the UI thread; there already, it runs at once, as a nested Invoke would wait on itself.</summary>
        public static T Do<T>(Func<T> f)
        {
            return Host.InvokeRequired ? (T)Host.Invoke(f) : f();
        }

        public static void Do(Action a)
        {
            Do(delegate { a(); return 0; });
        }

        /// <summary>Waits, pumping nothing itself, until the condition holds on the UI thread.</summary>
        public void Until(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!Do(condition))
            {
                if (clock.Elapsed.TotalSeconds > 30) throw new TimeoutException("The window never showed what the test waited for.");
                Thread.Sleep(50);
            }
        }

        public List<T> Controls<T>() where T : Control
        {
            return Do(delegate { return All(Window).OfType<T>().Where(c => c.Visible).ToList(); });
        }

        private static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control inner in All(c)) yield return inner;
            }
        }

        /// <summary>The card of exactly this type: the busy card is a MessageCard too, but not a message.</summary>
        public T Card<T>() where T : CardBase
        {
            return Controls<T>().FirstOrDefault(c => c.GetType() == typeof(T));
        }

        /// <summary>A private field of the window or one of its cards, as the code set it.</summary>
        public static T Field<T>(object owner, string name)
        {
            FieldInfo f = owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)
                ?? owner.GetType().BaseType.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
            return Do(delegate { return (T)f.GetValue(owner); });
        }

        public Assessment Result { get { return Field<Assessment>(Window, "result"); } }

        public PcFacts Facts { get { return Field<PcFacts>(Window, "facts"); } }

        private static readonly MethodInfo OnClick = typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Clicks the visible button with this text, as the mouse does. Asynchronously, so a click
        /// that opens a message box doesn't hold the test.
        /// </summary>
        public void Click(string text)
        {
            FlatButton b = Controls<FlatButton>().FirstOrDefault(x => x.Text == text);
            Assert.True(b != null, "No button \"" + text + "\" is shown.");
            Host.BeginInvoke((MethodInvoker)delegate { OnClick.Invoke(b, new object[] { EventArgs.Empty }); });
        }

        /// <summary>Ticks or unticks a check line of a card, as a click does.</summary>
        public void Tick(CardBase card, string line)
        {
            CheckLine c = Field<CheckLine>(card, line);
            Do(delegate { OnClick.Invoke(c, new object[] { EventArgs.Empty }); });
        }

        /// <summary>Types into a text box of a card and waits past its typing pause.</summary>
        public void Type(CardBase card, string box, string text)
        {
            InputBox input = Field<InputBox>(card, box);
            Do(delegate { input.Box.Text = text; });
            Thread.Sleep(900);
        }

        /// <summary>Waits for a message box, returns its caption and text, and answers it with the button named.</summary>
        public string Answer(string button)
        {
            Form box = null;
            Until(delegate
            {
                box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != Window && f.Visible && f.Modal);
                return box != null;
            });
            string shown = Do(delegate
            {
                // The message itself is drawn by the box, so it is read from where the box keeps it.
                FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                return box.Text + ": " + (text == null ? "" : text.GetValue(box));
            });
            Do(delegate { box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick(); });
            Until(delegate { return !box.Visible; });
            return shown;
        }

        public void Dispose()
        {
            Do(delegate { Window.Close(); Window.Dispose(); });
        }
    }

    // The program started as its users start it, in its own process under Mono.
    internal static class Started
    {
        public static readonly string Root = FindRoot();

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        public static string Exe { get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lifespan.exe"); } }

        public static string Machine(string name)
        {
            return Path.Combine(Root, "stubs", "System.Management", "machines", name + ".json");
        }

        /// <summary>Runs Lifespan.exe with these options and returns its exit code.</summary>
        public static int Run(params string[] args)
        {
            var info = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            using (Process p = Process.Start(info))
            {
                Assert.True(p.WaitForExit(120000), "Lifespan.exe did not end.");
                return p.ExitCode;
            }
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "lifespan-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
