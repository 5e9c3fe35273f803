/*
 * Extension that returns the document's first solid fill pattern element, or null when none
 * exists.
 */
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Extensions
{
    public static partial class DocumentExtensions
    {
        // Le premier motif de remplissage plein du document, ou null.
        public static FillPatternElement SolidFillFillPatternElement(this Document doc)
        {
            using (var collector = new FilteredElementCollector(doc))
            {
                // When several patterns are solid, the collector's order decides which one is
                // returned.
                return collector.OfClass(typeof(FillPatternElement)).Cast<FillPatternElement>()
                    .FirstOrDefault(x => x.GetFillPattern().IsSolidFill);
            }
        }
    }
}
