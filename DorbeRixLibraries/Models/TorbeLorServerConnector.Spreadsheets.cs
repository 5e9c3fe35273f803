using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Autodesk.Revit.UI;
using Newtonsoft.Json;
using DorbeRixLibraries.Utils;
using Newtonsoft.Json.Linq;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// The spreadsheets kept by the vendor's server: created from a template, reset, filled with rows
    /// and read back, over HTTP at ServerBaseUrl + "/spreadsheets". Failures are told to the user here;
    /// the callers only see null (or false).
    /// </summary>
    public static partial class TorbeLorServerConnector
    {
        public enum CheckAccessToSprSheet { Read, Upload }

        public const string FsTemplateId = "tableau-surfaces-logements";

        private static string SheetsUrl(string path) => ServerBaseUrl + "/spreadsheets" + path;

        private static string Send(HttpMethod method, string url, HttpContent content = null)
        {
            try
            {
                using var request = new HttpRequestMessage(method, url) { Content = content };
                using var reply = HttpClient.Send(request);
                var text = reply.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                if (reply.IsSuccessStatusCode) return text;
                TaskDialog.Show("TorbeLor", reply.StatusCode == HttpStatusCode.NotFound
                    ? "La feuille de calcul est introuvable sur le serveur TorbeLor ou vous n'y avez pas accès."
                    : $"Le serveur TorbeLor a refusé la demande ({(int)reply.StatusCode}) : {text}");
                return null;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is UriFormatException || e is InvalidOperationException)
            {
                TaskDialog.Show("TorbeLor", "Le serveur TorbeLor est injoignable : " + e.Message);
                return null;
            }
        }

        /// <summary>False for no item; true for a new sheet when uploading; else whether the server has the sheet.</summary>
        public static bool CheckFileAccess(SpreadSheetImportGuidModel model, CheckAccessToSprSheet mode = CheckAccessToSprSheet.Read)
        {
            if (model == null) return false;
            if (model.IsNewSpreadSheet) return mode == CheckAccessToSprSheet.Upload;
            return ReadSheet(model.SpreadSheetGuid()) != null;
        }

        /// <summary>Template request (mode=create or mode=reset); the id of the sheet, bare.</summary>
        public static string GetNewGTemplateGuid(string query) =>
            Send(HttpMethod.Get, SheetsUrl("/template?" + query))?.Trim().Trim('"').Trim();

        private static string CreateSheet(string templateId, string name) =>
            GetNewGTemplateGuid("mode=create&customName=" + Uri.EscapeDataString(name ?? "") +
                                "&existingTemplateId=" + Uri.EscapeDataString(templateId ?? "") + "&existingSprSheetId=");

        private static string UploadRows(string jsonArray, string sheetId) =>
            string.IsNullOrEmpty(sheetId)
                ? null
                : Send(HttpMethod.Post, SheetsUrl("/" + Uri.EscapeDataString(sheetId) + "/rows"),
                    new StringContent(jsonArray, Encoding.UTF8, "application/json"));

        private static string TargetSheet(SpreadSheetImportGuidModel model) =>
            model.IsNewSpreadSheet
                ? CreateSheet(model.TemplateGsheetForExportModel?.TemplateId ?? TemplateGsheetForExportModel.DefaultTemplateId, model.ShortName)
                : model.SpreadSheetGuid();

        /// <summary>Fills the item's sheet (created first for a new item); the reply text {"Guid","FileName"}.</summary>
        public static string GetGuiDgSprSheetManufacturer(string jsonArray, SpreadSheetImportGuidModel model) =>
            model == null ? null : UploadRows(jsonArray, TargetSheet(model));

        /// <summary>As GetGuiDgSprSheetManufacturer; the reply is the sheet id alone.</summary>
        public static string GetGuiDgSprSheetManufacturerV2(string jsonArray, SpreadSheetImportGuidModel model) =>
            GetObjFromString(GetGuiDgSprSheetManufacturer(jsonArray, model))?.Guid;

        /// <summary>
        /// Fills a flat-surface table (created from the FS template when sheetId is empty) with one row per
        /// flat of the documents' values; the reply text {"Guid","FileName"}.
        /// </summary>
        public static string GetGuiDgSprSheetFs(string tableJson, string sheetId, string shortName)
        {
            JArray documents;
            try { documents = JArray.Parse(tableJson); }
            catch (JsonException) { return null; }
            var rows = new JArray();
            foreach (var value in documents)
            {
                if (value is JObject doc && doc[FsTableDataExporter.FlatsKey] is JArray flats)
                {
                    foreach (var flat in flats.OfType<JObject>())
                    {
                        var row = new JObject { [FsTableDataExporter.DocumentKey] = doc[FsTableDataExporter.DocumentKey] };
                        row.Merge(flat);
                        rows.Add(row);
                    }
                }
                else rows.Add(value);
            }
            var id = string.IsNullOrEmpty(sheetId) ? CreateSheet(FsTemplateId, shortName) : sheetId;
            return UploadRows(rows.ToString(Formatting.None), id);
        }

        public static SpreadSheetExportReplyModel GetObjFromString(string content)
        {
            if (string.IsNullOrWhiteSpace(content)) return null;
            try
            {
                var reply = JsonConvert.DeserializeObject<SpreadSheetExportReplyModel>(content);
                return string.IsNullOrEmpty(reply?.Guid) ? null : reply;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static JObject ReadSheet(string sheetId)
        {
            if (string.IsNullOrEmpty(sheetId)) return null;
            var text = Send(HttpMethod.Get, SheetsUrl("/" + Uri.EscapeDataString(sheetId)));
            if (text == null) return null;
            try { return JObject.Parse(text); }
            catch (JsonException) { return null; }
        }

        /// <summary>The sheet's rows as they are now on the server, or null.</summary>
        public static SpreadSheetImportReplyModel SpreadSheetImportReplyObj(string sheetId)
        {
            var sheet = ReadSheet(sheetId);
            if (sheet == null) return null;
            return new SpreadSheetImportReplyModel
            {
                SprSheetInfo = new SpreadSheetExportReplyModel { Guid = (string)sheet["Id"], FileName = (string)sheet["Name"] },
                Columns = sheet["Columns"]?.ToObject<List<string>>() ?? new List<string>(),
                ManufacturersData = (sheet["Rows"] as JArray ?? new JArray()).OfType<JObject>()
                    .Select(r => new SpreadSheetRowModel(r.Properties().ToDictionary(p => p.Name, p => (string)p.Value)))
                    .ToList()
            };
        }
    }
}
