/*
 * Edits the item's settings through a dialog bound to a copy of them. InitAndShowWindow pairs each
 * label with a SettingsModel property name and shows ComFamilySettingsView on the copy. Only when
 * ShowDialog returns true does it pass the copy to ApplySettings, which replaces the inherited
 * SettingsModel and writes it to CurrentDocument's extensible storage.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// Settings window of the area report robot: sheet name, plan template, room tag, the two
    /// schedule templates and the sheet information, saved for the item when the user clicks OK.
    /// </summary>
    public class SAsReportFamilyUtilityViewModel : SixViewFamilyUtility
    {
        public SAsReportFamilyUtilityViewModel(RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc)
            : base(doc, itemsTorbeLor, false)
        {
        }

        public void InitAndShowWindow()
        {
            if (SettingsModel == null) return;
            // The window's bindings write into edited, so SettingsModel itself changes only in
            // ApplySettings, after OK.
            var edited = SettingsModel.Copy();
            // Each pair is a label and a SettingsModel property name; the view looks the property
            // up by reflection, giving a check box to bool properties and a text box to the rest.
            var fields = new List<KeyValuePair<string, string>>
            {
                new("Nom de la feuille du rapport", nameof(SettingsModel.ReportSheetNameTxB)),
                new("Gabarit des plans", nameof(SettingsModel.MarkingPlanTemplatesItem)),
                new("Étiquette des logements", nameof(SettingsModel.DescriptionTagsItem)),
                new("Gabarit de la nomenclature des pièces", nameof(SettingsModel.InstanceScheduleTemplatesItem)),
                new("Gabarit de la nomenclature des logements", nameof(SettingsModel.LocalisationPlanTemplateCoBsItem)),
                new("Afficher les informations sur la feuille", nameof(SettingsModel.ShowInfOnSheetChB)),
                new("Afficher l'aide au lancement du robot", nameof(SettingsModel.ShowHelpTextChB))
            };
            // When the item has no French name, the title is just Paramètres.
            var title = RibbonItemsNameFr.TryGetValue(ItemsTorbeLor, out var fr) ? $"Paramètres - {fr}" : "Paramètres";
            // The empty action list means the window has no extra buttons, only OK and Annuler.
            var view = new ComFamilySettingsView(title, edited, fields, new List<KeyValuePair<string, Action>>());
            if (view.ShowDialog() == true) ApplySettings(edited);
        }

        /// <summary>Keeps the edited settings and stores them for the item.</summary>
        public void ApplySettings(SettingsModel edited)
        {
            // A null edit leaves both the current settings and the stored ones untouched.
            if (edited == null) return;
            SettingsModel = edited;
            SettingsModel.SaveToExtensibleStorage(edited, ItemsTorbeLor, CurrentDocument, true);
        }
    }
}
