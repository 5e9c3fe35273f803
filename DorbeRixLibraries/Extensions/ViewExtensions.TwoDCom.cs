using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DorbeRixLibraries.Extensions
{
    public static partial class ViewExtensions
    {
        /// <summary>
        /// Tags the room in the plan at its location point (the centre of its box when it has none),
        /// with the room tag type of that name when the document has it. Needs an open transaction.
        /// Returns the tag id, or InvalidElementId when the room cannot be tagged in this plan.
        /// </summary>
        public static ElementId PlaceRoomTagInPlanView(ViewPlan view, string tagTypeName, Room room)
        {
            if (view == null || room == null || !room.IsValidObject) return ElementId.InvalidElementId;
            var doc = view.Document;
            var box = room.get_BoundingBox(null);
            var point = (room.Location as LocationPoint)?.Point ?? (box == null ? null : (box.Min + box.Max) / 2);
            if (point == null) return ElementId.InvalidElementId;
            try
            {
                var tag = doc.Create.NewRoomTag(new LinkElementId(room.Id), new UV(point.X, point.Y), view.Id);
                if (tag == null) return ElementId.InvalidElementId;
                var tagType = Utils.SixViewFamilyUtility.FindFamilySymbol(doc, (int)BuiltInCategory.OST_RoomTags, tagTypeName);
                if (tagType != null) tag.ChangeTypeId(tagType.Id);
                return tag.Id;
            }
            catch (Exception)
            {
                return ElementId.InvalidElementId;
            }
        }
    }
}
