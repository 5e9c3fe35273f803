using System.Windows;
using System.Windows.Controls;
using DorbeRixLibraries.Models;

namespace DorbeRix
{
    /// <summary>
    /// Asks the new number and name of a 2D com sheet. OK is accepted only when neither is empty nor
    /// taken by another sheet; the model then holds the new values.
    /// </summary>
    public class FormRenameSheet : Window
    {
        private readonly SheetRenameModel model;
        private readonly TextBox numberBox;
        private readonly TextBox nameBox;
        private readonly TextBlock message;

        public FormRenameSheet(SheetRenameModel sheetRenameModel)
        {
            model = sheetRenameModel;
            Title = "Renommer la feuille";
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            numberBox = new TextBox { Text = model.SheetNumber ?? "", MinWidth = 300 };
            nameBox = new TextBox { Text = model.SheetName ?? "" };
            message = new TextBlock { Foreground = System.Windows.Media.Brushes.Red, TextWrapping = TextWrapping.Wrap, MaxWidth = 300 };
            var ok = new Button { Content = "OK", MinWidth = 90, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            ok.Click += (s, e) => Validate();
            var cancel = new Button { Content = "Annuler", MinWidth = 90, IsCancel = true };
            Content = new StackPanel
            {
                Margin = new Thickness(14),
                Children =
                {
                    new TextBlock { Text = "Numéro de la feuille" }, numberBox,
                    new TextBlock { Text = "Nom de la feuille", Margin = new Thickness(0, 8, 0, 0) }, nameBox,
                    message,
                    new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right,
                        Margin = new Thickness(0, 14, 0, 0), Children = { ok, cancel } }
                }
            };
        }

        private void Validate()
        {
            var error = RenameError(model, numberBox.Text.Trim(), nameBox.Text.Trim());
            message.Text = error;
            if (error != "") return;
            model.SheetNumber = numberBox.Text.Trim();
            model.SheetName = nameBox.Text.Trim();
            DialogResult = true;
        }

        /// <summary>Why the new number and name cannot be given to the sheet, or "" when they can.</summary>
        public static string RenameError(SheetRenameModel model, string number, string name)
        {
            if (number == "" || name == "") return "Le numéro et le nom ne peuvent pas être vides.";
            if (number != model.SheetNumber && (model.ExistingSheetNumbers?.Contains(number) ?? false))
                return $"Le numéro « {number} » est déjà pris par une autre feuille.";
            if (name != model.SheetName && (model.ExistingSheetNames?.Contains(name) ?? false))
                return $"Le nom « {name} » est déjà pris par une autre feuille.";
            return "";
        }
    }
}
