/*
 * Pairs an InfiniteProgressVisualizerView with the server's reply text so both can be returned
 * together.
 */
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.Models
{
    public class InfiniteProgressVisualizerResultModel
    {
        public InfiniteProgressVisualizerView InfiniteProgressVisualizerView { get; set; }
        public string ServerReply { get; set; }
    }
}
