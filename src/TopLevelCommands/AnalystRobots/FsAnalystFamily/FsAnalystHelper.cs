/*
 * Collects table data from one or more documents, sends it to the server together with a
 * spreadsheet guid and short name, and opens the sheet that comes back in a browser. Both methods
 * pick documents the same way: a dialog when there are several candidates, and an automatic check
 * when there is one. They differ in what they upload. The first joins JSON from every checked
 * model. The second builds the table from doc in a single call. Any cancel or failure returns
 * null.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;

namespace DorbeRix.TopLevelCommands.AnalystRobots.FsAnalystFamily
{
    public static class FsAnalystHelper
    {
        public static SpreadSheetExportReplyModel? UploadDataForFAnTable(
            Document doc,
            SpreadSheetImportGuidModel importGuidModel)
        {
            if (doc is not {IsValidObject: true }) return null;
            if (importGuidModel == null) return null;
            
            var models = DocsSelectorForDataExtractingModel.InitModels(doc);
            
            // With several models the user picks them, and any dialog result other than true
            // returns null. With zero models nothing is checked, and the table later stays empty.
            if (models.Count > 1)
            {
                var view = new DocsSelectorForDataExtractingView(models);
                // Setting Owner to the host application's main window parents the dialog to it;
                // the helper is needed only for this assignment.
                _ = new WindowInteropHelper(view) {Owner = Process.GetCurrentProcess().MainWindowHandle};
                if (view.ShowDialog() != true)
                {
                    return null;
                }
            }
            else if (models.FirstOrDefault() is { } firstModel)
            {
                firstModel.Checked = true;
            }

            // Builds a JSON array by concatenation: values A and B give "[A,B," and, after the
            // trim below, "[A,B]".
            var table = "[";
            try
            {
                foreach (var docModel in models.Where(x => x.Checked))
                {
                    var val = FsTableDataExporter.GetJsonFsTableDataWithBreakingUi(docModel);
                    // Empty results are skipped so the array gets no empty elements or doubled
                    // commas.
                    if (string.IsNullOrEmpty(val)) continue;
                    table += $"{val},";
                }
            }
            catch (TerminateLongProcessException)
            {
                // The user stopping the long process returns null without a message; other
                // exceptions are shown in a dialog at the catch below.
                return null;
            }
            catch (System.Exception e)
            {
                TaskDialog.Show("FsAnalystDataCollecting", e.Message);
                return null;
            }
            
            table = table.TrimEnd(',');
            table += "]";

            // A length of 2 means only "[]" remained, so there is nothing to upload.
            if (table.Length == 2) return null;
            var guid = importGuidModel.SpreadSheetGuid();
            var shortName = importGuidModel.ShortName;
            // A short name is required; the guid is passed on without its own check.
            if (string.IsNullOrEmpty(shortName)) return null;
            var fsData = TorbeLorServerConnector.GetGuiDgSprSheetFs(table, guid, shortName);
            if (string.IsNullOrEmpty(fsData)) return null;
            var newModel = TorbeLorServerConnector.GetObjFromString(fsData);
            if (newModel == null) return null;
            // The sheet opened is the one named by the server's reply, not necessarily the guid
            // that was sent.
            newModel.Guid.OpenAsSpreadSheetInBrowser();
            return newModel;
        }
        
        public static SpreadSheetExportReplyModel? UploadDataForFAnTableMulti(
            Document doc,
            SpreadSheetImportGuidModel importGuidModel)
        {
            if (doc is not {IsValidObject: true }) return null;
            if (importGuidModel == null) return null;

            var models = DocsSelectorForDataExtractingModel.InitModels(doc);
            
            if (models.Count > 1)
            {
                var view = new DocsSelectorForDataExtractingView(models);
                _ = new WindowInteropHelper(view) {Owner = Process.GetCurrentProcess().MainWindowHandle};
                if (view.ShowDialog() != true) return null;
            }
            else if (models.FirstOrDefault() is { } firstModel)
            {
                firstModel.Checked = true;
            }   
           
            var guid = importGuidModel.SpreadSheetGuid();
            var shortName = importGuidModel.ShortName;
            if (string.IsNullOrEmpty(shortName)) return null;
            // The checked flags set above are not read here; the table comes from doc.
            var table = FsTableDataExporter.GetJsonFsTableData(doc);
            if (string.IsNullOrEmpty(table)) return null;
            var fsData = TorbeLorServerConnector.GetGuiDgSprSheetFs(table, guid, shortName);
            if (string.IsNullOrEmpty(fsData)) return null;
            var newModel = TorbeLorServerConnector.GetObjFromString(fsData);
            if (newModel == null) return null;
            newModel.Guid.OpenAsSpreadSheetInBrowser();
            return newModel;
        }
    }
}
