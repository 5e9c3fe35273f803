/*
 * Loads the rooms table from the model, merged with what the document stores, lets it be changed,
 * and saves it back. The first constructor shows a table window, either to tick habitable rooms or
 * to reorder them. The second changes the habitable flag of one room name without a window.
 * OrderedClassifiedRooms holds the saved table and stays empty when there are no rooms, the name
 * is not found or the window is cancelled, so callers can test it for emptiness.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// The rooms table (room names, habitable flag, order). With a window: the habitable classification or the
    /// rooms order edited by the user; without: one room name reclassified. The result is stored in the document.
    /// OrderedClassifiedRooms is empty when the user cancels.
    /// </summary>
    public class RoomSurfaceHabitableAndOrderedViewModel
    {
        public Document Document { get; }
        public ObservableCollection<OrderedClassifiedRoomsModel> OrderedClassifiedRooms { get; private set; } =
            new ObservableCollection<OrderedClassifiedRoomsModel>();

        /// <summary>Shows the window: habitable flags when habitableMode, else the rooms order.</summary>
        public RoomSurfaceHabitableAndOrderedViewModel(Document doc, bool habitableMode)
        {
            Document = doc;
            var table = OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(doc);
            // With no rooms, no window opens and nothing is saved.
            if (!table.Any()) return;

            var edited = ShowWindow(table, habitableMode);
            // A cancelled window gives null, so nothing is saved.
            if (edited == null) return;

            OrderedClassifiedRoomsModel.SaveToExtStorage(doc, edited);
            OrderedClassifiedRooms = new ObservableCollection<OrderedClassifiedRoomsModel>(edited);
        }

        /// <summary>No window: the rooms named roomFullName become habitable or not.</summary>
        public RoomSurfaceHabitableAndOrderedViewModel(Document doc, string roomFullName, bool isHabitable)
        {
            Document = doc;
            var table = OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(doc);
            // The match is on the full name; only the first row with that name is changed, and a
            // missing name changes and saves nothing.
            var row = table.FirstOrDefault(x => x.Name == roomFullName);
            if (row == null) return;

            row.Habitable = isHabitable;
            OrderedClassifiedRoomsModel.SaveToExtStorage(doc, table);
            OrderedClassifiedRooms = new ObservableCollection<OrderedClassifiedRoomsModel>(table);
        }

        private static List<OrderedClassifiedRoomsModel> ShowWindow(List<OrderedClassifiedRoomsModel> table, bool habitableMode)
        {
            // The reorder callback captures current and replaces it with ChangeRoomsOrder's result
            // on each move, so OK returns the latest order.
            var current = table;
            var columns = new List<TableEditWindow.Column>();
            // The SHAB check column appears only in habitable mode; every other column is
            // read-only.
            if (habitableMode) columns.Add(new TableEditWindow.Column { Header = "SHAB", Path = nameof(OrderedClassifiedRoomsModel.Habitable), IsCheckBox = true });
            columns.Add(new TableEditWindow.Column { Header = "Pièce", Path = nameof(OrderedClassifiedRoomsModel.Name), IsReadOnly = true });
            columns.Add(new TableEditWindow.Column { Header = "Nombre", Path = nameof(OrderedClassifiedRoomsModel.RoomsCount), IsReadOnly = true });
            columns.Add(new TableEditWindow.Column { Header = "Surface (m²)", Path = nameof(OrderedClassifiedRoomsModel.AreaSMQ), IsReadOnly = true });

            // In order mode the window gets a callback that receives the selected row and a
            // direction flag; habitable mode passes none, so rows cannot be moved there.
            var window = new TableEditWindow(
                habitableMode ? "Pièces habitables" : "Ordre des pièces",
                habitableMode
                    ? "Cochez les pièces qui comptent dans la surface habitable (SHAB).\nToutes les pièces ayant le même nom ont la même valeur."
                    : "Classez les pièces dans l'ordre où elles apparaissent dans les tableaux.",
                current,
                columns,
                habitableMode ? null : (selected, down) => current = OrderedClassifiedRoomsModel.ChangeRoomsOrder(current, (OrderedClassifiedRoomsModel)selected, down));
            // Only OK returns the table; cancelling or closing returns null.
            return window.ShowDialog() == true ? current : null;
        }
    }
}
