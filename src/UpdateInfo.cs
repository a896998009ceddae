/*
 * Two enums and a data class that record one difference: where it lies (recordset, row, shape,
 * page and column), the values on each side, its status and the action chosen for it.
 */
using System.Collections.Generic;

namespace BackSync
{
    public enum UpdateStatus
    {
        None,
        Conflict,
        ModSource,
        ModShape,
        AddedSourceValue,
        AddedShapeValue,
        DeletedSourceValue,
        DeletedShapeValue
    }

    public enum UpdateAction
    {
        Default,
        UpdateUsingSource,
        UpdateUsingShape,
        AddSource,
        DeleteSource,
        DeleteShape,
        BreakDataConnection,
        Ignore
    }

    /// <summary>
    /// One difference of one column of one record. A side that has no value holds Missing.Value.
    /// </summary>
    public class UpdateInfo
    {
        public int RecordsetId;
        public int RowId;
        public Dictionary<string, object> Key = new Dictionary<string, object>();
        public string ColumnName;
        public object NewValue;
        public object OldValue;
        public object ShapeValue;
        public int ShapeId;
        public int PageId;
        public UpdateStatus UpdateStatus;
        /// <summary>
        /// Default and None are the enums' zero values, so a new UpdateInfo starts with no action
        /// chosen and no status.
        /// </summary>
        public UpdateAction UpdateAction;
    }
}
