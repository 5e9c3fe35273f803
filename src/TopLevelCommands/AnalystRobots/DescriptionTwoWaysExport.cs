/*
 * Exports document data to a spreadsheet on a server. A shared parameter is ensured first, then a
 * view model built in export mode supplies the spreadsheet model, and a null model cancels. For an
 * existing spreadsheet the command checks file access, asks whether to keep manual rows, maps
 * checked parameters by column name and resets the server template. The upload then receives the
 * preserver, which is null for a new spreadsheet, and its reply updates the model's spreadsheet
 * guid. A user refusal or a failed check returns Cancelled, and a missing document returns Failed.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using static DorbeRixLibraries.Views.SpreadSheetImportGuidsV02View;
using DorbeRix.TopLevelCommands.AnalystRobots.DescriptionTwoWaysFamily;

#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class DescriptionTwoWaysExport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;

            // Make sure the needed shared parameter exists in the document.
            DescriptionTwoWaysFamilyHelper.EnsureSpExistence(doc);
                       
            var importGuidFormVM = new SpreadSheetImportGuidsViewModel(doc, Type.Export);
            var importGuidModel = importGuidFormVM.ImportGuidModel;

            if (importGuidModel == null) return Result.Cancelled;

            if (!importGuidModel.IsNewSpreadSheet)
            {
                if (!TorbeLorServerConnector.CheckFileAccess(importGuidModel)) return Result.Cancelled;
            }

            // Stays null for a new spreadsheet; the upload at the end receives it either way.
            SixVnManualRowsPreserver preserver = null;
            if (!importGuidModel.IsNewSpreadSheet)
            {
                preserver = new SixVnManualRowsPreserver(importGuidModel.SpreadSheetGuid());
                preserver.AskUserIfPreserveManualRows();
            }


            // A true return cancels the command. It is asked after the preserve-rows question, so
            // the user has answered both before anything changes.
            var cancelImport = UserSimpleDialogManager.GetLaunchImportFirstUserConfirmation(doc, importGuidModel.SpreadSheetGuid());

            if (cancelImport)
            {
                return Result.Cancelled;
            }

            if (!importGuidModel.IsNewSpreadSheet)
            {
                importGuidModel.SetParametersCheckedByColumnNamesMap();
            }


            // Reset the existing spreadsheet template on the server by its guid.

            var sprSheetGuid = importGuidModel.SpreadSheetGuid();

            if (!importGuidModel.IsNewSpreadSheet)
            {
                // The same guid is sent as both the existing template id and the existing sheet
                // id, with a fixed custom name.
                var query = "mode=reset" + "&customName=placeHolder" + $"&existingTemplateId={sprSheetGuid}&existingSprSheetId={sprSheetGuid}";
                var newGuid = TorbeLorServerConnector.GetNewGTemplateGuid(query);

                // The server must answer with the very guid it was sent; any other reply, an empty
                // one included, ends the command before anything is uploaded.
                if (!string.Equals(sprSheetGuid, newGuid)) return Result.Cancelled;
            }

            var setting = new SpreadSheetImportSettingsViewModel(doc, false);
            // The category chosen in settings is applied to the export template before the upload
            // reads the model.
            setting.ApplySelectedCategoryToTemplate(importGuidModel.TemplateGsheetForExportModel);

            var reply = DescriptionTwoWaysFamilyHelper.UploadDataForManufacturersTableV2(doc, importGuidModel, preserver);
            // The upload's reply is passed on so the model's spreadsheet guid is updated from it.
            SpreadSheetImportGuidModel.UpdateSpreadSheetGuidByItem(doc, importGuidModel, reply);


            return Result.Succeeded;
        }

    }
}
