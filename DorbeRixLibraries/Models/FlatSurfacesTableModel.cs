/*
 * Keeps the list of uploaded flat-surface tables in the project information's storage as two
 * parallel lists. LoadTables pairs them into a dictionary, UpdateSpreadSheetGuidByItem adds or
 * replaces one entry, and SaveTables writes both lists back from that dictionary's Keys and
 * Values, which enumerate in matching order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// The flat-surface tables of a document: sheet id -> "yyyy-MM-dd_HH:mm;flat count;habitable area[;approved;send date]",
    /// stored as two parallel lists (ids, descriptions) on the project information.
    /// </summary>
    public class FlatSurfacesTableModel
    {
        public static string TableDescription(Document doc, DateTime created)
        {
            var flats = Flat.InitFromModelAndUpdateFromExtStorage(doc).Where(x => x.IsFlat).ToList();
            // Three flats with habitable areas 45.5, 60 and 38.25 give the time stamp followed by
            // ";3;143.75".
            return string.Join(";", created.ToString("yyyy-MM-dd_HH:mm", CultureInfo.InvariantCulture),
                flats.Count.ToString(CultureInfo.InvariantCulture),
                flats.Sum(x => x.HabSurfDouble).ToString("F2", CultureInfo.InvariantCulture));
        }

        public static Dictionary<string, string> LoadTables(Document doc)
        {
            var ids = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorFlatSurfaceCodeNames, doc);
            var descriptions = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorFlatSurfaceTableNames, doc);
            var tables = new Dictionary<string, string>();
            // Lists of different lengths cannot be paired safely, so an empty dictionary is
            // returned instead.
            if (ids.Count != descriptions.Count) return tables;
            // A repeated id keeps the description of its last occurrence.
            for (var i = 0; i < ids.Count; i++) tables[ids[i]] = descriptions[i];
            return tables;
        }

        public static void SaveTables(Document doc, Dictionary<string, string> tables)
        {
            // Both writes share this transaction, so SetIListStrValue finds the document
            // modifiable and does not open its own.
            using var t = new Transaction(doc, "tTorbeLorFlatSurfaceTables");
            t.Start();
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorFlatSurfaceCodeNames, doc, tables.Keys.ToList());
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorFlatSurfaceTableNames, doc, tables.Values.ToList());
            t.Commit();
        }

        /// <summary>Lists the uploaded table (new or refilled) with today's flats in tables, the application's list, and stores it; nothing for no reply.</summary>
        public static void UpdateSpreadSheetGuidByItem(Document doc, SpreadSheetImportGuidModel item, SpreadSheetExportReplyModel reply, Dictionary<string, string> tables)
        {
            if (doc == null || string.IsNullOrEmpty(reply?.Guid)) return;
            // An existing entry with this id is overwritten by a fresh description of the current
            // flats.
            tables[reply.Guid] = TableDescription(doc, DateTime.Now);
            SaveTables(doc, tables);
            if (item != null) item.SheetId = reply.Guid;
        }
    }
}
