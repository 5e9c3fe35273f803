/*
 * Holds static helpers for a Revit command that gathers parameter data from the host document and
 * any documents picked in a selector dialog, builds it into a single JSON array string, and sends
 * it to TorbeLorServerConnector. The returned Guid is then passed to OpenAsSpreadSheetInBrowser.
 * Two upload variants exist: the first sends one JSON item per checked document, and V2 merges
 * every checked document into shared dictionaries and serializes them once. A separate method
 * trims an import reply down to the manufacturers the user keeps checked in a dialog.
 * EnsureSpExistence creates the shared parameters when they are missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;

namespace DorbeRix.TopLevelCommands.AnalystRobots.DescriptionTwoWaysFamily
{
    public static class DescriptionTwoWaysFamilyHelper
    {
        /// <summary>
        /// Returns true when the parameters were missing and creation was attempted, whether or not
        /// it succeeded, and false when they already exist. Callers cannot tell a failed creation
        /// from the return value, because failure only shows a dialog.
        /// </summary>
        public static bool EnsureSpExistence(Document doc)
        {
            if (SPManager.CheckIfSixVnSpParametersExist(doc, SPManager.TorbeLorSpGroupNames.ViewElement) == false)
            {
                var abortHandler =
                new AbortHandler(RibbonItemsTorbeLorAssistant.DescriptionFor2WsExcel, false)
                {
                    NamingHelper = new NamingHelperForInitialization(),
                    ItemsTorbeLor = RibbonItemsTorbeLorAssistant.DescriptionFor2WsExcel
                };
                // The abort handler is built before creation, and its success ending runs
                // afterwards even when creation returned default.
                var res = InitialSettingsRevitDoc.CreateTorbeLorSharedParametersNew(doc);
                abortHandler.ResultSuccessEnding();
                if (res == default)
                {
                    TaskDialog.Show("DescriptionTwoWaysExport", "Can not create TorbeLor SPs");
                }
                // Records the document title in shared application state even when creation
                // failed.
                ThisApplication.TitleDocWarnedAboutCreationSps = doc.Title;
                return true;
            }
            return false;
        }

        public static SpreadSheetExportReplyModel UploadDataForManufacturersTable(
            Document doc, SpreadSheetImportGuidModel importGuidModel, SixVnManualRowsPreserver rowsPreserver)
        {
            // The property pattern rejects both a null document and an invalid one in one test.
            if (doc is not { IsValidObject: true }) return default;
            if (importGuidModel == null) return default;
            var docSelectorModelsCollection = DocsSelectorForDataExtractingModel.InitModels(doc);
            // With several candidate documents, the user picks them in a dialog owned by Revit's
            // main window. Both Cancel and closing the window give a result other than true and
            // abort the upload.
            if (docSelectorModelsCollection.Count > 1)
            {
                var docSelectionUi = new DocsSelectorForDataExtractingView(docSelectorModelsCollection);
                new WindowInteropHelper(docSelectionUi).Owner = Process.GetCurrentProcess().MainWindowHandle;
                if (docSelectionUi.ShowDialog() != true)
                {
                    return default;
                }
            }
            else if (docSelectorModelsCollection.FirstOrDefault() != default)
            {
                // With a single candidate there is no dialog, so it is checked automatically. With
                // none, nothing is checked and the payload ends up as "[]" unless manual rows
                // exist.
                docSelectorModelsCollection.FirstOrDefault()!.Checked = true;
            }

            // The array is built by concatenation, and every item is followed by a comma. For
            // example, items {a} and {b} give "[{a},{b}," and then "[{a},{b}]" after the trim
            // below.
            var jsonGsheetProject = "[";
            try
            {
                var manufacturersDataCounts =
                    ParametersValueCollectorModel.ManufacturersDataCountsCollectorForAllDocs(
                        docSelectorModelsCollection, importGuidModel);
                var manufacturersVsCountToInclude =
                    ParametersValueCollectorModel.SelectManufacturersViaUi(manufacturersDataCounts);
                foreach (var docModel in docSelectorModelsCollection.Where(x => x.Checked))
                {
                    var jsonGsheetCurrentItem =
                        ParametersValueCollectorModel
                            .GetJsonDataDescriptionsEntireProject(docModel, manufacturersVsCountToInclude);
                    if (string.IsNullOrEmpty(jsonGsheetCurrentItem))
                    {
                        // Documents that yield no JSON are skipped so that no empty element or
                        // doubled comma appears.
                        continue;
                    }
                    jsonGsheetProject += jsonGsheetCurrentItem + ",";
                }
            }
            catch (TerminateLongProcessException)
            {
                /* User press cancel */
                return default;
            }
            catch (Exception e)
            {
                TaskDialog.Show("ParametersValueCollectorModels", e.Message);
                return default;
            }
            // Manual rows are appended after the last comma. A null preserver adds nothing,
            // because concatenating null adds an empty string.
            jsonGsheetProject += rowsPreserver?.JsonManualRowsDataProject();
            jsonGsheetProject = jsonGsheetProject.TrimEnd(',');
            jsonGsheetProject += "]";
            // A length of 2 means the payload is just "[]", so there is nothing to upload.
            if (jsonGsheetProject.Length == 2)
            {
                return default;
            }
            var resContent = TorbeLorServerConnector.GetGuiDgSprSheetManufacturer(jsonGsheetProject, importGuidModel);
            if (string.IsNullOrEmpty(resContent))
            {
                return default;
            }

            // An empty or unparsable server reply yields default, so the browser is never opened.
            var resReply = TorbeLorServerConnector.GetObjFromString(resContent);
            if (resReply == default)
            {
                return default;
            }

            resReply.Guid.OpenAsSpreadSheetInBrowser();
            return resReply;
        }

        /// <summary>
        /// Unlike the first variant, data from all checked documents is aggregated before
        /// serialization. The server reply is used directly as the Guid instead of being parsed.
        /// </summary>
        public static SpreadSheetExportReplyModel UploadDataForManufacturersTableV2(
    Document doc, SpreadSheetImportGuidModel importGuidModel, SixVnManualRowsPreserver rowsPreserver)
        {
            // The null-conditional comparison treats a null document the same as an invalid one.
            if (doc?.IsValidObject != true) return default;
            if (importGuidModel == null) return default;

            var docSelectorModelsCollection = DocsSelectorForDataExtractingModel.InitModels(doc);
            if (docSelectorModelsCollection.Count > 1)
            {
                var docSelectionUi = new DocsSelectorForDataExtractingView(docSelectorModelsCollection);
                new WindowInteropHelper(docSelectionUi).Owner = Process.GetCurrentProcess().MainWindowHandle;
                if (docSelectionUi.ShowDialog() != true)
                {
                    return default;
                }
            }
            else if (docSelectorModelsCollection.FirstOrDefault() != null)
            {
                docSelectorModelsCollection.FirstOrDefault()!.Checked = true;
            }

            // Словари для сводных данных
            var summarizedData = new Dictionary<string, List<string>>();
            var summarizedMaterialData = new Dictionary<string, List<string>>();

            try
            {
                var manufacturersDataCounts =
                    ParametersValueCollectorModel.ManufacturersDataCountsCollectorForAllDocs(
                        docSelectorModelsCollection, importGuidModel);
                var manufacturersVsCountToInclude =
                    ParametersValueCollectorModel.SelectManufacturersViaUi(manufacturersDataCounts);

                foreach (var docModel in docSelectorModelsCollection.Where(x => x.Checked))
                {
                    // Агрегация данных через ParametersValueCollectorModel
                    ParametersValueCollectorModel.SummarizeGroupedInstancesDataByProject(
                        docModel, manufacturersVsCountToInclude, importGuidModel, summarizedData);

                    // Агрегация материалов через MaterialParametersValueCollectorModel (если TakeOff)
                    if (importGuidModel.TemplateGsheetForExportModel != null &&
                        importGuidModel.TemplateGsheetForExportModel.IsMaterialTakeOff)
                    {
                        MaterialParametersValueCollectorModel.SummarizeGroupedMaterialInstancesDataByProject(
                            docModel, importGuidModel, manufacturersVsCountToInclude, summarizedMaterialData);
                    }
                }
            }
            catch (TerminateLongProcessException)
            {
                return default;
            }
            catch (Exception e)
            {
                TaskDialog.Show("ParametersValueCollectorModels", e.Message);
                return default;
            }

            // Unlike the first variant, manual rows alone are never uploaded: when nothing was
            // aggregated, the method exits before the manual rows are added.
            if (!summarizedData.Any() && !summarizedMaterialData.Any())
            {
                return default;
            }

            // Объединение JSON сгруппированных экземпляров
            var jsonGsheetProject = "[";

            // The first checked document is passed as the serialization context for the merged
            // data of all documents.
            var summarizedGroupedInstancesData =
                ParametersValueCollectorModel.GetJsonDataSummarizedGroupedInstancesData(
                    importGuidModel, summarizedData,
                    docSelectorModelsCollection.Where(x => x.Checked).FirstOrDefault()?.Document);
            if (!string.IsNullOrEmpty(summarizedGroupedInstancesData))
            {
                jsonGsheetProject += summarizedGroupedInstancesData + ",";
            }

            // Объединение JSON материалов в один список (если TakeOff)
            var jsonMaterialData = MaterialParametersValueCollectorModel.
                GetJsonDataSummarizedGroupedMaterialInstancesData(
            importGuidModel, summarizedMaterialData, docSelectorModelsCollection.Where(x => x.Checked).FirstOrDefault()?.Document);
            // Material JSON is appended without a separating comma, and null becomes an empty
            // string.
            jsonGsheetProject += jsonMaterialData ?? string.Empty;

            // Остальная логика (ручные строки, очистка, проверка)
            jsonGsheetProject = jsonGsheetProject.TrimEnd(',') + "," + rowsPreserver?.JsonManualRowsDataProjectV2(jsonGsheetProject);
            jsonGsheetProject = jsonGsheetProject.TrimEnd(',');
            jsonGsheetProject += "]";

            // Characters are stripped from the whole payload, brackets included, before the
            // emptiness check.
            jsonGsheetProject = jsonGsheetProject.RemoveSpecialCharacters();

            if (jsonGsheetProject.Length == 2)
            {
                return default;
            }

            // This is reached only when there is a non-empty payload, just before the server call.
            DebugManager.MethStart(nameof(UploadDataForManufacturersTableV2));
            // Упаковка и отправка
            var resContent = TorbeLorServerConnector
                .GetGuiDgSprSheetManufacturerV2(jsonGsheetProject, importGuidModel);
            if (string.IsNullOrEmpty(resContent))
            {
                return default;
            }

            // The reply model is assembled locally: the raw response is the Guid and the
            // template's short name is the file name.
            var resReply = new SpreadSheetExportReplyModel
            {
                Guid = resContent,
                FileName = importGuidModel?.ShortName,
            };

            resReply.Guid.OpenAsSpreadSheetInBrowser();
            return resReply;
        }

        /// <summary>
        /// Shows the distinct manufacturers in a dialog and removes, in place, every entry whose
        /// manufacturer was left unchecked. Cancelling empties the list instead.
        /// </summary>
        public static void FilteringLotsForImportingWithUI(SpreadSheetImportReplyModel importReplyModel)
        {
            // A null reply or an empty list returns without showing any dialog.
            if (importReplyModel?.ManufacturersData == null ||
                 !importReplyModel.ManufacturersData.Any())
            {/* Not Valid */ return; }

            var existingManufacturersToSelect = importReplyModel.ManufacturersData
                                                .Select(x => x.Manufacturer).Distinct().ToList();
            var forUi = new ObservableCollection<ManufacturersCountsAndCheckingModel>(
            existingManufacturersToSelect
                 .Select(x => new ManufacturersCountsAndCheckingModel { Manufacturer = x }).ToList());

            var filteringUi = new ManufacturersCountsAndCheckingView(forUi, false);
            new WindowInteropHelper(filteringUi).Owner = Process.GetCurrentProcess().MainWindowHandle;

            // Only an explicit false clears the data. A true or null result goes on to filtering.
            if (filteringUi.ShowDialog() == false)
            {
                /* Cancel Data Importing */
                importReplyModel.ManufacturersData = [];
            }
            else
            {
                /* Filter Stuff */
                foreach (var model in forUi.Where(x => x.IsChecked == false))
                {
                    // The matches are materialized first so that the collection is not changed
                    // while the query over it is still being enumerated.
                    var forRemoving =
                        importReplyModel.ManufacturersData.Where(
                                 x => string.Equals(x.Manufacturer, model.Manufacturer)).ToList();
                    if (forRemoving == null || !forRemoving.Any())
                    {  continue; }

                    foreach (var manufacturersData in forRemoving)
                    {
                        importReplyModel.ManufacturersData.Remove(manufacturersData);
                    }
                }
            }
        }
    }
}
