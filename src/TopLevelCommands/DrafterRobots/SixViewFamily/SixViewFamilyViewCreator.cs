/*
 * Builds, for one picked element or picked box, a set of Revit views and a sheet holding them, all
 * inside the constructor call. MainConstructorHelper runs the steps in order: CreateAllViews, then
 * shared parameters, tags and marking-view overrides, then a hook outside any transaction, then
 * placement on the sheet. Each step runs in its own transaction inside one transaction group, so
 * on success they merge into one undo entry. The view lists are the state the steps share:
 * creation fills them and every later step reads them. Subclasses change the result by overriding
 * the virtual steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using ViewType = Autodesk.Revit.DB.ViewType;

// the tests build the WSRC creator (internal) the way the picker does
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DorbeRix.Tests")]

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    /// <summary>
    /// Builds the six-view sheet of a picked element (or of a drawn rectangle): plans, elevations,
    /// sections, 3D view, localisation and marking plans, schedules filtered to the type, tags,
    /// all placed on one sheet. The WSRC and 2D com creators reuse and override the steps.
    /// </summary>
    public partial class SixViewFamilyViewCreator
    {
        /// <summary>
        /// Spacing between stacked views and between columns on the sheet, in millimetres; it is
        /// converted to feet, the Revit internal unit, where it is used.
        /// </summary>
        private const double SheetGapMm = 10;

        #region Properties
        protected Document CurrentDocument { get; set; }
        protected RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
        protected SettingsModel SettingsModel { get; set; }
        protected ElementId PickedElementId { get; set; }
        protected BoundingBoxXYZ PickedBoundingBoxXyz { get; set; }
        protected ViewPlan CurPlanView { get; set; }
        /// <summary>
        /// Never null: the constructor replaces a null argument with an empty list.
        /// </summary>
        protected List<CurrentLevelTable> ProcessedLevels { get; set; } = new List<CurrentLevelTable>();
        /// <summary>
        /// Copied from VerticaloffsetValueTxB when the full constructor runs; zero otherwise.
        /// </summary>
        protected double TopBottomLimitOffsetInCm { get; set; }
        /// <summary>
        /// Seeded with the picked element only on an element pick; a rectangle pick leaves it
        /// empty.
        /// </summary>
        protected List<ElementId> PickedElementIdsForMaterial { get; set; } = new List<ElementId>();
        protected SixViewFamilyNamingHelper SixViewFamilyNamingHelper { get; set; }
        /// <summary>
        /// Created in MainConstructorHelper; every call goes through ?. so the steps still run when
        /// it is null.
        /// </summary>
        protected AbortHandler AbortHandler { get; set; }
        protected BackgroundWorker BackgroundWorker { get; set; }
        /// <summary>Outline of the pick plus the plan offset: the crop of the plans.</summary>
        protected CurveLoop ObjectBoundList { get; set; }
        protected ViewSheet ViewSheet { get; set; }
        /// <summary>
        /// The eight view lists start empty and are replaced by CreateAllViews; AllViewsWithType
        /// and InsertViewsOnSheet read them after that.
        /// </summary>
        protected List<View> FloorPlans { get; set; } = new List<View>();
        protected List<View> CeilingPlans { get; set; } = new List<View>();
        protected List<View> Elevations { get; set; } = new List<View>();
        protected List<View> SectionViews { get; set; } = new List<View>();
        protected List<View> ThreeDViews { get; set; } = new List<View>();
        protected List<View> LocalizationPlans { get; set; } = new List<View>();
        protected List<View> Schedules { get; set; } = new List<View>();
        protected List<View> MarkingPlans { get; set; } = new List<View>();

        public static IEnumerable<string> ExampleSourceInitialRevitModel => SixViewFamilyNamingHelper.ExampleSourceInitialRevitModel;

        /// <summary>
        /// Null on a rectangle pick, so ParameterIdValue and InfoOnSheetText fall back to other
        /// values.
        /// </summary>
        protected Element PickedElement => PickedElementId == null ? null : CurrentDocument.GetElement(PickedElementId);
        #endregion

        #region ctor
        public SixViewFamilyViewCreator()
        {
        }

        /// <summary>Lookup helper only: templates, view types and tags of the document.</summary>
        public SixViewFamilyViewCreator(Document doc)
        {
            CurrentDocument = doc;
        }

        public SixViewFamilyViewCreator(RibbonItemsTorbeLorAssistant itemsTorbeLor, SettingsModel settingsModel, ElementId pickedElementId,
            BoundingBoxXYZ pickedBoundingBoxXyz, ViewPlan curPlanView, List<CurrentLevelTable> processedLevels, Document doc)
        {
            // These early returns leave the object without a document and skip the whole pipeline,
            // so no views or sheet are made.
            if (doc == null || settingsModel == null) return;
            // a rectangle pick (axonometry) has no element
            if (pickedElementId == null && pickedBoundingBoxXyz == null) return;
            CurrentDocument = doc;
            ItemsTorbeLor = itemsTorbeLor;
            SettingsModel = settingsModel;
            PickedElementId = pickedElementId;
            PickedBoundingBoxXyz = pickedBoundingBoxXyz;
            CurPlanView = curPlanView;
            ProcessedLevels = processedLevels ?? new List<CurrentLevelTable>();
            TopBottomLimitOffsetInCm = settingsModel.VerticaloffsetValueTxB;
            if (pickedElementId != null) PickedElementIdsForMaterial.Add(pickedElementId);
            // The whole build runs here, so the constructor returns only after the sheet is placed
            // or the work is rolled back.
            MainConstructorHelper();
        }
        #endregion

        #region Pipeline
        /// <summary>
        /// All steps in one transaction group: views, then fixes and tags, then tags placed with the
        /// view active (subclasses), then placing on the sheet. An abort rolls everything back.
        /// </summary>
        protected void MainConstructorHelper()
        {
            // The naming helper must exist before CreateSheet, which reads SheetNumber and
            // SheetName from it.
            SixViewFamilyNamingHelper = new SixViewFamilyNamingHelper(ItemsTorbeLor, SettingsModel, ProcessedLevels, CurrentDocument);
            AbortHandler = new AbortHandler(ItemsTorbeLor, true, "") { NamingHelper = SixViewFamilyNamingHelper };
            using (var tg = new TransactionGroup(CurrentDocument))
            {
                try
                {
                    tg.Start("tCreateSixViews");
                    // Views are created in their own committed transaction first, because tags,
                    // parameters and overrides in the next transaction need them.
                    RunInTransaction("tCreateSixViews", CreateAllViews);
                    RunInTransaction("tExtraActionsSixViews", () =>
                    {
                        ExtraActionsSixViews();
                        FillTorbelorSharedParameters();
                        InsertTagsOnViews();
                        OverrideGraphicForSelectedTypeElementsOnMarkingView(MarkingPlans);
                        HidingNotNeededElementsOnMarkingView(MarkingPlans);
                    });
                    // Runs between transactions with false; the class summary says subclasses
                    // place tags here with the view active.
                    ExtraActionsSixViewsNoTransaction(false);
                    // Hides the abort button before the views are placed on the sheet.
                    AbortHandler?.AbortBtnSetVisibilitySafe(false);
                    RunInTransaction("tInsertSixViewsOnSheet", InsertViewsOnSheet);
                    ExtraActionsSixViewsNoTransaction(true);
                    // Merges the committed transactions into one undo entry.
                    tg.Assimilate();
                }
                catch (TerminateLongProcessException)
                {
                    // An abort undoes every view and the sheet; clearing ViewSheet makes the
                    // SetAsCurrent call below do nothing.
                    tg.RollBack();
                    ViewSheet = null;
                }
                catch (Exception ex)
                {
                    // Any other exception is only shown to the user.
                    TaskDialog.Show("TorbeLor", ex.Message);
                }
            }
            AbortHandler?.ResultSuccessEnding();
            ViewSheet?.SetAsCurrent();
        }

        private void RunInTransaction(string name, Action action)
        {
            using (var tr = new Transaction(CurrentDocument))
            {
                tr.Start(name);
                tr.SetWarningSwallowMode();
                try
                {
                    action();
                }
                catch (Exception ex) when (!(ex is TerminateLongProcessException))
                {
                    TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                }
                tr.Commit();
            }
        }

        protected virtual void CreateAllViews()
        {
            ViewSheet = CreateSheet();
            // The abort button shows only once the sheet exists, before the long view creation
            // starts.
            AbortHandler?.AbortBtnSetVisibilitySafe();
            FloorPlans = CreatePlans(ViewFamily.FloorPlan);
            CeilingPlans = CreatePlans(ViewFamily.CeilingPlan);
            Elevations = CreateElevations();
            SectionViews = CreateSections();
            ThreeDViews = CreateThreeDViews();
            LocalizationPlans = CreateLocalizationPlans();
            Schedules = CreateSchedules();
            MarkingPlans = CreateMarkingPlans();
        }

        /// <summary>
        /// Base hook, run inside the second transaction; subclasses override it and may call it.
        /// </summary>
        protected virtual void ExtraActionsSixViews()
        {
            UpdateFilterValueInSchedules();
        }

        /// <summary>
        /// Called twice outside any transaction: with false before sheet placement and with true
        /// after it. It does nothing here.
        /// </summary>
        protected virtual void ExtraActionsSixViewsNoTransaction(bool final = false)
        {
        }

        // one progress step, with the chance to abort
        private void Step(ViewSixVType type, View view)
        {
            // A null view gives no progress step; CheckIfMayContinue is where a user abort can
            // stop the build.
            if (view == null) return;
            AbortHandler?.RefreshBlueViewWithNewData(type, view.Name, ViewSixVType.None);
            AbortHandler?.CheckIfMayContinue();
        }
        #endregion

        #region Sheet
        protected virtual ViewSheet CreateSheet()
        {
            // With the sheet disabled, ViewSheet stays null, and placement and the sheet
            // parameters are skipped.
            if (!SettingsModel.SheetEnabledChB) return null;
            var titleBlock = GetTagSymbol(SettingsModel.TitleBlockItem, CurrentDocument, (int)BuiltInCategory.OST_TitleBlocks);
            // If no title block is found, InvalidElementId makes Revit create the sheet without a
            // title block.
            var sheet = ViewSheet.Create(CurrentDocument, titleBlock?.Id ?? ElementId.InvalidElementId);
            sheet.SheetNumber = SixViewFamilyNamingHelper.SheetNumber;
            sheet.Name = SixViewFamilyNamingHelper.SheetName;
            return sheet;
        }

        /// <summary>
        /// The sheet keeps the robot item and the element (or material) it was made for; each view
        /// keeps the sheet it belongs to and "robot:role". Inside a transaction.
        /// </summary>
        protected void FillTorbelorSharedParameters()
        {
            if (ViewSheet != null)
            {
                SPManager.CreateAndSetValuesToSharedParametersHelper(ViewSheet, SPManager.SharedParameterNames.ItemTorbeLor, ItemsTorbeLor.ToString(), false);
                SPManager.CreateAndSetValuesToSharedParametersHelper(ViewSheet, SPManager.SharedParameterNames.RobotShortName, SixViewFamilyNamingHelper.RobotShortName, false);
                // On a rectangle pick there is no unique id, so an empty string is stored.
                SPManager.CreateAndSetValuesToSharedParametersHelper(ViewSheet, SPManager.SharedParameterNames.ElementId_ItemCode, ParameterIdValue() ?? string.Empty, false);
            }
            foreach (var (view, type) in AllViewsWithType())
                CreateAndSetValuesToSharedParameters(view, type);
        }

        public void CreateAndSetValuesToSharedParameters(View view, ViewSixVType? type)
        {
            if (view == null) return;
            // Points each view back to its sheet by the sheet's unique id; empty when no sheet was
            // made.
            SPManager.CreateAndSetValuesToSharedParametersHelper(view, SPManager.SharedParameterNames.ViewUid, ViewSheet?.UniqueId ?? string.Empty, false);
            // Stored as "<robot short name>:<role>", for example a floor plan gets "…:FloorPlan";
            // RoleOfView reads it back.
            SPManager.CreateAndSetValuesToSharedParametersHelper(view, SPManager.SharedParameterNames.RobotShortName, $"{SixViewFamilyNamingHelper?.RobotShortName}:{type ?? ViewSixVType.None}", false);
        }

        protected static ViewSixVType RoleOfView(View view)
        {
            // Reverses the value written by CreateAndSetValuesToSharedParameters: "X:Section"
            // gives Section. An empty or unknown value gives None, while a number matching an enum
            // value would also parse.
            var value = SPManager.GetStrValue(view.Id, SPManager.SharedParameterNames.RobotShortName, view.Document, string.Empty);
            var role = value.Split(':').LastOrDefault();
            return Enum.TryParse(role, out ViewSixVType type) ? type : ViewSixVType.None;
        }

        protected IEnumerable<(View, ViewSixVType)> AllViewsWithType()
        {
            // Null lists and null entries are dropped, so callers get only real views, each with
            // the role of its list.
            IEnumerable<(View, ViewSixVType)> With(List<View> views, ViewSixVType type) => (views ?? new List<View>()).Where(x => x != null).Select(x => (x, type));
            // ToList takes a snapshot, so later reassignment of a list does not change what
            // callers hold. Schedules come last.
            return With(FloorPlans, ViewSixVType.FloorPlan).Concat(With(CeilingPlans, ViewSixVType.CeilingPlan))
                .Concat(With(Elevations, ViewSixVType.Elevation)).Concat(With(SectionViews, ViewSixVType.Section))
                .Concat(With(ThreeDViews, ViewSixVType.ThreeD)).Concat(With(LocalizationPlans, ViewSixVType.Localisation))
                .Concat(With(MarkingPlans, ViewSixVType.Marking)).Concat(With(Schedules, ViewSixVType.Schedule)).ToList();
        }

        /// <summary>Value of ElementId_ItemCode: the unique id of the picked element.</summary>
        protected virtual string ParameterIdValue() => PickedElement?.UniqueId;

        protected virtual void InsertViewsOnSheet()
        {
            if (ViewSheet == null) return;
            // With a title block whose box spans X 0 and top Y 297 mm, the first column starts at
            // (20 mm, 277 mm), converted to feet.
            var insertPoint = GetUpperLeftCornerOfTitleBlock(true);
            var top = insertPoint.Y;
            var gap = gUtil.ConvertMillimetresToFeet(SheetGapMm);
            double farthestX = insertPoint.X;
            // one column per kind of view, the columns from left to right
            var columns = new List<List<View>> { FloorPlans, CeilingPlans, Elevations, SectionViews, ThreeDViews, LocalizationPlans, MarkingPlans };
            // Empty lists are skipped, so they take no column and add no gap.
            foreach (var column in columns.Where(x => x != null && x.Any()))
            {
                var next = InsertViewsOnSheetHelper(new XYZ(farthestX, top, 0), XYZ.Zero, column, string.Empty, ViewSixVType.None, out var insertedX);
                // Each column starts 10 mm to the right of the widest view of the previous column.
                // For example, a right edge at 120 mm puts the next column at 130 mm.
                farthestX = Math.Max(farthestX, insertedX) + gap;
            }
            var schedulesPoint = new XYZ(farthestX, top, 0);
            // Schedules form the last column; the info text goes at the point under the last
            // schedule.
            var afterSchedules = InsertViewsOnSheetHelper(schedulesPoint, XYZ.Zero, Schedules, string.Empty, ViewSixVType.Schedule, out _);
            if (SettingsModel.ShowInfoOnSheetShowOneQuestionUi)
                InsertToolTipsOnSheet(afterSchedules, InfoOnSheetText(), ViewSixVType.TooltipsInfo);
        }

        protected virtual string InfoOnSheetText()
        {
            var element = PickedElement;
            // A rectangle pick has no element, so the sheet name stands in as the subject.
            var subject = element == null ? SixViewFamilyNamingHelper.SheetName : $"{element.Category?.Name} : {element.Name}";
            return $"{subject}\r\nType : {SettingsModel.TypeName}  Repère : {SettingsModel.TypeMarkValue}";
        }

        /// <summary>Upper left corner of the title block (inside its margin when asked), else of an A3 sheet.</summary>
        public XYZ GetUpperLeftCornerOfTitleBlock(bool insideMargin)
        {
            // 20 mm margin inside the title block.
            var margin = insideMargin ? gUtil.ConvertMillimetresToFeet(20) : 0;
            var box = ViewUtils.TitleBlockOn(ViewSheet)?.get_BoundingBox(ViewSheet);
            // Without a title block, a lower-left origin and a sheet height of 297 mm are assumed.
            if (box == null) return new XYZ(margin, gUtil.ConvertMillimetresToFeet(297) - margin, 0);
            return new XYZ(box.Min.X + margin, box.Max.Y - margin, 0);
        }

        /// <summary>
        /// Places the views one under the other, each with its upper left corner at the insert
        /// point; returns the point under the last one; insertedX is the right-most X placed.
        /// </summary>
        public XYZ InsertViewsOnSheetHelper(XYZ insertPoint, XYZ zeroPoint, List<View> views, string title, ViewSixVType viewSixVType, out double insertedX)
        {
            // Starts at the column's X, so an empty or skipped column reports its own start as the
            // right edge.
            insertedX = insertPoint.X;
            if (ViewSheet == null || views == null) return insertPoint;
            var gap = gUtil.ConvertMillimetresToFeet(SheetGapMm);
            var point = insertPoint;
            // Views deleted earlier, which are no longer valid objects, are skipped.
            foreach (var view in views.Where(x => x != null && x.IsValidObject))
            {
                double minY, maxX;
                if (view is ViewSchedule schedule)
                {
                    var instance = ScheduleSheetInstance.Create(CurrentDocument, ViewSheet.Id, schedule.Id, point);
                    var box = instance.get_BoundingBox(ViewSheet);
                    // A schedule instance with no bounding box counts as zero size at the point.
                    minY = box?.Min.Y ?? point.Y;
                    maxX = box?.Max.X ?? point.X;
                }
                else
                {
                    // Views Revit will not place, for example one already on a sheet, are skipped
                    // without a progress step.
                    if (!Viewport.CanAddViewToSheet(CurrentDocument, ViewSheet.Id, view.Id)) continue;
                    var viewport = Viewport.Create(CurrentDocument, ViewSheet.Id, view.Id, point);
                    var outline = viewport.GetBoxOutline();
                    // Viewport.Create centres the viewport on the point; this shift moves its
                    // upper left corner onto the point. With the point at (1, 2) and an outline
                    // min X of 0.5 and max Y of 2.4, the shift is (0.5, −0.4).
                    var move = new XYZ(point.X - outline.MinimumPoint.X, point.Y - outline.MaximumPoint.Y, 0);
                    viewport.SetBoxCenter(viewport.GetBoxCenter() + move);
                    // The outline was read before the move, so the shift is added to get the
                    // placed edges.
                    minY = outline.MinimumPoint.Y + move.Y;
                    maxX = outline.MaximumPoint.X + move.X;
                }
                if (!string.IsNullOrEmpty(title)) SixViewFamilyNamingHelper.SetParameterTitleOnSheet(view, title);
                insertedX = Math.Max(insertedX, maxX);
                // The next view starts one gap below this one's bottom, back at the column's left
                // X.
                point = new XYZ(insertPoint.X, minY - gap, 0);
                Step(viewSixVType, view);
            }
            return point;
        }

        public void InsertToolTipsOnSheet(XYZ point, string text, ViewSixVType viewSixVType)
        {
            if (ViewSheet == null || string.IsNullOrEmpty(text)) return;
            // Uses the document's default text note type.
            var textTypeId = CurrentDocument.GetDefaultElementTypeId(ElementTypeGroup.TextNoteType);
            TextNote.Create(CurrentDocument, ViewSheet.Id, point, text, textTypeId);
        }
        #endregion
    }
}
