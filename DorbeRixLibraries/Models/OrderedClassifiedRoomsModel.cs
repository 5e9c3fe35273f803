using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// A room name of the model with its place in the rooms order and whether it counts as habitable (SHAB).
    /// The order and the habitable names are kept in the document's storage.
    /// </summary>
    public class OrderedClassifiedRoomsModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private bool habitable;
        private int order;

        public string Name { get; set; } = "";
        public bool Habitable { get => habitable; set { habitable = value; OnPropertyChanged(); } }
        public int Order { get => order; set { order = value; OnPropertyChanged(); } }
        public int RoomsCount { get; set; }
        public double AreaSMQ { get; set; }

        /// <summary>The room's own name (without its number).</summary>
        public static string RoomName(Room room)
        {
            var name = room?.get_Parameter(BuiltInParameter.ROOM_NAME)?.AsString();
            if (string.IsNullOrEmpty(name)) name = (room?.Name ?? "").Replace(room?.Number ?? "", "").Trim();
            return name ?? "";
        }

        /// <summary>
        /// The distinct room names of the model: stored names first in their stored order, then the new ones
        /// alphabetically; habitable as stored.
        /// </summary>
        public static List<OrderedClassifiedRoomsModel> InitFromModelAndUpdateFromExtStorage(Document doc)
        {
            var table = new List<OrderedClassifiedRoomsModel>();
            if (doc == null || !doc.IsValidObject) return table;

            List<Room> rooms;
            using (var collector = new FilteredElementCollector(doc))
            {
                rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                    .OfType<Room>().Where(x => x.Area > 0).ToList();
            }

            var storedOrder = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRoomsOrder, doc);
            var habitableNames = new HashSet<string>(ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorHabitableRoomNames, doc));

            var byName = rooms.GroupBy(RoomName).Where(g => g.Key.Length > 0).ToDictionary(g => g.Key, g => g.ToList());
            var names = storedOrder.Where(byName.ContainsKey).Distinct()
                .Concat(byName.Keys.Where(x => !storedOrder.Contains(x)).OrderBy(x => x, StringComparer.Ordinal))
                .ToList();

            for (var i = 0; i < names.Count; i++)
            {
                table.Add(new OrderedClassifiedRoomsModel
                {
                    Name = names[i],
                    Order = i,
                    Habitable = habitableNames.Contains(names[i]),
                    RoomsCount = byName[names[i]].Count,
                    AreaSMQ = Math.Round(byName[names[i]].Sum(x => x.Area) * Flat.SquareFeetToSquareMeters, 2)
                });
            }
            return table;
        }

        /// <summary>
        /// The table with the room moved one place up (or down), orders renumbered; the first row does not go up
        /// and the last does not go down.
        /// </summary>
        public static List<OrderedClassifiedRoomsModel> ChangeRoomsOrder(List<OrderedClassifiedRoomsModel> table,
            OrderedClassifiedRoomsModel room, bool down = false)
        {
            if (table == null) return null;
            var result = table.ToList();
            var index = result.IndexOf(room);
            var target = down ? index + 1 : index - 1;
            if (index >= 0 && target >= 0 && target < result.Count)
            {
                result[index] = result[target];
                result[target] = room;
            }
            for (var i = 0; i < result.Count; i++) result[i].Order = i;
            return result;
        }

        /// <summary>Stores the order and the habitable names (its own transaction when none is open).</summary>
        public static void SaveToExtStorage(Document doc, IEnumerable<OrderedClassifiedRoomsModel> table)
        {
            if (doc == null || table == null) return;
            var list = table.ToList();
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRoomsOrder, doc,
                list.Select(x => x.Name).ToList());
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorHabitableRoomNames, doc,
                list.Where(x => x.Habitable).Select(x => x.Name).ToList());
        }

        /// <summary>Writes each room's SHAB flag and order into its shared parameters. Needs an open transaction.</summary>
        public static void WriteToRoomsParameters(Document doc, IList<OrderedClassifiedRoomsModel> table)
        {
            if (doc == null || table == null) return;
            using var collector = new FilteredElementCollector(doc);
            foreach (var room in collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType().OfType<Room>().ToList())
            {
                var name = RoomName(room);
                var row = table.FirstOrDefault(x => x.Name == name);
                if (row == null) continue;
                room.SetSpValue(SPManager.SharedParameterNames.RoomIsHabitable, row.Habitable ? "1" : "0");
                room.SetSpValue(SPManager.SharedParameterNames.RoomOrder, row.Order.ToString());
            }
        }
    }
}
