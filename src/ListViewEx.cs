/*
 * A ListView that lays child controls over chosen cells. Each control is tracked with a column and
 * row index. PlaceEmbeddedControls recomputes its bounds from the item's bounds and the column
 * widths. Placement happens when a control is added, after every paint message, and after any
 * column width change. Controls whose row is beyond the item count keep their last position.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace BackSync
{
    /// <summary>
    /// A ListView that keeps controls over its cells.
    /// </summary>
    public class ListViewEx : ListView
    {
        /// <summary>
        /// The Win32 WM_PAINT message ID.
        /// </summary>
        private const int WmPaint = 0x000F;

        private readonly List<EmbeddedControl> _embeddedControls = new List<EmbeddedControl>();

        public void AddEmbeddedControl(Control control, int column, int row)
        {
            _embeddedControls.Add(new EmbeddedControl { Control = control, Column = column, Row = row });
            Controls.Add(control);
            PlaceEmbeddedControls();
        }

        public void RemoveEmbeddedControl(Control control)
        {
            // Matching is by reference. The remaining controls are not moved until the next paint.
            _embeddedControls.RemoveAll(embedded => embedded.Control == control);
            Controls.Remove(control);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so placement uses the layout that was just painted.
            base.WndProc(ref m);
            if (m.Msg == WmPaint)
                PlaceEmbeddedControls();
        }

        protected override void OnColumnWidthChanged(ColumnWidthChangedEventArgs e)
        {
            base.OnColumnWidthChanged(e);
            PlaceEmbeddedControls();
        }

        private void PlaceEmbeddedControls()
        {
            // Without a handle the item bounds are not available; the next add or paint places the
            // controls.
            if (!IsHandleCreated) return;
            foreach (var embedded in _embeddedControls)
            {
                if (embedded.Row >= Items.Count) continue;
                // The row may hold fewer subitems than columns, so the cell is found from the widths.
                var row = Items[embedded.Row].Bounds;
                // The left edge is the row's X plus the widths of all earlier columns. For
                // example, widths 100 and 80 put column 2 at X+180.
                var left = row.X + Columns.Cast<ColumnHeader>().Take(embedded.Column).Sum(column => column.Width);
                var bounds = new System.Drawing.Rectangle(left, row.Y, Columns[embedded.Column].Width, row.Height);
                // A check box keeps its own size and is centred; other controls fill the cell.
                if (embedded.Control is CheckBox)
                    bounds = new System.Drawing.Rectangle(bounds.X + (bounds.Width - embedded.Control.Width) / 2,
                        bounds.Y + (bounds.Height - embedded.Control.Height) / 2, embedded.Control.Width, embedded.Control.Height);
                // Bounds are assigned only when they differ, so a paint does not move a control
                // that would invalidate the list and cause yet another paint.
                if (embedded.Control.Bounds != bounds)
                    embedded.Control.Bounds = bounds;
            }
        }

        private class EmbeddedControl
        {
            public Control Control;
            public int Column;
            public int Row;
        }
    }
}
