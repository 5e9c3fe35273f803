using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Forms;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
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
                    var newId = UploadFlatSurfaceTable(doc);
                    if (newId != null) StatisticManager.UseSAn++;
                    ShowFlatSurfaceTablesAgain(newId);
                    break;
            }
        }

        /// <summary>
        /// Sends the flats of the document (and its loaded links) to a new FS table on the server and lists it
        /// in m_FlatSurfaceTables as "date;flat count;habitable area". The new id, or null.
        /// </summary>
        public static string UploadFlatSurfaceTable(Document doc)
        {
            var json = FsTableDataExporter.GetJsonFsTableData(doc);
            if (json.Length <= 2)
            {
                TaskDialog.Show("Tableau des surfaces", "Le document ne contient aucun logement avec une surface habitable : aucun tableau n'est créé.");
                return null;
            }
            var reply = TorbeLorServerConnector.GetObjFromString(
                TorbeLorServerConnector.GetGuiDgSprSheetFs(json, "", doc.Title + " - Surfaces"));
            if (reply == null) return null;
            m_FlatSurfaceTables[reply.Guid] = FlatSurfacesTableModel.TableDescription(doc, DateTime.Now);
            return reply.Guid;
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
            if (m_FSContainerForm != null)
            {
                if (m_FSContainerForm.IsVisible) return;
                try
                {
                    m_FSContainerForm.ShowDialog();
                    return;
                }
                catch (InvalidOperationException)
                {
                    m_FSContainerForm = null; // closed by the user meanwhile
                }
            }
            if (!string.IsNullOrEmpty(newId)) new frmFlatSurfaceTables(newId).ShowDialog();
        }
    }
}
