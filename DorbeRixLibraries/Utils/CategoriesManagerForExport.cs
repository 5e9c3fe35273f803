/*
 * Builds the lists of Revit built-in categories that the robots' element pickers accept. One list
 * holds the objects that only the 6V Objet robot handles. The wider list adds host elements
 * (walls, roofs, floors, ceilings, doors, windows, railings and curtain wall parts), then the
 * object list, and adds rooms only on request. Each call returns a new list, so a caller can
 * change its copy without affecting later calls.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Utils
{
    // Catégories que les robots acceptent à la sélection.
    public static class CategoriesManagerForExport
    {
        // objets du robot 6V Objet : tout ce qui n'a pas son propre robot (murs, portes, ...)
        public static List<BuiltInCategory> CategoriesOnlyForSixViewObjectsPick()
        {
            // A new list on each call; CategoriesForSixViewObjectsPick appends it, so a category
            // added here also becomes pickable in the wider list.
            return new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Furniture,
                BuiltInCategory.OST_Casework,
                BuiltInCategory.OST_PlumbingFixtures,
                BuiltInCategory.OST_GenericModel,
                BuiltInCategory.OST_SpecialityEquipment,
                BuiltInCategory.OST_LightingFixtures,
                BuiltInCategory.OST_MechanicalEquipment,
                BuiltInCategory.OST_ElectricalFixtures,
                BuiltInCategory.OST_Columns,
                BuiltInCategory.OST_StructuralColumns,
                BuiltInCategory.OST_StructuralFraming,
                BuiltInCategory.OST_Stairs,
                BuiltInCategory.OST_Planting,
                BuiltInCategory.OST_Entourage
            };
        }

        // tous les objets de maquette qu'un robot peut montrer ; les pièces seulement sur demande
        public static List<BuiltInCategory> CategoriesForSixViewObjectsPick(bool withRooms)
        {
            var categories = new List<BuiltInCategory>
            {
                BuiltInCategory.OST_Walls,
                BuiltInCategory.OST_Roofs,
                BuiltInCategory.OST_Floors,
                BuiltInCategory.OST_Ceilings,
                BuiltInCategory.OST_Doors,
                BuiltInCategory.OST_Windows,
                BuiltInCategory.OST_StairsRailing,
                BuiltInCategory.OST_Railings,
                BuiltInCategory.OST_CurtainWallPanels,
                BuiltInCategory.OST_CurtainWallMullions
            };
            // The wider list reuses the object-only list instead of repeating it, so both stay
            // consistent when a category is added.
            categories.AddRange(CategoriesOnlyForSixViewObjectsPick());
            if (withRooms) categories.Add(BuiltInCategory.OST_Rooms);
            // Distinct drops any category listed twice, for example one added both above and in
            // the object list, and keeps the first occurrence in place.
            return categories.Distinct().ToList();
        }
    }
}
