/*
 * Shows the manufacturer models in a table window whose columns come from Columns. There is a
 * check column bound to IsChecked, a read-only name column, and a read-only count column only when
 * showCounts is true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries.Views
{
    /// <summary>Ticks the manufacturers ("lots") kept, with their instance counts when showCounts.</summary>
    public class ManufacturersCountsAndCheckingView : TableEditWindow
    {
        public ManufacturersCountsAndCheckingView(ObservableCollection<ManufacturersCountsAndCheckingModel> models, bool showCounts)
            : base("Fabricants", "Cochez les fabricants (lots) à garder.", models, Columns(showCounts))
        {
        }

        private static IEnumerable<Column> Columns(bool showCounts)
        {
            yield return new Column { Header = "Garder", Path = nameof(ManufacturersCountsAndCheckingModel.IsChecked), IsCheckBox = true };
            yield return new Column { Header = "Fabricant", Path = nameof(ManufacturersCountsAndCheckingModel.Manufacturer), IsReadOnly = true };
            // Without showCounts the table has two columns, and the Count values are not shown.
            if (showCounts) yield return new Column { Header = "Nombre", Path = nameof(ManufacturersCountsAndCheckingModel.Count), IsReadOnly = true };
        }
    }
}
