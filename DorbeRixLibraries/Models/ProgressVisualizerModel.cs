/*
 * Plain holder of a progress window's title, two message lines and a Current-of-Maximum count; it
 * raises no change notifications.
 */
namespace DorbeRixLibraries.Models
{
    /// <summary>Texts and progress of a ProgressVisualizerView.</summary>
    public class ProgressVisualizerModel
    {
        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public string MinorMessage { get; set; } = "";
        public int Maximum { get; set; }
        public int Current { get; set; }
    }
}
