using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries
{
    public static class FlatNameParameter
    {
        /// <summary>
        /// A placed room whose name is one of the habitable room names (the largest one), from which
        /// the user picks the parameter that carries the flat name; any placed room when none matches.
        /// </summary>
        public static Room GetRoomForExtractingParameters(Document doc, List<string> habitableRoomNames)
        {
            if (doc == null || !doc.IsValidObject) return null;
            List<Room> rooms;
            using (var collector = new FilteredElementCollector(doc))
            {
                rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                    .OfType<Room>().Where(x => x.Area > 0).OrderByDescending(x => x.Area).ToList();
            }
            var names = habitableRoomNames ?? new List<string>();
            return rooms.FirstOrDefault(x => names.Contains(OrderedClassifiedRoomsModel.RoomName(x))) ?? rooms.FirstOrDefault();
        }
    }
}
