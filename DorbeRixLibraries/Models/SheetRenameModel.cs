using System.Collections.Generic;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// New number and name of a 2D com sheet, with the names and numbers already taken in the document.
    /// </summary>
    public class SheetRenameModel
    {
        public List<string> ExistingSheetNames { get; set; } = new List<string>();
        public List<string> ExistingSheetNumbers { get; set; } = new List<string>();
        public string SheetNumber { get; set; }
        public string SheetName { get; set; }
    }
}
