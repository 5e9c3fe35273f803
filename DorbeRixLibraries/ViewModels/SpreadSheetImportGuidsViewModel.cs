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
    /// Shows the picker of the spreadsheets linked to the document; ImportGuidModel is the chosen item
    /// (a new one for a new sheet), null on cancel.
    /// </summary>
    public class SpreadSheetImportGuidsViewModel
    {
        public SpreadSheetImportGuidsViewModel(Document doc, SpreadSheetImportGuidsV02View.Type kind)
        {
            Doc = doc;
            Items = Choices(doc, kind != SpreadSheetImportGuidsV02View.Type.Export);
            ShowPicker(kind);
        }

        public Document Doc { get; }
        public List<SpreadSheetImportGuidModel> Items { get; }
        public SpreadSheetImportGuidModel ImportGuidModel { get; private set; }

        public static List<SpreadSheetImportGuidModel> Choices(Document doc, bool onlyExistingSheets) =>
            SpreadSheetImportGuidModel.LoadItems(doc).Where(x => !onlyExistingSheets || !x.IsNewSpreadSheet).ToList();

        /// <summary>The listed item, or for -1 a new item named newName with the document's export settings.</summary>
        public static SpreadSheetImportGuidModel Choose(Document doc, List<SpreadSheetImportGuidModel> items, int index, string newName)
        {
            if (index >= 0 && index < items.Count) return items[index];
            if (string.IsNullOrWhiteSpace(newName)) return null;
            return new SpreadSheetImportGuidModel
            {
                ShortName = newName.Trim(),
                TemplateGsheetForExportModel = SpreadSheetImportSettingsViewModel.Load(doc)
            };
        }

        private void ShowPicker(SpreadSheetImportGuidsV02View.Type kind)
        {
            var view = new SpreadSheetImportGuidsV02View(Items.Select(x => x.Label), kind, Doc.Title + " - Description");
            new WindowInteropHelper(view).Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (view.ShowDialog() == true) ImportGuidModel = Choose(Doc, Items, view.SelectedIndex, view.NewName);
        }
    }
}
