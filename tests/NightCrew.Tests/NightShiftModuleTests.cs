/*
 * Drives the scene module without a window. Each test seeds it with a fixed Random, forces one
 * event and advances it in 0.1-second steps. It then reads the module's private fields by
 * reflection. Run returns the time it reached, so a later call continues the same clock instead of
 * restarting at zero.
 */
using System;
using System.Drawing;
using System.Reflection;
using Xunit;

namespace DaldeLia.NightCrew.Tests
{
    /// <summary>
    /// The scene's crew, read through the module's private state as the frames would show it.
    /// </summary>
    public class NightShiftModuleTests
    {
        /// <summary>
        /// Reads a private instance field by name, and a misspelled name or wrong type T ends the
        /// test with an exception rather than a false result.
        /// </summary>
        static T Field<T>(NightShiftModule m, string name)
        {
            return (T)typeof(NightShiftModule).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);
        }

        static float Run(NightShiftModule m, float from, float seconds)
        {
            for (float t = from; t < from + seconds; t += 0.1f) m.Update(0.1f, t);
            return from + seconds;
        }

        /// <summary>
        /// Counts stocked slots on one shelf across every unit, with the array indexed as unit,
        /// shelf, slot.
        /// </summary>
        static int Stocked(bool[,,] filled, int shelf)
        {
            int n = 0;
            for (int u = 0; u < filled.GetLength(0); u++)
                for (int sl = 0; sl < filled.GetLength(2); sl++)
                    if (filled[u, shelf, sl]) n++;
            return n;
        }

        [Fact]
        public void PipFillsGapsOnTheLowestShelfThenMopsTheSpillDry()
        {
            var m = new NightShiftModule();
            m.Init(640, 360, new Random(7));
            var filled = Field<bool[,,]>(m, "filled");
            // Empties shelf 2 of the first unit so there are gaps to fill.
            for (int sl = 0; sl < filled.GetLength(2); sl++) filled[0, 2, sl] = false;
            int lowest = Stocked(filled, 2), upper = Stocked(filled, 0) + Stocked(filled, 1);
            m.ForceSpill();
            m.ForceStock();

            float t = Run(m, 0f, 3.5f);
            // Only the two slots within reach of x 60 (centres 52.25 and 63.75) are filled.
            Assert.Equal(lowest + 2, Stocked(filled, 2));
            Assert.Equal(upper, Stocked(filled, 0) + Stocked(filled, 1));
            Assert.True(Field<bool>(m, "spillActive"));

            // Six more seconds on the same clock is the time allowed for the spill to be mopped.
            Run(m, t, 6f);
            Assert.False(Field<bool>(m, "spillActive"));
        }

        [Fact]
        public void PreviewSizeShowsTheWholeSceneBetweenBlackBars()
        {
            var m = new NightShiftModule();
            m.Init(320, 240, new Random(7));
            using (var bmp = new Bitmap(320, 240))
            using (var g = Graphics.FromImage(bmp))
            {
                m.Draw(g);
                // At scale 1 the 320x180 view sits 30 rows down, so rows 0 and 239 are bars.
                for (int x = 0; x < 320; x++)
                {
                    // ARGB values are compared because Color equality also weighs whether a colour
                    // is named.
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(x, 0).ToArgb());
                    Assert.Equal(Color.Black.ToArgb(), bmp.GetPixel(x, 239).ToArgb());
                }
            }
        }

        [Fact]
        public void MayaBagsASaleThenReturnsToIdle()
        {
            var m = new NightShiftModule();
            m.Init(640, 360, new Random(7));
            m.ForceBag();

            float t = Run(m, 0f, 2f);
            float receipt = Field<float>(m, "receiptLen");
            Assert.True(receipt > 0.5f);
            t = Run(m, t, 2.6f);
            // The receipt must keep growing in this later stretch, while the drawer flash shows.
            Assert.True(Field<float>(m, "receiptLen") > receipt);
            Assert.True(Field<float>(m, "drawerFlash") > 0.5f);

            Run(m, t, 1f);
            // State 0 is the idle named in the test, and the receipt is cleared with it.
            Assert.Equal(0, Field<int>(m, "mayaState"));
            Assert.Equal(0f, Field<float>(m, "receiptLen"));
        }
    }
}
