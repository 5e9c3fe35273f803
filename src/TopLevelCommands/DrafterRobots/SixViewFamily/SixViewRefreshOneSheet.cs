/*
 * Refreshes the sheet that is active. The active view must be a sheet; otherwise a dialog says so
 * and the command cancels. The sheet's ribbon item selects the creator: the WSRC creator for its
 * categories and the standard one otherwise.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Utils;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;

#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    [Transaction(TransactionMode.Manual)]
    public class SixViewRefreshOneSheet : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            var activeView = uiDoc.ActiveView as ViewSheet;
            if (activeView == null)
            {
                TaskDialog.Show("Vue active", $"La vue active doit être une feuille");
                return Result.Cancelled;
            }

            var rItemActive = activeView.ItemTorbeLor();
            // A sheet mapped to no ribbon item is left alone and the command cancels.
            if (rItemActive == RibbonItemsTorbeLorAssistant.None) return Result.Cancelled;

            var isWallsSrcFamily = SixViewFamilyUtility.IsWSRCcategory(rItemActive);
            var creator = isWallsSrcFamily ? new SixViewFamilyViewCreatorWSRC() : new SixViewFamilyViewCreator();
            // Either creator goes to the same static refresh, which takes the sheet's id rather
            // than the view itself.
            SixViewFamilyViewCreator.RefreshSixVSheet(activeView.Id, doc, creator);
            return Result.Succeeded;
        }
    }
}
