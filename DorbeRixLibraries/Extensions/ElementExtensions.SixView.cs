/*
 * Element and material helpers for the robot items: finding an element's level through several
 * fallbacks, mapping a ribbon item to the categories to search, and picking the element that holds
 * most of a material. Two more read or fill a material's Model parameter.
 * LargestElementByItemsTorbelor relies on CategoriesOfItem to bound its scan. The two Model
 * helpers share ALL_MODEL_MODEL: one writes it only when it is empty, the other reads it and falls
 * back to the material name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Utils;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Extensions
{
    public static partial class ElementExtensions
    {
        /// <summary>
        /// LevelSecure tries these in this order, and the first one that holds the ElementId of a
        /// Level wins.
        /// </summary>
        private static readonly BuiltInParameter[] LevelParameters =
        {
            BuiltInParameter.LEVEL_PARAM, BuiltInParameter.FAMILY_LEVEL_PARAM, BuiltInParameter.SCHEDULE_LEVEL_PARAM,
            BuiltInParameter.WALL_BASE_CONSTRAINT, BuiltInParameter.ROOM_LEVEL_ID
        };

        // Le niveau de l'élément : LevelId, sinon un paramètre de niveau (toits, familles) ; null si aucun.
        public static Level LevelSecure(this Element element)
        {
            if (element == null) return null;
            var doc = element.Document;
            // The checks run from most direct to least: the element itself, a view's generating
            // level, LevelId, then the parameters.
            if (element is Level level) return level;
            if (element is View view && view.GenLevel != null) return view.GenLevel;
            if (doc.GetElement(element.LevelId) is Level byId) return byId;
            foreach (var bip in LevelParameters)
            {
                var parameter = element.get_Parameter(bip);
                // The storage type test keeps AsElementId from being read off a parameter that
                // stores text or a number.
                if (parameter != null && parameter.StorageType == StorageType.ElementId && doc.GetElement(parameter.AsElementId()) is Level byParameter)
                    return byParameter;
            }
            return null;
        }

        // Catégories où chercher l'élément d'un robot (un matériau de liste WSRC peut être dans les quatre).
        public static List<BuiltInCategory> CategoriesOfItem(RibbonItemsTorbeLorAssistant item)
        {
            // Each call returns a new list, so callers may change it. Items with no case, None
            // included, give an empty list.
            switch (item)
            {
                case RibbonItemsTorbeLorAssistant.Wall: return new List<BuiltInCategory> { BuiltInCategory.OST_Walls };
                case RibbonItemsTorbeLorAssistant.Roof: return new List<BuiltInCategory> { BuiltInCategory.OST_Roofs };
                case RibbonItemsTorbeLorAssistant.Floor: return new List<BuiltInCategory> { BuiltInCategory.OST_Floors };
                case RibbonItemsTorbeLorAssistant.Ceiling: return new List<BuiltInCategory> { BuiltInCategory.OST_Ceilings };
                case RibbonItemsTorbeLorAssistant.Door: return new List<BuiltInCategory> { BuiltInCategory.OST_Doors };
                case RibbonItemsTorbeLorAssistant.Window: return new List<BuiltInCategory> { BuiltInCategory.OST_Windows };
                case RibbonItemsTorbeLorAssistant.Railing: return new List<BuiltInCategory> { BuiltInCategory.OST_StairsRailing };
                case RibbonItemsTorbeLorAssistant.Room: return new List<BuiltInCategory> { BuiltInCategory.OST_Rooms };
                case RibbonItemsTorbeLorAssistant.Object: return CategoriesManagerForExport.CategoriesOnlyForSixViewObjectsPick().ToList();
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCWall:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling:
                    return new List<BuiltInCategory> { BuiltInCategory.OST_Walls, BuiltInCategory.OST_Roofs, BuiltInCategory.OST_Floors, BuiltInCategory.OST_Ceilings };
                default: return new List<BuiltInCategory>();
            }
        }

        // L'élément du robot qui contient le plus de ce matériau (volume, puis surface), ou null.
        public static Element LargestElementByItemsTorbelor(this Material material, RibbonItemsTorbeLorAssistant item)
        {
            if (material == null) return null;
            // Category ids are compared as integers. An item with an empty category list matches
            // nothing, so the method returns null.
            var categories = CategoriesOfItem(item).Select(x => (int)x).ToList();
            using (var collector = new FilteredElementCollector(material.Document))
            {
                // The method visits every non-type element in the document and computes its
                // material volume and area, so the cost grows with model size. Passing false to
                // GetMaterialArea measures the material as part of the element, not as paint.
                return collector.WhereElementIsNotElementType()
                    .Where(x => x.Category != null && categories.Contains(x.Category.Id.IntegerValue()))
                    .Select(x => new { Element = x, Volume = x.GetMaterialVolume(material.Id), Area = x.GetMaterialArea(material.Id, false) })
                    .Where(x => x.Volume > 0 || x.Area > 0)
                    .OrderByDescending(x => x.Volume).ThenByDescending(x => x.Area)
                    .FirstOrDefault()?.Element;
            }
        }

        // Remplit le paramètre Modèle vide ; ouvre sa propre transaction si aucune n'est ouverte.
        public static void EnsureModelParametersValueNotEmpty(this Material material, Document doc, string value)
        {
            var parameter = material?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
            // Read-only parameters and parameters that already hold a value are left alone. So an
            // empty Model becomes the given value, while an existing value is never overwritten.
            if (parameter == null || parameter.IsReadOnly || !string.IsNullOrEmpty(parameter.AsString())) return;
            SixViewFamilyUtility.RunInTransaction(doc, "tEnsureModelValue", () => parameter.Set(value));
        }

        public static string ModelNameSecure(this Material material, Document doc)
        {
            var model = material?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
            // An empty or missing Model falls back to the material name; a null material gives
            // null.
            return string.IsNullOrEmpty(model) ? material?.Name : model;
        }

        // La valeur ElementId_ItemCode d'une feuille 6V est l'UniqueId de l'élément ou du matériau.
        public static Element GetElementByTorbelorIdSpValue(this string idValue, Document doc, RibbonItemsTorbeLorAssistant item)
        {
            if (string.IsNullOrEmpty(idValue) || doc == null) return null;
            // Document.GetElement with a string looks the element up by UniqueId.
            return doc.GetElement(idValue);
        }
    }
}
