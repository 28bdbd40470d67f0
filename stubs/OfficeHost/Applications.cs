// Stand-in for Word and PowerPoint, which this machine lacks: plain applications that open real
// files from disk, with only what the add-ins call.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;
using PowerPoint = Microsoft.Office.Interop.PowerPoint;
using Word = Microsoft.Office.Interop.Word;

namespace OfficeHost
{
    // An open document or presentation: it keeps its file, and Save writes it back to disk.
    public class HostDocument
    {
        readonly HostApplication application;
        readonly byte[] content;

        public HostDocument(HostApplication application, string path)
        {
            this.application = application;
            FullName = Path.GetFullPath(path);
            content = File.ReadAllBytes(FullName);
        }

        public string FullName { get; }
        public void Save() => File.WriteAllBytes(FullName, content);
        public void Close() => application.Remove(this);
    }

    // The open documents, the last of them active.
    public abstract class HostApplication
    {
        public List<HostDocument> Documents { get; } = new List<HostDocument>();

        protected HostDocument Active =>
            Documents.Count > 0 ? Documents[Documents.Count - 1] : throw new COMException("No document is open.");

        public void Open(string path)
        {
            Documents.Add(Create(path));
            ActiveChanged();
        }

        internal void Remove(HostDocument document)
        {
            Documents.Remove(document);
            ActiveChanged();
        }

        protected abstract HostDocument Create(string path);
        protected virtual void ActiveChanged() { }
    }

    public class WordApplication : HostApplication, Word._Application, Word.ApplicationEvents4_Event
    {
        public Word.Document ActiveDocument => (Word.Document)Active;
        public event Word.ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
        protected override HostDocument Create(string path) => new WordDocument(this, path);
        protected override void ActiveChanged() => DocumentChange?.Invoke();
    }

    class WordDocument : HostDocument, Word.Document
    {
        public WordDocument(HostApplication application, string path) : base(application, path) { }

        public Word.WdDocumentKind Kind => Path.GetExtension(FullName).ToLowerInvariant() == ".eml"
            ? Word.WdDocumentKind.wdDocumentEmail : Word.WdDocumentKind.wdDocumentNotSpecified;

        /// <summary>
        /// All three arguments are ignored and the document simply closes, whereas Word's Close
        /// saves, discards or prompts according to SaveChanges.
        /// </summary>
        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) => Close();
    }

    public class PowerPointApplication : HostApplication, PowerPoint._Application, Office.LanguageSettings
    {
        public PowerPoint.Presentation ActivePresentation => (PowerPoint.Presentation)Active;
        public Office.LanguageSettings LanguageSettings => this;
        /// <summary>
        /// Returns the LCID of the calling thread's UI culture, whereas PowerPoint reports the
        /// language of Office's own user interface, which need not match it.
        /// </summary>
        public int get_LanguageID(Office.MsoAppLanguageID id) => CultureInfo.CurrentUICulture.LCID;
        protected override HostDocument Create(string path) => new Presentation(this, path);
    }

    class Presentation : HostDocument, PowerPoint.Presentation
    {
        public Presentation(HostApplication application, string path) : base(application, path) { }
    }
}
