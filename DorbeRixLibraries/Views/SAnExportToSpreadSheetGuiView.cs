using System.Collections.Generic;

namespace DorbeRixLibraries.Views
{
    /// <summary>The picker of the flat-surface table to refill, or of the name of a new one.</summary>
    public class SAnExportToSpreadSheetGuiView : SheetPickerWindow
    {
        public SAnExportToSpreadSheetGuiView(IEnumerable<string> labels, string defaultNewName)
            : base("Tableau des surfaces", "Choisissez le tableau à mettre à jour ou créez-en un nouveau.", labels, true, defaultNewName)
        {
        }
    }
}
