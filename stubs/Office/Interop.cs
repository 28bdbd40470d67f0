// Stand-in for the Office type libraries (Word, PowerPoint and Office's core), which this
// machine lacks: only the members the two add-ins call. The Office host stand-in implements them.
namespace Microsoft.Office.Core
{
    public enum MsoAppLanguageID { msoLanguageIDUI = 2 }

    public interface LanguageSettings
    {
        int get_LanguageID(MsoAppLanguageID id);
    }
}

namespace Microsoft.Office.Interop.Word
{
    public enum WdDocumentKind { wdDocumentNotSpecified = 0, wdDocumentEmail = 2 }

    public interface Document
    {
        WdDocumentKind Kind { get; }
        string FullName { get; }
        void Save();
        void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
    }

    public interface _Application
    {
        Document ActiveDocument { get; }
    }

    public delegate void ApplicationEvents4_DocumentChangeEventHandler();

    public interface ApplicationEvents4_Event
    {
        event ApplicationEvents4_DocumentChangeEventHandler DocumentChange;
    }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface _Presentation
    {
        string FullName { get; }
        void Save();
        void Close();
    }

    public interface Presentation : _Presentation { }

    public interface _Application
    {
        Presentation ActivePresentation { get; }
        Microsoft.Office.Core.LanguageSettings LanguageSettings { get; }
    }
}
