/*
 * Runs on Revit's API thread when its external event is raised and passes the active document to
 * ThisApplication.UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage, which does the
 * actual work against that document.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Utility;

namespace DorbeRix
{
    class APIExternalEventHandler : IExternalEventHandler
    {
        public void Execute(UIApplication uiapp)
        {
            // Does nothing when no project is active.
            UIDocument uidoc = uiapp.ActiveUIDocument;
            Autodesk.Revit.DB.Document thisDoc = uidoc?.Document;
            if (thisDoc == null) return;
            ThisApplication.UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage(thisDoc);
        }

        public string GetName()
        {
            return
                "APIExternalEventHandler";
        }
    }
}
