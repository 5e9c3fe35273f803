/*
 * Reads the document's export settings from JSON stored under one key, can show them for editing,
 * and writes them back only when the window is accepted. Load and Save are static, so other code
 * reads and writes the same stored settings. The window receives Settings itself, and Save writes
 * that same object. The categories it offers come from a fresh default template, one per built-in
 * category, ticked when their built-in name is in the stored list.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;
using Newtonsoft.Json;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// The export settings of the document (server template, categories, parameters, material take-off).
    /// With showUi they are shown and, on OK, stored in the document.
    /// </summary>
    public class SpreadSheetImportSettingsViewModel
    {
        private const string StorageKey = "SpreadSheetExportSettings";

        public class CategoryChoice
        {
            public string Name { get; set; }
            public string BuiltInName { get; set; }
            public bool IsChecked { get; set; }
        }

        public SpreadSheetImportSettingsViewModel(Document doc, bool showUi)
        {
            Doc = doc;
            Settings = Load(doc);
            if (showUi && ShowSettingsWindow()) Save(doc, Settings);
        }

        public Document Doc { get; }
        public TemplateGsheetForExportModel Settings { get; }

        public static TemplateGsheetForExportModel Load(Document doc)
        {
            var json = SettingsStorage.Read(doc, StorageKey);
            // No stored text, or JSON that deserializes to null, gives default settings.
            return string.IsNullOrEmpty(json)
                ? new TemplateGsheetForExportModel()
                : JsonConvert.DeserializeObject<TemplateGsheetForExportModel>(json) ?? new TemplateGsheetForExportModel();
        }

        public static void Save(Document doc, TemplateGsheetForExportModel settings) =>
            SettingsStorage.Write(doc, StorageKey, JsonConvert.SerializeObject(settings));

        /// <summary>The model categories that have typed instances in the document, ticked as in the settings.</summary>
        public static List<CategoryChoice> CategoryChoices(Document doc, TemplateGsheetForExportModel settings) =>
            ParametersValueCollectorModel.ExportedInstances(doc, new TemplateGsheetForExportModel())
                .Select(x => x.Category).GroupBy(x => x.BuiltInCategory).Select(g => g.First())
                .Select(c => new CategoryChoice { Name = c.Name, BuiltInName = c.BuiltInCategory.ToString(), IsChecked = settings.Categories.Contains(c.BuiltInCategory.ToString()) })
                .OrderBy(x => x.Name).ToList();

        /// <summary>Copies the stored template, categories and take-off choice into the item's template.</summary>
        public void ApplySelectedCategoryToTemplate(TemplateGsheetForExportModel template)
        {
            // A null template is ignored.
            if (template == null) return;
            template.TemplateId = Settings.TemplateId;
            template.IsMaterialTakeOff = Settings.IsMaterialTakeOff;
            // ToList gives the template its own list, so later changes to one list leave the other
            // unchanged.
            template.Categories = Settings.Categories.ToList();
        }

        private bool ShowSettingsWindow()
        {
            var view = new SpreadSheetImportSettingsView(Settings, CategoryChoices(Doc, Settings));
            new WindowInteropHelper(view).Owner = Process.GetCurrentProcess().MainWindowHandle;
            return view.ShowDialog() == true;
        }
    }
}
