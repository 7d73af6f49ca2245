/*
 * Stateless drawing helpers over System.Drawing: colour blending and clamping, a radial fade to
 * transparent, an edge-darkening vignette and vertical gradient fills. Each call creates and
 * disposes its own path and brush.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DaldeLia.NightCrew
{
    internal static class GraphicsEffects
    {
        /// <summary>
        /// Clamps t to 0..1 and blends each RGB channel linearly. Alpha is not carried over, so the
        /// result is always opaque. For example, black to white at t = 0.5 gives 127 per channel,
        /// because 127.5 is truncated.
        /// </summary>
        public static Color Lerp(Color a, Color b, float t)
        {
            if (t < 0f) t = 0f; if (t > 1f) t = 1f;
            return Color.FromArgb(
                (int)(a.R + (b.R - a.R) * t),
                (int)(a.G + (b.G - a.G) * t),
                (int)(a.B + (b.B - a.B) * t));
        }
        public static Color WithAlpha(Color c, int alpha)
        {
            if (alpha < 0) alpha = 0; if (alpha > 255) alpha = 255;
            return Color.FromArgb(alpha, c.R, c.G, c.B);
        }
        public static void SoftBlob(Graphics g, float cx, float cy, float radius, Color color, int alpha)
        {
            using (var p = new GraphicsPath())
            {
                p.AddEllipse(cx - radius, cy - radius, radius * 2f, radius * 2f);
                using (var pgb = new PathGradientBrush(p))
                {
                    pgb.CenterColor = WithAlpha(color, alpha);
                    // A single surround colour with zero alpha makes the blob fade from the given
                    // alpha at its centre to fully transparent at its rim.
                    pgb.SurroundColors = new Color[] { WithAlpha(color, 0) };
                    g.FillEllipse(pgb, cx - radius, cy - radius, radius * 2f, radius * 2f);
                }
            }
        }
        public static void Vignette(Graphics g, int w, int h, int strength)
        {
            using (var p = new GraphicsPath())
            {
                // The ellipse is twice the target size and centred on it, so every corner of the w
                // by h rectangle stays inside the gradient. Strength must be 0..255, since
                // Color.FromArgb rejects other alpha values.
                p.AddEllipse(-w / 2, -h / 2, w * 2, h * 2);
                using (var pgb = new PathGradientBrush(p))
                {
                    pgb.CenterColor = Color.FromArgb(0, 0, 0, 0);
                    pgb.SurroundColors = new Color[] { Color.FromArgb(strength, 0, 0, 0) };
                    g.FillRectangle(pgb, 0, 0, w, h);
                }
            }
        }
        public static void FillVGradient(Graphics g, int w, int h, Color top, Color bottom)
        {
            FillVGradientRect(g, 0, 0, w, h, top, bottom);
        }
        public static void FillVGradientRect(Graphics g, int x, int y, int w, int h, Color top, Color bottom)
        {
            using (var b = new LinearGradientBrush(new Rectangle(x, y, w, h), top, bottom, LinearGradientMode.Vertical))
                g.FillRectangle(b, x, y, w, h);
        }
    }
}
