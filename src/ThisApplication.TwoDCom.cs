using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using UpdatingType = DorbeRix.APIUpdatingCommands.UpdatingTypeFromMainPage;

namespace DorbeRix
{
    /// <summary>
    /// The 2D com sales sheets: made, refreshed, deleted, renamed and activated for the flats, and
    /// the requests of the 2D com list window carried out in the model.
    /// </summary>
    public partial class ThisApplication
    {
        /// <summary>
        /// Makes the flat's sales sheet from the base sample sheet, named with the sheet prefixes
        /// (those of the settings window of this session, else the stored 2D com settings).
        /// Returns the new sheet id.
        /// </summary>
        public static ElementId CreateTwoDComSheets(Document doc, Flat flat)
        {
            if (doc == null || !doc.IsValidObject || flat == null) return ElementId.InvalidElementId;
            var settings = TwoComFamilyUtility.InitAndSetTwoDComSettingModel(doc);
            var namePrefix = CurrentSheet2DComSheetPrefixes?.SheetNamePrefix;
            var numberPrefix = CurrentSheet2DComSheetPrefixes?.SheetNumberPrefix;
            if (string.IsNullOrEmpty(namePrefix)) namePrefix = settings?.DefaultPreNameTxB ?? "";
            if (string.IsNullOrEmpty(numberPrefix)) numberPrefix = settings?.DefaultPreNumberTxB ?? "";
            return BaseTwoDComSheet(doc).CreateSheetForFlat(flat, namePrefix, numberPrefix);
        }

        /// <summary>Rebuilds the plans of the flat's existing sales sheet; returns the sheet id.</summary>
        public static ElementId RefreshTwoDComSheetViews(Flat flat)
        {
            if (flat?.FlatDoc == null || !flat.FlatDoc.IsValidObject) return ElementId.InvalidElementId;
            return BaseTwoDComSheet(flat.FlatDoc).RefreshSheetViews(flat);
        }

        /// <summary>
        /// Activates the sheet chosen in the 2D com list. The SetActiveSheet request that the list
        /// queues before this direct call is consumed here, so no later raise replays it.
        /// </summary>
        public static void SetActiveSheet(Document doc)
        {
            CurrentUpdatingList?.RemoveAll(x => x == UpdatingType.SetActiveSheet);
            if (doc == null || !doc.IsValidObject) return;
            if (doc.GetElement(m_SheetIdForActivating) is View sheet) new UIDocument(doc).ActiveView = sheet;
        }

        /// <summary>The base sample sheet of the document, found or made when the one in memory belongs to another document.</summary>
        private static SheetTwoDcom BaseTwoDComSheet(Document doc)
        {
            if (m_currentBaseTwoDcomSheet?.GetCurrent2DbaseSheet?.Document == doc) return m_currentBaseTwoDcomSheet;
            m_currentBaseTwoDcomSheet = new SheetTwoDcom(doc, CurrentFlatListInst?.Where(x => x.FlatDoc == doc).ToList(),
                false, SheetTwoDcom.DefaultBaseSheetName);
            m_currentBaseTwoDcomSheet.InitBaseSheet();
            return m_currentBaseTwoDcomSheet;
        }

        /// <summary>The flats that the next request of the 2D com list window acts on: its ticked rows, or the row of a row button.</summary>
        public static List<Flat> TwoDComRequestFlats = new List<Flat>();

        /// <summary>The document's flats named in TwoDComRequestFlats: a model change rebuilds the flats while the window keeps its rows.</summary>
        private static List<Flat> TickedFlats(Document doc)
        {
            return CurrentFlatListInst?.Where(x => x.FlatDoc == doc && TwoDComRequestFlats.Any(t => t.FlatName == x.FlatName)).ToList()
                   ?? new List<Flat>();
        }

        /// <summary>The 2D com requests of the dispatcher, each one followed by a refresh of the 2D com list.</summary>
        public static void DispatchTwoDComRequest(UpdatingType request, Document doc)
        {
            RunTwoDComRequest(request, doc);
            RefreshTwoDComWindow();
        }

        /// <summary>Carries out the 2D com request in the model, each change in its own transaction (no window named here).</summary>
        public static void RunTwoDComRequest(UpdatingType request, Document doc)
        {
            if (doc == null || !doc.IsValidObject) return;
            switch (request)
            {
                case UpdatingType.CreateTwoDcomSheets:
                    foreach (var flat in TickedFlats(doc))
                    {
                        SheetTwoDcom.Delete2DComSheetForFlat(flat);
                        CreateTwoDComSheets(doc, flat);
                    }
                    break;
                case UpdatingType.DeleteTwoDcomSheets:
                    TickedFlats(doc).ForEach(SheetTwoDcom.Delete2DComSheetForFlat);
                    break;
                case UpdatingType.RefreshTwoDComSheetDetailViews:
                    TickedFlats(doc).ForEach(x => RefreshTwoDComSheetViews(x));
                    break;
                case UpdatingType.RenameExistingSheet:
                    RenameSheetForRenaming(doc);
                    break;
            }
        }

        private static void RefreshTwoDComWindow() => m_frmTwoDcomInst?.RefreshingSheetsTab();

        /// <summary>Rooms changed while the 2D com list is open: its "apply changes" button is enabled.</summary>
        private static void ShowRoomsChangedInTwoDComWindow() => m_frmTwoDcomInst?.SetRedColorForRoomsChangesApply();

        private static void RenameSheetForRenaming(Document doc)
        {
            if (SheetForRenaming == null || !SheetForRenaming.IsValidObject || SheetRenameModel == null) return;
            using (var t = new Transaction(doc))
            {
                t.Start("tRename2DComSheet");
                if (!string.IsNullOrEmpty(SheetRenameModel.SheetNumber)) SheetForRenaming.SheetNumber = SheetRenameModel.SheetNumber;
                if (!string.IsNullOrEmpty(SheetRenameModel.SheetName)) SheetForRenaming.Name = SheetRenameModel.SheetName;
                t.Commit();
            }
        }
    }
}
