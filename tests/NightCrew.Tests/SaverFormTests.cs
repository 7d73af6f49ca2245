/*
 * Feeds key, button and wheel input straight to saver and preview forms and checks which of them
 * close.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace DaldeLia.NightCrew.Tests
{
    /// <summary>
    /// Input rules of the saver and the preview, on forms in test mode: they arm no watchdog.
    /// </summary>
    public class SaverFormTests
    {
        /// <summary>
        /// Subclasses the form only to reach its protected input handlers, so no real window input
        /// is needed.
        /// </summary>
        class InputProbe : SaverForm
        {
            public InputProbe(bool preview) : base(preview, true) { }
            public void PressKey() { OnKeyDown(new KeyEventArgs(Keys.A)); }
            public void PressButton() { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); }
            /// <summary>
            /// A wheel delta of 120 is one notch.
            /// </summary>
            public void TurnWheel() { OnMouseWheel(new MouseEventArgs(MouseButtons.None, 0, 5, 5, 120)); }
        }

        [Fact]
        public void KeyClickAndWheelEndTheSaverButLeaveThePreviewOpen()
        {
            // Each input gets a fresh saver and preview, since the input is expected to dispose
            // the saver.
            var inputs = new Action<InputProbe>[] { f => f.PressKey(), f => f.PressButton(), f => f.TurnWheel() };
            foreach (var input in inputs)
            {
                using (var saver = new InputProbe(false))
                {
                    input(saver);
                    Assert.True(saver.IsDisposed);
                }
                using (var preview = new InputProbe(true))
                {
                    input(preview);
                    Assert.False(preview.IsDisposed);
                }
            }
        }
    }
}
