/*
 * Builds a sheet of section views, schedules and marking plans for walls, roofs, floors and
 * ceilings, driven either by one picked element or by a chosen material. When a material is set
 * (MaterialElementIdInt not zero), the picked element is widened into PickedElementIdsForMaterial,
 * with one element per type that holds a material sharing the chosen material's Model value.
 * CreateSectionsHelper then makes one section per entry and records it in
 * SectionsByLargestObjectId. Later passes walk that dictionary, switch PickedElementId and reload
 * the category's SettingsModel before placing short, large and middle material tags and sheet
 * titles. InsertShortMaterialTags must run before InsertLargeMaterialTag on each view, because it
 * builds the section profile that the large tag reads.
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
    /// <summary>
    /// Service class for create Six views of Family
    /// </summary>
    internal class SixViewFamilyViewCreatorWSRC : SixViewFamilyViewCreator
    {
        /// <summary>
        /// Minimum section size in millimetres. It sets the far clip offset of every section, the
        /// wall offset lines, and half of it is the smallest margin above and below a floor, roof
        /// or ceiling section.
        /// </summary>
        public const int minSectionWidthHeightMm = 500;

        /// <summary>
        /// Integer id of the material tag category, passed to GetTagSymbol so that short, middle
        /// and large material tags are looked up among material tag families.
        /// </summary>
        private const int MaterialTagsCategoryId = (int)BuiltInCategory.OST_MaterialTags;

        /// <summary>
        /// Id of the chosen material, copied from the settings in the constructor. Zero means
        /// element mode with no material. ReinitSettingsModel writes it back into every freshly
        /// loaded SettingsModel.
        /// </summary>
        private int MaterialElementIdInt { get; set; }

        /// <summary>
        /// Target layer width used to choose the layer for the large tag when the material appears
        /// in more than one layer. ReinitSettingsModel restores it after the settings are reloaded.
        /// </summary>
        private double MaterialWidth { get; set; }

        /// <summary>
        /// Reset to an empty list before the tags of each section are placed.
        /// </summary>
        private List<IndependentTag> ShortMaterialTags = new List<IndependentTag>();
        /// <summary>
        /// Large tag placed on the section currently being tagged. It is cleared before each
        /// section, so ReplaceLargeTagToMiddleTag only acts on a tag from the same pass.
        /// </summary>
        private IndependentTag LargeTag = null;

        /// <summary>
        /// Layer profile of PickedElementId on the current section. InsertShortMaterialTags
        /// rebuilds it, and the large tag placement and tag spreading read the same instance
        /// afterwards.
        /// </summary>
        private ObjectProfillOnSection ObjectProfillOnSection = null;

        /// <summary>
        /// Categories scanned by PickedElementByMaterial, one pass per category, when searching
        /// elements that contain the chosen material.
        /// </summary>
        private List<BuiltInCategory> TypesWSRC = new List<BuiltInCategory>()
        {
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Roofs,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Ceilings
        };

        /// <summary>
        /// Maps the integer id of each element a section was cut through to that section view.
        /// CreateSectionsHelper fills it and the tagging and title passes iterate it.
        /// Dictionary.Add throws if the same element id is added twice.
        /// </summary>
        private Dictionary<int, View> SectionsByLargestObjectId = new Dictionary<int, View>();

        /// <summary>
        /// Constructor 
        /// </summary>
        public SixViewFamilyViewCreatorWSRC()
        {

        }

        /// <summary>
        /// Main Constructor - Used for create new sheet and elements on this sheet
        /// </summary>
        /// <param name="itemsTorbeLor">selected command</param>
        /// <param name="settingsModel">SettingsModel to describe parameters of this item</param>
        /// <param name="pickedElementId">Picked Element Ic by User</param>
        /// <param name="processedLevels">List of levels which was selected by User</param>
        /// <param name="doc"> Revit document</param>
        public SixViewFamilyViewCreatorWSRC(RibbonItemsTorbeLorAssistant itemsTorbeLor, SettingsModel settingsModel, ElementId pickedElementId,
            List<CurrentLevelTable> processedLevels, Document doc)
        {
            // A missing document, settings or picked id leaves the object unconfigured and skips
            // building entirely.
            if (doc == null) return;
            if (settingsModel == null) return;
            if (pickedElementId == null) return;
            CurrentDocument = doc;
            ItemsTorbeLor = itemsTorbeLor;
            SettingsModel = settingsModel;
            PickedElementId = pickedElementId;

            ProcessedLevels = processedLevels;
            MaterialElementIdInt = SettingsModel.MaterialElementIdInt;
            MaterialWidth = SettingsModel.MaterialWidth;
            // The vertical offset is kept as a raw setting value. The limit methods multiply it by
            // 10 before treating it as millimetres.
            TopBottomLimitOffsetInCm = SettingsModel.VerticaloffsetValueTxB;
            // Seeds the list with the picked element. In element mode the next call returns at
            // once, so this stays the only entry. In material mode the next call replaces the
            // list.
            PickedElementIdsForMaterial.Add(pickedElementId);
            PickedElementsByMaterialTheSameCategory();
            MainConstructorHelper();
        }

        /// <summary>
        /// Additional refresh ma based on chosen material
        /// </summary>
        protected override void RefreshSchedulesForRefreshSixVSheet()
        {
            // On refresh, the schedule type name comes from the material's Model parameter, or
            // from the material name when that is empty.
            if (CurrentDocument.GetElement(new ElementId(MaterialElementIdInt)) is Material material)
            {
                var typeName = material.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
                SettingsModel.TypeName = !string.IsNullOrEmpty(typeName) ? typeName : material.Name;
            }
            base.RefreshSchedulesForRefreshSixVSheet();
        }

        /// <summary>
        /// Additional refresh ma based on chosen material
        /// </summary>
        /// <param name="markingPlans">markingPlans</param>
        protected override void RefreshMarkingPlansForRefreshSixVSheet(List<View> markingPlans)
        {
            // On a refresh the stored picked id can be the material itself. In that case the first
            // instance of the saved category becomes the element to work from, and the list of
            // elements is rebuilt from it.
            if (CurrentDocument.GetElement(PickedElementId) is Material material)
            {
                MaterialElementIdInt = material.Id.IntegerValue();
                var categoryElementId = SettingsModel.CategoryElementId;
                // Leaving early here skips the base refresh of the marking plans.
                if (categoryElementId == null) return;
                var category = (BuiltInCategory)categoryElementId.IntegerValue();
                if (category == BuiltInCategory.INVALID) return;
                var elementsCollector = new FilteredElementCollector(CurrentDocument);
                var firstElementId = elementsCollector.WhereElementIsNotElementType().OfCategory(category)
                    .ToElementIds().FirstOrDefault();
                elementsCollector.Dispose();
                // PickedElementId is set before the null check, so an empty category leaves it
                // null and the base refresh is skipped.
                PickedElementId = firstElementId;
                if (firstElementId == null) return;
                SettingsModel.MaterialElementIdInt = material.Id.IntegerValue();
                PickedElementsByMaterialTheSameCategory();
            }
            else
            {
                // For a non-material id the current element is appended as it is. No duplicate
                // check is made here.
                PickedElementIdsForMaterial.Add(PickedElementId);
            }
           
            base.RefreshMarkingPlansForRefreshSixVSheet(markingPlans);
        }

        private void InitCustomSettingsForNamingHelper()
        {
            // The custom section name starts as a copy of the default section view name before any
            // section is created.
            SixViewFamilyNamingHelper.SectionViewNameCustom = SixViewFamilyNamingHelper.SectionViewName;
        }

        /// <summary>
        /// If ElementId is a material  - this method update PickedElementId by first founded Element with this material
        /// </summary>
        protected void PickedElementByMaterial()
        {
            // Does nothing in element mode or when the picked element or the material cannot be
            // found. In those cases PickedElementId is left unchanged.
            if (SettingsModel.MaterialElementIdInt == 0) return;
            var element = CurrentDocument.GetElement(PickedElementId);
            if (element == null) return;
            if (CurrentDocument.GetElement(new ElementId(SettingsModel.MaterialElementIdInt)) is not Material
                material) return;
            // For each of the four categories, keeps the single instance holding the largest
            // volume of the material and skips ids that are already listed. The result has at most
            // one new element per category. For example, if two floors hold 3 and 5 cubic units of
            // the material, only the second floor is added.
            foreach (var categoryType in TypesWSRC)
            {
                var elementsCollector = new FilteredElementCollector(CurrentDocument);
                var firstElement = elementsCollector.WhereElementIsNotElementType().OfCategory(categoryType)
                    .Where(x => x.GetMaterialVolume(material.Id) > 0).OrderByDescending(q => q.GetMaterialVolume(material.Id)).FirstOrDefault();
                elementsCollector.Dispose();
                if (firstElement == null) continue;
                if (PickedElementIdsForMaterial.IndexOf(firstElement.Id) >= 0) continue;
                PickedElementIdsForMaterial.Add(firstElement.Id);
            }
            if (!PickedElementIdsForMaterial.Any()) return;
            // The first listed element becomes the picked one. This can be an entry that was in
            // the list before the search.
            PickedElementId = PickedElementIdsForMaterial.FirstOrDefault();
        }

        /// <summary>
        /// If ElementId is a material  - this method update PickedElementId by all founded Elements with this material and the same category of PickedElement
        /// </summary>
        protected void PickedElementsByMaterialTheSameCategory()
        {
            // Does nothing in element mode or when the picked element or the material cannot be
            // found, so the list keeps its seeded entry.
            if (SettingsModel.MaterialElementIdInt == 0) return;
            var element = CurrentDocument.GetElement(PickedElementId);
            if (element == null) return;
            if (CurrentDocument.GetElement(new ElementId(SettingsModel.MaterialElementIdInt)) is not Material material) return;
            // Materials are grouped by their Model value. string.Equals treats two nulls as equal,
            // so a material without a Model value groups with every other material that has none.
            var modelName = material.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
            var elementsCollector = new FilteredElementCollector(CurrentDocument);
            var sameModelMaterials = elementsCollector.WhereElementIsNotElementType().OfClass(typeof(Material))
                .Where(x => string.Equals(x.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString(), modelName))
                .Cast<Material>()
                .ToList();
            elementsCollector.Dispose();
            // The list is rebuilt from scratch. If nothing matches below it stays empty and
            // PickedElementId keeps its previous value.
            PickedElementIdsForMaterial = new List<ElementId>();
            foreach (var sameModelMaterial in sameModelMaterials)
            {
                // Search scope is limited to the picked element's category and, one type at a
                // time, to the types the picked element reports as valid for itself.
                foreach (var typeId in element.GetValidTypes())
                {
                    elementsCollector = new FilteredElementCollector(CurrentDocument);
                    var firstElement = elementsCollector.WhereElementIsNotElementType()
                        .OfCategory((BuiltInCategory)element.Category.Id.IntegerValue()).Where(x => x.GetTypeId().IntegerValue().Equals(typeId.IntegerValue()))
                        .Where(x => x.GetMaterialVolume(sameModelMaterial.Id) > 0).OrderByDescending(q => q.GetMaterialVolume(sameModelMaterial.Id)).FirstOrDefault();
                    elementsCollector.Dispose();
                    if (firstElement == null) continue;
                    // Only one element per type is kept. Because materials are visited in order,
                    // the first material that yields an instance of a type decides which element
                    // represents that type, even if a later material has a larger volume.
                    var existElement = PickedElementIdsForMaterial.FirstOrDefault(
                        x => x.TypeSecure(CurrentDocument).Id.IntegerValue().Equals(typeId.IntegerValue()));
                    if (existElement != null) continue;
                    PickedElementIdsForMaterial.Add(firstElement.Id);
                }

            }
            
            if (!PickedElementIdsForMaterial.Any()) return;
            PickedElementId = PickedElementIdsForMaterial.FirstOrDefault();
        }


        /// <summary>
        /// Insert Short Tags on View based on tags from settingsMOdel
        /// </summary>
        /// <param name="sectionView">sectionView / new.view</param>
        protected void InsertShortMaterialTags(View sectionView)
        {
            if (sectionView == null) return;
            // The crop region frame is hidden on the section whenever the parameter can be
            // written, even if no tag family is configured afterwards.
            var cropRegionVisible = sectionView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE);
            if (cropRegionVisible != null && !cropRegionVisible.IsReadOnly) cropRegionVisible.Set(0);
            var tagName = SettingsModel.MaterialShortTagsItem;
            if (string.IsNullOrEmpty(tagName)) return;
            FamilySymbol familySymbol = GetTagSymbol(tagName, CurrentDocument, MaterialTagsCategoryId);
            if (familySymbol == null) return;
            // Builds the layer profile of the picked element on this section. Each entry in
            // MaterialCenterModels is a layer with its centre point, which becomes a tag anchor.
            ObjectProfillOnSection = new ObjectProfillOnSection(PickedElementId, sectionView);
            var materialCenterModels = ObjectProfillOnSection.MaterialCenterModels;
            if (!materialCenterModels.Any()) return;
            // One reference to the whole element is shared by all tags. TM_ADDBY_MATERIAL lets
            // each tag report the material found at its own anchor point.
            var reference = new Reference(CurrentDocument.GetElement(PickedElementId));
            foreach (var materialCenterModel in materialCenterModels)
            {
                IndependentTag newTag;
                // In material mode, the layer chosen for the large tag gets no short tag, so that
                // layer is not labelled twice.
                if (SettingsModel.MaterialElementIdInt != 0)
                {
                    var materialCenter = GetMaterialCenterModelForLargeTag();
                    if (materialCenter != null && materialCenter.LayerNumber.Equals(materialCenterModel
                            .LayerNumber))
                    {
                        continue;
                    }
                }

                newTag = IndependentTag.Create(CurrentDocument, sectionView.Id, reference, false, TagMode.TM_ADDBY_MATERIAL,
                    TagOrientation.Horizontal, materialCenterModel.MaterialCenter);
                newTag.ChangeTypeId(familySymbol.Id);
                newTag.HasLeader = true;
                // Each short tag is stored on its layer model so that ObjectProfillOnSection can
                // align the tags later.
                materialCenterModel.ShortTag = newTag;
            }
        }

        /// <summary>
        /// GetMaterialCenterModel For LargeTag
        /// </summary>
        /// <returns>MaterialCenterModel For LargeTag</returns>
        protected MaterialCenterModel GetMaterialCenterModelForLargeTag()
        {

            // Element mode uses the first layer. Material mode keeps only the layers whose
            // material id matches and picks the one whose width is closest to the target. For
            // example, with a target of 0.45 and matching widths 0.2 and 0.5, the differences are
            // 0.25 and 0.05, so the 0.5 layer is chosen. The result is null when no profile has
            // been built or no layer matches.
            if (SettingsModel.MaterialElementIdInt == 0)
            {
                return ObjectProfillOnSection?.MaterialCenterModels.FirstOrDefault();
            }
            else
            {
                return ObjectProfillOnSection?.MaterialCenterModels.Where(x => x.MaterialId.Equals(SettingsModel.MaterialElementIdInt)).
                OrderBy(x => Math.Abs(x.MaterialWidth - SettingsModel.MaterialWidth)).FirstOrDefault();
            }
            
        }

        /// <summary>
        /// Insert Large Material Tag on View based on tags from settingsMOdel
        /// </summary>
        /// <param name="sectionView">mainSection / new.view</param>
        protected void InsertLargeMaterialTag(View sectionView)
        {
            if (sectionView == null) return;
            var cropRegionVisible = sectionView.get_Parameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE);
            if (cropRegionVisible != null && !cropRegionVisible.IsReadOnly) cropRegionVisible.Set(0);
            // Element mode uses a description tag of the category stored in TagElementIdInt and
            // tags by category. Material mode uses a material tag of the material tag category and
            // tags by material.
            var tagName = SettingsModel.MaterialElementIdInt == 0 ? SettingsModel.DescriptionTagsItem : SettingsModel.MaterialTagsItem;
            if (string.IsNullOrEmpty(tagName)) return;
            var tagElementIdInt = SettingsModel.MaterialElementIdInt == 0 ? SettingsModel.TagElementIdInt : MaterialTagsCategoryId;
            FamilySymbol familySymbol = GetTagSymbol(tagName, CurrentDocument, tagElementIdInt);
            if (familySymbol == null) return;
            // Relies on the profile built by InsertShortMaterialTags for the same view. Without
            // that profile no large tag is placed.
            if (ObjectProfillOnSection == null ||
                !ObjectProfillOnSection.MaterialCenterModels.Any()) return;
            var center = GetMaterialCenterModelForLargeTag()?.MaterialCenter;
            if (center == null) return;
            var tagMode = SettingsModel.MaterialElementIdInt == 0 ? TagMode.TM_ADDBY_CATEGORY : TagMode.TM_ADDBY_MATERIAL;
            var reference = new Reference(CurrentDocument.GetElement(PickedElementId));
            LargeTag = IndependentTag.Create(CurrentDocument, sectionView.Id, reference, false, tagMode,
                TagOrientation.Horizontal, center);
            LargeTag.ChangeTypeId(familySymbol.Id);
            LargeTag.HasLeader = true;
            // In element mode the leader end is set to free. A material tag keeps its default
            // leader end.
            if (SettingsModel.MaterialElementIdInt == 0) LargeTag.LeaderEndCondition = LeaderEndCondition.Free;
        }

        protected override void InsertTagsOnViews()
        {
            // Titles are only customised in material mode. After the loop, PickedElementId is left
            // on the last section's element.
            if (SettingsModel.MaterialElementIdInt == 0) return;
            foreach (var s in SectionsByLargestObjectId)
            {
                PickedElementId = new ElementId(s.Key);
                SetCustomTitleOnSheet(PickedElementId, s.Value);
            }
        }

        /// <summary>
        /// ExtraActions For Six Views
        /// </summary>
        protected override void ExtraActionsSixViews()
        {
            UpdateFilterValueInSchedules();
        }


        protected override void ExtraActionsSixViewsNoTransaction(bool final = false)
        {
            // This pass is skipped when called with final set to true.
            if (final) return;
            // Counter used to tell the first section apart from the rest. Only the first section
            // keeps the large tag type, and every later one is switched to the middle tag type.
            var i = 0;
            foreach (var s in SectionsByLargestObjectId)
            {
                PickedElementId = new ElementId(s.Key);
                // Each section can belong to a different category, so the settings for that
                // element's category are reloaded before tagging. Sections whose element is not a
                // wall, roof, floor or ceiling are skipped.
                if (!ReinitSettingsModel()) continue;
                s.Value.SetAsCurrent();
                // Each section gets its own transaction so that tags from one section are
                // committed before the next section is processed.
                using (var tr = new Transaction(CurrentDocument))
                {
                    tr.Start("tInsertTags");
                    try
                    {
                        ShortMaterialTags = new List<IndependentTag>();
                        InsertShortMaterialTags(s.Value);
                        LargeTag = null;
                        // Must follow InsertShortMaterialTags, which builds the layer profile that
                        // this call reads. LargeTag is nulled first so that a failure here does
                        // not leave the previous section's tag in place.
                        InsertLargeMaterialTag(s.Value);
                        ObjectProfillOnSection?.MoveLargeTagTopRightViewBorder(LargeTag);
                        // The large tag is moved toward the top right of the view first, then the
                        // remaining tags are stacked along the left border.
                        ObjectProfillOnSection?.SpreadTagsByVerticalAligneByLeftViewBorder();
                        if (SettingsModel.MaterialElementIdInt != 0) SetTorbelorRobotNumberSpForElementId(new ElementId(SettingsModel.MaterialElementIdInt));
                        if (i > 0) ReplaceLargeTagToMiddleTag();

                        if (SettingsModel.MaterialElementIdInt != 0) SetCustomTitleOnSheet(PickedElementId, s.Value);
                    }
                    catch (Exception ex)
                    {
                        // Any error is reported in a dialog and the transaction is still
                        // committed, so tags placed before the error are kept.
                        TaskDialog.Show("SixViewFamilyViewCreator", ex.Message);
                    }
                    tr.Commit();
                }
                // The section is closed once it is tagged, and the loop moves on to the next
                // entry.
                s.Value.CloseSecure();
                i++;
            }
        }

        /// <summary>
        /// Title is "Coupe " followed by the type's Model value, or by the type name when that is
        /// empty. Nothing is written if the element has no type.
        /// </summary>
        private void SetCustomTitleOnSheet(ElementId elementId, View view)
        {
            var elementType = elementId.TypeSecure(CurrentDocument);
            if (elementType == null) return;
            var typeName = elementType.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
            if (string.IsNullOrEmpty(typeName)) typeName = elementType.Name;
            var customTitle = "Coupe " + typeName;
            SixViewFamilyNamingHelper.SetParameterTitleOnSheet(view, customTitle);
        }

        /// <summary>
        /// Replace Large Tag To Middle Tag
        /// </summary>
        protected void ReplaceLargeTagToMiddleTag()
        {
            // Does nothing without a large tag from the current pass or without a configured
            // middle tag family. The tag keeps its position and only its type changes.
            if (LargeTag == null) return;
            var tagName = SettingsModel.MaterialMiddleTagsItem;
            if (string.IsNullOrEmpty(tagName)) return;
            FamilySymbol familySymbol = GetTagSymbol(tagName, CurrentDocument, MaterialTagsCategoryId);
            if (familySymbol == null) return;
            LargeTag.ChangeTypeId(familySymbol.Id);
        }

        /// <summary>
        /// Walls use the wall geometry, the passed offset and the 500 mm minimum. Floors, ceilings
        /// and roofs ignore the passed offset and use the setting value multiplied by 10 instead.
        /// Any other command returns an empty list.
        /// </summary>
        protected override List<SectionLine> GetWallRoofFloorCeilingListOffsetSectionLine(double verticalOffsetValue)
        {
            var listWallRoofFloorCeilingOffset = new List<SectionLine>();
            switch (ItemsTorbeLor)
            {
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCWall:
                    if (CurrentDocument.GetElement(PickedElementId) is not Wall wall) return listWallRoofFloorCeilingOffset;
                    listWallRoofFloorCeilingOffset = gUtil.GetWallListOffsetSectionLine(wall, verticalOffsetValue,
                        minSectionWidthHeightMm);
                    break;
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof:
                    listWallRoofFloorCeilingOffset = gUtil.GetRoofFloorCeilingListOffsetSectionLine(PickedElementId,
                        SettingsModel.VerticaloffsetValueTxB * 10, CurrentDocument);
                    break;
            }

            return listWallRoofFloorCeilingOffset;
        }

        /// <summary>
        /// Create the sheet and all views
        /// </summary>
        protected override void CreateAllViews()
        {
            // Order matters here. Sections must exist before localization plans, schedules and
            // marking plans, and CreateSectionsHelper also fills SectionsByLargestObjectId for the
            // later tagging passes.
            ViewSheet = CreateSheet();
            AbortHandler?.AbortBtnSetVisibilitySafe();
            SectionViews = CreateSectionsHelper();
            LocalizationPlans = CreateLocalizationPlans();
            Schedules = CreateSchedules();
            MarkingPlans = CreateMarkingPlans();
        }

        protected override List<View> CreateLocalizationPlans()
        {
            // Enabling localization only shows a notice. No localization plan is ever produced for
            // these categories.
            if (!SettingsModel.LocallisationEnabledChB) return new List<View>();
            else
            {
                TaskDialog.Show("Under construction", "LocalizationPlans creation functional is not yet available for this type");
                return new List<View>();
            }
        }
        protected override List<View> CreateMarkingPlans(IList<ElementId> levelIds = null)
        {
            if (!SettingsModel.MarkingEnabledChB) return new List<View>();
            else return base.CreateMarkingPlans(levelIds);
        }

        /// <summary>
        /// Ceilings are marked on ceiling plans. Walls, roofs and floors are marked on floor plans.
        /// </summary>
        protected override ViewFamily ViewFamilyForMarkingPlans => ItemsTorbeLor == RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling ? ViewFamily.CeilingPlan : ViewFamily.FloorPlan;

        protected override Autodesk.Revit.DB.ViewType ViewTypeForMarkingPlans => ItemsTorbeLor == RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling ? Autodesk.Revit.DB.ViewType.CeilingPlan : Autodesk.Revit.DB.ViewType.FloorPlan;


        protected override List<View> CreateSchedules(bool isSecond = false)
        {
            if (!SettingsModel.ScheduleEnabledChB) return new List<View>();
            else return base.CreateSchedules(isSecond);
        }

        /// <summary>
        /// Material mode builds a material takeoff for the category instead of the base schedule.
        /// </summary>
        protected override ViewSchedule NewScheduleInstance(ElementId categoryId)
        {
            if (SettingsModel.MaterialElementIdInt == 0) return base.NewScheduleInstance(categoryId);
            else return ViewSchedule.CreateMaterialTakeoff(CurrentDocument, categoryId);
        }

        /// <summary>
        /// Makes one section per listed element. The element is made current and its settings
        /// reloaded before the base CreateSections runs, and only the first view returned is kept.
        /// </summary>
        private List<View> CreateSectionsHelper()
        {
            InitCustomSettingsForNamingHelper();
            var sectionList = new List<View>();
            // One element per type that holds the material.
            foreach (var elementId in PickedElementIdsForMaterial)
            {
                PickedElementId = elementId;
                if (!ReinitSettingsModel()) continue;
                var list = CreateSections();
                if (list == null || !list.Any()) continue;
                var v = list.FirstOrDefault();
                if(v == null) continue;
                // The far clip offset is the minimum section size, converted to feet.
                var widthHeight = Util.MmToFoot(minSectionWidthHeightMm);
                // Setting the far clip offset to 500 mm keeps the section depth constant whatever
                // the element size.
                v.get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR)?.Set(widthHeight);
                sectionList.Add(v);
                SectionsByLargestObjectId.Add(elementId.IntegerValue(), v);
            }
            return sectionList;
        }

        /// <summary>
        /// The element's class decides the command. ExtrusionRoof and FootPrintRoof both match
        /// RoofBase. A null id or any other class gives None.
        /// </summary>
        protected RibbonItemsTorbeLorAssistant ItemsTorbeLorByElementId(ElementId elementId)
        {
            if (elementId == null) return RibbonItemsTorbeLorAssistant.None;
            switch (CurrentDocument.GetElement(elementId))
            {
                case Wall _:
                    return RibbonItemsTorbeLorAssistant.BSSM_WSRCWall;
                case RoofBase _:
                    return RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof;
                case Floor _:
                    return RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor;
                case Ceiling _:
                    return RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling;
            }
            return RibbonItemsTorbeLorAssistant.None;
        }

        /// <summary>
        /// Returns false, leaving the settings untouched, when the element is not one of the four
        /// classes or no settings exist for its command. The type mark is saved before the reload
        /// and restored after it. Material id and width come from the fields set in the
        /// constructor.
        /// </summary>
        protected bool ReinitSettingsModel()
        {
            var serviceCommandType = ItemsTorbeLorByElementId(PickedElementId);
            if (serviceCommandType == RibbonItemsTorbeLorAssistant.None) return false;
            ItemsTorbeLor = serviceCommandType;
            var markValue = SettingsModel.TypeMarkValue;
            var sixViewFamilyUtility = new SixViewFamilyUtility(CurrentDocument, ItemsTorbeLor, false);
            if (sixViewFamilyUtility.SettingsModel == null) return false;
            SettingsModel = sixViewFamilyUtility.SettingsModel;
            SettingsModel.MaterialElementIdInt = MaterialElementIdInt;
            SettingsModel.MaterialWidth = MaterialWidth;
            SettingsModel.TypeMarkValue = markValue;
            ReinitPropertiesForMaterialSchedule();
            return true;
        }

        protected void ReinitPropertiesForMaterialSchedule()
        {
            // In material mode, the mark shown in schedules is the material's Mark. If that is
            // empty, the Model value or the material name is used and also written back to the
            // material's Mark, which changes the document. The instance schedule template is also
            // replaced by the material schedule template.
            if (SettingsModel.MaterialElementIdInt == 0) return;
            var material = CurrentDocument.GetElement(new ElementId(MaterialElementIdInt));
            if (material == null) return;
            var markValue =  material.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString();
            if(string.IsNullOrEmpty(markValue))
            {
                markValue = material.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
                markValue = string.IsNullOrEmpty(markValue) ? material.Name : markValue;
                material.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.Set(markValue);
            }
            SettingsModel.TypeMarkValue = markValue;
            SettingsModel.InstanceScheduleTemplatesItem = SettingsModel.MaterialScheduleTemplatesItem;
        }

        protected override List<int> CheckedLevelsIdsForLocAndMark(bool isLoc)
        {
            var list = new List<int>();
            // Localization always gets an empty list. Marking collects the levels of every
            // instance sharing a type with a listed element.
            if (isLoc) return list;
            if (!PickedElementIdsForMaterial.Any()) return list;
            foreach (var pickedId in PickedElementIdsForMaterial)
            {
                var category = pickedId.BuiltInCategory(CurrentDocument);
                if (category == BuiltInCategory.INVALID) continue;
                // Instances are matched by type within the picked element's category, and only
                // those whose level can be resolved are kept.
                var typeIdInt = pickedId.TypeSecure(CurrentDocument).Id.IntegerValue();
                var elementsCollector = new FilteredElementCollector(CurrentDocument);
                var levelIds = elementsCollector.WhereElementIsNotElementType().OfCategory(category).Cast<Element>()
                    .Where(x => x.GetTypeId().IntegerValue().Equals(typeIdInt)).Where(x => GetLevelByElement(x) != null).Select(x => GetLevelByElement(x))
                    .OrderBy(x => x.ProjectElevation).Select(x => x.Id.IntegerValue()).Distinct().ToList();
                elementsCollector.Dispose();
                list.AddRange(levelIds);
            }
            // Levels from all types are merged, duplicates are removed and the result is sorted by
            // project elevation. For example, ids found at elevations 3, 0 and 3 give the 0 level
            // first, then the 3 level once.
            list = list.Distinct().Select(x => CurrentDocument.GetElement(new ElementId(x)) as Level).OrderBy(x => x.ProjectElevation).Select(x => x.Id.IntegerValue()).ToList();
            return list;
        }

        private Level GetLevelByElement(Element element)
        {
            if (element is Wall wall) return CurrentDocument.GetElement(wall.LevelId) as Level;
            if (element is Floor floor) return CurrentDocument.GetElement(floor.LevelId) as Level;
            if (element is Ceiling ceiling) return CurrentDocument.GetElement(ceiling.LevelId) as Level;
            // ExtrusionRoof derives from RoofBase, so it has to be tested before the general roof
            // case or this branch would never be reached.
            if (element is ExtrusionRoof roof) return roof.LevelSecure();
            if (element is RoofBase roofBase) return CurrentDocument.GetElement(roofBase.LevelId) as Level;
            return null;
        }

        public override void OverrideGraphicForSelectedTypeElementsOnMarkingView(List<View> views, bool reset = false)
        {
            if (PickedElementId  == null) return;
            var category = PickedElementId.BuiltInCategory(CurrentDocument);
            if (category == BuiltInCategory.INVALID) return;
            // Types of all listed elements are highlighted, not only the current element's type.
            // The category, however, is taken from the current element.
            var typeIds = PickedElementIdsForMaterial.Select(x => x.TypeSecure(CurrentDocument).Id.IntegerValue()).ToList();
            var overrideTypeTrue = OverrideType(category, true);
            var overrideTypeFalse = OverrideType(category, false);
            var elementsCollector = new FilteredElementCollector(CurrentDocument);
            var elements = elementsCollector.WhereElementIsNotElementType().OfCategory(category).Cast<Element>().ToList();
            elementsCollector.Dispose();
            foreach (var view in views)
            {
                foreach (var element in elements)
                {
                    // Only elements whose level matches the view's generating level are touched.
                    // Instances of the selected types are highlighted and unhidden, and all others
                    // are made half transparent.
                    var levelElem = element.LevelSecure();
                    if (levelElem == null) continue;
                    if (!view.GenLevel.Id.IntegerValue().Equals(levelElem.Id.IntegerValue())) continue;
                    if (typeIds.Contains(element.GetTypeId().IntegerValue()))
                    {
                        view.SetElementOverrides(element.Id, overrideTypeTrue);
                        view.UnhideElements(new List<ElementId>() {element.Id});
                    }
                    else
                    {
                        view.SetElementOverrides(element.Id, overrideTypeFalse);
                    }
                }
            }
        }
        /// <summary>
        /// Non-selected elements only get 50 percent surface transparency. Selected ones get red
        /// lines of weight 10, a nearly opaque surface, no halftone, and red fill for walls or
        /// yellow fill for other categories.
        /// </summary>
        protected OverrideGraphicSettings OverrideType(BuiltInCategory category, bool overridePickedType)
        {
            var overrideGraphicSettings = new OverrideGraphicSettings();
            if (!overridePickedType)
            {
                overrideGraphicSettings.SetSurfaceTransparency(50);
                return overrideGraphicSettings;
            }
            var fillPattern = CurrentDocument.SolidFillFillPatternElement();
            var redColor = new Color(255, 0, 0);
            var yellowColor = new Color(255, 255, 0);
            int lineWeightRed = 10;
            overrideGraphicSettings.SetProjectionLineWeight(lineWeightRed);
            overrideGraphicSettings.SetCutLineWeight(lineWeightRed);
            overrideGraphicSettings.SetProjectionLineColor(redColor);
            overrideGraphicSettings.SetCutLineColor(redColor);
            overrideGraphicSettings.SetSurfaceTransparency(1);
            overrideGraphicSettings.SetHalftone(false);
            if (category == BuiltInCategory.OST_Walls)
            {
                overrideGraphicSettings.SetSurfaceBackgroundPatternColor(redColor);
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(redColor);
                overrideGraphicSettings.SetCutBackgroundPatternColor(redColor);
                overrideGraphicSettings.SetCutForegroundPatternColor(redColor);
            }
            else
            {
                overrideGraphicSettings.SetSurfaceBackgroundPatternColor(yellowColor);
                overrideGraphicSettings.SetSurfaceForegroundPatternColor(yellowColor);
                overrideGraphicSettings.SetCutBackgroundPatternColor(yellowColor);
                overrideGraphicSettings.SetCutForegroundPatternColor(yellowColor);
            }

            // Pattern colours only show as solid fill when a solid fill pattern exists. Otherwise
            // the element's own patterns keep the override colours.
            if (fillPattern != null)
            {
                overrideGraphicSettings.SetSurfaceForegroundPatternId(fillPattern.Id);
                overrideGraphicSettings.SetSurfaceBackgroundPatternId(fillPattern.Id);
                overrideGraphicSettings.SetCutForegroundPatternId(fillPattern.Id);
                overrideGraphicSettings.SetCutBackgroundPatternId(fillPattern.Id);
            }

            return overrideGraphicSettings;
        }

        protected override double GetSectionBottomLimit()
        {
            // Walls are cut from 50 mm below their base. Other elements are cut below their bottom
            // by their thickness, with a minimum of 250 mm (half of 500). For example, a 200 mm
            // slab gets max(200, 250) = 250 mm below its bottom.
            if (ItemsTorbeLor == RibbonItemsTorbeLorAssistant.BSSM_WSRCWall)
            {
                return PickedElementId.BottomElevation(CurrentDocument) - gUtil.ConvertMillimetresToFeet(50);
            }
            else
            {
                var thickness = PickedElementId.TopElevation(CurrentDocument) - PickedElementId.BottomElevation(CurrentDocument);
                thickness = Math.Max(thickness, Util.MmToFoot(minSectionWidthHeightMm) / 2); 
                return PickedElementId.BottomElevation(CurrentDocument) - thickness;
            }
        }

        protected override double GetSectionTopLimit(Level baseLevel, bool forThreeDView = false)
        {
            // Walls are cut at their base plus the setting value multiplied by 10 and read as
            // millimetres, so a value of 120 gives 1200 mm. Other elements are cut above their top
            // by their thickness, again with a 250 mm minimum.
            if (ItemsTorbeLor == RibbonItemsTorbeLorAssistant.BSSM_WSRCWall)
            {
                return PickedElementId.BottomElevation(CurrentDocument) + gUtil.ConvertMillimetresToFeet(SettingsModel.VerticaloffsetValueTxB * 10);
            }
            else
            {
                var thickness = PickedElementId.TopElevation(CurrentDocument) - PickedElementId.BottomElevation(CurrentDocument);
                thickness = Math.Max(thickness, Util.MmToFoot(minSectionWidthHeightMm) / 2); 
                return PickedElementId.TopElevation(CurrentDocument) + thickness;
            }
        }

        public override void HidingNotNeededElementsOnMarkingView(List<View> views)
        {
            base.HidingNotNeededElementsOnMarkingView(views);

            // After the base hiding, every section marker is also hidden on each marking view.
            foreach (var view in views)
            {
                SixViewFamilyViewCreator.HideAllNotNeededSectionsOnView(view);
            }
        }

        /// <summary>
        /// Uses the material's unique id in material mode and the picked element's otherwise. The
        /// result is null when that element cannot be found.
        /// </summary>
        protected override string ParameterIdValue() =>
            (MaterialElementIdInt > 0
                ? CurrentDocument.GetElement(new ElementId(MaterialElementIdInt))
                : CurrentDocument.GetElement(PickedElementId))?.UniqueId;
    }
}
