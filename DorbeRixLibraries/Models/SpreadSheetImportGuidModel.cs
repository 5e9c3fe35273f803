using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// What an export sheet holds: the server template it is made from, the categories whose elements
    /// it lists, the parameters written as columns, and whether material rows are added.
    /// </summary>
    public class TemplateGsheetForExportModel
    {
        public const string DefaultTemplateId = "description-deux-sens";

        public string TemplateId { get; set; } = DefaultTemplateId;
        public bool IsMaterialTakeOff { get; set; }
        public List<string> Categories { get; set; } = new List<string>();

        [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<string> ParameterNames { get; set; } = new List<string> { "Description" };

        public bool IncludesCategory(Category category) =>
            category != null && (Categories.Count == 0 || Categories.Contains(category.BuiltInCategory.ToString()));
    }

    /// <summary>
    /// A spreadsheet linked to the document (the "items" of the export/import picker), stored in the
    /// document. A new item has no sheet yet: the first upload creates one on the server.
    /// </summary>
    public class SpreadSheetImportGuidModel
    {
        private const string StorageKey = "SpreadSheetItems";

        public string ItemId { get; set; } = System.Guid.NewGuid().ToString("N");
        public string ShortName { get; set; } = "";
        public string SheetId { get; set; } = "";
        public string Updated { get; set; } = "";
        public TemplateGsheetForExportModel TemplateGsheetForExportModel { get; set; } = new TemplateGsheetForExportModel();

        [JsonIgnore] public bool IsNewSpreadSheet => string.IsNullOrEmpty(SheetId);
        [JsonIgnore] public string Label => IsNewSpreadSheet ? $"{ShortName} (nouvelle feuille)" : $"{ShortName}  [{Updated}]";

        public string SpreadSheetGuid() => SheetId ?? "";

        /// <summary>The parameters exported are the columns the existing sheet has (fixed columns aside).</summary>
        public void SetParametersCheckedByColumnNamesMap()
        {
            if (IsNewSpreadSheet) return;
            var reply = TorbeLorServerConnector.SpreadSheetImportReplyObj(SheetId);
            if (reply == null) return;
            var columns = reply.Columns.Where(x => !ParametersValueCollectorModel.FixedColumns.Contains(x)).ToList();
            if (columns.Any()) TemplateGsheetForExportModel.ParameterNames = columns;
        }

        public static List<SpreadSheetImportGuidModel> LoadItems(Document doc)
        {
            var json = SettingsStorage.Read(doc, StorageKey);
            if (string.IsNullOrEmpty(json)) return new List<SpreadSheetImportGuidModel>();
            return JsonConvert.DeserializeObject<List<SpreadSheetImportGuidModel>>(json) ?? new List<SpreadSheetImportGuidModel>();
        }

        public static void SaveItems(Document doc, List<SpreadSheetImportGuidModel> items) =>
            SettingsStorage.Write(doc, StorageKey, JsonConvert.SerializeObject(items));

        /// <summary>Records the sheet of the reply on the item and stores the item in the document.</summary>
        public static void UpdateSpreadSheetGuidByItem(Document doc, SpreadSheetImportGuidModel item, SpreadSheetExportReplyModel reply)
        {
            if (doc == null || item == null || string.IsNullOrEmpty(reply?.Guid)) return;
            item.SheetId = reply.Guid;
            if (!string.IsNullOrEmpty(reply.FileName)) item.ShortName = reply.FileName;
            item.Updated = DateTime.Now.ToString("yyyy-MM-dd_HH:mm");
            var items = LoadItems(doc);
            var index = items.FindIndex(x => x.ItemId == item.ItemId);
            if (index < 0) items.Add(item);
            else items[index] = item;
            SaveItems(doc, items);
        }
    }
}
