/*
 * Holds the outcome of a synchronization run: a status, an error message and a list of UpdateInfo
 * entries, which starts empty.
 */
using System.Collections.Generic;

namespace BackSync
{
    public enum SyncStatus
    {
        None,
        Success,
        Conflicts,
        Cancelled,
        Error
    }

    public class SynchronizationResult
    {
        public SyncStatus Status;
        public string ErrorMessage;
        public List<UpdateInfo> NewUpdateInfos = new List<UpdateInfo>();
    }
}
