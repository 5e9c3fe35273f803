using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace DorbeRixLibraries.Utils
{
    /// <summary>
    /// Runs one window on a thread of its own, so that it stays responsive (and its abort button
    /// clickable) while Revit's thread does the long work. Only the private methods name WPF types:
    /// where WPF cannot load, the window is simply not shown and the work goes on.
    /// </summary>
    internal sealed class UiWindowThread
    {
        internal const string ClosedByProgramTag = "ClosedByProgram";
        private readonly object _sync = new object();
        private object _window;
        private bool _closed;

        public bool IsShown
        {
            get { lock (_sync) return _window != null && !_closed; }
        }

        public void Start(Func<object> createWindow)
        {
            var thread = new Thread(() => Run(createWindow)) { IsBackground = true, Name = "TorbeLorProgressWindow" };
            thread.TrySetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        private void Run(Func<object> createWindow)
        {
            try
            {
                ShowAndRunDispatcher(createWindow);
            }
            catch (Exception)
            {
                // An exception must not leave this thread (it would end Revit): without a window the work goes on.
            }
        }

        private void ShowAndRunDispatcher(Func<object> createWindow)
        {
            var window = (Window)createWindow();
            lock (_sync)
            {
                if (_closed) return;
                _window = window;
            }
            window.Closed += (s, e) => Dispatcher.CurrentDispatcher.InvokeShutdown();
            window.Show();
            Dispatcher.Run();
        }

        /// <summary>Runs the action on the window's thread with the window as argument.</summary>
        public void Post(Action<object> action)
        {
            object window;
            lock (_sync) window = _closed ? null : _window;
            if (window != null) PostToWindow(window, action);
        }

        private static void PostToWindow(object window, Action<object> action)
        {
            var w = (Window)window;
            w.Dispatcher.BeginInvoke(action, w);
        }

        public void Close()
        {
            object window;
            lock (_sync)
            {
                if (_closed) return;
                _closed = true;
                window = _window;
            }
            if (window != null) CloseWindow(window);
        }

        private static void CloseWindow(object window)
        {
            var w = (Window)window;
            w.Dispatcher.BeginInvoke(new Action(() =>
            {
                w.Tag = ClosedByProgramTag;
                w.Close();
            }));
        }
    }
}
