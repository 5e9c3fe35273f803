/*
 * Document and transaction helpers. One deletes a sheet together with the views placed on it, in a
 * single transaction. The other makes a transaction discard its warnings through a private
 * failures preprocessor.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Extensions
{
    public static partial class DocumentExtensions
    {
        // Efface la feuille et toutes les vues posées dessus ; ouvre sa transaction si besoin.
        public static void DeleteSheetWithAllViewsById(this Document doc, ElementId sheetId)
        {
            // A null id, a null document, or an id that does not resolve to a sheet leaves the
            // document untouched.
            if (sheetId == null || !(doc?.GetElement(sheetId) is ViewSheet sheet)) return;
            var ids = new List<ElementId> { sheet.Id };
            ids.AddRange(sheet.PlacedViews().Select(x => x.Id));
            // Distinct keeps the same id from being passed to Delete twice.
            Utils.SixViewFamilyUtility.RunInTransaction(doc, "tDeleteSheetWithViews", () => doc.Delete(ids.Distinct().ToList()));
        }

        // Les avertissements de la transaction sont effacés sans fenêtre.
        public static void SetWarningSwallowMode(this Transaction transaction)
        {
            var options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(new WarningSwallower());
            transaction.SetFailureHandlingOptions(options);
        }

        private class WarningSwallower : IFailuresPreprocessor
        {
            public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
            {
                // Only warnings are removed; errors stay and go through the normal failure
                // processing.
                foreach (var message in failuresAccessor.GetFailureMessages(FailureSeverity.Warning))
                    failuresAccessor.DeleteWarning(message);
                return FailureProcessingResult.Continue;
            }
        }
    }
}
