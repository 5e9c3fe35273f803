/*
 * Hides unneeded sections in the active document through HideSectionsWithAbortingUi, passing null
 * as its second argument. It opens no transaction itself and always reports success.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Models;
#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    [Transaction(TransactionMode.Manual)]
    public class SixViewHideAllNotNeededSections : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;
            SixViewFamilyViewCreator.HideSectionsWithAbortingUi( doc, null );
            return Result.Succeeded;
        }
    }
}
