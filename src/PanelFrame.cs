using System.Drawing;
using System.Windows.Forms;

namespace BackSync
{
    /// <summary>
    /// A small tool window that holds the document's differences panel. Closing it closes the panel.
    /// </summary>
    public class PanelFrame : Form
    {
        public PanelFrame(FormUpdates panel)
        {
            Panel = panel;
            Text = panel.Text;
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(40, 420);
            ClientSize = panel.ClientSize;
            panel.TopLevel = false;
            panel.Dock = DockStyle.Fill;
            Controls.Add(panel);
            panel.Show();
        }

        public FormUpdates Panel { get; }
    }
}
