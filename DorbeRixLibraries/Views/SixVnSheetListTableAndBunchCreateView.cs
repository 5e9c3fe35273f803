using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.ViewModels;

namespace DorbeRixLibraries.Views
{
    // Page du volet ancrable « liste 6V » : feuilles existantes, candidats à cocher, boutons.
    public class SixVnSheetListTableAndBunchCreateView : Page, IDockablePaneProvider
    {
        private readonly DataGrid existingGrid = new DataGrid { IsReadOnly = true, AutoGenerateColumns = false, Height = 250 };
        private readonly DataGrid newGrid = new DataGrid { AutoGenerateColumns = false, Height = 250, CanUserAddRows = false };
        private readonly CheckBox showUi = new CheckBox { Content = "Poser les questions pour chaque feuille", Margin = new Thickness(4) };
        private SixVnSheetListTableAndBunchCreateViewModel viewModel;

        public SixVnSheetListTableAndBunchCreateView()
        {
            Title = "Liste des feuilles 6V";
            existingGrid.Columns.Add(new DataGridTextColumn { Header = "Numéro", Binding = new System.Windows.Data.Binding(nameof(Existing6VnSheetRow.SheetNumber)) });
            existingGrid.Columns.Add(new DataGridTextColumn { Header = "Feuille", Binding = new System.Windows.Data.Binding(nameof(Existing6VnSheetRow.SheetName)) });
            existingGrid.Columns.Add(new DataGridTextColumn { Header = "Élément", Binding = new System.Windows.Data.Binding(nameof(Existing6VnSheetRow.ElementName)) });
            newGrid.Columns.Add(new DataGridCheckBoxColumn { Header = "Créer", Binding = new System.Windows.Data.Binding(nameof(New6VnSheetRow.IsChecked)) });
            newGrid.Columns.Add(new DataGridTextColumn { Header = "Type / matériau", IsReadOnly = true, Binding = new System.Windows.Data.Binding(nameof(New6VnSheetRow.Name)) });
            newGrid.Columns.Add(new DataGridTextColumn { Header = "Catégorie", IsReadOnly = true, Binding = new System.Windows.Data.Binding(nameof(New6VnSheetRow.CategoryName)) });

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Feuilles 6V existantes", FontWeight = FontWeights.Bold, Margin = new Thickness(4) });
            panel.Children.Add(existingGrid);
            panel.Children.Add(Buttons(("Actualiser les feuilles", () => viewModel?.RefreshSheets(existingGrid.SelectedItems.OfType<Existing6VnSheetRow>().Select(x => x.SheetId))),
                ("Explorer le type", () => { if (existingGrid.SelectedItem is Existing6VnSheetRow row) viewModel?.OpenTypeExplorer(row.SheetId); })));
            panel.Children.Add(new TextBlock { Text = "Éléments sans feuille", FontWeight = FontWeights.Bold, Margin = new Thickness(4) });
            panel.Children.Add(newGrid);
            panel.Children.Add(showUi);
            panel.Children.Add(Buttons(("Créer les feuilles cochées", () => viewModel?.CreateCheckedSheets(showUi.IsChecked == true)),
                ("Explorer le type", () => { if (newGrid.SelectedItem is New6VnSheetRow row) viewModel?.OpenTypeExplorer(row.ElementId); })));
            Content = new ScrollViewer { Content = panel };
        }

        private static StackPanel Buttons(params (string Text, System.Action Click)[] buttons)
        {
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var (text, click) in buttons)
            {
                var button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(6, 2, 6, 2) };
                button.Click += (s, e) => click();
                row.Children.Add(button);
            }
            return row;
        }

        public void Bind(SixVnSheetListTableAndBunchCreateViewModel model)
        {
            viewModel = model;
            model.Refilled += Reload;
            Reload();
        }

        private void Reload()
        {
            existingGrid.ItemsSource = viewModel.Model.Existing6VnSheetDataModel.Rows.ToList();
            newGrid.ItemsSource = viewModel.Model.New6VnSheetDataModel.Rows.ToList();
        }

        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState { DockPosition = DockPosition.Right };
        }
    }
}
