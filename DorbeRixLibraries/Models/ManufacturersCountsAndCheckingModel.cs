namespace DorbeRixLibraries.Models
{
    /// <summary>A manufacturer offered in the export or import filter, with its instance count.</summary>
    public class ManufacturersCountsAndCheckingModel
    {
        public string Manufacturer { get; set; } = "";
        public int Count { get; set; }
        public bool IsChecked { get; set; } = true;
    }
}
