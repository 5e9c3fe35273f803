/*
 * A WPF user control, hosted in a ContainerForWPFform window inside Revit, shows the stored
 * flat-surface tables and a grid for ordering rooms. It does not change the Revit model directly.
 * Its handlers add a command to ThisApplication.CurrentUpdatingList, raise the one ExternalEvent
 * created in the constructor, and usually hide the container window. The tables grid is rebuilt
 * from FlatSurfacesTable.GetFSListTable after each change to the stored tables. Room reordering
 * rewrites the shared ThisApplication.CurrentRoomsTableInst and turns the apply button red until
 * Btn_Apply_Settings_Click clears it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using Binding = System.Windows.Data.Binding;

namespace DorbeRix
{
    /// <summary>
    /// Interaction logic for frmFSTables.xaml
    /// </summary>
    public partial class frmFSTables : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// External Event
        /// </summary>
        private ExternalEvent m_exEvent;

        /// <summary>
        /// External Event Handler
        /// </summary>
        private APIExternalEventHandler m_handler = new APIExternalEventHandler();

        /// <summary>
        /// Set once by the constructor; when true, the Loaded handler starts the sheet upload
        /// straight away.
        /// </summary>
        private bool _createSheet;

        public frmFSTables(bool createNewSheet = false)
        {
            this.InitializeComponent();
            // The same event and handler pair serves every Raise call in this control for as long
            // as the control exists.
            m_exEvent = ExternalEvent.Create(m_handler);
            _createSheet = createNewSheet;
        }

        private void DockableDialogs_Loaded(object sender, RoutedEventArgs e)
        {
            ImgSurfaceAnalyst.Source = FileUtility.GetImage(Properties.Resources.Help_Icon_32.GetHbitmap());
            ImgSurfaceAnalyst1.Source = FileUtility.GetImage(Properties.Resources.Help_Icon_32.GetHbitmap());
            BtRoomOrderUp.ToolTip = "Déplace vers le haut l'affichage de la pièce \n selectionnée dans les tableaux.";
            BtRoomOrderDown.ToolTip = "Déplace vers le bas l'affichage de la pièce \n selectionnée dans les tableaux.";

            // The tables grid is filled first; the room grid below can stop early, and this grid
            // must be filled either way.
            DgrFlatSurfacesTable.ItemsSource = FlatSurfacesTable.GetFSListTable();
            DgrFlatSurfacesTable.Items.Refresh();

            // CreateSheet runs only after the tables grid is filled, because it hands
            // DgrFlatSurfacesTable to the handler, and before the room grid, which may stay empty.
            if (_createSheet)
            {
                CreateSheet();
            }

            // prepare sorting table of rooms    
            List<Flat> listFlats = new List<Flat>();
            // Only flats with a positive habitable surface take part; with none of them the room
            // grid stays empty.
            if(ThisApplication.CurrentFlatListInst != null)
                listFlats = ThisApplication.CurrentFlatListInst.Where(a => a.HabSurfDouble > 0).ToList();     
            // With no flat that has a positive habitable surface, the room grid is left untouched.
            if (listFlats.Count == 0)
                return;
           
            List<OrderedClassifiedRoomsModel> rTable = ThisApplication.CurrentRoomsTableInst;
            if (rTable.Count == 0)
                return;
            
            List<OrderedClassifiedRoomsModel> RoomTable = new List<OrderedClassifiedRoomsModel>();
            // A room from the shared table is kept only if some listed flat has a room with an
            // equal RoomName. The break stops a room from being added twice when several flats
            // contain it. For example, with rooms Kitchen and Attic and flats that list only
            // Kitchen, the grid shows Kitchen alone. The grid order follows the shared table.
            foreach(var curRoom in rTable)
            {               
                foreach(var fl in listFlats)
                {
                    // String.Equals here is an ordinal, case-sensitive comparison, so "kitchen"
                    // does not match "Kitchen".
                    if(fl.FlatRoomDataTable.Where(a=>a.RoomName.Equals(curRoom.Name)).ToList().Count > 0)
                    {
                        RoomTable.Add(curRoom);
                        break;
                    }
                }
            }
            if (RoomTable.Count == 0) 
                return;
            
            // end prepare sorting Room table
            
            DgRooms.ItemsSource = RoomTable;
            DgRooms.Items.Refresh();
        }

        private void BtnSurfaceAnalystHelp_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                "https://www.youtube.com/watch?v=6nganKgO4B0".OpenAsUrlInBrowser();
            }
            catch (Exception exception)
            {
                TaskDialog.Show(@"TorbeLor-Arch. Assistant", exception.Message);
            }
        }

        private void Bt_RoomOrderUp_Click(object sender, RoutedEventArgs e)
        {
            OrderedClassifiedRoomsModel selectedRoom = (OrderedClassifiedRoomsModel)DgRooms.SelectedItem;
            if (selectedRoom == null)
                return;
           
            ((ContainerForWPFform)Parent).Hide();// Hide main window while processing..

            // The reordered list replaces the shared table; the grid keeps only the rooms it
            // showed, in their new order.
            var shownRooms = DgRooms.ItemsSource.Cast<OrderedClassifiedRoomsModel>().ToList();
            // Upward move: ChangeRoomsOrder is called without the flag that the down handler
            // passes as true.
            ThisApplication.CurrentRoomsTableInst =  OrderedClassifiedRoomsModel.ChangeRoomsOrder(ThisApplication.CurrentRoomsTableInst, selectedRoom); 
            // Where over the new shared order keeps only rooms the grid showed before, so the
            // filter from the Loaded handler survives the move.
            DgRooms.ItemsSource = ThisApplication.CurrentRoomsTableInst.Where(shownRooms.Contains).ToList();
            DgRooms.Items.Refresh();
            // The red background marks an order that has not been applied yet;
            // Btn_Apply_Settings_Click resets it. The container is then reopened modally.
            BtnApplySettings.Background = Brushes.Red; 
            ((ContainerForWPFform)Parent).ShowDialog();
        }  

        private void Bt_RoomOrderDown_Click(object sender, RoutedEventArgs e)
        {
            OrderedClassifiedRoomsModel selectedRoom = (OrderedClassifiedRoomsModel)DgRooms.SelectedItem;
            if (selectedRoom == null)
                return;

            ((ContainerForWPFform)Parent).Hide(); // Hide main window while processing..
            
            var shownRooms = DgRooms.ItemsSource.Cast<OrderedClassifiedRoomsModel>().ToList();
            // Passing true makes this the downward counterpart of Bt_RoomOrderUp_Click; the rest
            // of the steps are the same.
            ThisApplication.CurrentRoomsTableInst = OrderedClassifiedRoomsModel.ChangeRoomsOrder(ThisApplication.CurrentRoomsTableInst, selectedRoom, true);
            DgRooms.ItemsSource = ThisApplication.CurrentRoomsTableInst.Where(shownRooms.Contains).ToList();
            DgRooms.Items.Refresh();
            BtnApplySettings.Background = Brushes.Red; 
            ((ContainerForWPFform)Parent).ShowDialog();
        }        
        
        private void Btn_Apply_Settings_Click(object sender, RoutedEventArgs e)
        {
            // Queues the Settings command before raising, so the command is already in the list
            // when the external event runs.
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.Settings);
            m_exEvent.Raise();
            
            // ClearValue drops the red local value, so the button falls back to its styled
            // background.
            BtnApplySettings.ClearValue(System.Windows.Controls.Control.BackgroundProperty);
            
            // Publishing the container in ThisApplication lets code outside this control reach the
            // window it hides.
            ThisApplication.m_FSContainerForm = (ContainerForWPFform)this.Parent;          
            ((ContainerForWPFform)this.Parent).Hide();
        }

        private void gSprSheetOpen_Click(object sender, RoutedEventArgs e)
        {
            var dataPool = (FlatSurfacesTable)DgrFlatSurfacesTable.SelectedItem;
            if (dataPool == null)
                return;
            
            // A table with a null or empty GuidFS is not opened.
            if(dataPool.GuidFS != null && dataPool.GuidFS.Length > 0 )
            {                
                dataPool.GuidFS.OpenAsSpreadSheetInBrowser();
            }  
        }

        private void gSprSheetRemove_Click(object sender, RoutedEventArgs e)
        {
            var dataPool = (FlatSurfacesTable)DgrFlatSurfacesTable.SelectedItem;
            if (dataPool == null)
                return;
            if (dataPool.GuidFS == null)
                return;

            if (dataPool.GuidFS.Length == 0)
                return;

            // Only a GUID present in m_FlatSurfaceTables is removed, and only then is the grid
            // rebuilt; an unknown GUID changes nothing.
            if (ThisApplication.m_FlatSurfaceTables.ContainsKey(dataPool.GuidFS))
            {   
                ThisApplication.m_FlatSurfaceTables.Remove(dataPool.GuidFS);
                DgrFlatSurfacesTable.ItemsSource = FlatSurfacesTable.GetFSListTable();
                DgrFlatSurfacesTable.Items.Refresh();                
            }
        }

        private void btn_UploadFSdata_Click(object sender, RoutedEventArgs e)
        {
            DebugManager.MethStart("btn_UploadFSdata_Click");                
            
            CreateSheet();
            
            DebugManager.MethEnd("btn_UploadFSdata_Click");
        }

        /// <summary>
        /// Shared by the upload button and by the Loaded handler when _createSheet is true. It
        /// queues the upload command, switches to the tables tab, publishes the container and grid
        /// through ThisApplication, and hides the window.
        /// </summary>
        private void CreateSheet()
        {
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.UploadDataForFSTable);
            m_exEvent.Raise();

            TabFlatsSurfaceTable.IsSelected = true;
            
            ThisApplication.m_FSContainerForm = (ContainerForWPFform)this.Parent;
            // The grid reference is stored so that code run from the external event can reach this
            // grid.
            ThisApplication.m_dgr_FlatSurfacesTable = DgrFlatSurfacesTable;
            
            ((ContainerForWPFform)this.Parent).Hide();
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            ((ContainerForWPFform)this.Parent).Close();
        }

        private void Dgr_FlatSurfacesTable_RowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            // Reads the grid's selected item rather than the row in the event arguments.
            var dataPool = (FlatSurfacesTable)DgrFlatSurfacesTable.SelectedItem;
            if (dataPool == null) return;
            
            // Passes the GUID and the Approved value to
            // UpdaterDataFlatSurfaceTablesAgreedDateCells, then rebuilds the grid from the stored
            // tables.
            FlatSurfacesTable.UpdaterDataFlatSurfaceTablesAgreedDateCells(dataPool.GuidFS, dataPool.Approved);
            DgrFlatSurfacesTable.ItemsSource = FlatSurfacesTable.GetFSListTable();
            DgrFlatSurfacesTable.Items.Refresh();
        }

        private void GSprSheetRemove_Click_1(object sender, RoutedEventArgs e)
        {
            var dataPool = (FlatSurfacesTable)DgrFlatSurfacesTable.SelectedItem;
            if (dataPool == null) 
                return;

            // Calls the same updater as row editing, with false for the approved value and true as
            // the third argument, then rebuilds the grid before the email is prepared.
            FlatSurfacesTable.UpdaterDataFlatSurfaceTablesAgreedDateCells(dataPool.GuidFS,false, true);
            DgrFlatSurfacesTable.ItemsSource = FlatSurfacesTable.GetFSListTable();
            DgrFlatSurfacesTable.Items.Refresh();


            // %0D%0A is a URL-encoded carriage return and line feed, giving a line break in the
            // mail body. The link is SpreadSheetBaseUrl followed by the table's GuidFS.
            string spreadsheetLink = "Please, find the last version of the FS table under this link:%0D%0A " + TorbeLorServerConnector.SpreadSheetBaseUrl + dataPool.GuidFS;
            Utility.StatisticManager statManager = new Utility.StatisticManager(ThisApplication.m_CurrentDoc);
            EmailExtraDataModel extraData = statManager.InitEmailExtraData();
            TorbeLorServerConnector.CallEmailClient(extraData, "The last version of the FS table for ", "", spreadsheetLink, false);                        
        }

        private void FlatProperties_Unloaded(object sender, RoutedEventArgs e)
        {            
            // Each time the control unloads, the UpdateExtStorage command is queued and the event
            // raised, whichever button closed or hid the window.
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.UpdateExtStorage);
            m_exEvent.Raise();            
        }
    }
}
