/*
 * Builds a test fixture: a private SQLite database filled from items.sql, the example drawing
 * bound to it through ODBC, and the add-in started on that Visio application. Tests then change
 * rows through Sql, read them through Scalar, and find shapes by the id held in their shape data.
 * Run, PumpUntil and OnDialog keep the Windows Forms message loop turning on the test thread, so
 * background runs finish and modal dialogs can be answered.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BackSync;
using Xunit;
using IVisio = Microsoft.Office.Interop.Visio;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BackSync.Tests
{
    /// <summary>
    /// The example's drawing on a new SQLite table made from example/items.sql, with the add-in
    /// started as the example host starts it.
    /// </summary>
    internal sealed class Drawing
    {
        public readonly string ConnectionString;
        public readonly IVisio.Application Visio;
        public readonly Addin Addin;

        public Drawing(string keyColumn = "id")
        {
            // A new GUID file name gives each Drawing its own database, so no test sees another
            // test's rows.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            ConnectionString = "Driver=SQLite3;Database=" + path;
            Sql(File.ReadAllText("items.sql"));
            // A null keyColumn opens the drawing without a primary key, which makes rows match by
            // position.
            Visio = Example.Program.OpenDrawing(ConnectionString, "SELECT * FROM items", keyColumn);
            // The host's window, which owns the add-in's windows, as the example host's form does.
            Visio.WindowHandle32 = new Form().Handle.ToInt32();
            // The add-in is created only after the handle is set, so its windows have an owner
            // from the start.
            Addin = new Addin(Visio);
            Addin.Start();
        }

        public IVisio.Document Doc => Visio.ActiveDocument;
        public IVisio.Window Window => Visio.ActiveWindow;
        public IVisio.DataRecordset Recordset => Doc.DataRecordsets[1];
        /// <summary>
        /// Loads the current document's settings on each access.
        /// </summary>
        public DocumentSettings Settings => SettingsManager.Load(Doc);
        public List<UpdateInfo> UpdateInfos => Addin.DocumentManager.GetDocumentUpdateInfos(Doc.ID);

        /// <summary>Runs statements separated by semicolons.</summary>
        public void Sql(string sql)
        {
            using (var connection = new OdbcConnection(ConnectionString))
            {
                connection.Open();
                // Splits on every semicolon and drops blank pieces, so a statement must not hold a
                // semicolon inside a literal.
                foreach (var statement in sql.Split(';').Where(s => s.Trim() != ""))
                    using (var command = new OdbcCommand(statement, connection))
                        command.ExecuteNonQuery();
            }
        }

        public string Scalar(string sql)
        {
            using (var connection = new OdbcConnection(ConnectionString))
            using (var command = new OdbcCommand(sql, connection))
            {
                connection.Open();
                // Every result comes back as a string, so counts compare as text, for example "4".
                return Convert.ToString(command.ExecuteScalar());
            }
        }

        /// <summary>The shape whose shape data holds the row's id.</summary>
        public IVisio.Shape Shape(int id) => Doc.Pages[1].Shapes.FirstOrDefault(s =>
            s.get_CellExistsU("Prop.id", 0) != 0 && s.CellsU["Prop.id"].ResultStr[""] == id.ToString());

        public string Value(int id) => Shape(id).CellsU["Prop.value"].ResultStr[""];

        /// <summary>
        /// Wraps the value in quotes so the cell holds a string formula; 22 becomes "22".
        /// </summary>
        public void SetValue(int id, string value) => Shape(id).CellsU["Prop.value"].FormulaU = "\"" + value + "\"";

        /// <summary>Previews or synchronizes every recordset through the Synchronize dialog.</summary>
        public List<UpdateInfo> Run(bool preview, Action<Form> whileRunning = null)
        {
            var form = (Form)Addin.DocumentManager.ShowUpdateDialog(Window);
            ((DialogRunner)form).RunSync(preview, true);
            // The callback runs while the sync is still going, which lets a test press Stop.
            whileRunning?.Invoke(form);
            // The run ends with the dialog disposing itself, so waiting for that means results are
            // ready.
            PumpUntil(() => form.IsDisposed);
            return UpdateInfos;
        }

        public static void PumpUntil(Func<bool> done)
        {
            // A 30-second limit turns a run that never finishes into a failed assertion instead of
            // a hang.
            var deadline = DateTime.Now.AddSeconds(30);
            while (!done())
            {
                Assert.True(DateTime.Now < deadline, "timed out");
                // DoEvents processes queued messages, so background-worker callbacks and timer
                // ticks run on this thread.
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        /// <summary>Acts on the modal dialog of type T once it is shown.</summary>
        public static void OnDialog<T>(Action<T> act) where T : Form
        {
            // A Windows Forms timer ticks on the UI thread, which keeps ticking inside the modal
            // loop of ShowDialog.
            var timer = new System.Windows.Forms.Timer { Interval = 20 };
            timer.Tick += (sender, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form == null) return;
                // The timer is disposed before act runs, so the action fires once even though act
                // may block.
                timer.Dispose();
                act(form);
            };
            timer.Start();
        }

        /// <summary>
        /// Searches the whole control tree and takes the first match; a missing name throws.
        /// </summary>
        public static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true)[0];
    }
}
