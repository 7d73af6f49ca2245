/*
 * Checks each command-line mode by launching the program as a child process and watching its
 * output, exit code and life span. The saver and preview tests move the real system cursor and
 * sleep so the child has time to start. The about dialog is built and clicked in this process.
 */
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// The saver and preview tests move the one shared cursor, so no two tests may run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeLia.NightCrew.Tests
{
    /// <summary>
    /// Each mode as Program's Main chooses it from the command line, started as its own process.
    /// </summary>
    public class ModeTests
    {
        static Process Start(string args)
        {
            var info = new ProcessStartInfo(typeof(SelfTest).Assembly.Location, args);
            // Shell execute must be off for standard output to be redirected.
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            return Process.Start(info);
        }

        [Fact]
        public void SelfTestPrintsFourPassesAndAllGreen()
        {
            using (var p = Start("/T"))
            {
                // Reading all output before waiting keeps the child from blocking on a full pipe
                // buffer while the test blocks on its exit.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
                // Exactly four lines must start with "TEST " and contain ": PASS", so a fifth
                // passing line fails this too.
                Assert.Equal(4, output.Split('\n').Count(l => l.StartsWith("TEST ") && l.Contains(": PASS")));
                Assert.Contains("SELFTEST: ALL GREEN", output);
            }
        }

        [Fact]
        public void SaverWithNoArgumentIgnoresTenPixelsAndEndsOnElevenWithCodeZero()
        {
            Cursor.Position = new Point(200, 200);
            using (var p = Start(""))
            {
                Thread.Sleep(3000);
                // Ten pixels on each axis from where the saver started must not end it.
                Cursor.Position = new Point(210, 210);
                Thread.Sleep(1000);
                Assert.False(p.HasExited);
                // This point is eleven pixels left of the start point, and the saver must end.
                Cursor.Position = new Point(189, 200);
                Assert.True(p.WaitForExit(10000));
                Assert.Equal(0, p.ExitCode);
            }
        }

        [Fact]
        public void PreviewWithHandleStaysOpenWhenTheMouseMoves()
        {
            Cursor.Position = new Point(200, 200);
            using (var p = Start("/p:1234"))
            {
                try
                {
                    Thread.Sleep(3000);
                    foreach (int x in new[] { 400, 600, 800 })
                    {
                        Cursor.Position = new Point(x, 300);
                        Thread.Sleep(300);
                    }
                    Thread.Sleep(1000);
                    Assert.False(p.HasExited);
                }
                finally
                {
                    // Killing a preview that is still running means a failed assertion leaves no
                    // child process behind.
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        [Fact]
        public void AboutDialogClosesOnOk()
        {
            using (var form = new ConfigForm())
            {
                form.Show();
                Assert.Equal("Night Crew", form.Text);
                // Single throws unless exactly one button reads OK.
                form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                Assert.True(form.IsDisposed);
            }
        }
    }
}
