/*
 * Chooses a mode from the first argument and starts the matching surface: the self-test, the about
 * dialog, one preview window, or one full-screen saver form per monitor. All the monitor forms
 * share a single message loop.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace DaldeLia.NightCrew {
    internal static class Program {
        [STAThread]
        private static int Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string mode = "/s";
            if (args.Length > 0) mode = args[0].Trim().ToLowerInvariant();
            // Drops anything after a colon, so "/c:1234" becomes "/c". Any mode other than /t, /c
            // or /p falls through to the full-screen run.
            if (mode.Length > 2 && mode[2] == ':') mode = mode.Substring(0, 2);

            if (mode == "/t") return SelfTest.Run();

            if (mode == "/c") {
                Application.Run(new ConfigForm());
                return 0;
            }

            if (mode == "/p") {
                Application.Run(new SaverForm(true, false));
                return 0;
            }

            // Run mode /s: one surface per monitor; exit when any
            // surface closes (any input yields the whole desktop).
            Screen[] screens = Screen.AllScreens;
            List<SaverForm> forms = new List<SaverForm>();
            bool first = true;
            foreach (Screen s in screens) {
                SaverForm f = new SaverForm(false, false);
                // Only the first screen's form keeps the TopMost that the SaverForm constructor
                // sets.
                if (!first) f.TopMost = false;
                f.Bounds = s.Bounds;
                forms.Add(f);
                first = false;
            }
            foreach (SaverForm f in forms) {
                f.FormClosed += delegate(object sender,
                                         FormClosedEventArgs e) {
                    try { Application.Exit(); } catch { }
                };
            }
            foreach (SaverForm f in forms) f.Show();
            // With no main form, the loop keeps running until a FormClosed handler calls
            // Application.Exit.
            Application.Run();
            return 0;
        }
    }
}
