/*
 * Checks how the add-in finds and applies differences between the source table and the linked
 * shapes. ChangedDrawing sets up one row for each kind of difference, and Drawing.Run previews or
 * syncs all recordsets. Each test then reads the UpdateInfos the add-in keeps for the document and
 * checks both sides.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BackSync.Properties;
using Xunit;

namespace BackSync.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Row 1 changed in the source, row 2 in its shape, row 3 on both sides, row 4 deleted from
        /// the source and row 5's shape deleted.
        /// </summary>
        private static Drawing ChangedDrawing()
        {
            var drawing = new Drawing();
            // Only source-side changes are made here: row 1 edited, row 3 given a value that will
            // conflict, row 4 removed.
            drawing.Sql("UPDATE items SET value = '11' WHERE id = 1; UPDATE items SET value = '33' WHERE id = 3; DELETE FROM items WHERE id = 4");
            drawing.SetValue(2, "22");
            // Row 3 is changed in its shape too, to a different value, which makes it a conflict.
            drawing.SetValue(3, "333");
            drawing.Shape(5).Delete();
            return drawing;
        }

        private static UpdateStatus StatusOf(Drawing drawing, int id) =>
            drawing.UpdateInfos.First(ui => (string)ui.Key["id"] == id.ToString()).UpdateStatus;

        [Fact]
        public void PreviewFindsEachKindOfDifferenceAndChangesNothing()
        {
            var drawing = ChangedDrawing();
            drawing.Run(true);

            Assert.Equal(UpdateStatus.ModSource, StatusOf(drawing, 1));
            Assert.Equal(UpdateStatus.ModShape, StatusOf(drawing, 2));
            Assert.Equal(UpdateStatus.Conflict, StatusOf(drawing, 3));
            Assert.Equal(UpdateStatus.DeletedSourceValue, StatusOf(drawing, 4));
            Assert.Equal(UpdateStatus.DeletedShapeValue, StatusOf(drawing, 5));
            // Four rows report a deleted shape, row 5 among them.
            Assert.Equal(4, drawing.UpdateInfos.Count(ui => ui.UpdateStatus == UpdateStatus.DeletedShapeValue));
            // The preview writes nothing: the source, the shape values and shape 4 all stay as
            // they were.
            Assert.Equal("20", drawing.Scalar("SELECT value FROM items WHERE id = 2"));
            Assert.Equal("10", drawing.Value(1));
            Assert.NotNull(drawing.Shape(4));
        }

        [Fact]
        public void DoubleClickInThePanelShowsTheRowsShape()
        {
            var drawing = new Drawing();
            drawing.Shape(1).Delete();
            drawing.SetValue(3, "33");
            drawing.Run(true);

            // Shape 3 now stands second on its page: the panel finds it by its ID.
            var panel = drawing.Addin.DocumentManager.GetWindowPanel(drawing.Window);
            Drawing.Find<ListView>(panel, "listView").SelectedIndices.Add(drawing.UpdateInfos.FindIndex(ui => ui.UpdateStatus == UpdateStatus.ModShape));
            // Calls the panel's private double-click handler directly, with a null sender.
            typeof(FormUpdates).GetMethod("listView_DoubleClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, EventArgs.Empty });
            Assert.Same(drawing.Shape(3), drawing.Window.Selection.PrimaryItem);
        }

        [Fact]
        public void SynchronizeAppliesBothWaysAndKeepsTheConflict()
        {
            var drawing = ChangedDrawing();
            // Shape 4 is kept in a variable because the sync leaves it without a link to check
            // afterwards.
            var shape4 = drawing.Shape(4);
            drawing.Run(false);

            Assert.Equal("22", drawing.Scalar("SELECT value FROM items WHERE id = 2"));
            Assert.Equal("11", drawing.Value(1));
            shape4.GetLinkedDataRecordsetIDs(out var links);
            Assert.Empty(links);
            // After the sync only the conflict is left; each other difference was applied or
            // resolved.
            Assert.Equal(UpdateStatus.Conflict, drawing.UpdateInfos.Single().UpdateStatus);

            drawing.Run(false);
            // Syncing again touches neither side of a conflict: the source keeps 33 and the row
            // count stays 4.
            Assert.Equal(UpdateStatus.Conflict, drawing.UpdateInfos.Single().UpdateStatus);
            Assert.Equal("33", drawing.Scalar("SELECT value FROM items WHERE id = 3"));
            Assert.Equal("4", drawing.Scalar("SELECT COUNT(*) FROM items"));
        }

        [Fact]
        public void ChosenActionsAreApplied()
        {
            var drawing = ChangedDrawing();
            drawing.Run(true);
            foreach (var info in drawing.UpdateInfos)
                info.UpdateAction = StatusOf(drawing, 3) == info.UpdateStatus ? UpdateAction.UpdateUsingShape
                    : info.UpdateStatus == UpdateStatus.DeletedSourceValue ? UpdateAction.AddSource
                    : info.UpdateStatus == UpdateStatus.DeletedShapeValue ? UpdateAction.DeleteSource
                    : UpdateAction.Ignore;
            drawing.Run(false);

            Assert.Equal("333", drawing.Scalar("SELECT value FROM items WHERE id = 3"));
            Assert.Equal("Filter", drawing.Scalar("SELECT name FROM items WHERE id = 4"));
            Assert.Equal("0", drawing.Scalar("SELECT COUNT(*) FROM items WHERE id = 5"));
            // The ignored row 2 stays different: the source keeps 20 while the shape keeps 22.
            Assert.Equal("20", drawing.Scalar("SELECT value FROM items WHERE id = 2"));
            Assert.Equal("22", drawing.Value(2));
            // Once the chosen actions are applied, no update info remains, not even for ignored
            // rows.
            Assert.Empty(drawing.UpdateInfos);
        }

        [Fact]
        public void DeletedSourceRowDeletesTheShapeWhenSettingsSaySo()
        {
            var info = new UpdateInfo { UpdateStatus = UpdateStatus.DeletedSourceValue };
            // By default a row deleted at the source only breaks the shape's data link.
            Assert.Equal(UpdateAction.BreakDataConnection, RecordsetProcessor.GetAutoUpdateAction(info));
            Settings.Default.DefaultToDeleteShape = true;
            try
            {
                var drawing = ChangedDrawing();
                drawing.Run(false);
                // With DefaultToDeleteShape on, the sync deletes shape 4.
                Assert.Null(drawing.Shape(4));
            }
            finally
            {
                Settings.Default.DefaultToDeleteShape = false;
            }
        }

        [Fact]
        public void WriteBoxOffLeavesTheSourceUntouched()
        {
            var drawing = ChangedDrawing();
            // Listing the recordset ID turns off writing to that recordset.
            drawing.Settings.DisableWriteRecordsetIds.Add(drawing.Recordset.ID);
            drawing.Run(false);

            Assert.Equal("20", drawing.Scalar("SELECT value FROM items WHERE id = 2"));
            Assert.Equal("22", drawing.Value(2));
            // Source changes still reach the shapes while writing is off.
            Assert.Equal("11", drawing.Value(1));
        }

        [Fact]
        public void StopAppliesNothing()
        {
            var drawing = ChangedDrawing();
            // Adds rows 6 to 5000 so the sync runs long enough for Stop to be pressed while it is
            // going.
            drawing.Sql("INSERT INTO items (id, name) WITH RECURSIVE n(i) AS (SELECT 6 UNION ALL SELECT i + 1 FROM n WHERE i < 5000) SELECT i, 'new' FROM n");
            string status = null;
            drawing.Run(false, form =>
            {
                Assert.True(Drawing.Find<Button>(form, "buttonStop").Enabled);
                Drawing.Find<Button>(form, "buttonStop").PerformClick();
                // The status is read while the form is closing, before it is disposed.
                form.FormClosing += (sender, e) => status = Drawing.Find<ListView>(form, "listViewEx").Items[0].SubItems[2].Text;
            });

            Assert.Equal(SyncStatus.Cancelled.GetSyncStatusText(), status);
            Assert.Equal("20", drawing.Scalar("SELECT value FROM items WHERE id = 2"));
            // After Stop neither side changed: source row 2 keeps 20 and shape 1 keeps 10.
            Assert.Equal("10", drawing.Value(1));
        }

        [Fact]
        public void UnreadableSourceIsAnError()
        {
            var drawing = new Drawing();
            // Renaming the table makes the recordset's query fail.
            drawing.Sql("ALTER TABLE items RENAME TO gone");
            // The processor is built directly with its own worker, so its exception reaches the
            // test instead of the dialog.
            var processor = new RecordsetProcessor(drawing.Recordset, true, drawing.UpdateInfos, new System.ComponentModel.BackgroundWorker { WorkerReportsProgress = true });
            Assert.ThrowsAny<System.Exception>(() => processor.ProcessRecordset(drawing.Settings));
        }

        [Fact]
        public void WithoutPrimaryKeyRowsMatchByPosition()
        {
            var drawing = new Drawing(keyColumn: null);
            drawing.Sql("UPDATE items SET value = '11' WHERE id = 1");
            drawing.Run(true);

            var info = drawing.UpdateInfos.Single();
            Assert.Equal(UpdateStatus.ModSource, info.UpdateStatus);
            // Without a key column the key is empty, and the changed first row is found by its row
            // ID.
            Assert.Empty(info.Key);
            Assert.Equal(drawing.Recordset.GetDataRowIDs("")[0], info.RowId);
        }
    }
}
