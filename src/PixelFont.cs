/*
 * Draws text as filled squares using a small 3x5 bitmap font. The glyph table is built on first
 * use and then cached. Draw upper-cases the text and fills one px-sized square for each '#' cell.
 * It advances four cells per character, and Width predicts that same advance.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DaldeLia.NightCrew
{
    internal static class PixelFont
    {
        static Dictionary<char, string[]> glyphs;

        static Dictionary<char, string[]> Glyphs()
        {
            // The table is built only once; later calls return the cached dictionary.
            if (glyphs != null) return glyphs;
            glyphs = new Dictionary<char, string[]>();
            glyphs['A'] = new[] { ".#.", "#.#", "###", "#.#", "#.#" };
            glyphs['C'] = new[] { ".##", "#..", "#..", "#..", ".##" };
            glyphs['E'] = new[] { "###", "#..", "##.", "#..", "###" };
            glyphs['I'] = new[] { "###", ".#.", ".#.", ".#.", "###" };
            glyphs['K'] = new[] { "#.#", "#.#", "##.", "#.#", "#.#" };
            glyphs['M'] = new[] { "#.#", "###", "###", "#.#", "#.#" };
            glyphs['N'] = new[] { "#.#", "###", "###", "###", "#.#" };
            glyphs['O'] = new[] { ".#.", "#.#", "#.#", "#.#", ".#." };
            glyphs['R'] = new[] { "##.", "#.#", "##.", "#.#", "#.#" };
            glyphs['T'] = new[] { "###", ".#.", ".#.", ".#.", ".#." };
            glyphs['X'] = new[] { "#.#", "#.#", ".#.", "#.#", "#.#" };
            glyphs[' '] = new[] { "...", "...", "...", "...", "..." };
            return glyphs;
        }

        public static void Draw(Graphics g, string text, int cx, int cy, int px, Color color)
        {
            var font = Glyphs();
            int x = cx;
            using (var b = new SolidBrush(color))
            {
                string t = text.ToUpperInvariant();
                for (int i = 0; i < t.Length; i++)
                {
                    char ch = t[i];
                    string[] gl;
                    // Characters without a glyph still take a full advance. They leave a gap
                    // rather than shifting the letters after them.
                    if (!font.TryGetValue(ch, out gl)) { x += 4 * px; continue; }
                    for (int row = 0; row < 5; row++)
                        for (int col = 0; col < 3; col++)
                            if (gl[row][col] == '#')
                                g.FillRectangle(b, x + col * px, cy + row * px, px, px);
                    x += 4 * px;
                }
            }
        }
        /// <summary>
        /// Each character takes 4 px, one of which is a gap; the trailing gap is dropped. For
        /// example, "ABC" at px 2 gives 3*4*2-2 = 22. An empty string gives -px.
        /// </summary>
        public static int Width(string text, int px) { return text.Length * 4 * px - px; }
    }
}
