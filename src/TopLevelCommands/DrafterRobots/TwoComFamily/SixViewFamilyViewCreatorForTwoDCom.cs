/*
 * Builds a report sheet for the 2D com report or the colour plan report. It creates a sheet, one
 * base plan per checked level and two schedules, then derives one picking plan with tags from each
 * base plan and deletes the base plans. It then crops each plan, pushes the tags out to the plan
 * borders, stacks them vertically, adds a colour fill legend for the colour plan report, and lays
 * the plans and schedules out on the sheet. The work runs in three transactions inside one
 * transaction group, and a TerminateLongProcessException rolls back the whole group. The steps
 * share state through properties: BaseFloorPlans, FloorPlans, Schedules, ViewSheet,
 * TagsOnFloorPlans and MaxWidthRightTag, which the tag moves fill before the legend reads it.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using static DorbeRixLibraries.SPManager;
using DorbeRixLibraries.Utils;
using static DorbeRixLibraries.Utils.SixViewFamilyNamingHelper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.UI;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily
{
    /// <summary>
    /// Reuses the six-view creator's shared state and helpers, but replaces its view creation with
    /// a flat-based picking plan per level plus two schedules.
    /// </summary>
    public class SixViewFamilyViewCreatorForTwoDCom : SixViewFamilyViewCreator
    {
        /// <summary>
        /// Placed on the sheet as an info block only when ShowInfoOnSheetShowOneQuestionUi is set.
        /// </summary>
        private const string ToolTips = "Nous recommandons fortement de relancer le calcul des surfaces avec Surface Assistant avant l'impression. Les étiquettes de surface ne sont mises à jour que lors du calcul de Surface Assistant";
        /// <summary>
        /// The same 100 mm is used for the room-based crop region and for the annotation crop of
        /// every floor plan.
        /// </summary>
        private const double CustomSideOffsetAnnotationCropInMm = 100;
        private List<Flat> Flats { get; set; }
        private List<Autodesk.Revit.DB.View> BaseFloorPlans { get; set; }
        /// <summary>
        /// Computed once in CreateReportSheet from the rooms; when it is null the crop box step for
        /// each plan is skipped.
        /// </summary>
        private new CurveLoop ObjectBoundList { get; set; }
        /// <summary>
        /// Written into every created view as the RobotShortName parameter. _2DComr and
        /// _2DPieceReport share one value, and any other ribbon item falls back to "Report".
        /// </summary>
        private string RobotShortNameForSp
        {
            get
            {
                switch (ItemsTorbeLor)
                {
                    case RibbonItemsTorbeLorAssistant._2DComr:
                    case RibbonItemsTorbeLorAssistant._2DPieceReport:
                        return "2DComr";
                    case RibbonItemsTorbeLorAssistant._2DColorPlanReport:
                        return "SAr";
                    default:
                        return "Report";
                }
            }
        }
        /// <summary>
        /// Collects the tags of every picking plan across all levels. Each step that moves, splits
        /// or hides tags works on this one list, so tags from different plans are told apart only
        /// by their owner view.
        /// </summary>
        private List<Autodesk.Revit.DB.Element> TagsOnFloorPlans { get; set; } = new List<Autodesk.Revit.DB.Element>();
        /// <summary>
        /// Width in feet of the widest tag moved to the right border. It stays 0 when no tag goes
        /// right, and then the legend sits 2 m to the right of the plan.
        /// </summary>
        private double MaxWidthRightTag { get; set; } = 0;
        /// <summary>
        /// Matched by exact, case-sensitive name against the color fill legends of the current
        /// document, then of the example document.
        /// </summary>
        public string ColorFilledLegendName { get; set; } = "xx-TorbeLor";
        
        /// <summary>
        /// On any missing or invalid argument it returns before assigning anything, so the instance
        /// keeps its default state.
        /// </summary>
        public SixViewFamilyViewCreatorForTwoDCom(
            Document doc, 
            List<CurrentLevelTable> torbelorLevelsData,
            List<Flat> flats, 
            SettingsModel settingsModel, 
            RibbonItemsTorbeLorAssistant itemsTorbeLor, 
            BackgroundWorker backgroundWorker = null)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (torbelorLevelsData == null || !torbelorLevelsData.Any()) return;
            if (flats == null || !flats.Any()) return;
            if (settingsModel == null) return;
            // None means no report kind was chosen, so nothing is stored.
            if (itemsTorbeLor == RibbonItemsTorbeLorAssistant.None) return;
            // IDs
            CurrentDocument = doc;
            ProcessedLevels = torbelorLevelsData;
            Flats = flats;
            // main settings
            SettingsModel = settingsModel;
            ItemsTorbeLor = itemsTorbeLor;
            // processing preview ui
            BackgroundWorker = backgroundWorker;
        }

        /// <summary>
        /// Entry point. Its steps must run in this order: naming helper and crop region first, then
        /// views, then the post-processing of tags and legend, then placement on the sheet.
        /// </summary>
        public void CreateReportSheet()
        {
            // The 2D com report (_2DCOM) and the surface report (SAsReport) make the _2DComr and the
            // colour plan report. _2DComr is reported as _2DPieceReport to the abort handler.
            ItemsTorbeLor = ItemsTorbeLor == RibbonItemsTorbeLorAssistant._2DCOM ? RibbonItemsTorbeLorAssistant._2DComr : ItemsTorbeLor == RibbonItemsTorbeLorAssistant.SAsReport ? RibbonItemsTorbeLorAssistant._2DColorPlanReport : ItemsTorbeLor;
            // Only the two report kinds continue. For example, Booklet6Personalized returns here
            // without creating anything.
            if (!(ItemsTorbeLor == RibbonItemsTorbeLorAssistant._2DComr || ItemsTorbeLor == RibbonItemsTorbeLorAssistant._2DColorPlanReport)) return;
            RibbonItemsTorbeLorAssistant activeRibbonItemTorbeLor = ItemsTorbeLor == RibbonItemsTorbeLorAssistant._2DComr
                ? RibbonItemsTorbeLorAssistant._2DPieceReport
                : RibbonItemsTorbeLorAssistant._2DColorPlanReport;
            // naming
            SixViewFamilyNamingHelper = new ComAndTypeReportNamingHelper(ItemsTorbeLor, SettingsModel, ProcessedLevels, CurrentDocument);

            ObjectBoundList = gUtil.GetAllRoomsOffsetCropRegion(CurrentDocument, CustomSideOffsetAnnotationCropInMm);
            // The abort handler drives the progress UI that CreateFloorPlans refreshes and checks
            // for cancellation on each level.
            AbortHandler = new AbortHandler(activeRibbonItemTorbeLor, true, "")
            {
                // helper which proceeds heavy logic about naming
                NamingHelper = SixViewFamilyNamingHelper
            };
            // Each inner transaction commits on its own. Assimilate at the end merges them, so
            // they form a single undo step.
            using (TransactionGroup tg = new TransactionGroup(CurrentDocument))
            {
                try
                {
                    tg.Start("tCreateReportSheet");
                    using (Transaction tr = new Transaction(CurrentDocument))
                    {
                        tr.Start("tCreateReportViews");
                        tr.SetWarningSwallowMode();
                        try
                        {
                            // An exception here is shown to the user and the transaction still
                            // commits, so whatever was already created is kept.
                            CreateAllReportViews();
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                        }
                        tr.Commit();
                    }
                    // creating general elements
                    FloorPlans = CreateFloorPlans();
                    using (Transaction tr = new Transaction(CurrentDocument))
                    {
                        tr.Start("tExtraActionsReportViews");
                        tr.SetWarningSwallowMode();

                        try
                        {
                            // Must follow CreateFloorPlans, because it deletes the base plans that
                            // the picking plans were derived from and works on FloorPlans and the
                            // collected tags.
                            ExtraActionsReportViews();
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                        }
                        tr.Commit();
                    }
                    // hide service progress run ui
                    AbortHandler?.AbortBtnSetVisibilitySafe(false);
                    using (Transaction tr = new Transaction(CurrentDocument))
                    {
                        tr.Start("tInsertReportViewsOnSheet");
                        tr.SetWarningSwallowMode();

                        try
                        {
                            InsertViewsOnSheet();

                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                        }
                        tr.Commit();
                    }
                    tg.Assimilate();
                }
                catch (TerminateLongProcessException)
                {
                    // Undoes all three committed transactions, including the sheet, the plans and
                    // the schedules.
                    tg.RollBack();
                }
                catch (Exception ex) 
                {
                    TaskDialog.Show("TorbeLor", ex.Message);
                }
            }
            // closing progress process runnins
            AbortHandler?.ResultSuccessEnding();

            ViewSheet.SetAsCurrent();
        }
        /// <summary>
        /// Creates the sheet before any other view, because FillingOutTorbelorRobotSPs writes
        /// ViewSheet.UniqueId into each view it tags.
        /// </summary>
        private void CreateAllReportViews()
        {
            // Forces the sheet option on in the shared settings just before CreateSheet runs.
            SettingsModel.SheetEnabledChB = true;
            // creating sheet 2d report - 1!
            ViewSheet = CreateSheet();
            // Filling-Out Torbelor.Robot SPs
            FillingOutTorbelorRobotSPs(ViewSheet);
            // here for our 2d report we have to create plan without cut out - BaseFloorPlans
            // later we will create a special plan from Base with rooms cut
            BaseFloorPlans = CreateBaseFloorPlans();
            Schedules = CreateTwoSchedules();

            // Runs after CreateTwoSchedules has restored ItemsTorbeLor, so the schedules get the
            // report's short name rather than the "Report" fallback that Booklet6Personalized
            // would give.
            Schedules.ForEach(FillingOutTorbelorRobotSPs);
        }
        /// <summary>
        /// Returns two entries: the first built with the current instance schedule template, the
        /// second with LocalisationPlanTemplateCoBsItem. An entry can be null when a call returns
        /// no schedule, and FillingOutTorbelorRobotSPs skips null views.
        /// </summary>
        private List<Autodesk.Revit.DB.View> CreateTwoSchedules()
        {
            List<Autodesk.Revit.DB.View> viewSchedules = new List<Autodesk.Revit.DB.View>();

            SettingsModel.ScheduleEnabledChB = true;

            // Schedule creation reads the ribbon item and the template setting, so both are
            // switched temporarily. Both are restored below, because SettingsModel and
            // ItemsTorbeLor are shared state.
            var prevRibbonItem = ItemsTorbeLor;
            // CoBs - template + recording 
            string currSettingsInstanceScheduleTemplatesItem = SettingsModel.InstanceScheduleTemplatesItem;
            try
            {
                // Cleared before both calls so no picked element carries over into schedule
                // creation.
                PickedElementId = ElementId.InvalidElementId;
                ItemsTorbeLor = RibbonItemsTorbeLorAssistant.Booklet6Personalized;
                viewSchedules.Add(CreateSchedules(false).FirstOrDefault());
                SettingsModel.InstanceScheduleTemplatesItem = SettingsModel.LocalisationPlanTemplateCoBsItem;
                viewSchedules.Add(CreateSchedules(true).FirstOrDefault());
            }
            finally
            {
                // reset state to avoid probs in other robots, also when a schedule creation throws
                SettingsModel.InstanceScheduleTemplatesItem = currSettingsInstanceScheduleTemplatesItem;
                ItemsTorbeLor = prevRibbonItem;
            }
            return viewSchedules;
        }

        /// <summary>
        /// Creates one plain floor plan per checked level, in the order of ProcessedLevels, using
        /// the first floor plan view family type. With no such type, or no checked level, it
        /// returns an empty list, and CreateFloorPlans then finds no base plan.
        /// </summary>
        private List<Autodesk.Revit.DB.View> CreateBaseFloorPlans()
        {
            List<Autodesk.Revit.DB.View> floorPlans = new List<Autodesk.Revit.DB.View>();

            List<int> checkedLevels = ProcessedLevels.Where(x => x.IsChecked).Select(x => x.LevelId).ToList();
            if (!checkedLevels.Any()) return floorPlans;

            Element viewFamilyType = DorbeRixLibraries.ViewsManager.ViewUtils.ViewFamilyTypes(CurrentDocument, ViewFamily.FloorPlan).FirstOrDefault();
            if (viewFamilyType == null) return floorPlans;

            foreach (var checkedLevel in checkedLevels)
            {
                // Level ids are kept as ints, so each is wrapped in an ElementId to name the
                // plan's level.
                var planView = ViewPlan.Create(CurrentDocument, viewFamilyType.Id, new ElementId(checkedLevel));
                if (planView is null) continue;

                floorPlans.Add(planView);
            }

            return floorPlans;
        }

        /// <summary>
        /// Walks the checked levels from the lowest elevation up and hands each matching base plan
        /// to SixViewFamilyUtilityForTwoDCom, which returns a picking plan and its tags. Names are
        /// used in the same order. For example, levels at 0, 3 and 6 m with names [A, B] give plans
        /// A and B, and the 6 m level is skipped at the empty-list check.
        /// </summary>
        private List<Autodesk.Revit.DB.View> CreateFloorPlans()
        {
            // floor plane number equals to checked levels number
            List<Autodesk.Revit.DB.View> floorPlans = new List<Autodesk.Revit.DB.View>();
            // filter base levels to set floor plane level ID for views
            List<int> checkedLevels = ProcessedLevels.Where(x => x.IsChecked).OrderBy(x => x.ProjectElevation).Select(x => x.LevelId).ToList();
            if (!checkedLevels.Any()) return floorPlans;

            // qty of names qty of views
            List<string> floorViewNames = SixViewFamilyNamingHelper.FloorPlanViewName;
            if (!floorViewNames.Any()) return floorPlans;

            foreach (var checkedLevel in checkedLevels)
            {
                // Base plans are matched to the level through their GenLevel id, so a level
                // without a base plan is skipped and uses no name.
                var baseFloorPlan = BaseFloorPlans.FirstOrDefault(x => x.GenLevel.Id.IntegerValue() == checkedLevel) as ViewPlan;
                if (baseFloorPlan is null) continue;

                if (!floorViewNames.Any()) continue; 
                string newFloorViewName = floorViewNames.First();

                AbortHandler?.RefreshBlueViewWithNewData(ViewSixVType.None, newFloorViewName, ViewSixVType.None);
                // The used name is removed from the list obtained from the helper, so the next
                // level takes the next name. It is consumed even when the picking plan then fails.
                floorViewNames.Remove(newFloorViewName);

                SixViewFamilyUtilityForTwoDCom.CreatePickingPlanOutput pickingPlanAndTagsOutput =
                    new SixViewFamilyUtilityForTwoDCom(CurrentDocument, Flats, SettingsModel, baseFloorPlan, newFloorViewName).PickingPlanAndTags;
                ViewPlan pickingPlan = pickingPlanAndTagsOutput?.PickingPlan;
                if (pickingPlan is null) continue;
                // Tags are collected here for the tag moves and the hide and unhide steps that run
                // later.
                if (pickingPlanAndTagsOutput.TagElements.Any()) TagsOnFloorPlans.AddRange(pickingPlanAndTagsOutput.TagElements);
                floorPlans.Add(pickingPlan);
                // ability to cancel ux action during cycle
                AbortHandler?.CheckIfMayContinue();
            }

            return floorPlans;
        }
        
        /// <summary>
        /// Deletes the base plans first, then finishes each picking plan: parameters, scope box,
        /// crop box, annotation crop and robot parameters. The tag moves must run before
        /// InsertColorFillLegend, because the horizontal move sets MaxWidthRightTag, which sizes
        /// the legend offset.
        /// </summary>
        private void ExtraActionsReportViews()
        {
            // delete base plans - will be multi views on multi sheets problem
            foreach (var baseFloorPlan in BaseFloorPlans.ToList())
            {
                CurrentDocument.Delete(baseFloorPlan.Id);
            }
            // fill out fp sps for Flat number sorting for every view separately
            foreach (var floorPlan in FloorPlans)
            {
                CreateAndSetValuesToSharedParameters(floorPlan, null);
                TurnOffScopeBox(floorPlan as ViewPlan);
                if (ObjectBoundList != null) SetProperCropBox(ObjectBoundList, floorPlan as ViewPlan);
                SetAnnotationCrop(floorPlan, CustomSideOffsetAnnotationCropInMm);

                FillingOutTorbelorRobotSPs(floorPlan);
            }
            // Horizontal moves come first, so the vertical pass sorts tags by the side of the plan
            // they have been pushed to.
            TagsOnFloorPlans.ForEach(HorizontallyMoveTagToFloorPlanBorder);
            VerticallyMoveTagsToAvoidOverlapping();
            // insert color legende could be executed only here
            InsertColorFillLegend();
            // Detaches the view template from each schedule once creation is done.
            Schedules?.ForEach(x => x.ViewTemplateId = ElementId.InvalidElementId);
        }
        /// <summary>
        /// Copies the named colour fill legend into the first floor plan, which is the lowest
        /// checked level because FloorPlans is built by elevation. Example: with MaxWidthRightTag
        /// at 1.5 ft and 1000 mm at about 3.28 ft, the legend's upper-left corner lands about 8.06
        /// ft right of the plan box's max X, at its max Y.
        /// </summary>
        private void InsertColorFillLegend()
        {
            if (ItemsTorbeLor != RibbonItemsTorbeLorAssistant._2DColorPlanReport) return;
            var floorPlan = FloorPlans.FirstOrDefault();
            if (floorPlan is null) return;

            // The annotation crop of this plan is widened to 300 mm before the legend is placed.
            SetAnnotationCrop(floorPlan, 300);
            // legend goes to the right of the widest right tag
            double length_1000mm_InDecimalFt = gUtil.ConvertMillimetresToFeet(1000);
            double legendOffsetX = MaxWidthRightTag + 2 * length_1000mm_InDecimalFt;
            XYZ floorPlanMax = floorPlan.get_BoundingBox(floorPlan)?.Max;
            if (floorPlanMax is null) return;
            XYZ insertionPnt = new XYZ(floorPlanMax.X + legendOffsetX, floorPlanMax.Y, 0);
            string legendName = ColorFilledLegendName;
            // looking for legend
            Element legend = FindColorFillLegendInDocument(legendName, CurrentDocument);
            // The current document is tried first. The example document is opened only when the
            // legend is missing here or its copy failed.
            if (!(legend is null))
            {
                // found in active doc, check view and pass
                bool inserted = InsertColorFilledLegendOnView(legend, CurrentDocument, insertionPnt, floorPlan);
                if (inserted) return;
            }
            // not found or exception during inertion, pass to example and insert from it to target
            Document exampleDoc = SixViewFamilyUtility.ExampleDoc(CurrentDocument);
            if (exampleDoc is null) return;
            legend = FindColorFillLegendInDocument(legendName, exampleDoc);
            // The result of the copy from the example document is not checked; the document is
            // closed whether the copy worked or not.
            InsertColorFilledLegendOnView(legend, exampleDoc, insertionPnt, floorPlan);
            try
            {
                // Closed without saving, so nothing done to the example document persists.
                exampleDoc?.Close(false);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("SixView Family", ex.Message);
            }
        }
        /// <summary>
        /// Copies the legend from its owner view into the target view, moved so its upper-left
        /// corner sits at insertPnt. Example: a legend box from (2,1) to (5,4) and an insertion
        /// point (10,8) give the corner (2,4) and a translation of (8,4). Returns false on a
        /// missing owner view, a missing box or a copy error.
        /// </summary>
        private static bool InsertColorFilledLegendOnView(Element legend, Document legendDoc, XYZ insertionPnt, View lowestLevel)
        {
            if (legend is null || legend.OwnerViewId == null) return false;

            IList<ElementId> legendIds = new List<ElementId>() { legend.Id };
            View legendOwnerView = legendDoc.GetElement(legend.OwnerViewId) as View;
            if (legendOwnerView is null) return false;

            BoundingBoxXYZ legendBoxWithCorrectCrop = ObjectBoundingBoxWithTurnOffCrop(legend, legendDoc, legendOwnerView);
            // The plain view box is preferred; the box computed with the annotation crop is used
            // only when the plain one is null.
            BoundingBoxXYZ legendBox = legend.get_BoundingBox(legendOwnerView) ?? legendBoxWithCorrectCrop;
            if (legendBox is null) return false;

            // move the upper left corner of the legend to the insertion point
            XYZ legendUpperLeftCorner = new XYZ(legendBox.Min.X, legendBox.Max.Y, 0);
            XYZ translation = insertionPnt - legendUpperLeftCorner;
            Transform transform = Transform.CreateTranslation(translation);
            try
            {
                ElementTransformUtils.CopyElements(legendOwnerView, legendIds, lowestLevel, transform, null);
            }
            catch (Exception ex)
            {
                DebugManager.VarValue("InsertColorFillLegend", ex.Message);
                return false;
            }

            return true;
        }
        /// <summary>
        /// Temporarily sets the view's crop shape to its annotation crop shape, reads the element's
        /// box in that view, then rolls the sub-transaction back so the view is left unchanged.
        /// Returns null without touching documents whose title is listed in
        /// ExampleSourceInitialRevitModel.
        /// </summary>
        private static BoundingBoxXYZ ObjectBoundingBoxWithTurnOffCrop(Element obj, Document doc, View sourceView)
        {
            if (ExampleSourceInitialRevitModel.Contains(doc.Title)) return null;

            BoundingBoxXYZ objBox;
            using (SubTransaction st = new SubTransaction(doc))
            {
                st.Start();
                ViewCropRegionShapeManager cropManager = sourceView.GetCropRegionShapeManager();
                CurveLoop annotationCropShape = cropManager.GetAnnotationCropShape();
                cropManager.SetCropShape(annotationCropShape);
                objBox = obj.get_BoundingBox(sourceView);
                st.RollBack();
            }

            return objBox;
        }
        /// <summary>
        /// Returns the first color fill legend with exactly the given name whose owner view
        /// resolves to a View, or null when there is none.
        /// </summary>
        private Element FindColorFillLegendInDocument(string legendName, Document doc)
        {
            var elCollector = new FilteredElementCollector(doc);
            var legend = elCollector.OfCategory(
                BuiltInCategory.OST_ColorFillLegends).FirstOrDefault(x =>
                string.Equals(x.Name, legendName)
                && doc.GetElement(x.OwnerViewId) is View
                );
            elCollector.Dispose();

            return legend;
        }
        /// <summary>
        /// Hides or shows every collected tag in every floor plan. Tag ids from other plans are
        /// passed as well, since the list is not split by view.
        /// </summary>
        private void TurnOnOffTags(bool turnOn)
        {
            List<ElementId> ids = TagsOnFloorPlans.Select(x => x.Id).ToList();

            foreach (var view in FloorPlans)
            {
                if (ids.Any() && !turnOn) view.HideElements(ids);
                if (ids.Any() & turnOn) view.UnhideElements(ids);
            }
        }
        /// <summary>
        /// Stamps the view with the sheet's UniqueId, or null when no sheet exists, and with the
        /// robot short name. It is used for the sheet, the schedules and the floor plans.
        /// </summary>
        private void FillingOutTorbelorRobotSPs(Autodesk.Revit.DB.View createdView)
        {
            if (createdView is null) return;
            SPManager.CreateAndSetValuesToSharedParametersHelper(
                    createdView,
                    SharedParameterNames.ViewUid,
                    ViewSheet?.UniqueId,
                    false);
            SPManager.CreateAndSetValuesToSharedParametersHelper(
                createdView, 
                SharedParameterNames.RobotShortName, 
                RobotShortNameForSp,
                false);
        }
        /// <summary>
        /// Moves a tag sideways out past the nearer border of its owner view, leaving a 1000 mm
        /// gap, and points its leader back at where it stood. Example: a view spanning X 0 to 100
        /// ft and a 4 ft wide tag centred at 80 give a move of 20 + 2 + 3.28 = 25.28 ft, putting
        /// its left edge 3.28 ft past the right border. A tag at equal distance from both borders
        /// goes left.
        /// </summary>
        private void HorizontallyMoveTagToFloorPlanBorder(Autodesk.Revit.DB.Element tag)
        {
            View tagOwnerView = TagOwnerView(tag);
            if (tagOwnerView is null) return;

            BoundingBoxXYZ tagBoxWithCorrectCrop = ObjectBoundingBoxWithTurnOffCrop(tag, tagOwnerView.Document, tagOwnerView);
            BoundingBoxXYZ tagBox = tag.get_BoundingBox(tagOwnerView) ?? tagBoxWithCorrectCrop; 
            if (tagBox is null) return;

            XYZ tagCenter = (tagBox.Max + tagBox.Min) / 2;

            // orientate tag to closest border
            double tagLenX = tagBox.Max.X - tagBox.Min.X;

            BoundingBoxXYZ ownerBox = tagOwnerView.get_BoundingBox(tagOwnerView);
            double toRightBorder = ownerBox.Max.X - tagCenter.X;
            double toLeftBorder = tagCenter.X - ownerBox.Min.X;
            double length_1000mm_InDecimalFt = gUtil.ConvertMillimetresToFeet(1000);
            double oxMove = toRightBorder < toLeftBorder
                ? toRightBorder + (tagLenX / 2) + length_1000mm_InDecimalFt
                : -(toLeftBorder + (tagLenX / 2) + length_1000mm_InDecimalFt);
            tag.Location.Move(new XYZ(oxMove, 0, 0));

            // collect data for legend box
            if (oxMove > 0)
            {
                if (MaxWidthRightTag < tagLenX) MaxWidthRightTag = tagLenX;
            }

            // move leader
            XYZ tagLeaderEnd = tagCenter;
            // The leader end is the tag's centre before the move, so the leader runs from the
            // border back to its original spot.
            SetLeaderEndPosition(tag, tagLeaderEnd);
        }
        /// <summary>
        /// Turns on the leader and sets its end for RoomTag and IndependentTag; other element types
        /// are left untouched. An independent tag needs a Free end condition and a tagged reference
        /// before its end can be placed.
        /// </summary>
        private void SetLeaderEndPosition(Element tag, XYZ leaderEnd)
        {
            if (tag is null) return;
            if (leaderEnd is null) return;

            switch (tag)
            {
                case RoomTag roomTag:
                    roomTag.HasLeader = true;
                    roomTag.LeaderEnd = leaderEnd;
                    return;

                case IndependentTag tagCom:
                    tagCom.HasLeader = true;
                    tagCom.LeaderEndCondition = LeaderEndCondition.Free;
                    Reference tagReference = tagCom.GetTaggedReferences().FirstOrDefault();

                    if (!(tagReference is null)) tagCom.SetLeaderEnd(tagReference, leaderEnd);
                    return;
            }
        }
        /// <summary>
        /// Each floor plan's tags are split by side, and the left and right columns are stacked
        /// independently.
        /// </summary>
        private void VerticallyMoveTagsToAvoidOverlapping()
        {
            foreach (var view in FloorPlans)
            {
                RightAndLeftTags tags = AllTagsOnOneViewBorder(view);
                VerticallyMoveTagsToAvoidOverlappingHelper(tags.Left, view);
                VerticallyMoveTagsToAvoidOverlappingHelper(tags.Right, view);
            }
        }
        /// <summary>
        /// Stacks the tags top to bottom by their current centre height, 1000 mm apart, moving only
        /// in Y. The leader end is read before each move and set again afterwards, so the leader
        /// still points at its spot. A tag without a box stops the stacking of all remaining tags
        /// in the column.
        /// </summary>
        private void VerticallyMoveTagsToAvoidOverlappingHelper(List<Autodesk.Revit.DB.Element> tags, View view)
        {
            if (tags is null || !tags.Any()) return;
            if (view is null) return;

            double length_1000mm_InDecimalFt = gUtil.ConvertMillimetresToFeet(1000);

            // sort desc tags by occurance on view
            List<Element> sortedTags = tags.OrderByDescending(x => CenterElementBoundingBox(x, view).Y).ToList();
            Element highestTag = sortedTags.FirstOrDefault();
            if (highestTag is null) return;

            // Raises the top of the stack enough to fit all tags. When the highest-centred tag
            // also has the highest top, the stack's bottom ends at the current lowest tag bottom.
            double highestMargin = VerticalOffsetForTheHighestTag(tags, view);
            // for the highest determining View bbox
            BoundingBoxXYZ highestTagBox = highestTag.get_BoundingBox(view);
            if (highestTagBox is null) return;
            double startBottomPoint = highestTagBox.Max.Y + highestMargin;
            foreach (var tag in sortedTags)
            {
                highestTagBox = tag.get_BoundingBox(view);
                if (highestTagBox is null) return;
                XYZ saveAndRestoreLeaderEnd = new XYZ();
                switch (tag)
                {
                    case RoomTag roomTag:
                        saveAndRestoreLeaderEnd = roomTag.LeaderEnd;
                        break;

                    case IndependentTag tagCom:
                        Reference tagReference = tagCom.GetTaggedReferences().FirstOrDefault();
                        if (!(tagReference is null)) saveAndRestoreLeaderEnd = tagCom.GetLeaderEnd(tagReference);
                        break;
                }

                // Moves the tag so its top edge sits at the running cursor. The cursor then drops
                // by this tag's height plus the gap.
                tag.Location.Move(new XYZ(0, startBottomPoint - highestTagBox.Max.Y, 0));
                // restore leader position
                SetLeaderEndPosition(tag, saveAndRestoreLeaderEnd);

                startBottomPoint = startBottomPoint - (highestTagBox.Max.Y - highestTagBox.Min.Y) - length_1000mm_InDecimalFt;
            }
        }
        /// <summary>
        /// Returns the stacked height (the sum of tag heights plus a 1000 mm gap between each pair)
        /// minus the current vertical spread. Example: three 2 ft tags spread from Y 10 to 20 give
        /// 6 + 6.56 − 10 = 2.56 ft. The result is negative when the tags are already spread wider
        /// than the stack needs.
        /// </summary>
        private double VerticalOffsetForTheHighestTag(List<Element> tags, View view)
        {
            if (tags is null || !tags.Any()) return 0;
            if (view is null) return 0;

            double tagsHeightsSum = 0;
            double highestPointOfAll = double.MinValue;
            double lowestPointOfAll = double.MaxValue;

            foreach (var tag in tags)
            {
                BoundingBoxXYZ box = tag.get_BoundingBox(view);
                if (box is null) continue;
                tagsHeightsSum += box.Max.Y - box.Min.Y;
                if (highestPointOfAll < box.Max.Y) highestPointOfAll = box.Max.Y;
                if (lowestPointOfAll > box.Min.Y) lowestPointOfAll = box.Min.Y;
            }
            double deltaFromHighestTagEnd2Lowest = highestPointOfAll - lowestPointOfAll;
            double length_1000mm_InDecimalFt = gUtil.ConvertMillimetresToFeet(1000);
            return tagsHeightsSum + length_1000mm_InDecimalFt * (tags.Count - 1) - deltaFromHighestTagEnd2Lowest;
        }
        /// <summary>
        /// Resolves the owner view in the current document for room tags and independent tags only;
        /// for any other element it returns null.
        /// </summary>
        private View TagOwnerView(Autodesk.Revit.DB.Element tag)
        {
            View tagOwnerView = null;
            switch (tag)
            {
                case RoomTag roomTag:
                    tagOwnerView = CurrentDocument.GetElement(roomTag.OwnerViewId) as View;
                    break;

                case IndependentTag tagCom:
                    // tag correct owner view
                    tagOwnerView = CurrentDocument.GetElement(tagCom.OwnerViewId) as View;
                    break;
            }

            return tagOwnerView;
        }
        /// <summary>
        /// Returns the midpoint of the element's bounding box in the given view, or null when the
        /// element or its box is missing.
        /// </summary>
        private XYZ CenterElementBoundingBox(Element element, View view = null)
        {
            var box = element?.get_BoundingBox(view);
            if (box is null) return null;
            
            return (box.Min + box.Max) / 2;
        }
        private struct RightAndLeftTags
        {
            public List<Element> Right { get; set; }
            public List<Element> Left { get; set; }
        }
        /// <summary>
        /// Splits the collected tags owned by this view by comparing each tag's centre X with the
        /// centre of the view's own box. A tag exactly at the centre goes to Right, and views are
        /// matched by UniqueId.
        /// </summary>
        private RightAndLeftTags AllTagsOnOneViewBorder(View view)
        {
            var rightAndLeftTags = new RightAndLeftTags()
            {
                Right = new List<Element>(),
                Left = new List<Element>()
            };

            if (view is null) return rightAndLeftTags;

            if (!TagsOnFloorPlans.Any()) return rightAndLeftTags;
            // by tag X

            XYZ borderCenter = CenterElementBoundingBox(view);

            foreach (var tag in TagsOnFloorPlans)
            {
                View tagOwnerView = TagOwnerView(tag);
                if (!string.Equals(tagOwnerView.UniqueId, view.UniqueId)) continue;

                XYZ tagCenter = CenterElementBoundingBox(tag, view);
                if (tagCenter is null) continue;

                if (borderCenter.X > tagCenter.X)
                {
                    rightAndLeftTags.Left.Add(tag);
                }
                else {
                    rightAndLeftTags.Right.Add(tag);
                }
            }

            return rightAndLeftTags;
        }
        /// <summary>
        /// Places each floor plan on the sheet, each starting at the point the previous placement
        /// returned, with the tags hidden during placement and shown again afterwards. The
        /// schedules then go 50 mm (about 0.164 ft) right of the farthest plan X. Their top is
        /// taken from the start point of the last plan, not from the title block corner.
        /// </summary>
        private void InsertViewsOnSheet()
        {
            // insert each floorplane with schedule near
            if (ViewSheet is null) return;
            XYZ zeroPoint = XYZ.Zero;
            XYZ insertPoint = GetUpperLeftCornerOfTitleBlock(true);
            double farthestXfromZero = 0;
            XYZ upperLeftCornerOfTitleBlock = insertPoint;
            TurnOnOffTags(false);

            foreach (var view in FloorPlans)
            {
                List<Autodesk.Revit.DB.View> floorPlansForInsertion = new List<Autodesk.Revit.DB.View>() { view };
                // Reassigned on every pass, so after the loop it holds the start point of the last
                // plan placed.
                upperLeftCornerOfTitleBlock = insertPoint;
                insertPoint = InsertViewsOnSheetHelper(insertPoint, zeroPoint, floorPlansForInsertion, String.Empty, ViewSixVType.None, out double insertedX);
                if (farthestXfromZero < insertedX) farthestXfromZero = insertedX;
            }
            TurnOnOffTags(true);

            try
            {
                // Switches off the annotation crop on the first plan, the one the legend was
                // copied into. A failure is only logged.
                FloorPlans.FirstOrDefault()?.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)?.Set(0);
            }
            catch (Exception e) // invalid view! and many more
            {
                DebugManager.VarValue("InsertViewsOnSheet", e.Message);
            }
            // tooltips & additional info on sheet
            if (SettingsModel.ShowInfoOnSheetShowOneQuestionUi)
            {
                double deltaX = gUtil.ConvertMillimetresToFeet(25);
                // The info block goes 25 mm left of the point returned after the last plan.
                XYZ toolTipPnt = new XYZ(insertPoint.X - deltaX, insertPoint.Y, 0);
                InsertToolTipsOnSheet(toolTipPnt, ToolTips, ViewSixVType.TooltipsInfo);
            }

            double length_50mm_InDecimalFt = gUtil.ConvertMillimetresToFeet(50); 
            insertPoint = new XYZ(farthestXfromZero + length_50mm_InDecimalFt, upperLeftCornerOfTitleBlock.Y, 0);
            InsertViewsOnSheetHelper(insertPoint, zeroPoint, Schedules, String.Empty, ViewSixVType.Schedule, out _);
        }
    }
}
