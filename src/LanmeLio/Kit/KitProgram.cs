using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace LanmeLio.Kit
{
    // The start of a kit program: command-line options, the message loop and the error log.
    internal static class KitProgram
    {
        private static readonly object LogGate = new object();

        /// <summary>
        /// The folder named by "--capture DIR", or null. Set by Run before the form is created,
        /// so the window can save a picture of itself there and close.
        /// </summary>
        public static string CaptureDir { get; private set; }

        /// <summary>
        /// True with "--background": the window stays off screen and closes once its content is
        /// ready. Set by Run before the form is created.
        /// </summary>
        public static bool Background { get; private set; }

        /// <summary>
        /// The argument after the name, or null when the name is absent or is the last argument.
        /// For { "--data", "D:\\x" }, Option(args, "--data") gives "D:\\x".
        /// </summary>
        public static string Option(string[] args, string name)
        {
            if (args == null) return null;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], name, StringComparison.Ordinal)) return args[i + 1];
            }
            return null;
        }

        public static bool HasFlag(string[] args, string name)
        {
            return args != null && Array.IndexOf(args, name) >= 0;
        }

        public static int Run(string[] args, Func<string[], Form> create)
        {
            CaptureDir = Option(args, "--capture");
            Background = HasFlag(args, "--background");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // An exception escaping an event handler is logged and shown, and the window stays
            // open: losing the whole result over one failed click would cost more than it saves.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += OnThreadException;

            Form form = create(args);
            Application.Run(form);
            return Environment.ExitCode;
        }

        private static void OnThreadException(object sender, ThreadExceptionEventArgs e)
        {
            LogError(e.Exception);
            MessageBox.Show(e.Exception.Message, AppInfo.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Appends the exception to %LOCALAPPDATA%\LanmeLio\&lt;id&gt;\error.log. It never throws:
        /// it is called from catch blocks, where a second failure would hide the first.
        /// </summary>
        public static void LogError(Exception e)
        {
            try
            {
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "LanmeLio", AppInfo.Id);
                // ToString holds the type, the message, any inner exception and the stack.
                string entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)
                    + " " + e + Environment.NewLine + Environment.NewLine;
                // Work run off the UI thread may log at the same time as the window.
                lock (LogGate)
                {
                    Directory.CreateDirectory(dir);
                    File.AppendAllText(Path.Combine(dir, "error.log"), entry);
                }
            }
            catch (Exception)
            {
                // A log that cannot be written is given up on; there is nowhere left to report it.
            }
        }
    }
}
