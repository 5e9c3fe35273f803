using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Extensions
{
    // Extensions on ElementId. The method named BuiltInCategory lives in this class alone: inside a
    // class that declares it, the bare name BuiltInCategory means the method, not the enum.
    public static partial class ElementIdExtensions
    {
        public static int IntegerValue(this ElementId id) => (int)id.Value;

        // The element's type, or null when the id, the element or its type is missing.
        public static Element TypeSecure(this ElementId id, Document doc)
        {
            var element = id == null ? null : doc?.GetElement(id);
            var typeId = element?.GetTypeId();
            if (typeId == null || typeId == ElementId.InvalidElementId) return null;
            return doc.GetElement(typeId);
        }

        public static Autodesk.Revit.DB.BuiltInCategory BuiltInCategory(this ElementId id, Document doc)
        {
            var category = id == null ? null : doc?.GetElement(id)?.Category;
            return category == null ? Autodesk.Revit.DB.BuiltInCategory.INVALID : (Autodesk.Revit.DB.BuiltInCategory)category.Id.IntegerValue();
        }

        // Bottom of the element in feet: its box, else the elevation of its level.
        public static double BottomElevation(this ElementId id, Document doc)
        {
            var element = doc.GetElement(id);
            var box = element?.get_BoundingBox(null);
            if (box != null) return box.Min.Z;
            return element?.LevelSecure()?.ProjectElevation ?? 0;
        }

        public static double TopElevation(this ElementId id, Document doc)
        {
            var element = doc.GetElement(id);
            var box = element?.get_BoundingBox(null);
            if (box != null) return box.Max.Z;
            return element?.LevelSecure()?.ProjectElevation ?? 0;
        }
    }
}
