using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Geometry;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries
{
    /// <summary>
    /// The base sample sheet of the 2D com robots ("xx-TorbeLor-Sample-2Dcom-Sheet") and the flats'
    /// sales sheets made from it: each plan placed on the base sheet gives, on the flat's sheet, one
    /// plan per level of the flat cropped to its rooms; every other view (legend, schedule) is placed
    /// again as it is.
    /// </summary>
    public class SheetTwoDcom
    {
        public const string DefaultBaseSheetName = "xx-TorbeLor-Sample-2Dcom-Sheet";
        public const string BaseSheetNumber = "xx-2DCOM-000";
        public const string BasePlanName = "xx-TorbeLor-Sample-2Dcom-Plan";
        public const string TwoDComRobotShortName = "2DCom";
        public const double DefaultCropOffsetInMm = 1000;
        private const double GapBetweenPlansInMm = 20;

        public ElementId m_curBase2DSheetId;

        private Document Document { get; }
        private List<Flat> Flats { get; }
        private string BaseSheetName { get; }
        public AbortHandler AbortHandler { get; }

        public SheetTwoDcom(Document doc, List<Flat> flats, bool withProgress, string baseSheetName)
        {
            Document = doc;
            Flats = flats ?? new List<Flat>();
            BaseSheetName = baseSheetName;
        }

        public ViewSheet GetCurrent2DbaseSheet => Document?.GetElement(m_curBase2DSheetId) as ViewSheet;

        /// <summary>
        /// Finds the base sheet by name, or makes it: a sheet with the TorbeLor title block and one
        /// floor plan of the lowest level that holds a flat.
        /// </summary>
        public void InitBaseSheet()
        {
            if (Document == null || !Document.IsValidObject) return;
            var existing = FindSheet(Document, BaseSheetName);
            if (existing != null)
            {
                m_curBase2DSheetId = existing.Id;
                return;
            }
            // The add-in's title block and plan type (the settings' own defaults) come from the example model when missing, for the new base sheet.
            new SixViewFamilyUtility().EnsureNeededTypesExist(Document, new SettingsModel(), false);
            using (var t = new Transaction(Document))
            {
                t.Start("tCreateBase2DComSheet");
                m_curBase2DSheetId = CreateBaseSheet().Id;
                t.Commit();
            }
        }

        /// <summary>
        /// Puts the base sheet back in its initial state: the current one and the views placed only
        /// on it are deleted and a new one is made. The given view is activated again (the new base
        /// sheet when that view was the old base sheet).
        /// </summary>
        public void DuplicateBaseTwoDcomSheet(ElementId viewIdToReactivate)
        {
            if (Document == null || !Document.IsValidObject) return;
            var oldSheet = GetCurrent2DbaseSheet ?? FindSheet(Document, BaseSheetName);
            var uiDoc = new UIDocument(Document);
            if (oldSheet != null) LeaveSheetIfActive(uiDoc, oldSheet);
            using (var t = new Transaction(Document))
            {
                t.Start("tResetBase2DComSheet");
                if (oldSheet != null) DeleteSheetAndItsOwnViews(Document, oldSheet);
                m_curBase2DSheetId = CreateBaseSheet().Id;
                t.Commit();
            }
            var toActivate = Document.GetElement(viewIdToReactivate) as View ?? GetCurrent2DbaseSheet;
            if (toActivate != null) uiDoc.ActiveView = toActivate;
        }

        /// <summary>
        /// Makes the flat's sales sheet from the base sheet, named with the prefixes and the flat
        /// name, in a transaction of its own. Returns the new sheet id (InvalidElementId when the
        /// flat has no room).
        /// </summary>
        public ElementId CreateSheetForFlat(Flat flat, string sheetNamePrefix, string sheetNumberPrefix)
        {
            var doc = flat?.FlatDoc;
            if (doc == null || !doc.IsValidObject) return ElementId.InvalidElementId;
            var baseSheet = GetCurrent2DbaseSheet;
            if (baseSheet == null || !FlatRooms(flat).Any()) return ElementId.InvalidElementId;
            ElementId sheetId;
            using (var t = new Transaction(doc))
            {
                t.Start("tCreate2DComSheet");
                var sheet = ViewSheet.Create(doc, TitleBlockTypeId(baseSheet));
                sheet.SheetNumber = new SixViewFamilyNamingHelper { Document = doc }.UniqueSheetNumber($"{sheetNumberPrefix}{flat.FlatName}");
                sheet.Name = $"{sheetNamePrefix} {flat.FlatName}".Trim();
                sheet.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName2DCom, flat.FlatName, false);
                sheet.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.RobotShortName,
                    TwoDComRobotShortName, false);
                PlaceFlatViews(baseSheet, sheet, flat);
                sheetId = sheet.Id;
                t.Commit();
            }
            flat.RefreshSheet2DId();
            return sheetId;
        }

        /// <summary>
        /// Rebuilds the flat's plans on its existing sheet from the base sheet (the rooms of the flat
        /// may have changed): the plans placed only on that sheet are deleted and made again.
        /// Returns the sheet id, or InvalidElementId when the flat has no sheet.
        /// </summary>
        public ElementId RefreshSheetViews(Flat flat)
        {
            var doc = flat?.FlatDoc;
            if (doc == null || !doc.IsValidObject) return ElementId.InvalidElementId;
            flat.RefreshSheet2DId();
            if (!(doc.GetElement(flat.Sheet2DId) is ViewSheet sheet)) return ElementId.InvalidElementId;
            var baseSheet = GetCurrent2DbaseSheet;
            if (baseSheet == null) return ElementId.InvalidElementId;
            using (var t = new Transaction(doc))
            {
                t.Start("tRefresh2DComSheetViews");
                var placed = sheet.GetAllPlacedViews().ToList();
                foreach (var id in placed.Where(id => doc.GetElement(id) is ViewPlan && !PlacedOnOtherSheet(doc, id, sheet.Id)))
                    doc.Delete(id);
                foreach (var vp in SheetViewports(doc, sheet)) doc.Delete(vp.Id);
                foreach (var si in SheetScheduleInstances(doc, sheet)) doc.Delete(si.Id);
                PlaceFlatViews(baseSheet, sheet, flat);
                t.Commit();
            }
            return sheet.Id;
        }

        /// <summary>
        /// Deletes the flat's sales sheet and the views placed only on it, in a transaction of its own.
        /// </summary>
        public static void Delete2DComSheetForFlat(Flat flat)
        {
            var doc = flat?.FlatDoc;
            if (doc == null || !doc.IsValidObject) return;
            flat.RefreshSheet2DId();
            if (!(doc.GetElement(flat.Sheet2DId) is ViewSheet sheet)) return;
            LeaveSheetIfActive(new UIDocument(doc), sheet);
            using (var t = new Transaction(doc))
            {
                t.Start("tDelete2DComSheet");
                DeleteSheetAndItsOwnViews(doc, sheet);
                t.Commit();
            }
            flat.RefreshSheet2DId();
        }

        /// <summary>
        /// Revit cannot delete the active view: when the sheet (or a view placed on it) is active, a
        /// plan that is not on the sheet is activated first.
        /// </summary>
        private static void LeaveSheetIfActive(UIDocument uiDoc, ViewSheet sheet)
        {
            var placed = sheet.GetAllPlacedViews();
            var active = uiDoc.ActiveView?.Id;
            if (active != sheet.Id && !placed.Contains(active)) return;
            var other = new FilteredElementCollector(sheet.Document).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
                .FirstOrDefault(x => !x.IsTemplate && !placed.Contains(x.Id));
            if (other != null) uiDoc.ActiveView = other;
        }

        private ViewSheet CreateBaseSheet()
        {
            var doc = Document;
            var settings = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant._2DCOM);
            var titleBlock = SixViewFamilyUtility.FindFamilySymbol(doc, (int)BuiltInCategory.OST_TitleBlocks, settings.TitleBlockItem)
                             ?? TitleBlockSymbols(doc).FirstOrDefault();
            var sheet = ViewSheet.Create(doc, titleBlock?.Id ?? ElementId.InvalidElementId);
            sheet.Name = BaseSheetName;
            sheet.SheetNumber = new SixViewFamilyNamingHelper { Document = doc }.UniqueSheetNumber(BaseSheetNumber);

            var flatLevelIds = Flats.SelectMany(FlatRooms).Select(x => x.LevelId).Distinct().ToList();
            var levels = new FilteredElementCollector(doc).OfClass(typeof(Level)).Cast<Level>()
                .OrderBy(x => x.ProjectElevation).ToList();
            var level = levels.FirstOrDefault(x => flatLevelIds.Contains(x.Id)) ?? levels.FirstOrDefault();
            var planType = ViewUtils.TorbelorViewFamilyType(doc, ViewFamily.FloorPlan);
            if (level == null || planType == null) return sheet;
            var plan = ViewPlan.Create(doc, planType.Id, level.Id);
            ViewUtils.RenameView(plan, BasePlanName);
            Viewport.Create(doc, sheet.Id, plan.Id, SheetCenter(sheet));
            return sheet;
        }

        /// <summary>
        /// Places on the flat's sheet, for each plan of the base sheet, one plan per level of the flat
        /// (same type, template and scale, cropped to the flat's rooms of that level plus the offset
        /// of the geometrical settings), side by side from the base viewport's position; legends and
        /// schedules of the base sheet are placed again at their positions. Needs an open transaction.
        /// </summary>
        private void PlaceFlatViews(ViewSheet baseSheet, ViewSheet sheet, Flat flat)
        {
            var doc = sheet.Document;
            var rooms = FlatRooms(flat);
            var levels = rooms.Select(x => doc.GetElement(x.LevelId) as Level).Where(x => x != null)
                .GroupBy(x => x.Id).Select(x => x.First()).OrderBy(x => x.ProjectElevation).ToList();
            double offset = CropOffsetInFeet(doc);
            foreach (var baseViewport in SheetViewports(doc, baseSheet))
            {
                var baseView = doc.GetElement(baseViewport.ViewId) as View;
                var center = baseViewport.GetBoxCenter();
                if (!(baseView is ViewPlan basePlan))
                {
                    if (baseView != null && Viewport.CanAddViewToSheet(doc, sheet.Id, baseView.Id))
                        Viewport.Create(doc, sheet.Id, baseView.Id, center);
                    continue;
                }
                double sheetX = center.X;
                foreach (var level in levels)
                {
                    var box = gUtil.RoomsBox(rooms.Where(x => x.LevelId == level.Id), offset);
                    if (box == null) continue;
                    var plan = ViewPlan.Create(doc, basePlan.GetTypeId(), level.Id);
                    plan.ViewTemplateId = basePlan.ViewTemplateId;
                    if (plan.ViewTemplateId == ElementId.InvalidElementId) plan.Scale = basePlan.Scale;
                    plan.CropBox = box;
                    plan.CropBoxActive = true;
                    plan.CropBoxVisible = false;
                    ViewUtils.RenameView(plan, $"{sheet.SheetNumber} - {level.Name}");
                    double width = (box.Max.X - box.Min.X) / Math.Max(1, plan.Scale);
                    Viewport.Create(doc, sheet.Id, plan.Id, new XYZ(sheetX, center.Y, 0));
                    sheetX += width + gUtil.ConvertMillimetresToFeet(GapBetweenPlansInMm);
                }
            }
            foreach (var baseSchedule in SheetScheduleInstances(doc, baseSheet))
                ScheduleSheetInstance.Create(doc, sheet.Id, baseSchedule.ScheduleId, baseSchedule.Point);
        }

        private static double CropOffsetInFeet(Document doc)
        {
            var stored = new GeometricalSettings(doc).Read(GeometricalSettingsKeys.Plan_scale);
            double mm = double.TryParse(stored.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var value) && value > 0 ? value : DefaultCropOffsetInMm;
            return gUtil.ConvertMillimetresToFeet(mm);
        }

        private static List<Room> FlatRooms(Flat flat)
        {
            if (flat?.FlatDoc == null) return new List<Room>();
            return flat.FlatRoomDataTable.Select(x => x.RoomObj).Where(x => x.IsValidObject).ToList();
        }

        private static void DeleteSheetAndItsOwnViews(Document doc, ViewSheet sheet)
        {
            var ownViews = sheet.GetAllPlacedViews()
                .Where(id => !(doc.GetElement(id) is ViewSchedule) && !PlacedOnOtherSheet(doc, id, sheet.Id)).ToList();
            doc.Delete(sheet.Id);
            foreach (var id in ownViews.Where(id => doc.GetElement(id) != null)) doc.Delete(id);
        }

        private static bool PlacedOnOtherSheet(Document doc, ElementId viewId, ElementId sheetId)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>()
                .Any(x => x.ViewId == viewId && x.SheetId != sheetId);
        }

        private static List<Viewport> SheetViewports(Document doc, ViewSheet sheet)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(Viewport)).Cast<Viewport>()
                .Where(x => x.SheetId == sheet.Id).ToList();
        }

        private static List<ScheduleSheetInstance> SheetScheduleInstances(Document doc, ViewSheet sheet)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>()
                .Where(x => x.OwnerViewId == sheet.Id).ToList();
        }

        private static IEnumerable<FamilySymbol> TitleBlockSymbols(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .Where(x => x.Category?.Id.Value == (long)BuiltInCategory.OST_TitleBlocks);
        }

        private static ElementId TitleBlockTypeId(ViewSheet sheet)
        {
            return ViewUtils.TitleBlockOn(sheet)?.GetTypeId() ?? ElementId.InvalidElementId;
        }

        private static XYZ SheetCenter(ViewSheet sheet)
        {
            var box = ViewUtils.TitleBlockOn(sheet)?.get_BoundingBox(sheet);
            return box == null ? new XYZ(0.7, 0.5, 0) : (box.Min + box.Max) / 2;
        }

        private static ViewSheet FindSheet(Document doc, string name)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
                .FirstOrDefault(x => x.Name == name);
        }
    }
}
