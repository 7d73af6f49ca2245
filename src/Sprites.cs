/*
 * Renders character-map sprites. Each character in a row selects a palette colour and is drawn as
 * a px-sized square at its grid position, optionally mirrored horizontally. The palette is built
 * once on first use and shared by all draws. The static maps below are drawn through it.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DaldeLia.NightCrew
{
    internal static class Sprites
    {
        static Dictionary<char, Color> pal;
        /// <summary>
        /// The dictionary is cached, and later calls return the same instance. Any change a caller
        /// makes to it therefore alters the colours of every later Draw.
        /// </summary>
        public static Dictionary<char, Color> GetPalette()
        {
            if (pal != null) return pal;
            pal = new Dictionary<char, Color>();
            pal['k'] = Color.FromArgb(8, 8, 16);       // outline
            pal['s'] = Color.FromArgb(232, 184, 138);  // skin
            pal['S'] = Color.FromArgb(200, 152, 112);  // skin shade
            pal['h'] = Color.FromArgb(24, 28, 38);     // hair dark
            pal['H'] = Color.FromArgb(64, 40, 24);     // hair chestnut
            pal['u'] = Color.FromArgb(43, 58, 104);    // tracksuit main
            pal['U'] = Color.FromArgb(32, 44, 80);     // tracksuit shade
            pal['p'] = Color.FromArgb(28, 32, 48);     // pants
            pal['d'] = Color.FromArgb(12, 12, 16);     // shoes
            pal['e'] = Color.FromArgb(16, 16, 24);     // eyes
            pal['b'] = Color.FromArgb(168, 118, 62);   // box
            pal['B'] = Color.FromArgb(122, 84, 38);    // box shade
            pal['m'] = Color.FromArgb(216, 208, 184);
            pal['n'] = Color.FromArgb(138, 106, 66);
            pal['w'] = Color.FromArgb(242, 242, 234);  // white
            pal['r'] = Color.FromArgb(255, 80, 64);    // red
            pal['y'] = Color.FromArgb(255, 200, 80);   // gold
            return pal;
        }

        public static void Draw(Graphics g, string[] map, int cx, int cy, int px)
        {
            // Draws unflipped, with the map's top-left cell at (cx, cy).
            Draw(g, map, cx, cy, px, false);
        }
        public static void Draw(Graphics g, string[] map, int cx, int cy, int px, bool flip)
        {
            var p = GetPalette();
            for (int row = 0; row < map.Length; row++)
            {
                string line = map[row];
                for (int col = 0; col < line.Length; col++)
                {
                    // Flipping reads each row from its end, so the content is mirrored while
                    // screen columns stay the same. Each row mirrors around its own length.
                    char ch = flip ? line[line.Length - 1 - col] : line[col];
                    // Dots and spaces are transparent. Characters missing from the palette are
                    // skipped as well, so they raise no error.
                    if (ch == '.' || ch == ' ') continue;
                    Color c;
                    if (!p.TryGetValue(ch, out c)) continue;
                    // The cell's screen position is the origin plus the column times px. For
                    // example, with px 4 and cx 10, column 3 fills x 22 to 25.
                    using (var b = new SolidBrush(c))
                        g.FillRectangle(b, cx + col * px, cy + row * px, px, px);
                }
            }
        }

        // Maps are 10 rows x 10 cols.
        public static readonly string[] PipBody = new[] {
            "...kkkk...",
            "..khhhhk..",
            "..khsshk..",
            "..ksesek..",
            "...kSSk...",
            "...kuuk...",
            "..kuuuk...",
            "..kUUUk...",
            ".kkuukku..",
            ".kskuuksk.",
        };
        /// <summary>
        /// Uses the same 10x10 grid as PipBody. Drawn at the same origin, it lines up cell for
        /// cell, with extra 's' cells in the outer columns of the upper rows.
        /// </summary>
        public static readonly string[] PipStock = new[] {
            "s..kkkk..s",
            "sk.khhhk.s",
            ".skhsshk..",
            ".sksesek..",
            "..skSSks..",
            "...kuuk...",
            "..kuuuk...",
            "..kUUUk...",
            "..kuuuuk..",
            "...kuuk...",
        };

        /// <summary>
        /// Identical to PipBody except that the hair cells use 'H' instead of 'h'.
        /// </summary>
        public static readonly string[] MayaBody = new[] {
            "...kkkk...",
            "..kHHHHk..",
            "..kHssHk..",
            "..ksesek..",
            "...kSSk...",
            "...kuuk...",
            "..kuuuk...",
            "..kUUUk...",
            ".kkuukku..",
            ".kskuuksk.",
        };
        /// <summary>
        /// Matches MayaBody in its top six rows. The bottom four rows differ and add 's' and 'w'
        /// cells.
        /// </summary>
        public static readonly string[] MayaBag = new[] {
            "...kkkk...",
            "..kHHHHk..",
            "..kHssHk..",
            "..ksesek..",
            "...kSSk...",
            "...kuuk...",
            "..skuuks..",
            "..sskkss..",
            "...kwwk...",
            "...kwwk...",
        };
    }
}
