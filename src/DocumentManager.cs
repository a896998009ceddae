using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Visio;

namespace BackSync
{
    /// <summary>
    /// Holds a DocumentInfo per open document, with its differences, its Synchronize dialog and its
    /// panel.
    /// </summary>
    public class DocumentManager
    {
        private readonly Addin _addin;
        private readonly Dictionary<int, DocumentInfo> _documents = new Dictionary<int, DocumentInfo>();

        public DocumentManager(Addin addin)
        {
            _addin = addin;
        }

        public void AddDocument(Document doc)
        {
            _documents[doc.ID] = new DocumentInfo(doc);
        }

        public void RemoveDocument(Document doc)
        {
            if (!_documents.TryGetValue(doc.ID, out var info)) return;
            info.FormRefresh?.Close();
            info.PanelFrame?.Close();
            _documents.Remove(doc.ID);
        }

        public List<UpdateInfo> GetDocumentUpdateInfos(int docId)
        {
            return _documents.TryGetValue(docId, out var info) ? info.UpdateInfos : new List<UpdateInfo>();
        }

        public void SetDocumentUpdateInfos(int docId, List<UpdateInfo> updateInfos)
        {
            if (_documents.TryGetValue(docId, out var info)) info.UpdateInfos = updateInfos;
        }

        /// <summary>
        /// Shows the document's one Synchronize dialog, owned by the Visio window.
        /// </summary>
        public DialogRunner ShowUpdateDialog(Window window)
        {
            var info = _documents[window.Document.ID];
            if (info.FormRefresh == null || info.FormRefresh.IsDisposed)
                info.FormRefresh = new FormRefresh(_addin, window);
            if (!info.FormRefresh.Visible)
                using (var owner = GetOwner(window.WindowHandle32))
                    info.FormRefresh.Show(owner);
            info.FormRefresh.Activate();
            return info.FormRefresh;
        }

        public bool IsPanelOpened(Window window)
        {
            var frame = _documents[window.Document.ID].PanelFrame;
            return frame != null && !frame.IsDisposed;
        }

        public void ShowPanel(Window window, bool show)
        {
            var info = _documents[window.Document.ID];
            if (!show)
            {
                info.PanelFrame?.Close();
                return;
            }
            if (IsPanelOpened(window)) return;
            info.PanelFrame = new PanelFrame(new FormUpdates(_addin, window));
            info.PanelFrame.Panel.RefreshList();
            using (var owner = GetOwner(window.WindowHandle32))
                info.PanelFrame.Show(owner);
        }

        public FormUpdates GetWindowPanel(Window window)
        {
            return IsPanelOpened(window) ? _documents[window.Document.ID].PanelFrame.Panel : null;
        }

        /// <summary>
        /// The Visio window as the owner of a form: Visio's window has no managed wrapper, so one is
        /// assigned to its handle until the caller disposes it, once the form is shown.
        /// </summary>
        internal static OwnerWindow GetOwner(int windowHandle32)
        {
            var owner = new OwnerWindow();
            owner.AssignHandle(new IntPtr(windowHandle32));
            return owner;
        }

        internal class OwnerWindow : NativeWindow, IDisposable
        {
            public void Dispose() => ReleaseHandle();
        }
    }
}
