/*
 * Helpers that the add-in's UI reads from or writes into ThisApplication's static state.
 * CurrentListsForComboBoxes queries the document for sheet numbers and room text-parameter names.
 * ConditionsCheker gates document-open, view-activation, event and main-page actions on a saved,
 * non-family project with rooms, showing dialogs or hiding the dockable panes along the way.
 * FlatSurfacesTable parses and edits the semicolon-separated rows kept in
 * ThisApplication.m_FlatSurfaceTables, keyed by row GUID. RibbonButtonsRaiser rewrites the
 * m_RibItemsRaised flag string, and InstancesCreated builds a count summary string.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Media.Imaging;

namespace DorbeRix
{
    /// <summary>
    /// Plain holder for one ribbon item: three RibbonItemsNortaRia values and two native icon
    /// handles at 32 and 16 pixels.
    /// </summary>
    public class RibbonItemData
    {
        public DorbeRixLibraries.Constants.RibbonItemsNortaRia Name { get; set; }
        public DorbeRixLibraries.Constants.RibbonItemsNortaRia Tips { get; set; }
        public DorbeRixLibraries.Constants.RibbonItemsNortaRia ShortTips { get; set; }
        public IntPtr Icon32px { get; set; }
        public IntPtr Icon16px { get; set; }
    }

    public class CurrentListsForComboBoxes
    {
        /// <summary>
        /// Returns the sorted sheet numbers of sheets holding a view that matches sheetType: a
        /// floor plan for ETAGE, a 3D view for GROS_OEUVRE. It returns null, not an empty list, for
        /// a null or invalid document, a project with no sheets, or no match.
        /// </summary>
        public static List<string> ListXDSheetEtalonNames(Document doc, DorbeRixLibraries.Constants.SheetType sheetType)
        {
            if (doc == null)
                return null;

            if (!doc.IsValidObject)
                return null;

            var sheets = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Sheets)
                .WhereElementIsNotElementType()
                .Cast<ViewSheet>().ToList();
            if (sheets == null)
                return null;
            if (sheets.Count == 0)
                return null;

            var matchingSheets = new List<ViewSheet>();
            foreach (var vs in sheets.ToList())
            {
                foreach (var viewId in vs.GetAllPlacedViews())
                {
                    var view = doc.GetElement(viewId) as View;
                    if (view == null)
                        continue;
                    switch (sheetType)
                    {
                        case DorbeRixLibraries.Constants.SheetType.ETAGE:
                            // This continue belongs to the inner foreach, not the switch, so the
                            // next placed view on the sheet is tried.
                            if (view.ViewType != ViewType.FloorPlan)
                                continue;
                            matchingSheets.Add(vs);
                            break;
                        case DorbeRixLibraries.Constants.SheetType.GROS_OEUVRE:
                            if (view.ViewType != ViewType.ThreeD)
                                continue;
                            matchingSheets.Add(vs);
                            break;
                    }
                    // Reached after a match has been added, or after the first resolvable view for
                    // a sheetType with no case. Stopping here means each sheet is added at most
                    // once.
                    break;
                }
            }

            if (matchingSheets == null)
                return null;
            if (matchingSheets.Count == 0)
                return null;

            // The sort is on the sheet-number strings, so "A10" comes before "A2".
            return matchingSheets.OrderBy(a => a.SheetNumber).Select(a => a.SheetNumber)
                .ToList();
        }
        /// <summary>
        /// Returns the sorted names of string-typed parameters on the first room found. An empty
        /// list comes back for a null or invalid document or a project with no rooms, but null when
        /// that room has no string parameters.
        /// </summary>
        public static List<string> ListTextRoomParameterNames(Document doc)
        {
            var names = new List<string>();

            if (doc == null)
                return names;

            if (!doc.IsValidObject)
                return names;

            // The as-cast gives null if the first element is not a Room, and the check below
            // treats that the same as having no room.
            var firstRoom = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType()
                .ToElements().FirstOrDefault() as Autodesk.Revit.DB.Architecture.Room;
            if (firstRoom == null)
                return names;

            names = firstRoom.Parameters.Cast<Parameter>()
                .Where(x => x.StorageType == StorageType.String).Select(c => c.Definition.Name)
                .OrderBy(x => x).ToList();
            if (names.Count == 0)
                return null;
            return names;
        }
    }

    /// <summary>
    /// Static checks that read ThisApplication.m_thisUIapp and m_UiContrApp. Several of them show a
    /// dialog or hide panes each time they are read, so evaluating a gate has visible side effects.
    /// </summary>
    public class ConditionsCheker
    {
        #region conditions cheker

        /// <summary>
        /// Hides both panes on every read, then requires a non-family document with at least one
        /// room that has also been saved. The checks short-circuit in this order.
        /// </summary>
        public static bool MayContinueOnDocumentOpened
        {
            get
            {
                HidePages();
                if (IsFamilyDocument) return false;
                if (DocumentHasNoRoom) return false;
                // Because it is checked last, the unsaved-project dialog appears only for a
                // non-family document that has rooms.
                if (!IsPreviouslySavedDocument) return false;
                return true;
            }
        }
        /// <summary>
        /// Unlike the open check, this one does not require a saved document, and it hides the
        /// panes only when it fails.
        /// </summary>
        public static bool MayContinueOnViewActivated
        {
            get
            {
                if (IsFamilyDocument)
                {
                    HidePages();
                    return false;
                }
                if (DocumentHasNoRoom)
                {
                    HidePages();
                    return false;
                }
                return true;
            }
        }
        public static bool MayContinueOnEventExecution
        {
            get
            {
                if (!IsMainPageVisible) return false;
                return true;
            }
        }
        /// <summary>
        /// IsMainPageSetEnabled is always true, so this reduces to a non-family document with
        /// rooms. It hides no panes, but DocumentHasNoRoom can still show its dialog.
        /// </summary>
        public static bool MayShowMainPage
        {
            get
            {
                if (!IsMainPageSetEnabled) return false;
                if (IsFamilyDocument) return false;
                if (DocumentHasNoRoom) return false;
                return true;
            }
        }
        /// <summary>
        /// Errs toward true: a missing UI application, a null document or any exception all count
        /// as a family document, which makes every gate that uses it refuse.
        /// </summary>
        private static bool IsFamilyDocument
        {
            get
            {
                if (ThisApplication.m_thisUIapp == null) return true;
                bool isFamily = false;
                try
                {
                    // A null ActiveUIDocument throws here and lands in the catch, which also gives
                    // true.
                    if ((ThisApplication.m_thisUIapp.ActiveUIDocument.Document == null)) return true;
                    isFamily = ThisApplication.m_thisUIapp.ActiveUIDocument.Document.IsFamilyDocument;
                }
                catch (Exception e1)
                {
                    DorbeRixLibraries.DebugManager.VarValue("e1.Message", e1.Message);
                    isFamily = true;
                }
                DorbeRixLibraries.DebugManager.VarValue("IsFamilyDocument", isFamily.ToString());
                return isFamily;
            }
        }
        /// <summary>
        /// A document with a null or empty PathName counts as unsaved and triggers a dialog. A
        /// missing UI application leaves the path null, so it also gives false and the dialog.
        /// </summary>
        private static bool IsPreviouslySavedDocument
        {
            get
            {
                string pathName = null;
                if (ThisApplication.m_thisUIapp != null)
                {//                              Si on ne commence pas par thisUIapp == null on ne peut pas avoir ActiveUIDocument.Document
                    if (ThisApplication.m_thisUIapp.ActiveUIDocument.Document != null)
                    {
                        pathName = ThisApplication.m_thisUIapp.ActiveUIDocument.Document.PathName;
                    }
                }
                DorbeRixLibraries.DebugManager.VarValue("ConditionsCheker.IsPreviouslySavedDocument",
                    pathName ?? string.Empty);
                if (pathName == null || pathName.Length == 0)
                {
                    TaskDialog.Show("TorbeLor-Arch. Assistant", "Votre Projet doit être sauvegardé \navant de pouvoir activer les bim-i robots.");
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// Counts placed room instances. When there are none, it shows a dialog on every read and
        /// returns true, as it also does for a missing application or document.
        /// </summary>
        private static bool DocumentHasNoRoom
        {
            get
            {
                if (ThisApplication.m_thisUIapp == null) return true;
                var doc = ThisApplication.m_thisUIapp.ActiveUIDocument.Document;
                if (doc == null) return true;
                var rooms = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Rooms)
                    .WhereElementIsNotElementType()
                    .ToElements();
                if (rooms.Count == 0)
                {
                    TaskDialog.Show("Surface Assistant", "Créez une pièce avant \n d'effectuer les paramétrages");
                }
                DorbeRixLibraries.DebugManager.VarValue("DocumentHasNoRoom", (rooms.Count == 0).ToString());
                if (rooms.Count == 0) return true;
                return false;
            }
        }
        public static bool IsMainPageSetEnabled => true;
        #endregion
        #region actions upon opening document quand document non actif condition limitées

        /// <summary>
        /// Hides the main pane (m_dpid) and then the second pane (m_dpSixVListid). It does nothing
        /// when there is no controlled application, and it shows any exception in a dialog instead
        /// of letting it escape.
        /// </summary>
        public static void HidePages()
        {
            try
            {
                if (ThisApplication.m_UiContrApp == null)
                {
                    return;
                }
                var dockablePane = ThisApplication.m_UiContrApp.GetDockablePane(ThisApplication.m_dpid);

                dockablePane?.Hide();
                // The second pane is hidden even when the first one was not found.
                dockablePane = ThisApplication.m_UiContrApp.GetDockablePane(ThisApplication.m_dpSixVListid);
                dockablePane?.Hide();
            }
            catch (Exception e)
            {
                TaskDialog.Show("Surface Assistant", e.Message);
            }
        }
        /// <summary>
        /// Reports whether the main pane is shown, giving false for a missing application, a
        /// missing pane or any exception.
        /// </summary>
        private static bool IsMainPageVisible
        {
            get
            {
                try
                {
                    if (ThisApplication.m_UiContrApp == null) return false;
                    var dockablePane = ThisApplication.m_UiContrApp.GetDockablePane(ThisApplication.m_dpid);
                    if (dockablePane == null) return false;
                    DorbeRixLibraries.DebugManager.VarValue("IsMainPageVisible", dockablePane.IsShown().ToString());
                    return dockablePane.IsShown();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        #endregion
    }
    /// <summary>
    /// One row of ThisApplication.m_FlatSurfaceTables. The dictionary key becomes GuidFS, and the
    /// value's fields 0 to 4 fill DateFScreation, FlatCount, HabSurf, Approved and DateFSSend.
    /// </summary>
    public class FlatSurfacesTable
    {
        private string m_DateFScreation = "";
        private string m_FlatCount = "";
        private string m_HabSurf = "";
        private string m_GuidFS = "";

        private bool m_Approved = false;
        private string m_DateFSSend = "";
        /// <summary>
        /// Leaves every field at its empty default when either argument is null or empty or there
        /// are fewer than three fields. With three or four fields, only the first three are set.
        /// For example, "d;3;55.2;1;s" gives FlatCount "3", HabSurf "55.2", Approved true and
        /// DateFSSend "s".
        /// </summary>
        public FlatSurfacesTable(string descriptionFS, string guidFS)
        {
            if (descriptionFS == null) return;
            if (descriptionFS.Length == 0) return;
            if (guidFS == null) return;
            if (guidFS.Length == 0) return;
            var tableFS = descriptionFS.Split(';').ToList();
            if (tableFS.Count < 3) return;
            m_GuidFS = guidFS;
            m_DateFScreation = tableFS[0];
            m_FlatCount = tableFS[1];
            m_HabSurf = tableFS[2];
            if (tableFS.Count < 5) return;
            // Any value other than exactly "0" counts as approved, including an empty field.
            m_Approved = tableFS[3].Equals("0") ? false : true;
            m_DateFSSend = tableFS[4].Length == 0 ? "" : tableFS[4];
        }
        /// <summary>
        /// Every row returns the same shared images held on ThisApplication.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource RemoveImg
        {
            get
            {
                return ThisApplication.m_GetOutFromFlatImg;
            }
        }

        public System.Windows.Media.Imaging.BitmapSource UploadImg
        {
            get
            {
                return ThisApplication.m_UploadToTorbeLorImg;
            }
        }
        public System.Windows.Media.Imaging.BitmapSource GoogleSprSheetImg
        {
            get
            {
                return ThisApplication.m_OpenGoogleSheetImg;
            }
        }
        /// <summary>
        /// True when the row holds a send date.
        /// </summary>
        public bool DateEnvoiExist
        {
            get
            {
                return m_DateFSSend.Length > 0;
            }
        }
        public string DateFScreation
        {
            get
            {
                return m_DateFScreation;
            }
        }

        public string FlatCount
        {
            get
            {
                return m_FlatCount;
            }
        }

        public string HabSurf
        {
            get
            {
                return m_HabSurf;
            }
        }

        public string GuidFS
        {
            get
            {
                return m_GuidFS;
            }
        }

        public bool Approved
        {
            get
            {
                return m_Approved;
            }
            // Changes only this object; the stored row string is rewritten separately through
            // UpdaterDataFlatSurfaceTablesAgreedDateCells.
            set
            {
                m_Approved = value;
            }
        }

        public string DateFSSend
        {
            get
            {
                return m_DateFSSend;
            }
        }

        /// <summary>
        /// Builds one row per dictionary entry and sorts newest first by the creation text. The
        /// sort compares strings, so it follows date order only when that text is in a sortable
        /// form such as yyyy-MM-dd_HH:mm.
        /// </summary>
        public static List<FlatSurfacesTable> GetFSListTable()
        {
            var tableFSs = new List<FlatSurfacesTable>();
            if (ThisApplication.m_FlatSurfaceTables.Count == 0) return tableFSs;
            foreach (var d in ThisApplication.m_FlatSurfaceTables)
            {
                tableFSs.Add(new FlatSurfacesTable(d.Value, d.Key));
            }
            return tableFSs.OrderByDescending(a => a.DateFScreation).ToList();
        }
        /// <summary>
        /// Rewrites the approved and send-date fields of one stored row in place. With sent false,
        /// field 3 becomes "1" or "0" from agreed, and the send date is cleared when not agreed.
        /// With sent true, only the send date is stamped with the current local time and the
        /// approved field is left as it was.
        /// </summary>
        public static void UpdaterDataFlatSurfaceTablesAgreedDateCells(string rowGUID, bool agreed = false, bool sent = false)
        {
            if (ThisApplication.m_FlatSurfaceTables.Count == 0) return;
            var tables = ThisApplication.m_FlatSurfaceTables;
            if (rowGUID == null) return;
            if (rowGUID.Length == 0) return;
            if (!tables.ContainsKey(rowGUID)) return;
            var databaseCell = tables[rowGUID];
            if (databaseCell == null) return;
            if (databaseCell.Length == 0) return;
            var databaseCells = databaseCell.Split(';').ToList();
            if (databaseCells.Count < 3) return;
            // Rows with only three fields are padded so that indexes 3 and 4 exist. For example,
            // "d;3;55" with agreed true and sent false becomes "d;3;55;1;", and any fields beyond
            // the fifth are kept unchanged.
            if (databaseCells.Count < 4) databaseCells.Add("");
            if (databaseCells.Count < 5) databaseCells.Add("");
            if (!sent)
            {
                databaseCells[3] = agreed ? "1" : "0";
                databaseCells[4] = agreed ? databaseCells[4] : "";
            }
            if (sent)
                databaseCells[4] = DateTime.Now.ToString("yyyy-MM-dd_HH:mm");
            var outDatabaseCell = string.Join(";", databaseCells.ToArray());
            ThisApplication.m_FlatSurfaceTables[rowGUID] = outDatabaseCell;
        }
    }
    public class RibbonButtonsRaiser
    {
        /// <summary>
        /// Resets m_RibItemsRaised to fifteen "0" characters and then sets the character at
        /// buttonNumber to "1"; buttonNumber 2 gives "001000000000000". Valid values are 0 to 14,
        /// since StringBuilder.Remove throws outside the string.
        /// </summary>
        public static void UpdateRibbonFuncs(int buttonNumber = 0)
        {
            ThisApplication.m_RibItemsRaised = "100000000000000".Replace("1", "0");
            var x = ThisApplication.m_RibItemsRaised;
            var sb = new StringBuilder(x);
            sb.Remove(buttonNumber, 1);
            sb.Insert(buttonNumber, "1");
            x = sb.ToString();
            ThisApplication.m_RibItemsRaised = x;
            DorbeRixLibraries.DebugManager.VarValue("ThisApplication.m_RibItemsRaised", ThisApplication.m_RibItemsRaised);
        }
    }
    /// <summary>
    /// Summary string with eight semicolon-terminated fields: field 0 is the number of stored flat
    /// surface tables, field 4 is TotalData.CountTwoDcomSheets for the current flat list, and the
    /// rest are "0". Two tables and five sheets give "2;0;0;0;5;0;0;0;".
    /// </summary>
    public class InstancesCreated
    {
        public string InstancesCreatedStr
        {
            get;
        }
        public InstancesCreated()
        {
            DorbeRixLibraries.Flat.TotalData totalData = new DorbeRixLibraries.Flat.TotalData(ThisApplication.CurrentFlatListInst);
            InstancesCreatedStr = ThisApplication.m_FlatSurfaceTables.Count.ToString() + ";0;0;0;" + totalData.CountTwoDcomSheets.ToString() + ";0;0;0;";
        }
    }
}
