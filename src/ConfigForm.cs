using System.Drawing;
using System.Windows.Forms;

namespace DaldeLia.NightCrew {
    // Configure dialog for Night Crew: presentation only. The saver
    // needs no settings (no money, no ledger - it only presents the
    // night shift of the STOCKER store), so /c shows an about card.
    internal class ConfigForm : Form {
        public ConfigForm() {
            this.Text = "Night Crew";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(380, 190);

            // The about card is static text. Nothing here reads or writes settings.
            Label info = new Label();
            info.Text = "Night Crew 1.0\r\n\r\n" +
                "The STOCKER store's night shift, on your desktop.\r\n" +
                "Maya works the register, Pip stocks the aisles,\r\n" +
                "spills get mopped. The store keeps running\r\n" +
                "while you are not looking.\r\n\r\n" +
                "(c) 2026 DaldeLia - made by us.";
            // The label runs from x 20 to 360, leaving a 20 px margin inside the 380 px client
            // width.
            info.Location = new Point(20, 14);
            info.Size = new Size(340, 130);
            info.Font = new Font("Segoe UI", 9f);
            this.Controls.Add(info);

            Button ok = new Button();
            ok.Text = "OK";
            // 285 + 75 = 360, so the button's right edge lines up with the label's right edge. The
            // y range 150 to 176 stays inside the 190 px height.
            ok.Location = new Point(285, 150);
            ok.Size = new Size(75, 26);
            ok.Click += delegate { this.Close(); };
            this.Controls.Add(ok);
        }
    }
}
