using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DorbeRixLibraries
{
    public static class SheetProto
    {
        /// <summary>
        /// Activates the preview view (when the given UI document is null, one is made for the
        /// document) and closes every other open view, so the user picks on the preview plan only.
        /// </summary>
        public static void SetPreviewSheetActiveAndCloseAllOpenedBaseView(Document doc, UIDocument uiDoc, ElementId previewViewId)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (!(doc.GetElement(previewViewId) is View previewView)) return;
            uiDoc ??= new UIDocument(doc);
            uiDoc.ActiveView = previewView;
            foreach (var openView in uiDoc.GetOpenUIViews().Where(x => x.ViewId != previewViewId).ToList())
                openView.Close();
        }
    }
}
