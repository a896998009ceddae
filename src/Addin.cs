/*
 * Addin connects a DocumentManager to Visio's document events. Start publishes the instance in
 * Globals, registers the documents already open, then subscribes to open, create and close. Stop
 * undoes both in reverse order. The ribbon's Synchronize and Panel commands look up the active
 * window's document in the manager, so they rely on Start having registered it.
 */
using System.Linq;
using Microsoft.Office.Interop.Visio;

namespace BackSync
{
    /// <summary>
    /// The add-in that the host creates with Visio's Application and starts.
    /// </summary>
    public class Addin
    {
        public Addin(Application application)
        {
            Application = application;
            DocumentManager = new DocumentManager(this);
        }

        public Application Application { get; }

        public DocumentManager DocumentManager { get; }

        public void Start()
        {
            // Static prompts such as FormAbout.PromptAbout reach Visio through Globals.ThisAddIn,
            // so it is set before any document is registered.
            Globals.ThisAddIn = this;
            // ToList takes a snapshot, so the loop does not walk Visio's live collection while the
            // manager adds entries.
            foreach (var doc in Application.Documents.ToList())
                DocumentManager.AddDocument(doc);
            Application.DocumentOpened += DocumentManager.AddDocument;
            Application.DocumentCreated += DocumentManager.AddDocument;
            Application.BeforeDocumentClose += DocumentManager.RemoveDocument;
        }

        public void Stop()
        {
            Application.DocumentOpened -= DocumentManager.AddDocument;
            Application.DocumentCreated -= DocumentManager.AddDocument;
            Application.BeforeDocumentClose -= DocumentManager.RemoveDocument;
            // Events are detached before documents are removed, so a close during shutdown cannot
            // touch an entry twice.
            foreach (var doc in Application.Documents.ToList())
                DocumentManager.RemoveDocument(doc);
        }

        /// <summary>
        /// The ribbon's Synchronize command.
        /// </summary>
        public void Synchronize()
        {
            // When License.Expired holds, the About dialog opens instead of the Synchronize
            // dialog.
            if (License.Expired)
            {
                FormAbout.PromptAbout();
                return;
            }

            DocumentManager.ShowUpdateDialog(Application.ActiveWindow);
        }

        /// <summary>
        /// The ribbon's Panel command: opens the differences panel, or closes it.
        /// </summary>
        public void TogglePanel()
        {
            var window = Application.ActiveWindow;
            // The panel's current open state is negated, so each call flips it.
            DocumentManager.ShowPanel(window, !DocumentManager.IsPanelOpened(window));
        }
    }

    public static class Globals
    {
        public static Addin ThisAddIn { get; internal set; }
    }
}
