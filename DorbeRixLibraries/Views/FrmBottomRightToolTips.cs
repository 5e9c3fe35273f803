using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorbeRixLibraries.Views
{
    // Petite fenêtre d'aide en bas à droite de l'écran : elle montre une consigne pendant que
    // l'utilisateur travaille dans Revit, puis se ferme seule à la fin de son minuteur.
    public class FrmBottomRightToolTips : Window
    {
        private const double ToolTipsWidth = 320;
        private const double ScreenMargin = 12;

        private bool closed;

        public System.Timers.Timer Timer { get; }

        public FrmBottomRightToolTips(string message, string title = null, Window owner = null, int height = 150, int lifeTimeMs = 15000)
        {
            Title = string.IsNullOrEmpty(title) ? "TorbeLor" : title;
            if (owner != null) Owner = owner;
            Width = ToolTipsWidth;
            Height = height;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;
            ShowInTaskbar = false;
            // la fenêtre ne prend pas le focus : Revit reste prêt pour la sélection
            ShowActivated = false;
            Background = new SolidColorBrush(Color.FromRgb(0, 84, 166));
            Content = new Border
            {
                Padding = new Thickness(14),
                Child = new StackPanel
                {
                    Children =
                    {
                        new TextBlock { Text = Title, FontWeight = FontWeights.Bold, FontSize = 14, Foreground = Brushes.White, Margin = new Thickness(0, 0, 0, 8) },
                        new TextBlock { Text = message ?? string.Empty, TextWrapping = TextWrapping.Wrap, FontSize = 13, Foreground = Brushes.White }
                    }
                }
            };
            Rect workArea = SystemParameters.WorkArea;
            Left = workArea.Right - Width - ScreenMargin;
            Top = workArea.Bottom - Height - ScreenMargin;
            // un clic ferme la fenêtre
            MouseLeftButtonUp += (s, e) => Close();

            // fin du minuteur : la fenêtre se ferme (dans le fil de la fenêtre), sauf si elle l'est déjà
            Timer = new System.Timers.Timer(Math.Max(1, lifeTimeMs)) { AutoReset = false };
            Timer.Elapsed += (s, e) => Dispatcher.BeginInvoke(new Action(() => { if (!closed) Close(); }));
            Timer.Enabled = true;
        }

        protected override void OnClosed(EventArgs e)
        {
            closed = true;
            Timer.Enabled = false;
            Timer.Dispose();
            base.OnClosed(e);
        }
    }
}
