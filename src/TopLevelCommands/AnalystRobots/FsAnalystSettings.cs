/*
 * Revit command that constructs TwoDComRobotSettingsHelper for the active document with the
 * FsAnalystSettings ribbon key. It returns Failed when no document is open.
 */
#region Namespaces

using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;

#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class FsAnalystSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var app = commandData?.Application;
            var uiDoc = app?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;
            // The helper is created only for what its constructor does, and the instance is
            // discarded.
            new TwoDComRobotSettingsHelper(doc, DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant.FsAnalystSettings);
            return Result.Succeeded;
        }
    }
}
