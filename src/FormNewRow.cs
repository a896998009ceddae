/*
 * Builds a dialog with one label and text box per given field, in a two-column table, each box
 * prefilled with the field's value. OK and Cancel close it through their DialogResult, and Enter
 * and Escape map to them. NewFields then reads the boxes back by field name.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BackSync.Properties;

namespace BackSync
{
    /// <summary>
    /// Asks for the values of a new row: one editable value per field.
    /// </summary>
    public class FormNewRow : Form
    {
        private readonly Dictionary<string, TextBox> _textBoxes = new Dictionary<string, TextBox>();

        public FormNewRow(Dictionary<string, string> fields)
        {
            Text = Resources.FormNewRow_Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowIcon = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var table = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            // With two columns, each label and its text box fill one table row, in the
            // dictionary's order.
            foreach (var field in fields)
            {
                table.Controls.Add(new Label { Text = field.Key, AutoSize = true, Anchor = AnchorStyles.Left });
                var textBox = new TextBox { Text = field.Value, Width = 200 };
                table.Controls.Add(textBox);
                // The box is kept under its field name so that NewFields can pair the text with
                // the same key.
                _textBoxes[field.Key] = textBox;
            }
            var buttonOk = new Button { Text = Resources.Button_OK, DialogResult = DialogResult.OK };
            var buttonCancel = new Button { Text = Resources.Button_Cancel, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { AutoSize = true, Anchor = AnchorStyles.Right };
            buttons.Controls.AddRange(new Control[] { buttonOk, buttonCancel });
            // The button strip goes on the last row, spanning both columns.
            table.Controls.Add(buttons);
            table.SetColumnSpan(buttons, 2);
            Controls.Add(table);
            AcceptButton = buttonOk;
            CancelButton = buttonCancel;
        }

        /// <summary>
        /// Each call builds a new dictionary from the boxes' current text, including fields that
        /// were left unchanged.
        /// </summary>
        public Dictionary<string, string> NewFields => _textBoxes.ToDictionary(field => field.Key, field => field.Value.Text);
    }
}
