using System.Collections.Generic;

namespace DorbeRixLibraries.Views
{
    /// <summary>The picker of the spreadsheets linked to the document, for an export or an import.</summary>
    public class SpreadSheetImportGuidsV02View : SheetPickerWindow
    {
        public enum Type
        {
            /// <summary>Export: an existing sheet or a new one.</summary>
            Export,
            /// <summary>Import: only sheets that exist on the server.</summary>
            CanBeUsedRoom
        }

        public SpreadSheetImportGuidsV02View(IEnumerable<string> labels, Type kind, string defaultNewName)
            : base(kind == Type.Export ? "Exporter vers une feuille de calcul" : "Importer depuis une feuille de calcul",
                kind == Type.Export
                    ? "Choisissez la feuille à mettre à jour ou créez-en une nouvelle."
                    : "Choisissez la feuille dont les valeurs seront écrites dans la maquette.",
                labels, kind == Type.Export, defaultNewName)
        {
        }
    }
}
