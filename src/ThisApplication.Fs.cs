using System;
using Autodesk.Revit.DB;
using DorbeRix.Forms;
using DorbeRix.TopLevelCommands.AnalystRobots.FsAnalystFamily;
using DorbeRixLibraries.Models;
using UpdatingType = DorbeRix.APIUpdatingCommands.UpdatingTypeFromMainPage;

namespace DorbeRix
{
    /// <summary>The requests of the FS tables window carried out: a new table uploaded, the table list stored.</summary>
    public partial class ThisApplication
    {
        public static void DispatchFsRequest(UpdatingType request, Document doc)
        {
            switch (request)
            {
                case UpdatingType.UpdateExtStorage:
                    FlatSurfacesTableModel.SaveTables(doc, m_FlatSurfaceTables);
                    break;
                case UpdatingType.UploadDataForFSTable:
                    var reply = FsAnalystHelper.UploadDataForFAnTableMulti(doc, new SpreadSheetImportGuidModel { ShortName = doc.Title + " - Surfaces" });
                    FlatSurfacesTableModel.UpdateSpreadSheetGuidByItem(doc, null, reply, m_FlatSurfaceTables);
                    if (reply != null) StatisticManager.UseSAn++;
                    ShowFlatSurfaceTablesAgain(reply?.Guid);
                    break;
            }
        }

        /// <summary>
        /// The FS tables grid shows the new list and its hidden window comes back; when that window is gone,
        /// a small window gives the new table's id.
        /// </summary>
        private static void ShowFlatSurfaceTablesAgain(string newId)
        {
            if (m_dgr_FlatSurfacesTable != null)
            {
                m_dgr_FlatSurfacesTable.ItemsSource = FlatSurfacesTable.GetFSListTable();
                m_dgr_FlatSurfacesTable.Items.Refresh();
            }
            if (ShowFsContainerFormAgain()) return;
            if (!string.IsNullOrEmpty(newId)) new frmFlatSurfaceTables(newId).ShowDialog();
        }

        /// <summary>Shows the hidden FS tables window again; false when there is none, or the user closed it meanwhile.</summary>
        private static bool ShowFsContainerFormAgain()
        {
            if (m_FSContainerForm == null) return false;
            if (m_FSContainerForm.IsVisible) return true;
            try
            {
                m_FSContainerForm.ShowDialog();
                return true;
            }
            catch (InvalidOperationException)
            {
                m_FSContainerForm = null; // closed by the user meanwhile
                return false;
            }
        }
    }
}
