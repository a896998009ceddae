/*
 * Per-user options stored through ApplicationSettingsBase. Each option is a bool that defaults to
 * false, and all callers share the one Default instance. RecordsetProcessor reads
 * DefaultToDeleteShape when it picks an action.
 */
using System.Configuration;

namespace BackSync.Properties
{
    /// <summary>
    /// The application options, kept per user.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a wrapper with locked accessors, so the shared instance can be read
        /// from more than one thread.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// The default string is parsed to a bool on first read. Changes persist only after the
        /// settings are saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool BreakDataLinksOnAdd
        {
            get => (bool)this[nameof(BreakDataLinksOnAdd)];
            set => this[nameof(BreakDataLinksOnAdd)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DeleteExcelRows
        {
            get => (bool)this[nameof(DeleteExcelRows)];
            set => this[nameof(DeleteExcelRows)] = value;
        }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RefreshExcel
        {
            get => (bool)this[nameof(RefreshExcel)];
            set => this[nameof(RefreshExcel)] = value;
        }

        /// <summary>
        /// Decides whether a record deleted in the source defaults to deleting its shape or to
        /// breaking its link.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")]
        public bool DefaultToDeleteShape
        {
            get => (bool)this[nameof(DefaultToDeleteShape)];
            set => this[nameof(DefaultToDeleteShape)] = value;
        }
    }
}
