/*
 * External event handler that takes the reply string held by ThisApplication's StatisticManager
 * and passes it, with the active document, to StatisticManager.WriteEnablingStringToExtStr.
 */
using Autodesk.Revit.UI;
using DorbeRix.Utility;

namespace DorbeRix
{
    public class ExternalEventHandlerSaveEnablingString : IExternalEventHandler
    {
        public void Execute(UIApplication uiApp)
        {
            var doc = uiApp?.ActiveUIDocument?.Document;
            if (doc == null || !doc.IsValidObject)
                return;

            // A missing manager gives null here, and the empty check below then skips the write as
            // it does for an empty reply.
            var enablingStringReply = ThisApplication.StatisticManager?.EnablingStringReply;
            if (string.IsNullOrEmpty(enablingStringReply))
                return;

            StatisticManager.WriteEnablingStringToExtStr(enablingStringReply, doc);
        }

        public string GetName()
        {
            return "ExternalEventHandlerSaveEnablingString";
        }
    }
}
