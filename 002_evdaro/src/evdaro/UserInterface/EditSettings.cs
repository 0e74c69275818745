using System.Drawing;
using System.Windows.Forms;

namespace evdaro.UserInterface
{
    /// <summary>
    /// Dialog that edits any settings object in a property grid, with OK and Cancel.
    /// </summary>
    public class EditSettings : Form
    {
        /// <summary>
        /// The grid changes the object in place while it is edited; OK or Cancel only sets the
        /// DialogResult the caller may act on (e.g. to save).
        /// </summary>
        public EditSettings(object settings)
        {
            Text = settings == null ? "Settings" : settings.GetType().Name;
            Size = new Size(520, 640);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = false;

            var grid = new System.Windows.Forms.PropertyGrid { Dock = DockStyle.Fill, SelectedObject = settings };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(okButton);

            Controls.Add(grid);
            Controls.Add(buttons);
            CancelButton = cancelButton;
        }
    }
}
