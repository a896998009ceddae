/*
 * Shows a modal settings dialog for the active Visio document that edits two stores: app-wide user
 * settings and per-document settings read through SettingsManager. PromptSettings loads both and
 * hands them to the private constructor, which copies their values into the controls. When the
 * dialog closes with OK, OnFormClosed writes the controls back into those same objects, and
 * PromptSettings then persists them. Cancel leaves both objects unchanged, and nothing is saved.
 */
namespace BackSync
{
    using BackSync.Properties;
    using Microsoft.Office.Interop.Visio;
    using System;
    using System.Windows.Forms;

    public partial class FormSettings : Form
    {
        private readonly Settings _appSettings;
        private readonly DocumentSettings _docSettings;

        public static void PromptSettings()
        {
            var doc = Globals.ThisAddIn.Application.ActiveDocument;
            Settings appSettings = Settings.Default;
            // Reload drops any unsaved in-memory changes, so the dialog starts from the persisted
            // values.
            appSettings.Reload();

            DocumentSettings docSettings = SettingsManager.Load(doc);
            using (var owner = DocumentManager.GetOwner(Globals.ThisAddIn.Application.WindowHandle32))
            using (var form = new FormSettings(appSettings, docSettings))
            {
                // FormClosed fires before ShowDialog returns, so by this point docSettings and
                // appSettings already hold the edited values.
                if (form.ShowDialog(owner) == DialogResult.OK)
                {
                    SettingsManager.Store(doc, docSettings);
                    Properties.Settings.Default.Save();
                }
            }
        }


        private FormSettings(Settings settings, DocumentSettings docSettings)
        {
            _appSettings = settings;
            _docSettings = docSettings;

            InitializeComponent();

            // The designer builds the Excel tab, but it is removed here, so its two checkboxes
            // stay hidden. Their loaded values still round-trip unchanged through OnFormClosed.
            tabs.TabPages.Remove(tabPageExcel);

            checkBreakDataLinksOnAdd.Checked = _appSettings.BreakDataLinksOnAdd;
            checkDeleteExcelRows.Checked = _appSettings.DeleteExcelRows;
            checkRefreshExcel.Checked = _appSettings.RefreshExcel;
            checkDefaultToDeleteShape.Checked = _appSettings.DefaultToDeleteShape;

            checkBindText.Checked = _docSettings.BindText;
            textBoxBindText.Text = _docSettings.TextColumnName;
            checkBoxBindUnderscore.Checked = _docSettings.BindUnderscore;
            checkBoxHideUnderscore.Checked = _docSettings.HideUnderscore;

            // Called once by hand so the enabled states match the loaded values. After that, the
            // designer's Click handlers on the two bind checkboxes keep them in sync.
            UpdateButtons(null, null);

            this.FormClosed += OnFormClosed;
        }

        private void OnFormClosed(object sender, FormClosedEventArgs formClosedEventArgs)
        {
            if (DialogResult != DialogResult.OK)
                return;

            _appSettings.BreakDataLinksOnAdd = checkBreakDataLinksOnAdd.Checked;
            _appSettings.DeleteExcelRows = checkDeleteExcelRows.Checked;
            _appSettings.RefreshExcel = checkRefreshExcel.Checked;
            _appSettings.DefaultToDeleteShape = checkDefaultToDeleteShape.Checked;
            
            _docSettings.BindText = checkBindText.Checked;
            _docSettings.TextColumnName = textBoxBindText.Text;
            _docSettings.BindUnderscore = checkBoxBindUnderscore.Checked;
            _docSettings.HideUnderscore = checkBoxHideUnderscore.Checked;
        }

        private void UpdateButtons(object sender, EventArgs e)
        {
            // Disabling a control does not skip saving it: OnFormClosed still writes back the
            // values of disabled controls.
            checkBoxHideUnderscore.Enabled = checkBoxBindUnderscore.Checked;
            textBoxBindText.Enabled = checkBindText.Checked;
        }
    }
}
