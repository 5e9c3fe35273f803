/*
 * Drives a progress window, created and updated through UiWindowThread, while the caller does the
 * long work. Title, Message, Maximum and AbortHandler must be set before StartLongProcessWithView,
 * because the window is built from them once. Each later change of CurrentProgress or MinorMessage
 * posts the current values to the window, and Close ends it.
 */
using System;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// Progress window with an abort button for a long process run by the caller:
    /// StartLongProcessWithView shows it, CurrentProgress and MinorMessage update it, the abort
    /// button calls AbortHandler.
    /// </summary>
    public class ProgressVisualizerBackgroundWorkerViewModel
    {
        private readonly UiWindowThread _ui = new UiWindowThread();
        private int _currentProgress;
        private string _minorMessage = "";

        public string Title { get; set; } = "";
        public string Message { get; set; } = "";
        public int Maximum { get; set; }
        public Action AbortHandler { get; set; }

        public int CurrentProgress
        {
            get => _currentProgress;
            set
            {
                _currentProgress = value;
                Push();
            }
        }

        public string MinorMessage
        {
            get => _minorMessage;
            set
            {
                // Null becomes "", so the window never receives a null text.
                _minorMessage = value ?? "";
                Push();
            }
        }

        public void StartLongProcessWithView()
        {
            _ui.Start(CreateWindow);
        }

        public void Close()
        {
            _ui.Close();
        }

        private object CreateWindow()
        {
            // The window receives both whether an AbortHandler exists and the handler itself.
            return new ProgressWindow(Title, Message, Maximum, AbortHandler != null, AbortHandler);
        }

        private void Push()
        {
            // The values are copied into locals before posting, so the queued update shows the
            // values of this moment even if the properties change before it runs.
            var current = _currentProgress;
            var maximum = Maximum;
            var message = Message;
            var minor = _minorMessage;
            _ui.Post(w =>
            {
                var window = (ProgressWindow)w;
                window.SetProgress(current, maximum);
                window.SetTexts(message, minor);
            });
        }
    }
}
