/*
 * Shows a dialog that lists the Visio document's data recordsets, except those refreshed with
 * overwrite-all, and runs a synchronization or a preview for each on its own background worker.
 * Each row's Tag holds its worker, and while that worker runs a progress bar keyed by recordset ID
 * sits in the Status column. The "all" runs are sequential: RunSync starts one idle row and
 * advances _nextSyncItemIndex, and each completion handler calls RunSync again until the index
 * wraps back to zero. Results are merged into the add-in's per-document update infos and the
 * window panel is refreshed. The button handlers store the read/write settings before starting
 * work and on close.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Office.Interop.Visio;

namespace BackSync
{
    public class FormRefresh : Form, DialogRunner
    {
        private readonly Addin _thisAddin;

        public readonly Window VisioWindow;
        private readonly DocumentSettings documentSettings;
        /// <summary>
        /// Holds an entry only while a recordset's worker runs: RunWork adds it and the completion
        /// handler removes it, so the progress handler can index it without checking.
        /// </summary>
        private readonly Dictionary<int, ProgressBar> _progressBars = new Dictionary<int, ProgressBar>();
        /// <summary>
        /// Row position where the next sequential step resumes scanning; zero means no sequential
        /// run is pending, and UpdateButtons keeps the batch and Close buttons disabled otherwise.
        /// </summary>
        private int _nextSyncItemIndex = 0;
        public FormRefresh(Addin thisAddin, Window visioWindow)
        {
            _thisAddin = thisAddin;
            VisioWindow = visioWindow;

            // Loaded once per dialog; the checkbox handlers change this object in memory, and it
            // is written back only by the button handlers.
            documentSettings = SettingsManager.Load(visioWindow.Document);

            InitializeComponent();
        }

        private void FormRefresh_Load(object sender, EventArgs e)
        {
            var dataRecordsets = VisioWindow.Document.DataRecordsets;
            // Visio collections are 1-based, hence the start at 1 and the inclusive bound.
            for (var index = 1; index <= dataRecordsets.Count; index++)
            {
                var dataRecordset = dataRecordsets[index];
                // Recordsets whose refresh overwrites the shapes' own changes are not listed.
                if (dataRecordset.RefreshSettings == (int)VisRefreshSettings.visRefreshOverwriteAll)
                {
                    continue;
                }

                // Only three subitems exist (DataSource, LastUpdated, Status); the Read and Write
                // columns are filled by embedded checkboxes instead of text.
                var item = listViewEx.Items.Add(new ListViewItem(new[] { "", "", "" }));
                item.SubItems[Column.DataSource].Text = dataRecordset.Name;
                item.SubItems[Column.LastUpdated].Text = dataRecordset.TimeRefreshed.ToLongTimeString();
                item.SubItems[Column.Status].Text = "";

                // Index ties the worker back to its row so the completion handler can write the
                // status text without searching.
                var backgroundWorker = new ItemBackgroundWorker
                {
                    Index = item.Index,
                    RecordsetId = dataRecordset.ID,
                    WorkerReportsProgress = true,
                    WorkerSupportsCancellation = true,
                };
                // A checkbox is ticked when its recordset ID is absent from the disable list; the
                // read box is created disabled, so it only displays the stored setting. Tag
                // carries the ID for the shared handler.
                CheckBox checkboxRead = new CheckBox { AutoSize = true, Checked = !documentSettings.DisableReadRecordsetIds.Contains(dataRecordset.ID), Tag = dataRecordset.ID, Enabled = false };
                checkboxRead.CheckedChanged += CheckboxRead_CheckedChanged;
                listViewEx.AddEmbeddedControl(checkboxRead, Column.Read, item.Index);
                
                CheckBox checkboxWrite = new CheckBox { AutoSize = true, Checked = !documentSettings.DisableWriteRecordsetIds.Contains(dataRecordset.ID), Tag = dataRecordset.ID };
                checkboxWrite.CheckedChanged += CheckboxWrite_CheckedChanged;
                listViewEx.AddEmbeddedControl(checkboxWrite, Column.Write, item.Index);

                backgroundWorker.ProgressChanged += BackgroundWorkerOnProgressChanged;
                backgroundWorker.DoWork += BackgroundWorkerOnDoWork;
                backgroundWorker.RunWorkerCompleted += BackgroundWorkerOnRunWorkerCompleted;
                // GetItemWorker casts this Tag back, so every listed row must carry a worker here.
                item.Tag = backgroundWorker;
            }

            UpdateButtons();
        }

        /// <summary>
        /// Unchecking puts the recordset ID on the disable list and checking takes it off; nothing
        /// is persisted until a button stores the settings.
        /// </summary>
        private void CheckboxRead_CheckedChanged(object sender, EventArgs e)
        {
            var checkBox = sender as CheckBox;
            var recordSetId = (int)checkBox.Tag;
            if (checkBox.Checked)
            {
                documentSettings.DisableReadRecordsetIds.Remove(recordSetId);
            }
            else
            {
                documentSettings.DisableReadRecordsetIds.Add(recordSetId);
            }
        }
       
        private void CheckboxWrite_CheckedChanged(object sender, EventArgs e)
        {
            var checkBox = sender as CheckBox;
            var recordSetId = (int)checkBox.Tag;
            if (checkBox.Checked)
            {
                documentSettings.DisableWriteRecordsetIds.Remove(recordSetId);
            }
            else
            {
                documentSettings.DisableWriteRecordsetIds.Add(recordSetId);
            }
        }

        /// <summary>
        /// Raised on the UI thread, so list, panel and message box calls are made directly.
        /// </summary>
        private void BackgroundWorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            var worker = (ItemBackgroundWorker)sender;
            var progressBar = _progressBars[worker.RecordsetId];
            listViewEx.RemoveEmbeddedControl(progressBar);
            _progressBars.Remove(worker.RecordsetId);

            // Always a SynchronizationResult, because the work handler turns every exception into
            // an Error result.
            var syncResult = (SynchronizationResult)runWorkerCompletedEventArgs.Result;
            worker.Status = syncResult.Status;
            listViewEx.Items[worker.Index].SubItems[Column.Status].Text = worker.Status.GetSyncStatusText();

            var oldUpdateInfos = _thisAddin.DocumentManager.GetDocumentUpdateInfos(VisioWindow.Document.ID);
            var newUpdateInfos = syncResult.NewUpdateInfos;
            // This recordset's previous infos are dropped in every case. On error nothing replaces
            // them; a preview keeps all new infos, while a real sync keeps only conflicts, so 5
            // new infos with 2 conflicts add 2 entries.
            var updateInfos = oldUpdateInfos.Where(ui => ui.RecordsetId != worker.RecordsetId).ToList();

            if (syncResult.Status == SyncStatus.Error)
            {
                var dataRecordset = VisioWindow.Document.DataRecordsets.ItemFromID[worker.RecordsetId];
                MessageBox.Show(string.Format(Properties.Resources.FormRefresh_Synchronization_ErrorMessage, dataRecordset.Name, syncResult.ErrorMessage),
                    Properties.Resources.FormRefresh_Synchronization_ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
            else
            {
                updateInfos.AddRange(worker.Preview
                    ? newUpdateInfos
                    : newUpdateInfos.Where(ui => ui.UpdateStatus == UpdateStatus.Conflict));
            }

            _thisAddin.DocumentManager.SetDocumentUpdateInfos(VisioWindow.Document.ID, updateInfos);

            // The panel is forced open for previews and conflicts, and otherwise only refreshed if
            // it was already open.
            if (worker.Preview || syncResult.Status == SyncStatus.Conflicts || _thisAddin.DocumentManager.IsPanelOpened(VisioWindow))
            {
                _thisAddin.DocumentManager.ShowPanel(VisioWindow, true);
                _thisAddin.DocumentManager.GetWindowPanel(VisioWindow).RefreshList();
            }

            // After Stop, resetting the index ends the sequential chain instead of starting the
            // next row.
            if (worker.CancellationPending)
            {
                _nextSyncItemIndex = 0;
            }

            // The dialog closes only when no further row was started and auto-close is requested
            // with no worker still busy; RunSync itself resets the index to zero when it finds
            // nothing left.
            if (_nextSyncItemIndex == 0 || !RunSync(worker.Preview, worker.AutoClose))
            {
                if (worker.AutoClose && !AnyBusy())
                {
                    Close();
                }
            }

            UpdateButtons();
        }

        /// <summary>
        /// Two rounds of waiting for finalizers and collecting, so objects released by the first
        /// round's finalizers are collected in the second.
        /// </summary>
        private static void WaitComFinalize()
        {
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        /// <summary>
        /// Runs on the worker thread. Any exception becomes an Error result, so the completion
        /// handler never has to deal with a missing result.
        /// </summary>
        private void BackgroundWorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            var worker = (ItemBackgroundWorker)sender;
            var document = VisioWindow.Document;
            var dataRecordset = document.DataRecordsets.ItemFromID[worker.RecordsetId];

            try
            {
                var updateInfos = _thisAddin.DocumentManager.GetDocumentUpdateInfos(document.ID);
                // The worker itself is handed over along with the preview flag and the current
                // update infos.
                var processor = new RecordsetProcessor(dataRecordset, worker.Preview, updateInfos, worker);
                doWorkEventArgs.Result = processor.ProcessRecordset(documentSettings);
                WaitComFinalize();
            }
            catch (Exception ex)
            {
                WaitComFinalize();
                doWorkEventArgs.Result = new SynchronizationResult
                    { Status = SyncStatus.Error, ErrorMessage = ex.Message };
            }
        }

        private void BackgroundWorkerOnProgressChanged(object sender, ProgressChangedEventArgs progressChangedEventArgs)
        {
            var worker = (ItemBackgroundWorker)sender;
            // The percentage is assigned as given, against the progress bar's default range of 0
            // to 100.
            _progressBars[worker.RecordsetId].Value = progressChangedEventArgs.ProgressPercentage;
        }

        private ListViewItem GetSelectedItem()
        {
            // Returns null unless exactly one row is selected, so multi-selection disables the
            // single-row buttons.
            return listViewEx.SelectedIndices.Count == 1 ? listViewEx.Items[listViewEx.SelectedIndices[0]] : null;
        }

        /// <summary>
        /// Returns true only when a worker was started; a null item or a busy worker gives false,
        /// which lets RunSync skip that row.
        /// </summary>
        private bool RunWork(ListViewItem item, bool preview, bool autoClose)
        {
            if (item == null)
            {
                return false;
            }

            var worker = GetItemWorker(item);
            worker.Preview = preview;
            worker.AutoClose = autoClose;
            
            if (!worker.IsBusy)
            {
                var progressBar = new ProgressBar();
                _progressBars.Add(worker.RecordsetId, progressBar);
                listViewEx.AddEmbeddedControl(progressBar, Column.Status, item.Index);

                worker.RunWorkerAsync();
                UpdateButtons();

                return true;
            }

            return false;
        }

        private static ItemBackgroundWorker GetItemWorker(ListViewItem item)
        {
            return item == null ? null : (ItemBackgroundWorker)item.Tag;
        }

        private bool AnyBusy()
        {
            return GetBusyItemCount() > 0;
        }

        private int GetBusyItemCount()
        {
            return listViewEx.Items.Cast<ListViewItem>()
                .Count(item => GetItemWorker(item).IsBusy);
        }

        private void UpdateButtons()
        {
            var selectedWorker = GetItemWorker(GetSelectedItem());
            buttonSynchronize.Enabled = selectedWorker != null && !selectedWorker.IsBusy;

            var anyBusy = AnyBusy();
            // The batch and Close buttons stay disabled while any worker runs or a sequential run
            // is still pending.
            buttonSynchronizeAll.Enabled = !anyBusy && _nextSyncItemIndex == 0;
            buttonPreview.Enabled = selectedWorker != null && !selectedWorker.IsBusy && _nextSyncItemIndex == 0;
            buttonPreviewAll.Enabled = !anyBusy && _nextSyncItemIndex == 0;

            buttonClose.Enabled = !anyBusy && _nextSyncItemIndex == 0;
            buttonStop.Enabled = anyBusy;
        }

        private void listViewEx_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        /// <summary>
        /// Starts at most one worker per call: it scans from the saved index, skips busy rows,
        /// starts the first idle one and leaves the index just past it. With 3 rows: 0 starts
        /// (index 1), each completion starts 1 then 2 (index 3), and the next completion finds
        /// none, resets to 0 and returns false.
        /// </summary>
        public bool RunSync(bool preview, bool autoClose)
        {
            while (_nextSyncItemIndex < listViewEx.Items.Count)
            {
                if (RunWork(listViewEx.Items[_nextSyncItemIndex], preview, autoClose))
                {
                    _nextSyncItemIndex++;
                    return true;
                }

                _nextSyncItemIndex++;
            }

            _nextSyncItemIndex = 0;
            return false;
        }

        private void buttonSynchronize_Click(object sender, EventArgs e)
        {
            SettingsManager.Store(VisioWindow.Document, documentSettings);
            RunWork(GetSelectedItem(), false, false);
        }

        private void buttonSynchronizeAll_Click(object sender, EventArgs e)
        {
            SettingsManager.Store(VisioWindow.Document, documentSettings);
            RunSync(false, false);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            SettingsManager.Store(VisioWindow.Document, documentSettings);
            Close();
        }

        private void buttonPreview_Click(object sender, EventArgs e)
        {
            SettingsManager.Store(VisioWindow.Document, documentSettings);
            RunWork(GetSelectedItem(), true, false);
        }

        /// <summary>
        /// CancelAsync only sets CancellationPending; the completion handler still runs for each
        /// worker and sees the flag, which ends a sequential run.
        /// </summary>
        private void buttonStop_Click(object sender, EventArgs e)
        {
            foreach (ListViewItem item in listViewEx.Items)
            {
                var worker = GetItemWorker(item);
                if (worker.IsBusy)
                {
                    worker.CancelAsync();
                }
            }
        }

        private void buttonPreviewAll_Click(object sender, EventArgs e)
        {
            SettingsManager.Store(VisioWindow.Document, documentSettings);
            RunSync(true, false);
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private Button buttonStop;
        private Button buttonClose;
        private Button buttonSynchronizeAll;
        private Button buttonSynchronize;
        private Button buttonPreviewAll;
        private Button buttonPreview;
        private ColumnHeader columnDataSource;
        private ColumnHeader columnLastUpdated;
        private ColumnHeader columnProgress;
        private ColumnHeader columnRead;
        private ColumnHeader columnWrite;
        private ListViewEx listViewEx;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            Label label1;
            var resources = new ComponentResourceManager(typeof(FormRefresh));
            buttonStop = new Button();
            buttonClose = new Button();
            buttonSynchronizeAll = new Button();
            buttonSynchronize = new Button();
            buttonPreviewAll = new Button();
            buttonPreview = new Button();
            columnDataSource = new ColumnHeader();
            columnLastUpdated = new ColumnHeader();
            columnProgress = new ColumnHeader();
            columnRead = new ColumnHeader();
            columnWrite = new ColumnHeader();
            listViewEx = new ListViewEx();
            label1 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.BorderStyle = BorderStyle.Fixed3D;
            label1.Name = "label1";
            // 
            // buttonStop
            // 
            resources.ApplyResources(buttonStop, "buttonStop");
            buttonStop.Name = "buttonStop";
            buttonStop.UseVisualStyleBackColor = true;
            buttonStop.Click += buttonStop_Click;
            // 
            // buttonClose
            // 
            resources.ApplyResources(buttonClose, "buttonClose");
            buttonClose.DialogResult = DialogResult.OK;
            buttonClose.Name = "buttonClose";
            buttonClose.UseVisualStyleBackColor = true;
            buttonClose.Click += buttonClose_Click;
            // 
            // buttonSynchronizeAll
            // 
            resources.ApplyResources(buttonSynchronizeAll, "buttonSynchronizeAll");
            buttonSynchronizeAll.Name = "buttonSynchronizeAll";
            buttonSynchronizeAll.UseVisualStyleBackColor = true;
            buttonSynchronizeAll.Click += buttonSynchronizeAll_Click;
            // 
            // buttonSynchronize
            // 
            resources.ApplyResources(buttonSynchronize, "buttonSynchronize");
            buttonSynchronize.Name = "buttonSynchronize";
            buttonSynchronize.UseVisualStyleBackColor = true;
            buttonSynchronize.Click += buttonSynchronize_Click;
            // 
            // buttonPreviewAll
            // 
            resources.ApplyResources(buttonPreviewAll, "buttonPreviewAll");
            buttonPreviewAll.Name = "buttonPreviewAll";
            buttonPreviewAll.UseVisualStyleBackColor = true;
            buttonPreviewAll.Click += buttonPreviewAll_Click;
            // 
            // buttonPreview
            // 
            resources.ApplyResources(buttonPreview, "buttonPreview");
            buttonPreview.Name = "buttonPreview";
            buttonPreview.UseVisualStyleBackColor = true;
            buttonPreview.Click += buttonPreview_Click;
            // 
            // columns
            // 
            resources.ApplyResources(columnDataSource, "columnDataSource");
            resources.ApplyResources(columnLastUpdated, "columnLastUpdated");
            resources.ApplyResources(columnProgress, "columnProgress");
            resources.ApplyResources(columnRead, "columnRead");
            resources.ApplyResources(columnWrite, "columnWrite");
            // 
            // listViewEx
            // 
            resources.ApplyResources(listViewEx, "listViewEx");
            listViewEx.Columns.AddRange(new[] { columnDataSource, columnLastUpdated, columnProgress, columnRead, columnWrite });
            listViewEx.FullRowSelect = true;
            listViewEx.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            listViewEx.HideSelection = false;
            listViewEx.Name = "listViewEx";
            listViewEx.UseCompatibleStateImageBehavior = false;
            listViewEx.View = View.Details;
            listViewEx.SelectedIndexChanged += listViewEx_SelectedIndexChanged;
            // 
            // FormRefresh
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = buttonClose;
            Controls.Add(buttonPreviewAll);
            Controls.Add(buttonPreview);
            Controls.Add(buttonSynchronizeAll);
            Controls.Add(buttonSynchronize);
            Controls.Add(label1);
            Controls.Add(listViewEx);
            Controls.Add(buttonClose);
            Controls.Add(buttonStop);
            Name = "FormRefresh";
            ShowIcon = false;
            Load += FormRefresh_Load;
            ResumeLayout(false);
        }

        /// <summary>
        /// Carries one row's run parameters (preview, auto-close) into the work and completion
        /// handlers; Status is written when a run completes.
        /// </summary>
        private class ItemBackgroundWorker : BackgroundWorker
        {
            public int RecordsetId;
            public bool Preview;
            public int Index;
            public bool AutoClose;
            public SyncStatus Status;
        }

        /// <summary>
        /// Column indices for the list; Status is both the text column and the slot where the
        /// progress bar is embedded.
        /// </summary>
        static class Column
        {
            public const int DataSource = 0;
            public const int LastUpdated = 1;
            public const int Status = 2;
            public const int Read = 3;
            public const int Write = 4;
        }
        #endregion
    }
}
