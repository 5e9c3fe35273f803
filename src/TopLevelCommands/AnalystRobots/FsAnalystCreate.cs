/*
 * Revit command that stores the active document in ThisApplication.m_CurrentDoc. It checks upload
 * access for the spreadsheet held by SAnExportToSpreadSheetGuiViewModel, then uploads the table
 * data through FsAnalystHelper. The reply is saved into ThisApplication.m_FlatSurfaceTables and
 * the SAn usage counter is incremented.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.AnalystRobots.FsAnalystFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;
#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class FsAnalystCreate : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The document goes into shared static state before the validity checks, so it stays
            // stored even when a check below fails.
            ThisApplication.m_CurrentDoc = commandData.Application.ActiveUIDocument.Document;
            if (ThisApplication.m_CurrentDoc == null) return Result.Failed;
            if (!ThisApplication.m_CurrentDoc.IsValidObject) return Result.Failed;

            DebugManager.MethStart(nameof(FsAnalystCreate));
            
            var doc = ThisApplication.m_CurrentDoc;
            var viewModel = new SAnExportToSpreadSheetGuiViewModel(doc);

            var importGuidModel = viewModel.ImportGuidModel;
            var accessObtained = TorbeLorServerConnector.CheckFileAccess(importGuidModel,
                TorbeLorServerConnector.CheckAccessToSprSheet.Upload);
            // Denied upload access cancels before any data is collected or sent.
            if (!accessObtained) return Result.Cancelled;
            
            var reply = FsAnalystHelper.UploadDataForFAnTable(doc, importGuidModel);
            // This call and the counter increment run even when reply is null; the null case shows
            // only in the returned Result.
            FlatSurfacesTableModel.UpdateSpreadSheetGuidByItem(doc, importGuidModel, reply, ThisApplication.m_FlatSurfaceTables);
            ThisApplication.StatisticManager.UseSAn++;
            
            DebugManager.MethEnd(nameof(FsAnalystCreate));
            
            // A cancelled document choice or a failed upload gives no reply.
            return reply == null ? Result.Cancelled : Result.Succeeded;
        }
    }
}
