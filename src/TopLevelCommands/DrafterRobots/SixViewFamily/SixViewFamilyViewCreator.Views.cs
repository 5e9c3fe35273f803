/*
 * Builds the views of a six-view sheet for one picked element or for a rectangle drawn in a plan.
 * It makes floor and ceiling plans cropped to the object's box, two elevations, sections, an
 * isometric 3D view, localisation and marking plans per level, and one schedule. Each Create
 * method returns an empty list when its settings checkbox is off or nothing usable was picked.
 * Otherwise it applies the named template, renames the view and hands it to Step. Sections and 3D
 * take their height from GetSectionBottomLimit and GetSectionTopLimit. Derived creators may
 * override these, the section lines and the marking plan family.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    public partial class SixViewFamilyViewCreator
    {
        #region Geometry of the pick
        /// <summary>
        /// The picked element's level comes first and the current plan's level is the fallback; the
        /// result is null when there is neither, and CreatePlans then builds nothing.
        /// </summary>
        protected Level BaseLevel => PickedElement?.LevelSecure() ?? CurPlanView?.GenLevel;

        /// <summary>
        /// The setting is multiplied by 10 before the millimetre conversion, so it is read in
        /// centimetres: 30 gives 300 mm, about 0.98 ft.
        /// </summary>
        protected double PlanOffsetFeet => gUtil.ConvertMillimetresToFeet(SettingsModel.PlanOffsetValueTxB * 10);

        /// <summary>The box of the picked element, or the drawn rectangle between the section limits.</summary>
        protected BoundingBoxXYZ ObjectBox()
        {
            // The element's model bounding box, taken with a null view, wins over a drawn
            // rectangle whenever an element was picked.
            var box = PickedElement?.get_BoundingBox(null);
            if (box != null) return box;
            if (PickedBoundingBoxXyz == null) return null;
            // The drawn rectangle only gives X and Y; its height comes from the same limits the
            // sections use.
            return new BoundingBoxXYZ
            {
                Min = new XYZ(PickedBoundingBoxXyz.Min.X, PickedBoundingBoxXyz.Min.Y, GetSectionBottomLimit()),
                Max = new XYZ(PickedBoundingBoxXyz.Max.X, PickedBoundingBoxXyz.Max.Y, GetSectionTopLimit(BaseLevel))
            };
        }

        /// <summary>
        /// Pushes all six faces outward by the same amount: a box from (0,0,0) to (2,2,2) grown by
        /// 1 spans (-1,-1,-1) to (3,3,3).
        /// </summary>
        private BoundingBoxXYZ Grown(BoundingBoxXYZ box, double offset)
        {
            return new BoundingBoxXYZ
            {
                Min = new XYZ(box.Min.X - offset, box.Min.Y - offset, box.Min.Z - offset),
                Max = new XYZ(box.Max.X + offset, box.Max.Y + offset, box.Max.Z + offset)
            };
        }

        /// <summary>Bottom of sections and 3D: the base level minus the vertical offset (feet).</summary>
        protected virtual double GetSectionBottomLimit()
        {
            // The vertical offset is also stored in centimetres and converted through millimetres.
            var offset = gUtil.ConvertMillimetresToFeet(TopBottomLimitOffsetInCm * 10);
            var box = PickedElement?.get_BoundingBox(null);
            var bottom = BaseLevel?.ProjectElevation ?? 0;
            // Takes the lower of the level and the element's bottom, so an element that reaches
            // below its level stays inside the cut. Example: level at 0, element bottom at -0.5 ft
            // and a 50 cm offset (about 1.64 ft) give about -2.14 ft.
            if (box != null) bottom = Math.Min(bottom, box.Min.Z);
            return bottom - offset;
        }

        /// <summary>Top of sections and 3D: the next level up (or the element's top) plus the vertical offset.</summary>
        protected virtual double GetSectionTopLimit(Level baseLevel, bool forThreeDView = false)
        {
            var offset = gUtil.ConvertMillimetresToFeet(TopBottomLimitOffsetInCm * 10);
            var baseElevation = baseLevel?.ProjectElevation ?? 0;
            var box = PickedElement?.get_BoundingBox(null);
            double top;
            // Takes the lowest level strictly above the base; the 1e-6 tolerance keeps the base
            // level itself out. With levels at 0, 10 and 20 ft and base 0 this gives 10; with no
            // higher level it gives the base plus 3000 mm.
            using (var collector = new FilteredElementCollector(CurrentDocument))
                top = collector.OfClass(typeof(Level)).Cast<Level>().Select(x => x.ProjectElevation)
                    .Where(x => x > baseElevation + 1e-6).DefaultIfEmpty(baseElevation + gUtil.ConvertMillimetresToFeet(3000)).Min();
            // Sections reach the higher of the next level and the element's top, while the 3D view
            // (forThreeDView) stops at the element's top alone; without an element both keep the
            // level-based top.
            if (box != null && !forThreeDView) top = Math.Max(top, box.Max.Z);
            if (box != null && forThreeDView) top = box.Max.Z;
            return top + offset;
        }
        #endregion

        #region Plans, elevations, sections, 3D
        protected List<View> CreatePlans(ViewFamily family)
        {
            // Floor and ceiling plans each have their own checkbox and template setting.
            var enabled = family == ViewFamily.FloorPlan ? SettingsModel.FloorPlanEnabledChB : SettingsModel.CeilingPlanEnabledChB;
            var views = new List<View>();
            var box = ObjectBox();
            if (!enabled || box == null || BaseLevel == null) return views;
            // The plan is created on the base level; a null from NewPlan means no usable view
            // family type was found.
            var plan = NewPlan(family, BaseLevel.Id);
            if (plan == null) return views;
            var isFloor = family == ViewFamily.FloorPlan;
            ApplyTemplate(plan, isFloor ? ViewType.FloorPlan : ViewType.CeilingPlan, isFloor ? SettingsModel.FloorPlanTemplatesItem : SettingsModel.CeilingPlanTemplatesItem);
            // The scope box is cleared before cropping, since a scope box would drive the crop
            // region.
            TurnOffScopeBox(plan);
            var grown = Grown(box, PlanOffsetFeet);
            // The crop rectangle is the object's box grown by the plan offset and flattened to Z
            // 0; it is kept in ObjectBoundList as well as applied to the plan.
            ObjectBoundList = gUtil.RectangleLoop(new XYZ(grown.Min.X, grown.Min.Y, 0), new XYZ(grown.Max.X, grown.Max.Y, 0));
            SetProperCropBox(ObjectBoundList, plan);
            ViewUtils.RenameView(plan, isFloor ? SixViewFamilyNamingHelper.FloorPlanViewName.FirstOrDefault() : SixViewFamilyNamingHelper.CeilingPlanViewName,
                isFloor ? Constants.ViewType.FloorPlan : Constants.ViewType.CeilingPlan);
            views.Add(plan);
            // Step receives every created view together with its six-view kind, here floor or
            // ceiling plan.
            Step(isFloor ? ViewSixVType.FloorPlan : ViewSixVType.CeilingPlan, plan);
            return views;
        }

        protected ViewPlan NewPlan(ViewFamily family, ElementId levelId)
        {
            // The view family type named in the settings is tried first, then the library's
            // default type for that family.
            var type = ViewFamilyType(SettingsModel.ViewFamilyTypeItem, family) ?? ViewUtils.TorbelorViewFamilyType(CurrentDocument, family);
            return type == null ? null : ViewPlan.Create(CurrentDocument, type.Id, levelId);
        }

        /// <summary>Elevations: sections that do not cut the object, looking at it from the south and the east.</summary>
        protected virtual List<View> CreateElevations()
        {
            var views = new List<View>();
            var box = ObjectBox();
            if (!SettingsModel.ElevationEnabledChB || box == null) return views;
            var offset = PlanOffsetFeet;
            // The depth must span the whole object from the line: the larger horizontal side plus
            // an offset on each side. A 10 by 4 ft box with a 1 ft offset gives 12 ft.
            var depth = Math.Max(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y) + 2 * offset;
            // The first line runs along the south edge (minimum Y) from west to east, the second
            // along the east edge (maximum X) from south to north, both pushed out by the plan
            // offset so they do not cut the object.
            var lines = new List<SectionLine>
            {
                new SectionLine(new XYZ(box.Min.X - offset, box.Min.Y - offset, 0), new XYZ(box.Max.X + offset, box.Min.Y - offset, 0), depth),
                new SectionLine(new XYZ(box.Max.X + offset, box.Min.Y - offset, 0), new XYZ(box.Max.X + offset, box.Max.Y + offset, 0), depth)
            };
            for (var i = 0; i < lines.Count; i++)
            {
                var view = NewSection(lines[i], SettingsModel.ElevationTemplatesItem);
                if (view == null) continue;
                // Names are matched by index; with fewer names than lines ElementAtOrDefault
                // yields null for the extra views.
                ViewUtils.RenameView(view, SixViewFamilyNamingHelper.ElevationViewName.ElementAtOrDefault(i), Constants.ViewType.Section);
                views.Add(view);
                Step(ViewSixVType.Elevation, view);
            }
            return views;
        }

        /// <summary>Section cut lines of walls, roofs, floors and ceilings; none for the other robots.</summary>
        protected virtual List<SectionLine> GetWallRoofFloorCeilingListOffsetSectionLine(double verticalOffsetValue)
        {
            // Returning an empty list here makes CreateSections fall back to its two mid-object
            // cuts.
            return new List<SectionLine>();
        }

        /// <summary>The sections of the pick; the first one is the main section.</summary>
        protected virtual List<View> CreateSections()
        {
            var views = new List<View>();
            var box = ObjectBox();
            if (!SettingsModel.SectionEnabledChB || box == null) return views;
            // Derived robots supply their own cut lines; the centimetre offset is passed as the
            // verticalOffsetValue.
            var lines = GetWallRoofFloorCeilingListOffsetSectionLine(TopBottomLimitOffsetInCm);
            if (!lines.Any())
            {
                // through the middle of the object, along X then along Y
                var offset = PlanOffsetFeet;
                var center = (box.Min + box.Max) / 2;
                // The depth reaches from the cut to the far side plus the offset: a box 4 ft deep
                // in Y with a 1 ft offset gives 2 + 1 = 3 ft.
                lines.Add(new SectionLine(new XYZ(box.Min.X - offset, center.Y, 0), new XYZ(box.Max.X + offset, center.Y, 0), box.Max.Y - center.Y + offset));
                lines.Add(new SectionLine(new XYZ(center.X, box.Min.Y - offset, 0), new XYZ(center.X, box.Max.Y + offset, 0), center.X - box.Min.X + offset));
            }
            // Custom section names, when there are any, replace the standard list as a whole.
            var names = SixViewFamilyNamingHelper.SectionViewNameCustom.Any() ? SixViewFamilyNamingHelper.SectionViewNameCustom : SixViewFamilyNamingHelper.SectionViewName;
            for (var i = 0; i < lines.Count; i++)
            {
                var view = NewSection(lines[i], SettingsModel.SectionTemplatesItem);
                if (view == null) continue;
                // A section with no listed name gets a generated unique name numbered from 1 after
                // the sheet number.
                ViewUtils.RenameView(view, names.ElementAtOrDefault(i) ?? SixViewFamilyNamingHelper.UniqueViewName($"{SixViewFamilyNamingHelper.SheetNumber} - Coupe {i + 1}"), Constants.ViewType.Section);
                views.Add(view);
                Step(ViewSixVType.Section, view);
            }
            return views;
        }

        protected ViewSection NewSection(SectionLine line, string templateName)
        {
            var type = ViewFamilyType(SettingsModel.ViewFamilyTypeItem, ViewFamily.Section) ?? ViewUtils.TorbelorViewFamilyType(CurrentDocument, ViewFamily.Section);
            // A line shorter than 1e-6 ft cannot orient a section box, so it gives no view instead
            // of a failed creation.
            if (type == null || line.Length < 1e-6) return null;
            // Every section shares the same bottom and top limits, built around the line by
            // SectionBox.
            var section = ViewSection.CreateSection(CurrentDocument, type.Id, line.SectionBox(GetSectionBottomLimit(), GetSectionTopLimit(BaseLevel)));
            ApplyTemplate(section, ViewType.Section, templateName);
            return section;
        }

        /// <summary>Isometric view whose section box is the pick (the rectangle turned like the plan).</summary>
        protected virtual List<View> CreateThreeDViews()
        {
            var views = new List<View>();
            var box = ObjectBox();
            if (!SettingsModel.ThreeDeeViewEnabledChB || box == null) return views;
            var type = ViewFamilyType(SettingsModel.ViewFamilyTypeItem, ViewFamily.ThreeDimensional) ?? ViewUtils.TorbelorViewFamilyType(CurrentDocument, ViewFamily.ThreeDimensional);
            if (type == null) return views;
            var view = View3D.CreateIsometric(CurrentDocument, type.Id);
            ApplyTemplate(view, ViewType.ThreeD, SettingsModel.ThreeDeeViewTemplatesItem);
            var sectionBox = new BoundingBoxXYZ
            {
                Min = new XYZ(box.Min.X, box.Min.Y, GetSectionBottomLimit()),
                Max = new XYZ(box.Max.X, box.Max.Y, GetSectionTopLimit(BaseLevel, true))
            };
            if (PickedBoundingBoxXyz != null && CurPlanView != null)
            {
                // the rectangle was drawn in the plan's own orientation: the box is centred on it and turned the same way
                var size = (sectionBox.Max - sectionBox.Min) / 2;
                var centre = (PickedBoundingBoxXyz.Min + PickedBoundingBoxXyz.Max) / 2;
                sectionBox = new BoundingBoxXYZ { Min = new XYZ(-size.X, -size.Y, sectionBox.Min.Z), Max = new XYZ(size.X, size.Y, sectionBox.Max.Z) };
                sectionBox = SixViewFamilyPicker.MoveAndRotateBoundingBoxForThreeDViewBaseOnScopedPlanView(CurPlanView, sectionBox, centre);
            }
            // The section box is switched on before it is set so that the view is clipped to it.
            view.IsSectionBoxActive = true;
            view.SetSectionBox(sectionBox);
            ViewUtils.RenameView(view, SixViewFamilyNamingHelper.ThreeDViewName, Constants.ViewType.ThreeD);
            views.Add(view);
            Step(ViewSixVType.ThreeD, view);
            return views;
        }
        #endregion

        #region Localisation and marking plans
        /// <summary>
        /// Levels of the localisation plans (checked levels, else the element's level) or of the
        /// marking plans (levels holding instances of the picked type), by elevation.
        /// </summary>
        protected virtual List<int> CheckedLevelsIdsForLocAndMark(bool isLoc)
        {
            var levels = new List<Level>();
            if (isLoc)
            {
                // Only checked levels whose ids still resolve to a Level are kept; other elements
                // and deleted ids are dropped.
                levels = ProcessedLevels.Where(x => x.IsChecked).Select(x => CurrentDocument.GetElement(new ElementId(x.LevelId)) as Level).Where(x => x != null).ToList();
                // With no checked level, the localisation plan falls back to the base level, and
                // to nothing if that is null as well.
                if (!levels.Any() && BaseLevel != null) levels.Add(BaseLevel);
            }
            else
            {
                var picked = PickedElement;
                // Without a category there is nothing to collect, so marking plans get no levels.
                if (picked?.Category == null) return new List<int>();
                var typeId = picked.GetTypeId();
                using (var collector = new FilteredElementCollector(CurrentDocument))
                    levels = collector.WhereElementIsNotElementType().OfCategory((BuiltInCategory)picked.Category.Id.IntegerValue())
                        .Where(x => x.Id == picked.Id || typeId != ElementId.InvalidElementId && x.GetTypeId() == typeId)
                        .Select(x => x.LevelSecure()).Where(x => x != null).ToList();
            }
            // Levels are deduplicated by id, since many instances share a level, then sorted
            // bottom to top and returned as integer ids.
            return levels.GroupBy(x => x.Id).Select(x => x.First()).OrderBy(x => x.ProjectElevation).Select(x => x.Id.IntegerValue()).ToList();
        }

        protected virtual List<View> CreateLocalizationPlans()
        {
            var views = new List<View>();
            if (!SettingsModel.LocallisationEnabledChB) return views;
            foreach (var levelId in CheckedLevelsIdsForLocAndMark(true))
            {
                var plan = NewPlan(ViewFamily.FloorPlan, new ElementId(levelId));
                if (plan == null) continue;
                ApplyTemplate(plan, ViewType.FloorPlan, SettingsModel.LocalisationPlanTemplateCoBsItem);
                var level = CurrentDocument.GetElement(new ElementId(levelId));
                // Trim drops the trailing space left when the level has no name.
                ViewUtils.RenameView(plan, $"{SixViewFamilyNamingHelper.LocalisationPlanViewName} {level?.Name}".Trim(), Constants.ViewType.FloorPlan);
                // the element is shown in red on the whole level
                if (PickedElementId != null) plan.SetElementOverrides(PickedElementId, OverrideForPickedType());
                views.Add(plan);
                Step(ViewSixVType.Localisation, plan);
            }
            return views;
        }

        /// <summary>
        /// Derived creators may switch marking plans to ceiling plans; the naming below follows
        /// this choice.
        /// </summary>
        protected virtual ViewFamily ViewFamilyForMarkingPlans => ViewFamily.FloorPlan;

        protected virtual ViewType ViewTypeForMarkingPlans => ViewType.FloorPlan;

        /// <summary>One marking plan per level holding the type; levelIds: only these levels (refresh).</summary>
        protected virtual List<View> CreateMarkingPlans(IList<ElementId> levelIds = null)
        {
            var views = new List<View>();
            if (!SettingsModel.MarkingEnabledChB) return views;
            // Given levelIds (a refresh) are used as they are; otherwise the levels holding the
            // picked type are computed.
            var ids = levelIds?.Select(x => x.IntegerValue()).ToList() ?? CheckedLevelsIdsForLocAndMark(false);
            foreach (var levelId in ids)
            {
                var plan = NewPlan(ViewFamilyForMarkingPlans, new ElementId(levelId));
                if (plan == null) continue;
                ApplyTemplate(plan, ViewTypeForMarkingPlans, SettingsModel.MarkingPlanTemplatesItem);
                var level = CurrentDocument.GetElement(new ElementId(levelId));
                var shortName = ProcessedLevels.FirstOrDefault(x => x.LevelId == levelId)?.ShortName;
                // The level's short name from ProcessedLevels is used when set, else the level's
                // own name.
                ViewUtils.RenameView(plan, SixViewFamilyNamingHelper.MarkingPlanViewName(string.IsNullOrEmpty(shortName) ? level?.Name : shortName),
                    ViewFamilyForMarkingPlans == ViewFamily.CeilingPlan ? Constants.ViewType.CeilingPlan : Constants.ViewType.FloorPlan);
                views.Add(plan);
                Step(ViewSixVType.Marking, plan);
            }
            return views;
        }

        protected OverrideGraphicSettings OverrideForPickedType()
        {
            // Red lines of weight 10 in projection and cut, plus a red solid fill on surfaces and
            // cuts when the document has a solid fill pattern.
            var red = new Color(255, 0, 0);
            var settings = new OverrideGraphicSettings();
            settings.SetProjectionLineColor(red);
            settings.SetCutLineColor(red);
            settings.SetProjectionLineWeight(10);
            settings.SetCutLineWeight(10);
            // Without a solid fill pattern only the lines turn red.
            var solid = CurrentDocument.SolidFillFillPatternElement();
            if (solid != null)
            {
                settings.SetSurfaceForegroundPatternId(solid.Id);
                settings.SetSurfaceForegroundPatternColor(red);
                settings.SetCutForegroundPatternId(solid.Id);
                settings.SetCutForegroundPatternColor(red);
            }
            return settings;
        }

        /// <summary>
        /// On each marking plan: elements of the picked type in red, the other elements of the
        /// category faded; each element's overrides are replaced, so a refresh (reset) needs no
        /// clearing first.
        /// </summary>
        public virtual void OverrideGraphicForSelectedTypeElementsOnMarkingView(List<View> views, bool reset = false)
        {
            var picked = PickedElement;
            if (picked?.Category == null || views == null) return;
            var typeId = picked.GetTypeId();
            List<Element> elements;
            using (var collector = new FilteredElementCollector(CurrentDocument))
                elements = collector.WhereElementIsNotElementType().OfCategory((BuiltInCategory)picked.Category.Id.IntegerValue()).ToList();
            var faded = new OverrideGraphicSettings();
            faded.SetSurfaceTransparency(50);
            faded.SetHalftone(true);
            var pickedType = OverrideForPickedType();
            foreach (var view in views.Where(x => x != null))
            {
                foreach (var element in elements)
                {
                    // Same matching rule as for the marking levels: the picked element or any
                    // instance of its type.
                    var same = element.Id == picked.Id || typeId != ElementId.InvalidElementId && element.GetTypeId() == typeId;
                    // Setting the overrides replaces any earlier overrides on the element, so a
                    // second pass simply overwrites the first.
                    view.SetElementOverrides(element.Id, same ? pickedType : faded);
                }
            }
        }

        /// <summary>Marking plans show no rooms (except for rooms) and no foreign section marker.</summary>
        public virtual void HidingNotNeededElementsOnMarkingView(List<View> views)
        {
            if (views == null) return;
            var rooms = CurrentDocument.Settings.Categories[BuiltInCategory.OST_Rooms];
            foreach (var view in views.Where(x => x != null))
            {
                // Rooms are hidden only for robots other than Room and only when no template
                // controls the view, since a template would own category visibility.
                if (ItemsTorbeLor != RibbonItemsTorbeLorAssistant.Room && rooms != null && view.CanCategoryBeHidden(rooms.Id) && view.ViewTemplateId == ElementId.InvalidElementId)
                    view.SetCategoryHidden(rooms.Id, true);
                // Section markers not needed on the sheet are hidden on every marking plan.
                HideAllNotNeededSectionsOnView(view);
            }
        }
        #endregion

        #region Schedules
        /// <summary>A schedule of the picked category, with the schedule template, filtered to the type later.</summary>
        protected virtual List<View> CreateSchedules(bool isSecond = false)
        {
            var views = new List<View>();
            if (!SettingsModel.ScheduleEnabledChB) return views;
            var category = PickedElement?.Category;
            // The personalised booklet with nothing picked falls back to a room schedule.
            if (category == null && ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Booklet6Personalized)
                category = CurrentDocument.Settings.Categories[BuiltInCategory.OST_Rooms];
            if (category == null) return views;
            var schedule = NewScheduleInstance(category.Id);
            if (schedule == null) return views;
            ApplyTemplate(schedule, ViewType.Schedule, SettingsModel.InstanceScheduleTemplatesItem);
            // isSecond gives a second schedule its own name so the two don't collide.
            schedule.Name = isSecond ? SixViewFamilyNamingHelper.SecondScheduleViewName : SixViewFamilyNamingHelper.ScheduleViewName;
            views.Add(schedule);
            Step(ViewSixVType.Schedule, schedule);
            return views;
        }

        protected virtual ViewSchedule NewScheduleInstance(ElementId categoryId)
        {
            return ViewSchedule.CreateSchedule(CurrentDocument, categoryId);
        }

        /// <summary>
        /// Each schedule keeps only the picked type: a filter "equals" on the type mark (the room
        /// number for rooms, the material mark for a material takeoff). Inside a transaction.
        /// </summary>
        protected void UpdateFilterValueInSchedules()
        {
            foreach (var schedule in Schedules.OfType<ViewSchedule>())
            {
                // a template that drives the filters would refuse the change
                schedule.ViewTemplateId = ElementId.InvalidElementId;
                BuiltInParameter parameter;
                string value;
                if (PickedElement is Room room)
                {
                    parameter = BuiltInParameter.ROOM_NUMBER;
                    value = room.Number;
                }
                else if (SettingsModel.MaterialElementIdInt != 0)
                {
                    parameter = BuiltInParameter.ALL_MODEL_MARK;
                    value = SettingsModel.TypeMarkValue;
                }
                else if (!string.IsNullOrEmpty(SettingsModel.TypeMarkValue))
                {
                    parameter = BuiltInParameter.ALL_MODEL_TYPE_MARK;
                    value = SettingsModel.TypeMarkValue;
                }
                else
                {
                    // no type (rectangle, 2D com): no filter
                    if (PickedElementId == null || PickedElementId == ElementId.InvalidElementId) continue;
                    parameter = BuiltInParameter.ALL_MODEL_TYPE_NAME;
                    // A type that cannot be found gives an empty filter value, not a skipped
                    // schedule.
                    value = PickedElementId.TypeSecure(CurrentDocument)?.Name ?? string.Empty;
                }
                // Material takeoffs need the material's field of that parameter, not the
                // element's.
                SetScheduleFilter(schedule, parameter, value, SettingsModel.MaterialElementIdInt != 0 ? ScheduleFieldType.Material : (ScheduleFieldType?)null);
            }
        }

        private static void SetScheduleFilter(ViewSchedule schedule, BuiltInParameter parameter, string value, ScheduleFieldType? fieldType)
        {
            var definition = schedule.Definition;
            var parameterId = new ElementId(parameter);
            ScheduleField field = null;
            // When several fields carry the parameter, the last match wins.
            for (var i = 0; i < definition.GetFieldCount(); i++)
                if (definition.GetField(i).ParameterId == parameterId && (fieldType == null || definition.GetField(i).FieldType == fieldType)) field = definition.GetField(i);
            if (field == null)
            {
                // The field is added when missing, preferring one of the requested field type;
                // with no schedulable field for the parameter, no filter is set.
                var schedulable = definition.GetSchedulableFields().Where(x => x.ParameterId == parameterId)
                    .OrderBy(x => fieldType == null || x.FieldType == fieldType ? 0 : 1).FirstOrDefault();
                if (schedulable == null) return;
                field = definition.AddField(schedulable);
            }
            // Existing filters on the field are removed from the end so the remaining indices stay
            // valid; only one equality filter is left.
            for (var i = definition.GetFilterCount() - 1; i >= 0; i--)
                if (definition.GetFilter(i).FieldId == field.FieldId) definition.RemoveFilter(i);
            // A null value becomes an empty string in the filter.
            definition.AddFilter(new ScheduleFilter(field.FieldId, ScheduleFilterType.Equal, value ?? string.Empty));
        }
        #endregion

        #region Tags
        /// <summary>Description tags (DescriptionTagsItem) of the pick on its plans, elevations and sections.</summary>
        protected virtual void InsertTagsOnViews()
        {
            var picked = PickedElement;
            if (picked == null || string.IsNullOrEmpty(SettingsModel.DescriptionTagsItem)) return;
            var box = picked.get_BoundingBox(null);
            if (box == null) return;
            // Tags are placed at the centre of the picked element's box in every view.
            var centre = (box.Min + box.Max) / 2;
            foreach (var view in FloorPlans.Concat(CeilingPlans).Concat(Elevations).Concat(SectionViews).Where(x => x != null))
            {
                // Rooms get a room tag only in plans; elevations and sections stay untagged.
                if (picked is Room room)
                {
                    if (view is ViewPlan plan) ViewExtensions.PlaceRoomTagInPlanView(plan, SettingsModel.DescriptionTagsItem, room);
                    continue;
                }
                var symbol = GetTagSymbol(SettingsModel.DescriptionTagsItem, CurrentDocument, SettingsModel.TagElementIdInt);
                // A missing tag type stops tagging on all remaining views, not only on this one.
                if (symbol == null) return;
                // The setting's category id picks multi-category tagging or tagging by category.
                var mode = SettingsModel.TagElementIdInt == (int)BuiltInCategory.OST_MultiCategoryTags ? TagMode.TM_ADDBY_MULTICATEGORY : TagMode.TM_ADDBY_CATEGORY;
                // Each tag is created with a leader and horizontal orientation, then switched to
                // the named tag type.
                var tag = IndependentTag.Create(CurrentDocument, view.Id, new Reference(picked), true, mode, TagOrientation.Horizontal, centre);
                tag.ChangeTypeId(symbol.Id);
            }
        }

        protected void SetTorbelorRobotNumberSpForElementId(ElementId elementId)
        {
            var element = elementId == null ? null : CurrentDocument.GetElement(elementId);
            if (element == null || ViewSheet == null) return;
            // Stores the sheet number in the element's target sheet shared parameter; nothing is
            // written before a sheet exists.
            SPManager.CreateAndSetValuesToSharedParametersHelper(element, SPManager.SharedParameterNames.TargetSheetNumber, ViewSheet.SheetNumber, false);
        }
        #endregion

        #region View helpers
        public void TurnOffScopeBox(ViewPlan view)
        {
            var parameter = view?.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP);
            // Clearing the scope box is skipped when the parameter is missing or read-only.
            if (parameter != null && !parameter.IsReadOnly) parameter.Set(ElementId.InvalidElementId);
        }

        public void SetProperCropBox(CurveLoop loop, ViewPlan view)
        {
            if (loop == null || view == null) return;
            view.CropBoxActive = true;
            view.CropBoxVisible = true;
            // The crop is switched on and made visible before its shape is set to the given loop.
            view.GetCropRegionShapeManager().SetCropShape(loop);
        }

        public void SetAnnotationCrop(View view, double offsetMm)
        {
            if (view == null) return;
            // Annotation crop is switched on, then all four sides get the same offset converted
            // from millimetres.
            view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE)?.Set(1);
            var offset = gUtil.ConvertMillimetresToFeet(offsetMm);
            var manager = view.GetCropRegionShapeManager();
            manager.LeftAnnotationCropOffset = offset;
            manager.RightAnnotationCropOffset = offset;
            manager.TopAnnotationCropOffset = offset;
            manager.BottomAnnotationCropOffset = offset;
        }

        protected void ApplyTemplate(View view, ViewType viewType, string templateName)
        {
            var templateId = ViewTemplateId(viewType, templateName);
            // An unknown template name leaves the view without a template instead of failing.
            if (view != null && templateId != null) view.ViewTemplateId = templateId;
        }
        #endregion

        #region Lookups
        /// <summary>Id of the view template of that type and name in the document, or null.</summary>
        public ElementId ViewTemplateId(ViewType viewType, string templateName) =>
            SixViewFamilyUtility.ViewTemplateId(CurrentDocument, viewType, templateName);

        public ViewFamilyType ViewFamilyType(string typeName, ViewFamily viewFamily) =>
            SixViewFamilyUtility.FindViewFamilyType(CurrentDocument, typeName, viewFamily);

        /// <summary>The tag type of that name (in that category when given), or null.</summary>
        public static FamilySymbol GetTagSymbol(string tagName, Document doc, int categoryId = 0) =>
            SixViewFamilyUtility.FindFamilySymbol(doc, categoryId, tagName);
        #endregion
    }
}
