/*
 * A WPF panel for managing per-flat 2D sheets in Revit. One grid lists flats that already have a
 * sheet, with actions to open, rename, refresh or delete those sheets; a second grid lists every
 * flat, and checked flats can have sheets created. No action touches the model directly. Each one
 * stores its request in static ThisApplication fields, adds a command to
 * ThisApplication.CurrentUpdatingList and raises the single ExternalEvent created in the
 * constructor. RefreshingSheetsTab reloads the flat list from ThisApplication, rebuilds both
 * grids, clears all check marks and resets the bulk-action buttons.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorbeRix
{
    /// <summary>
    ///     Логика взаимодействия для frmTwoDcom.xaml
    /// </summary>
    public partial class FrmTwoDcom : UserControl, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Bindable flag with change notification. The constructor seeds it from
        /// ThisApplication.EnablingManager.
        /// </summary>
        public bool CreateBtnTwoDComIsActive
        {
            get { return _createBtnTwoDComIsActive; }
            set
            {
                // Returning early on an unchanged value means PropertyChanged is raised only on a
                // real change.
                if (value == _createBtnTwoDComIsActive) return;
                _createBtnTwoDComIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _createBtnTwoDComIsActive;

        /// <summary>
        /// Second bindable flag, also seeded from EnablingManager in the constructor.
        /// </summary>
        public bool CreateTabTwoDComIsActive
        {
            get { return _createTabTwoDComIsActive; }
            set
            {
                if (value == _createTabTwoDComIsActive) return;
                _createTabTwoDComIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _createTabTwoDComIsActive;

        #endregion Properties

        /// <summary>
        /// One external event per panel instance, reused by every Raise in this class.
        /// </summary>
        private ExternalEvent m_exEvent;

        private APIExternalEventHandler m_handler = new APIExternalEventHandler();

        /// <summary>
        /// Starts as an empty list, so the Any/Where/ForEach calls below never see null even if the
        /// constructor gets no flats.
        /// </summary>
        private List<Flat> m_CurrentFlatListInst = new List<Flat>();

        /// <summary>
        /// A null or empty argument keeps the empty default list.
        /// </summary>
        public FrmTwoDcom(List<Flat> currentFlatListInst)
        {
            InitializeComponent();

            // ExternalEvent.Create must be called in a valid Revit API context. Each later Raise
            // only asks Revit to run m_handler; it does not run it inside the click handler.
            m_exEvent = ExternalEvent.Create(m_handler);

            DataContext = ThisApplication.m_currentBaseTwoDcomSheet;
            if (currentFlatListInst != null && currentFlatListInst.Any())
                m_CurrentFlatListInst = currentFlatListInst;
            DataContext = this;
            // These are bool copies, so later changes in EnablingManager appear here only when the
            // properties are set again.
            CreateBtnTwoDComIsActive = ThisApplication.EnablingManager.CreateBtnTwoDComIsActive;
            CreateTabTwoDComIsActive = ThisApplication.EnablingManager.CreateTabTwoDComIsActive;
        }

        /// <summary>
        /// Runs when the control loads. It sets both help icons, fills the grids, then sets the
        /// initial visibility of the bulk buttons from the current check flags.
        /// </summary>
        private void Dialog_Loaded(object sender, RoutedEventArgs e)
        {
            Img2DComRobotHelp1Visualization.Source = FileUtility.GetImage(Properties.Resources.Help_Icon_32.GetHbitmap());
            Img2DComRobotHelp1Creation.Source = FileUtility.GetImage(Properties.Resources.Help_Icon_32.GetHbitmap());
            InitTables();
            // Both selection handlers ignore their arguments, so calling them with nulls just
            // re-evaluates button visibility.
            SelectSheetCheckBox_CheckedUnchecked(null, null);
            SelectFlatCheckBox_CheckedUnchecked(null, null);
        }

        public void InitTables()
        {
            // With no flats the method returns before touching the grids, so they keep whatever
            // ItemsSource they had.
            if (m_CurrentFlatListInst.Count <= 0) return;
            // Each flat refreshes its sheet id before filtering, so Sheet2DExist and Sheet2DNumber
            // reflect the current state.
            foreach (var curFlat in m_CurrentFlatListInst) curFlat.RefreshSheet2DId();

            // The visualization grid shows only flats that have a sheet, ordered by sheet number.
            // The creation grid below shows every flat, ordered by flat name.
            DgrFlatsVisualization.ItemsSource = m_CurrentFlatListInst.Where(a => a.Sheet2DExist)
                .OrderBy(x => x.Sheet2DNumber).ToList();
            DgrFlatsVisualization.Items.Refresh();
            DgrFlatsCreation.ItemsSource = m_CurrentFlatListInst.OrderBy(x => x.FlatName).ToList();
            DgrFlatsCreation.Items.Refresh();
        }

        /// <summary>
        /// Turns the apply button red and enables it. SetDefaultStateForRoomsChangesApply reverses
        /// both.
        /// </summary>
        public void SetRedColorForRoomsChangesApply()
        {
            BtnRoomsChangesApplyVisualization.Background = Brushes.Red;
            BtnRoomsChangesApplyVisualization.IsEnabled = true;
        }

        public void SetDefaultStateForRoomsChangesApply()
        {
            // ClearValue drops the local Red so the button falls back to its styled or default
            // background.
            BtnRoomsChangesApplyVisualization.ClearValue(BackgroundProperty);
            BtnRoomsChangesApplyVisualization.IsEnabled = false;
        }

        /// <summary>
        /// Each step has its own try/catch, so a failure shows a dialog and the later steps still
        /// run.
        /// </summary>
        public void RefreshingSheetsTab()
        {
            if (ThisApplication.CurrentFlatListInst != null && ThisApplication.CurrentFlatListInst.Count > 0)
                try
                {
                    m_CurrentFlatListInst = ThisApplication.CurrentFlatListInst;
                }
                catch (Exception exception)
                {
                    TaskDialog.Show("FlatLauncher", exception.Message);
                }

            try
            {
                InitTables();
            }
            catch (Exception exception)
            {
                TaskDialog.Show("InitTables()", exception.Message);
            }

            try
            {
                SetDefaultStateForRoomsChangesApply();
            }
            catch (Exception exception)
            {
                TaskDialog.Show("SetDefaultStateForRoomsChangesApply()", exception.Message);
            }

            // All sheet and flat check marks are cleared, then each handler is called so the bulk
            // buttons collapse to match.
            m_CurrentFlatListInst.ForEach(x => x.SheetChecker = false);
            SelectSheetCheckBox_CheckedUnchecked(null, null);
            m_CurrentFlatListInst.ForEach(x => x.FlatChecker = false);
            SelectFlatCheckBox_CheckedUnchecked(null, null);
        }

        #region TwoDSheetSheetsSelectionsHandlers  

        #region Visualization

        private void Btn_SheetsVisualization_Apply_Click(object sender, RoutedEventArgs e)
        {
            TabsControl.SelectedIndex = 1;
        }

        private void Btn_RoomsChangesVisualization_Apply_Click(object sender, RoutedEventArgs e)
        {
            // Queues the Settings command, which the raised external event then processes.
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.Settings);
            m_exEvent.Raise();
        }


        private void Button_2D_Click_Flats(object sender, RoutedEventArgs e)
        {
            DebugManager.MethStart(nameof(Button_2D_Click_Flats));
            var btn = sender as Button;
            // Buttons inside grid rows carry their Flat as DataContext. Any other sender is
            // ignored.
            if (btn?.DataContext is not Flat curFlat) return;
            DebugManager.VarValue("curFlat.FlatName", curFlat.FlatName);
            // The sheet id is stored in ThisApplication before SetActiveSheet is called with the
            // flat's document.
            ThisApplication.m_SheetIdForActivating = curFlat.Sheet2DId;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.SetActiveSheet);
            ThisApplication.SetActiveSheet(curFlat.FlatDoc);

            DebugManager.MethEnd(nameof(Button_2D_Click_Flats));
        }

        private void Button_DeleteSheet2D_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            // Thanks to short-circuiting, the confirmation dialog appears only when the sender
            // belongs to a Flat, and a declined confirmation queues nothing.
            if (btn?.DataContext is not Flat curFlat || !UserSimpleDialogManager.GetDeleteSheetsConfirmation()) return;
            // A single-element list lets the per-row action reuse the same request field as the
            // bulk delete.
            ThisApplication.TwoDComRequestFlats = new List<Flat> { curFlat };
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.DeleteTwoDcomSheets);
            m_exEvent.Raise();
        }

        private void Button_RefreshSheet2D_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn?.DataContext is not Flat curFlat) return;
            // Same request shape as the bulk refresh, restricted to this row's flat.
            ThisApplication.TwoDComRequestFlats = new List<Flat> { curFlat };
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.RefreshTwoDComSheetDetailViews);
            m_exEvent.Raise();
        }

        private void Btn2DComRobotHelpVisualization_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                "https://www.youtube.com/watch?v=BiAZH42NwaI".OpenAsUrlInBrowser();
            }
            catch (Exception exception)
            {
                TaskDialog.Show("TorbeLor-Arch. Assistant", exception.Message);
            }
        }

        #endregion Visualization

        #region Creation

        private void Btn_SheetsCreation_Apply_Click(object sender, RoutedEventArgs e)
        {
        }

        #endregion Creation

        #endregion TwoDSheetSheetsSelectionsHandlers

        #region Hyperlinks

        /// <summary>
        /// On double-click, opens the rename dialog for the flat's sheet and queues the rename only
        /// if the dialog returns true.
        /// </summary>
        private void Control_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Flat curFlat = (sender as Button)?.DataContext as Flat;

            if (curFlat != null)
            {
                // Collects every sheet instance in the current document. Their names and numbers
                // are passed to the rename dialog with the flat's current sheet number and name.
                List<ViewSheet> sheets = new FilteredElementCollector(ThisApplication.m_CurrentDoc)
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();

                List<string> existingNames = sheets.Select(o => o.Name).ToList();
                List<string> existingNumbers = sheets.Select(o => o.SheetNumber).ToList();

                SheetRenameModel changeData = new SheetRenameModel
                {
                    ExistingSheetNames = existingNames,
                    ExistingSheetNumbers = existingNumbers,
                    SheetNumber = curFlat.Sheet2DNumber,
                    SheetName = curFlat.Sheet2DName
                };
                FormRenameSheet frmSheetRename = new FormRenameSheet(changeData);

                // ShowDialog returns bool?, so both false and null count as cancelled and nothing
                // is queued.
                if (frmSheetRename.ShowDialog() == true)
                {
                    // The rename model, as the dialog left it, and the target sheet are stored
                    // before the command is queued and the event raised.
                    ThisApplication.SheetRenameModel = changeData;
                    ThisApplication.SheetForRenaming =
                        ThisApplication.m_CurrentDoc.GetElement(curFlat.Sheet2DId) as ViewSheet;
                    ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage
                        .RenameExistingSheet);
                    m_exEvent.Raise();
                    frmSheetRename.Close();
                }
            }
        }

        #endregion Hyperlinks

        #region PropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        // This method is called by the Set accessor of each property.
        // The CallerMemberName attribute that is applied to the optional propertyName
        // parameter causes the property name of the caller to be substituted as an argument.
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        #endregion PropertyChanged

        #region Sheet and flat selection

        /// <summary>
        /// The delete and refresh buttons are visible only while at least one flat has SheetChecker
        /// set. An empty list hides them.
        /// </summary>
        private void SelectSheetCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (m_CurrentFlatListInst.Any(x => x.SheetChecker))
            {
                BtnDeleteSheets.Visibility = Visibility.Visible;
                BtnRefreshSheets.Visibility = Visibility.Visible;
            }
            else
            {
                BtnDeleteSheets.Visibility = Visibility.Collapsed;
                BtnRefreshSheets.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The create button is visible only while at least one flat has FlatChecker set.
        /// </summary>
        private void SelectFlatCheckBox_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (m_CurrentFlatListInst.Any(x => x.FlatChecker))
            {
                BtnCreateSheets.Visibility = Visibility.Visible;
            }
            else
            {
                BtnCreateSheets.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Bulk delete: asks for confirmation, then requests deletion for every flat whose sheet is
        /// checked.
        /// </summary>
        private void BtnDeleteSheets_Click(object sender, RoutedEventArgs e)
        {
            DebugManager.MethStart(nameof(Button_DeleteSheet2D_Click));

            if (UserSimpleDialogManager.GetDeleteSheetsConfirmation())
            {
                ThisApplication.TwoDComRequestFlats = m_CurrentFlatListInst.Where(x => x.SheetChecker).ToList();
                ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage
                    .DeleteTwoDcomSheets);
                m_exEvent.Raise();
            }

            DebugManager.MethEnd(nameof(Button_DeleteSheet2D_Click));
        }

        #endregion Sheet and flat selection

        /// <summary>
        /// Requests a refresh for every sheet-checked flat, with no confirmation step.
        /// </summary>
        private void BtnRefreshSheets_Click(object sender, RoutedEventArgs e)
        {
            ThisApplication.TwoDComRequestFlats = m_CurrentFlatListInst.Where(x => x.SheetChecker).ToList();
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage
                .RefreshTwoDComSheetDetailViews);
            m_exEvent.Raise();
        }

        private void BtnMoveToCreateSheets_Click(object sender, RoutedEventArgs e)
        {
            TabsControl.SelectedIndex = 1;
        }

        /// <summary>
        /// Queues creation for every flat-checked flat, then switches to the first tab without
        /// waiting for the event to run.
        /// </summary>
        private void BtnCreateSheets_Click(object sender, RoutedEventArgs e)
        {
            DebugManager.MethStart("Btn_Sheets_Apply_Click");
            ThisApplication.TwoDComRequestFlats = m_CurrentFlatListInst.Where(x => x.FlatChecker).ToList();

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage
                .CreateTwoDcomSheets);
            m_exEvent.Raise();
            TabsControl.SelectedIndex = 0;

            DebugManager.MethEnd("Btn_Sheets_Apply_Click");
        }
    }
}
