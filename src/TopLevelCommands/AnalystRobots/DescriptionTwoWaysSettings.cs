/*
 * Revit command that opens the spreadsheet import settings for the active document through
 * SpreadSheetImportSettingsViewModel, and returns Failed when there is no document.
 */
#region Namespaces

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries.ViewModels;

#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class DescriptionTwoWaysSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var app = commandData?.Application;
            var uiDoc = app?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;
            // The view model is created only for what its constructor does, and the instance is
            // discarded.
            new SpreadSheetImportSettingsViewModel(doc, true);
            return Result.Succeeded;
        }
    }
}
