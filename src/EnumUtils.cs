/*
 * Resolves display text from the resources, using the key "SyncStatus_" or "UpdateAction_" plus
 * the enum member's name. SyncStatus.None always yields empty text.
 */
using BackSync.Properties;

namespace BackSync
{
    public static class EnumUtils
    {
        public static string GetSyncStatusText(this SyncStatus status)
        {
            return status == SyncStatus.None ? "" : Resources.ResourceManager.GetString("SyncStatus_" + status, Resources.Culture);
        }

        public static string GetUpdateActionText(UpdateAction action)
        {
            return Resources.ResourceManager.GetString("UpdateAction_" + action, Resources.Culture);
        }
    }
}
