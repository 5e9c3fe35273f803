/*
 * Builds the flats of a Revit document from its rooms and carries each flat's areas, edited data
 * and 2D commercial sheet between the model, the document's extensible storage and the UI grids.
 * BuildFlatList groups placed rooms by the flat-name parameter, classifies them with the rooms
 * table, sums their areas, fills the edited fields and finds the sheet. Edits are saved as one
 * tab-separated line per flat, which ReadStoredExtraData reads back on the next build.
 * Room-parameter writers copy the data into the model inside the caller's transaction. Areas stay
 * unrounded and are rounded only for display.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries
{
    /// <summary>
    /// A flat (or a zone without habitable room): the rooms of the model sharing one value of the flat-name
    /// room parameter, with their areas, the flat's edited data and its 2D commercial sheet.
    /// </summary>
    public class Flat : INotifyPropertyChanged
    {
        /// <summary>
        /// Converts Revit's internal square feet to square metres; for example, a room of 100 sq ft
        /// gives 9.290304 m².
        /// </summary>
        public const double SquareFeetToSquareMeters = 0.09290304;
        /// <summary>
        /// Cells are read back by position. A tab inside a flat name or field would therefore add a
        /// cell and shift the columns after it.
        /// </summary>
        private const char ExtraDataSeparator = '\t';

        #region nested types

        /// <summary>An area in square metres: SMQ rounded to 2 decimals, Sm2 as computed.</summary>
        public class AreaData
        {
            private double sm2;
            public AreaData() { }
            public AreaData(double squareMeters) { sm2 = squareMeters; }
            public static AreaData FromSquareFeet(double squareFeet) => new AreaData(squareFeet * SquareFeetToSquareMeters);
            /// <summary>
            /// Setting stores the value as given, and only reading SMQ rounds it. Sums use Sm2 so
            /// that rounding does not build up. For example, three rooms of 10.004 m² total 30.012,
            /// which shows as 30.01, whereas adding the rounded values would give 30.00.
            /// </summary>
            public double SMQ { get => Math.Round(sm2, 2); set => sm2 = value; }
            public double Sm2 => sm2;
            /// <summary>
            /// The invariant culture always gives a dot and two decimals, e.g. "12.50", whatever
            /// the user's locale.
            /// </summary>
            public override string ToString() => SMQ.ToString("F2", CultureInfo.InvariantCulture);
        }

        /// <summary>The level name shown for a flat: computed from the level short names unless edited.</summary>
        public class FlatLevelNameData
        {
            public string CalculatedLevelName { get; set; } = "";
        }

        public class FlatRoomData
        {
            public Room RoomObj { get; set; }
            public string RoomName { get; set; }
            public bool IsHabitable { get; set; }
            public AreaData RoomSMQArea { get; set; } = new AreaData();
            public Level HostLevel { get; set; }
            public int Order { get; set; }
        }

        /// <summary>The editable row of the flat's detail tab.</summary>
        public class FlatExtraData
        {
            public string Building { get; set; }
            public string FlatType { get; set; }
            public string StairCase { get; set; }
            public FlatLevelNameData FlatRPM { get; set; }
        }

        /// <summary>The flat's surfaces on one level.</summary>
        public class FlatSurfaceData
        {
            public Level HostLevel { get; set; }
            public AreaData SurfaceHab { get; set; }
            public AreaData SurfaceOthers { get; set; }
            public AreaData SurfaceTot { get; set; }
        }

        /// <summary>A row of the totals or typology grid.</summary>
        public class TotalRow
        {
            public string RoomName { get; set; }
            public string FlatType { get; set; }
            public AreaData RoomSMQArea { get; set; }
            public AreaData RoomOtherSMQArea { get; set; }
            public AreaData RoomOtherSMQAreaPlusRoomSMQArea { get; set; }
        }

        /// <summary>Totals over a flat list: flats, other zones, all, and one row per flat type.</summary>
        public class TotalData
        {
            public TotalData(List<Flat> flats)
            {
                // A null list gives all-zero totals and no typology rows.
                flats ??= new List<Flat>();
                var realFlats = flats.Where(x => x.IsFlat).ToList();
                var zones = flats.Where(x => !x.IsFlat).ToList();
                // The sheet count covers zones as well as real flats.
                CountTwoDcomSheets = flats.Count(x => x.Sheet2DExist);
                TotalSums = new List<TotalRow>
                {
                    Row("Logements", null, realFlats),
                    Row("Hors logements", null, zones),
                    Row("Total", null, flats)
                };
                // Only real flats enter the typology rows. Flats with an empty type share the
                // "(sans typologie)" row, and rows are ordered by ordinal comparison, so case and
                // accents sort by code point.
                TypologieSums = realFlats
                    .GroupBy(x => string.IsNullOrEmpty(x.FlatType) ? "(sans typologie)" : x.FlatType)
                    .OrderBy(g => g.Key, StringComparer.Ordinal)
                    .Select(g => Row(null, g.Key, g.ToList()))
                    .ToList();
            }

            public int CountTwoDcomSheets { get; }
            public List<TotalRow> TotalSums { get; }
            public List<TotalRow> TypologieSums { get; }

            private static TotalRow Row(string name, string type, List<Flat> flats)
            {
                // Sums the unrounded Sm2 values, so each total is rounded once, when it is
                // displayed.
                var hab = flats.Sum(x => x.FlatSMQAreaOnlyHab.Sm2);
                var other = flats.Sum(x => x.FlatSMQAreaOnlyOther.Sm2);
                return new TotalRow
                {
                    RoomName = name,
                    FlatType = type,
                    RoomSMQArea = new AreaData(hab),
                    RoomOtherSMQArea = new AreaData(other),
                    RoomOtherSMQAreaPlusRoomSMQArea = new AreaData(hab + other)
                };
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        /// <summary>
        /// These two flags are the only values that raise PropertyChanged, so a grid bound to other
        /// properties must be refreshed another way.
        /// </summary>
        private bool sheetChecker;
        private bool flatChecker;
        /// <summary>
        /// The level name computed in FillEditedData. EditedLevelName compares against it to tell a
        /// typed name from the computed one.
        /// </summary>
        private string defaultLevelName = "";

        public string FlatName { get; set; } = "";
        public Document FlatDoc { get; private set; }
        public List<FlatRoomData> FlatRoomDataTable { get; private set; } = new List<FlatRoomData>();

        public string Building { get; set; } = "";
        public string FlatType { get; set; } = "";
        public string StairCase { get; set; } = "";
        public FlatLevelNameData FlatRPM { get; set; } = new FlatLevelNameData();

        public AreaData FlatSMQAreaOnlyHab { get; private set; } = new AreaData();
        public AreaData FlatSMQAreaOnlyOther { get; private set; } = new AreaData();
        public AreaData FlatSMQAreaPlusOtherSMQArea { get; private set; } = new AreaData();
        public AreaData SurfaceUtileManual { get; set; } = new AreaData();

        public double HabSurfDouble => FlatSMQAreaOnlyHab.SMQ;
        /// <summary>
        /// The test uses the rounded area, so a flat whose habitable rooms total less than 0.005 m²
        /// counts as a zone.
        /// </summary>
        public bool IsFlat => HabSurfDouble > 0;

        public Level CurrentLevel { get; private set; }
        public void SetCurrentLevel(Level level) => CurrentLevel = level;

        public bool SheetChecker { get => sheetChecker; set { sheetChecker = value; OnPropertyChanged(); } }
        public bool FlatChecker { get => flatChecker; set { flatChecker = value; OnPropertyChanged(); } }

        public ElementId Sheet2DId { get; private set; } = ElementId.InvalidElementId;
        public bool Sheet2DExist { get; private set; }
        public string Sheet2DNumber { get; private set; } = "";
        public string Sheet2DName { get; private set; } = "";
        public bool CanCreateSheet => !Sheet2DExist;

        /// <summary>A new row each time, so the grid's edits reach the flat only when copied back.</summary>
        public List<FlatExtraData> FlatExtraDataTable => new List<FlatExtraData>
        {
            new FlatExtraData
            {
                Building = Building, FlatType = FlatType, StairCase = StairCase,
                FlatRPM = new FlatLevelNameData { CalculatedLevelName = FlatRPM?.CalculatedLevelName ?? "" }
            }
        };

        /// <summary>The levels of the flat's rooms, lowest first.</summary>
        public IEnumerable<ElementId> GetListAllLevelIDs => FlatRoomDataTable
            .OrderBy(x => x.HostLevel?.ProjectElevation ?? 0).Select(x => x.RoomObj.LevelId).Distinct().ToList();

        public override string ToString() => FlatName;

        /// <summary>
        /// Rooms are matched by element id, not by reference.
        /// </summary>
        public bool RoomIsInFlat(Room room) => room != null && FlatRoomDataTable.Any(x => x.RoomObj.Id == room.Id);

        /// <summary>
        /// Rooms deleted since the build are skipped. The area is compared in internal units, which
        /// does not change the ordering. The result is null when no room is on that level.
        /// </summary>
        public Room LargestRoomOnLevel(ElementId levelId) => FlatRoomDataTable
            .Where(x => x.RoomObj.IsValidObject && x.RoomObj.LevelId == levelId)
            .OrderByDescending(x => x.RoomObj.Area)
            .Select(x => x.RoomObj)
            .FirstOrDefault();

        /// <summary>Finds the flat's 2D commercial sheet: the sheet whose flat-name parameter holds this flat's name.</summary>
        public void RefreshSheet2DId()
        {
            // With no valid document, or no matching sheet, every sheet field is reset to its
            // empty state rather than kept from an earlier call.
            ViewSheet sheet = null;
            if (FlatDoc != null && FlatDoc.IsValidObject)
            {
                var parameterName = SPManager.SharedParameterNames.FlatName2DCom.ParameterName();
                using var collector = new FilteredElementCollector(FlatDoc);
                // The match is exact and case-sensitive against the trimmed flat name, and the
                // first matching sheet wins when several carry the same name.
                sheet = collector.OfCategory(BuiltInCategory.OST_Sheets).WhereElementIsNotElementType()
                    .OfType<ViewSheet>()
                    .FirstOrDefault(x => x.LookupParameter(parameterName)?.AsString() == FlatName);
            }

            Sheet2DExist = sheet != null;
            Sheet2DId = sheet?.Id ?? ElementId.InvalidElementId;
            Sheet2DNumber = sheet?.SheetNumber ?? "";
            Sheet2DName = sheet?.Name ?? "";
        }

        /// <summary>The flat's surfaces per level, lowest level first.</summary>
        public static List<FlatSurfaceData> FlatSurfacesTable(List<FlatRoomData> rooms)
        {
            if (rooms == null) return new List<FlatSurfaceData>();
            // Rooms without a level are left out, so the per-level totals can be less than the
            // flat's totals.
            return rooms.Where(x => x.HostLevel != null)
                .GroupBy(x => x.HostLevel.Id)
                .Select(g =>
                {
                    var hab = g.Where(x => x.IsHabitable).Sum(x => x.RoomSMQArea.Sm2);
                    var other = g.Where(x => !x.IsHabitable).Sum(x => x.RoomSMQArea.Sm2);
                    return new FlatSurfaceData
                    {
                        HostLevel = g.First().HostLevel,
                        SurfaceHab = new AreaData(hab),
                        SurfaceOthers = new AreaData(other),
                        SurfaceTot = new AreaData(hab + other)
                    };
                })
                .OrderBy(x => x.HostLevel.ProjectElevation)
                .ToList();
        }

        #region building from the model

        /// <summary>
        /// The flats of the model with the flat-name parameter and the rooms table stored in the document.
        /// With keepExistingData the edited data of the given flats (same name) win over the stored data.
        /// </summary>
        public static List<Flat> InitFromModelAndUpdateFromExtStorage(Document doc, List<Flat> existingFlats = null,
            bool keepExistingData = false)
        {
            if (doc == null || !doc.IsValidObject) return new List<Flat>();
            // The name of the room parameter holding the flat name is read from storage on Project
            // Information. When none is stored, BuildFlatList returns an empty list.
            var flatNameParam = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorRevitFlatNameParamName, doc).FirstOrDefault();
            var roomsTable = OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(doc);
            return BuildFlatList(doc, flatNameParam, roomsTable, existingFlats, keepExistingData);
        }

        public static List<Flat> InitFlatListFromModel(Document doc, List<Flat> existingFlats = null,
            bool keepExistingData = false) =>
            InitFromModelAndUpdateFromExtStorage(doc, existingFlats, keepExistingData);

        /// <summary>
        /// Groups the placed rooms by the value of the flat-name parameter (rooms with no value belong to no flat),
        /// classifies them with the rooms table and fills each flat's data: edited values from existingFlats
        /// (when kept), else from the storage, else from the rooms' parameters.
        /// </summary>
        public static List<Flat> BuildFlatList(Document doc, string flatNameParam,
            IList<OrderedClassifiedRoomsModel> roomsTable, List<Flat> existingFlats = null, bool keepExistingData = false)
        {
            var flats = new List<Flat>();
            // Without a flat-name parameter no room can be grouped, so the result is empty.
            if (doc == null || !doc.IsValidObject || string.IsNullOrEmpty(flatNameParam)) return flats;

            roomsTable ??= new List<OrderedClassifiedRoomsModel>();
            var stored = ReadStoredExtraData(doc);
            var levelShortNames = CurrentLevelTable.GetLevelsTable(doc, true)
                .ToDictionary(x => x.LevelId, x => x.ShortName);

            List<Room> rooms;
            using (var collector = new FilteredElementCollector(doc))
            {
                // Unplaced or unenclosed rooms have zero area and are left out, so they never
                // create or join a flat.
                rooms = collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                    .OfType<Room>().Where(x => x.Area > 0).ToList();
            }

            // Names are trimmed before grouping, so " A1" and "A1" form one flat named "A1". Rooms
            // with a blank value belong to no flat.
            foreach (var group in rooms
                         .Select(r => new { Room = r, FlatName = r.LookupParameter(flatNameParam)?.AsString() })
                         .Where(x => !string.IsNullOrWhiteSpace(x.FlatName))
                         .GroupBy(x => x.FlatName.Trim()))
            {
                var flat = new Flat { FlatName = group.Key, FlatDoc = doc };
                // Rooms follow the rooms table order, then their names. Rooms missing from the
                // table carry int.MaxValue and go last.
                flat.FlatRoomDataTable = group.Select(x => NewRoomData(x.Room, roomsTable))
                    .OrderBy(x => x.Order).ThenBy(x => x.RoomName, StringComparer.Ordinal).ToList();
                flat.RecalculateAreas();
                // Earlier data is matched by exact flat name, and it is used only when
                // keepExistingData is true.
                flat.FillEditedData(stored, levelShortNames,
                    keepExistingData ? existingFlats?.FirstOrDefault(x => x.FlatName == flat.FlatName) : null);
                flat.CurrentLevel = flat.FlatRoomDataTable.Select(x => x.HostLevel).Where(x => x != null)
                    .OrderBy(x => x.ProjectElevation).FirstOrDefault();
                // This runs last because the sheet lookup needs FlatDoc and the final FlatName.
                flat.RefreshSheet2DId();
                flats.Add(flat);
            }

            return flats.OrderBy(x => x.FlatName, StringComparer.Ordinal).ToList();
        }

        private static FlatRoomData NewRoomData(Room room, IList<OrderedClassifiedRoomsModel> roomsTable)
        {
            var name = OrderedClassifiedRoomsModel.RoomName(room);
            // The first table entry with exactly the same name classifies the room. An unmatched
            // room counts as not habitable and sorts last.
            var classified = roomsTable.FirstOrDefault(x => x.Name == name);
            return new FlatRoomData
            {
                RoomObj = room,
                RoomName = name,
                IsHabitable = classified?.Habitable ?? false,
                Order = classified?.Order ?? int.MaxValue,
                RoomSMQArea = AreaData.FromSquareFeet(room.Area),
                HostLevel = room.Level ?? room.Document.GetElement(room.LevelId) as Level
            };
        }

        /// <summary>Habitable, other and total areas from the rooms and their current classification.</summary>
        private void RecalculateAreas()
        {
            // Each room adds its area to exactly one of the two sums, so habitable plus other
            // always equals the total.
            var hab = FlatRoomDataTable.Where(x => x.IsHabitable).Sum(x => x.RoomSMQArea.Sm2);
            var other = FlatRoomDataTable.Where(x => !x.IsHabitable).Sum(x => x.RoomSMQArea.Sm2);
            FlatSMQAreaOnlyHab = new AreaData(hab);
            FlatSMQAreaOnlyOther = new AreaData(other);
            FlatSMQAreaPlusOtherSMQArea = new AreaData(hab + other);
        }

        private void FillEditedData(Dictionary<string, string[]> stored, Dictionary<int, string> levelShortNames,
            Flat existing)
        {
            stored.TryGetValue(FlatName, out var values);
            // For each field the source is chosen in this order: the earlier flat, even when its
            // value is empty; otherwise the stored cell when present and non-empty; otherwise the
            // first non-empty value among the rooms' parameters; otherwise "".
            string Pick(int index, Func<Flat, string> fromExisting, SPManager.SharedParameterNames sp)
            {
                if (existing != null) return fromExisting(existing) ?? "";
                if (values != null && values.Length > index && !string.IsNullOrEmpty(values[index])) return values[index];
                return FlatRoomDataTable.Select(x => x.RoomObj.LookupParameter(sp.ParameterName())?.AsString())
                    .FirstOrDefault(x => !string.IsNullOrEmpty(x)) ?? "";
            }

            // The indices follow the column order written by SaveFlatsExtraDataToExtStorage; cell
            // 0 holds the flat name.
            Building = Pick(1, x => x.Building, SPManager.SharedParameterNames.Building);
            FlatType = Pick(2, x => x.FlatType, SPManager.SharedParameterNames.FlatType);
            StairCase = Pick(3, x => x.StairCase, SPManager.SharedParameterNames.StairCase);

            // The level name is computed from the level short names unless the user typed another one.
            defaultLevelName = string.Join("/", FlatRoomDataTable.Select(x => x.HostLevel).Where(x => x != null)
                .GroupBy(x => x.Id).Select(g => g.First()).OrderBy(x => x.ProjectElevation)
                .Select(x => levelShortNames.TryGetValue((int)x.Id.Value, out var s) && !string.IsNullOrEmpty(s) ? s : x.Name));
            // Stored cell 4 holds only a name the user typed, or "". An empty value therefore
            // falls back to the computed name, which follows the current levels.
            var levelName = existing != null ? existing.EditedLevelName
                : values != null && values.Length > 4 ? values[4] : "";
            FlatRPM = new FlatLevelNameData { CalculatedLevelName = string.IsNullOrEmpty(levelName) ? defaultLevelName : levelName };

            double usable = existing?.SurfaceUtileManual?.Sm2 ?? 0;
            if (existing == null && values != null && values.Length > 5)
                double.TryParse(values[5], NumberStyles.Float, CultureInfo.InvariantCulture, out usable);
            SurfaceUtileManual = new AreaData(usable);
        }

        /// <summary>The level name typed by the user, "" when it is the computed one.</summary>
        private string EditedLevelName =>
            FlatRPM == null || FlatRPM.CalculatedLevelName == defaultLevelName ? "" : FlatRPM.CalculatedLevelName ?? "";

        #endregion

        #region writing back

        private static Dictionary<string, string[]> ReadStoredExtraData(Document doc)
        {
            var result = new Dictionary<string, string[]>();
            foreach (var line in ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id,
                         ExtStorParName.TorbeLorFlatsExtraData, doc))
            {
                var cells = line.Split(ExtraDataSeparator);
                // Lines with an empty first cell are skipped. When two lines carry the same flat
                // name, the later one wins.
                if (cells.Length > 0 && cells[0].Length > 0) result[cells[0]] = cells;
            }
            return result;
        }

        /// <summary>Stores the edited data of the flats (building, type, staircase, level name, usable area).</summary>
        public static void SaveFlatsExtraDataToExtStorage(Document doc, IEnumerable<Flat> flats)
        {
            // The columns must stay in the order that FillEditedData reads them. The usable area
            // is written with the invariant culture so that parsing with the invariant culture
            // reads it back.
            var lines = (flats ?? Enumerable.Empty<Flat>()).Select(x => string.Join(ExtraDataSeparator.ToString(),
                x.FlatName, x.Building ?? "", x.FlatType ?? "", x.StairCase ?? "", x.EditedLevelName,
                (x.SurfaceUtileManual?.Sm2 ?? 0).ToString(CultureInfo.InvariantCulture))).ToList();
            // A null list stores an empty list of lines.
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorFlatsExtraData, doc, lines);
        }

        /// <summary>
        /// Writes each flat's data into the add-in's shared parameters of its rooms (those bound in the document).
        /// Needs an open transaction.
        /// </summary>
        public static void WriteFlatsDataToRoomsParameters(IEnumerable<Flat> flats)
        {
            foreach (var flat in flats ?? Enumerable.Empty<Flat>())
            {
                foreach (var room in flat.FlatRoomDataTable.Where(x => x.RoomObj.IsValidObject))
                {
                    WriteFlatDataToRoom(room.RoomObj, flat);
                    // Each room gets its own area in exactly one of the two parameters and 0 in
                    // the other; for example, a 12.5 m² habitable room gets "12.5" and "0".
                    room.RoomObj.SetSpValue(SPManager.SharedParameterNames.RoomHabitableArea, Invariant(room.IsHabitable ? room.RoomSMQArea.Sm2 : 0));
                    room.RoomObj.SetSpValue(SPManager.SharedParameterNames.RoomOtherArea, Invariant(room.IsHabitable ? 0 : room.RoomSMQArea.Sm2));
                }
            }
        }

        /// <summary>The flat's data written into the room's shared parameters; without a flat they are cleared. Needs an open transaction.</summary>
        public static void WriteFlatDataToRoom(Room r, Flat flat)
        {
            // Passing a null flat writes null into the text parameters and "0" into the area
            // parameters.
            r.SetSpValue(SPManager.SharedParameterNames.FlatName, flat?.FlatName);
            r.SetSpValue(SPManager.SharedParameterNames.Building, flat?.Building);
            r.SetSpValue(SPManager.SharedParameterNames.FlatType, flat?.FlatType);
            r.SetSpValue(SPManager.SharedParameterNames.StairCase, flat?.StairCase);
            r.SetSpValue(SPManager.SharedParameterNames.FlatLevelName, flat?.FlatRPM?.CalculatedLevelName);
            r.SetSpValue(SPManager.SharedParameterNames.FlatHabitableArea, Invariant(flat?.FlatSMQAreaOnlyHab.Sm2 ?? 0));
            r.SetSpValue(SPManager.SharedParameterNames.FlatOtherArea, Invariant(flat?.FlatSMQAreaOnlyOther.Sm2 ?? 0));
            r.SetSpValue(SPManager.SharedParameterNames.FlatTotalArea, Invariant(flat?.FlatSMQAreaPlusOtherSMQArea.Sm2 ?? 0));
            r.SetSpValue(SPManager.SharedParameterNames.FlatUsableArea, Invariant(flat?.SurfaceUtileManual?.Sm2 ?? 0));
        }

        /// <summary>
        /// Numbers are written with a dot whatever the locale; for example, 12.5 is written as
        /// "12.5", never "12,5".
        /// </summary>
        private static string Invariant(double value) => value.ToString(CultureInfo.InvariantCulture);

        #endregion
    }
}
