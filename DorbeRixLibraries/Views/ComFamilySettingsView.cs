using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DorbeRixLibraries.Views
{
    /// <summary>
    /// Settings window of the 2D com and report robots: one text box (or check box for a bool) per
    /// settings property, one button per extra action, then OK / Annuler. The fields are bound to
    /// the given model, so the caller passes a copy and keeps it only when ShowDialog returns true.
    /// </summary>
    public class ComFamilySettingsView : Window
    {
        public ComFamilySettingsView(string title, object model, IList<KeyValuePair<string, string>> fields,
            IList<KeyValuePair<string, Action>> actions)
        {
            Title = title;
            DataContext = model;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var panel = new StackPanel { Margin = new Thickness(14), MinWidth = 380 };
            foreach (var field in fields)
            {
                var property = model.GetType().GetProperty(field.Value);
                if (property?.PropertyType == typeof(bool))
                {
                    var checkBox = new CheckBox { Content = field.Key, Margin = new Thickness(0, 4, 0, 4) };
                    checkBox.SetBinding(CheckBox.IsCheckedProperty, new Binding(field.Value));
                    panel.Children.Add(checkBox);
                    continue;
                }
                panel.Children.Add(new TextBlock { Text = field.Key, Margin = new Thickness(0, 4, 0, 2) });
                var textBox = new TextBox();
                textBox.SetBinding(TextBox.TextProperty, new Binding(field.Value) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
                panel.Children.Add(textBox);
            }
            foreach (var action in actions)
            {
                var button = new Button { Content = action.Key, Margin = new Thickness(0, 6, 0, 0), HorizontalContentAlignment = HorizontalAlignment.Left };
                button.Click += (s, e) => action.Value?.Invoke();
                panel.Children.Add(button);
            }
            var ok = new Button { Content = "OK", MinWidth = 90, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            ok.Click += (s, e) => DialogResult = true;
            var cancel = new Button { Content = "Annuler", MinWidth = 90, IsCancel = true };
            panel.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 14, 0, 0),
                Children = { ok, cancel }
            });
            Content = panel;
        }
    }
}
