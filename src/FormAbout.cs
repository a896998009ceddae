/*
 * Modal dialog that shows the assembly version and the licence state, and takes a user name and
 * key. PromptAbout shows it owned by Visio's main window through Globals.ThisAddIn. Register
 * passes the typed pair to License.SetLicenseInfo and, when it is accepted, refreshes the state
 * label through ShowState, which the constructor also calls.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using BackSync.Properties;

namespace BackSync
{
    /// <summary>
    /// Shows the version and the licence state, and registers a user name and key.
    /// </summary>
    public class FormAbout : Form
    {
        private readonly Label _labelState = new Label { AutoSize = true };
        private readonly TextBox _textUserName = new TextBox { Width = 320 };
        private readonly TextBox _textKey = new TextBox { Width = 320 };

        /// <summary>
        /// Globals.ThisAddIn must already be set by Addin.Start. The owner wrapper and the form are
        /// both disposed once the dialog closes.
        /// </summary>
        public static void PromptAbout()
        {
            using (var owner = DocumentManager.GetOwner(Globals.ThisAddIn.Application.WindowHandle32))
            using (var form = new FormAbout())
                form.ShowDialog(owner);
        }

        public FormAbout()
        {
            Text = Resources.FormAbout_Caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = ShowIcon = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            var buttonRegister = new Button { Text = Resources.FormAbout_Register, AutoSize = true };
            buttonRegister.Click += (sender, e) => Register();
            // Because this button has the Cancel result and is also CancelButton, both a click and
            // Escape close the dialog.
            var buttonClose = new Button { Text = Resources.Button_Close, DialogResult = DialogResult.Cancel };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(8) };
            panel.Controls.AddRange(new Control[]
            {
                new Label { Text = string.Format(Resources.FormAbout_Version, Assembly.GetExecutingAssembly().GetName().Version), AutoSize = true },
                _labelState,
                new Label { Text = Resources.FormAbout_UserName, AutoSize = true },
                _textUserName,
                new Label { Text = Resources.FormAbout_Key, AutoSize = true },
                _textKey,
                buttonRegister,
                buttonClose
            });
            Controls.Add(panel);
            CancelButton = buttonClose;
            ShowState();
        }

        /// <summary>
        /// Three outcomes: with a valid licence, the licensed user's name; otherwise during
        /// evaluation, the days left; otherwise the expired text.
        /// </summary>
        private void ShowState()
        {
            var keyInfo = License.GetLicenseInfo();
            _labelState.Text = License.IsLicenseInfoValid(keyInfo)
                ? string.Format(Resources.FormAbout_Licensed, keyInfo.UserName)
                : License.IsEvaluation()
                    ? string.Format(Resources.FormAbout_Trial, License.GetEvaluationDyasLeft())
                    : Resources.FormAbout_Expired;
        }

        private void Register()
        {
            var keyInfo = new License.KeyInfo { UserName = _textUserName.Text, LicenseKey = _textKey.Text };
            // On rejection a warning appears and the typed values stay, so the user can correct
            // them without retyping.
            if (!License.SetLicenseInfo(keyInfo))
            {
                MessageBox.Show(this, Resources.FormAbout_WrongKey, Resources.MessageBox_ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            ShowState();
        }
    }
}
