/*
 * Builds one row per level, ordered by project elevation, and names each row. A row takes the
 * short name stored as a string list on the project information element through ExtStorageManager,
 * or else a default counted from the level closest to elevation zero. ReadStoredShortNames and
 * SaveToExtStorage share the "id;short name" line format, so a saved table read back keeps its
 * names. Rows raise PropertyChanged when their short name or check flag changes, so a bound grid
 * reflects edits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// A row of the levels table: the level, its short name (kept in the document's storage) and a check flag.
    /// </summary>
    public class CurrentLevelTable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter below notifies the
        /// right binding without spelling it out.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private bool isChecked;
        private string shortName = "";

        public int LevelId { get; set; }
        public string LevelName { get; set; } = "";
        public double ProjectElevation { get; set; }
        /// <summary>
        /// null is stored as an empty string, so ShortName is never null when saved or compared.
        /// </summary>
        public string ShortName { get => shortName; set { shortName = value ?? ""; OnPropertyChanged(); } }
        public bool IsChecked { get => isChecked; set { isChecked = value; OnPropertyChanged(); } }

        /// <summary>
        /// One row per level, lowest first. Short names come from the storage when asked and stored, otherwise
        /// they are counted from the level nearest to zero: RDC, R+1, R+2..., R-1 below.
        /// </summary>
        public static List<CurrentLevelTable> GetLevelsTable(Document doc, bool updateFromExtStorage)
        {
            var table = new List<CurrentLevelTable>();
            // A null or invalid document yields an empty list rather than an exception.
            if (doc == null || !doc.IsValidObject) return table;

            List<Level> levels;
            using (var collector = new FilteredElementCollector(doc))
            {
                levels = collector.OfClass(typeof(Level)).OfType<Level>().OrderBy(x => x.ProjectElevation).ToList();
            }
            if (!levels.Any()) return table;

            // ground is the index, in the sorted list, of the level whose elevation is closest to
            // zero. For elevations -3, 0.1, 3 and 6, ground is 1 and i - ground runs -1, 0, 1, 2,
            // giving R-1, RDC, R+1, R+2.
            var ground = levels.IndexOf(levels.OrderBy(x => Math.Abs(x.ProjectElevation)).First());
            var stored = updateFromExtStorage ? ReadStoredShortNames(doc) : new Dictionary<int, string>();
            for (var i = 0; i < levels.Count; i++)
            {
                var id = (int)levels[i].Id.Value;
                // An empty stored name counts as absent, so that level falls back to its default
                // name.
                table.Add(new CurrentLevelTable
                {
                    LevelId = id,
                    LevelName = levels[i].Name,
                    ProjectElevation = levels[i].ProjectElevation,
                    ShortName = stored.TryGetValue(id, out var s) && s.Length > 0 ? s : DefaultShortName(i - ground)
                });
            }
            return table;
        }

        public static List<CurrentLevelTable> InitFromModelAndUpdateFromExtStorage(Document doc) => GetLevelsTable(doc, true);

        /// <summary>
        /// Negative indexes keep their own minus sign, so -1 gives "R-1" while 2 gives "R+2".
        /// </summary>
        public static string DefaultShortName(int floorIndex) =>
            floorIndex == 0 ? "RDC" : floorIndex > 0 ? $"R+{floorIndex}" : $"R{floorIndex}";

        private static Dictionary<int, string> ReadStoredShortNames(Document doc)
        {
            var result = new Dictionary<int, string>();
            foreach (var line in ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorLevelShortNames, doc))
            {
                // Splitting into at most two cells keeps any ';' inside the short name. Lines
                // without ';' or with a non-integer id are skipped, and a repeated id keeps its
                // last name.
                var cells = line.Split(new[] { ';' }, 2);
                if (cells.Length == 2 && int.TryParse(cells[0], out var id)) result[id] = cells[1];
            }
            return result;
        }

        /// <summary>Stores the short names (its own transaction when none is open).</summary>
        public static void SaveToExtStorage(Document doc, IEnumerable<CurrentLevelTable> table)
        {
            if (doc == null || table == null) return;
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorLevelShortNames, doc,
                table.Select(x => $"{x.LevelId};{x.ShortName}").ToList());
        }
    }
}
