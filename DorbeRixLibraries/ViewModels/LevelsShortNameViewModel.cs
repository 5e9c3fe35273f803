/*
 * Lets the user edit the short names of the levels, and optionally tick the levels to process, in
 * a table window, then stores the result in the document. The table comes from the caller, or from
 * the document's levels when the caller passes none. The window edits copies of the rows, so
 * Annuler leaves the given rows untouched and saves nothing, while OK replaces the table with the
 * copies and saves them. The subclass adds the check column and can pre-tick the level of a plan
 * view.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// The short names of the levels, edited in a window and stored in the document. UpdatedLevelTable is the
    /// edited table after OK, the given one after Annuler.
    /// </summary>
    public class LevelsShortNameViewModel
    {
        public Document Document { get; }
        public List<CurrentLevelTable> UpdatedLevelTable { get; protected set; }

        /// <summary>
        /// Public form: shows the window without the check column.
        /// </summary>
        public LevelsShortNameViewModel(List<CurrentLevelTable> levelTable, Document doc) : this(levelTable, doc, true, false) { }

        protected LevelsShortNameViewModel(List<CurrentLevelTable> levelTable, Document doc, bool showUi, bool withChecking)
        {
            Document = doc;
            // A null or empty table is replaced by CurrentLevelTable.GetLevelsTable for the
            // document.
            UpdatedLevelTable = levelTable != null && levelTable.Any() ? levelTable : CurrentLevelTable.GetLevelsTable(doc, true);
            if (!showUi) return;

            // Only these five fields are copied; any other field of CurrentLevelTable keeps its
            // default in the copies, which replace the table after OK.
            var copy = UpdatedLevelTable.Select(x => new CurrentLevelTable
            {
                LevelId = x.LevelId, LevelName = x.LevelName, ProjectElevation = x.ProjectElevation,
                ShortName = x.ShortName, IsChecked = x.IsChecked
            }).ToList();
            if (!ShowWindow(copy, withChecking)) return;

            UpdatedLevelTable = copy;
            // Saved only after OK, and the stored table is the edited copy.
            CurrentLevelTable.SaveToExtStorage(doc, copy);
        }

        private static bool ShowWindow(List<CurrentLevelTable> table, bool withChecking)
        {
            var columns = new List<TableEditWindow.Column>();
            // The Inclure column binds IsChecked and appears only when checking is asked for; the
            // level name is read-only and only the short name can be edited.
            if (withChecking) columns.Add(new TableEditWindow.Column { Header = "Inclure", Path = nameof(CurrentLevelTable.IsChecked), IsCheckBox = true });
            columns.Add(new TableEditWindow.Column { Header = "Niveau", Path = nameof(CurrentLevelTable.LevelName), IsReadOnly = true });
            columns.Add(new TableEditWindow.Column { Header = "Nom court", Path = nameof(CurrentLevelTable.ShortName) });
            var window = new TableEditWindow("Noms courts des niveaux",
                withChecking ? "Cochez les niveaux à traiter et saisissez leur nom court." : "Saisissez le nom court de chaque niveau (ex. RDC, R+1).",
                table, columns);
            return window.ShowDialog() == true;
        }
    }

    /// <summary>The levels to process (check flags) with their short names; the plan's level starts checked.</summary>
    public class LevelShortNameAndCheckingViewModel : LevelsShortNameViewModel
    {
        public LevelShortNameAndCheckingViewModel(List<CurrentLevelTable> levelTable, Document doc)
            : base(levelTable, doc, true, true) { }

        /// <summary>
        /// With showUi false no window opens: the table, with the plan's level ticked, is kept as
        /// it is and nothing is saved.
        /// </summary>
        public LevelShortNameAndCheckingViewModel(List<CurrentLevelTable> levelTable, ViewPlan curPlan, bool showUi)
            : base(CheckPlanLevel(levelTable, curPlan), curPlan?.Document, showUi, true) { }

        private static List<CurrentLevelTable> CheckPlanLevel(List<CurrentLevelTable> levelTable, ViewPlan plan)
        {
            var table = levelTable != null && levelTable.Any() ? levelTable : CurrentLevelTable.GetLevelsTable(plan?.Document, true);
            var levelId = plan?.GenLevel?.Id;
            // Only when no row is ticked yet, every row is unticked except the plan's own level: a
            // plan on level 311 ticks just the row with LevelId 311. This changes the caller's
            // rows in place. A plan without a level, or a table that already has a ticked row, is
            // left as it is.
            if (levelId != null && !table.Any(x => x.IsChecked))
                table.ForEach(x => x.IsChecked = x.LevelId == (int)levelId.Value);
            return table;
        }
    }
}
