// A stand-in for Microsoft Visio's object model (Microsoft.Office.Interop.Visio), which cannot run
// here. It holds only the members that BackSync and its example host call, named as in Visio, and
// does the host's work plainly: shapes with cells and text, data recordsets read from their ODBC
// source, links between them, and the events that BackSync handles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;

namespace Microsoft.Office.Interop.Visio
{
    public enum VisCenterViewFlags { visCenterViewSelectShape = 2 }

    public enum VisRefreshSettings { visRefreshOverwriteAll = 1, visRefreshNoReconciliationUI = 2 }

    public enum VisPrimaryKeySettings { visKeyRowOrder = 1, visKeySingle = 2, visKeyComposite = 3 }

    public enum VisSectionIndices { visSectionProp = 243 }

    public enum VisUICmds { visCmdUFEditPaste = 1022, visCmdUFEditDuplicate = 1024, visCmdDragDuplicate = 1184 }

    /// <summary>Visio's indexed properties, such as ItemFromID[id] and CellsU[name].</summary>
    public class Indexed<TKey, TValue>
    {
        private readonly Func<TKey, TValue> _get;
        private readonly Action<TKey, TValue> _set;

        public Indexed(Func<TKey, TValue> get, Action<TKey, TValue> set = null)
        {
            _get = get;
            _set = set;
        }

        public TValue this[TKey key]
        {
            get => _get(key);
            set => _set(key, value);
        }
    }

    /// <summary>A 1-based collection, as Visio's are.</summary>
    public class Collection<T> : IEnumerable<T>
    {
        internal readonly List<T> Items = new List<T>();
        public int Count => Items.Count;
        public T this[int index] => Items[index - 1];
        public IEnumerator<T> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Application
    {
        private readonly HashSet<int> _scopes = new HashSet<int>();
        private int _nextUndoScopeId;
        /// <summary>Each undo scope ended, with whether its changes were kept.</summary>
        public readonly List<KeyValuePair<int, bool>> EndedUndoScopes = new List<KeyValuePair<int, bool>>();

        public Application()
        {
            Documents = new Documents(this);
            IsInScope = new Indexed<int, bool>(scope => _scopes.Contains(scope));
        }

        public Documents Documents { get; }
        public Document ActiveDocument { get; internal set; }
        public Window ActiveWindow => ActiveDocument?.Window;
        public int WindowHandle32 { get; set; }

        /// <summary>True while the host runs the command with that ID.</summary>
        public Indexed<int, bool> IsInScope { get; }

        /// <summary>Visio raises these when it opens or closes a file; the example host does neither.</summary>
        public event Action<Document> DocumentOpened;
        public event Action<Document> BeforeDocumentClose;
        public event Action<Document> DocumentCreated;

        /// <summary>
        /// This only hands out rising IDs and groups no changes. EndUndoScope just records the
        /// call, so ending a scope with commit false undoes nothing here, whereas Visio rolls back
        /// that scope's changes.
        /// </summary>
        public int BeginUndoScope(string name) => ++_nextUndoScopeId;

        public void EndUndoScope(int scopeId, bool commit) => EndedUndoScopes.Add(new KeyValuePair<int, bool>(scopeId, commit));

        /// <summary>The host's side: runs one of its commands under the command's scope ID.</summary>
        public void RunInScope(int scope, Action command)
        {
            _scopes.Add(scope);
            try { command(); }
            finally { _scopes.Remove(scope); }
        }

        internal void OnDocumentCreated(Document doc) => DocumentCreated?.Invoke(doc);
    }

    public class Documents : Collection<Document>
    {
        private readonly Application _app;
        private int _nextId;

        internal Documents(Application app)
        {
            _app = app;
        }

        public Document Add(string fileName)
        {
            // The file name is ignored and an empty document with one page is made, whereas Visio
            // bases the new document on that template or drawing.
            var doc = new Document(_app, ++_nextId);
            Items.Add(doc);
            _app.ActiveDocument = doc;
            _app.OnDocumentCreated(doc);
            return doc;
        }
    }

    public class Document
    {
        private readonly Dictionary<string, string> _solutionXml = new Dictionary<string, string>();
        internal int NextShapeId;

        internal Document(Application app, int id)
        {
            Application = app;
            ID = id;
            Pages = new Pages(this);
            Pages.Add();
            DataRecordsets = new DataRecordsets(this);
            Window = new Window(this);
            SolutionXMLElement = new Indexed<string, string>(name => _solutionXml[name], (name, xml) => _solutionXml[name] = xml);
            SolutionXMLElementExists = new Indexed<string, bool>(name => _solutionXml.ContainsKey(name));
        }

        public Application Application { get; }
        public int ID { get; }
        public Pages Pages { get; }
        public DataRecordsets DataRecordsets { get; }
        internal Window Window { get; }
        public Indexed<string, string> SolutionXMLElement { get; }
        public Indexed<string, bool> SolutionXMLElementExists { get; }

