/*
 * Exercises the add-in through its user entry points: the panel toggle, the Synchronize and
 * Settings dialogs, the About box, license key checks and name-based UUIDs. Each test builds a
 * fresh Drawing, which starts the add-in. Modal dialogs are driven by calling Drawing.OnDialog
 * before the call that shows them, because that call blocks until the dialog closes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using BackSync.Properties;
using Xunit;
using IVisio = Microsoft.Office.Interop.Visio;

namespace BackSync.Tests
{
    public class AddinTests
    {
        [Fact]
        public void StartGivesDocumentsOpenedLaterTheirDocumentInfo()
        {
            // Start runs inside the Drawing constructor, so the document added next is opened
            // after Start and must still get the add-in's per-document tracking for the panel to
            // work.
            var drawing = new Drawing();
            drawing.Visio.Documents.Add("");
            // TogglePanel flips the state each time: the first call opens the panel on the active
            // window and the second closes it.
            drawing.Addin.TogglePanel();

            Assert.True(drawing.Addin.DocumentManager.IsPanelOpened(drawing.Window));
            drawing.Addin.TogglePanel();
            Assert.False(drawing.Addin.DocumentManager.IsPanelOpened(drawing.Window));
        }

        [Fact]
        public void SynchronizeDialogListsRecordsetsAndKeepsWriteBoxInDocument()
        {
            var drawing = new Drawing();
            // The document now has three recordsets: the drawing's own, this one with
            // overwrite-all refresh settings, and ids.
            var overwriteAll = drawing.Doc.DataRecordsets.Add(drawing.ConnectionString, "SELECT * FROM items", 0, "overwrite all");
            overwriteAll.RefreshSettings = (int)IVisio.VisRefreshSettings.visRefreshOverwriteAll;
            drawing.Doc.DataRecordsets.Add(drawing.ConnectionString, "SELECT id FROM items", 0, "ids");
            drawing.Addin.Synchronize();
            var form = Application.OpenForms.OfType<FormRefresh>().Single();
            var list = Drawing.Find<ListView>(form, "listViewEx");
            // Only two rows are expected, so the overwrite-all recordset is left out of the
            // dialog's list.
            Assert.Equal(new[] { "SELECT * FROM items", "ids" }, list.Items.Cast<ListViewItem>().Select(item => item.Text));

            // Each row's status lands on its own row, though a skipped recordset lies between.
            ((DialogRunner)form).RunSync(true, false);
            // Column 2 holds the status text and starts empty; pumping messages lets the
            // background run fill it in.
            Drawing.PumpUntil(() => list.Items[1].SubItems[2].Text != "");
            Assert.Equal(SyncStatus.Success.GetSyncStatusText(), list.Items[1].SubItems[2].Text);

            // The write box is taken as the last CheckBox placed on the list view.
            var write = list.Controls.OfType<CheckBox>().Last();
            write.Checked = false;
            Drawing.Find<Button>(form, "buttonClose").PerformClick();
            // Unlike Drawing.Run, which passes true and waits for the form to be disposed, this
            // run passed false and the form stayed open until the close button was clicked.
            Assert.True(form.IsDisposed);
            drawing.Addin.Synchronize();
            form = Application.OpenForms.OfType<FormRefresh>().Single();
            // The unchecked write box was stored in the document, so a new dialog shows it
            // unchecked again.
            Assert.False(Drawing.Find<ListView>(form, "listViewEx").Controls.OfType<CheckBox>().Last().Checked);
            // Closing the form keeps the Single lookups of later tests from finding two
            // FormRefresh windows.
            form.Close();
        }

        [Fact]
        public void SettingsDialogSavesOnOkOnly()
        {
            var drawing = new Drawing();
            // Armed before PromptSettings, whose modal dialog would otherwise block the test.
            Drawing.OnDialog<FormSettings>(form =>
            {
                Drawing.Find<CheckBox>(form, "checkBindText").Checked = true;
                Drawing.Find<TextBox>(form, "textBoxBindText").Text = "name";
                Drawing.Find<CheckBox>(form, "checkDefaultToDeleteShape").Checked = true;
                Drawing.Find<Button>(form, "buttonOK").PerformClick();
            });
            FormSettings.PromptSettings();
            // Reload reads the stored values again, so this assertion proves that OK wrote them to
            // storage rather than only to memory.
            Settings.Default.Reload();
            Assert.True(Settings.Default.DefaultToDeleteShape);
            // The text column name is kept per document and is read through SettingsManager.
            Assert.Equal("name", drawing.Settings.TextColumnName);

            Drawing.OnDialog<FormSettings>(form =>
            {
                Drawing.Find<CheckBox>(form, "checkDefaultToDeleteShape").Checked = false;
                Drawing.Find<Button>(form, "buttonCancel").PerformClick();
            });
            FormSettings.PromptSettings();
            // Cancel discarded the unchecked box, so the value saved by OK is still in effect.
            Assert.True(Settings.Default.DefaultToDeleteShape);
            // Resets the shared stored setting so later tests start with it off.
            Settings.Default.DefaultToDeleteShape = false;
            Settings.Default.Save();
        }

        [Fact]
        public void AboutShowsTrialDaysLeft()
        {
            new Drawing();
            string state = null;
            Drawing.OnDialog<FormAbout>(form =>
            {
                // Gathers the text of every label on the dialog's first child control, one per
                // line, before closing the dialog.
                state = string.Join("\n", form.Controls[0].Controls.OfType<Label>().Select(label => label.Text));
                form.Close();
            });
            FormAbout.PromptAbout();
            Assert.Contains(string.Format(Resources.FormAbout_Trial, License.GetEvaluationDyasLeft()), state);
        }

        [Fact]
        public void LicenseRefusesEmptyAndWrongKeys()
        {
            // An empty key and a 64-byte base64 key are both refused, and neither leaves license
            // info stored nor marks the license expired.
            Assert.False(License.SetLicenseInfo(new License.KeyInfo { UserName = "user", LicenseKey = "" }));
            Assert.False(License.SetLicenseInfo(new License.KeyInfo { UserName = "user", LicenseKey = Convert.ToBase64String(new byte[64]) }));
            Assert.Null(License.GetLicenseInfo());
            Assert.False(License.Expired);
        }

        [Fact]
        public void UuidIsRfc4122Version5()
        {
            // Checks a name-based UUID made from a fixed namespace and name against a fixed
            // expected value.
            Assert.Equal(new Guid("886313e1-3b8a-5372-9b90-0c9aee199e5d"),
                Uuid.NewUuid(new Guid("6ba7b810-9dad-11d1-80b4-00c04fd430c8"), "python.org"));
        }
    }
}
