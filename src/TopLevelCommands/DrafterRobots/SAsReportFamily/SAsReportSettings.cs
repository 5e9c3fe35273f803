/*
 * Opens the SAs report settings window after the same checks as the report command: the current
 * document is refreshed, a document must exist and flats must be present. The view model is built
 * with the SAsReport item, the same item the report command uses.
 */
#region Namespaces

using DorbeRixLibraries.ViewModels;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries.Models;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Utils;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SAsReportFamily
{
    [Transaction(TransactionMode.Manual)]
    public class SAsReportSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;
            if (!TwoDComInitializationHelper.CheckFlatExistAndShowWarning(ThisApplication.m_CurrentDoc, null)) 
                return Result.Failed;

            var viewModel = new SAsReportFamilyUtilityViewModel(RibbonItemsTorbeLorAssistant.SAsReport, doc);
            // The view model shows the window, and success is returned whatever the user does
            // there.
            viewModel.InitAndShowWindow();
            return Result.Succeeded;
        }
    }
}