        public event Action<Shape> ShapeAdded;
        public event Action<Shape> ShapeExitedTextEdit;

        internal void OnShapeAdded(Shape shape) => ShapeAdded?.Invoke(shape);

        /// <summary>The host's side: the user has finished typing a shape's text.</summary>
        public void ExitTextEdit(Shape shape) => ShapeExitedTextEdit?.Invoke(shape);
    }

    public class Pages : Collection<Page>
    {
        private readonly Document _doc;

        internal Pages(Document doc)
        {
            _doc = doc;
            ItemFromID = new Indexed<int, Page>(id => Items.First(p => p.ID == id));
        }

        public Indexed<int, Page> ItemFromID { get; }

        public event Action<Shape, int, int> ShapeLinkAdded;

        public Page Add()
        {
            var page = new Page(_doc, Items.Count + 1);
            Items.Add(page);
            return page;
        }

        internal void OnShapeLinkAdded(Shape shape, int recordsetId, int rowId) => ShapeLinkAdded?.Invoke(shape, recordsetId, rowId);
    }

    public class Page
    {
        internal Page(Document doc, int id)
        {
            Document = doc;
            ID = id;
            Shapes = new Shapes();
        }

        public Document Document { get; }
        public int ID { get; }
        public string Name => "Page-" + ID;
        public Shapes Shapes { get; }

        /// <summary>
        /// The coordinates are ignored and no ShapeAdded event is raised, unlike Visio, which
        /// raises it for a drawn shape; in this stub only Duplicate raises it.
        /// </summary>
        public Shape DrawRectangle(double x1, double y1, double x2, double y2)
        {
            var shape = new Shape(this, ++Document.NextShapeId);
            Shapes.Items.Add(shape);
            return shape;
        }
    }

    public class Shapes : Collection<Shape>
    {
        internal Shapes()
        {
            ItemFromID = new Indexed<int, Shape>(id => Items.First(s => s.ID == id));
        }

        public Indexed<int, Shape> ItemFromID { get; }
    }

    public class Shape
    {
        private readonly Dictionary<string, Cell> _cells = new Dictionary<string, Cell>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<string> PropRows = new List<string>();
        internal readonly Dictionary<int, int> Links = new Dictionary<int, int>();
        private string _text = "";
        internal string TextField;

        internal Shape(Page page, int id)
        {
            ContainingPage = page;
            ID = id;
            // Any name yields a cell, created on first use, and a Prop. name also adds its shape
            // data row; Visio instead raises an error for a cell that does not exist.
            CellsU = new Indexed<string, Cell>(name =>
            {
                if (!_cells.TryGetValue(name, out var cell))
                {
                    _cells[name] = cell = new Cell(this, name);
                    if (cell.RowName != null && !PropRows.Contains(cell.RowName, StringComparer.OrdinalIgnoreCase)) PropRows.Add(cell.RowName);
                }
                return cell;
            });
        }

        public int ID { get; }
        public Page ContainingPage { get; }
        public Document Document => ContainingPage.Document;
        public Application Application => Document.Application;
        public Indexed<string, Cell> CellsU { get; }
        public Characters Characters => new Characters(this);

        /// <summary>The shape's text, or the result of its text field.</summary>
        public string Text
        {
            get => TextField != null ? Evaluate(TextField) : _text;
            set
            {
                _text = value;
                TextField = null;
            }
        }

        public short get_CellExistsU(string name, short existsLocally) => (short)(_cells.ContainsKey(name) ? 1 : 0);

        /// <summary>
        /// The section argument is ignored. The row is an index into this stub's list of shape data
        /// rows, as Cell.Row gives it.
        /// </summary>
        public void DeleteRow(short section, short row)
        {
            var rowName = PropRows[row];
            foreach (var name in _cells.Keys.Where(n => string.Equals(Cell.RowNameOf(n), rowName, StringComparison.OrdinalIgnoreCase)).ToList())
                _cells.Remove(name);
            PropRows.RemoveAt(row);
        }

        /// <summary>A formula's result: its string or number literal, or the result of the cell that it names.</summary>
        internal string Evaluate(string formula)
        {
            formula = formula ?? "";
            if (formula.Length >= 2 && formula.StartsWith("\"") && formula.EndsWith("\""))
                return formula.Substring(1, formula.Length - 2).Replace("\"\"", "\"");
            return _cells.TryGetValue(formula, out var cell) ? cell.ResultStr[""] : formula;
        }

