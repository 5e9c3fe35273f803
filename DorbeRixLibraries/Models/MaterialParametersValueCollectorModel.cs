/*
 * Adds material take-off rows to an accumulator shared with ParametersValueCollectorModel.
 * SummarizeGroupedMaterialInstancesDataByProject is called once per document with the same acc,
 * summing volumes per material. GetJsonDataSummarizedGroupedMaterialInstancesData then turns the
 * accumulated rows into JSON through ParametersValueCollectorModel.RowsJson. Rows reuse the
 * instance export's layout, so the material name sits under the type column and the volume sits at
 * index 3, where the count would be.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    /// <summary>Material take-off rows: one row per material of the exported elements, with its volume.</summary>
    public static class MaterialParametersValueCollectorModel
    {
        public const string MaterialsCategory = "Matériaux";
        /// <summary>
        /// Cubic feet to cubic metres; the material volumes read from elements are in the API's
        /// foot-based internal units.
        /// </summary>
        private const double CubicFeetToCubicMeters = 0.028316846592;

        /// <summary>Adds [category, material, manufacturer, volume m³, parameter values...] per material unique id.</summary>
        public static void SummarizeGroupedMaterialInstancesDataByProject(DocsSelectorForDataExtractingModel docModel,
            SpreadSheetImportGuidModel model, List<string> manufacturers, Dictionary<string, List<string>> acc)
        {
            var doc = docModel.Document;
            var template = model.TemplateGsheetForExportModel ?? new TemplateGsheetForExportModel();
            var volumes = new Dictionary<ElementId, double>();
            foreach (var e in ParametersValueCollectorModel.ExportedInstances(doc, template)
                         .Where(e => manufacturers == null || manufacturers.Contains(ParametersValueCollectorModel.Manufacturer(e))))
            {
                foreach (var id in e.GetMaterialIds(false))
                {
                    // A material's volume is summed over all elements of this document. For
                    // example, two walls each holding 35.3147 ft³ of it give 70.6294 ft³, written
                    // as "2" m³.
                    volumes[id] = volumes.TryGetValue(id, out var v) ? v + e.GetMaterialVolume(id) : e.GetMaterialVolume(id);
                }
            }
            foreach (var pair in volumes)
            {
                // Ids that do not resolve to a Material in this document are skipped.
                if (!(doc.GetElement(pair.Key) is Material material)) continue;
                var row = new List<string>
                {
                    MaterialsCategory, material.Name,
                    material.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER)?.AsString() ?? "",
                    (pair.Value * CubicFeetToCubicMeters).ToString("0.###", CultureInfo.InvariantCulture)
                };
                row.AddRange(template.ParameterNames.Select(name =>
                    ParametersValueCollectorModel.Summary(new[] { material }, name)));
                // Merge keeps the first row seen for a UniqueId, adds later volumes at index 3 and
                // unites the parameter values after it.
                ParametersValueCollectorModel.Merge(acc, material.UniqueId, row, 3);
            }
        }

        /// <summary>The material rows as JSON objects separated by commas; "" when there is none.</summary>
        public static string GetJsonDataSummarizedGroupedMaterialInstancesData(SpreadSheetImportGuidModel model,
            Dictionary<string, List<string>> acc, Document firstCheckedDoc)
        {
            if (acc == null || acc.Count == 0) return "";
            var columns = new List<string>
            {
                ParametersValueCollectorModel.CategoryColumn, ParametersValueCollectorModel.TypeColumn,
                ParametersValueCollectorModel.ManufacturerColumn, ParametersValueCollectorModel.VolumeColumn
            };
            // This column list must follow the row order built above, since RowsJson pairs names
            // and values by position.
            columns.AddRange(model.TemplateGsheetForExportModel?.ParameterNames ?? new List<string>());
            return ParametersValueCollectorModel.RowsJson(acc, columns);
        }
    }
}
