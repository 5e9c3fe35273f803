/*
 * Code-behind for a dockable WPF page in Revit. It lists flats and other zones with their
 * surfaces, shows the rooms and surface totals of one chosen flat, and lets the user highlight
 * rooms, move rooms out of a flat, change the habitable status of a room and create views. The
 * handlers never touch the model directly. Each one sets shared static fields on ThisApplication
 * (current flat, room ids, habitable request), adds a command to
 * ThisApplication.CurrentUpdatingList and raises m_exEvent, so APIExternalEventHandler does the
 * work. Edits made in the grids are copied into ThisApplication.CurrentFlatListInst and turn the
 * Apply button red. m_WasWarnedSettingsApply then allows one reminder dialog until
 * FullRefreshingMainPage resets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using Level = Autodesk.Revit.DB.Level;


namespace DorbeRix
{
    public partial class MainPage : System.Windows.Controls.Page, IDockablePaneProvider, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by the two bool properties below. The constructor makes the page its own
        /// DataContext, so XAML bindings listen to this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the name of the calling property, so setters call this
            // with no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        /// <summary>
        /// Lower bounds for FlatProperties, enforced in FlatProperties_SizeChanged.
        /// </summary>
        private const Int32 min_Height = 200;
        private const Int32 min_Width = 150;

        /// <summary>
        /// Created once in the constructor from m_handler. Every model operation on this page is
        /// requested by queuing a command and raising this event.
        /// </summary>
        private ExternalEvent m_exEvent;

        private APIExternalEventHandler m_handler = new APIExternalEventHandler();
        /// <summary>
        /// True means no reminder is pending. SetRedColorForAllApplyButtons sets it to false.
        /// Tab_Flat_GotFocus shows one dialog and sets it back to true. FullRefreshingMainPage sets
        /// it to true only when setDefaultWarned is true.
        /// </summary>
        private bool m_WasWarnedSettingsApply = true;

        private bool _recalculateBtnSAsIsActive;

        public bool RecalculateBtnSAsIsActive
        {
            get => _recalculateBtnSAsIsActive;
            set
            {
                // Returning early on an equal value avoids a PropertyChanged notification that
                // would re-evaluate bindings for nothing.
                if (value == _recalculateBtnSAsIsActive) return;
                _recalculateBtnSAsIsActive = value;
                OnPropertyChanged();
            }
        }

        private bool _detailTabSAsIsActive;

        public bool DetailTabSAsIsActive
        {
            get => _detailTabSAsIsActive;
            set
            {
                if (value == _detailTabSAsIsActive) return;
                _detailTabSAsIsActive = value;
                OnPropertyChanged();
            }
        }
        

        /// <summary>
        /// Constructor
        /// </summary>
        public MainPage()
        {
            InitializeComponent();

            DataContext = this;
            
            m_exEvent = ExternalEvent.Create(m_handler);
            
            DataContext = this;
            
            // The initial enabled states are copied from ThisApplication.EnablingManager. Later
            // changes reach the UI only through these property setters.
            RecalculateBtnSAsIsActive = ThisApplication.EnablingManager.RecalculateBtnSAsIsActive;
            DetailTabSAsIsActive = ThisApplication.EnablingManager.DetailTabSAsIsActive;
        }

        public System.Action<Autodesk.Revit.DB.Architecture.Room, string, bool> UpdateHabitableForRoom;


        #region IDockablePaneProvider Implementation

        /// <summary>
        /// The page itself becomes the pane content. It opens as a tab behind the Project Browser.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            data.InitialState = new DockablePaneState();
            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = Autodesk.Revit.UI.DockablePanes.BuiltInDockablePanes.ProjectBrowser;
        }

        #endregion

        #region Control Creation

        /// <summary>
        /// Column styling is positional. DgrFlats and DgrNotFlats leave column 0 alone and style
        /// columns 1 to 8. If the columns are reordered in the XAML, the tooltips and gray
        /// read-only styling land on the wrong columns.
        /// </summary>
        private void DockableDialogs_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            CbCurrentFlatName.ToolTip = "Logement/zone \nselectionné dans la liste";
            BtnHighlightFlat.ToolTip = "Sélectionne toutes les \npièces du logement/zones";
            TxtRooms.ToolTip = "Pièce constituant une surface SHAB ou pas.\nToutes les piéces ayant le même nom ont la même valeurs SHAB\n(peut être modifier dans le paramétrage).";
            BtnApply.ToolTip = "Mise à jour des surfaces.";
            
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[1], "Nom du logement", true, true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[2], "Typlologie", true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[3], "Surface Habitable", true, true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[4], "Surface utile\n(saisie manuelle)", true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[5], "Surface totale", true, true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[6], "Bâtiment", true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[7], "Escalier", true);
            AddToolTipToDataGridColumnHeader(DgrFlats.Columns[8], "Etage", true, true);
            
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[1], "Nom de la zone", true, true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[2], "Typlologie", true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[3], "Autres surfaces", true, true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[4], "Surface utile\n(saisie manuelle)", true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[5], "Surface totale", true, true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[6], "Bâtiment", true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[7], "Escalier", true);
            AddToolTipToDataGridColumnHeader(DgrNotFlats.Columns[8], "Etage", true, true);
            
            AddToolTipToDataGridColumnHeader(DgrFlatRooms.Columns[0], "Nom de la pièce");
            AddToolTipToDataGridColumnHeader(DgrFlatSurfaces.Columns[1], "Surface Habitable");
            AddToolTipToDataGridColumnHeader(DgrFlatSurfaces.Columns[2], "Autres surfaces");
            AddToolTipToDataGridColumnHeader(DgrFlatSurfaces.Columns[3], "\tSurface totale");
            
            AddToolTipToDataGridColumnHeader(DgrExtraFlatInformation.Columns[0], "Bâtiment");
            AddToolTipToDataGridColumnHeader(DgrExtraFlatInformation.Columns[1], "Escalier");
            AddToolTipToDataGridColumnHeader(DgrExtraFlatInformation.Columns[2], "Etage");
            AddToolTipToDataGridColumnHeader(DgrExtraFlatInformation.Columns[3], "Typlologie");
            
            Title = "Surface Assistant";
            
            // Each time the page loads, the flats overview tab is selected again.
            TabFlats.IsSelected = true;
        }
        
        /// <summary>
        /// Builds a new sealed Style for each column, so each header carries its own tooltip text.
        /// With applyToCellAlso, the same text is also put on the cells. cellIsReadOnly only
        /// colours those cells gray.
        /// </summary>
        private void AddToolTipToDataGridColumnHeader(System.Windows.Controls.DataGridColumn dataGridColumn, string toolTip, bool applyToCellAlso = false, bool cellIsReadOnly = false)
        {
            // A null column is skipped without any message.
            if (dataGridColumn == null) return;

            System.Windows.Style headerStyle = new System.Windows.Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new System.Windows.Setter()
            {
                Property = System.Windows.Controls.Control.HorizontalContentAlignmentProperty,
                Value = System.Windows.HorizontalAlignment.Center
            });
            headerStyle.Setters.Add(new System.Windows.Setter()
            {
                Property = System.Windows.FrameworkElement.ToolTipProperty,
                Value = toolTip
            });
            // After Seal the Style can no longer change. Any later change needs a new Style
            // assigned to the column.
            headerStyle.Seal();

            dataGridColumn.HeaderStyle = headerStyle;

            if (applyToCellAlso)
            {
                AddToolTipToDataGridColumn(dataGridColumn, toolTip, cellIsReadOnly); 
            }
        }
        
        private void AddToolTipToDataGridColumn(System.Windows.Controls.DataGridColumn dataGridColumn, string toolTip, bool cellIsReadOnly = false)
        {
            if (dataGridColumn == null) return;
            // Assigning CellStyle replaces any cell style the column had from the XAML.
            System.Windows.Style cellStyle = new System.Windows.Style(typeof(System.Windows.Controls.DataGridCell));
            cellStyle.Setters.Add(new System.Windows.Setter()
            {
                Property = System.Windows.Controls.TextBox.TextAlignmentProperty,
                Value = System.Windows.TextAlignment.Center
            });
            cellStyle.Setters.Add(new System.Windows.Setter()
            {
                Property = System.Windows.FrameworkElement.ToolTipProperty,
                Value = toolTip
            });
            // Only the foreground colour changes here. The column's IsReadOnly setting is left as
            // it is.
            if (cellIsReadOnly)
            {
                cellStyle.Setters.Add(new System.Windows.Setter()
                {
                    Property = System.Windows.Controls.Control.ForegroundProperty,
                    Value = System.Windows.Media.Brushes.DarkGray
                });
            }
            
            cellStyle.Seal();
            dataGridColumn.CellStyle = cellStyle;
        }

        
        /// <summary>
        /// Setting an explicit Height or Width fixes FlatProperties at 200 or 150 from then on;
        /// this does not merely clamp a single resize.
        /// </summary>
        private void FlatProperties_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (e.NewSize.Height < min_Height) FlatProperties.Height = min_Height;
            if (e.NewSize.Width < min_Width) FlatProperties.Width = min_Width;
        }

        /// <summary>
        /// Marks unsaved edits: Apply turns red and a reminder becomes pending for the next
        /// Tab_Flat_GotFocus.
        /// </summary>
        public void SetRedColorForAllApplyButtons()
        {
            BtnApply.Background = System.Windows.Media.Brushes.Red;
            m_WasWarnedSettingsApply = false;
        }

        private void SetDefaultColorForAllApplyButtons()
        {
            // ClearValue falls back to the background from the style or XAML instead of assigning
            // a fixed colour.
            BtnApply.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
        }

        /// <summary>
        /// With updateModel true, a Settings command is queued and the other flags are ignored, so
        /// the button stays red. Otherwise the page refreshes locally: it reloads static data for
        /// ThisApplication.m_CurrentDoc when updateAllData is set and a document exists,
        /// repopulates the tabs when updateAllTabs is set, and resets the Apply colour. For
        /// example, (false, false, false, false) only resets the colour.
        /// </summary>
        public void FullRefreshingMainPage(bool setDefaultWarned = false, bool updateAllData = true, bool updateAllTabs = true, bool updateModel = false)
        {
            if (updateModel)
            {
                ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.Settings);
                m_exEvent.Raise();
            }
            else
            {
                if (updateAllData)
                {
                    if (ThisApplication.m_CurrentDoc != null)
                    {
                        ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(ThisApplication.m_CurrentDoc);
                    }
                }

                if (updateAllTabs)
                {
                    ThisApplication.UpdateMainPageInstWithAllStaticDataThisAppInst();
                }
                
                SetDefaultColorForAllApplyButtons();
                if (setDefaultWarned)
                {
                    m_WasWarnedSettingsApply = true;
                }
            }
        }

        #endregion



        private void BtnSurfaceAssistantHelp_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Any exception from opening the browser is shown in a task dialog instead of escaping
            // the click handler.
            try
            {
                "https://www.youtube.com/watch?v=7Y15ZvcRbNI".OpenAsUrlInBrowser();
            }
            catch (Exception ex)
            {
                TaskDialog.Show("TorbeLor-Arch. Assistant", ex.Message);
            }
        }

        private void Tab_Flat_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // The reminder shows at most once for each round of unsaved edits.
            if (m_WasWarnedSettingsApply) return;

            TaskDialog.Show("Surface Assistant", "Vous n'avez pas enregistré vos modifications.\nCliquer sur 'MAJ Données' avant de continuer.");
            m_WasWarnedSettingsApply = true;
        }

        private void Btn_Sheets_Apply_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Saving all data to extensible storage is queued before the Settings command, so it
            // comes first in CurrentUpdatingList.
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.SaveAllDataToExtStorage);
            m_exEvent.Raise();

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.Settings);
            m_exEvent.Raise();
            
            // setDefaultWarned is false here, so m_WasWarnedSettingsApply keeps whatever value it
            // had.
            FullRefreshingMainPage(false, false, false, false); // The settings are being updated afterwards in the external event, not set in here so no updating
        }

        private void Cb_CurrentFlatName_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A null selection leaves ThisApplication.CurrentFlat unchanged, so the detail grids
            // below show the previously chosen flat again.
            if ((Flat)CbCurrentFlatName.SelectedItem != null)
            {
                ThisApplication.CurrentFlat = (Flat)CbCurrentFlatName.SelectedItem;
            }

            if (ThisApplication.CurrentFlat != null)
            {
                DgrExtraFlatInformation.ItemsSource = ThisApplication.CurrentFlat.FlatExtraDataTable;
                DgrExtraFlatInformation.Items.Refresh();
                
                // The room list is kept in ThisApplication.CurrentFlatRoomDataInst.
                // btn_RoomMoveOut_Click removes rows from that same list.
                ThisApplication.CurrentFlatRoomDataInst = ThisApplication.CurrentFlat.FlatRoomDataTable;
                DgrFlatRooms.ItemsSource = ThisApplication.CurrentFlatRoomDataInst;
                DgrFlatRooms.Items.Refresh();
                
                // Surface totals are computed from the room list, not stored. They are rebuilt
                // whenever that list changes.
                DgrFlatSurfaces.ItemsSource = Flat.FlatSurfacesTable(ThisApplication.CurrentFlatRoomDataInst);
                DgrFlatSurfaces.Items.Refresh();
            }
        }


        private void Btn_Flat_Highlight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            FlatHighlighting_helper(ThisApplication.CurrentFlat);
        }

        /// <summary>
        /// Makes the same request as DgrFlatRooms_OnSelectionChanged for the selected room. It
        /// differs from FlatHighlighting_helper only in that m_RoomIdForHighlighting is set to a
        /// room id instead of null.
        /// </summary>
        private void btn_RoomHighlight_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Flat.FlatRoomData curRoom = (Flat.FlatRoomData)DgrFlatRooms.SelectedItem;
            if (curRoom == null) return;

            ThisApplication.m_RoomIdForHighlighting = curRoom.RoomObj.Id;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.HighlightFlat);
            m_exEvent.Raise();
        }

        /// <summary>
        /// Selecting a room row queues a highlight at once. A null selection, for example after the
        /// list is cleared, queues nothing.
        /// </summary>
        private void DgrFlatRooms_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Flat.FlatRoomData curRoom = (Flat.FlatRoomData)DgrFlatRooms.SelectedItem;
            if (curRoom == null) return;

            ThisApplication.m_RoomIdForHighlighting = curRoom.RoomObj.Id;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.HighlightFlat);
            m_exEvent.Raise();
        }

        private void DeleteRoomFromFlat()
        {
            // Room ids build up in ThisApplication.m_RoomIdForDeletingFromFlat. Nothing is queued
            // when that list is empty.
            if (!ThisApplication.m_RoomIdForDeletingFromFlat.Any()) return;
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.RemoveRoomFromFlat);
            m_exEvent.Raise();
        }

        private void btn_RoomMoveOut_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The model change goes through the external event. The local row is removed right
            // away, so the grids update before the handler runs.
            DebugManager.MethStart("MainPage.btn_RoomMoveOut_Click");

            Flat.FlatRoomData curRoom = (Flat.FlatRoomData)DgrFlatRooms.SelectedItem;
            if (curRoom == null) return;
            DebugManager.VarValue("Get selected in the table room object", "done");

            ThisApplication.m_RoomIdForDeletingFromFlat.Add(curRoom.RoomObj.Id);
            DebugManager.VarValue("Add room to the list for deleting from flat", "done");
            DeleteRoomFromFlat();
            DebugManager.VarValue("Remove a room from the current flat", "done");

            // Rows are matched by comparing RoomObj with ==. SingleOrDefault throws
            // InvalidOperationException if two rows match.
            Flat.FlatRoomData Found = ThisApplication.CurrentFlatRoomDataInst.SingleOrDefault(x => x.RoomObj == curRoom.RoomObj);
            if (Found != null) ThisApplication.CurrentFlatRoomDataInst.Remove(Found);
            DebugManager.VarValue("Delete the current room from CurrentFlatRoomDataInst", "done");
            // When no rooms remain, ItemsSource is set to null so the grid shows empty.
            if (ThisApplication.CurrentFlatRoomDataInst.Count > 0)
            {
                DgrFlatRooms.ItemsSource = ThisApplication.CurrentFlatRoomDataInst;
                DgrFlatRooms.Items.Refresh();
            }
            else
            {
                DgrFlatRooms.ItemsSource = null;
                DgrFlatRooms.Items.Refresh();
            }
            DebugManager.VarValue("Update room table on Detail Tab", "done");

            // A new ItemsSource is assigned with totals recomputed from the shortened room list.
            DgrFlatSurfaces.ItemsSource = Flat.FlatSurfacesTable(ThisApplication.CurrentFlatRoomDataInst);
            DebugManager.VarValue("Update room surface table on Detail Tab", "done");

            DebugManager.VarValue("Set RED color to button 'Apply'", "done");
            DebugManager.MethEnd("MainPage.btn_RoomMoveOut_Click");
        }

        private void btn_RoomCreate2DView_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Nothing is queued when no flat is current.
            if (ThisApplication.CurrentFlat == null) return;

            Flat.FlatSurfaceData curSurface = (Flat.FlatSurfaceData)DgrFlatSurfaces.SelectedItem;
            // The level comes from the selected surface row. With no selection, the flat keeps its
            // previous CurrentLevel, and nothing is queued if it has none.
            if (curSurface != null) ThisApplication.CurrentFlat.SetCurrentLevel(curSurface.HostLevel);
            if (ThisApplication.CurrentFlat.CurrentLevel == null) return;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.CreateDetailView);
            m_exEvent.Raise();
        }

        private void btn_RoomCreate3DView_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Applies the same flat and level rules as the 2D button, but queues CreateThreeDView.
            if (ThisApplication.CurrentFlat == null) return;

            Flat.FlatSurfaceData curSurface = (Flat.FlatSurfaceData)DgrFlatSurfaces.SelectedItem;
            if (curSurface != null) ThisApplication.CurrentFlat.SetCurrentLevel(curSurface.HostLevel);
            if (ThisApplication.CurrentFlat.CurrentLevel == null) return;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.CreateThreeDView);
            m_exEvent.Raise();
        }

        private void Dgr_ExtraFlatInformation_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Copies the first FlatExtraData row of the grid back into the flat chosen in the
            // combo box when the grid loses focus.
            Flat tempFlat = (Flat)CbCurrentFlatName.SelectedItem;
            Flat.FlatExtraData tmpItem = DgrExtraFlatInformation.Items.OfType<Flat.FlatExtraData>().ToList().FirstOrDefault();

            if (tempFlat != null && tmpItem != null)
            {
                tempFlat.Building = tmpItem.Building;
                tempFlat.FlatType = tmpItem.FlatType;
                tempFlat.StairCase = tmpItem.StairCase;
                tempFlat.FlatRPM = tmpItem.FlatRPM;
            }

            // This runs even when the grid had no row, so Apply turns red whenever a flat is
            // chosen.
            UpdateFlatExtraData(tempFlat);
        }

        /// <summary>
        /// Finds the flat by FlatName in CurrentFlatListInst and replaces that entry with tempFlat.
        /// First throws InvalidOperationException if no flat has that name. If several flats share
        /// the name, the first one is replaced. Apply turns red for any non-null flat, even when
        /// nothing changed.
        /// </summary>
        private void UpdateFlatExtraData(Flat tempFlat)
        {
            if (tempFlat != null)
            {
                Flat CurItem =
                  ThisApplication.CurrentFlatListInst.First(i => string.Equals(i.FlatName, tempFlat.FlatName));
                int index = ThisApplication.CurrentFlatListInst.IndexOf(CurItem);
                if (index != -1) ThisApplication.CurrentFlatListInst[index] = tempFlat;

                SetRedColorForAllApplyButtons();
            }
        }

        /// <summary>
        /// Toggles a grid between Visible and Collapsed and swaps the icon: an up arrow while
        /// shown, a down arrow while collapsed. A grid that is Hidden counts as shown and gets
        /// collapsed.
        /// </summary>
        private void Collapse_helper(System.Windows.Controls.DataGrid dg, System.Windows.Controls.Image img)
        {
            if (dg.Visibility == System.Windows.Visibility.Collapsed)
            {
                img.Source = (DorbeRixLibraries.FileUtility.GetImage(DorbeRix.Properties.Resources.up16.GetHbitmap()));
                dg.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                img.Source = (DorbeRixLibraries.FileUtility.GetImage(DorbeRix.Properties.Resources.down16.GetHbitmap()));
                dg.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        
        private void Btn_CollapsTotals_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrTotals, ImgCollapsTotals);
        }

        private void Btn_CollapsTypologie_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrTypologie, ImgCollapsTypologie);
        }

        private void Btn_CollapsFlats_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrFlats, ImgCollapsFlats);
        }

        private void Btn_CollapsNotFlats_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrNotFlats, ImgCollapsNotFlats);
        }

        private void Btn_CollapsEFI_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrExtraFlatInformation, ImgCollapsEfi);
        }

        private void Btn_CollapsFS_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrFlatSurfaces, ImgCollapsFs);
        }

        private void Btn_CollapsFR_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Collapse_helper(DgrFlatRooms, ImgCollapsFr);
        }

        /// <summary>
        /// Moves to the detail tab for the flat selected in the overview. It sets the combo box
        /// text so the combo picks the matching item, and then Cb_CurrentFlatName_SelectionChanged
        /// fills the detail grids.
        /// </summary>
        private void Cli_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Flat selectedFlat = (Flat)DgrFlats.SelectedItem;
            if (selectedFlat == null) return;

            CbCurrentFlatName.Text = selectedFlat.FlatName;
            TabFlat.IsSelected = true;
        }

        /// <summary>
        /// Does the same for the other-zones grid.
        /// </summary>
        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Flat selectedFlat = (Flat)DgrNotFlats.SelectedItem;
            if (selectedFlat == null) return;

            CbCurrentFlatName.Text = selectedFlat.FlatName;
            TabFlat.IsSelected = true;
        }


        /// <summary>
        /// Grid edits change the selected Flat object itself. On lost focus that object is written
        /// back into CurrentFlatListInst and Apply turns red, as long as a row is selected.
        /// </summary>
        private void DgrFlats_OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Flat curFlat = (Flat)DgrFlats.SelectedItem;
            UpdateFlatExtraData(curFlat);
        }

        private void DgrNotFlats_OnLostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            Flat curFlat = (Flat)DgrNotFlats.SelectedItem;
            UpdateFlatExtraData(curFlat);
        }

        /// <summary>
        /// Marks unsaved changes only while the tab at index 1 is selected.
        /// </summary>
        private void DgrFlatsNotFlats_OnLostFocus()
        {
            if (TabsControl.SelectedIndex != 1) return;
            SetRedColorForAllApplyButtons();
        }

        /// <summary>
        /// Selecting an overview row makes that flat current and highlights all of it in the model.
        /// </summary>
        private void DgrFlats_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FlatHighlighting_helper((Flat)DgrFlats.SelectedItem);
        }


        private void FlatHighlighting_helper(Flat curFlat)
        {
            if (curFlat == null) return;
            ThisApplication.CurrentFlat = curFlat;
            // A null room id is what makes the HighlightFlat request cover the whole flat instead
            // of one room.
            ThisApplication.m_RoomIdForHighlighting = null;

            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.HighlightFlat);
            m_exEvent.Raise();
        }

        private void DgrNotFlats_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            FlatHighlighting_helper((Flat)DgrNotFlats.SelectedItem);
        }
        
        private void ShowSuChb_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // IsChecked can be null for a three-state box; null is treated as unchecked. Both
            // surface columns always switch together.
            SuDataGridTextColumn.Visibility = ShowSuChb.IsChecked.HasValue && (bool)ShowSuChb.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            SuNotFlatDataGridTextColumn.Visibility = ShowSuChb.IsChecked.HasValue && (bool)ShowSuChb.IsChecked ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }
        
        private void ShabCheckBox_OnClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Returns early and queues nothing if no room row is selected, the room or flat name
            // is empty, or the sender is not a CheckBox.
            if (!(DgrFlatRooms.SelectedItem is Flat.FlatRoomData currentFlatRoomData)) return;
            
            string roomName = currentFlatRoomData.RoomName;
            if (string.IsNullOrEmpty(roomName)) return;
            
            string flatName = CbCurrentFlatName.Text;
            if (string.IsNullOrEmpty(flatName)) return;

            if (!(sender is System.Windows.Controls.CheckBox cb)) return;
            
            // By the time this handler runs the click has already flipped the checkbox, so
            // IsChecked holds the new habitable value the user asked for.
            UserSimpleDialogManager.UpdateRoomsShabDialogRes dialogRes = UserSimpleDialogManager.UpdateRoomsShabDialog(roomName, flatName);
            switch (dialogRes)
            {
                case UserSimpleDialogManager.UpdateRoomsShabDialogRes.Cancel:
                    // Cancel puts the checkbox back to its state before the click, and nothing is
                    // queued.
                    cb.IsChecked = !cb.IsChecked;
                    return;
                case UserSimpleDialogManager.UpdateRoomsShabDialogRes.CurrentFlat:
                    ThisApplication.UpdateHabitableForRoom = new UpdateHabitableForRoomModel
                        { RoomObj = currentFlatRoomData.RoomObj, FlatName = flatName, IsHabitable = (bool)cb.IsChecked };
                    break;
                case UserSimpleDialogManager.UpdateRoomsShabDialogRes.All:
                    ThisApplication.UpdateHabitableForRoom = new UpdateHabitableForRoomModel
                        { RoomObj = currentFlatRoomData.RoomObj, FlatName = string.Empty, IsHabitable = (bool)cb.IsChecked };
                    break;
            }
            
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.UpdateHabitableForRoom);
            m_exEvent.Raise();
        }

        private void TabsControl_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            
            // SelectionChanged is a routed event that also bubbles up from the DataGrids and the
            // combo box inside the tabs. Checking e.Source means only a tab switch triggers the
            // full refresh.
            if (e.Source is System.Windows.Controls.TabControl)
            {
                ThisApplication.UpdateMainPageInstWithAllStaticDataThisAppInst();
            }
        }
    }
}
