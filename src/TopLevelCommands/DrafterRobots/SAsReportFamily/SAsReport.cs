/*
 * Report command for SAs. It refreshes the current document from the command data and requires
 * that flats exist, showing a warning otherwise. It then leaves the work to the
 * TwoDComReportHelper constructor for the SAsReport item. Each failed check returns Failed.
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
    public class SAsReport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;

            // The flat check reads ThisApplication.m_CurrentDoc rather than the local doc.
            if (!TwoDComInitializationHelper.CheckFlatExistAndShowWarning(ThisApplication.m_CurrentDoc, null)) 
                return Result.Failed;
         
            new TwoDComReportHelper(RibbonItemsTorbeLorAssistant.SAsReport, doc);

            return Result.Succeeded;
        }
    }
}
