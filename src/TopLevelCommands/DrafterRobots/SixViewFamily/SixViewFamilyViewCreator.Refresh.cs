/*
 * Brings existing six-view sheets up to date and hides section markers on plans. RefreshSixVSheet
 * recovers the sheet's item and element from its shared parameters and loads the settings. It
 * fills the creator's state and then, inside one transaction, refreshes first the marking plans
 * and then the schedules; subclasses can change both steps. The section-hiding methods compare
 * each section's ViewUid shared parameter with the plan's own and hide the markers named after
 * foreign sections. HideSections runs inside the caller's transaction, while
 * HideSectionsWithAbortingUi commits one transaction per plan under a window that can stop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    public partial class SixViewFamilyViewCreator
    {
        #region Refresh of a sheet
        /// <summary>
        /// Brings a six-view sheet up to date with its element: the schedules are filtered again on
        /// the current type and the marking plans get their overrides again (and the missing levels).
        /// </summary>
        public static void RefreshSixVSheet(ElementId sheetId, Document doc, SixViewFamilyViewCreator creator)
        {
            // Returns without a message when the document or creator is null or the id is not a
            // sheet.
            if (doc == null || creator == null || !(doc.GetElement(sheetId) is ViewSheet sheet)) return;
            var item = sheet.ItemTorbeLor();
            // A sheet with item None is not a six-view robot sheet, so it is left alone.
            if (item == RibbonItemsTorbeLorAssistant.None) return;
            // The element is found from the value stored in the sheet's ElementId_ItemCode shared
            // parameter; the sheet is left alone when no element matches.
            var element = SPManager.GetStrValue(sheet.Id, SPManager.SharedParameterNames.ElementId_ItemCode, doc, string.Empty)
                .GetElementByTorbelorIdSpValue(doc, item);
            if (element == null) return;
            var settings = new SixViewFamilyUtility(doc, item, false).SettingsModel;
            if (settings == null) return;

            // These fields must be set before ReadTypeNameAndMark, which reads CurrentDocument,
            // PickedElementId and SettingsModel.
            creator.CurrentDocument = doc;
            creator.ItemsTorbeLor = item;
            creator.SettingsModel = settings;
            creator.PickedElementId = element.Id;
            creator.ViewSheet = sheet;
            // The levels are read again, so levels added since the sheet was made can receive
            // marking plans below.
            creator.ProcessedLevels = CurrentLevelTable.GetLevelsTable(doc, true);
            creator.TopBottomLimitOffsetInCm = settings.VerticaloffsetValueTxB;
            creator.SixViewFamilyNamingHelper = new SixViewFamilyNamingHelper(item, settings, creator.ProcessedLevels, doc);
            creator.ReadTypeNameAndMark();
            var placed = sheet.PlacedViews();
            creator.Schedules = placed.OfType<ViewSchedule>().Cast<View>().ToList();
            // Marking plans are picked out of the placed views by their role; the schedules are
            // every placed schedule.
            var markingPlans = placed.Where(x => RoleOfView(x) == ViewSixVType.Marking).ToList();

            using (var t = new Transaction(doc))
            {
                t.Start("tRefreshSixVSheet");
                // Warnings are swallowed so they do not interrupt the refresh.
                t.SetWarningSwallowMode();
                try
                {
                    creator.RefreshMarkingPlansForRefreshSixVSheet(markingPlans);
                    creator.RefreshSchedulesForRefreshSixVSheet();
                }
                catch (Exception ex)
                {
                    // The message is shown, but the transaction is still committed, so changes
                    // made before the failure are kept. If the marking plans fail, the schedules
                    // are not refreshed.
                    TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                }
                t.Commit();
            }
        }

        // the type name and mark as the type carries them now; a material sheet filters on the material's mark
        private void ReadTypeNameAndMark()
        {
            // For a material, the material's mark is used unless a type is found below, in which
            // case the type mark replaces it.
            if (PickedElement is Material material)
                SettingsModel.TypeMarkValue = material.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString() ?? string.Empty;
            var type = PickedElementId.TypeSecure(CurrentDocument);
            if (type == null) return;
            var model = type.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
            // A non-empty model parameter is preferred as the type name. For example, when the
            // model is empty, type.Name is used.
            SettingsModel.TypeName = string.IsNullOrEmpty(model) ? type.Name : model;
            SettingsModel.TypeMarkValue = type.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)?.AsString() ?? string.Empty;
        }

        protected virtual void RefreshSchedulesForRefreshSixVSheet()
        {
            UpdateFilterValueInSchedules();
        }

        /// <summary>Adds the marking plans of new levels, then overrides and hides again on all of them.</summary>
        protected virtual void RefreshMarkingPlansForRefreshSixVSheet(List<View> markingPlans)
        {
            // A null list becomes an empty one, so the overrides below have a list to work on.
            MarkingPlans = markingPlans ?? new List<View>();
            if (SettingsModel.MarkingEnabledChB && PickedElement != null)
            {
                // A plan without a level yields null here, which matches no level id.
                var present = MarkingPlans.Select(x => x.GenLevel?.Id.IntegerValue()).ToList();
                // The checked levels that have no marking plan yet are the ones that get a new
                // plan.
                var missing = CheckedLevelsIdsForLocAndMark(false).Where(x => !present.Contains(x)).Select(x => new ElementId(x)).ToList();
                if (missing.Any())
                {
                    var added = CreateMarkingPlans(missing);
                    foreach (var plan in added) CreateAndSetValuesToSharedParameters(plan, ViewSixVType.Marking);
                    // The new plans go below the lowest viewport on the sheet, aligned with the
                    // left edge of the title block. For example, if the lowest viewport's bottom
                    // is at Y = 0.5 ft, they are placed at 0.5 ft minus the SheetGapMm gap. An
                    // empty sheet uses the title-block corner instead.
                    var below = ViewSheet.PlacedViews().Select(x => LowestPoint(x)).DefaultIfEmpty(GetUpperLeftCornerOfTitleBlock(true)).OrderBy(x => x.Y).First();
                    InsertViewsOnSheetHelper(new XYZ(GetUpperLeftCornerOfTitleBlock(true).X, below.Y - gUtil.ConvertMillimetresToFeet(SheetGapMm), 0), XYZ.Zero, added, string.Empty, ViewSixVType.Marking, out _);
                    MarkingPlans.AddRange(added);
                }
            }
            // Overrides and hiding are applied to all marking plans, old and new.
            OverrideGraphicForSelectedTypeElementsOnMarkingView(MarkingPlans, true);
            HidingNotNeededElementsOnMarkingView(MarkingPlans);
        }

        private XYZ LowestPoint(View view)
        {
            using (var collector = new FilteredElementCollector(CurrentDocument))
            {
                var viewport = collector.OfClass(typeof(Viewport)).Cast<Viewport>().FirstOrDefault(x => x.ViewId == view.Id);
                // A view with no viewport on the sheet counts as lying at the title-block corner.
                return viewport?.GetBoxOutline().MinimumPoint ?? GetUpperLeftCornerOfTitleBlock(true);
            }
        }
        #endregion

        #region Hiding section markers
        /// <summary>
        /// In the plan, hides the marker of every robot section that belongs to another six-view
        /// sheet (another ViewUid); sections of its own sheet and sections not made by a robot stay.
        /// Needs an open transaction.
        /// </summary>
        public static void HideAllNotNeededSectionsOnView(View view)
        {
            // Only plans that are not templates are touched.
            if (!(view is ViewPlan) || view.IsTemplate) return;
            var doc = view.Document;
            // When the plan has no ViewUid, every section that has one counts as foreign.
            var ownUid = SPManager.GetStrValue(view.Id, SPManager.SharedParameterNames.ViewUid, doc, string.Empty);
            List<ViewSection> sections;
            List<Element> markers;
            using (var collector = new FilteredElementCollector(doc))
                sections = collector.OfClass(typeof(ViewSection)).Cast<ViewSection>().Where(x => !x.IsTemplate).ToList();
            // the marker (viewer element) of a section bears the section's name
            using (var collector = new FilteredElementCollector(doc))
                markers = collector.WhereElementIsNotElementType().Where(x => !(x is View) && x.Category != null).ToList();
            // Sections without a ViewUid were not made by a robot and are never foreign; names are
            // collected because markers are matched by name.
            var foreign = new HashSet<string>(sections.Where(x =>
            {
                var uid = SPManager.GetStrValue(x.Id, SPManager.SharedParameterNames.ViewUid, doc, string.Empty);
                return !string.IsNullOrEmpty(uid) && uid != ownUid;
            }).Select(x => x.Name));
            // Markers that are already hidden or cannot be hidden are skipped, so HideElements
            // receives only ids it can act on.
            var toHide = markers.Where(x => foreign.Contains(x.Name) && !x.IsHidden(view) && x.CanBeHidden(view)).Select(x => x.Id).ToList();
            if (toHide.Any()) view.HideElements(toHide);
        }

        /// <summary>
        /// singleMode: the active plan, or the plans of the active sheet; otherwise every plan made
        /// by a six-view robot. Inside the caller's transaction.
        /// </summary>
        public static void HideSections(Document doc, bool singleMode)
        {
            // When singleMode is false, null is passed, which selects every robot plan.
            foreach (var plan in PlansToClean(doc, singleMode ? doc.ActiveView : null))
                HideAllNotNeededSectionsOnView(plan);
        }

        private static List<View> PlansToClean(Document doc, View activeView)
        {
            if (activeView is ViewSheet sheet) return sheet.PlacedViews().OfType<ViewPlan>().Cast<View>().ToList();
            if (activeView is ViewPlan) return new List<View> { activeView };
            // Any other kind of active view yields no plans.
            if (activeView != null) return new List<View>();
            // A plan counts as a robot plan when it has a non-empty ViewUid and is not a template.
            using (var collector = new FilteredElementCollector(doc))
                return collector.OfClass(typeof(ViewPlan)).Cast<View>()
                    .Where(x => !x.IsTemplate && !string.IsNullOrEmpty(SPManager.GetStrValue(x.Id, SPManager.SharedParameterNames.ViewUid, doc, string.Empty)))
                    .ToList();
        }

        /// <summary>
        /// Hides the foreign section markers on the plans of the given sheets (null: every plan made
        /// by a six-view robot), one transaction per plan, under a progress window that can stop it.
        /// </summary>
        public static void HideSectionsWithAbortingUi(Document doc, List<ElementId> sheetIds)
        {
            if (doc == null) return;
            // With given ids, those that are not sheets are dropped, and each remaining sheet
            // contributes its placed plans.
            var plans = sheetIds == null
                ? PlansToClean(doc, null)
                : sheetIds.Select(doc.GetElement).OfType<ViewSheet>().SelectMany(x => x.PlacedViews().OfType<ViewPlan>()).Cast<View>().ToList();
            if (!plans.Any()) return;
            var abortHandler = new AbortHandler(RibbonItemsTorbeLorAssistant.None, true,
                $"Masquage des coupes des autres feuilles 6V sur {plans.Count} plan(s).");
            try
            {
                foreach (var plan in plans)
                {
                    // One transaction per plan, so plans finished before a stop keep their
                    // changes.
                    using (var t = new Transaction(doc))
                    {
                        t.Start("tHideSomeSections");
                        HideAllNotNeededSectionsOnView(plan);
                        t.Commit();
                    }
                    abortHandler.RefreshBlueViewWithNewData(ViewSixVType.Marking, plan.Name, ViewSixVType.None);
                    // The loop ends when TerminateLongProcessException is thrown inside it; the
                    // exception is caught below.
                    abortHandler.CheckIfMayContinue();
                }
            }
            catch (TerminateLongProcessException)
            {
            }
            // The progress window is closed both after a full run and after a stop.
            abortHandler.ResultSuccessEnding();
        }
        #endregion
    }
}
