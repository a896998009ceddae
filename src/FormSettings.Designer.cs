namespace BackSync
{
    using System.Windows.Forms;

    partial class FormSettings
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.TabPage tabPageExcel;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox checkRefreshExcel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox checkDeleteExcelRows;
        private System.Windows.Forms.TabPage tabPageVisio;
        private System.Windows.Forms.TextBox textBoxBindText;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox checkBoxHideUnderscore;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox checkDefaultToDeleteShape;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox checkBoxBindUnderscore;
        private System.Windows.Forms.CheckBox checkBindText;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox checkBreakDataLinksOnAdd;
        private System.Windows.Forms.TabControl tabs;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSettings));
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.tabPageExcel = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.checkRefreshExcel = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.checkDeleteExcelRows = new System.Windows.Forms.CheckBox();
            this.tabPageVisio = new System.Windows.Forms.TabPage();
            this.textBoxBindText = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.checkBoxHideUnderscore = new System.Windows.Forms.CheckBox();
            this.label6 = new System.Windows.Forms.Label();
            this.checkDefaultToDeleteShape = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.checkBoxBindUnderscore = new System.Windows.Forms.CheckBox();
            this.checkBindText = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.checkBreakDataLinksOnAdd = new System.Windows.Forms.CheckBox();
            this.tabs = new System.Windows.Forms.TabControl();
            this.tabPageExcel.SuspendLayout();
            this.tabPageVisio.SuspendLayout();
            this.tabs.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // tabPageExcel
            // 
            this.tabPageExcel.Controls.Add(this.label3);
            this.tabPageExcel.Controls.Add(this.checkRefreshExcel);
            this.tabPageExcel.Controls.Add(this.label1);
            this.tabPageExcel.Controls.Add(this.checkDeleteExcelRows);
            resources.ApplyResources(this.tabPageExcel, "tabPageExcel");
            this.tabPageExcel.Name = "tabPageExcel";
            this.tabPageExcel.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // checkRefreshExcel
            // 
            resources.ApplyResources(this.checkRefreshExcel, "checkRefreshExcel");
            this.checkRefreshExcel.Name = "checkRefreshExcel";
            this.checkRefreshExcel.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // checkDeleteExcelRows
            // 
            resources.ApplyResources(this.checkDeleteExcelRows, "checkDeleteExcelRows");
            this.checkDeleteExcelRows.Name = "checkDeleteExcelRows";
            this.checkDeleteExcelRows.UseVisualStyleBackColor = true;
            // 
            // tabPageVisio
            // 
            this.tabPageVisio.Controls.Add(this.textBoxBindText);
            this.tabPageVisio.Controls.Add(this.label7);
            this.tabPageVisio.Controls.Add(this.checkBoxHideUnderscore);
            this.tabPageVisio.Controls.Add(this.label6);
            this.tabPageVisio.Controls.Add(this.checkDefaultToDeleteShape);
            this.tabPageVisio.Controls.Add(this.label5);
            this.tabPageVisio.Controls.Add(this.checkBoxBindUnderscore);
            this.tabPageVisio.Controls.Add(this.checkBindText);
            this.tabPageVisio.Controls.Add(this.label4);
            this.tabPageVisio.Controls.Add(this.checkBreakDataLinksOnAdd);
            resources.ApplyResources(this.tabPageVisio, "tabPageVisio");
            this.tabPageVisio.Name = "tabPageVisio";
            this.tabPageVisio.UseVisualStyleBackColor = true;
            // 
            // textBoxBindText
            // 
            resources.ApplyResources(this.textBoxBindText, "textBoxBindText");
            this.textBoxBindText.Name = "textBoxBindText";
            // 
            // label7
            // 
            this.label7.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // checkBoxHideUnderscore
            // 
            resources.ApplyResources(this.checkBoxHideUnderscore, "checkBoxHideUnderscore");
            this.checkBoxHideUnderscore.Name = "checkBoxHideUnderscore";
            this.checkBoxHideUnderscore.UseVisualStyleBackColor = true;
            // 
            // label6
            // 
            this.label6.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label6, "label6");
            this.label6.Name = "label6";
            // 
            // checkDefaultToDeleteShape
            // 
            resources.ApplyResources(this.checkDefaultToDeleteShape, "checkDefaultToDeleteShape");
            this.checkDefaultToDeleteShape.Name = "checkDefaultToDeleteShape";
            this.checkDefaultToDeleteShape.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // checkBoxBindUnderscore
            // 
            resources.ApplyResources(this.checkBoxBindUnderscore, "checkBoxBindUnderscore");
            this.checkBoxBindUnderscore.Name = "checkBoxBindUnderscore";
            this.checkBoxBindUnderscore.UseVisualStyleBackColor = true;
            this.checkBoxBindUnderscore.Click += new System.EventHandler(this.UpdateButtons);
            // 
            // checkBindText
            // 
            resources.ApplyResources(this.checkBindText, "checkBindText");
            this.checkBindText.Name = "checkBindText";
            this.checkBindText.UseVisualStyleBackColor = true;
            this.checkBindText.Click += new System.EventHandler(this.UpdateButtons);
            // 
            // label4
            // 
            this.label4.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // checkBreakDataLinksOnAdd
            // 
            resources.ApplyResources(this.checkBreakDataLinksOnAdd, "checkBreakDataLinksOnAdd");
            this.checkBreakDataLinksOnAdd.Name = "checkBreakDataLinksOnAdd";
            this.checkBreakDataLinksOnAdd.UseVisualStyleBackColor = true;
            // 
            // tabs
            // 
            resources.ApplyResources(this.tabs, "tabs");
            this.tabs.Controls.Add(this.tabPageVisio);
            this.tabs.Controls.Add(this.tabPageExcel);
            this.tabs.Name = "tabs";
            this.tabs.SelectedIndex = 0;
            // 
            // FormSettings
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.tabs);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Name = "FormSettings";
            this.ShowIcon = false;
            this.tabPageExcel.ResumeLayout(false);
            this.tabPageExcel.PerformLayout();
            this.tabPageVisio.ResumeLayout(false);
            this.tabPageVisio.PerformLayout();
            this.tabs.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
