/*
 * Registers the app, then runs the self-test and returns its result when --selftest is given, or
 * else hands the main window to the shared runner.
 */
using System;
using System.Windows.Forms;
using LanmeLio.Kit;

namespace LanmeLio.Lifespan {
    internal static class Program {
        [STAThread]
        static int Main(string[] args) {
            AppInfo.Init("LanmeLio Laptop Lifespan Checker", "lifespan", "1.0");
            var selftest = KitProgram.Option(args, "--selftest");
            if (selftest != null) return SelfTest.Run(selftest);
            return KitProgram.Run(args, a => new MainWindow(a));
        }
    }
}
