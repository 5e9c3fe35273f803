using System.Windows;
using System.Windows.Controls;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries.Views
{
    /// <summary>
    /// Small modal window with an endless progress bar while the server is asked. When the reply
    /// is there it hides itself, which ends ShowDialog; the caller closes it after using it as
    /// owner of the server's comments.
    /// </summary>
    public class InfiniteProgressVisualizerView : Window
    {
        private readonly HelperVisualizationInfiniteLongProcess process;

        public InfiniteProgressVisualizerView(HelperVisualizationInfiniteLongProcess longProcess)
        {
            process = longProcess;
            Title = "TorbeLor";
            Width = 340;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            var panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "Vérification de la licence TorbeLor ...", Margin = new Thickness(0, 0, 0, 8) });
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 16 });
            Content = panel;
            Loaded += async (s, e) =>
            {
                await process.RunAsync();
                Hide();
            };
        }
    }
}
