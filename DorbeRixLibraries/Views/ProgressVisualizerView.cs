using System;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;

namespace DorbeRixLibraries.Views
{
    /// <summary>
    /// Progress window shown from construction until Close/Dispose, on a thread of its own so that
    /// it stays drawn while Revit works. Update advances the bar by a number of steps.
    /// </summary>
    public class ProgressVisualizerView : IDisposable
    {
        private readonly UiWindowThread _ui = new UiWindowThread();

        public ProgressVisualizerModel Model { get; }

        public ProgressVisualizerView(ProgressVisualizerModel model)
        {
            Model = model ?? new ProgressVisualizerModel();
            _ui.Start(CreateWindow);
        }

        private object CreateWindow()
        {
            return new ProgressWindow(Model.Title, Model.Message, Model.Maximum, false, null);
        }

        public void Update(int step, string minorMessage)
        {
            Model.Current += step;
            if (!string.IsNullOrEmpty(minorMessage)) Model.MinorMessage = minorMessage;
            var current = Model.Current;
            var maximum = Model.Maximum;
            var message = Model.Message;
            var minor = Model.MinorMessage;
            _ui.Post(w =>
            {
                var window = (ProgressWindow)w;
                window.SetProgress(current, maximum);
                window.SetTexts(message, minor);
            });
        }

        public void Close()
        {
            _ui.Close();
        }

        public void Dispose()
        {
            Close();
        }
    }
}
