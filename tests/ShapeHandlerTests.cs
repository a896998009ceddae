/*
 * Checks how the add-in reacts to edits of linked shapes: text bound to a column, underscore
 * columns bound to cells, and a duplicated linked shape turned into a new source row. Each test
 * changes document settings through the Drawing or the stored Settings.Default and then acts on
 * shapes directly. Stored settings are set back in a finally block so later tests start from
 * defaults.
 */
using System.Linq;
using System.Windows.Forms;
using BackSync.Properties;
using Xunit;

namespace BackSync.Tests
{
    public class ShapeHandlerTests
    {
        [Fact]
        public void BoundTextShowsTheColumnAndTypedTextIsWrittenBack()
        {
            var drawing = new Drawing();
            drawing.Settings.BindText = true;
            drawing.Settings.TextColumnName = "name";
            // With text bound to the name column, a copy of row 1's shape shows that row's name.
            Assert.Equal("Pump", Example.Program.Duplicate(drawing.Shape(1)).Text);

            var shape = drawing.Shape(2);
            shape.Text = "Gate";
            // Leaving text edit is what hands the typed text to the add-in.
            drawing.Doc.ExitTextEdit(shape);
            Assert.Equal("Gate", shape.Text);
            drawing.Run(false);
            // The typed text reached the shape's data, so a sync writes it to the source.
            Assert.Equal("Gate", drawing.Scalar("SELECT name FROM items WHERE id = 2"));

            drawing.Settings.BindText = false;
            shape.Text = "Door";
            drawing.Doc.ExitTextEdit(shape);
            // With binding off, typed text no longer reaches Prop.name, which keeps the earlier
            // value.
            Assert.Equal("Gate", shape.CellsU["Prop.name"].ResultStr[""]);
        }

        [Fact]
        public void UnderscoreColumnsBindCellsWhenLinked()
        {
            var drawing = new Drawing();
            // Index 1 takes the second data row.
            var rowId = drawing.Recordset.GetDataRowIDs("")[1];
            var unbound = drawing.Doc.Pages[1].DrawRectangle(0, 0, 1, 1);
            unbound.LinkToData(drawing.Recordset.ID, rowId, false);
            // Linking before BindUnderscore is on must leave Width unbound.
            Assert.Equal(0, unbound.get_CellExistsU("Width", 0));

            drawing.Settings.BindUnderscore = true;
            drawing.Settings.HideUnderscore = true;
            var shape = drawing.Doc.Pages[1].DrawRectangle(0, 0, 1, 1);
            shape.LinkToData(drawing.Recordset.ID, rowId, false);
            // Width now reads the underscore column, so it shows the row's value 2.
            Assert.Equal("Prop._Width", shape.CellsU["Width"].FormulaU);
            Assert.Equal("2", shape.CellsU["Width"].ResultStr[""]);
            // HideUnderscore makes the Prop._Width row invisible.
            Assert.Equal("TRUE", shape.CellsU["Prop._Width.Invisible"].FormulaU);
        }

        [Fact]
        public void DuplicatedLinkedShapeBecomesANewRow()
        {
            var drawing = new Drawing();
            Settings.Default.BreakDataLinksOnAdd = true;
            try
            {
                Drawing.OnDialog<FormNewRow>(form =>
                {
                    // Types 6 as the new row's key and accepts the dialog.
                    form.Controls[0].Controls.OfType<TextBox>().First().Text = "6";
                    form.AcceptButton.PerformClick();
                });
                var copy = Example.Program.Duplicate(drawing.Shape(1));
                copy.GetLinkedDataRecordsetIDs(out var links);
                // With BreakDataLinksOnAdd on, the accepted copy loses its link until it is
                // synced.
                Assert.Empty(links);
                // One undo scope was ended, and its flag is true.
                Assert.True(drawing.Visio.EndedUndoScopes.Single().Value);

                drawing.Run(false);
                // The sync inserts row 6 with the copied name Pump and links the copy to it again.
                Assert.Equal("Pump", drawing.Scalar("SELECT name FROM items WHERE id = 6"));
                copy.GetLinkedDataRecordsetIDs(out links);
                Assert.Single(links);

                // Cancelling the dialog keeps the copy linked to its original row.
                Drawing.OnDialog<FormNewRow>(form => form.CancelButton.PerformClick());
                copy = Example.Program.Duplicate(drawing.Shape(2));
                copy.GetLinkedDataRecordsetIDs(out links);
                Assert.Single(links);
            }
            finally
            {
                Settings.Default.BreakDataLinksOnAdd = false;
            }
        }
    }
}
