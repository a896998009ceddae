/*
 * For one recordset, compares each record column by column across three versions: the rows read
 * live over ODBC, the rows Visio cached at its last refresh, and the shape data of the linked
 * shapes. Unless the run is a preview, it then applies each difference's action. ProcessRecordset
 * calls FindDifferences and then Apply. FindDifferences fills _columns, _keyColumns and
 * _sourceByRowId, which Apply, Identity and NewInfo depend on, so Apply runs only after it.
 * Progress reports to the BackgroundWorker and checks for cancellation at every step. The
 * differences passed in carry earlier user actions and conflicts forward. The static helpers bind,
 * retext and unlink single shapes outside a run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BackSync.Properties;
using Microsoft.Office.Interop.Visio;

namespace BackSync
{
    /// <summary>
    /// Compares three sides of a recordset's records: the rows that the source returns now, the rows
    /// that Visio cached at its last refresh (original), and the shape data of the linked shapes. A
    /// synchronization then applies the differences' actions.
    /// </summary>
    public class RecordsetProcessor
    {
        private readonly DataRecordset _recordset;
        private readonly bool _preview;
        /// <summary>
        /// Differences from an earlier run, possibly for several recordsets. They are used to carry
        /// actions forward and are returned, filtered to this recordset, when a run is cancelled.
        /// </summary>
        private readonly List<UpdateInfo> _updateInfos;
        private readonly BackgroundWorker _worker;
        /// <summary>
        /// Data column names in recordset order. Every values array in this class is indexed in the
        /// same order.
        /// </summary>
        private string[] _columns;
        /// <summary>
        /// Primary key column names; empty when the recordset has no key.
        /// </summary>
        private string[] _keyColumns;
        /// <summary>
        /// The live row matched to each cached row ID. When there is no key, UPDATE uses it as its
        /// WHERE values.
        /// </summary>
        private readonly Dictionary<int, string[]> _sourceByRowId = new Dictionary<int, string[]>();

        public RecordsetProcessor(DataRecordset recordset, bool preview, List<UpdateInfo> updateInfos, BackgroundWorker worker)
        {
            _recordset = recordset;
            _preview = preview;
            _updateInfos = updateInfos;
            _worker = worker;
        }

        public SynchronizationResult ProcessRecordset(DocumentSettings settings)
        {
            var infos = FindDifferences();
            // A stopped run applies nothing and keeps the differences found before.
            if (infos == null)
                return new SynchronizationResult
                {
                    Status = SyncStatus.Cancelled,
                    NewUpdateInfos = _updateInfos.Where(ui => ui.RecordsetId == _recordset.ID).ToList()
                };
            // A preview returns every difference. Otherwise Apply returns only the ones it left
            // unapplied, so a Conflicts status means a conflict remains afterwards.
            if (!_preview)
                infos = Apply(infos, settings);
            return new SynchronizationResult
            {
                Status = infos.Any(ui => ui.UpdateStatus == UpdateStatus.Conflict) ? SyncStatus.Conflicts : SyncStatus.Success,
                NewUpdateInfos = infos
            };
        }

        /// <summary>
        /// A user-chosen action always wins. Statuses not listed here, such as Conflict,
        /// AddedSourceValue and DeletedShapeValue, map to Default, which Apply never acts on.
        /// </summary>
        public static UpdateAction GetAutoUpdateAction(UpdateInfo info)
        {
            if (info.UpdateAction != UpdateAction.Default) return info.UpdateAction;
            switch (info.UpdateStatus)
            {
                case UpdateStatus.ModSource:
                    return UpdateAction.UpdateUsingSource;
                case UpdateStatus.ModShape:
                    return UpdateAction.UpdateUsingShape;
                case UpdateStatus.AddedShapeValue:
                    return UpdateAction.AddSource;
                case UpdateStatus.DeletedSourceValue:
                    return Settings.Default.DefaultToDeleteShape ? UpdateAction.DeleteShape : UpdateAction.BreakDataConnection;
                default:
                    return UpdateAction.Default;
            }
        }

        /// <summary>
        /// The differences, or null when the worker was asked to stop.
        /// </summary>
        private List<UpdateInfo> FindDifferences()
        {
            // The columns and key are read at every run, so schema changes made since the last run
            // are picked up.
            _columns = _recordset.DataColumns.Cast<DataColumn>().Select(column => column.Name).ToArray();
            _recordset.GetPrimaryKey(out var keyColumns);
            _keyColumns = keyColumns;
            var source = ReadSource();
            var sourceIndex = new Dictionary<string, int>();
            // The loop runs backwards so that, among duplicate identities, the earliest row wins.
            // For example, if rows 0 and 3 both have key 7, index 3 is stored first and then
            // overwritten by 0.
            for (var i = source.Count - 1; i >= 0; i--) sourceIndex[Identity(source[i])] = i;
            var rowIds = _recordset.GetDataRowIDs("");
            // Takes the top-level Shapes collection of every page in the document.
            var shapes = _recordset.Document.Pages.Cast<Page>().SelectMany(page => page.Shapes.Cast<Shape>()).ToList();
            // Grouped by linked row ID. Several shapes can share one row, and each is compared on
            // its own.
            var linkedShapes = shapes.Where(IsLinked).ToLookup(shape => shape.GetLinkedDataRow(_recordset.ID));
            var matchedSource = new HashSet<int>();
            var infos = new List<UpdateInfo>();
            // The total spans all three loops, so the percentage ends at 100. For example, 3 rows,
            // 4 source rows and 5 shapes give 12 steps, and the first step reports 8.
            var total = rowIds.Length + source.Count + shapes.Count;
            var done = 0;

            for (var position = 0; position < rowIds.Length; position++)
            {
                if (!Progress(ref done, total)) return null;
                var rowId = rowIds[position];
                // Cached values are converted with the invariant culture, as ReadSource does, so
                // both sides compare as identical text.
                var original = Texts(_recordset.GetRowData(rowId));
                // Matched by primary key; without one, by position.
                var sourcePosition = _keyColumns.Length == 0
                    ? (position < source.Count ? position : -1)
                    : sourceIndex.TryGetValue(Identity(original), out var found) ? found : -1;
                var current = sourcePosition < 0 ? null : source[sourcePosition];
                if (current != null)
                {
                    matchedSource.Add(sourcePosition);
                    _sourceByRowId[rowId] = current;
                }
                // A row with no linked shape is a DeletedShapeValue only when the source still has
                // the row; when both are gone, nothing is reported.
                if (!linkedShapes.Contains(rowId))
                {
                    if (current != null)
                        AddRecord(infos, UpdateStatus.DeletedShapeValue, rowId, current, original, null, null);
                    continue;
                }
                foreach (var shape in linkedShapes[rowId])
                {
                    var shapeValues = ShapeValues(shape);
                    if (current == null)
                    {
                        AddRecord(infos, UpdateStatus.DeletedSourceValue, rowId, null, original, shapeValues, shape);
                        continue;
                    }
                    // Example, with original A: source B and shape A gives ModSource; source A and
                    // shape C gives ModShape; source B and shape C gives Conflict; source B and
                    // shape B gives None, because both sides made the same change.
                    for (var c = 0; c < _columns.Length; c++)
                    {
                        string newValue = current[c], oldValue = original[c], shapeValue = shapeValues[c];
                        var sourceChanged = newValue != oldValue;
                        var shapeChanged = shapeValue != oldValue;
                        var status = sourceChanged && !shapeChanged ? UpdateStatus.ModSource
                            : shapeChanged && !sourceChanged ? UpdateStatus.ModShape
                            : sourceChanged && newValue != shapeValue ? UpdateStatus.Conflict
                            : UpdateStatus.None;
                        if (status != UpdateStatus.None)
                            infos.Add(NewInfo(status, rowId, c, current, original, shapeValues, shape));
                    }
                }
            }

            // Source rows not matched to any cached row become AddedSourceValue records with row
            // ID 0.
            for (var i = 0; i < source.Count; i++)
            {
                if (!Progress(ref done, total)) return null;
                if (!matchedSource.Contains(i))
                    AddRecord(infos, UpdateStatus.AddedSourceValue, 0, source[i], null, null, null);
            }

            foreach (var shape in shapes)
            {
                if (!Progress(ref done, total)) return null;
                // Only unlinked shapes that have a Prop cell for every column are candidates for
                // new records.
                if (IsLinked(shape) || !_columns.All(column => shape.get_CellExistsU("Prop." + column, 0) != 0)) continue;
                var shapeValues = ShapeValues(shape);
                // A shape whose identity already appears in the source, by key or by all values,
                // is not reported as added.
                if (!sourceIndex.ContainsKey(Identity(shapeValues)))
                    AddRecord(infos, UpdateStatus.AddedShapeValue, 0, null, null, shapeValues, shape);
            }

            return infos;
        }

        /// <summary>
        /// Returns false on cancellation before counting the step. When the total is zero, it
        /// reports 100.
        /// </summary>
        private bool Progress(ref int done, int total)
        {
            if (_worker.CancellationPending) return false;
            _worker.ReportProgress(total == 0 ? 100 : ++done * 100 / total);
            return true;
        }

        private bool IsLinked(Shape shape)
        {
            shape.GetLinkedDataRecordsetIDs(out var recordsetIds);
            return recordsetIds.Cast<int>().Contains(_recordset.ID);
        }

        private string[] ShapeValues(Shape shape)
        {
            return _columns.Select(column => shape.CellsU["Prop." + column].ResultStr[""]).ToArray();
        }

        private static string[] Texts(object[] values)
        {
            return values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// What identifies a record: its primary key, or without one all of its values.
        /// </summary>
        private string Identity(string[] values)
        {
            // For example, key columns Id and Region with values 7 and North give "7\nNorth". Key
            // values are found by each key's index in _columns.
            return string.Join("\n", _keyColumns.Length == 0 ? values : _keyColumns.Select(key => values[Array.IndexOf(_columns, key)]));
        }

        private List<string[]> ReadSource()
        {
            var rows = new List<string[]>();
            // Runs the recordset's own command on its own connection string, so the rows come
            // straight from the source and not from Visio's cache.
            using (var connection = new OdbcConnection(_recordset.DataConnection.ConnectionString))
            using (var command = new OdbcCommand(_recordset.CommandString, connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    // Ordinals are looked up by name, so the source may return its columns in a
                    // different order than _columns.
                    var ordinals = _columns.Select(reader.GetOrdinal).ToArray();
                    while (reader.Read())
                        rows.Add(ordinals.Select(ordinal => Convert.ToString(reader.GetValue(ordinal), CultureInfo.InvariantCulture)).ToArray());
                }
            }
            return rows;
        }

        /// <summary>
        /// A record-level difference: one UpdateInfo per column of the record.
        /// </summary>
        private void AddRecord(List<UpdateInfo> infos, UpdateStatus status, int rowId, string[] current, string[] original, string[] shapeValues, Shape shape)
        {
            // Writing one entry per column lets Apply regroup the entries into records and act on
            // each column separately.
            for (var c = 0; c < _columns.Length; c++)
                infos.Add(NewInfo(status, rowId, c, current, original, shapeValues, shape));
        }

        private UpdateInfo NewInfo(UpdateStatus status, int rowId, int column, string[] current, string[] original, string[] shapeValues, Shape shape)
        {
            // Key values come from the first side that exists: live, then cached, then shape.
            var values = current ?? original ?? shapeValues;
            var info = new UpdateInfo
            {
                RecordsetId = _recordset.ID,
                RowId = rowId,
                Key = _keyColumns.ToDictionary(key => key, key => (object)values[Array.IndexOf(_columns, key)]),
                ColumnName = _columns[column],
                NewValue = (object)current?[column] ?? Missing.Value,
                OldValue = (object)original?[column] ?? Missing.Value,
                ShapeValue = (object)shapeValues?[column] ?? Missing.Value,
                ShapeId = shape?.ID ?? 0,
                PageId = shape?.ContainingPage.ID ?? 0,
                UpdateStatus = status
            };
            // The user's action carries over, and a conflict stays one while source and shape differ.
            var previous = _updateInfos.FirstOrDefault(ui => ui.RecordsetId == info.RecordsetId &&
                (info.Key.Count > 0 ? ui.Key.SequenceEqual(info.Key) : ui.RowId == info.RowId) &&
                ui.ShapeId == info.ShapeId && ui.ColumnName == info.ColumnName);
            // Matches an earlier entry on recordset, key (or row ID when there is no key), shape
            // and column. Example: source B with shape C was a conflict; after a refresh the
            // cached value is B, so the rule gives ModShape, but the entry stays a Conflict
            // because B differs from C.
            if (previous != null)
            {
                info.UpdateAction = previous.UpdateAction;
                if (previous.UpdateStatus == UpdateStatus.Conflict && !Equals(info.NewValue, info.ShapeValue))
                    info.UpdateStatus = UpdateStatus.Conflict;
            }
            return info;
        }

        /// <summary>
        /// Applies each difference's action and returns those left unapplied. The source is written
        /// in one transaction, only when the recordset's Write box is on; the drawing is changed only
        /// when its Read box is on.
        /// </summary>
        private List<UpdateInfo> Apply(List<UpdateInfo> infos, DocumentSettings settings)
        {
            // Each recordset can have reading into the drawing and writing to the source switched
            // off separately.
            var read = !settings.DisableReadRecordsetIds.Contains(_recordset.ID);
            var write = !settings.DisableWriteRecordsetIds.Contains(_recordset.ID);
            var unapplied = new List<UpdateInfo>();
            var addedShapes = new List<Shape>();
            var pages = _recordset.Document.Pages;

            // All source statements share one transaction, committed after the last record.
            // Changes to shapes take effect at once.
            using (var connection = new OdbcConnection(_recordset.DataConnection.ConnectionString))
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    // Throws when the command text has no FROM clause, before any record is
                    // touched.
                    var table = GetTableName();
                    // The group key joins row ID, shape ID and key values, for example "12|34|7",
                    // so each group is one record on one shape.
                    foreach (var record in infos.GroupBy(ui => ui.RowId + "|" + ui.ShapeId + "|" + string.Join("|", ui.Key.Values)))
                    {
                        var first = record.First();
                        // Source-only records, such as added or shape-deleted ones, have no shape
                        // here.
                        var shape = first.ShapeId == 0 ? null : pages.ItemFromID[first.PageId].Shapes.ItemFromID[first.ShapeId];
                        // The record-wide action comes from the first column's entry. Column-level
                        // actions are checked on each entry.
                        var recordAction = GetAutoUpdateAction(first);
                        var updates = record.Where(ui => GetAutoUpdateAction(ui) == UpdateAction.UpdateUsingShape).ToList();
                        var applied = new List<UpdateInfo>();

                        if (write && updates.Count > 0)
                        {
                            // Example: updates to Name and City with key Id give UPDATE t SET
                            // "Name" = ?, "City" = ? WHERE "Id" = ?. The parameters are the shape
                            // values followed by the WHERE values.
                            Execute(connection, transaction,
                                $"UPDATE {table} SET {string.Join(", ", updates.Select(ui => Quote(ui.ColumnName) + " = ?"))} WHERE {Where(first)}",
                                updates.Select(ui => ui.ShapeValue).Concat(WhereValues(first, _sourceByRowId[first.RowId])));
                            applied.AddRange(updates);
                        }
                        if (read)
                        {
                            // The live value is written as quoted text into the shape's Prop cell.
                            foreach (var info in record.Where(ui => GetAutoUpdateAction(ui) == UpdateAction.UpdateUsingSource))
                            {
                                shape.CellsU["Prop." + info.ColumnName].FormulaU = QuoteFormula(info.NewValue);
                                applied.Add(info);
                            }
                        }

                        // Each record has exactly one entry per column, so column names are unique
                        // keys.
                        var values = record.ToDictionary(ui => ui.ColumnName);
                        if (write && recordAction == UpdateAction.AddSource)
                        {
                            // Inserts every column using the shape's values. The shape is kept so
                            // it can be linked to the new row after the refresh.
                            Execute(connection, transaction,
                                $"INSERT INTO {table} ({string.Join(", ", _columns.Select(Quote))}) VALUES ({string.Join(", ", _columns.Select(c => "?"))})",
                                _columns.Select(column => values[column].ShapeValue));
                            addedShapes.Add(shape);
                            applied.AddRange(record);
                        }
                        else if (write && recordAction == UpdateAction.DeleteSource)
                        {
                            // Deletes by key, or when there is no key, by all of the record's live
                            // values.
                            Execute(connection, transaction, $"DELETE FROM {table} WHERE {Where(first)}",
                                WhereValues(first, _columns.Select(column => (string)values[column].NewValue).ToArray()));
                            applied.AddRange(record);
                        }
                        else if (read && recordAction == UpdateAction.DeleteShape)
                        {
                            shape.Delete();
                            applied.AddRange(record);
                        }
                        else if (read && recordAction == UpdateAction.BreakDataConnection)
                        {
                            // Removes both the link and the shape's Prop rows for this recordset's
                            // columns.
                            shape.BreakLinkToData(_recordset.ID);
                            foreach (var column in _columns)
                                shape.DeleteRow((short)VisSectionIndices.visSectionProp, shape.CellsU["Prop." + column].Row);
                            applied.AddRange(record);
                        }

                        // Entries are compared by reference. Anything with a Default action, or
                        // blocked by a switched-off Read or Write box, is returned.
                        unapplied.AddRange(record.Except(applied));
                    }
                    transaction.Commit();
                }
            }

            // The refresh makes Visio's cache match the committed source, so the next run compares
            // against the new state.
            _recordset.Refresh();
            // Each shape added to the source is linked to its new row.
            foreach (var shape in addedShapes)
            {
                // A shape with no matching row gets 0 from FirstOrDefault and stays unlinked.
                var identity = Identity(ShapeValues(shape));
                var rowId = _recordset.GetDataRowIDs("").FirstOrDefault(id => Identity(Texts(_recordset.GetRowData(id))) == identity);
                if (rowId != 0)
                    shape.LinkToData(_recordset.ID, rowId, false);
            }
            return unapplied;
        }

        /// <summary>
        /// The record's row in the source: by primary key, or without one by all of its values.
        /// </summary>
        private string Where(UpdateInfo info)
        {
            // With a key, only the key columns are matched; otherwise every column is.
            var columns = info.Key.Count > 0 ? info.Key.Keys.ToArray() : _columns;
            return string.Join(" AND ", columns.Select(column => Quote(column) + " = ?"));
        }

        private IEnumerable<object> WhereValues(UpdateInfo info, string[] sourceValues)
        {
            // When there is no key, sourceValues must follow the order of _columns, matching the
            // column order that Where produces.
            return info.Key.Count > 0 ? info.Key.Values : (IEnumerable<object>)sourceValues;
        }

        private static void Execute(OdbcConnection connection, OdbcTransaction transaction, string sql, IEnumerable<object> values)
        {
            using (var command = new OdbcCommand(sql, connection, transaction))
            {
                foreach (var value in values)
                    command.Parameters.AddWithValue("?", value == Missing.Value ? DBNull.Value : value);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The table that the recordset's command reads.
        /// </summary>
        private string GetTableName()
        {
            // Captures the first name after FROM, whether double-quoted, bracketed or a dotted
            // word. For example, "SELECT * FROM [Orders] WHERE x" gives "[Orders]", brackets kept.
            var match = Regex.Match(_recordset.CommandString, @"\bFROM\s+(""[^""]+""|\[[^\]]+\]|[\w.]+)", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new InvalidOperationException(string.Format(Resources.RecordsetProcessor_NoTable, _recordset.CommandString));
            return match.Groups[1].Value;
        }

        private static string Quote(string column)
        {
            // Embedded double quotes are doubled, so a"b becomes "a""b".
            return "\"" + column.Replace("\"", "\"\"") + "\"";
        }

        private static string QuoteFormula(object value)
        {
            // Produces a Visio string formula, so the cell holds the text as typed and does not
            // evaluate it.
            return "\"" + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Binds a linked shape's cells to its `_` columns and its text to the text column, as the
        /// document's settings ask.
        /// </summary>
        public static void UpdateShapeUnderscoreCells(Shape shape, int recordsetId, DocumentSettings settings)
        {
            var recordset = shape.Document.DataRecordsets.ItemFromID[recordsetId];
            foreach (var column in recordset.DataColumns.Cast<DataColumn>().Select(dataColumn => dataColumn.Name))
            {
                // A column such as "_Width" binds the shape's Width cell to Prop._Width. A column
                // named just "_" is skipped.
                if (settings.BindUnderscore && column.StartsWith("_") && column.Length > 1)
                {
                    shape.CellsU[column.Substring(1)].FormulaU = "Prop." + column;
                    if (settings.HideUnderscore)
                        shape.CellsU["Prop." + column + ".Invisible"].FormulaU = "TRUE";
                }
                if (settings.BindText && column == settings.TextColumnName)
                    shape.Characters.AddCustomFieldU("Prop." + column, 0);
            }
        }

        /// <summary>
        /// Puts the text that the user typed into the text column's shape data, and the field back.
        /// </summary>
        public static void UpdateShapeTextFormula(Shape shape, DocumentSettings settings)
        {
            var cellName = "Prop." + settings.TextColumnName;
            // Returns without change when the shape has no Prop cell for the text column.
            if (shape.get_CellExistsU(cellName, 0) == 0) return;
            shape.CellsU[cellName].FormulaU = QuoteFormula(shape.Text);
            shape.Characters.AddCustomFieldU(cellName, 0);
        }

        /// <summary>
        /// Without apply, fills fields with each linked column and the shape's value. With apply,
        /// breaks the shape's links and sets its shape data from fields, so that the shape becomes a
        /// new record.
        /// </summary>
        public static void BreakConnection(Shape shape, Dictionary<string, string> fields, bool apply)
        {
            shape.GetLinkedDataRecordsetIDs(out var recordsetIds);
            foreach (int recordsetId in recordsetIds)
            {
                // With apply, the links to every recordset are broken. Without it, values are
                // collected; a column shared by several recordsets ends up with the last one's
                // value.
                if (apply)
                {
                    shape.BreakLinkToData(recordsetId);
                    continue;
                }
                foreach (DataColumn column in shape.Document.DataRecordsets.ItemFromID[recordsetId].DataColumns)
                    fields[column.Name] = shape.CellsU["Prop." + column.Name].ResultStr[""];
            }
            if (!apply) return;
            // After the links are broken, every field is written back as quoted text into the Prop
            // cell named by its key.
            foreach (var field in fields)
                shape.CellsU["Prop." + field.Key].FormulaU = QuoteFormula(field.Value);
        }
    }
}
