using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorbeRixLibraries.Utils
{
    /// <summary>
    /// The flat-surface table data of a document: {"Document": title, "Logements": [one object per flat with
    /// its level, name, typology, rooms and areas]}.
    /// </summary>
    public static class FsTableDataExporter
    {
        public const string DocumentKey = "Document";
        public const string FlatsKey = "Logements";

        /// <summary>The document's value, or "" when it has no flat.</summary>
        public static string DocumentValue(Document doc)
        {
            var flats = Flat.InitFromModelAndUpdateFromExtStorage(doc).Where(x => x.IsFlat).ToList();
            if (!flats.Any()) return "";
            var rows = flats.Select(f => new JObject
            {
                ["Niveau"] = f.CurrentLevel?.Name ?? "",
                ["Logement"] = f.FlatName,
                ["Typologie"] = f.FlatType ?? "",
                ["Pièces"] = string.Join("; ", f.FlatRoomDataTable.Select(r => $"{r.RoomName} {r.RoomSMQArea}")),
                ["Surface habitable (m²)"] = f.HabSurfDouble,
                ["Surface annexe (m²)"] = f.FlatSMQAreaOnlyOther.SMQ
            });
            return new JObject { [DocumentKey] = doc.Title, [FlatsKey] = new JArray(rows) }.ToString(Formatting.None);
        }

        /// <summary>The values of the document and its loaded links, as a JSON array.</summary>
        public static string GetJsonFsTableData(Document doc) =>
            "[" + string.Join(",", DocsSelectorForDataExtractingModel.InitModels(doc)
                .Select(x => DocumentValue(x.Document)).Where(x => x != "")) + "]";

        /// <summary>The document's value; a document without flat asks whether to go on without it (no stops).</summary>
        public static string GetJsonFsTableDataWithBreakingUi(DocsSelectorForDataExtractingModel docModel)
        {
            var value = DocumentValue(docModel.Document);
            if (value != "") return value;
            var answer = TaskDialog.Show("Tableau des surfaces",
                $"Le document « {docModel.Document.Title} » ne contient aucun logement. Continuer sans lui ?",
                TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No);
            if (answer != TaskDialogResult.Yes) throw new TerminateLongProcessException();
            return "";
        }
    }
}
