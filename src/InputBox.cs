/*
 * Builds a small modal prompt at a given screen position and returns the typed text, or an empty
 * string when the dialog ends any other way than OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace IPS_UAT
{
    public static class InputBox
    {
        public static string Show(string prompt, string title, string defaultText, int x, int y)
        {
            using (Form dlg = new Form())
            {
                Label lblPrompt = new Label();
                TextBox tbInput = new TextBox();
                Button btnOK = new Button();
                Button btnCancel = new Button();

                lblPrompt.AutoSize = true;
                lblPrompt.Location = new Point(12, 12);
                lblPrompt.Text = prompt;
                tbInput.Location = new Point(12, 32);
                tbInput.Name = "tbInput";
                tbInput.Size = new Size(228, 20);
                tbInput.Text = defaultText;
                // The DialogResult set on each button closes the modal dialog with that result, so
                // no click handlers are needed.
                btnOK.DialogResult = DialogResult.OK;
                btnOK.Location = new Point(84, 62);
                btnOK.Text = "OK";
                btnCancel.DialogResult = DialogResult.Cancel;
                btnCancel.Location = new Point(165, 62);
                btnCancel.Text = "Cancel";

                // Enter presses OK and Escape presses Cancel.
                dlg.AcceptButton = btnOK;
                dlg.CancelButton = btnCancel;
                dlg.ClientSize = new Size(254, 96);
                dlg.Controls.AddRange(new Control[] { lblPrompt, tbInput, btnOK, btnCancel });
                dlg.FormBorderStyle = FormBorderStyle.FixedDialog;
                dlg.MaximizeBox = false;
                dlg.MinimizeBox = false;
                // Without a Manual start position, Windows Forms would place the dialog itself and
                // ignore the Location set next.
                dlg.StartPosition = FormStartPosition.Manual;
                dlg.Location = new Point(x, y);
                dlg.Text = title;

                if (dlg.ShowDialog() == DialogResult.OK)
                    return tbInput.Text;
                // Cancel, Escape and the close box all end here, just as OK with an emptied box
                // returns "".
                return "";
            }
        }
    }
}
