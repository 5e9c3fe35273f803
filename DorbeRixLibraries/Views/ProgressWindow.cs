using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorbeRixLibraries.Views
{
    /// <summary>
    /// Progress window of the long robot runs: the blue message panel, a progress bar, the current
    /// step and an abort button. Built in code; driven through UiWindowThread.
    /// </summary>
    internal class ProgressWindow : Window
    {
        private readonly TextBlock _message = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = Brushes.White, Margin = new Thickness(12) };
        private readonly TextBlock _minorMessage = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(12, 6, 12, 6) };
        private readonly ProgressBar _progressBar = new ProgressBar { Height = 16, Margin = new Thickness(12, 6, 12, 6) };
        private readonly Button _abortButton = new Button { Content = "Annuler", Width = 100, Margin = new Thickness(12), HorizontalAlignment = HorizontalAlignment.Right };

        public ProgressWindow(string title, string message, int maximum, bool abortVisible, Action abortRequested)
        {
            Title = title;
            Width = 460;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            ShowInTaskbar = false;
            var panel = new StackPanel();
            panel.Children.Add(new Border { Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x5A, 0xA8)), Child = _message });
            panel.Children.Add(_progressBar);
            panel.Children.Add(_minorMessage);
            panel.Children.Add(_abortButton);
            Content = panel;
            _abortButton.Click += (s, e) =>
            {
                _abortButton.IsEnabled = false;
                _minorMessage.Text = "Annulation en cours...";
                abortRequested?.Invoke();
            };
            Closing += (s, e) =>
            {
                if (Equals(Tag, Utils.UiWindowThread.ClosedByProgramTag) || abortRequested == null) return;
                abortRequested();
            };
            SetTexts(message, "");
            SetProgress(0, maximum);
            SetAbortVisible(abortVisible);
        }

        public void SetTexts(string message, string minorMessage)
        {
            _message.Text = message ?? "";
            _minorMessage.Text = minorMessage ?? "";
        }

        public void SetProgress(int value, int maximum)
        {
            _progressBar.IsIndeterminate = maximum <= 0;
            _progressBar.Maximum = Math.Max(maximum, 1);
            _progressBar.Value = Math.Min(value, Math.Max(maximum, 1));
        }

        public void SetAbortVisible(bool visible)
        {
            _abortButton.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
