using System.Collections.Generic;
using System.Linq;

namespace DorbeRixLibraries.Models
{
    /// <summary>A sheet read back from the server: its id and name, its columns and its rows.</summary>
    public class SpreadSheetImportReplyModel
    {
        public SpreadSheetExportReplyModel SprSheetInfo { get; set; }
        public List<string> Columns { get; set; } = new List<string>();
        public List<SpreadSheetRowModel> ManufacturersData { get; set; } = new List<SpreadSheetRowModel>();
    }

    /// <summary>
    /// One row of a sheet: its cells by column name. The key column holds the unique id of the type or
    /// material the row was made from; a row without key was typed into the sheet by hand.
    /// </summary>
    public class SpreadSheetRowModel
    {
        public SpreadSheetRowModel(Dictionary<string, string> cells) { Cells = cells ?? new Dictionary<string, string>(); }

        public Dictionary<string, string> Cells { get; }
        public string Key => Cell(ParametersValueCollectorModel.KeyColumn);
        public string Manufacturer => Cell(ParametersValueCollectorModel.ManufacturerColumn);
        public bool IsManual => string.IsNullOrEmpty(Key);

        public string Cell(string column) => Cells.TryGetValue(column, out var v) ? v ?? "" : "";

        public bool SameCells(SpreadSheetRowModel other) =>
            other != null && Cells.Count(x => x.Value != "") == other.Cells.Count(x => x.Value != "") &&
            Cells.Where(x => x.Value != "").All(x => other.Cell(x.Key) == x.Value);
    }
}
