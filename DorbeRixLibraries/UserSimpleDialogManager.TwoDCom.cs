/*
 * Asks the user, through a Revit task dialog with Yes and No buttons, whether the ticked 2D com
 * sheets and their views should be removed.
 */
using Autodesk.Revit.UI;

namespace DorbeRixLibraries
{
    public static partial class UserSimpleDialogManager
    {
        /// <summary>Whether the user confirms deleting the ticked 2D com sheets and their views.</summary>
        public static bool GetDeleteSheetsConfirmation()
        {
            var dialog = new TaskDialog("Plan de Commercialisation")
            {
                TitleAutoPrefix = false,
                MainInstruction = "Supprimer les feuilles de vente sélectionnées ?",
                MainContent = "Les feuilles cochées et leurs vues seront supprimées du document.",
                CommonButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No,
                DefaultButton = TaskDialogResult.No
            };
            // Only an explicit Yes returns true; No or closing the dialog gives false, so the
            // caller deletes nothing unless Yes is clicked.
            return dialog.Show() == TaskDialogResult.Yes;
        }
    }
}
