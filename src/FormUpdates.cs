/*
 * Lists the pending sync differences for the document in one Visio window and lets the user pick
 * what happens to each one before running the sync. RefreshList fetches the UpdateInfo rows for
 * the window's document, keeps those allowed by the three status checkboxes, and sizes the virtual
 * ListView. listView_RetrieveVirtualItem then builds each visible row on demand from that cached
 * list. Context-menu handlers write UpdateAction on the cached rows and redraw them, either one
 * row at a time or for every row with the same key. _listItems stays null until RefreshList runs,
 * and the menu, double-click and row builders all index into it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Microsoft.Office.Interop.Visio;

using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using Window = Microsoft.Office.Interop.Visio.Window;

namespace BackSync
{
    public partial class FormUpdates : Form
    {
        private readonly Addin _thisAddin;
        private readonly Window _window;
        private List<UpdateInfo> _listItems;
        private bool _showModified;
        private bool _showAdded;
        private bool _showMissing;
        /// <summary>
        /// Created once per form from DefaultFont, as is _boldFont, and reused for every row, so
        /// drawing a row never allocates a font.
        /// </summary>
        private readonly Font _strikeoutFont = new Font(DefaultFont, FontStyle.Strikeout);
        private readonly Font _boldFont = new Font(DefaultFont, FontStyle.Bold);

        /// <summary>
        /// The designer checks all three filter boxes, so the flags copied here start true and the
        /// first RefreshList shows every status. Apply stays disabled until a refresh finds at
        /// least one visible row.
        /// </summary>
        public FormUpdates(Addin thisAddin, Window window)
        {
            _thisAddin = thisAddin;
            _window = window;
            InitializeComponent();
            _showModified = checkBoxModified.Checked;
            _showAdded = checkBoxNew.Checked;
            _showMissing = checkBoxMissing.Checked;

            buttonApply.Enabled = false;
        }

        /// <summary>
        /// Sorts statuses into the three checkbox groups: Conflict and the two Mod statuses go with
        /// Modified, the Added pair with New, the Deleted pair with Missing. None and any other
        /// status are always shown. For example, a ModShape row is dropped when Modified is
        /// unchecked.
        /// </summary>
        private bool ShouldShowItem(UpdateInfo info)
        {
            switch (info.UpdateStatus)
            {
                case UpdateStatus.Conflict:
                case UpdateStatus.ModSource:
                case UpdateStatus.ModShape:
                    return _showModified;
                case UpdateStatus.AddedSourceValue:
                case UpdateStatus.AddedShapeValue:
                    return _showAdded;
                case UpdateStatus.DeletedSourceValue:
                case UpdateStatus.DeletedShapeValue:
                    return _showMissing;
                default:
                    return true;
            }
        }

        private List<UpdateInfo> Items => _listItems;

        /// <summary>
        /// Virtual mode keeps no stored items, so this redraw makes the control call
        /// RetrieveVirtualItem again and rebuild the row from its updated UpdateInfo.
        /// </summary>
        private void RefreshItem(int index)
        {
            listView.RedrawItems(index, index, false);
        }

        public void RefreshList()
        {
            // Queries the whole document on every call, so filter changes and refreshes always
            // start from fresh data. Filtering happens here, not when rows are drawn.
            _listItems = _thisAddin.DocumentManager.GetDocumentUpdateInfos(_window.Document.ID).Where(ShouldShowItem).ToList();

            // Setting zero first makes the size really change even when the new count equals the
            // old one, so the control rebuilds every row instead of keeping rows from the previous
            // list.
            listView.VirtualListSize = 0;
            listView.VirtualListSize = _listItems.Count;
            // Depends only on visible rows, so unchecking every filter disables Apply even when
            // hidden differences exist.
            buttonApply.Enabled = _listItems.Count > 0;
        }

        /// <summary>
        /// Each item first takes the selection state, then is narrowed with &amp;= for every
        /// selected row, so it stays enabled only if every selected row allows it. For example,
        /// selecting a Conflict row together with an AddedShapeValue row disables both Use items
        /// and all add, delete and break items. Ignore stays enabled because it is not narrowed in
        /// the loop.
        /// </summary>
        private void contextMenu_Opening(object sender, CancelEventArgs e)
        {
            var selectedAny = listView.SelectedIndices.Count > 0;

            menuItemUseShape.Enabled = selectedAny;
            menuItemUseSource.Enabled = selectedAny;
            menuItemDeleteShape.Enabled = selectedAny;
            menuItemBreakDataConnection.Enabled = selectedAny;
            menuItemIgnore.Enabled = selectedAny;

            menuItemDeleteSource.Enabled = selectedAny;
            menuItemAddSource.Enabled = selectedAny;
            menuItemRevertAction.Enabled = selectedAny;

            if (!selectedAny)
            {
                // The menu still opens, but with nothing selected every item stays disabled.
                return;
            }

            foreach (int index in listView.SelectedIndices)
            {
                UpdateInfo info = Items[index];
                // Taking one side's value needs both sides present, so only None, Conflict and the
                // two Mod statuses qualify.
                menuItemUseShape.Enabled &= info.UpdateStatus == UpdateStatus.None ||
                                            info.UpdateStatus == UpdateStatus.Conflict ||
                                            info.UpdateStatus == UpdateStatus.ModShape ||
                                            info.UpdateStatus == UpdateStatus.ModSource;

                menuItemUseSource.Enabled &= info.UpdateStatus == UpdateStatus.None ||
                                             info.UpdateStatus == UpdateStatus.Conflict ||
                                             info.UpdateStatus == UpdateStatus.ModShape ||
                                             info.UpdateStatus == UpdateStatus.ModSource;

                // A value that exists only on the shape side (shape added or source missing) can
                // be removed from the shape, disconnected, or pushed into the source.
                menuItemDeleteShape.Enabled &= info.UpdateStatus == UpdateStatus.AddedShapeValue ||
                                               info.UpdateStatus == UpdateStatus.DeletedSourceValue;

                menuItemBreakDataConnection.Enabled &= info.UpdateStatus == UpdateStatus.AddedShapeValue ||
                                                       info.UpdateStatus == UpdateStatus.DeletedSourceValue;

                menuItemAddSource.Enabled &= info.UpdateStatus == UpdateStatus.AddedShapeValue ||
                                             info.UpdateStatus == UpdateStatus.DeletedSourceValue;

                // A value that exists only on the source side can be deleted from the source.
                menuItemDeleteSource.Enabled &= info.UpdateStatus == UpdateStatus.AddedSourceValue ||
                                                info.UpdateStatus == UpdateStatus.DeletedShapeValue;

                // Revert is offered only when every selected row already has a non-default action.
                menuItemRevertAction.Enabled &= info.UpdateAction != UpdateAction.Default;
            }
        }

        /// <summary>
        /// Works per row, unlike the add, delete, break and ignore handlers, which act on every row
        /// sharing the selected row's key.
        /// </summary>
        private void menuItemUseSource_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemAction(index, UpdateAction.UpdateUsingSource);
            }
        }

        private void menuItemUseShape_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemAction(index, UpdateAction.UpdateUsingShape);
            }
        }

        private void menuItemDeleteSource_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemGroupAction(index, UpdateAction.DeleteSource);
            }
        }

        private void menuItemAddSource_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemGroupAction(index, UpdateAction.AddSource);
            }
        }

        /// <summary>
        /// A negative index is ignored.
        /// </summary>
        private void SetItemAction(int index, UpdateAction action)
        {
            if (index < 0)
            {
                return;
            }

            Items[index].UpdateAction = action;
            RefreshItem(index);
        }

        /// <summary>
        /// Applies the action to every listed row whose Key equals the given row's key element by
        /// element, so one click covers all property rows of the same record. Only rows in the
        /// filtered list are changed; rows hidden by a checkbox keep their action. Each call scans
        /// the whole list, so cost grows with list size times selection size.
        /// </summary>
        private void SetItemGroupAction(int index, UpdateAction action)
        {
            for (var otherIndex = 0; otherIndex < _listItems.Count; otherIndex++)
            {
                if (Items[otherIndex].Key.SequenceEqual(Items[index].Key))
                {
                    SetItemAction(otherIndex, action);
                }
            }
        }

        private void menuItemDeleteShape_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemGroupAction(index, UpdateAction.DeleteShape);
            }
        }

        private void menuItemBreakDataConnection_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemGroupAction(index, UpdateAction.BreakDataConnection);
            }
        }

        /// <summary>
        /// Undoes an action at the scope it was set with: per-row actions reset one row, and group
        /// actions reset every row with the same key. Rows already at Default are left alone.
        /// </summary>
        private void menuItemRevertAction_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                switch (Items[index].UpdateAction)
                {
                    case UpdateAction.UpdateUsingShape:
                    case UpdateAction.UpdateUsingSource:
                        SetItemAction(index, UpdateAction.Default);
                        break;
                    case UpdateAction.AddSource:
                    case UpdateAction.DeleteSource:
                    case UpdateAction.BreakDataConnection:
                    case UpdateAction.DeleteShape:
                    case UpdateAction.Ignore:
                        SetItemGroupAction(index, UpdateAction.Default);
                        break;
                }
            }
        }

        /// <summary>
        /// With several rows selected, each shape is centred in turn, so the view ends on the last
        /// one.
        /// </summary>
        private void listView_DoubleClick(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SelectVisioShape(Items[index]);
            }
        }

        private void SelectVisioShape(UpdateInfo info)
        {
            // Rows with a ShapeId of zero are skipped and do not move the view.
            if (info.ShapeId == 0)
            {
                return;
            }

            // activate canvas
            Page page = _window.Document.Pages.ItemFromID[info.PageId];
            Shape shape = page.Shapes.ItemFromID[info.ShapeId];
            // Switches the window to the shape's page before centring, since centring acts on the
            // page being shown.
            _window.Page = page.Name;
            _window.CenterViewOnShape(shape, VisCenterViewFlags.visCenterViewSelectShape);
        }

        /// <summary>
        /// Strikes through the key and property cells when the user chose to delete the source or
        /// the shape.
        /// </summary>
        private Font GetRowFont(UpdateInfo info)
        {
            if (info.UpdateAction == UpdateAction.DeleteSource || info.UpdateAction == UpdateAction.DeleteShape)
            {
                return _strikeoutFont;
            }

            return listView.Font;
        }

        /// <summary>
        /// Uses the effective action from GetAutoUpdateAction, not the stored one, so a side the
        /// sync will overwrite on its own also shows as struck. The source value is struck when the
        /// shape wins or the source is deleted. Otherwise it falls back to the row font.
        /// </summary>
        private Font GetSourceFont(UpdateInfo info)
        {
            UpdateAction actualAction =
                RecordsetProcessor.GetAutoUpdateAction(info);

            if (actualAction == UpdateAction.UpdateUsingShape || actualAction == UpdateAction.DeleteSource)
            {
                return _strikeoutFont;
            }

            return GetRowFont(info);
        }

        /// <summary>
        /// The original value is struck whenever either side wins, because the other side's value
        /// replaces it.
        /// </summary>
        private Font GetOldFont(UpdateInfo info)
        {
            UpdateAction actualAction =
                RecordsetProcessor.GetAutoUpdateAction(info);

            if (actualAction == UpdateAction.UpdateUsingShape || actualAction == UpdateAction.UpdateUsingSource)
            {
                return _strikeoutFont;
            }

            return GetRowFont(info);
        }

        /// <summary>
        /// The shape value is struck when the source wins or the shape is deleted.
        /// </summary>
        private Font GetShapeFont(UpdateInfo info)
        {
            UpdateAction actualAction =
                RecordsetProcessor.GetAutoUpdateAction(info);

            if (actualAction == UpdateAction.UpdateUsingSource || actualAction == UpdateAction.DeleteShape)
            {
                return _strikeoutFont;
            }

            return GetRowFont(info);
        }

        /// <summary>
        /// Bold marks a row whose action the user set explicitly. Default rows use DefaultFont
        /// rather than listView.Font.
        /// </summary>
        private Font GetActionFont(UpdateInfo info)
        {
            return info.UpdateAction != UpdateAction.Default ? _boldFont : DefaultFont;
        }

        /// <summary>
        /// Colours only the side that changed. Conflict is pink on both the source and the shape
        /// cells.
        /// </summary>
        private Color GetSourceColor(UpdateInfo info)
        {
            switch (info.UpdateStatus)
            {
                case UpdateStatus.Conflict:
                    return Color.LightPink;
                case UpdateStatus.ModSource:
                    return Color.PaleGreen;
                case UpdateStatus.AddedSourceValue:
                    return Color.LemonChiffon;
                case UpdateStatus.DeletedSourceValue:
                    return Color.LightCyan;
                default:
                    return listView.BackColor;
            }
        }

        private Color GetShapeColor(UpdateInfo info)
        {
            switch (info.UpdateStatus)
            {
                case UpdateStatus.Conflict:
                    return Color.LightPink;
                case UpdateStatus.ModShape:
                    return Color.PaleGreen;
                case UpdateStatus.AddedShapeValue:
                    return Color.LemonChiffon;
                case UpdateStatus.DeletedShapeValue:
                    return Color.LightCyan;
                default:
                    return listView.BackColor;
            }
        }

        /// <summary>
        /// Missing.Value is shown as an empty cell.
        /// </summary>
        private string FormatValue(object val)
        {
            return val == Missing.Value ? "" : val.ToString();
        }

        /// <summary>
        /// Shows the effective action, so rows left at Default still show what the sync will do to
        /// them.
        /// </summary>
        private string FormatUpdateAction(UpdateInfo info)
        {
            UpdateAction action = RecordsetProcessor.GetAutoUpdateAction(info);
            return EnumUtils.GetUpdateActionText(action);
        }

        /// <summary>
        /// Falls back to RowId when the key has no values. For example, values "A" and 7 give
        /// "A|7".
        /// </summary>
        private string FormatKey(UpdateInfo info)
        {
            return info.Key.Values.Count == 0
                ? info.RowId.ToString(CultureInfo.InvariantCulture)
                : string.Join("|", info.Key.Values);
        }

        private void listView_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            UpdateInfo info = Items[e.ItemIndex];

            // The cell order must match the designer's columns: key, property, source, original,
            // shape, status, action.
            e.Item = new ListViewItem(new[]
            {
                FormatKey(info),
                info.ColumnName,
                FormatValue(info.NewValue),
                FormatValue(info.OldValue),
                FormatValue(info.ShapeValue),
                FormatUpdateStatus(info.UpdateStatus),
                FormatUpdateAction(info)
            })
            {
                // Needed so the per-cell fonts and colours set below take effect; otherwise every
                // cell would use the item's style.
                UseItemStyleForSubItems = false
            };

            ListViewItem item = e.Item;

            //rows
            item.SubItems[0].Font = GetRowFont(info);
            item.SubItems[1].Font = GetRowFont(info);

            //source
            item.SubItems[2].BackColor = GetSourceColor(info);
            // The original-value column never gets a status colour.
            item.SubItems[3].BackColor = listView.BackColor;

            //shape
            item.SubItems[4].BackColor = GetShapeColor(info);

            //fonts
            item.SubItems[2].Font = GetSourceFont(info);
            item.SubItems[3].Font = GetOldFont(info);
            item.SubItems[4].Font = GetShapeFont(info);

            //action
            item.SubItems[6].Font = GetActionFont(info);
        }

        /// <summary>
        /// Returns localized resource strings. An unknown status gives an empty cell.
        /// </summary>
        private string FormatUpdateStatus(UpdateStatus updateStatus)
        {
            switch (updateStatus)
            {
                case UpdateStatus.None:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_No_Change;
                case UpdateStatus.Conflict:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Conflict;
                case UpdateStatus.ModShape:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Shape_Changed;
                case UpdateStatus.ModSource:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Source_Changed;
                case UpdateStatus.AddedShapeValue:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Shape_Added;
                case UpdateStatus.AddedSourceValue:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Source_Added;
                case UpdateStatus.DeletedShapeValue:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Shape_Missing;
                case UpdateStatus.DeletedSourceValue:
                    return BackSync.Properties.Resources.FormUpdates_FormatUpdateStatus_Source_Missing;
                default:
                    return string.Empty;
            }
        }

        private void buttonApply_Click(object sender, EventArgs e)
        {
            // When the licence has expired, the about prompt is shown and no sync runs.
            if (License.Expired)
            {
                FormAbout.PromptAbout();
                return;
            }

            DialogRunner runner = _thisAddin.DocumentManager.ShowUpdateDialog(_window);
            // Shares the dialog path with Refresh and differs only in the first argument passed to
            // RunSync.
            runner.RunSync(false, true);
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            if (License.Expired)
            {
                FormAbout.PromptAbout();
                return;
            }

            DialogRunner runner = _thisAddin.DocumentManager.ShowUpdateDialog(_window);
            // Same as Apply except that RunSync receives true as its first argument.
            runner.RunSync(true, true);
        }

        private void menuItemIgnore_Click(object sender, EventArgs e)
        {
            foreach (int index in listView.SelectedIndices)
            {
                SetItemGroupAction(index, UpdateAction.Ignore);
            }
        }

        /// <summary>
        /// Hooked to Click rather than CheckedChanged, so a change to Checked made in code does not
        /// reach this handler, unlike the other two boxes.
        /// </summary>
        private void checkBoxModified_Click(object sender, EventArgs e)
        {
            _showModified = checkBoxModified.Checked;
            RefreshList();
        }

        private void checkBoxNew_CheckedChanged(object sender, EventArgs e)
        {
            // Every toggle re-queries and refilters the list, so the visible rows and their
            // indices change. Any selection made before the toggle no longer points at the same
            // rows.
            _showAdded = checkBoxNew.Checked;
            RefreshList();
        }

        private void checkBoxMissing_CheckedChanged(object sender, EventArgs e)
        {
            _showMissing = checkBoxMissing.Checked;
            RefreshList();
        }
    }
}
