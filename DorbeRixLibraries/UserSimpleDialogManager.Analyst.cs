using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DorbeRixLibraries
{
    public static partial class UserSimpleDialogManager
    {
        /// <summary>
        /// Before an existing sheet is overwritten by the export: true when the user prefers to cancel
        /// (to import the sheet's edits first). A new sheet asks nothing.
        /// </summary>
        public static bool GetLaunchImportFirstUserConfirmation(Document doc, string sheetId)
        {
            if (string.IsNullOrEmpty(sheetId)) return false;
            var dialog = new TaskDialog("Description deux sens")
            {
                MainInstruction = "La feuille va être remplacée par les données de la maquette.",
                MainContent = $"Les valeurs modifiées dans la feuille et pas encore importées dans « {doc.Title} » seront perdues.",
                CommonButtons = TaskDialogCommonButtons.Cancel
            };
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Exporter maintenant");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Annuler pour importer la feuille d'abord");
            return dialog.Show() != TaskDialogResult.CommandLink1;
        }

        public static void MessageAboutWrongGsprSheet() =>
            TaskDialog.Show("Description deux sens",
                "Aucune feuille de calcul valable n'est liée : la feuille choisie n'existe pas sur le serveur ou ne contient aucune ligne.");
    }
}
