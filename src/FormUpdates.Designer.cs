namespace BackSync
{
    partial class FormUpdates
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUpdates));
            this.listView = new System.Windows.Forms.ListView();
            this.columnRow = new System.Windows.Forms.ColumnHeader();
            this.columnProperty = new System.Windows.Forms.ColumnHeader();
            this.columnSource = new System.Windows.Forms.ColumnHeader();
            this.columnOriginal = new System.Windows.Forms.ColumnHeader();
            this.columnShape = new System.Windows.Forms.ColumnHeader();
            this.columnStatus = new System.Windows.Forms.ColumnHeader();
            this.columnAction = new System.Windows.Forms.ColumnHeader();
            this.contextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.menuItemAddSource = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemUseSource = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemUseShape = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeleteSource = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemBreakDataConnection = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemDeleteShape = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemIgnore = new System.Windows.Forms.ToolStripMenuItem();
            this.menuItemRevertAction = new System.Windows.Forms.ToolStripMenuItem();
            this.buttonApply = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            this.checkBoxMissing = new System.Windows.Forms.CheckBox();
            this.checkBoxNew = new System.Windows.Forms.CheckBox();
            this.checkBoxModified = new System.Windows.Forms.CheckBox();
            this.contextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // listView
            // 
            resources.ApplyResources(this.listView, "listView");
            this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnRow,
            this.columnProperty,
            this.columnSource,
            this.columnOriginal,
            this.columnShape,
            this.columnStatus,
            this.columnAction});
            this.listView.ContextMenuStrip = this.contextMenu;
            this.listView.FullRowSelect = true;
            this.listView.Name = "listView";
            this.listView.UseCompatibleStateImageBehavior = false;
            this.listView.View = System.Windows.Forms.View.Details;
            this.listView.VirtualMode = true;
            this.listView.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(this.listView_RetrieveVirtualItem);
            this.listView.DoubleClick += new System.EventHandler(this.listView_DoubleClick);
            // 
            // columnRow
            // 
            resources.ApplyResources(this.columnRow, "columnRow");
            // 
            // columnProperty
            // 
            resources.ApplyResources(this.columnProperty, "columnProperty");
            // 
            // columnSource
            // 
            resources.ApplyResources(this.columnSource, "columnSource");
            // 
            // columnOriginal
            // 
            resources.ApplyResources(this.columnOriginal, "columnOriginal");
            // 
            // columnShape
            // 
            resources.ApplyResources(this.columnShape, "columnShape");
            // 
            // columnStatus
            // 
            resources.ApplyResources(this.columnStatus, "columnStatus");
            // 
            // columnAction
            // 
            resources.ApplyResources(this.columnAction, "columnAction");
            // 
            // contextMenu
            // 
            this.contextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.menuItemAddSource,
            this.menuItemUseSource,
            this.menuItemUseShape,
            this.menuItemDeleteSource,
            this.menuItemBreakDataConnection,
            this.menuItemDeleteShape,
            this.menuItemIgnore,
            this.menuItemRevertAction});
            this.contextMenu.Name = "contextMenu";
            this.contextMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            resources.ApplyResources(this.contextMenu, "contextMenu");
            this.contextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenu_Opening);
            // 
            // menuItemAddSource
            // 
            this.menuItemAddSource.Name = "menuItemAddSource";
            resources.ApplyResources(this.menuItemAddSource, "menuItemAddSource");
            this.menuItemAddSource.Click += new System.EventHandler(this.menuItemAddSource_Click);
            // 
            // menuItemUseSource
            // 
            this.menuItemUseSource.Name = "menuItemUseSource";
            resources.ApplyResources(this.menuItemUseSource, "menuItemUseSource");
            this.menuItemUseSource.Click += new System.EventHandler(this.menuItemUseSource_Click);
            // 
            // menuItemUseShape
            // 
            this.menuItemUseShape.Name = "menuItemUseShape";
            resources.ApplyResources(this.menuItemUseShape, "menuItemUseShape");
            this.menuItemUseShape.Click += new System.EventHandler(this.menuItemUseShape_Click);
            // 
            // menuItemDeleteSource
            // 
            this.menuItemDeleteSource.Name = "menuItemDeleteSource";
            resources.ApplyResources(this.menuItemDeleteSource, "menuItemDeleteSource");
            this.menuItemDeleteSource.Click += new System.EventHandler(this.menuItemDeleteSource_Click);
            // 
            // menuItemBreakDataConnection
            // 
            this.menuItemBreakDataConnection.Name = "menuItemBreakDataConnection";
            resources.ApplyResources(this.menuItemBreakDataConnection, "menuItemBreakDataConnection");
            this.menuItemBreakDataConnection.Click += new System.EventHandler(this.menuItemBreakDataConnection_Click);
            // 
            // menuItemDeleteShape
            // 
            this.menuItemDeleteShape.Name = "menuItemDeleteShape";
            resources.ApplyResources(this.menuItemDeleteShape, "menuItemDeleteShape");
            this.menuItemDeleteShape.Click += new System.EventHandler(this.menuItemDeleteShape_Click);
            // 
            // menuItemIgnore
            // 
            this.menuItemIgnore.Name = "menuItemIgnore";
            resources.ApplyResources(this.menuItemIgnore, "menuItemIgnore");
            this.menuItemIgnore.Click += new System.EventHandler(this.menuItemIgnore_Click);
            // 
            // menuItemRevertAction
            // 
            this.menuItemRevertAction.Name = "menuItemRevertAction";
            resources.ApplyResources(this.menuItemRevertAction, "menuItemRevertAction");
            this.menuItemRevertAction.Click += new System.EventHandler(this.menuItemRevertAction_Click);
            // 
            // buttonApply
            // 
            resources.ApplyResources(this.buttonApply, "buttonApply");
            this.buttonApply.Name = "buttonApply";
            this.buttonApply.UseVisualStyleBackColor = true;
            this.buttonApply.Click += new System.EventHandler(this.buttonApply_Click);
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // checkBoxMissing
            // 
            resources.ApplyResources(this.checkBoxMissing, "checkBoxMissing");
            this.checkBoxMissing.BackColor = System.Drawing.Color.LightCyan;
            this.checkBoxMissing.Checked = true;
            this.checkBoxMissing.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxMissing.Name = "checkBoxMissing";
            this.checkBoxMissing.UseVisualStyleBackColor = false;
            this.checkBoxMissing.CheckedChanged += new System.EventHandler(this.checkBoxMissing_CheckedChanged);
            // 
            // checkBoxNew
            // 
            resources.ApplyResources(this.checkBoxNew, "checkBoxNew");
            this.checkBoxNew.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.checkBoxNew.Checked = true;
            this.checkBoxNew.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxNew.Name = "checkBoxNew";
            this.checkBoxNew.UseVisualStyleBackColor = false;
            this.checkBoxNew.CheckedChanged += new System.EventHandler(this.checkBoxNew_CheckedChanged);
            // 
            // checkBoxModified
            // 
            resources.ApplyResources(this.checkBoxModified, "checkBoxModified");
            this.checkBoxModified.BackColor = System.Drawing.Color.FromArgb(192, 255, 192);
            this.checkBoxModified.Checked = true;
            this.checkBoxModified.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkBoxModified.Name = "checkBoxModified";
            this.checkBoxModified.UseVisualStyleBackColor = false;
            this.checkBoxModified.Click += new System.EventHandler(this.checkBoxModified_Click);
            // 
            // FormUpdates
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ControlBox = false;
            this.Controls.Add(this.checkBoxModified);
            this.Controls.Add(this.checkBoxNew);
            this.Controls.Add(this.checkBoxMissing);
            this.Controls.Add(this.buttonApply);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.listView);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUpdates";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.contextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.ListView listView;
        private System.Windows.Forms.ColumnHeader columnProperty;
        private System.Windows.Forms.ColumnHeader columnSource;
        private System.Windows.Forms.ColumnHeader columnOriginal;
        private System.Windows.Forms.ColumnHeader columnShape;
        private System.Windows.Forms.ContextMenuStrip contextMenu;
        private System.Windows.Forms.ToolStripMenuItem menuItemUseSource;
        private System.Windows.Forms.ToolStripMenuItem menuItemUseShape;
        private System.Windows.Forms.ColumnHeader columnRow;
        private System.Windows.Forms.ColumnHeader columnAction;
        private System.Windows.Forms.ToolStripMenuItem menuItemDeleteSource;
        private System.Windows.Forms.ToolStripMenuItem menuItemDeleteShape;
        private System.Windows.Forms.ToolStripMenuItem menuItemRevertAction;
        private System.Windows.Forms.Button buttonApply;
        private System.Windows.Forms.Button buttonRefresh;
        private System.Windows.Forms.ToolStripMenuItem menuItemAddSource;
        private System.Windows.Forms.ToolStripMenuItem menuItemBreakDataConnection;
        private System.Windows.Forms.ToolStripMenuItem menuItemIgnore;
        private System.Windows.Forms.CheckBox checkBoxMissing;
        private System.Windows.Forms.CheckBox checkBoxNew;
        private System.Windows.Forms.CheckBox checkBoxModified;
        private System.Windows.Forms.ColumnHeader columnStatus;
    }
}
