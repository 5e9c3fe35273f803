/*
 * Drives the add-in's export and import code on in-memory Revit documents and checks each result
 * against the spreadsheet HTTP server that ServerFixture runs. The helpers build two documents:
 * one with a flat's rooms and one with chairs, a wall and a concrete material. ExportJson
 * assembles the same JSON array that an export uploads, and EditCell changes a cell the way a user
 * would in the page. Most tests upload, edit a cell on the server, read the sheet back and then
 * check what reached the model or the stored items. Each test builds its own document, but all
 * tests in the collection share the one server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRix;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorbeRix.Tests
{
    /// <summary>FS tables and description two ways, against the running server stand-in.</summary>
    [Collection(ServerCollection.Name)]
    public class AnalystTests
    {
        /// <summary>
        /// Shared through the xUnit collection; only its BaseUrl is used, by EditCell.
        /// </summary>
        private readonly ServerFixture server;

        public AnalystTests(ServerFixture server) { this.server = server; }

        #region stand-in documents

        /// <summary>
        /// Writes the values as a string list on the project information element, where
        /// FsTableDataExporter and the room collectors are expected to read their settings.
        /// </summary>
        private static void Store(Document doc, ExtStorParName key, params string[] values) =>
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, key, doc, values.ToList());

        private static Room AddRoom(Document doc, Level level, string name, string flat, double squareMeters)
        {
            // Divides by the conversion factor so that the area given in m² is stored in the unit
            // the factor converts from. Reading it back through the same factor gives 25, 12 and 3
            // m² again.
            var room = new Room(doc, level, name, "1", squareMeters / Flat.SquareFeetToSquareMeters, new XYZ(0, 0, 0), new XYZ(1, 1, 1));
            room.SetParameterValue("Logement", flat);
            return room;
        }

        /// <summary>One flat "A01" on level "R+1": living room 25 m² and bedroom 12 m² habitable, storeroom 3 m².</summary>
        private static Document FlatDocument(out Level level)
        {
            var doc = new Document("Immeuble");
            level = new Level(doc, "R+1", 10.0);
            // The flat name parameter is "Logement", the same parameter AddRoom fills. Only
            // "Séjour" and "Chambre" count as habitable, so the storeroom is left out of the
            // habitable total.
            Store(doc, ExtStorParName.TorbeLorRevitFlatNameParamName, "Logement");
            Store(doc, ExtStorParName.TorbeLorHabitableRoomNames, "Séjour", "Chambre");
            AddRoom(doc, level, "Séjour", "A01", 25);
            AddRoom(doc, level, "Chambre", "A01", 12);
            AddRoom(doc, level, "Cellier", "A01", 3);
            return doc;
        }

        /// <summary>Chairs: two of type "Chaise A" (maker Alpha, comments "x" and "y"), one "Chaise B" (maker Beta); a wall type with concrete.</summary>
        private static Document TypedDocument(out FamilySymbol chairA, out Material concrete)
        {
            var doc = new Document("Mobilier");
            var level = new Level(doc, "RDC", 0.0);
            chairA = new FamilySymbol(doc, "Chaise", "Chaise A", BuiltInCategory.OST_Furniture);
            var chairB = new FamilySymbol(doc, "Chaise", "Chaise B", BuiltInCategory.OST_Furniture);
            chairA.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Alpha");
            chairA.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).Set("Chaise empilable");
            chairB.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Beta");
            new FamilyInstance(doc, chairA, level, null, null).get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("x");
            new FamilyInstance(doc, chairA, level, null, null).get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("y");
            new FamilyInstance(doc, chairB, level, null, null);
            concrete = new Material(doc, "Béton");
            concrete.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Alpha");
            var wallType = new ElementType(doc, "Voile 20", BuiltInCategory.OST_Walls) { FamilyName = "Mur de base" };
            wallType.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).Set("Alpha");
            var wall = new Wall(doc, wallType.Id, level, new XYZ(0, 0, 0), new XYZ(10, 1, 10));
            wall.MaterialVolumes[concrete.Id] = 100.0;
            return doc;
        }

        private static SpreadSheetImportGuidModel NewItem(params string[] parameters) => new SpreadSheetImportGuidModel
        {
            ShortName = "Mobilier - Description",
            TemplateGsheetForExportModel = new TemplateGsheetForExportModel { ParameterNames = parameters.ToList() }
        };

        /// <summary>The JSON the export sends: grouped rows, material rows, manual rows, as DescriptionTwoWaysFamilyHelper assembles it.</summary>
        private static string ExportJson(Document doc, SpreadSheetImportGuidModel item, SixVnManualRowsPreserver preserver = null)
        {
            // First() takes the host document, which InitModels lists before any link, as the last
            // test shows.
            var docModel = DocsSelectorForDataExtractingModel.InitModels(doc).First();
            var rows = new Dictionary<string, List<string>>();
            var materials = new Dictionary<string, List<string>>();
            // The null manufacturer filter is assumed to keep every manufacturer; the collectors
            // test passes a list to restrict it.
            ParametersValueCollectorModel.SummarizeGroupedInstancesDataByProject(docModel, null, item, rows);
            if (item.TemplateGsheetForExportModel.IsMaterialTakeOff)
                MaterialParametersValueCollectorModel.SummarizeGroupedMaterialInstancesDataByProject(docModel, item, null, materials);
            // The trailing comma is always added. If the material part comes back empty, as it
            // does when there are no materials, the comma is trimmed on the next line.
            var json = "[" + ParametersValueCollectorModel.GetJsonDataSummarizedGroupedInstancesData(item, rows, doc) + ",";
            json += MaterialParametersValueCollectorModel.GetJsonDataSummarizedGroupedMaterialInstancesData(item, materials, doc);
            // With no preserver, ?. yields null and concatenating null adds nothing. For example,
            // "[a," becomes "[a,", the second TrimEnd gives "[a" and the result is "[a]".
            json = json.TrimEnd(',') + "," + preserver?.JsonManualRowsDataProjectV2(json);
            return (json.TrimEnd(',') + "]").RemoveSpecialCharacters();
        }

        private void EditCell(string sheetId, int row, string column, string value)
        {
            using var client = new HttpClient();
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["row"] = row.ToString(), ["column"] = column, ["value"] = value });
            // The cell endpoint answers with a temporary redirect. HttpClient follows it by
            // default to the sheet page, so success here means the final GET returned 200.
            Assert.True(client.PostAsync($"{server.BaseUrl}/spreadsheets/{sheetId}/cell", form).Result.IsSuccessStatusCode);
        }

        #endregion

        [Fact]
        public void FsTable_IsCreatedRefilledUnderItsIdAndReadBackWithTheFlatsAreas()
        {
            var doc = FlatDocument(out var level);
            var json = FsTableDataExporter.GetJsonFsTableData(doc);
            // An empty sheet id asks for a new sheet. The reply is parsed into an object with Guid
            // and FileName, the fields the rows endpoint returns.
            var created = TorbeLorServerConnector.GetObjFromString(TorbeLorServerConnector.GetGuiDgSprSheetFs(json, "", "Immeuble - Surfaces"));
            Assert.Equal("Immeuble - Surfaces", created.FileName);

            // A second flat added after the upload, so the refill has to carry both A01 and A02.
            AddRoom(doc, level, "Chambre", "A02", 10);
            var refilled = TorbeLorServerConnector.GetObjFromString(
                TorbeLorServerConnector.GetGuiDgSprSheetFs(FsTableDataExporter.GetJsonFsTableData(doc), created.Guid, "Immeuble - Surfaces"));
            // Refilling under an existing id keeps the id rather than creating another sheet.
            Assert.Equal(created.Guid, refilled.Guid);

            var rows = TorbeLorServerConnector.SpreadSheetImportReplyObj(created.Guid).ManufacturersData;
            Assert.Equal(new[] { "A01", "A02" }, rows.Select(x => x.Cell("Logement")));
            // 37 is the habitable area of A01: 25 + 12 m². The 3 m² storeroom is not included.
            Assert.Equal(37.0, double.Parse(rows[0].Cell("Surface habitable (m²)"), System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal("Immeuble", rows[0].Cell("Document"));
            Assert.Equal("R+1", rows[0].Cell("Niveau"));
            // The storeroom still appears in the room list, with its area written to two decimals.
            Assert.Contains("Cellier 3.00", rows[0].Cell("Pièces"));
        }

        [Fact]
        public void CheckFileAccess_NeedsAnItem_AllowsANewTableOnlyForUpload_AndAnExistingSheetOnTheServer()
        {
            // The template id "x" is not a sheet on the server, so the new sheet starts without
            // columns; only its id matters here.
            var existing = TorbeLorServerConnector.GetNewGTemplateGuid("mode=create&customName=Acces&existingTemplateId=x&existingSprSheetId=");
            Assert.False(TorbeLorServerConnector.CheckFileAccess(null, TorbeLorServerConnector.CheckAccessToSprSheet.Upload));
            Assert.True(TorbeLorServerConnector.CheckFileAccess(NewItem(), TorbeLorServerConnector.CheckAccessToSprSheet.Upload));
            // Without the Upload mode, an item that has no sheet id is refused.
            Assert.False(TorbeLorServerConnector.CheckFileAccess(NewItem()));
            // "inconnue" passes the server's id pattern but has no file, so the server answers
            // 404.
            Assert.False(TorbeLorServerConnector.CheckFileAccess(new SpreadSheetImportGuidModel { SheetId = "inconnue" }));
            Assert.True(TorbeLorServerConnector.CheckFileAccess(new SpreadSheetImportGuidModel { SheetId = existing }));
        }

        [Fact]
        public void FlatSurfacesTableModel_ListsTheUploadedTable_KeptBySaveAllData_AndNothingWithoutReply()
        {
            var doc = FlatDocument(out _);
            // With a null item and a null reply, nothing is recorded for the document.
            FlatSurfacesTableModel.UpdateSpreadSheetGuidByItem(doc, null, null, ThisApplication.m_FlatSurfaceTables);
            Assert.Empty(FlatSurfacesTableModel.LoadTables(doc));

            var item = new SpreadSheetImportGuidModel { ShortName = "Surfaces" };
            FlatSurfacesTableModel.UpdateSpreadSheetGuidByItem(doc, item, new SpreadSheetExportReplyModel { Guid = "feuille1", FileName = "Surfaces" }, ThisApplication.m_FlatSurfaceTables);
            ThisApplication.SaveAllDataToDocument(doc);
            // The expected tail carries 37.00, the habitable total of FlatDocument's only flat.
            // SaveAllDataToDocument has to run before LoadTables sees the table.
            Assert.EndsWith(";1;37.00", FlatSurfacesTableModel.LoadTables(doc)["feuille1"]);
            // The reply's Guid also becomes the item's sheet id.
            Assert.Equal("feuille1", item.SpreadSheetGuid());
        }

        [Fact]
        public void FsAnalystSettings_EditedPrefixIsStoredAndReadBack()
        {
            var doc = FlatDocument(out _);
            var utility = new TwoComFamilyUtility(Constants.RibbonItemsTorbeLorAssistant.FsAnalystSettings, doc);
            var edited = utility.SettingsModel.Copy();
            edited.DefaultPreNameTxB = "TS-";
            utility.ApplySettings(edited);
            // A second utility built on the same document reads the prefix back, so ApplySettings
            // must have stored it in the document and not only in the edited copy.
            Assert.Equal("TS-", new TwoComFamilyUtility(Constants.RibbonItemsTorbeLorAssistant.FsAnalystSettings, doc).SettingsModel.DefaultPreNameTxB);
        }

        [Fact]
        public void Collectors_GroupInstancesByType_FilterByManufacturer_AndSumMaterialVolumes()
        {
            var doc = TypedDocument(out var chairA, out var concrete);
            var docModel = DocsSelectorForDataExtractingModel.InitModels(doc).Single();
            var item = NewItem("Comments", "Description");
            // Limiting the item to furniture keeps the wall type, whose maker is also Alpha, out
            // of the counts.
            item.TemplateGsheetForExportModel.Categories = new List<string> { nameof(BuiltInCategory.OST_Furniture) };

            var counts = ParametersValueCollectorModel.ManufacturersDataCountsCollectorForAllDocs(new[] { docModel }, item);
            // Alpha:2 is the two "Chaise A" instances and Beta:1 is the single "Chaise B".
            Assert.Equal(new[] { "Alpha:2", "Beta:1" }, counts.Select(x => $"{x.Manufacturer}:{x.Count}"));

            var rows = new Dictionary<string, List<string>>();
            // Filtering on "Alpha" leaves only the "Chaise A" group, so exactly one row is
            // expected.
            ParametersValueCollectorModel.SummarizeGroupedInstancesDataByProject(docModel, new List<string> { "Alpha" }, item, rows);
            var json = JArray.Parse("[" + ParametersValueCollectorModel.GetJsonDataSummarizedGroupedInstancesData(item, rows, doc) + "]");
            var row = (JObject)json.Single();
            // The row key is the type's UniqueId, not an instance's; the import later uses it to
            // find the type again.
            Assert.Equal(chairA.UniqueId, (string)row["Clé"]);
            Assert.Equal("Chaise: Chaise A", (string)row["Type"]);
            // The grouped row's count and comments come from the two instances, whose comments are
            // joined as "x / y". The description comes from the type.
            Assert.Equal("2", (string)row["Nombre"]);
            Assert.Equal("x / y", (string)row["Comments"]);
            Assert.Equal("Chaise empilable", (string)row["Description"]);

            item.TemplateGsheetForExportModel.Categories.Clear();
            var materials = new Dictionary<string, List<string>>();
            MaterialParametersValueCollectorModel.SummarizeGroupedMaterialInstancesDataByProject(docModel, item, null, materials);
            var material = (JObject)JArray.Parse("[" + MaterialParametersValueCollectorModel.GetJsonDataSummarizedGroupedMaterialInstancesData(item, materials, doc) + "]").Single();
            Assert.Equal(concrete.UniqueId, (string)material["Clé"]);
            // The wall holds 100 cubic feet of concrete: 100 × 0.0283168 ≈ 2.832 m³, written with
            // three decimals.
            Assert.Equal("2.832", (string)material["Volume (m³)"]);
            // An empty material map gives an empty string and not "[]", which is why ExportJson
            // trims the comma that was left before it.
            Assert.Equal("", MaterialParametersValueCollectorModel.GetJsonDataSummarizedGroupedMaterialInstancesData(item, new Dictionary<string, List<string>>(), doc));
        }

        [Fact]
        public void Export_UploadedAndStoredOnTheItem_EditOnTheSheet_IsWrittenBackIntoTheModel()
        {
            var doc = TypedDocument(out var chairA, out _);
            var item = NewItem("Comments", "Description");
            item.TemplateGsheetForExportModel.IsMaterialTakeOff = true;
            var sheetId = TorbeLorServerConnector.GetGuiDgSprSheetManufacturerV2(ExportJson(doc, item), item);
            SpreadSheetImportGuidModel.UpdateSpreadSheetGuidByItem(doc, item, new SpreadSheetExportReplyModel { Guid = sheetId, FileName = item.ShortName });
            // LoadItems reads the stored items back from the document, so the id has to have been
            // saved on the item with the same ItemId.
            Assert.Equal(sheetId, SpreadSheetImportGuidModel.LoadItems(doc).Single(x => x.ItemId == item.ItemId).SpreadSheetGuid());

            var reply = TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId);
            // Expected here: one row for each of the three types in TypedDocument, plus the
            // concrete row from the material take-off.
            Assert.Equal(4, reply.ManufacturersData.Count);
            var chairRow = reply.ManufacturersData.FindIndex(x => x.Key == chairA.UniqueId);
            EditCell(sheetId, chairRow, "Comments", "z");
            // "Prix" is not among the exported columns, so the server appends it as a new column.
            EditCell(sheetId, chairRow, "Prix", "120");

            // Only the column the edit introduced is expected as a new parameter; "Comments"
            // already exists.
            Assert.Equal(new List<string> { "Prix" }, SPManager.CreateExtraSpForDescriptionTwoWays(doc, sheetId));
            reply = TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId);
            Assert.Equal(4, ParametersValueCollectorModel.ParametersValueUpdaterFromSprSheet(doc, reply.ManufacturersData));
            var chairs = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Where(x => x.GetTypeId() == chairA.Id).ToList();
            Assert.All(chairs, x => Assert.Equal("z", x.LookupParameter("Comments").AsString()));
            Assert.All(chairs, x => Assert.Equal("120", x.LookupParameter("Prix").AsString()));
            // The description was not edited on the sheet, so it keeps the value from the model.
            Assert.Equal("Chaise empilable", chairA.LookupParameter("Description").AsString());
        }

        [Fact]
        public void Settings_StoredInTheDocument_GiveTheNewItemItsTemplate_AndAnExistingSheetKeepsItsColumns()
        {
            var doc = TypedDocument(out _, out _);
            SpreadSheetImportSettingsViewModel.Save(doc, new TemplateGsheetForExportModel
            {
                TemplateId = "modele-lots", IsMaterialTakeOff = true, ParameterNames = new List<string> { "Comments" },
                Categories = new List<string> { nameof(BuiltInCategory.OST_Furniture) }
            });
            // Index -1 together with an empty list means no existing item is chosen. The name is
            // expected to be trimmed and the template to come from the settings saved above.
            var created = SpreadSheetImportGuidsViewModel.Choose(doc, new List<SpreadSheetImportGuidModel>(), -1, " Lots ");
            Assert.Equal("Lots", created.ShortName);
            Assert.True(created.IsNewSpreadSheet);
            Assert.Equal(new[] { "Comments" }, created.TemplateGsheetForExportModel.ParameterNames);

            var existing = NewItem("Description");
            existing.SheetId = TorbeLorServerConnector.GetGuiDgSprSheetManufacturerV2(ExportJson(doc, existing), existing);
            // Adds a "Prix" column to the existing sheet, which the item must then show among its
            // parameter names.
            EditCell(existing.SheetId, 0, "Prix", "10");
            existing.SetParametersCheckedByColumnNamesMap();
            new SpreadSheetImportSettingsViewModel(doc, false).ApplySelectedCategoryToTemplate(existing.TemplateGsheetForExportModel);
            // The existing sheet keeps its own columns ("Description" plus the added "Prix")
            // instead of the "Comments" from the settings. Categories, template id and take-off
            // still come from the settings.
            Assert.Equal(new[] { "Description", "Prix" }, existing.TemplateGsheetForExportModel.ParameterNames);
            Assert.Equal(new[] { nameof(BuiltInCategory.OST_Furniture) }, existing.TemplateGsheetForExportModel.Categories);
            Assert.Equal("modele-lots", existing.TemplateGsheetForExportModel.TemplateId);
            Assert.True(existing.TemplateGsheetForExportModel.IsMaterialTakeOff);
        }

        [Fact]
        public void ManualRows_AreReadBeforeTheReset_AndSentAgainAfterTheModelRows()
        {
            var doc = TypedDocument(out _, out _);
            var item = NewItem("Description");
            var sheetId = TorbeLorServerConnector.GetGuiDgSprSheetManufacturerV2(ExportJson(doc, item), item);
            item.SheetId = sheetId;
            // The export wrote three model rows (indexes 0 to 2). Row 3 equals the row count, so
            // the server appends a new row holding only "Type".
            EditCell(sheetId, 3, "Type", "Livraison");

            // Built before the reset, while the manual row still exists on the server.
            var preserver = new SixVnManualRowsPreserver(sheetId);
            // A reset clears the rows on the server but keeps the id.
            var reset = TorbeLorServerConnector.GetNewGTemplateGuid($"mode=reset&customName=placeHolder&existingTemplateId={sheetId}&existingSprSheetId={sheetId}");
            Assert.Equal(sheetId, reset);
            Assert.Empty(TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId).ManufacturersData);

            // The export is sent again under the same id, this time with the preserved manual row
            // appended after the model rows.
            Assert.Equal(sheetId, TorbeLorServerConnector.GetGuiDgSprSheetManufacturerV2(ExportJson(doc, item, preserver), item));
            var rows = TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId).ManufacturersData;
            // Four rows: the three model rows plus the one manual row.
            Assert.Equal(4, rows.Count);
            Assert.Equal("Livraison", rows.Last(x => x.IsManual).Cell("Type"));
        }

        [Fact]
        public void RemoveSpecialCharacters_StripsControlCharacters_AndKeepsTheJsonValid()
        {
            // The input carries a bell control character (U+0007) and a zero-width space (U+200B),
            // both expected to be removed. The accented letters in "Société" must survive.
            var text = "[{\"Type\":\"Porte\u0007 coupe-feu\u200B\",\"Fabricant\":\"Société\"}]".RemoveSpecialCharacters();
            Assert.Equal("Porte coupe-feu", (string)JArray.Parse(text)[0]["Type"]);
            Assert.Equal("Société", (string)JArray.Parse(text)[0]["Fabricant"]);
        }

        [Fact]
        public void DocsSelector_ListsTheHostCheckedAndItsLoadedLinksUnchecked()
        {
            var host = new Document("Hôte");
            // A link with a loaded document is expected under that document's title plus "
            // (lien)", unchecked. The link without a document is expected to be left out.
            new RevitLinkInstance(host, "Lien chargé") { LinkedDocument = new Document("Voisin") };
            new RevitLinkInstance(host, "Lien déchargé");
            var models = DocsSelectorForDataExtractingModel.InitModels(host);
            Assert.Equal(new[] { "Hôte:True", "Voisin (lien):False" }, models.Select(x => $"{x.Title}:{x.Checked}"));
        }
    }
}
