using System;
using System.Drawing;
using System.Windows.Forms;

namespace DaldeLia.NightCrew {
    // Full-bleed Night Crew surface. The running community pattern:
    // exit on a real mouse move (beyond jitter), any key, any click,
    // OR real focus loss away from the saver. Armed after a grace
    // period so the launch cannot exit on page-settle jitter.
    internal class SaverForm : Form {
        /// <summary>
        /// True for the /p window: it never arms mouse or focus exit, and clicks, wheel and keys do
        /// not close it.
        /// </summary>
        private readonly bool preview;
        /// <summary>
        /// True only for the console self-test. The form is never styled or shown, and no arming
        /// timers or watchdog are created.
        /// </summary>
        private readonly bool testMode;
        private Point startMouse;
        private bool mouseArmed;
        private bool deactivateArmed;
        private Timer timer;
        private float elapsed;
        private Random rng;
        private bool exiting;
        private NightShiftModule module = new NightShiftModule();

        public SaverForm(bool previewMode, bool testOnly) {
            preview = previewMode;
            testMode = testOnly;
            rng = new Random();

            if (!testMode) {
                if (preview) {
                    this.FormBorderStyle = FormBorderStyle.FixedSingle;
                    this.MaximizeBox = false;
                    this.MinimizeBox = false;
                    this.StartPosition = FormStartPosition.CenterScreen;
                    this.ClientSize = new Size(320, 240);
                    this.Text = "Night Crew Preview";
                } else {
                    this.FormBorderStyle = FormBorderStyle.None;
                    this.WindowState = FormWindowState.Maximized;
                    this.TopMost = true;
                    // Covers only the primary monitor. In /s mode Program then sets Bounds to each
                    // monitor's own bounds.
                    this.Bounds = Screen.PrimaryScreen.Bounds;
                    Cursor.Hide();
                }
            }

            this.SetStyle(ControlStyles.UserPaint |
                          ControlStyles.AllPaintingInWmPaint |
                          ControlStyles.OptimizedDoubleBuffer, true);
            this.DoubleBuffered = true;

            timer = new Timer();
            // 33 ms gives about 30 ticks per second. OnTick's dt of 0.033 s assumes this interval,
            // so change both together.
            timer.Interval = 33;
            timer.Tick += OnTick;
        }

        public string ModuleName() { return module.Name; }

        // Hidden self-test can drive the exit path without the message
        // pump: simulates an input event and reports no error.
        public void SimulateInputForTest() {
            InputReceived();
        }

        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            if (!testMode) {
                // The jitter baseline is taken at load, not at the first mouse event. Later moves
                // are measured from where the cursor sat at launch.
                this.startMouse = Cursor.Position;
                this.mouseArmed = false; this.deactivateArmed = false;
                Timer arm = new Timer();
                arm.Interval = 600;
                // This is a one-shot timer. It disposes itself on its first tick, so arming
                // happens once, 600 ms after load.
                arm.Tick += delegate { mouseArmed = true; arm.Stop(); arm.Dispose(); };
                arm.Start();
                Timer darm = new Timer();
                darm.Interval = 2000;
                // Focus loss arms later (2 s) than mouse movement. Activation changes while the
                // windows settle must not end the saver.
                darm.Tick += delegate { deactivateArmed = true; darm.Stop(); darm.Dispose(); };
                darm.Start();
            }
            module.Init(ClientSize.Width, ClientSize.Height, rng);
            timer.Start();
        }

        // Yield to input. Must never deadlock: stop the module timer,
        // restore the cursor, HIDE the saver window immediately (the
        // instant-feel fix - Close() alone waited long enough for some
        // launches to read as "it doesn't exit"), then defer the real
        // close to its own thread under a 2.5s watchdog (a bounded
        // close must never strand a process).
        private void InputReceived() {
            // Several surfaces and several events can all call this. The flag makes every call
            // after the first do nothing.
            if (exiting) return;
            exiting = true;
            try { timer.Stop(); } catch { }
            if (!testMode) {
                try { Cursor.Show(); } catch { }
                try { this.Hide(); } catch { }
                try {
                    // Declared before it is assigned so the callback can dispose its own timer.
                    System.Threading.Timer wd = null;
                    // Fires once, 2500 ms after input, on a thread-pool thread. If Close and
                    // Application.Exit have not ended the process by then, it ends it with code 0.
                    wd = new System.Threading.Timer(
                        new System.Threading.TimerCallback(delegate(object s) {
                            try { if (wd != null) wd.Dispose(); } catch { }
                            Environment.Exit(0);
                        }), null, 2500, System.Threading.Timeout.Infinite);
                } catch { }
            }
            // Close runs in test mode too. The self-test treats IsDisposed afterwards as proof
            // that this path ran.
            try { Close(); } catch { }
            // In /s mode the message loop was started with no main form, so closing one form alone
            // does not end the loop.
            try { Application.Exit(); } catch { }
        }

        protected override void OnMouseMove(MouseEventArgs e) {
            base.OnMouseMove(e);
            if (preview || testMode) return;
            if (!mouseArmed) return;
            Point p = Cursor.Position;
            // The rule is strictly more than 10 px on either axis. An 11 px move exits; a 10 px
            // move does not.
            if (Math.Abs(p.X - startMouse.X) > 10 ||
                Math.Abs(p.Y - startMouse.Y) > 10) InputReceived();
        }

        protected override void OnMouseDown(MouseEventArgs e) {
            base.OnMouseDown(e);
            if (!preview) InputReceived();
        }

        protected override void OnMouseWheel(MouseEventArgs e) {
            base.OnMouseWheel(e);
            if (!preview) InputReceived();
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            if (!preview) InputReceived();
        }

        // Real focus loss = screensaver intent. Do NOT use Activated as
        // the exit signal: on some systems WinForms fires Activated on
        // the very first activation, in which case focus-neutral logic
        // would never exit.
        protected override void OnDeactivate(EventArgs e) {
            base.OnDeactivate(e);
            if (!preview && !testMode && deactivateArmed) InputReceived();
        }

        private void OnTick(object sender, EventArgs e) {
            // Simulated time is fixed per tick and does not depend on wall-clock time. If ticks
            // are late, the animation slows down rather than skipping ahead.
            const float dt = 0.033f;
            elapsed += dt;
            module.Update(dt, elapsed);
            // In test mode the form is never shown, so only the module state advances.
            if (!testMode) this.Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e);
            module.Draw(e.Graphics);
        }
    }
}
