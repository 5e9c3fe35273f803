using Autodesk.Revit.DB.Architecture;

namespace DorbeRixLibraries.Models
{
    /// <summary>The room whose SHAB flag the page changes, the flat it is changed for ("" for all rooms of its name).</summary>
    public class UpdateHabitableForRoomModel
    {
        public Room RoomObj { get; set; }
        public string FlatName { get; set; }
        public bool IsHabitable { get; set; }
    }
}