        internal static string Quote(object value) =>
            "\"" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// applyDataGraphicAfterLink is ignored, so no data graphic is applied, unlike in Visio.
        /// </summary>
        public void LinkToData(int dataRecordsetId, int dataRowId, bool applyDataGraphicAfterLink = true)
        {
            var recordset = Document.DataRecordsets.ItemFromID[dataRecordsetId];
            var values = recordset.GetRowData(dataRowId);
            for (var i = 0; i < values.Length; i++)
                CellsU["Prop." + recordset.DataColumns[i + 1].Name].FormulaU = Quote(values[i]);
            Links[dataRecordsetId] = dataRowId;
            Document.Pages.OnShapeLinkAdded(this, dataRecordsetId, dataRowId);
        }

        public int GetLinkedDataRow(int dataRecordsetId) =>
            Links.TryGetValue(dataRecordsetId, out var rowId) ? rowId : throw new InvalidOperationException("The shape is not linked to a row of that recordset.");

        public void GetLinkedDataRecordsetIDs(out int[] dataRecordsetIds) => dataRecordsetIds = Links.Keys.ToArray();

        /// <summary>Breaks the link and keeps the shape data.</summary>
        public void BreakLinkToData(int dataRecordsetId) => Links.Remove(dataRecordsetId);

        public void Delete() => ContainingPage.Shapes.Items.Remove(this);

        /// <summary>A copy with the same cells, text and links, on the same page.</summary>
        public Shape Duplicate()
        {
            var copy = ContainingPage.DrawRectangle(0, 0, 1, 1);
            foreach (var cell in _cells.Values.ToList()) copy.CellsU[cell.Name].FormulaU = cell.FormulaU;
            copy._text = _text;
            copy.TextField = TextField;
            foreach (var link in Links) copy.Links[link.Key] = link.Value;
            Document.OnShapeAdded(copy);
            return copy;
        }
    }

    public class Cell
    {
        internal Cell(Shape shape, string name)
        {
            Shape = shape;
            Name = name;
            // The units argument is ignored, so the result is the same unformatted text for any
            // unit, unlike in Visio.
            ResultStr = new Indexed<object, string>(units => Shape.Evaluate(FormulaU));
        }

        public Shape Shape { get; }
        public string Name { get; }
        public string FormulaU { get; set; } = "";
        public Indexed<object, string> ResultStr { get; }

        /// <summary>Shape data cells ("Prop.X", "Prop.X.Invisible") share the row "Prop.X".</summary>
        internal string RowName => RowNameOf(Name);

        internal static string RowNameOf(string name) => name.StartsWith("Prop.", StringComparison.OrdinalIgnoreCase)
            ? string.Join(".", name.Split('.').Take(2)) : null;

        public short Row => (short)Shape.PropRows.FindIndex(r => string.Equals(r, RowName, StringComparison.OrdinalIgnoreCase));
    }

    public class Characters
    {
        private readonly Shape _shape;

        internal Characters(Shape shape)
        {
            _shape = shape;
        }

        /// <summary>Replaces the shape's text with a field showing the formula's result.</summary>
        public void AddCustomFieldU(string formula, short format) => _shape.TextField = formula;
    }

    public class DataRecordsetChangedEvent
    {
        public DataRecordset DataRecordset { get; internal set; }
    }

    public class DataRecordsets : Collection<DataRecordset>
    {
        private readonly Document _doc;
        private int _nextId;

        internal DataRecordsets(Document doc)
        {
            _doc = doc;
            ItemFromID = new Indexed<int, DataRecordset>(id => Items.First(r => r.ID == id));
        }

        public Indexed<int, DataRecordset> ItemFromID { get; }

        public event Action<DataRecordsetChangedEvent> DataRecordsetChanged;

        /// <summary>Reads the rows that the ODBC connection string and command return.</summary>
        public DataRecordset Add(string connectionString, string commandString, int addOptions, string name)
        {
            var recordset = new DataRecordset(_doc, ++_nextId, connectionString, commandString, name);
            Items.Add(recordset);
            recordset.Refresh();
            return recordset;
        }

        internal void OnDataRecordsetChanged(DataRecordset recordset) =>
            DataRecordsetChanged?.Invoke(new DataRecordsetChangedEvent { DataRecordset = recordset });
    }

    public class DataConnection
    {
        public string ConnectionString { get; internal set; }
    }

    public class DataColumn
    {
        public string Name { get; internal set; }
    }

    public class DataColumns : Collection<DataColumn>
    {
    }

    public class DataRecordset
    {
        private List<KeyValuePair<int, object[]>> _rows = new List<KeyValuePair<int, object[]>>();
        private string[] _primaryKey = new string[0];
        private int _nextRowId = 1;

        internal DataRecordset(Document doc, int id, string connectionString, string commandString, string name)
        {
            Document = doc;
            ID = id;
            Name = name;
            DataConnection = new DataConnection { ConnectionString = connectionString };
            CommandString = commandString;
        }

