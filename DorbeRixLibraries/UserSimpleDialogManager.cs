/*
 * Asks, through a Revit task dialog with two command links and a Cancel button, whether a change
 * to a room's SHAB value applies only to that room in one flat or to every room sharing its name.
 * The clicked link is mapped to an enum value that the caller acts on. The dialog text states that
 * choosing the flat renames the room "room-flat", since every room with one name shares one SHAB
 * value.
 */
using Autodesk.Revit.UI;

namespace DorbeRixLibraries
{
    /// <summary>Small questions asked to the user through Revit task dialogs.</summary>
    public static partial class UserSimpleDialogManager
    {
        /// <summary>
        /// Answer of UpdateRoomsShabDialog; Cancel is also what any dismissal of the dialog gives.
        /// </summary>
        public enum UpdateRoomsShabDialogRes
        {
            Cancel,
            CurrentFlat,
            All
        }

        /// <summary>Whether the SHAB change applies to this room of the flat only, or to every room of that name.</summary>
        public static UpdateRoomsShabDialogRes UpdateRoomsShabDialog(string roomName, string flatName)
        {
            var dialog = new TaskDialog("Surface Assistant")
            {
                TitleAutoPrefix = false,
                MainInstruction = $"Changer la valeur SHAB de la pièce « {roomName} »",
                MainContent = "Toutes les pièces ayant le même nom ont la même valeur SHAB.\n" +
                              $"Pour ne changer que la pièce du logement « {flatName} », elle sera renommée « {roomName}-{flatName} ».",
                CommonButtons = TaskDialogCommonButtons.Cancel,
                DefaultButton = TaskDialogResult.Cancel
            };
            // The first link maps to CurrentFlat and the second to All in the switch below, so the
            // link ids and the cases must stay paired.
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, $"Seulement dans le logement « {flatName} »");
            dialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, $"Toutes les pièces « {roomName} »");

            switch (dialog.Show())
            {
                case TaskDialogResult.CommandLink1: return UpdateRoomsShabDialogRes.CurrentFlat;
                case TaskDialogResult.CommandLink2: return UpdateRoomsShabDialogRes.All;
                // The Cancel button, closing the dialog and any other result all fall here.
                default: return UpdateRoomsShabDialogRes.Cancel;
            }
        }
    }
}
