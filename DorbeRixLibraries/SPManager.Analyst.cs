using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries
{
    public static partial class SPManager
    {
        public const string DescriptionTwoWaysGroupName = "DescriptionDeuxSens";

        /// <summary>
        /// Creates a text shared parameter for each column of the sheet that is no parameter of the elements
        /// its rows come from, bound to their categories, so that the import can write it. Returns the names created.
        /// </summary>
        public static List<string> CreateExtraSpForDescriptionTwoWays(Document doc, string sheetId)
        {
            var created = new List<string>();
            var reply = TorbeLorServerConnector.SpreadSheetImportReplyObj(sheetId);
            if (reply == null) return created;
            var holders = reply.ManufacturersData.Where(x => !x.IsManual).Select(x => doc.GetElement(x.Key)).Where(x => x != null).ToList();
            var typeIds = holders.OfType<ElementType>().Select(x => x.Id).ToList();
            var targets = new FilteredElementCollector(doc).WhereElementIsNotElementType()
                .Where(e => typeIds.Contains(e.GetTypeId())).Concat(holders.OfType<Material>()).ToList();
            var categories = targets.Where(e => e.Category != null).Select(e => e.Category.BuiltInCategory).Distinct().ToList();
            var missing = reply.Columns.Where(c => !ParametersValueCollectorModel.FixedColumns.Contains(c))
                .Where(c => !targets.Any(e => ParametersValueCollectorModel.FindParameter(e, c) != null)).ToList();
            if (!missing.Any() || !categories.Any()) return created;

            using var t = new Transaction(doc, "tTorbeLorDescriptionTwoWaysSp");
            t.Start();
            created.AddRange(missing.Where(name => CreateAndBindSharedParameter(doc, name, SpKind.Text, DescriptionTwoWaysGroupName, categories)));
            t.Commit();
            return created;
        }
    }
}
