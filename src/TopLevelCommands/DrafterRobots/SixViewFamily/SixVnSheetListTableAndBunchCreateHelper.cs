/*
 * Drives the page that lists six-view sheets and creates them in bunches. The constructor stores
 * the document and ribbon item, then calls the overridable MainMethod. MainMethod fills a model
 * with the document, new sheet data models, the page instance and this class's methods as
 * callbacks, and constructing the view model on it is all that is needed. The page then calls back
 * to create or refresh one sheet or to open a 3D explorer. A TerminateBunchCreationException sets
 * Result to Cancelled; any other exception shows its message and leaves Result at Succeeded.
 */
#region Namespaces

using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.InstantRobots;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    public class SixVnSheetListTableAndBunchCreateHelper
    {
        #region Constructors

        /// <summary>
        /// Starts at Succeeded, and only the terminate exception lowers it to Cancelled, so callers
        /// read it after construction.
        /// </summary>
        public Result Result { get; set; } = Result.Succeeded;

        public SixVnSheetListTableAndBunchCreateHelper(RibbonItemsTorbeLorAssistant torbelorItem, ExternalCommandData commandData)
        {
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            Document = doc;
            TorbeLorAssistant = torbelorItem;
            // MainMethod is virtual and runs inside this constructor, so an override runs before
            // any derived constructor body and may rely only on Document and TorbeLorAssistant.
            try
            {
                MainMethod();
            }
            catch (TerminateBunchCreationException)
            {
                Result = Result.Cancelled;
            }
            catch (Exception ex)
            {
                // Other errors are shown to the user but are not reflected in Result.
                TaskDialog.Show("TorbeLor", ex.Message);
            }
        }

        protected virtual void MainMethod()
        {
            // The refresh-after-create action is null here; the WSRC subclass supplies one.
            SixVnSheetListTableAndBunchCreateModel sixVnSheetListTableAndBunchCreateModel = new()
            {
                ItemsTorbeLor = TorbeLorAssistant,
                Document = Document,
                Existing6VnSheetDataModel = new Existing6VnSheetDataModel(),
                New6VnSheetDataModel = new New6VnSheetDataModel(),
                CreateOneSixVSheetAction = CreateOneSixVSheet,
                RefreshOneSixVSheetAction = RefreshOneSixVSheet,
                OpenTypeExplorerAction = OpenTypeExplorer,
                OpenMaterialTypeExplorerAction = OpenMaterialTypeExplorer,
                RefreshJustCreatedVSheetsAction = null,
                ListPage = ThisApplication.SixVnSheetListTableAndBunchCreateViewInst,
            };
            // Constructing the view model is enough to drive the page.
            new SixVnSheetListTableAndBunchCreateViewModel(sixVnSheetListTableAndBunchCreateModel);
        }

        #endregion

        #region Properties

        public Document Document { get; set; }
        public RibbonItemsTorbeLorAssistant TorbeLorAssistant { get; set; }

        #endregion

        #region Standard Methods

        public virtual void CreateOneSixVSheet(ElementId elementId, bool showUi)
        {
            // Creation goes through the picker's constructor with this helper's ribbon item, and
            // showUi is passed through.
            new SixViewFamilyPicker(TorbeLorAssistant, Document, elementId, showUi);
        }

        public virtual void RefreshOneSixVSheet(ElementId elementId)
        {

            // Uses the standard creator; the WSRC subclass overrides this with its own.
            SixViewFamilyViewCreator.RefreshSixVSheet(elementId, Document, new SixViewFamilyViewCreator());
        }

        /// <summary>
        /// Builds a 3D preview for a row's element and makes it the active view. Each init step
        /// that returns false ends quietly and no view is shown.
        /// </summary>
        public virtual void OpenTypeExplorer(ElementId elementIdIncome)
        {
            var explorerHelper = new OpenTypeExplorerHelper(Document);
            if (!explorerHelper.Init(elementIdIncome)) return;
            // For the room-only instant item, the rectangle explorer is used with only the plan
            // view.
            if (explorerHelper.ItemsTorbeLor == RibbonItemsTorbeLorAssistant.SixSLViewRoomOnlyFamilyForInstantUsage)
            {
                OpenRectangleTypeExplorer(explorerHelper.PlanView);
                return;
            }
            // A picked material gets the material variant of the utilities; any other element gets
            // the general one.
            ThreeDViewCreatorUtils _utils = explorerHelper.PickedElement is Material ? new ThreeDViewCreatorMaterialUtils() : new ThreeDViewCreatorUtils();
            _utils.PlanView = explorerHelper.PlanView;
            _utils.PickedElement = explorerHelper.PickedElement;

            var initialized = _utils.InitCategoryAndMaterial();
            if (initialized == false)
            {
                return;
            }

            // The crop box around all rooms comes after the category and material step.
            initialized = _utils.InitThreeDCroppedBoundingBoxAllRooms();
            if (initialized == false)
            {
                return;
            }

            // The material explorer below uses the same two view names.
            initialized = _utils.CreateThreeDView("xx-TorbeLor-Preview-ThreeDExplorer", "xx-TorbeLor-TypeExplorer");

            if (initialized == false)
            {
                return;
            }

            // Display setup after creation: imported categories are shown, the picked category is
            // not halftoned, then filters are applied.
            _utils.SetVisibilityAllImportedCategories(true);
            _utils.SetHalftoneForPickedObjectCategory(false);
            _utils.ApplyFiltersToView();

            // The view is activated through a UIDocument made for the stored document.
            var uiDoc = new UIDocument(Document);
            uiDoc.ActiveView = _utils.ThreeDView;
        }

        /// <summary>
        /// Same 3D preview as OpenTypeExplorer, but with the material and category given directly.
        /// If either is null, the method returns with nothing done. There is no
        /// InitCategoryAndMaterial step because both values are set here.
        /// </summary>
        public virtual void OpenMaterialTypeExplorer(Material material, Category category)
        {
            if (material == null)
            {
                return;
            }
            if (category == null)
            {
                return;
            }
            ThreeDViewCreatorMaterialUtils _utils = new ThreeDViewCreatorMaterialUtils();
            _utils.Category = category;
            _utils.Material = material;

            var initialized = _utils.InitThreeDCroppedBoundingBoxAllRooms();
            if (initialized == false)
            {
                return;
            }

            initialized = _utils.CreateThreeDView("xx-TorbeLor-Preview-ThreeDExplorer", "xx-TorbeLor-TypeExplorer");

            if (initialized == false)
            {
                return;
            }

            _utils.SetVisibilityAllImportedCategories(true);
            _utils.SetHalftoneForPickedObjectCategory(false);
            _utils.ApplyFiltersToView();

            var uiDoc = new UIDocument(Document);
            uiDoc.ActiveView = _utils.ThreeDView;
        }

        /// <summary>
        /// Rectangle preview: builds a cropped 3D view from the plan, copies the plan's graphic
        /// settings onto it, then moves and rotates the section box to follow the plan before
        /// activating the view. A null plan or a failed step returns with nothing shown.
        /// </summary>
        private void OpenRectangleTypeExplorer(ViewPlan viewPlan)
        {
            if (viewPlan == null)
            {
                return;
            }
            UIDocument uiDoc = new UIDocument(viewPlan.Document);
            ThreeDViewCreatorRectangleUtils _utils = new ThreeDViewCreatorRectangleUtils();

            _utils.PlanView = viewPlan;

            var initialized = _utils.InitThreeDCroppedBoundingBox();
            if (initialized == false)
            {
                return;
            }

            // Passes null as the second name, where the other two explorers pass a name.
            initialized = _utils.CreateThreeDView("xx-TorbeLor-Preview-ThreeDExplorer", null);

            if (initialized == false)
            {
                return;
            }

            viewPlan.CopyGraphicSettingsFromOneViewToOther(_utils.ThreeDView);

            _utils.TranslateSectionBox();
            _utils.RotateSectionBoxAccordingToPlanRotation();

            uiDoc.ActiveView = _utils.ThreeDView;
        }


        #endregion
    }
}
