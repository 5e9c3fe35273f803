/*
 * Builds a "picking" floor plan for the flat-based 2D workflow by duplicating a base plan,
 * switching it to a dedicated view type and template, hiding rooms outside qualifying flats and
 * all linked models, and tagging each flat's largest room on that level. Each constructor prepares
 * a different mode: an interactive one that finds any existing picking plan for later use by
 * Execute, one that only refreshes the needed types, and one that builds the plan at once from
 * settings. The static CreatePickingPlan runs every view change inside a single transaction, and
 * Execute then makes the new plan active and removes the replaced one. Required view templates,
 * view types and tag types are checked, and loaded if missing, before any plan is built.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Interfaces;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using DorbeRixLibraries.Views;
using Newtonsoft.Json;
using DBArchitecture=Autodesk.Revit.DB.Architecture;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily
{
    /// <summary>
    /// Uses the base class's refresh helpers to load missing types, and carries the view, template
    /// and tag names that the static builders read through the utility argument.
    /// </summary>
    public class SixViewFamilyUtilityForTwoDCom: SixViewFamilyUtility, ILaunchedViaExternalEvent
    {
        public const double OffsetForTags = 10;
        /// <summary>
        /// The default names below apply to the interactive and refresh constructors; the settings
        /// constructor overwrites all but the view type name through InitNamingProperties.
        /// </summary>
        private string PickingFloorPlanName { get; set; } = "x-TorbeLor-Preview-2DCom";

        private string FloorPlanTypeName { get; set; } = "xx-TorbeLor";

        private string ViewTemplateName { get; set; } = "xx-TorbeLor-2DCom-Floor-Preview";

        private string SheetExistRoomTagName { get; set; } = "xx-TorbeLor-2DCom-Description-Tag-Yes";

        private string SheetNotExistRoomTagName { get; set; } = "xx-TorbeLor-2DCom-Description-Tag-No";
        
        private SixViewFamilyViewCreator SixViewFamilyViewCreator{ get; set; }

        public Document Document { get; set; }

        public ViewPlan CurrentView { get; set; }

        public ViewPlan PickingPlan { get; set; } = null;
        /// <summary>
        /// Holds a previous picking plan after it has been renamed, so it can be deleted only once
        /// the new plan is the active view.
        /// </summary>
        private ViewPlan OldPickingPlan { get; set; } = null;
        
        public List<Flat> Flats { get; set; } = new List<Flat>();
        public CreatePickingPlanOutput PickingPlanAndTags { get; set; }
        /// <summary>
        /// When true, Execute first offers a dialog about refreshing room data before it builds
        /// anything.
        /// </summary>
        protected bool NeedRefreshRoomsSp { get; set; } = false;
        private Action<SixViewFamilyUtilityForTwoDCom> LaunchCreationPickingPlan { get; set; }

        public SixViewFamilyUtilityForTwoDCom()
        {

        }
        /// <summary>
        /// Interactive mode: on an invalid document or null view it returns with all fields at
        /// their defaults; with no flats found, Flats stays empty and no existing picking plan is
        /// looked up.
        /// </summary>
        public SixViewFamilyUtilityForTwoDCom(Document doc, ViewPlan currentView, Action<SixViewFamilyUtilityForTwoDCom> launchCreationPickingPlan, bool needRefreshRoomsSp)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (currentView == null) return;
            this.SixViewFamilyViewCreator = new SixViewFamilyViewCreator(doc);
            this.Document = doc;
            this.CurrentView = currentView;
            this.LaunchCreationPickingPlan = launchCreationPickingPlan;
            this.NeedRefreshRoomsSp = needRefreshRoomsSp;
            this.EnsureAllNeededTypesExist(doc);
            // Only entries reporting IsFlat are kept, so other groupings never get tags or count
            // as visible in the plan.
            var flats = Flat.InitFlatListFromModel(doc)?.Where(x => x.IsFlat).ToList();
            if (flats == null || !flats.Any()) return;
            this.Flats = flats;
            this.TryFindExistingPickingPlan(doc, currentView);
        }
        public SixViewFamilyUtilityForTwoDCom(Document doc, bool refreshAllNeededTypes)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (!refreshAllNeededTypes) return;
            this.SixViewFamilyViewCreator = new SixViewFamilyViewCreator(doc);
            this.Document = doc;
            this.EnsureAllNeededTypesExist(doc, true);
        }
        /// <summary>
        /// Settings mode: builds the picking plan inside the constructor, so the caller must be in
        /// a context where a transaction can be started and none is already open.
        /// </summary>
        public SixViewFamilyUtilityForTwoDCom(Document doc, List<Flat> flats, SettingsModel settingsModel, ViewPlan baseView, string viewName)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (settingsModel == null) return;
            if (string.IsNullOrEmpty(viewName)) return;
            if (baseView == null) return;
            if (flats == null || !flats.Any()) return;
            this.SixViewFamilyViewCreator = new SixViewFamilyViewCreator(doc);
            this.Document = doc;
            // Names must be set before the type check, because EnsureAllNeededTypesExist and the
            // plan builders read the template and tag names from these properties.
            this.InitNamingProperties(settingsModel, viewName);
            this.EnsureAllNeededTypesExist(doc);
            this.PickingPlanAndTags = CreatePickingPlan(this.Document, baseView, flats, this);
            if (this.PickingPlanAndTags != null)
                this.PickingPlan = this.PickingPlanAndTags.PickingPlan;
            this.MoveTagsOutsideOfFlats(flats);
        }

        private void MoveTagsOutsideOfFlats(List<Flat> flats)
        {
            if (flats == null || !flats.Any()) return;
            if (this.PickingPlanAndTags == null) return;
            if (!this.PickingPlanAndTags.TagElements.Any())
            {
                
            }
        }

        private void InitNamingProperties(SettingsModel settingsModel, string viewName)
        {
            // Both tag names receive the same settings value, so in this mode every flat gets the
            // same tag type whether or not its sheet can be created.
            this.PickingFloorPlanName = viewName;
            this.ViewTemplateName = settingsModel.MarkingPlanTemplatesItem;
            this.SheetExistRoomTagName = settingsModel.DescriptionTagsItem;
            this.SheetNotExistRoomTagName = settingsModel.DescriptionTagsItem;
        }

        /// <summary>
        /// Opens its own transactions, so it has to run where the Revit API allows changes and no
        /// transaction is open; it replaces or reuses the picking plan and then makes it the active
        /// view.
        /// </summary>
        public void Execute()
        {
            var doc = this.Document;
            var currentView = this.CurrentView;
            AskUserIfWantsRefreshTorbelorRoomsSpHelper( doc, this.NeedRefreshRoomsSp);
            // A plan found for a different level than the current view is deleted without asking,
            // since it cannot serve the current level.
            if (this.PickingPlan != null && !this.PickingPlan.GenLevel.Id.IntegerValue().Equals(currentView.GenLevel.Id.IntegerValue()))
            {
                this.DeleteExistingPickingPlan(doc, this.PickingPlan);
                this.PickingPlan = null;
            }
            if (this.PickingPlan != null)
            {
                var askIfNeedRebuildPickingPlanDialogView = new AskIfNeedRebuildPickingPlanDialogView();
                new WindowInteropHelper(askIfNeedRebuildPickingPlanDialogView).Owner = Process.GetCurrentProcess().MainWindowHandle;
                // ShowDialog returns a nullable bool; a null result counts as a refusal and the
                // existing plan is kept.
                if (askIfNeedRebuildPickingPlanDialogView.ShowDialog() ?? false)
                {
                    this.OldPickingPlan = this.PickingPlan;
                    using (Transaction t = new Transaction(doc))
                    {
                        t.Start("Rename old picking plan");
                        // Revit view names must be unique, so the old plan gets a random GUID name
                        // to free its name for the new plan, which is renamed to it.
                        this.OldPickingPlan.Name = Guid.NewGuid().ToString();
                        t.Commit();
                    }
                    this.PickingPlan = null;
                }
            }
            
            if (this.PickingPlan == null)
            {
                this.CreatePickingPlanWithProgressBar();
            }
            // Building can fail, for example when the view type is missing; in that case the old
            // plan, if renamed, is left in place.
            if (this.PickingPlan == null) return;
            // Setting ActiveView on a new UIDocument switches the open view; the old plan is
            // deleted only afterwards so it is no longer active when removed.
            new UIDocument(doc)
            {
                ActiveView = this.PickingPlan
            };
            this.DeleteExistingPickingPlan(doc, this.OldPickingPlan);
            SheetProto.SetPreviewSheetActiveAndCloseAllOpenedBaseView(doc,
                null, this.PickingPlan.Id);
        }

        

        /// <summary>
        /// Offers to update flat data from the application's stored data; with an invalid document
        /// or needRefresh false it shows nothing.
        /// </summary>
        public static void AskUserIfWantsRefreshTorbelorRoomsSpHelper(Document doc, bool needRefresh)
        {
            if (doc == null || !doc.IsValidObject) return;
            if (!needRefresh) return;
            var askIfUpdateFlatsDataDialogView = new AskIfUpdateFlatsDataDialogView();
            // Owning the dialog by Revit's main window keeps the modal window tied to Revit
            // instead of floating on its own.
            new WindowInteropHelper(askIfUpdateFlatsDataDialogView).Owner = Process.GetCurrentProcess().MainWindowHandle;
            if (askIfUpdateFlatsDataDialogView.ShowDialog() ?? false)
            {
                ThisApplication.UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage(doc);
            }
        }
        private void TryFindExistingPickingPlan(Document doc, ViewPlan currentView)
        {
            if (doc == null) return;
            if (currentView == null) return;
            var viewCollector = new FilteredElementCollector(doc);
            // Matches on both name and level, so picking plans of other levels with the same name
            // are ignored; a match that is not a ViewPlan gives null.
            this.PickingPlan = viewCollector.OfCategory(BuiltInCategory.OST_Views)
                .WhereElementIsNotElementType()
                .Cast<View>()
                .FirstOrDefault(x => x.Name == this.PickingFloorPlanName
                                     && x.LevelId.IntegerValue().Equals(currentView.LevelId.IntegerValue())) as ViewPlan;
            viewCollector.Dispose();
        }
        /// <summary>
        /// A null plan does nothing, which lets Execute call this with OldPickingPlan even when
        /// nothing was renamed.
        /// </summary>
        private void DeleteExistingPickingPlan(Document doc, ViewPlan pickedPlan)
        {
            if (doc == null) return;
            if (pickedPlan == null) return;
            UIDocument uiDocument = new UIDocument(doc);
            foreach (var openUiView in uiDocument.GetOpenUIViews())
            {
                
            }
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Delete picking plan");
                doc.Delete(pickedPlan.Id);
                t.Commit();
            }
        }
        /// <summary>
        /// Returns null on missing input or when the view cannot be duplicated; the five visualizer
        /// updates line up with the progress maximum of 5 set by CreatePickingPlanWithProgressBar.
        /// </summary>
        public static CreatePickingPlanOutput CreatePickingPlan(Document document,
            View currentView, List<Flat> flats,
            SixViewFamilyUtilityForTwoDCom utility,
            ProgressVisualizerView visualizer = null)
        {
            var output = new CreatePickingPlanOutput();
            if (document == null) return null;
            if (currentView == null) return null;
            if (flats == null || !flats.Any()) return null;
            var sixViewFamilyViewCreator = new SixViewFamilyViewCreator(document);
            using (var t = new Transaction(document))
            {
                t.Start("Create picking plan");
                visualizer?.Update(1, "");
                output.PickingPlan = PlanCreatorHelper(currentView, sixViewFamilyViewCreator, utility) as ViewPlan;
                // Leaving the using block without Commit makes the disposed transaction roll back,
                // so nothing from a failed run stays in the model.
                if (output.PickingPlan == null) return null;
                visualizer?.Update(1, "");
                HideAllRoomsWhichNotInFlats(flats, output.PickingPlan);
                visualizer?.Update(1, "");
                HideOnViewAllLinkedFiles(output.PickingPlan);
                visualizer?.Update(1, "");
                output.TagElements = AddTagToAllFlatsLargestRooms(flats, output.PickingPlan, utility);
                visualizer?.Update(1, "");
                t.Commit();
            }
            return output;
        }

        /// <summary>
        /// Each of the four checks loads only its own missing item, unless refreshAnyWay forces all
        /// four to reload; the example document is fetched again for each item that needs it.
        /// </summary>
        private void EnsureAllNeededTypesExist(Document doc,  bool refreshAnyWay = false)
        {
            Document exampleDoc = null;
            if (SixViewFamilyViewCreator.ViewTemplateId(ViewType.FloorPlan, this.ViewTemplateName) == null || refreshAnyWay)
            {
                exampleDoc = ExampleDoc(doc);
                this.RefreshViewTemplate(doc, exampleDoc, ViewType.FloorPlan, this.ViewTemplateName);
            }
            if (this.SixViewFamilyViewCreator.ViewFamilyType(this.FloorPlanTypeName, ViewFamily.FloorPlan) == null || refreshAnyWay)
            {
                exampleDoc = ExampleDoc(doc);
                this.RefreshViewFamilyTypesSelectedItem(doc, exampleDoc, this.FloorPlanTypeName, string.Empty,
                    ViewFamily.FloorPlan);
            }
            if (SixViewFamilyViewCreator.GetTagSymbol(this.SheetExistRoomTagName, doc) == null || refreshAnyWay)
            {
                exampleDoc = ExampleDoc(doc);
                this.RefreshTagTypes(doc, exampleDoc, (int)BuiltInCategory.OST_RoomTags, this.SheetExistRoomTagName);
            }
            if (SixViewFamilyViewCreator.GetTagSymbol(this.SheetNotExistRoomTagName, doc) == null || refreshAnyWay)
            {
                exampleDoc = ExampleDoc(doc);
                this.RefreshTagTypes(doc, exampleDoc, (int)BuiltInCategory.OST_RoomTags, this.SheetNotExistRoomTagName);
            }
        }
        /// <summary>
        /// Runs inside the caller's transaction; it returns null when the view type is missing or
        /// duplication gives nothing, and otherwise applies template, type and name in that order.
        /// </summary>
        private static View PlanCreatorHelper(View baseView, SixViewFamilyViewCreator sixViewFamilyViewCreator, SixViewFamilyUtilityForTwoDCom utility)
        {
            ViewPlan view = null;
            var floorType = sixViewFamilyViewCreator.ViewFamilyType(utility.FloorPlanTypeName, ViewFamily.FloorPlan);
            if (floorType == null) return view;
            // The template is looked up but not checked, so a missing template does not stop the
            // plan from being created.
            ElementId viewTemplateId = sixViewFamilyViewCreator.ViewTemplateId(ViewType.FloorPlan, utility.ViewTemplateName);
            ElementId duplicatedViewPlanId = baseView.Duplicate(ViewDuplicateOption.Duplicate);
            if (duplicatedViewPlanId == null) return view;
            view = baseView.Document.GetElement(duplicatedViewPlanId) as ViewPlan;
            if (view == null) return view;
            view.ViewTemplateId = viewTemplateId;
            view.ChangeTypeId(floorType.Id);
            ViewUtils.RenameView(view, utility.PickingFloorPlanName);
            return view;
        }
        /// <summary>
        /// Places one room tag of the named type and returns the resulting element from the view's
        /// document.
        /// </summary>
        public static Element InsertRoomTagOnView(ViewPlan view, string tagName, DBArchitecture.Room referencedElement) 
        {
            var tagId = ViewExtensions.PlaceRoomTagInPlanView(view, tagName, referencedElement);
            return view.Document.GetElement(tagId);
        }
        /// <summary>
        /// For each flat, tags its largest room on the view's level; flats with no room on that
        /// level are skipped, so three flats with one lacking such a room give at most two tags.
        /// </summary>
        private static List<Element> AddTagToAllFlatsLargestRooms(IList<Flat> flats, ViewPlan baseView, SixViewFamilyUtilityForTwoDCom utility)
        {
            var tags = new List<Element>();
            if (flats == null || !flats.Any()) return tags;
            if (baseView == null) return tags;
            SixViewFamilyViewCreator sixViewFamilyViewCreator = new SixViewFamilyViewCreator(baseView.Document);
            foreach (Flat flat in flats)
            {
                DBArchitecture.Room largestRoomOnLevel = flat.LargestRoomOnLevel(baseView.GenLevel.Id);
                if (largestRoomOnLevel == null) continue;
                // Flats whose CanCreateSheet is false get the SheetExistRoomTagName tag; those
                // where it is true get SheetNotExistRoomTagName.
                var tagId = ViewExtensions.PlaceRoomTagInPlanView(baseView, !flat.CanCreateSheet 
                            ? utility.SheetExistRoomTagName 
                            : utility.SheetNotExistRoomTagName, largestRoomOnLevel);
                // An invalid id means no tag was placed, so nothing is added to the returned list
                // for that flat.
                if (tagId != ElementId.InvalidElementId)
                {
                    tags.Add(baseView.Document.GetElement(tagId));
                }
                if (!flat.CanCreateSheet)
                {
                    // For flats with CanCreateSheet false, the flat's 2D sheet number is also
                    // written to the room's target-sheet shared parameter.
                    largestRoomOnLevel.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.TargetSheetNumber, 
                        flat.Sheet2DNumber, false);
                }
            }
            return tags;
        }
        /// <summary>
        /// A room stays visible only when the first flat that contains it has a HabSurfDouble above
        /// zero; a room in a flat with value 0, or in no flat, is hidden.
        /// </summary>
        private static void HideAllRoomsWhichNotInFlats(IList<Flat> flats, ViewPlan baseView)
        {
            if (flats == null || !flats.Any()) return;
            if (baseView == null) return;
            FilteredElementCollector roomCollector = new FilteredElementCollector(baseView.Document);
            var roomsList = roomCollector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Rooms)
                .Cast<DBArchitecture.Room>().ToList();
            roomCollector.Dispose();
            // Ids are gathered first so every room is hidden in one HideElements call rather than
            // one call per room.
            List<ElementId> roomsToHideIds = new List<ElementId>();
            foreach (var room in roomsList)
            {
                var flatForTheRoomSelected = flats.FirstOrDefault(x => x.RoomIsInFlat(room));
                if (flatForTheRoomSelected != null && flatForTheRoomSelected.HabSurfDouble > 0)
                {
                    continue;
                }
                else
                    roomsToHideIds.Add(room.Id);
            }
            try
            {
                if (roomsToHideIds.Any())
                {
                    baseView.HideElements(roomsToHideIds);
                }
                
            }
            catch (Exception e)
            {
                // HideElements throws when an element cannot be hidden in the view; the message is
                // shown and the plan is kept with the rooms still visible.
                TaskDialog.Show("HideAllRoomsWhichNotInFlats", e.Message);
                return;
            }
            
        }

        /// <summary>
        /// Hides every Revit link instance in the document in the given plan, so only host-model
        /// rooms and tags show.
        /// </summary>
        private  static void HideOnViewAllLinkedFiles(ViewPlan baseView)
        {
            if (baseView == null) return;
            FilteredElementCollector linkedCollector = new FilteredElementCollector(baseView.Document);
            var linkedInstancesIds = linkedCollector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_RvtLinks).OfClass(typeof(RevitLinkInstance)).ToElementIds().ToList();
            linkedCollector.Dispose();
            try
            {
                if (linkedInstancesIds.Any())
                {
                    baseView.HideElements(linkedInstancesIds);
                }
                
            }
            catch (Exception e)
            {
                TaskDialog.Show("HideAllRoomsWhichNotInFlats", e.Message);
                return;
            }
            
        }

        /// <summary>
        /// The progress window is disposed by the using block after closing, and PickingPlan stays
        /// null when CreatePickingPlan returns null.
        /// </summary>
        private void CreatePickingPlanWithProgressBar()
        {
            ProgressVisualizerModel visualizer = new ProgressVisualizerModel
            {
                Message = "Plan Com Robot construit une vue des logements à partir du plan sélectionné....\r\n\r\nCette opération prend une trentaine de secondes par feuille,\r\nnous vous remercions pour votre patience.\r\n\r\nL'équipe TorbeLor",
                Title = Constants.RibbonItemsNameFr[Constants.RibbonItemsTorbeLorAssistant.InsertRooms],
                Maximum = 5
                
            };
            using (ProgressVisualizerView visualizerView = new ProgressVisualizerView(visualizer))
            {
                this.PickingPlanAndTags = CreatePickingPlan(this.Document, this.CurrentView, this.Flats, this, visualizerView);
                this.PickingPlan = this.PickingPlanAndTags?.PickingPlan;
                visualizerView.Close();
            }
        }

        public void ExecuteLongProcess()
        {
            
        }

        /// <summary>
        /// Completion means only that a picking plan exists; it does not check tags or hidden
        /// elements.
        /// </summary>
        public bool LongProcessCompleted()
        {
            return this.PickingPlan != null;
        }

        public void LaunchViaExternalEvent()
        {
            
        }

        /// <summary>
        /// Returns false when any part of the command data chain is null or the document is
        /// invalid; otherwise stores the active document in the application's static field.
        /// </summary>
        public static bool RefreshCurrentDocument(ExternalCommandData commandData)
        {
            var app = commandData?.Application;
            var uiDoc = app?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null || !doc.IsValidObject)
                return false;
            ThisApplication.m_CurrentDoc = doc;
            return true;
        }

        /// <summary>
        /// Pairs the built plan with the tags placed on it; TagElements starts as an empty list so
        /// callers can test it without a null check.
        /// </summary>
        public class CreatePickingPlanOutput
        {
            public ViewPlan PickingPlan { get; set; } = null;
            public List<Element> TagElements { get; set; } = new List<Element>();
        }

        
    }
}
