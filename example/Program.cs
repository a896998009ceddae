// The host's part of Visio for BackSync: opens a drawing from an ODBC table (one shape per row,
// linked to it), creates and starts the add-in, and gives the user a grid of the page's shapes,
// Duplicate and Delete, and the ribbon's four commands.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BackSync;
using IVisio = Microsoft.Office.Interop.Visio;

namespace Example
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example.exe <ODBC connection string> <command> [key column]");
                Environment.Exit(2);
            }
            var visio = OpenDrawing(args[0], args[1], args.Length > 2 ? args[2] : null);
            var addin = new Addin(visio);
            var form = new HostForm(visio, addin);
            addin.Start();
            Application.Run(form);
            addin.Stop();
        }

        /// <summary>
        /// A drawing with the table as its recordset and one shape per row, linked to it.
        /// </summary>
        public static IVisio.Application OpenDrawing(string connectionString, string command, string keyColumn)
        {
            var visio = new IVisio.Application();
            var doc = visio.Documents.Add("");
            var recordset = doc.DataRecordsets.Add(connectionString, command, 0, command);
            if (keyColumn != null)
                recordset.SetPrimaryKey(IVisio.VisPrimaryKeySettings.visKeySingle, new[] { keyColumn });
            foreach (var rowId in recordset.GetDataRowIDs(""))
                doc.Pages[1].DrawRectangle(0, 0, 1, 1).LinkToData(recordset.ID, rowId, false);
            return visio;
        }

        /// <summary>
        /// Visio's Duplicate command: the copy is added under the command's scope.
        /// </summary>
        public static IVisio.Shape Duplicate(IVisio.Shape shape)
        {
            IVisio.Shape copy = null;
            shape.Application.RunInScope((int)IVisio.VisUICmds.visCmdUFEditDuplicate, () => copy = shape.Duplicate());
            return copy;
        }
    }

    public class HostForm : Form
    {
        private readonly IVisio.Application _visio;
        private readonly DataGridView _grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };

        public HostForm(IVisio.Application visio, Addin addin)
        {
            _visio = visio;
            Text = "BackSync example host";
            ClientSize = new Size(720, 360);
            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            AddCommand(ribbon, "Synchronize", addin.Synchronize);
            AddCommand(ribbon, "Panel", addin.TogglePanel);
            AddCommand(ribbon, "Settings", FormSettings.PromptSettings);
            AddCommand(ribbon, "About", FormAbout.PromptAbout);
            AddCommand(ribbon, "Duplicate", () => { if (SelectedShape != null) Program.Duplicate(SelectedShape); });
            AddCommand(ribbon, "Delete", () => SelectedShape?.Delete());
            Controls.Add(_grid);
            Controls.Add(ribbon);
            _grid.CellEndEdit += GridOnCellEndEdit;
            Load += (sender, e) => LoadShapes();
            Activated += (sender, e) => LoadShapes();
            // Visio's refresh ends a synchronization, on the add-in's worker thread.
            Document.DataRecordsets.DataRecordsetChanged += changed => BeginInvoke((Action)LoadShapes);
            HandleCreated += (sender, e) => _visio.WindowHandle32 = Handle.ToInt32();
            _visio.ActiveWindow.SelectionChanged += window => SelectRow(window.Selection.PrimaryItem);
        }

        private IVisio.Document Document => _visio.ActiveDocument;

        private IVisio.Shape SelectedShape => _grid.CurrentRow?.Tag as IVisio.Shape;

        private void AddCommand(Control ribbon, string text, Action command)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (sender, e) =>
            {
                command();
                LoadShapes();
            };
            ribbon.Controls.Add(button);
        }

        /// <summary>
        /// One row per shape: its ID, its text and its shape data.
        /// </summary>
        private void LoadShapes()
        {
            if (_grid.IsCurrentCellInEditMode) return;
            var selected = SelectedShape;
            _grid.Rows.Clear();
            _grid.Columns.Clear();
            _grid.Columns.Add("ID", "ID");
            _grid.Columns[0].ReadOnly = true;
            _grid.Columns.Add("Text", "Text");
            foreach (var column in Document.DataRecordsets.SelectMany(recordset => recordset.DataColumns).Select(column => column.Name).Distinct())
                _grid.Columns.Add("Prop." + column, column);
            foreach (var shape in Document.Pages[1].Shapes)
            {
                var values = _grid.Columns.Cast<DataGridViewColumn>().Skip(2)
                    .Select(column => shape.get_CellExistsU(column.Name, 0) != 0 ? shape.CellsU[column.Name].ResultStr[""] : "");
                var row = _grid.Rows[_grid.Rows.Add(new object[] { shape.ID, shape.Text }.Concat(values).ToArray())];
                row.Tag = shape;
            }
            SelectRow(selected);
        }

        private void SelectRow(IVisio.Shape shape)
        {
            foreach (DataGridViewRow row in _grid.Rows)
                if (row.Tag == shape)
                    _grid.CurrentCell = row.Cells[0];
        }

        /// <summary>
        /// Typing a shape's text ends its text edit; typing a shape data value sets its cell.
        /// </summary>
        private void GridOnCellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            var shape = (IVisio.Shape)_grid.Rows[e.RowIndex].Tag;
            var value = Convert.ToString(_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value);
            var column = _grid.Columns[e.ColumnIndex].Name;
            if (column == "Text")
            {
                shape.Text = value;
                Document.ExitTextEdit(shape);
            }
            else
            {
                shape.CellsU[column].FormulaU = "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            BeginInvoke((Action)LoadShapes);
        }
    }
}
