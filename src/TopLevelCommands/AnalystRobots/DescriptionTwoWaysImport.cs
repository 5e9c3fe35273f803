/*
 * Revit command that imports values from a spreadsheet into the active document. It first calls
 * EnsureSpExistence, then takes a spreadsheet guid from SpreadSheetImportGuidsViewModel and calls
 * CreateExtraSpForDescriptionTwoWays. Next it asks the server for that sheet's reply and lets the
 * user filter its manufacturer data. Whatever remains is written as parameter values, and the
 * sheet info is stored against the chosen guid model.
 */
#region Namespaces
using System;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.AnalystRobots.DescriptionTwoWaysFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;

#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class DescriptionTwoWaysImport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var app = commandData?.Application;
            var uiDoc = app?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            // The null-conditional chain also turns a null commandData or a missing active
            // document into Failed, before any UI is shown.
            if (doc == null) return Result.Failed;
            DescriptionTwoWaysFamilyHelper.EnsureSpExistence(doc);
            
            var spreadSheetImportGuidsViewModel = new SpreadSheetImportGuidsViewModel(doc, SpreadSheetImportGuidsV02View.Type.CanBeUsedRoom);
            var guid = spreadSheetImportGuidsViewModel.ImportGuidModel?.SpreadSheetGuid();

            // A null ImportGuidModel also lands here, because the ?. gives a null guid; the user
            // is told and nothing is written.
            if (string.IsNullOrEmpty(guid))
            {
                UserSimpleDialogManager.MessageAboutWrongGsprSheet();
                return Result.Cancelled;
            }
            
            SPManager.CreateExtraSpForDescriptionTwoWays(doc, guid);
            var reply = TorbeLorServerConnector.SpreadSheetImportReplyObj(guid);
            
            if (reply?.ManufacturersData == null || !reply.ManufacturersData.Any())
            {
                UserSimpleDialogManager.MessageAboutWrongGsprSheet();
                return Result.Cancelled;
            }
            
            DescriptionTwoWaysFamilyHelper.FilteringLotsForImportingWithUI(reply);
            // The filtering step receives reply itself, so its list is checked again here; if it
            // is now empty, the command cancels before any values are written.
            if (!reply.ManufacturersData.Any()) return Result.Cancelled;

            ParametersValueCollectorModel.ParametersValueUpdaterFromSprSheet(doc, reply.ManufacturersData);
            // Runs only after the values are written, so the guid model is updated only when an
            // import actually took place.
            SpreadSheetImportGuidModel.UpdateSpreadSheetGuidByItem(doc, spreadSheetImportGuidsViewModel.ImportGuidModel, reply.SprSheetInfo);

            return Result.Succeeded;
        }
    }
}
