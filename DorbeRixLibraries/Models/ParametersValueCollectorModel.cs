/*
 * Exports placed model elements as rows grouped by type, and writes edited rows back into
 * parameters. On export, ManufacturersDataCountsCollectorForAllDocs and SelectManufacturersViaUi
 * choose the manufacturers to keep. SummarizeGroupedInstancesDataByProject then fills an
 * accumulator keyed by type UniqueId for each checked document, Merge combines rows met again, and
 * RowsJson serializes the result. On import, ParametersValueUpdaterFromSprSheet compares each cell
 * with the same Summary text the export produced and writes only the cells that differ. Text and
 * SetText define the string form of values in both directions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;
using Newtonsoft.Json.Linq;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// Export rows of the elements (one row per type: key, category, type, manufacturer, count and the
    /// template's parameters) and the import of edited rows back into the parameters.
    /// </summary>
    public static class ParametersValueCollectorModel
    {
        public const string KeyColumn = "Clé";
        public const string CategoryColumn = "Catégorie";
        public const string TypeColumn = "Type";
        public const string ManufacturerColumn = "Fabricant";
        public const string CountColumn = "Nombre";
        public const string VolumeColumn = "Volume (m³)";
        public const string ValuesSeparator = " / ";

        /// <summary>
        /// Columns the import never writes back; every other cell name is looked up as a parameter.
        /// </summary>
        public static readonly string[] FixedColumns = { KeyColumn, CategoryColumn, TypeColumn, ManufacturerColumn, CountColumn, VolumeColumn };

        #region parameters

        internal static Element TypeOf(Element e) => e.Document.GetElement(e.GetTypeId());

        /// <summary>
        /// The type's manufacturer parameter wins; the instance's is read only when the type has no
        /// such parameter, and a missing value becomes "".
        /// </summary>
        internal static string Manufacturer(Element e) =>
            (TypeOf(e)?.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER) ?? e.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER))
            ?.AsString() ?? "";

        /// <summary>
        /// An instance parameter hides a type parameter of the same name.
        /// </summary>
        internal static Parameter FindParameter(Element e, string name) => e.LookupParameter(name) ?? TypeOf(e)?.LookupParameter(name);

        internal static string Text(Parameter p)
        {
            if (p == null) return "";
            // Numbers use the invariant culture, so the exported text does not depend on the
            // machine's locale. Doubles are raw internal values with up to six decimals, so
            // 0.1234567 gives "0.123457". Other storage types, such as element ids, fall back to
            // AsValueString.
            switch (p.StorageType)
            {
                case StorageType.String: return p.AsString() ?? "";
                case StorageType.Integer: return p.AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.Double: return p.AsDouble().ToString("0.######", CultureInfo.InvariantCulture);
                default: return p.AsValueString() ?? "";
            }
        }

        internal static bool SetText(Parameter p, string value)
        {
            // Returns true only when a value was written. Null and read-only parameters, and cells
            // equal to the current Text, are skipped; unparsable numbers return false.
            if (p == null || p.IsReadOnly || Text(p) == value) return false;
            switch (p.StorageType)
            {
                case StorageType.String: return p.Set(value);
                case StorageType.Integer:
                    return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var i) && p.Set(i);
                case StorageType.Double:
                    // Commas become points first, so "2,5" parses as 2.5.
                    return double.TryParse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && p.Set(d);
                // ElementId and other storage types are never written.
                default: return false;
            }
        }

        /// <summary>The distinct values of the parameter over the elements, joined.</summary>
        internal static string Summary(IEnumerable<Element> elements, string name) =>
            string.Join(ValuesSeparator, elements.Select(e => Text(FindParameter(e, name))).Where(x => x != "").Distinct().OrderBy(x => x, StringComparer.Ordinal));

        /// <summary>The placed model instances of the template's categories (all categories when none is chosen).</summary>
        internal static List<Element> ExportedInstances(Document doc, TemplateGsheetForExportModel template)
        {
            template ??= new TemplateGsheetForExportModel();
            using var collector = new FilteredElementCollector(doc);
            // Keeps model-category instances that are neither views nor view-specific and whose
            // type is an ElementType, so TypeOf is never null for the returned elements.
            return collector.WhereElementIsNotElementType()
                .Where(e => e.Category != null && e.Category.CategoryType == CategoryType.Model && !(e is View) && !e.ViewSpecific &&
                            template.IncludesCategory(e.Category) && TypeOf(e) is ElementType)
                .ToList();
        }

        #endregion

        #region export

        public static ObservableCollection<ManufacturersCountsAndCheckingModel> ManufacturersDataCountsCollectorForAllDocs(
            IEnumerable<DocsSelectorForDataExtractingModel> docs, SpreadSheetImportGuidModel model)
        {
            // Counts instances, not types, per manufacturer over the checked documents only.
            // Elements without a manufacturer group under "", and the groups are sorted ordinally.
            var counts = docs.Where(x => x.Checked)
                .SelectMany(x => ExportedInstances(x.Document, model?.TemplateGsheetForExportModel))
                .GroupBy(Manufacturer)
                .OrderBy(g => g.Key, StringComparer.Ordinal)
                .Select(g => new ManufacturersCountsAndCheckingModel { Manufacturer = g.Key, Count = g.Count() });
            return new ObservableCollection<ManufacturersCountsAndCheckingModel>(counts);
        }

        /// <summary>The manufacturers to export; with several, the user ticks them. Cancel stops the export.</summary>
        public static List<string> SelectManufacturersViaUi(ObservableCollection<ManufacturersCountsAndCheckingModel> counts)
        {
            // The picker opens only with two or more manufacturers, and a false dialog result
            // throws TerminateLongProcessException to stop the process. Otherwise the result
            // always comes from the IsChecked flags.
            if (counts.Count > 1 && ShowManufacturersPicker(counts) == false) throw new TerminateLongProcessException();
            return counts.Where(x => x.IsChecked).Select(x => x.Manufacturer).ToList();
        }

        private static bool? ShowManufacturersPicker(ObservableCollection<ManufacturersCountsAndCheckingModel> counts) =>
            new ManufacturersCountsAndCheckingView(counts, true).ShowDialog();

        /// <summary>One document's rows, each type on its own (first version of the export).</summary>
        public static string GetJsonDataDescriptionsEntireProject(DocsSelectorForDataExtractingModel docModel, List<string> manufacturers)
        {
            // A fresh model and accumulator make the output hold only this document's rows.
            var model = new SpreadSheetImportGuidModel();
            var acc = new Dictionary<string, List<string>>();
            SummarizeGroupedInstancesDataByProject(docModel, manufacturers, model, acc);
            return GetJsonDataSummarizedGroupedInstancesData(model, acc, docModel.Document);
        }

        /// <summary>
        /// Adds the document's instances to acc, one entry per type (its unique id):
        /// [category, type, manufacturer, count, parameter values...]. Entries met again add their count
        /// and the values not yet listed.
        /// </summary>
        public static void SummarizeGroupedInstancesDataByProject(DocsSelectorForDataExtractingModel docModel, List<string> manufacturers,
            SpreadSheetImportGuidModel model, Dictionary<string, List<string>> acc)
        {
            var template = model.TemplateGsheetForExportModel ?? new TemplateGsheetForExportModel();
            // Grouping by type UniqueId gives one row per type; the row's category and
            // manufacturer come from the group's first instance.
            foreach (var group in ExportedInstances(docModel.Document, template)
                         .Where(e => manufacturers == null || manufacturers.Contains(Manufacturer(e)))
                         .GroupBy(e => TypeOf(e).UniqueId))
            {
                var first = group.First();
                // The cast holds because ExportedInstances keeps only elements whose type is an
                // ElementType.
                var type = (ElementType)TypeOf(first);
                var row = new List<string>
                {
                    first.Category.Name, $"{type.FamilyName}: {type.Name}", Manufacturer(first),
                    group.Count().ToString(CultureInfo.InvariantCulture)
                };
                row.AddRange(template.ParameterNames.Select(name => Summary(group, name)));
                // Index 3 is the instance count, summed when the same type is met again in a later
                // call.
                Merge(acc, group.Key, row, 3);
            }
        }

        internal static void Merge(Dictionary<string, List<string>> acc, string key, List<string> row, int sumIndex)
        {
            // A new key stores the row list itself, so later merges change that list in place.
            if (!acc.TryGetValue(key, out var known))
            {
                acc[key] = row;
                return;
            }
            // Example: counts "3" and "2" give "5", and volumes "0.5" and "1.25" give "1.75".
            // Columns before sumIndex keep the first row's text.
            known[sumIndex] = (double.Parse(known[sumIndex], CultureInfo.InvariantCulture) +
                               double.Parse(row[sumIndex], CultureInfo.InvariantCulture)).ToString("0.###", CultureInfo.InvariantCulture);
            for (var i = sumIndex + 1; i < row.Count; i++)
            {
                // Values after the sum are split on the separator, united and re-sorted, so "A /
                // C" merged with "B" becomes "A / B / C".
                var values = known[i].Split(new[] { ValuesSeparator }, StringSplitOptions.RemoveEmptyEntries)
                    .Concat(row[i].Split(new[] { ValuesSeparator }, StringSplitOptions.RemoveEmptyEntries)).Distinct();
                known[i] = string.Join(ValuesSeparator, values.OrderBy(x => x, StringComparer.Ordinal));
            }
        }

        /// <summary>The rows of acc as JSON objects separated by commas (no brackets); "" for none.</summary>
        public static string GetJsonDataSummarizedGroupedInstancesData(SpreadSheetImportGuidModel model,
            Dictionary<string, List<string>> acc, Document firstCheckedDoc)
        {
            var columns = new List<string> { CategoryColumn, TypeColumn, ManufacturerColumn, CountColumn };
            columns.AddRange(model.TemplateGsheetForExportModel?.ParameterNames ?? new List<string>());
            return RowsJson(acc, columns);
        }

        /// <summary>
        /// Rows are ordered by category, then by type text. Each object gets the accumulator key
        /// under KeyColumn, then names and values paired by position up to the shorter list. The
        /// objects are joined by commas without brackets.
        /// </summary>
        internal static string RowsJson(Dictionary<string, List<string>> acc, List<string> columns) =>
            string.Join(",", acc.OrderBy(x => x.Value[0], StringComparer.Ordinal).ThenBy(x => x.Value[1], StringComparer.Ordinal)
                .Select(x =>
                {
                    var row = new JObject { [KeyColumn] = x.Key };
                    for (var i = 0; i < columns.Count && i < x.Value.Count; i++) row[columns[i]] = x.Value[i];
                    return row.ToString(Newtonsoft.Json.Formatting.None);
                }));

        #endregion

        #region import

        /// <summary>
        /// Writes the rows into the model: for each row whose key is a type of the document, every column
        /// that is a parameter of its instances (or of the type) and whose cell differs from what the export
        /// wrote gets the cell's value; a material row writes the material's parameters. Returns the
        /// number of parameter values changed.
        /// </summary>
        public static int ParametersValueUpdaterFromSprSheet(Document doc, List<SpreadSheetRowModel> rows)
        {
            var changed = 0;
            // All writes of one import go into a single transaction, committed after the last row.
            using var t = new Transaction(doc, "tTorbeLorImportFromSpreadSheet");
            t.Start();
            ILookup<ElementId, Element> instancesByType;
            using (var collector = new FilteredElementCollector(doc))
            {
                // Instances are grouped by type id once, so each row finds its instances without
                // another collector.
                instancesByType = collector.WhereElementIsNotElementType().ToLookup(e => e.GetTypeId());
            }
            // Rows marked IsManual are not written back.
            foreach (var row in rows.Where(x => !x.IsManual))
            {
                // The key is the UniqueId the export wrote; keys that no longer resolve are
                // skipped.
                var holder = doc.GetElement(row.Key);
                if (holder == null) continue;
                // A type key edits all its instances; any other key, such as a material, edits
                // that element alone. A type with no instances in this document yields no
                // parameters, so its cells change nothing.
                var instances = holder is ElementType ? instancesByType[holder.Id].ToList() : new List<Element> { holder };
                foreach (var cell in row.Cells.Where(x => !FixedColumns.Contains(x.Key)))
                {
                    // A cell still equal to the exported summary is left alone, so instances whose
                    // values differ keep them; an edited cell is written to every instance.
                    if (Summary(instances, cell.Key) == cell.Value) continue;
                    // Distinct makes a type parameter shared by many instances get written and
                    // counted once.
                    var parameters = instances.Select(e => FindParameter(e, cell.Key)).Where(p => p != null).Distinct().ToList();
                    changed += parameters.Count(p => SetText(p, cell.Value));
                }
            }
            t.Commit();
            return changed;
        }

        #endregion
    }
}
