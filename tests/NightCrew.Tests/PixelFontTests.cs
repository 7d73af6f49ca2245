/*
 * Renders single glyphs into a tiny bitmap to check that the pixel font keeps letters
 * distinguishable.
 */
using System.Drawing;
using Xunit;

namespace DaldeLia.NightCrew.Tests
{
    public class PixelFontTests
    {
        /// <summary>
        /// Returns the 3x5 cell at scale 1 as 15 characters row by row, with # where red is above
        /// zero.
        /// </summary>
        static string Drawn(string text)
        {
            using (var bmp = new Bitmap(3, 5))
            using (var g = Graphics.FromImage(bmp))
            {
                PixelFont.Draw(g, text, 0, 0, 1, Color.White);
                string cells = "";
                for (int y = 0; y < 5; y++)
                    for (int x = 0; x < 3; x++)
                        cells += bmp.GetPixel(x, y).R > 0 ? '#' : '.';
                return cells;
            }
        }

        [Fact]
        public void SignLettersNAndMAreDrawnApart()
        {
            Assert.NotEqual(Drawn("M"), Drawn("N"));
        }
    }
}
