/*
 * Lists the document's flat-surface tables, sorted by their value text in descending order, in a
 * modal picker owned by Revit's main window, and turns the pick into the import target. The
 * constructor loads the tables, builds the default name from the document title, then shows the
 * picker straight away, so creating the object is what asks the user.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// Shows the picker of the document's flat-surface tables; ImportGuidModel is the table to refill
    /// or a new one, null on cancel.
    /// </summary>
    public class SAnExportToSpreadSheetGuiViewModel
    {
        public SAnExportToSpreadSheetGuiViewModel(Document doc)
        {
            Tables = FlatSurfacesTableModel.LoadTables(doc).OrderByDescending(x => x.Value).ToList();
            NewTableName = doc.Title + " - Surfaces";
            ShowPicker();
        }

        public List<KeyValuePair<string, string>> Tables { get; }
        public string NewTableName { get; }
        public SpreadSheetImportGuidModel ImportGuidModel { get; private set; }

        /// <summary>The listed table (index) or a new table named name.</summary>
        public static SpreadSheetImportGuidModel Choose(List<KeyValuePair<string, string>> tables, int index, string name, string defaultName)
        {
            var shortName = string.IsNullOrWhiteSpace(name) ? defaultName : name.Trim();
            // Any index outside the list, such as -1, means a new table with no SheetId. The name
            // falls back to defaultName when the typed name is blank.
            return index >= 0 && index < tables.Count
                ? new SpreadSheetImportGuidModel { SheetId = tables[index].Key, ShortName = shortName }
                : new SpreadSheetImportGuidModel { ShortName = shortName };
        }

        private void ShowPicker()
        {
            // A value with at least three ';' parts shows as name, count and area, e.g. "A;12;850"
            // with key K reads "A  12 logements  850 m²  (K)"; a shorter value shows only the key.
            var labels = Tables.Select(x => x.Value.Split(';')).Select((x, i) =>
                x.Length < 3 ? Tables[i].Key : $"{x[0]}  {x[1]} logements  {x[2]} m²  ({Tables[i].Key})");
            var view = new SAnExportToSpreadSheetGuiView(labels, NewTableName);
            new WindowInteropHelper(view).Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (view.ShowDialog() == true) ImportGuidModel = Choose(Tables, view.SelectedIndex, view.NewName, NewTableName);
        }
    }
}
