/*
 * Runs four checks with no interactive desktop and prints a PASS or FAIL line for each. They test
 * that drawn night-shift frames have enough non-black pixels, that the assembly version starts
 * with "1.0.", and that a test-mode SaverForm ends up disposed after simulated input, first once
 * and then twenty times. Each check has its own try block, so a throw counts as one failure and
 * the other checks still run. The failure count sets the exit code returned to Program's /t mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Imaging;
using System.Reflection;

namespace DaldeLia.NightCrew {
    // End-to-end proof with no interactive desktop: night-shift frames
    // are alive, version stamp is 1.0.x, the saver yields to input
    // without deadlock and 20x stress stays clean. Never touches real
    // user data.
    internal static class SelfTest {
        public static int Run() {
            int fail = 0;

            // 1) Night-shift frames must be non-black with content, with
            //    a spill, a bag and stocking forced into the scene.
            try {
                NightShiftModule m = new NightShiftModule();
                // A fixed seed makes every run draw the same scene, so a failure can be
                // reproduced.
                m.Init(640, 360, new Random(1234));
                m.ForceSpill();
                m.ForceBag();
                m.ForceStock();
                int frames = 0, good = 0;
                // Frames 30 and 60 are saved as PNGs under the temp folder for inspection. A
                // failed folder creation or save is ignored and does not change the result.
                string dump = Path.Combine(Path.GetTempPath(),
                                           "nightcrew-test");
                try { Directory.CreateDirectory(dump); } catch { }
                for (int f = 0; f < 90; f++) {
                    // Steps of 0.1 s simulate 9 seconds over 90 updates. Only every third frame
                    // (0, 3, ..., 87) is drawn, so 30 frames are checked.
                    m.Update(0.1f, f * 0.1f);
                    if (f % 3 != 0) continue;
                    using (Bitmap bmp = new Bitmap(640, 360))
                    using (Graphics g = Graphics.FromImage(bmp)) {
                        m.Draw(g);
                        if (f == 30 || f == 60) {
                            try { bmp.Save(Path.Combine(dump, "night-f" + f +
                                ".png"), ImageFormat.Png); } catch { }
                        }
                        if (FrameIsAlive(bmp)) good++;
                        frames++;
                    }
                }
                // Every drawn frame must be alive, and the frames > 0 guard stops an empty loop
                // from passing.
                bool pass = (good == frames && frames > 0);
                Console.WriteLine("TEST night-shift frames: " +
                    (pass ? "PASS" : "FAIL") + " (" + good + "/" +
                    frames + " alive)");
                if (!pass) fail++;
            } catch (Exception ex) {
                Console.WriteLine("TEST night-shift frames: FAIL (" +
                                  ex.Message + ")");
                fail++;
            }

            // 2) Version stamp must be 1.0.x.
            try {
                string ver = Assembly.GetExecutingAssembly()
                    .GetName().Version.ToString();
                bool pass = ver.StartsWith("1.0.");
                Console.WriteLine("TEST version stamp: " +
                                  (pass ? "PASS" : "FAIL") + " (" + ver + ")");
                if (!pass) fail++;
            } catch (Exception ex) {
                Console.WriteLine("TEST version stamp: FAIL (" +
                                  ex.Message + ")");
                fail++;
            }

            // 3) Yields on input (simulated), testMode so no real window.
            try {
                // testMode skips the cursor, hide and watchdog steps in InputReceived, so no
                // window appears and Environment.Exit is never scheduled.
                SaverForm f = new SaverForm(false, true);
                f.SimulateInputForTest();
                // Passes only if the Close call inside InputReceived left the form disposed.
                bool pass = f.IsDisposed;
                Console.WriteLine("TEST yield-on-input: " +
                                  (pass ? "PASS" : "FAIL"));
                if (!pass) fail++;
            } catch (Exception ex) {
                Console.WriteLine("TEST yield-on-input: FAIL (" +
                                  ex.Message + ")");
                fail++;
            }

            // 4) 20x yield stress must stay clean.
            try {
                int bad = 0;
                for (int i = 0; i < 20; i++) {
                    try {
                        // Each pass builds a fresh form, and the using block disposes it again
                        // after the check. Any throw counts as bad.
                        using (SaverForm f = new SaverForm(false, true)) {
                            f.SimulateInputForTest();
                            if (!f.IsDisposed) bad++;
                        }
                    } catch { bad++; }
                }
                bool pass = (bad == 0);
                Console.WriteLine("TEST yield-stress x20: " +
                                  (pass ? "PASS" : "FAIL") + " (" +
                                  (20 - bad) + "/20 clean)");
                if (!pass) fail++;
            } catch (Exception ex) {
                Console.WriteLine("TEST yield-stress x20: FAIL (" +
                                  ex.Message + ")");
                fail++;
            }

            Console.WriteLine(fail == 0 ? "SELFTEST: ALL GREEN"
                : "SELFTEST: " + fail + " FAILURES");
            return fail == 0 ? 0 : 1;
        }

        /// <summary>
        /// Samples a grid every 12 pixels and needs more than 2% of samples with a channel sum
        /// above 24. For 640x360 that is 54 x 30 = 1620 samples, so at least 33 must be non-black.
        /// </summary>
        private static bool FrameIsAlive(Bitmap bmp) {
            int nonBlack = 0, sampled = 0;
            for (int y = 0; y < bmp.Height; y += 12) {
                for (int x = 0; x < bmp.Width; x += 12) {
                    Color c = bmp.GetPixel(x, y);
                    sampled++;
                    if (c.R + c.G + c.B > 24) nonBlack++;
                }
            }
            return sampled > 0 &&
                   (float)nonBlack / sampled > 0.02f;
        }
    }
}
