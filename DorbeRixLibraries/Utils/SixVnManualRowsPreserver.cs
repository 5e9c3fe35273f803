using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorbeRixLibraries.Utils
{
    /// <summary>
    /// The rows typed by hand into an export sheet (rows without key), read before the sheet is reset so
    /// that they can be sent again after the model rows.
    /// </summary>
    public class SixVnManualRowsPreserver
    {
        public SixVnManualRowsPreserver(string sheetId)
        {
            ManualRows = TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId)?.ManufacturersData
                .Where(x => x.IsManual && x.Cells.Values.Any(v => !string.IsNullOrEmpty(v))).ToList() ?? new List<SpreadSheetRowModel>();
        }

        public List<SpreadSheetRowModel> ManualRows { get; }

        /// <summary>Asks whether the manual rows are kept (no question when there is none); "No" drops them.</summary>
        public bool AskUserIfPreserveManualRows()
        {
            if (!ManualRows.Any()) return false;
            var answer = TaskDialog.Show("Description deux sens",
                $"La feuille contient {ManualRows.Count} ligne(s) saisie(s) à la main. Les conserver dans la nouvelle version ?",
                TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            if (answer != TaskDialogResult.Yes) ManualRows.Clear();
            return ManualRows.Any();
        }

        private static string RowJson(SpreadSheetRowModel row) => JObject.FromObject(row.Cells).ToString(Formatting.None);

        /// <summary>The manual rows as JSON objects, each followed by a comma.</summary>
        public string JsonManualRowsDataProject() => string.Concat(ManualRows.Select(x => RowJson(x) + ","));

        /// <summary>The manual rows not already among the rows of jsonSoFar (an array still open), comma separated.</summary>
        public string JsonManualRowsDataProjectV2(string jsonSoFar)
        {
            var present = new List<SpreadSheetRowModel>();
            try
            {
                present = JArray.Parse((jsonSoFar ?? "[").TrimEnd(',') + "]").OfType<JObject>()
                    .Select(o => new SpreadSheetRowModel(o.Properties().ToDictionary(p => p.Name, p => (string)p.Value))).ToList();
            }
            catch (JsonException)
            {
            }
            return string.Join(",", ManualRows.Where(x => !present.Any(p => p.SameCells(x))).Select(RowJson));
        }
    }
}
