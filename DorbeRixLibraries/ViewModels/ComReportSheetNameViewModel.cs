using System.Collections.Generic;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// Asks the name and number prefix of a report sheet. SettingsModel is the item's settings read
    /// from the document (defaults if none) with the answers; null when the user cancels.
    /// </summary>
    public class ComReportSheetNameViewModel
    {
        public SettingsModel SettingsModel { get; private set; }

        public ComReportSheetNameViewModel(RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc)
        {
            SettingsModel = SettingsModel.FromExtensibleStorage(itemsTorbeLor, doc) ?? SettingsModel.Defaults(itemsTorbeLor);
            if (string.IsNullOrEmpty(SettingsModel.ReportSheetNameTxB))
                SettingsModel.ReportSheetNameTxB = RibbonItemsNameFr.TryGetValue(itemsTorbeLor, out var fr) ? fr : itemsTorbeLor.ToString();
            var fields = new List<QuestionField>
            {
                QuestionField.Text("Nom de la feuille", SettingsModel.ReportSheetNameTxB),
                QuestionField.Text("Préfixe du numéro de la feuille", SettingsModel.DefaultPreNumberTxB)
            };
            if (!Ask(fields))
            {
                SettingsModel = null;
                return;
            }
            if (!string.IsNullOrWhiteSpace(fields[0].TextValue)) SettingsModel.ReportSheetNameTxB = fields[0].TextValue.Trim();
            SettingsModel.DefaultPreNumberTxB = fields[1].TextValue.Trim();
        }

        // The window lives in its own method: nothing else here needs WPF loaded.
        private static bool Ask(List<QuestionField> fields)
        {
            return SixViewFamilySettingsOneQuestionView.Ask("Nom de la feuille du rapport",
                "Le nom de la feuille est repris dans le nom de chaque plan du rapport.", fields);
        }
    }
}
