namespace BackSync
{
    /// <summary>
    /// A recordset's RefreshSettings. Under visDtMergeDisabled Visio's refresh overwrites the shapes'
    /// own changes, so nothing is left to write back.
    /// </summary>
    public enum DtRefreshSettings
    {
        visDtMergeDisabled = 1
    }
}
