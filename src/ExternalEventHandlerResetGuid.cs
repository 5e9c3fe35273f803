/*
 * External event handler that, on Revit's API thread, passes the active document and its own
 * StatisticManager to StatisticManager.ResetGuid. It returns early if that document is null or no
 * longer valid.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Utility;

namespace DorbeRix
{
    public class ExternalEventHandlerResetGuid : IExternalEventHandler
    {
        public StatisticManager StatisticManager { get; set; }
        public void Execute(UIApplication uiApp)
        {
            var doc = uiApp.ActiveUIDocument.Document;
            if (doc == null || !doc.IsValidObject)
                return;
            
            StatisticManager.ResetGuid(doc, StatisticManager);
        }

        public string GetName()
        {
            return "ExternalEventHandlerResetGuid";
        }
    }
}
