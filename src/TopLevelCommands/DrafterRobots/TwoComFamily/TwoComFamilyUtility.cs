/*
 * Loads, edits and stores the settings that the 2D com robots share. The constructor reads the
 * stored model under the fixed settings item. InitAndShowWindow edits a copy in
 * ComFamilySettingsView and, only on OK, passes it to ApplySettings. The button actions are
 * properties the caller fills before showing the window.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily
{
    /// <summary>
    /// Settings of the 2D com robots, kept under the MosaiqueTwoCom item whichever ribbon button
    /// opens the window: sheet name and number prefixes, the margin around the flat, and the
    /// buttons that reset the base sheet or open the Surface Assistant settings windows.
    /// </summary>
    public class TwoComFamilyUtility : SixViewFamilyUtility
    {
        public const RibbonItemsTorbeLorAssistant TwoDComSettingsItem = RibbonItemsTorbeLorAssistant.MosaiqueTwoCom;

        /// <summary>
        /// Set by the caller; an action left null is handed to the window as null.
        /// </summary>
        public Action ResetFromInitialFile { get; set; }
        public Action<bool> ShowBaseTwoDComSheet { get; set; }
        public Action InitAndShowFlatNameParameterWindow { get; set; }
        public Action InitAndShowRoomSurfaceHabitableWindow { get; set; }
        public Action InitAndShowRoomOrderedWindow { get; set; }
        public Action InitAndShowLevelShortNameWindow { get; set; }

        public TwoComFamilyUtility(RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc)
        {
            // With no valid document, SettingsModel stays null and InitAndShowWindow does nothing.
            if (doc == null || !doc.IsValidObject) return;
            CurrentDocument = doc;
            ItemsTorbeLor = itemsTorbeLor;
            // Always read under MosaiqueTwoCom, whatever itemsTorbeLor is; the item is kept only
            // for the window title.
            SettingsModel = GetSettingsModel(doc, TwoDComSettingsItem);
        }

        /// <summary>The stored 2D com settings, or the seed when one is given.</summary>
        public static SettingsModel InitAndSetTwoDComSettingModel(Document doc, Flat flat = null, SettingsModel settingsModel = null)
        {
            // A given model is returned unchanged; otherwise the stored settings are loaded under
            // the 2D com item.
            return settingsModel ?? new SixViewFamilyUtility(doc, TwoDComSettingsItem, false).SettingsModel;
        }

        public void InitAndShowWindow()
        {
            if (SettingsModel == null) return;
            // The window edits a copy, so cancelling leaves the loaded settings untouched.
            var edited = SettingsModel.Copy();
            // Each entry pairs a French label with the name of the SettingsModel property it
            // edits.
            var fields = new List<KeyValuePair<string, string>>
            {
                new("Préfixe du nom des feuilles de vente", nameof(SettingsModel.DefaultPreNameTxB)),
                new("Préfixe du numéro des feuilles de vente", nameof(SettingsModel.DefaultPreNumberTxB)),
                new("Marge autour du logement sur les plans (cm)", nameof(SettingsModel.PlanOffsetValueTxB)),
                new("Afficher l'aide au lancement du robot", nameof(SettingsModel.ShowHelpTextChB))
            };
            var actions = new List<KeyValuePair<string, Action>>
            {
                new("Recharger gabarits, types et étiquettes du fichier initial", ResetFromInitialFile),
                new("Afficher la feuille de base", () => ShowBaseTwoDComSheet?.Invoke(false)),
                new("Recréer la feuille de base", () => ShowBaseTwoDComSheet?.Invoke(true)),
                new("Paramètre du nom de logement", InitAndShowFlatNameParameterWindow),
                new("Pièces habitables", InitAndShowRoomSurfaceHabitableWindow),
                new("Ordre des pièces", InitAndShowRoomOrderedWindow),
                new("Noms courts des niveaux", InitAndShowLevelShortNameWindow)
            };
            // Uses the French name of the ribbon item when one is known, else a plain title.
            var title = RibbonItemsNameFr.TryGetValue(ItemsTorbeLor, out var fr) ? $"Paramètres - {fr}" : "Paramètres";
            var view = new ComFamilySettingsView(title, edited, fields, actions);
            // Only a true result applies the edits; cancel or close sets SettingsModel to null,
            // which callers can test.
            if (view.ShowDialog() == true) ApplySettings(edited);
            else SettingsModel = null;
        }

        /// <summary>Keeps the edited settings and stores them under the 2D com item, the help switch also under the reports' items.</summary>
        public void ApplySettings(SettingsModel edited)
        {
            if (edited == null) return;
            SettingsModel = edited;
            SettingsModel.SaveToExtensibleStorage(edited, TwoDComSettingsItem, CurrentDocument, true);
            // These two items keep their own settings; only the help switch is copied from the
            // edited model before each is saved.
            foreach (var item in new[] { RibbonItemsTorbeLorAssistant._2DCOM, RibbonItemsTorbeLorAssistant.SAsReport })
            {
                var settings = GetSettingsModel(CurrentDocument, item);
                settings.ShowHelpTextChB = edited.ShowHelpTextChB;
                SettingsModel.SaveToExtensibleStorage(settings, item, CurrentDocument, false);
            }
        }
    }
}
