using System.Collections.Generic;

namespace BackSync
{
    /// <summary>
    /// The options kept in the document itself.
    /// </summary>
    public class DocumentSettings
    {
        public bool BindText;
        public string TextColumnName = "";
        public bool BindUnderscore;
        public bool HideUnderscore;
        public List<int> DisableReadRecordsetIds = new List<int>();
        public List<int> DisableWriteRecordsetIds = new List<int>();
    }
}
