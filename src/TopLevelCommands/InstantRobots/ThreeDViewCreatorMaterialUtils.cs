/*
 * Narrows the object-finder 3D view to element types that share the picked category and material.
 * ApplyFiltersToView collects those types and gathers their Model values through
 * ModelNamesByTypes. It then passes the first type, the category id and the names to
 * ApplyFiltersToViewWithTransaction twice, once for each filter name. Material, Category and
 * ThreeDView must already be set by earlier creator steps. When any input is missing or empty,
 * nothing is done.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Views;
using System.Collections.Generic;
using System.Linq;

namespace DorbeRix.TopLevelCommands.InstantRobots
{
    public class ThreeDViewCreatorMaterialUtils : ThreeDViewCreatorUtils
    {

        /// <summary>
        /// Each guard returns without touching the view. A missing material or category, an invalid
        /// view, or an empty type or name list therefore leaves the 3D view unfiltered.
        /// </summary>
        public override void ApplyFiltersToView()
        {
            if (Material == null)
            {
                return;
            }

            if (Category == null)
            {
                return;
            }

            // IsValidObject is false for a view that has since been deleted from the document.
            if (ThreeDView == null || !ThreeDView.IsValidObject)
            {
                return;
            }

            var categoryId = Category.Id;
            if (categoryId == null || categoryId == ElementId.InvalidElementId)
            {
                return;
            }

            var types = TypesByCategoryAndMaterial();
            if (types == null || !types.Any())
            {
                return;
            }

            var modelNames = ModelNamesByTypes(types);
            if (modelNames == null || !modelNames.Any())
            {
                return;
            }

            // Both calls get the same type, category and names and differ only in filter name.
            // FirstOrDefault returns the first element here because the list was checked to be
            // non-empty.
            ApplyFiltersToViewWithTransaction(types.FirstOrDefault(), new List<ElementId>() { categoryId }, modelNames, "xx-TorbeLor-TypeExplorer-FilteOn");
            ApplyFiltersToViewWithTransaction(types.FirstOrDefault(), new List<ElementId>() { categoryId }, modelNames, "xx-TorbeLor-TypeExplorer-FilteOff");


        }

        /// <summary>
        /// Collects the distinct Model values of the given types, which the filters test; a type with
        /// no such value is skipped, and null or empty input gives an empty list.
        /// </summary>
        protected List<string> ModelNamesByTypes(List<Element> types)
        {
            // The HashSet drops duplicates, so types with Model values A, A and B give two names.
            var modelNames = new HashSet<string>();

            if (types == null || !types.Any())
            {
                return modelNames.ToList();
            }

            foreach (var type in types)
            {
                var parameter = type.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ALL_MODEL_MODEL);
                // A type without the parameter yields null and is skipped in the same way as an
                // empty value.
                var modelName = parameter?.AsString();
                if (string.IsNullOrEmpty(modelName))
                {
                    continue;
                }

                modelNames.Add(modelName);
            }

            return modelNames.ToList();
        }


    }
}
