/*
 * Animates and paints a night-time shop scene on a fixed 320x180 logical canvas, scaled by a whole
 * number and centred on the target surface. Init seeds all state: random shelf stock, flicker and
 * event deadlines, dust motes and stars. Update advances timers and two small state machines from
 * the elapsed and absolute times it is given, and Draw repaints everything back to front from that
 * state. Pip patrols, restocks gaps on the lowest shelf and mops spills, while Maya periodically
 * bags an order at the register. Init must run before Update or Draw, because it sets the scale
 * and offsets that every draw helper uses.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DaldeLia.NightCrew
{
    internal class NightShiftModule : CrewModule
    {
        /// <summary>
        /// Logical canvas size, shelf units, shelves per unit and slots per shelf; the stock arrays
        /// are sized from these, and shelf index 2, the lowest drawn (shelfY 124), is the only one
        /// Pip restocks.
        /// </summary>
        private const int VW = 320, VH = 180, UNITS = 2, SHELVES = 3, SLOTS = 8;
        /// <summary>
        /// Eight slots at an 11.5 pitch with a 2-pixel inset end at 2 + 7*11.5 + 8.5 = 91, inside
        /// this width.
        /// </summary>
        private const float UNITW = 92f;
        /// <summary>
        /// Values for pipState, matched by the switch in UpdatePip and by the walking test in
        /// DrawPip.
        /// </summary>
        private const int PIP_PATROL = 0, PIP_TOSTOCK = 1, PIP_STOCK = 2, PIP_TOSPILL = 3, PIP_MOP = 4;
        private const int MAYA_IDLE = 0, MAYA_BAG = 1;

        /// <summary>
        /// Motes drift by their velocity per second and their phase drives their alpha; stars stay
        /// fixed and their phase only offsets the twinkle.
        /// </summary>
        private struct Mote { public float x, y, velocityX, velocityY, phase; }
        private struct Star { public float x, y, phase; }

        /// <summary>
        /// Centre x of the three ceiling fixtures; flickT holds the seconds left in a flicker burst
        /// (0 when steady), nextFlick holds the absolute time of the next burst, and bright scales
        /// that fixture's alphas, all indexed in parallel with fixX.
        /// </summary>
        private readonly float[] fixX = new float[] { 66f, 160f, 254f };
        private float[] flickT = new float[3], nextFlick = new float[3];
        private float[] bright = new float[] { 1, 1, 1 };

        /// <summary>
        /// Left edge of each shelf unit and top of each shelf board; FindGap and FillNear both
        /// derive a slot's centre as unitX + slot*11.5 + 5.75.
        /// </summary>
        private readonly float[] unitX = new float[] { 12f, 112f };
        private readonly float[] shelfY = new float[] { 84f, 104f, 124f };
        /// <summary>
        /// Stock flag and colour per slot; the colour is only drawn while the slot is filled and is
        /// replaced whenever FillNear refills it.
        /// </summary>
        private bool[,,] filled = new bool[UNITS, SHELVES, SLOTS];
        private Color[,,] prodCol = new Color[UNITS, SHELVES, SLOTS];
        private static readonly Color[] ProdPalette = new Color[]
        {
            Color.FromArgb(192,57,43), Color.FromArgb(31,138,138), Color.FromArgb(217,164,65),
            Color.FromArgb(63,158,77), Color.FromArgb(58,106,216), Color.FromArgb(212,105,58),
            Color.FromArgb(138,74,216), Color.FromArgb(216,207,168)
        };

        /// <summary>
        /// s is screen pixels per logical pixel and ox, oy place the canvas' top-left corner; fanA
        /// is the blade angle in radians and grows without wrapping.
        /// </summary>
        private int s; private float ox, oy;
        private float time; private float fanA;

        private int pipState;           // 0 patrol 1 to stock 2 stocking 3 to spill 4 mopping
        /// <summary>
        /// pipDir is +1 or -1; it gives both the walking direction and the sprite flip.
        /// </summary>
        private float pipDir = 1f, pipX;
        private float pipT;             // state timer
        private float walkPhase;
        /// <summary>
        /// The box is drawn only during patrol and walking to stock; it is hidden while heading to
        /// a spill and restored when mopping or stocking ends.
        /// </summary>
        private bool carryBox = true;
        private float stockTargetX;
        private float stockT;

        private int mayaState;          // 0 idle 1 bagging
        /// <summary>
        /// mayaT counts seconds into bagging, nextBag is the absolute start time of the next
        /// bagging, receiptLen is the paper length in logical pixels, and drawerFlash fades from 1
        /// to 0.
        /// </summary>
        private float mayaT, nextBag;
        private float receiptLen;
        private float drawerFlash;

        private float bobPhase;

        private bool spillActive;
        /// <summary>
        /// spillR shrinks to 0 while Pip mops; nextSpill is an absolute time compared against the
        /// time passed to Update.
        /// </summary>
        private float spillX, spillR; private float nextSpill;

        private Mote[] motes = new Mote[22];
        private Star[] stars = new Star[40];

        public override string Name { get { return "Night Shift"; } }

        public override void Init(int w, int h, Random rng)
        {
            base.Init(w, h, rng);
            // Integer scale keeps every logical pixel the same size on screen; 1920x1080 gives
            // min(6, 6) = 6. The floor of 1 applies even when the screen is smaller than 320x180.
            s = Math.Max(1, Math.Min(w / VW, h / VH));
            // Centring offset. At 1366x768, s = min(4, 4) = 4, so ox = (1366 - 1280)/2 = 43 and oy
            // = (768 - 720)/2 = 24.
            ox = (w - VW * s) / 2f;
            oy = (h - VH * s) / 2f;
            time = 0f;
            for (int i = 0; i < 3; i++)
            {
                flickT[i] = 0f;
                // The first flicker of each fixture lands 9 to 25 seconds into the scene's time.
                nextFlick[i] = 9f + (float)rng.NextDouble() * 16f;
                bright[i] = 1f;
            }
            fanA = 0f;
            for (int u = 0; u < UNITS; u++)
                for (int sh = 0; sh < SHELVES; sh++)
                    for (int sl = 0; sl < SLOTS; sl++)
                    {
                        // Each slot starts filled with probability 0.82, so on average about 9 of
                        // the 48 slots begin empty.
                        filled[u, sh, sl] = rng.NextDouble() < 0.82;
                        prodCol[u, sh, sl] = ProdPalette[rng.Next(ProdPalette.Length)];
                    }

            pipState = PIP_PATROL;
            pipX = 40f;
            pipDir = 1f;
            pipT = 0f;
            walkPhase = 0f;
            mayaState = MAYA_IDLE;
            mayaT = 0f;
            // Bagging first starts 8 to 18 seconds in and the first spill 25 to 55 seconds in.
            nextBag = 8f + (float)rng.NextDouble() * 10f;
            receiptLen = 0f;
            drawerFlash = 0f;
            bobPhase = 0f;
            spillActive = false;
            nextSpill = 25f + (float)rng.NextDouble() * 30f;

            for (int i = 0; i < motes.Length; i++)
            {
                // Motes cover the full width at y 20 to 150, moving -1.5 to 1.5 px/s across and -1
                // to 1 px/s down, with a phase over about one sine period.
                motes[i].x = (float)(rng.NextDouble() * VW);
                motes[i].y = (float)(20.0 + rng.NextDouble() * 130.0);
                motes[i].velocityX = (float)((rng.NextDouble() - 0.5) * 3.0);
                motes[i].velocityY = (float)((rng.NextDouble() - 0.5) * 2.0);
                motes[i].phase = (float)(rng.NextDouble() * 6.28);
            }
            for (int i = 0; i < stars.Length; i++)
            {
                // two clusters behind the windows
                int cl = rng.Next(2);
                // Cluster 0 spans x 20 to 68 and cluster 1 x 84 to 132, with y 38 to 60, which
                // keeps every star inside the dark panes drawn at x 18 to 70 and 82 to 134, y 36
                // to 62.
                stars[i].x = (cl == 0 ? 20 : 84) + (float)(rng.NextDouble() * 48.0);
                stars[i].y = 38f + (float)(rng.NextDouble() * 22.0);
                stars[i].phase = (float)(rng.NextDouble() * 6.28);
            }
        }

        /// <summary>
        /// Places a full-size spill at x 120 and sends Pip toward it from any state; nextSpill is
        /// untouched, and the timed spawn stays blocked while this spill is active.
        /// </summary>
        public void ForceSpill()
        {
            spillActive = true;
            spillX = 120f;
            spillR = 7f;
            pipState = PIP_TOSPILL; // walk to it on next update
        }

        /// <summary>
        /// Starts bagging at once; receiptLen is recomputed from mayaT on the next update.
        /// </summary>
        public void ForceBag()
        {
            mayaState = MAYA_BAG;
            mayaT = 0f;
        }

        /// <summary>
        /// Jumps Pip to x 60 in the stocking pose for 3.4 seconds. FillNear(60) can reach unit 0's
        /// slot centres 52.25 and 63.75, both within 14, but not 40.75 or 75.25.
        /// </summary>
        public void ForceStock()
        {
            stockTargetX = 60f;
            pipX = 60f;
            pipState = PIP_STOCK;
            pipT = 0f;
        }

        /// <summary>
        /// time_ is absolute scene time, and every deadline field is compared against it; dt only
        /// drives motion and countdowns.
        /// </summary>
        public override void Update(float dt, float time_)
        {
            time = time_;
            // flicker
            for (int i = 0; i < 3; i++)
            {
                if (flickT[i] > 0f)
                {
                    flickT[i] -= dt;
                    // t is the time elapsed in the 0.7 s burst; |sin(43t)| repeats every pi/43,
                    // about 0.073 s, giving roughly ten dips with brightness between 0.45 and 1,
                    // then exactly 1 once the burst ends.
                    float t = 0.7f - flickT[i];
                    bright[i] = 0.45f + 0.55f * Math.Abs((float)Math.Sin(t * 43f));
                    if (flickT[i] <= 0f) bright[i] = 1f;
                }
                else if (time > nextFlick[i])
                {
                    flickT[i] = 0.7f;
                    // The next burst is scheduled 9 to 25 seconds after this one starts.
                    nextFlick[i] = time + 9f + (float)RandomSource.NextDouble() * 16f;
                }
            }
            // 2.4 rad/s is about one turn every 2.6 seconds.
            fanA += dt * 2.4f;

            for (int i = 0; i < motes.Length; i++)
            {
                motes[i].x += motes[i].velocityX * dt;
                motes[i].y += motes[i].velocityY * dt;
                motes[i].phase += dt * 1.7f;
                // Wrap horizontally across the canvas; vertically a mote leaving past 152 or above
                // 16 reappears at the other band edge.
                if (motes[i].x < 0f) motes[i].x += VW;
                if (motes[i].x > VW) motes[i].x -= VW;
                if (motes[i].y < 16f) motes[i].y = 150f;
                if (motes[i].y > 152f) motes[i].y = 16f;
            }

            // spill spawn
            if (!spillActive && time > nextSpill)
            {
                // Spills appear at x 40 to 190, inside Pip's patrol range of 24 to 196; the
                // spillActive guard means spills never stack.
                spillActive = true;
                spillX = 40f + (float)RandomSource.NextDouble() * 150f;
                spillR = 7f;
                nextSpill = time + 50f + (float)RandomSource.NextDouble() * 55f;
            }

            // drawerFlash decays after UpdateMaya, so it stays near 1 while bagging pins it and
            // fades in about 0.7 s after that stops; it may dip slightly below 0, which Draw
            // ignores.
            UpdatePip(dt);
            UpdateMaya(dt);

            if (drawerFlash > 0f) drawerFlash -= dt * 1.4f;
        }

        /// <summary>
        /// A spill overrides patrol and walking to stock at once, while stocking first runs to its
        /// end; mopping always returns to patrol.
        /// </summary>
        private void UpdatePip(float dt)
        {
            switch (pipState)
            {
                case PIP_PATROL:
                    // Walks at 26 px/s and bounces between x 24 and 196.
                    pipX += pipDir * 26f * dt;
                    walkPhase += dt * 9f;
                    if (pipX < 24f) { pipX = 24f; pipDir = 1f; }
                    if (pipX > 196f) { pipX = 196f; pipDir = -1f; }
                    // The chance per frame scales with dt, so stocking starts on average about
                    // once every 4 seconds whatever the frame rate; at 60 fps the chance is about
                    // 0.004 per frame.
                    if (RandomSource.NextDouble() < dt * 0.25f)
                    {
                        float gx;
                        if (FindGap(out gx)) { stockTargetX = gx; pipState = PIP_TOSTOCK; }
                    }
                    if (spillActive) pipState = PIP_TOSPILL;
                    break;
                case PIP_TOSTOCK:
                {
                    float dx = stockTargetX - pipX;
                    // Direction comes from the distance before stepping. At 60 fps a step is about
                    // 0.43 px, well inside the 4-pixel arrival window.
                    pipDir = dx >= 0 ? 1 : -1;
                    pipX += pipDir * 26f * dt;
                    walkPhase += dt * 9f;
                    // The spill test comes after arrival, so a spill wins even on the frame Pip
                    // reaches the shelf.
                    if (Math.Abs(dx) < 2f) { pipState = PIP_STOCK; pipT = 0f; stockT = 0f; }
                    if (spillActive) pipState = PIP_TOSPILL;
                    break;
                }
                case PIP_STOCK:
                    pipT += dt;
                    stockT += dt;
                    // Fills at most one nearby empty slot every 0.8 s, about four over the
                    // 3.4-second stint, and nothing if none is empty near the target.
                    if (stockT > 0.8f) { FillNear(stockTargetX); stockT = 0f; }
                    if (pipT > 3.4f) { pipState = PIP_PATROL; carryBox = true; if (spillActive) pipState = PIP_TOSPILL; }
                    break;
                case PIP_TOSPILL:
                {
                    float dx = spillX - pipX;
                    pipDir = dx >= 0 ? 1 : -1;
                    // Pip hurries to a spill 15% faster, at 29.9 px/s, and arrival counts within 3
                    // px.
                    pipX += pipDir * 26f * 1.15f * dt;
                    walkPhase += dt * 10f;
                    carryBox = false;
                    if (Math.Abs(dx) < 3f) { pipState = PIP_MOP; pipT = 0f; }
                    break;
                }
                case PIP_MOP:
                    pipT += dt;
                    walkPhase += dt * 3f;
                    // The puddle shrinks linearly from radius 7 to 0 over 3.2 s, for example 3.5
                    // at pipT 1.6.
                    spillR = Math.Max(0f, 7f * (1f - pipT / 3.2f));
                    if (pipT > 3.2f) { spillActive = false; spillR = 0f; pipState = PIP_PATROL; carryBox = true; }
                    break;
            }
        }

        /// <summary>
        /// Samples up to 12 random slots on the lowest shelf and returns the centre of the first
        /// empty one, for example unit 1, slot 3: 112 + 34.5 + 5.75 = 152.25. If all samples are
        /// filled, it empties up to four slots (two draws per unit, which may repeat) and returns
        /// false, so a later patrol roll finds them.
        /// </summary>
        private bool FindGap(out float gx)
        {
            gx = 0f;
            int tries = 0;
            while (tries < 12)
            {
                int u = RandomSource.Next(UNITS);
                int sl = RandomSource.Next(SLOTS);
                if (!filled[u, 2, sl])
                {
                    gx = unitX[u] + sl * 11.5f + 5.75f;
                    return true;
                }
                tries++;
            }
            // open gaps on the lowest shelf by clearing two random slots per unit
            for (int u = 0; u < UNITS; u++)
                for (int k = 0; k < 2; k++)
                    filled[u, 2, RandomSource.Next(SLOTS)] = false;
            return false;
        }

        /// <summary>
        /// Scans unit by unit, then slot by slot, and fills the first empty lowest-shelf slot whose
        /// centre lies within 14 px of gx with a fresh random colour. The 14 px reach exceeds the
        /// 11.5 pitch, so neighbours on both sides qualify; at most one slot is filled per call.
        /// </summary>
        private void FillNear(float gx)
        {
            for (int u = 0; u < UNITS; u++)
                for (int sl = 0; sl < SLOTS; sl++)
                {
                    float cx = unitX[u] + sl * 11.5f + 5.75f;
                    if (!filled[u, 2, sl] && Math.Abs(cx - gx) < 14f)
                    {
                        filled[u, 2, sl] = true;
                        prodCol[u, 2, sl] = ProdPalette[RandomSource.Next(ProdPalette.Length)];
                        return;
                    }
                }
        }

        /// <summary>
        /// Bagging timeline: the receipt grows at 3.4 px/s and caps at 11 after about 3.2 s, the
        /// drawer flash is held at 1 from 4.2 to 5.2 s, then Maya idles again for 16 to 32 s. The
        /// start frame only resets, so mayaT begins advancing on the next update.
        /// </summary>
        private void UpdateMaya(float dt)
        {
            bobPhase += dt * 2.1f;
            if (mayaState == MAYA_IDLE && time > nextBag)
            {
                mayaState = MAYA_BAG;
                mayaT = 0f;
                receiptLen = 0f;
            }
            else if (mayaState == MAYA_BAG)
            {
                mayaT += dt;
                receiptLen = Math.Min(11f, mayaT * 3.4f);
                if (mayaT > 4.2f) drawerFlash = 1f;
                if (mayaT > 5.2f)
                {
                    mayaState = MAYA_IDLE;
                    nextBag = time + 16f + (float)RandomSource.NextDouble() * 16f;
                    receiptLen = 0f;
                }
            }
        }

        // ---------------------------------------------------------------- draw helpers

        private int X(float c) { return (int)(ox + c * s); }
        /// <summary>
        /// X and Y scale a logical coordinate, add the offset and truncate; with s = 4 and oy = 24,
        /// logical y 144 maps to 24 + 576 = 600.
        /// </summary>
        private int Y(float c) { return (int)(oy + c * s); }
        /// <summary>
        /// Sizes round up, so a fractional width such as 8.5 gives 9 at s = 1 and 51 at s = 6, and
        /// any positive size covers at least one pixel.
        /// </summary>
        private int CS(float c) { return (int)Math.Ceiling(c * s); }
        /// <summary>
        /// Position truncates while size rounds up, so neighbouring logical rectangles overlap
        /// instead of leaving seams.
        /// </summary>
        private void R(Graphics g, Brush br, float cx, float cy, float cw, float ch)
        {
            g.FillRectangle(br, X(cx), Y(cy), CS(cw), CS(ch));
        }

        public override void Draw(Graphics g)
        {
            // Painting runs back to front; each layer covers what came before, so reordering the
            // calls changes what hides what.
            g.Clear(Color.Black);
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            var pal = Sprites.GetPalette();

            using (var darkBand = new SolidBrush(Color.FromArgb(10, 13, 24)))
            using (var mid = new SolidBrush(Color.FromArgb(12, 16, 32)))
            using (var floor = new SolidBrush(Color.FromArgb(16, 22, 42)))
            {
                // Bands: solid from 0 to 26, a vertical gradient from 26 to 78, and floor from 142
                // down. The 20x3 checker of 16x13 tiles, drawn where (c + r) is even, fills the
                // floor's full 320 width and 39 rows.
                R(g, darkBand, 0, 0, VW, 26);
                GraphicsEffects.FillVGradientRect(g, X(0), Y(26), CS(VW), CS(52), Color.FromArgb(20, 27, 50), Color.FromArgb(13, 18, 38));
                R(g, mid, 0, 142, VW, 38);
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 20; c++)
                        if ((c + r) % 2 == 0)
                            R(g, floor, c * 16, 142 + r * 13, 16, 13);
            }

            DrawWindows(g);
            DrawSigns(g, pal);
            DrawFixtures(g);
            DrawFan(g);
            DrawMotes(g);
            DrawShelves(g, pal);
            if (spillActive) DrawSpill(g, pal);
            DrawPip(g, pal);
            DrawMayaAndRegister(g, pal);

            // The vignette runs last so it darkens every layer, including the characters.
            GraphicsEffects.Vignette(g, Width, Height, 90);
        }

        private void DrawWindows(Graphics g)
        {
            using (var frame = new SolidBrush(Color.FromArgb(35, 44, 72)))
            using (var dark = new SolidBrush(Color.FromArgb(5, 8, 26)))
            using (var moon = new SolidBrush(Color.FromArgb(244, 241, 222)))
            using (var shade = new SolidBrush(Color.FromArgb(210, 206, 188)))
            {
                float[] wx = new float[] { 16f, 80f };
                for (int i = 0; i < 2; i++)
                {
                    // Two 56x30 frames with panes inset by 2; the mullions at 43 and 107 sit at
                    // each frame's centre, 16 + 28 and 80 + 28, less 1.
                    R(g, frame, wx[i], 34f, 56f, 30f);
                    R(g, dark, wx[i] + 2, 36f, 52f, 26f);
                }
                R(g, frame, 43, 36, 2, 26);
                R(g, frame, 107, 36, 2, 26);
                // stars
                for (int i = 0; i < stars.Length; i++)
                {
                    var st = stars[i];
                    // Star alpha swings between 20 and 160.
                    int bri = 90 + (int)(70.0 * Math.Sin(time * 1.3f + st.phase));
                    using (var sb = new SolidBrush(Color.FromArgb(bri, 200, 210, 255)))
                        R(g, sb, st.x, st.y, 1, 1);
                }
                // moon
                g.FillEllipse(moon, X(30f), Y(42f), CS(12f), CS(12f));
                // The 12-pixel moon spans x 30 to 42 and y 42 to 54, inside the left pane, and the
                // two small shade discs are drawn over it.
                g.FillEllipse(shade, X(33f), Y(45f), CS(3f), CS(3f));
                g.FillEllipse(shade, X(37f), Y(48f), CS(2f), CS(2f));
            }
        }

        private void DrawSigns(Graphics g, Dictionary<char, Color> pal)
        {
            // shop sign, warm palette
            GraphicsEffects.SoftBlob(g, X(198f), Y(43f), 40 * s, Color.FromArgb(255, 217, 160), 22);
            using (var panel = new SolidBrush(Color.FromArgb(10, 14, 32)))
            using (var edge = new SolidBrush(Color.FromArgb(42, 52, 84)))
            {
                R(g, edge, 147f, 33f, 102f, 20f);
                R(g, panel, 148f, 34f, 100f, 18f);
            }
            // The text is drawn at twice the scene scale.
            PixelFont.Draw(g, "CORNER MARKET", X(151f), Y(38f), 2 * s, Color.FromArgb(255, 217, 160));

            // wall clock, real time, hands at centre
            DateTime now = DateTime.Now;
            using (var face = new SolidBrush(Color.FromArgb(232, 228, 216)))
            using (var rim = new Pen(Color.FromArgb(58, 63, 85), s))
            using (var hr = new Pen(Color.FromArgb(20, 20, 30), Math.Max(1, s / 2)))
            using (var sec = new Pen(Color.FromArgb(200, 60, 50), Math.Max(1, s / 3)))
            {
                int cx = X(272f), cy = Y(44f), rad = CS(10f);
                g.FillEllipse(face, cx - rad, cy - rad, rad * 2, rad * 2);
                g.DrawEllipse(rim, cx - rad, cy - rad, rad * 2, rad * 2);
                // Angles are in radians with about pi/2 subtracted so that zero points up, since
                // screen y grows downward. At 3:30 the hour angle is 3.5/12 * 6.2831 - 1.5708 =
                // 0.26, just below the 3 o'clock direction.
                double aH = ((now.Hour % 12) + now.Minute / 60.0) / 12.0 * 6.2831 - 1.5708;
                double aM = ((now.Minute + now.Second / 60.0) / 60.0) * 6.2831 - 1.5708;
                double aS = (now.Second / 60.0) * 6.2831 - 1.5708;
                // Hands reach 0.5, 0.8 and 0.85 of the radius; the hour and minute hands share one
                // pen.
                g.DrawLine(hr, cx, cy, cx + (int)(Math.Cos(aH) * rad * 0.5), cy + (int)(Math.Sin(aH) * rad * 0.5));
                g.DrawLine(hr, cx, cy, cx + (int)(Math.Cos(aM) * rad * 0.8), cy + (int)(Math.Sin(aM) * rad * 0.8));
                g.DrawLine(sec, cx, cy, cx + (int)(Math.Cos(aS) * rad * 0.85), cy + (int)(Math.Sin(aS) * rad * 0.85));
            }

            // exit sign
            int exitA = 34 + (int)(10.0 * Math.Sin(time * 2.2f));
            GraphicsEffects.SoftBlob(g, X(301f), Y(38f), 16 * s, Color.FromArgb(255, 80, 64), exitA);
            using (var exitBg = new SolidBrush(Color.FromArgb(90, 15, 12)))
                R(g, exitBg, 288f, 32f, 26f, 12f);
            PixelFont.Draw(g, "EXIT", X(293f), Y(35f), s, Color.FromArgb(255, 80, 64));
        }

        private void DrawFixtures(Graphics g)
        {
            using (var fix = new SolidBrush(Color.FromArgb(26, 33, 56)))
            {
                for (int f = 0; f < 3; f++)
                {
                    float cx = fixX[f];
                    // sparse light wedge
                    int la = (int)(15 * bright[f]);
                    if (la > 0)
                    {
                        var pts = new Point[]
                        {
                            new Point(X(cx - 14f), Y(13f)), new Point(X(cx + 14f), Y(13f)),
                            new Point(X(cx + 42f), Y(150f)), new Point(X(cx - 42f), Y(150f))
                        };
                        using (var wash = new SolidBrush(Color.FromArgb(la, 207, 232, 255)))
                            g.FillPolygon(wash, pts);
                    }
                    R(g, fix, cx - 18f, 8f, 36f, 5f);
                    // Tube alpha drops to about 105 at the flicker's darkest point and returns to
                    // 235 when steady.
                    int glo = (int)(235 * bright[f]);
                    using (var glow = new SolidBrush(Color.FromArgb(glo, 220, 239, 255)))
                        R(g, glow, cx - 16f, 9f, 32f, 2f);
                    GraphicsEffects.SoftBlob(g, X(cx), Y(11f), 22 * s, Color.FromArgb(207, 232, 255), (int)(26 * bright[f]));
                }
            }
        }

        private void DrawFan(Graphics g)
        {
            using (var metal = new SolidBrush(Color.FromArgb(30, 36, 58)))
            using (var blade = new Pen(Color.FromArgb(52, 60, 88), Math.Max(2, s)))
            {
                R(g, metal, 108f, 12f, 4f, 5f);
                int cx = X(110f), cy = Y(19f);
                for (int i = 0; i < 3; i++)
                {
                    // Blades are 2.094 rad (about 120 degrees) apart; the 11 by 3.4 radii flatten
                    // their sweep into an ellipse.
                    float a = fanA + i * 2.094f;
                    g.DrawLine(blade, cx, cy, cx + (int)(Math.Cos(a) * 11.0 * s), cy + (int)(Math.Sin(a) * 3.4 * s));
                }
                g.FillEllipse(metal, cx - s, cy - s, s * 2, s * 2);
            }
        }

        private void DrawMotes(Graphics g)
        {
            foreach (var m in motes)
            {
                // Mote alpha runs from 2 to 50, and motes near the trough, below 4, are skipped.
                int a = 26 + (int)(24.0 * Math.Sin(m.phase));
                if (a < 4) continue;
                using (var b = new SolidBrush(Color.FromArgb(a, 207, 232, 255)))
                    R(g, b, m.x, m.y, 1, 1);
            }
        }

        private void DrawShelves(Graphics g, Dictionary<char, Color> pal)
        {
            using (var inner = new SolidBrush(Color.FromArgb(18, 16, 30)))
            using (var wood = new SolidBrush(Color.FromArgb(74, 58, 38)))
            using (var woodDark = new SolidBrush(Color.FromArgb(52, 40, 26)))
            using (var post = new SolidBrush(Color.FromArgb(44, 53, 80)))
            using (var light = new SolidBrush(Color.FromArgb(200, 200, 190)))
            {
                for (int u = 0; u < UNITS; u++)
                {
                    float ux = unitX[u];
                    // Each unit gets its back panel first, then per shelf its products followed by
                    // the board, and finally the posts, so boards cover product bottoms and posts
                    // cover board ends.
                    R(g, inner, ux, 78f, UNITW, 66f);
                    for (int sh = 0; sh < SHELVES; sh++)
                    {
                        // products first
                        for (int sl = 0; sl < SLOTS; sl++)
                        {
                            if (!filled[u, sh, sl]) continue;
                            // Products stand on the board: each box is 10 tall ending at the board
                            // top, with a 3-pixel translucent shadow over its base.
                            float px = ux + 2f + sl * 11.5f;
                            using (var pb = new SolidBrush(prodCol[u, sh, sl]))
                                R(g, pb, px, shelfY[sh] - 10f, 8.5f, 10f);
                            using (var shadow = new SolidBrush(Color.FromArgb(0,0,0,70)))
                                R(g, shadow, px, shelfY[sh] - 3f, 8.5f, 3f);
                        }
                        R(g, wood, ux, shelfY[sh], UNITW, 3f);
                        R(g, woodDark, ux, shelfY[sh] + 2, UNITW, 1f);
                        R(g, light, ux + 2, shelfY[sh] + 1, 88f, 1f);
                    }
                    // The posts sit just outside the unit, at ux - 2 and ux + 91.
                    R(g, post, ux - 2f, 78f, 3f, 66f);
                    R(g, post, ux + UNITW - 1f, 78f, 3f, 66f);
                }
            }
        }

        private void DrawSpill(Graphics g, Dictionary<char, Color> pal)
        {
            // Skips the puddle while it is too small to show; this is checked against the radius
            // that UpdatePip shrinks.
            if (spillR <= 0.2f) return;
            // The ellipse is stretched flat: at radius 7 it is 23.8 wide and 7.7 tall, centred on
            // y 160.
            float rx = spillR * 1.7f, ry = spillR * 0.55f;
            using (var path = new GraphicsPath())
            {
                // The path and the fill use the same rectangle, so the gradient's centre matches
                // the drawn ellipse.
                path.AddEllipse(X(spillX - rx), Y(160f - ry), CS(rx * 2f), CS(ry * 2f));
                using (var pgb = new PathGradientBrush(path))
                {
                    pgb.CenterColor = Color.FromArgb(150, 90, 150, 200);
                    pgb.SurroundColors = new Color[] { Color.FromArgb(40, 90, 150, 200) };
                    g.FillEllipse(pgb, X(spillX - rx), Y(160f - ry), CS(rx * 2f), CS(ry * 2f));
                }
            }
            // wet floor sign
            float sx = spillX + 17f;
            using (var triBrush = new SolidBrush(pal['y']))
            {
                var tri = new Point[] { new Point(X(sx), Y(148)), new Point(X(sx - 5f), Y(158)), new Point(X(sx + 5f), Y(158)) };
                g.FillPolygon(triBrush, tri);
                R(g, triBrush, sx - 5f, 158, 10, 2);
            }
            using (var kb = new SolidBrush(pal['k']))
            {
                R(g, kb, sx - 0.5f, 150.5f, 1, 3.5f);
                R(g, kb, sx - 0.5f, 155f, 1, 1);
            }
        }

        private void DrawPip(Graphics g, Dictionary<char, Color> pal)
        {
            bool walking = pipState == PIP_PATROL || pipState == PIP_TOSTOCK || pipState == PIP_TOSPILL;
            bool flip = pipDir < 0;
            // Rounding gives a bob of only -1, 0 or 1, and it runs at twice the leg rhythm.
            int bob = walking ? (int)Math.Round(Math.Sin(walkPhase * 2.0) * 1.0) : 0;

            using (var pants = new SolidBrush(pal['p']))
            using (var shoes = new SolidBrush(pal['d']))
            using (var box = new SolidBrush(pal['b']))
            using (var boxShade = new SolidBrush(pal['B']))
            using (var outline = new SolidBrush(pal['k']))
            {
                if (pipState == PIP_STOCK)
                {
                    // The stocking pose uses its own sprite, and the legs are drawn after it so
                    // they stay in front.
                    Sprites.Draw(g, Sprites.PipStock, X(pipX - 5f), Y(144), s, flip);
                    R(g, pants, pipX - 2f, 154, 2, 3);
                    R(g, pants, pipX + 1, 154, 2, 3);
                    R(g, shoes, pipX - 2f, 157, 2, 1);
                    R(g, shoes, pipX + 1, 157, 2, 1);
                }
                else
                {
                    // legs
                    int l = walking && Math.Sin(walkPhase) > 0 ? -1 : 0;
                    int r = walking && Math.Sin(walkPhase) <= 0 ? -1 : 0;
                    R(g, pants, pipX - 2f, 154 + l, 2, 3);
                    R(g, pants, pipX + 1, 154 + r, 2, 3);
                    R(g, shoes, pipX - 2f, 157 + l, 2, 1);
                    R(g, shoes, pipX + 1, 157 + r, 2, 1);
                    Sprites.Draw(g, Sprites.PipBody, X(pipX - 5f), Y(144 + bob), s, flip);
                    if (carryBox && (pipState == PIP_PATROL || pipState == PIP_TOSTOCK))
                    {
                        // The box is carried on the side Pip faces, with a dark outline one
                        // half-pixel larger around it.
                        float bx = flip ? pipX - 9f : pipX + 3f;
                        float by = 147 + bob;
                        R(g, outline, bx - 0.5f, by - 0.5f, 7, 6);
                        R(g, box, bx, by, 6, 5);
                        R(g, boxShade, bx, by + 3, 6, 2);
                    }
                    if (pipState == PIP_MOP && spillActive)
                    {
                        // mop held diagonal toward the spill
                        float hx = pipX + pipDir * 2f;
                        float hy = 149f;
                        using (var handle = new Pen(pal['n'], Math.Max(2, s / 2)))
                            g.DrawLine(handle, X(hx), Y(hy), X(spillX), Y(160));
                        using (var head = new SolidBrush(pal['m']))
                        {
                            R(g, head, spillX - 3, 158, 6, 3);
                            R(g, head, spillX - 2, 157, 4, 1);
                        }
                    }
                }
            }
        }

        private void DrawMayaAndRegister(Graphics g, Dictionary<char, Color> pal)
        {
            int bob = (int)Math.Round(Math.Sin(bobPhase) * 1.0);
            // counter glow
            GraphicsEffects.SoftBlob(g, X(266f), Y(104f), 26 * s, Color.FromArgb(255, 179, 71), 44);

            using (var mayaUniform = new SolidBrush(pal['u']))
            {
                // maya
                var mayaSpr = mayaState == MAYA_BAG ? Sprites.MayaBag : Sprites.MayaBody;
                Sprites.Draw(g, mayaSpr, X(287f), Y(100 + bob), s, false);
                // The top 110 + bob and the height 10 - bob keep the uniform's bottom at y 120
                // whatever the bob.
                R(g, mayaUniform, 289f, 110 + bob, 6, 10 - bob);
            }

            using (var counter = new SolidBrush(Color.FromArgb(42, 32, 48)))
            using (var top = new SolidBrush(Color.FromArgb(74, 58, 82)))
            using (var screen = new SolidBrush(Color.FromArgb(30, 22, 36)))
            using (var screenLit = new SolidBrush(Color.FromArgb(90, 70, 100)))
            using (var machine = new SolidBrush(Color.FromArgb(28, 32, 48)))
            using (var machTop = new SolidBrush(Color.FromArgb(18, 22, 36)))
            {
                R(g, top, 224f, 114f, 88f, 4f);
                R(g, counter, 226f, 118f, 84f, 40f);
                for (int i = 0; i < 3; i++)
                {
                    // The three counter panels sit at x 232, 259 and 286, each with a lit 2-pixel
                    // top edge.
                    R(g, screen, 232 + i * 27, 124f, 22f, 28f);
                    R(g, screenLit, 232 + i * 27, 124f, 22f, 2f);
                }
                R(g, machTop, 248f, 98f, 38f, 20f);
                R(g, machine, 250f, 96f, 34f, 18f);
                // pulsing sign on machine
                int pulse = 215 + (int)(30.0 * Math.Sin(time * 7.3f));
                using (var nb = new SolidBrush(Color.FromArgb(pulse, 255, 179, 71)))
                    R(g, nb, 254f, 99f, 24f, 8f);
                using (var sw = new SolidBrush(Color.FromArgb(120, 90, 40, 255)))
                {
                    R(g, sw, 254f, 103f, 24f, 1f);
                    R(g, sw, 254f, 105f, 24f, 1f);
                }
                R(g, machTop, 252f, 109f, 30f, 4f);

                // receipt
                if (receiptLen > 0.5f)
                {
                    using (var receipt = new SolidBrush(pal['w']))
                        R(g, receipt, 262f, 98f - receiptLen, 8f, receiptLen);
                }

                // drawer + cash flash
                float dy = 124f;
                if (drawerFlash > 0f)
                {
                    GraphicsEffects.SoftBlob(g, X(266f), Y(132f), 20 * s, Color.FromArgb(255, 200, 110), (int)(90 * drawerFlash));
                    // The drawer slides down by up to 5 px, and its glow fades along with
                    // drawerFlash.
                    dy = 124f + 5f * drawerFlash;
                }
                using (var drawer = new SolidBrush(Color.FromArgb(52, 42, 60)))
                {
                    R(g, drawer, 250f, dy, 32f, 12f);
                    R(g, screenLit, 250f, dy, 32f, 2f);
                }
            }
        }
    }
}
