namespace BackSync
{
    /// <summary>
    /// Runs a preview or a synchronization of every listed recordset.
    /// </summary>
    public interface DialogRunner
    {
        bool RunSync(bool preview, bool autoClose);
    }
}
