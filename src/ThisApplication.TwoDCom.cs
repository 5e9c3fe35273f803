using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Geometry;
using static DorbeRixLibraries.Constants;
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
            ActivateSheetForActivating(doc);
        }

        private static void ActivateSheetForActivating(Document doc)
        {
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

        private static List<Flat> TickedFlats(Document doc, bool sheetTicks)
        {
            return CurrentFlatListInst?.Where(x => x.FlatDoc == doc && (sheetTicks ? x.SheetChecker : x.FlatChecker)).ToList()
                   ?? new List<Flat>();
        }

        /// <summary>The 2D com requests of the dispatcher, each one followed by a refresh of the 2D com list.</summary>
        public static void DispatchTwoDComRequest(UpdatingType request, Document doc)
        {
            if (RunTwoDComRequest(request, doc)) RefreshTwoDComWindow();
        }

        /// <summary>
        /// Carries out the 2D com request in the model (each change in its own transaction). Returns
        /// whether the sheets or the base sheet may have changed, i.e. the list window needs a refresh.
        /// </summary>
        public static bool RunTwoDComRequest(UpdatingType request, Document doc)
        {
            if (doc == null || !doc.IsValidObject) return false;
            switch (request)
            {
                case UpdatingType.SetActiveSheet:
                    ActivateSheetForActivating(doc);
                    break;
                case UpdatingType.CreateTwoDcomSheets:
                    foreach (var flat in TickedFlats(doc, false))
                    {
                        SheetTwoDcom.Delete2DComSheetForFlat(flat);
                        CreateTwoDComSheets(doc, flat);
                    }
                    break;
                case UpdatingType.DeleteTwoDcomSheets:
                    TickedFlats(doc, true).ForEach(SheetTwoDcom.Delete2DComSheetForFlat);
                    break;
                case UpdatingType.RefreshTwoDComSheetDetailViews:
                    TickedFlats(doc, true).ForEach(x => RefreshTwoDComSheetViews(x));
                    break;
                case UpdatingType.RenameExistingSheet:
                    RenameSheetForRenaming(doc);
                    break;
                case UpdatingType.InitTwoDComSheetCommand:
                    BaseTwoDComSheet(doc);
                    break;
                case UpdatingType.RefreshBaseTwoDcomSheets:
                case UpdatingType.DuplicateBaseTwoDcomSheet:
                    BaseTwoDComSheet(doc).DuplicateBaseTwoDcomSheet(m_SheetIdForActivating ?? doc.ActiveView?.Id);
                    break;
                case UpdatingType.RefreshBaseExtStorWithGeomSet:
                    WritePlanOffset(doc);
                    break;
                case UpdatingType.SetInitialLocViewScaleValue:
                    if (string.IsNullOrEmpty(new GeometricalSettings(doc).Read(GeometricalSettingsKeys.Plan_scale)))
                        WritePlanOffset(doc);
                    break;
                case UpdatingType.OpenTemplateViewDialogWindow:
                    m_thisUIapp?.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.ManageViewTemplates));
                    return false;
                case UpdatingType.OpenTypePropertiesDialogWindow:
                    m_thisUIapp?.PostCommand(RevitCommandId.LookupPostableCommandId(PostableCommand.TypeProperties));
                    return false;
                case UpdatingType.OpenFamilyEditorWindow:
                    OpenTwoDComTagFamilyInEditor(doc);
                    return false;
            }
            return true;
        }

        private static void RefreshTwoDComWindow()
        {
            m_frmTwoDcomInst?.RefreshingSheetsTab();
        }

        /// <summary>The margin of the settings (cm) stored in mm under Plan_scale, as the settings window does.</summary>
        private static void WritePlanOffset(Document doc)
        {
            var settings = TwoComFamilyUtility.InitAndSetTwoDComSettingModel(doc);
            if (settings == null) return;
            new GeometricalSettings(doc).WriteWithTransaction(
                (settings.PlanOffsetValueTxB * 10).ToString(CultureInfo.InvariantCulture), GeometricalSettingsKeys.Plan_scale);
        }

        /// <summary>Opens the family of the 2D com room tag (as the settings name it) in the family editor.</summary>
        private static void OpenTwoDComTagFamilyInEditor(Document doc)
        {
            var tagTypeName = TwoComFamilyUtility.InitAndSetTwoDComSettingModel(doc)?.DescriptionTagsItem;
            var tagType = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_RoomTags)
                .Cast<FamilySymbol>().FirstOrDefault(x => x.Name == tagTypeName);
            if (tagType?.Family == null || m_thisUIapp == null) return;
            var familyDoc = doc.EditFamily(tagType.Family);
            var path = Path.Combine(Path.GetTempPath(), tagType.Family.Name + ".rfa");
            familyDoc.SaveAs(path, new SaveAsOptions { OverwriteExistingFile = true });
            familyDoc.Close(false);
            m_thisUIapp.OpenAndActivateDocument(path);
        }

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
