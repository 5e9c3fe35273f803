/*
 * Finds which room parameter holds the flat name, then reads that value and the flat type from a
 * given room. The chosen parameter name is read from and written to the document's extensible
 * storage on the project information element. The candidates are the room's string parameters.
 * When asked, it shows a choice window and stores the picked name; cancelling leaves
 * CurrentFlatNameParam null and stores nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// The room parameter that carries the flat name (stored in the document), its value and the flat type on a
    /// room. With showUi the user picks the parameter among the room's text parameters; the choice is stored.
    /// CurrentFlatNameParam is null when the user cancels.
    /// </summary>
    public class FlatNameParameterNameViewModel
    {
        public Room Room { get; }
        public List<string> ParameterNames { get; } = new List<string>();
        public string CurrentFlatNameParam { get; private set; }
        public string FlatNameValue => Value(CurrentFlatNameParam);
        public string FlatTypeValue => Value(SPManager.SharedParameterNames.FlatType.ParameterName());

        public FlatNameParameterNameViewModel(Room room, bool showUi = false)
        {
            Room = room;
            // A null or deleted room leaves no parameter name and an empty list, so FlatNameValue
            // and FlatTypeValue both read "".
            if (room == null || !room.IsValidObject)
            {
                if (showUi) TaskDialog.Show("Paramètre du nom de logement", "Aucune pièce habitable n'a été trouvée pour lire ses paramètres.");
                return;
            }

            var doc = room.Document;
            // Only the first stored string is used; the setter below always writes a one-item
            // list.
            CurrentFlatNameParam = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorRevitFlatNameParamName, doc).FirstOrDefault();
            // The candidates are the room's text parameters that have a definition, sorted by name
            // and without duplicate names.
            ParameterNames.AddRange(room.Parameters.Cast<Parameter>()
                .Where(x => x.StorageType == StorageType.String && x.Definition != null)
                .Select(x => x.Definition.Name).Distinct().OrderBy(x => x));
            if (!showUi) return;

            var chosen = ShowWindow(ParameterNames, CurrentFlatNameParam, room.Name);
            // The choice replaces the stored name even when it is null, so a cancelled window
            // gives a null CurrentFlatNameParam even when a name was stored.
            CurrentFlatNameParam = chosen;
            if (string.IsNullOrEmpty(chosen)) return;
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFlatNameParamName,
                doc, new List<string> { chosen });
        }

        /// <summary>
        /// A blank parameter name, a missing room or parameter, or a null string value all give "".
        /// </summary>
        private string Value(string parameterName) =>
            string.IsNullOrEmpty(parameterName) ? "" : Room?.LookupParameter(parameterName)?.AsString() ?? "";

        private static string ShowWindow(List<string> names, string current, string roomName)
        {
            var window = new ChoiceWindow("Paramètre du nom de logement",
                $"Choisissez le paramètre de pièce qui porte le nom du logement (pièce exemple : {roomName}).",
                names, current);
            // ShowDialog returns a nullable bool; only true counts, so cancelling or closing the
            // window gives null.
            return window.ShowDialog() == true ? window.SelectedText : null;
        }
    }
}