        public Document Document { get; }
        public int ID { get; }
        public string Name { get; }
        public DataConnection DataConnection { get; }
        public string CommandString { get; }
        public DataColumns DataColumns { get; private set; } = new DataColumns();
        public int RefreshSettings { get; set; }
        public DateTime TimeRefreshed { get; private set; }

        /// <summary>
        /// The criteria argument is ignored and every row ID is returned, whereas Visio returns
        /// only the rows that match it.
        /// </summary>
        public int[] GetDataRowIDs(string criteria) => _rows.Select(r => r.Key).ToArray();

        public object[] GetRowData(int dataRowId) => (object[])_rows.First(r => r.Key == dataRowId).Value.Clone();

        public VisPrimaryKeySettings GetPrimaryKey(out string[] primaryKey)
        {
            primaryKey = (string[])_primaryKey.Clone();
            return primaryKey.Length == 0 ? VisPrimaryKeySettings.visKeyRowOrder
                : primaryKey.Length == 1 ? VisPrimaryKeySettings.visKeySingle : VisPrimaryKeySettings.visKeyComposite;
        }

        public void SetPrimaryKey(VisPrimaryKeySettings settings, string[] primaryKey) =>
            _primaryKey = settings == VisPrimaryKeySettings.visKeyRowOrder ? new string[0] : primaryKey;

        private string KeyOf(object[] values) => string.Join("\n", _primaryKey.Select(k =>
            Convert.ToString(values[DataColumns.Items.FindIndex(c => c.Name == k)], CultureInfo.InvariantCulture)));

        /// <summary>
        /// Reads the source again. A row keeps its ID while its key (or position) matches; a linked
        /// shape's cell takes the new value where it still held the old one, or always under
        /// visRefreshOverwriteAll.
        /// </summary>
        public void Refresh()
        {
            var columns = new DataColumns();
            var rows = new List<object[]>();
            using (var connection = new OdbcConnection(DataConnection.ConnectionString))
            using (var command = new OdbcCommand(CommandString, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    for (var i = 0; i < reader.FieldCount; i++) columns.Items.Add(new DataColumn { Name = reader.GetName(i) });
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }

            var oldRows = _rows;
            DataColumns = columns;
            _rows = rows.Select((values, index) =>
            {
                var old = _primaryKey.Length == 0
                    ? oldRows.ElementAtOrDefault(index)
                    : oldRows.FirstOrDefault(r => KeyOf(r.Value) == KeyOf(values));
                return new KeyValuePair<int, object[]>(old.Key != 0 ? old.Key : _nextRowId++, values);
            }).ToList();

            var overwriteAll = (RefreshSettings & (int)VisRefreshSettings.visRefreshOverwriteAll) != 0;
            foreach (var shape in Document.Pages.SelectMany(p => p.Shapes).ToList())
            {
                if (!shape.Links.TryGetValue(ID, out var rowId)) continue;
                var row = _rows.FirstOrDefault(r => r.Key == rowId);
                // A shape whose row is gone just loses its link, and no reconciliation UI is shown
                // whatever RefreshSettings holds; Visio, without visRefreshNoReconciliationUI,
                // reports such rows as refresh conflicts.
                if (row.Key == 0)
                {
                    shape.BreakLinkToData(ID);
                    continue;
                }
                var oldValues = oldRows.FirstOrDefault(r => r.Key == rowId).Value;
                for (var i = 0; i < columns.Count; i++)
                {
                    var cell = shape.CellsU["Prop." + columns[i + 1].Name];
                    var oldText = oldValues == null || i >= oldValues.Length ? null : Convert.ToString(oldValues[i], CultureInfo.InvariantCulture);
                    if (overwriteAll || cell.ResultStr[""] == oldText) cell.FormulaU = Shape.Quote(row.Value[i]);
                }
            }

            TimeRefreshed = DateTime.Now;
            Document.DataRecordsets.OnDataRecordsetChanged(this);
        }
    }

    public class Selection
    {
        public Shape PrimaryItem { get; internal set; }
    }

    public class Window
    {
        private Page _page;

        internal Window(Document doc)
        {
            Document = doc;
        }

        public Document Document { get; }
        public int WindowHandle32 => Document.Application.WindowHandle32;
        public Selection Selection { get; } = new Selection();

        /// <summary>The shown page; set by name or by Page.</summary>
        public object Page
        {
            get => _page ?? Document.Pages[1];
            set => _page = value as Page ?? Document.Pages.First(p => p.Name == (string)value);
        }

        public event Action<Window> SelectionChanged;

        /// <summary>
        /// The flags are ignored: the shape is always selected and SelectionChanged is raised,
        /// whereas Visio selects the shape only under visCenterViewSelectShape.
        /// </summary>
        public void CenterViewOnShape(Shape shape, VisCenterViewFlags flags)
        {
            Selection.PrimaryItem = shape;
            SelectionChanged?.Invoke(this);
        }
    }
}
