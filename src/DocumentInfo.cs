/*
 * Keeps shape data bindings in one Visio document in step with its data recordsets, using settings
 * loaded once when the object is built. The constructor subscribes four document events;
 * shape-link, text-edit and shape-add handlers pass work to RecordsetProcessor along with those
 * settings, while the recordset-changed handler is empty. When a shape with linked data arrives
 * through Duplicate, Paste or drag-duplicate and the user setting asks for it, a dialog collects
 * new field values and the links are broken inside one undo scope.
 */
using BackSync.Properties;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IVisio = Microsoft.Office.Interop.Visio;

namespace BackSync
{
    public class DocumentInfo
    {
        private readonly IVisio.Document _doc;

        /// <summary>
        /// Read from SettingsManager once in the constructor; every handler checks this same
        /// object.
        /// </summary>
        private readonly DocumentSettings _docSettings;

        public List<UpdateInfo> UpdateInfos;

        public PanelFrame PanelFrame;

        public FormRefresh FormRefresh;

        /// <summary>
        /// The subscriptions below give the document delegates that point back to this object.
        /// </summary>
        public DocumentInfo(IVisio.Document doc)
        {
            _doc = doc;
            _docSettings = SettingsManager.Load(doc);
            UpdateInfos = new List<UpdateInfo>();
            _doc.ShapeAdded += DocOnShapeAdded;
            _doc.ShapeExitedTextEdit += DocOnShapeExitedTextEdit;
            _doc.Pages.ShapeLinkAdded += PagesOnShapeLinkAdded;
            _doc.DataRecordsets.DataRecordsetChanged += DataRecordsetsOnDataRecordsetChanged;
        }

        private void DataRecordsetsOnDataRecordsetChanged(IVisio.DataRecordsetChangedEvent dataRecordsetChanged)
        {
        }

        /// <summary>
        /// Raised when a shape is linked to a data row; either binding option triggers the cell
        /// update, and the settings travel with the call.
        /// </summary>
        private void PagesOnShapeLinkAdded(IVisio.Shape shape, int dataRecordsetId, int dataRowId)
        {
            if (_docSettings.BindUnderscore || _docSettings.BindText)
                RecordsetProcessor.UpdateShapeUnderscoreCells(shape, dataRecordsetId, _docSettings);
        }

        /// <summary>
        /// Only the text binding option matters once text editing ends.
        /// </summary>
        private void DocOnShapeExitedTextEdit(IVisio.Shape shape)
        {
            if (_docSettings.BindText)
                RecordsetProcessor.UpdateShapeTextFormula(shape, _docSettings);
        }

        private void DocOnShapeAdded(IVisio.Shape shape)
        {
            // Shapes with no linked recordsets return here, before any cell update or break-link
            // prompt.
            shape.GetLinkedDataRecordsetIDs(out var linkedRecordsetIds);
            if (linkedRecordsetIds.Length == 0) return;
            if (_docSettings.BindUnderscore || _docSettings.BindText)
            {
                // A shape can be linked to several recordsets, so each ID is updated on its own.
                foreach (int datarecordsetId in linkedRecordsetIds)
                {
                    RecordsetProcessor.UpdateShapeUnderscoreCells(shape, datarecordsetId, _docSettings);
                }
            }
            var app = shape.Application;
            // The break-link prompt is shown only while Visio's Duplicate, Paste or drag-duplicate
            // command runs, so other ways of adding a shape leave the links alone.
            if (!app.IsInScope[(int)IVisio.VisUICmds.visCmdUFEditDuplicate] && 
                !app.IsInScope[(int)IVisio.VisUICmds.visCmdUFEditPaste] && 
                !app.IsInScope[(int)IVisio.VisUICmds.visCmdDragDuplicate]) return;
            if (Settings.Default.BreakDataLinksOnAdd)
            {
                // The first call passes false and fills this dictionary, which the dialog is built
                // from; after OK the second call passes the dialog's fields with true.
                var dictionary = new Dictionary<string, string>();
                RecordsetProcessor.BreakConnection(shape, dictionary, false);
                // The owner is taken from the active window's handle so the dialog stays modal
                // over Visio.
                using (var window = DocumentManager.GetOwner(shape.Document.Application.ActiveWindow.WindowHandle32))
                using (var formNewRow = new FormNewRow(dictionary))
                {
                    // Cancel or closing the dialog leaves the links as they are.
                    if (formNewRow.ShowDialog(window) != DialogResult.OK) return;
                    // One undo scope makes the break a single undo step; on an exception it is
                    // closed with false, so the changes are discarded before the error is shown.
                    var undoScope = app.BeginUndoScope("Breaking connections");
                    try
                    {
                        RecordsetProcessor.BreakConnection(shape, formNewRow.NewFields, true);
                        app.EndUndoScope(undoScope, true);
                    }
                    catch (Exception ex)
                    {
                        app.EndUndoScope(undoScope, false);
                        MessageBox.Show(ex.Message, Resources.MessageBox_ErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
            }
        }
    }
}
