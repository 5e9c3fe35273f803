/*
 * Runs the six-view robots end to end on a small building model. It creates sheets for a wall, a
 * material, a floor, a room and a drawn rectangle, and refreshes sheets after the model changes or
 * after a save and reopen. It also covers hiding section markers that belong to other sheets,
 * filling and bulk-running the sheet list, and the pick filters. Ownership is recorded in shared
 * parameters: ElementId_ItemCode on a sheet holds the UniqueId of its element, and ViewUid on a
 * view holds the UniqueId of its sheet. Most asserts read these two parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using Xunit;
using static DorbeRixLibraries.Constants;
using SharedParameterNames = DorbeRixLibraries.SPManager.SharedParameterNames;

namespace DorbeRix.Tests
{
    /// <summary>Six-view robots: sheet creation, refresh, hiding of section markers, pick filters.</summary>
    public class SixViewTests
    {
        #region stand-in documents

        /// <summary>
        /// A fresh model for each test. The constructor adds elements directly, while the helpers
        /// marked as inside a transaction must be run through InTransaction.
        /// </summary>
        private class Building
        {
            public readonly Document Doc = new Document("Maison");
            public readonly Level Ground;
            public readonly WallType ConcreteType;
            public readonly Wall Wall;
            public readonly Room Room;
            public readonly Material Concrete;

            /// <summary>Levels RDC (0) and R+1 (10 ft), the TorbeLor view types and title block, a 20 cm concrete wall type "MB20" (two layers), two walls and a room "Séjour 12".</summary>
            public Building()
            {
                Ground = new Level(Doc, "RDC", 0);
                new Level(Doc, "R+1", 10);
                foreach (var family in new[] { ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.Section, ViewFamily.ThreeDimensional })
                    new ViewFamilyType(Doc, "xx-TorbeLor", family);
                new FamilySymbol(Doc, "Cartouche", "xx-TorbeLor-A3", BuiltInCategory.OST_TitleBlocks);
                new TextNoteType(Doc, "2.5 mm Arial");
                Concrete = new Material(Doc, "Béton");
                var plaster = new Material(Doc, "Plâtre");
                ConcreteType = NewWallType("Béton 20", "MB20", Concrete, plaster);
                // The wall's Y extent of 0.66 ft equals the 0.5 + 0.16 ft of the type's two
                // layers. A second wall of the same type runs parallel 10 ft away, so MB20 has two
                // walls on RDC.
                Wall = new Wall(Doc, ConcreteType.Id, Ground, new XYZ(0, 0, 0), new XYZ(20, 0.66, 9));
                new Wall(Doc, ConcreteType.Id, Ground, new XYZ(0, 10, 0), new XYZ(20, 10.66, 9));
                // The room box spans 1 to 15 ft in X and 1 to 9 ft in Y, up to 8 ft, between the
                // two walls. The room test checks the plan crop against these numbers.
                Room = new Room(Doc, Ground, "Séjour", "12", 0, new XYZ(1, 1, 0), new XYZ(15, 9, 8));
            }

            /// <summary>
            /// Builds a type of two layers, a 0.5 ft structure layer outside and a 0.16 ft finish
            /// layer inside. The mark set here is what the tests expect in sheet numbers and
            /// schedule filters.
            /// </summary>
            public WallType NewWallType(string name, string mark, Material outer, Material inner)
            {
                var type = new WallType(Doc, name);
                type.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).Set(mark);
                type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
                {
                    new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, outer.Id),
                    new CompoundStructureLayer(0.16, MaterialFunctionAssignment.Finish2, inner.Id)
                }));
                return type;
            }

            /// <summary>
            /// Single throws unless exactly one sheet of the item exists, so every call also checks
            /// that a run made one sheet.
            /// </summary>
            public ViewSheet Sheet(RibbonItemsTorbeLorAssistant item) =>
                Doc.Elements.OfType<ViewSheet>().Single(x => x.ItemTorbeLor() == item);

            /// <summary>
            /// Viewports give the views placed on the sheet. Schedules sit on sheets as
            /// ScheduleSheetInstance elements, so they are added by their owner view.
            /// </summary>
            public List<View> Placed(ViewSheet sheet) =>
                sheet.GetAllPlacedViews().Select(x => (View)Doc.GetElement(x))
                    .Concat(Doc.Elements.OfType<ScheduleSheetInstance>().Where(x => x.OwnerViewId == sheet.Id).Select(x => (View)Doc.GetElement(x.ScheduleId)))
                    .ToList();

            /// <summary>
            /// What the picker does once the element is chosen (its windows aside): the stored
            /// settings, the type's name and mark, then the WSRC or plain creator.
            /// </summary>
            public void CreateSheet(RibbonItemsTorbeLorAssistant item, Element element)
            {
                // The settings stored or defaulted for the item. Copying ShowInfOnSheetChB into
                // the one-question flag answers that question the way the settings say.
                var settings = new SixViewFamilyUtility(Doc, item, false).SettingsModel;
                settings.ShowInfoOnSheetShowOneQuestionUi = settings.ShowInfOnSheetChB;
                // The picker is built only for its effect on the settings and is not kept.
                new SixViewFamilyPicker(item, Doc, element.Id, settings);
                var levels = CurrentLevelTable.GetLevelsTable(Doc, true);
                // WSRC items go to their own creator. The plain creator gets null for the
                // rectangle and the plan it was drawn in.
                if (SixViewFamilyUtility.IsWSRCcategory(item))
                    new SixViewFamilyViewCreatorWSRC(item, settings, element.Id, levels, Doc);
                else
                    new SixViewFamilyViewCreator(item, settings, element.Id, null, null, levels, Doc);
            }

            /// <summary>
            /// Wraps the document in a UI application whose active view is the given one. That view
            /// is where the commands take themselves to have been started.
            /// </summary>
            public ExternalCommandData Command(View active)
            {
                var uiDoc = new UIDocument(Doc) { ActiveView = active };
                return new ExternalCommandData(new UIApplication(Doc.Application) { ActiveUIDocument = uiDoc });
            }

            /// <summary>A plan of the six-view sheet whose UniqueId is sheetUid. Inside a transaction.</summary>
            public ViewPlan RobotPlan(string sheetUid)
            {
                // Uses the first floor-plan view family type on the ground level. The ViewUid
                // parameter ties the plan to the sheet.
                var plan = ViewPlan.Create(Doc, Doc.Elements.OfType<ViewFamilyType>().First(x => x.ViewFamily == ViewFamily.FloorPlan).Id, Ground.Id);
                plan.CreateAndSetValuesToSharedParametersHelper(SharedParameterNames.ViewUid, sheetUid, false);
                return plan;
            }

            /// <summary>A section of the sheet sheetUid (null: not made by a robot) and Revit's viewer element, its marker, named as the section. Inside a transaction.</summary>
            public Element SectionMarker(string sheetUid)
            {
                var type = Doc.Elements.OfType<ViewFamilyType>().First(x => x.ViewFamily == ViewFamily.Section);
                // The section box is 10 ft wide, 9 ft deep and 3 ft high, centred on the origin in
                // X.
                var section = ViewSection.CreateSection(Doc, type.Id, new BoundingBoxXYZ { Min = new XYZ(-5, 0, 0), Max = new XYZ(5, 9, 3) });
                if (sheetUid != null) section.CreateAndSetValuesToSharedParametersHelper(SharedParameterNames.ViewUid, sheetUid, false);
                // The marker is a separate element in the Sections category that carries the
                // section's name. The hide tests check whether these markers are hidden.
                return new Element(Doc) { Category = Doc.Settings.Categories[BuiltInCategory.OST_Sections], Name = section.Name };
            }

            /// <summary>
            /// Runs the action in one committed transaction. The helpers marked as inside a
            /// transaction need it.
            /// </summary>
            public void InTransaction(System.Action action)
            {
                using (var t = new Transaction(Doc, "test"))
                {
                    t.Start();
                    action();
                    t.Commit();
                }
            }
        }

        /// <summary>
        /// Reads the schedule's only filter as a string. The tests use it to see which type mark,
        /// room number or material the schedule is bound to.
        /// </summary>
        private static string FilterValue(View schedule) => ((ViewSchedule)schedule).Definition.GetFilters().Single().GetStringValue();

        /// <summary>
        /// Passes string.Empty as the value to fall back on.
        /// </summary>
        private static string Sp(Element element, SharedParameterNames name) =>
            SPManager.GetStrValue(element.Id, name, element.Document, string.Empty);

        #endregion

        [Fact]
        public void WallSheetHoldsTheSectionTheMarkingPlanAndTheScheduleOfItsType()
        {
            var b = new Building();

            // Asked as Wall, the sheet is then looked up under BSSM_WSRCWall, the item the robot
            // stores on it.
            b.CreateSheet(RibbonItemsTorbeLorAssistant.Wall, b.Wall);

            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall);
            // The number joins 6V, 6VMu and the type mark MB20.
            Assert.Equal("6V-6VMu-MB20", sheet.SheetNumber);
            Assert.Equal(b.Wall.UniqueId, Sp(sheet, SharedParameterNames.ElementId_ItemCode));
            var placed = b.Placed(sheet);
            var section = Assert.Single(placed.OfType<ViewSection>());
            Assert.Equal("6VMu-MB20 - Coupe A", section.Name);
            // one short material tag per layer of the type, and the description tag
            var tags = b.Doc.Elements.OfType<IndependentTag>().Where(x => x.OwnerViewId == section.Id).ToList();
            // MB20 has two layers, so the section gets two material tags.
            Assert.Equal(2, tags.Count(x => x.IsMaterialTag));
            Assert.Single(tags, x => !x.IsMaterialTag);
            // The type's schedule is filtered on its mark, MB20.
            Assert.Equal("MB20", FilterValue(Assert.Single(placed.OfType<ViewSchedule>())));
            // one marking plan on the level of both walls; the temporary plan of the bulk run is gone
            var marking = Assert.Single(b.Doc.Elements.OfType<ViewPlan>(), x => !x.IsTemplate);
            Assert.Contains(marking, placed);
            // The picked wall stands out on the marking plan with projection line weight 10.
            Assert.Equal(10, marking.GetElementOverrides(b.Wall.Id).ProjectionLineWeight);
            // Every view on the sheet other than a schedule carries the sheet's UniqueId in
            // ViewUid.
            Assert.All(placed.Where(x => !(x is ViewSchedule)), x => Assert.Equal(sheet.UniqueId, Sp(x, SharedParameterNames.ViewUid)));
        }

        [Fact]
        public void MaterialSheetHasASectionPerWallTypeHoldingItAndATakeoffOfTheMaterial()
        {
            var b = new Building();
            // A second wall type, MBR30, also has concrete as its outer layer, so the concrete
            // sheet must show both types.
            b.InTransaction(() => new Wall(b.Doc, b.NewWallType("Brique 30", "MBR30", b.Concrete, new Material(b.Doc, "Enduit")).Id,
                b.Ground, new XYZ(30, 0, 0), new XYZ(40, 1, 9)));
            var settings = new SixViewFamilyUtility(b.Doc, RibbonItemsTorbeLorAssistant.Wall, false).SettingsModel;
            // as the list does for a material row
            settings.MaterialElementIdInt = b.Concrete.Id.IntegerValue();
            settings.TypeName = b.Concrete.ModelNameSecure(b.Doc);

            // The creator is called without the picker, and the wall id is still passed although
            // the sheet is about the material.
            new SixViewFamilyViewCreatorWSRC(RibbonItemsTorbeLorAssistant.Wall, settings, b.Wall.Id, CurrentLevelTable.GetLevelsTable(b.Doc, true), b.Doc);

            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall);
            // The sheet records the material's UniqueId, not the wall's.
            Assert.Equal(b.Concrete.UniqueId, Sp(sheet, SharedParameterNames.ElementId_ItemCode));
            var placed = b.Placed(sheet);
            // One section for each wall type that holds concrete. They are told apart by their
            // description and compared in sorted order.
            Assert.Equal(new[] { "Coupe Béton 20", "Coupe Brique 30" },
                placed.OfType<ViewSection>().Select(x => x.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION).AsString()).OrderBy(x => x));
            var takeoff = Assert.Single(placed.OfType<ViewSchedule>());
            Assert.True(takeoff.Definition.IsMaterialTakeoff);
            Assert.Equal("Béton", FilterValue(takeoff));
            var filter = takeoff.Definition.GetFilters().Single();
            // The filter sits on a Material field, unlike the wall sheet, which filters on the
            // type mark.
            Assert.Equal(ScheduleFieldType.Material, takeoff.Definition.GetField(filter.FieldId).FieldType);

            // the refresh filters the takeoff on the material again, whatever the robot's last run stored
            var message = "";
            // The refresh must succeed and leave the takeoff filtered on Béton.
            Assert.Equal(Result.Succeeded, new SixViewRefreshOneSheet().Execute(b.Command(sheet), ref message, new ElementSet()));
            Assert.Equal("Béton", FilterValue(takeoff));
        }

        [Fact]
        public void FloorRowOfTheWsrcListIsNamedAsThroughTheFloorButton()
        {
            var b = new Building();
            Floor floor = null;
            b.InTransaction(() =>
            {
                var type = new FloorType(b.Doc, "Dalle 20");
                type.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK).Set("DA20");
                floor = new Floor(b.Doc, type.Id, b.Ground, new XYZ(0, 0, -0.66), new XYZ(20, 10, 0));
            });

            // the item that CreateOneSixVSheet hands to the picker with the row's element
            b.CreateSheet(SixVnSheetListTableAndBunchCreateHelperWSRC.ItemOfRow(b.Doc, floor.Id, RibbonItemsTorbeLorAssistant.BSSM_WSRCWall), floor);

            // ItemOfRow maps the floor's row to BSSM_WSRCFloor, although the list was for walls.
            // The number 6V-6VSo-DA20 and the name 6V Sol DA20 both come from the floor type's
            // mark DA20.
            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor);
            Assert.Equal(("6V-6VSo-DA20", "6V Sol DA20"), (sheet.SheetNumber, sheet.Name));
        }

        [Fact]
        public void MaterialSheetIsNamedAfterTheMaterialAndItsMarkingPlanAsItsOtherViews()
        {
            var b = new Building();
            var settings = new SixViewFamilyUtility(b.Doc, RibbonItemsTorbeLorAssistant.Wall, false).SettingsModel;
            // as the picker does for a material row: the material, then the type's name and mark
            settings.MaterialElementIdInt = b.Concrete.Id.IntegerValue();
            settings.TypeName = b.Concrete.ModelNameSecure(b.Doc);
            new SixViewFamilyPicker(RibbonItemsTorbeLorAssistant.Wall, b.Doc, b.Wall.Id, settings);

            new SixViewFamilyViewCreatorWSRC(RibbonItemsTorbeLorAssistant.Wall, settings, b.Wall.Id, CurrentLevelTable.GetLevelsTable(b.Doc, true), b.Doc);

            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall);
            // The material name Béton takes the place of a type mark in the number. The marking
            // plan is named like the sheet's other views, followed by Repérage and the level RDC.
            Assert.Equal("6V-6VMu-Béton", sheet.SheetNumber);
            Assert.Contains(b.Placed(sheet), x => x.Name == "6VMu-Béton - Repérage RDC");
        }

        [Fact]
        public void RoomSheetHasPlansElevationsAndTheRoomsScheduleWithoutAWindow()
        {
            var b = new Building();
            b.CreateSheet(RibbonItemsTorbeLorAssistant.Room, b.Room);

            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.Room);
            Assert.Equal(b.Room.UniqueId, Sp(sheet, SharedParameterNames.ElementId_ItemCode));
            var placed = b.Placed(sheet);
            var floorPlan = placed.OfType<ViewPlan>().Single(x => x.Name.EndsWith(" - Plan"));
            // The room's plan is cropped, and its volume-of-interest crop parameter is set.
            Assert.True(floorPlan.CropBoxActive);
            Assert.True(floorPlan.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).HasValue);
            // The plan holds a room tag for this room.
            Assert.Contains(b.Doc.Elements.OfType<RoomTag>(), x => x.OwnerViewId == floorPlan.Id && x.Room == b.Room);
            // The crop takes in the room's X range of 1 to 15 ft but stops short of the walls' far
            // end at 20 ft.
            Assert.True(floorPlan.CropBox.Min.X < 1 && floorPlan.CropBox.Max.X > 15 && floorPlan.CropBox.Max.X < 20);
            // Two sections are expected for the room.
            Assert.Equal(2, placed.OfType<ViewSection>().Count());
            Assert.Contains(placed, x => x.Name.Contains("Localisation"));
            // The rooms schedule is filtered on the room number 12.
            Assert.Equal("12", FilterValue(placed.OfType<ViewSchedule>().Single()));
            // A text note on the sheet names the room.
            Assert.Contains(b.Doc.Elements.OfType<TextNote>(), x => x.OwnerViewId == sheet.Id && x.Text.Contains("Séjour"));
            // Creation ends with the new sheet as the active view.
            Assert.Equal(sheet.Id, b.Doc.ActiveView.Id);
        }

        [Fact]
        public void AxonometryOfADrawnRectangleCropsThe3DViewAndThePlanToIt()
        {
            var b = new Building();
            var settings = new SixViewFamilyUtility(b.Doc, RibbonItemsTorbeLorAssistant.Axonometry, false).SettingsModel;
            settings.ThreeDeeViewEnabledChB = true;
            ViewPlan plan = null;
            b.InTransaction(() => plan = ViewPlan.Create(b.Doc, b.Doc.Elements.OfType<ViewFamilyType>().First(x => x.ViewFamily == ViewFamily.FloorPlan).Id, b.Ground.Id));
            // The rectangle runs from (2, 2) to (12, 6) in the plan.
            var rectangle = new BoundingBoxXYZ { Min = new XYZ(2, 2, 0), Max = new XYZ(12, 6, 0) };

            // No element is given; the rectangle and the plan it was drawn in take its place.
            new SixViewFamilyViewCreator(RibbonItemsTorbeLorAssistant.Axonometry, settings, null, rectangle, plan,
                CurrentLevelTable.GetLevelsTable(b.Doc, true), b.Doc);

            var placed = b.Placed(b.Sheet(RibbonItemsTorbeLorAssistant.Axonometry));
            var box = Assert.Single(placed.OfType<View3D>()).GetSectionBox();
            // Section box points are local, so the centre is mapped through the box's Transform.
            // Expected: centre (7, 4), the middle of the rectangle, and width 12 − 2 = 10.
            var centre = box.Transform.OfPoint((box.Min + box.Max) / 2);
            Assert.Equal(7, centre.X, 6);
            Assert.Equal(4, centre.Y, 6);
            Assert.Equal(10, box.Max.X - box.Min.X, 6);
            var floorPlan = placed.OfType<ViewPlan>().Single(x => x.Name.Contains(" - Plan"));
            // The plan crop surrounds the rectangle in X and stays below Y = 10, the line of the
            // second wall.
            Assert.True(floorPlan.CropBox.Min.X < 2 && floorPlan.CropBox.Max.X > 12 && floorPlan.CropBox.Max.Y < 10);
        }

        [Fact]
        public void RefreshFiltersTheScheduleAgainAfterTheWallChangedType()
        {
            var b = new Building();
            var message = "";
            b.CreateSheet(RibbonItemsTorbeLorAssistant.Wall, b.Wall);
            var sheet = b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall);
            // The wall moves to a new type, MBR30, after its sheet exists.
            b.InTransaction(() =>
            {
                var brick = b.NewWallType("Brique 30", "MBR30", new Material(b.Doc, "Brique"), new Material(b.Doc, "Enduit"));
                b.Wall.ChangeTypeId(brick.Id);
            });

            // The refresh follows the wall's current type: the schedule filter moves to MBR30, and
            // the wall keeps line weight 10 on the marking plan.
            var result = new SixViewRefreshOneSheet().Execute(b.Command(sheet), ref message, new ElementSet());

            Assert.Equal(Result.Succeeded, result);
            Assert.Equal("MBR30", FilterValue(b.Placed(sheet).OfType<ViewSchedule>().Single()));
            var marking = b.Placed(sheet).OfType<ViewPlan>().Single();
            Assert.Equal(10, marking.GetElementOverrides(b.Wall.Id).ProjectionLineWeight);
        }

        [Fact]
        public void SavedWallSheetProjectReopensAsSavedAndItsRefreshedViewsListTheirType()
        {
            var b = new Building();
            // The add-in's shared parameters are created before the sheet is made, and creating
            // them must report success.
            Assert.True(InitialSettingsRevitDoc.CreateTorbeLorSharedParametersNew(b.Doc));
            b.CreateSheet(RibbonItemsTorbeLorAssistant.Wall, b.Wall);
            // A temporary file path lets the document be saved and then reopened from it.
            b.Doc.PathName = System.IO.Path.GetTempFileName();
            b.Doc.Save();

            // The reopened project is a separate Document read back from the saved file.
            var doc = b.Doc.Application.OpenDocumentFile(b.Doc.PathName);

            // Lists id, class, name, type id, owner view and note text for each element, sorted.
            // Materials, families and family instances are left out.
            string Elements(Document d) => string.Join("\n", d.Elements.Where(x => !(x is Material || x is Family || x is FamilyInstance))
                .Select(x => $"{x.Id} {x.GetType().Name} {x.Name} {x.GetTypeId()} {x.OwnerViewId} {(x as TextNote)?.Text}").OrderBy(x => x));
            // Every extensible-storage list on the project information, one for each
            // ExtStorParName.
            string Stored(Document d) => string.Join("\n", System.Enum.GetValues<ExtStorParName>().SelectMany(x => ExtStorageManager.GetIListStrValue(d.ProjectInformation.Id, x, d)));
            Assert.Equal(Elements(b.Doc), Elements(doc));
            Assert.Equal(Stored(b.Doc), Stored(doc));
            var sheet = doc.GetElement(b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall).Id);
            Assert.Equal(b.Wall.UniqueId, Sp(sheet, SharedParameterNames.ElementId_ItemCode));

            var changed = new List<ElementId>();
            // Records the ids the refresh modifies, so that its views can be checked.
            doc.Application.DocumentChanged += (s, e) => changed.AddRange(e.GetModifiedElementIds());
            var message = "";
            var uiApp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) { ActiveView = (View)sheet } };
            Assert.Equal(Result.Succeeded, new SixViewRefreshOneSheet().Execute(new ExternalCommandData(uiApp), ref message, new ElementSet()));

            var views = changed.Select(doc.GetElement).OfType<View>().Where(x => x.GetTypeId() != ElementId.InvalidElementId).ToList();
            Assert.NotEmpty(views);
            // Each modified view that has a type must show that type element's name in its type
            // parameter.
            Assert.All(views, x => Assert.Equal(doc.GetElement(x.GetTypeId()).Name, x.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM).AsValueString()));
        }

        [Fact]
        public void RefreshOfASheetNotMadeByARobotIsCancelled()
        {
            var b = new Building();
            var message = "";
            ViewSheet sheet = null;
            // A plain sheet with no title block and no ViewUid or ElementId_ItemCode values.
            b.InTransaction(() => sheet = ViewSheet.Create(b.Doc, ElementId.InvalidElementId));

            // Refresh returns Cancelled for it.
            Assert.Equal(Result.Cancelled, new SixViewRefreshOneSheet().Execute(b.Command(sheet), ref message, new ElementSet()));
        }

        [Fact]
        public void HideOneHidesTheMarkerOfAnotherSheetsSectionOnly()
        {
            var b = new Building();
            var message = "";
            ViewPlan plan = null;
            Element own = null, foreign = null, manual = null;
            b.InTransaction(() =>
            {
                // The plan belongs to sheet A. The markers are for a section of sheet A, a section
                // of sheet B, and a section with no ViewUid.
                plan = b.RobotPlan("feuille-A");
                own = b.SectionMarker("feuille-A");
                foreign = b.SectionMarker("feuille-B");
                manual = b.SectionMarker(null);
            });

            // Started from the plan, HideOne works on that plan.
            new SixViewHideOneNotNeededSections().Execute(b.Command(plan), ref message, new ElementSet());

            // Only the marker of the other sheet's section is hidden. The plan's own sections and
            // sections with no ViewUid stay visible.
            Assert.True(foreign.IsHidden(plan));
            Assert.False(own.IsHidden(plan));
            Assert.False(manual.IsHidden(plan));
        }

        [Fact]
        public void HideAllHidesOnEveryRobotPlanTheMarkersOfTheOtherSheetsSections()
        {
            var b = new Building();
            var message = "";
            ViewPlan planA = null, planB = null;
            Element markerA = null, markerB = null;
            b.InTransaction(() =>
            {
                planA = b.RobotPlan("feuille-A");
                planB = b.RobotPlan("feuille-B");
                markerA = b.SectionMarker("feuille-A");
                markerB = b.SectionMarker("feuille-B");
            });

            // Started from plan A, the command also reaches plan B, since the assert covers both
            // plans.
            new SixViewHideAllNotNeededSections().Execute(b.Command(planA), ref message, new ElementSet());

            Assert.True(markerB.IsHidden(planA) && markerA.IsHidden(planB));
        }

        [Fact]
        public void ListOffersOnlyTypesWithoutSheetAndMaterials()
        {
            var b = new Building();
            b.CreateSheet(RibbonItemsTorbeLorAssistant.Wall, b.Wall);
            Element brickWall = null;
            b.InTransaction(() =>
            {
                var brick = b.NewWallType("Brique 30", "MBR30", new Material(b.Doc, "Brique"), new Material(b.Doc, "Enduit"));
                brickWall = new Wall(b.Doc, brick.Id, b.Ground, new XYZ(30, 0, 0), new XYZ(40, 1, 9));
            });
            // The list model starts with empty models for existing and new rows, which Refill
            // fills.
            var model = new SixVnSheetListTableAndBunchCreateModel
            {
                ItemsTorbeLor = RibbonItemsTorbeLorAssistant.BSSM_WSRCWall, Document = b.Doc,
                Existing6VnSheetDataModel = new Existing6VnSheetDataModel(), New6VnSheetDataModel = new New6VnSheetDataModelWSRC()
            };

            model.Refill();

            // The MB20 wall already has a sheet, so it is the only existing row.
            Assert.Equal(b.Wall.Id, Assert.Single(model.Existing6VnSheetDataModel.Rows).ElementId);
            var offered = model.New6VnSheetDataModel.Rows.Select(x => b.Doc.GetElement(x.ElementId)).ToList();
            Assert.Contains(brickWall, offered);
            // Walls of type MB20 are not offered again because their type has a sheet, while the
            // brick wall is offered.
            Assert.DoesNotContain(offered, x => x is Wall && x.GetTypeId() == b.ConcreteType.Id);
        }

        [Fact]
        public void BulkCreationStopsWhenCancelledAndHandsTheNewSheetsToTheRefresh()
        {
            var b = new Building();
            Wall brickWall = null;
            b.InTransaction(() => brickWall = new Wall(b.Doc, b.NewWallType("Brique 30", "MBR30", new Material(b.Doc, "Brique"), new Material(b.Doc, "Enduit")).Id,
                b.Ground, new XYZ(30, 0, 0), new XYZ(40, 1, 9)));
            List<ElementId> refreshed = null;
            // CreateOneSixVSheetAction creates a sheet as CreateSheet does.
            // RefreshJustCreatedVSheetsAction records the ids handed on for refresh.
            var model = new SixVnSheetListTableAndBunchCreateModel
            {
                ItemsTorbeLor = RibbonItemsTorbeLorAssistant.BSSM_WSRCWall, Document = b.Doc,
                Existing6VnSheetDataModel = new Existing6VnSheetDataModel(), New6VnSheetDataModel = new New6VnSheetDataModelWSRC(),
                CreateOneSixVSheetAction = (id, showUi) => b.CreateSheet(RibbonItemsTorbeLorAssistant.Wall, b.Doc.GetElement(id)),
                RefreshJustCreatedVSheetsAction = (doc, ids) => refreshed = ids
            };

            // The third argument becomes true once any sheet exists. The run stops after the first
            // wall and throws TerminateBunchCreationException.
            Assert.Throws<TerminateBunchCreationException>(() =>
                model.CreateSheets(new[] { b.Wall.Id, brickWall.Id }, false, () => b.Doc.Elements.OfType<ViewSheet>().Any()));

            // Even though the run was stopped, the one sheet already made is handed to the
            // refresh.
            Assert.Equal(b.Sheet(RibbonItemsTorbeLorAssistant.BSSM_WSRCWall).Id, Assert.Single(refreshed));
            // Only the first wall's row ends up among the existing rows.
            Assert.Single(model.Existing6VnSheetDataModel.Rows);
        }

        [Fact]
        public void PickFiltersAcceptOnlyTheirCategories()
        {
            var b = new Building();
            // A furniture instance used to test the object filters.
            FamilyInstance chair = new FamilyInstance(b.Doc, new FamilySymbol(b.Doc, "Chaise", "Chaise A", BuiltInCategory.OST_Furniture), b.Ground, XYZ.Zero, new XYZ(1, 1, 1));

            Assert.True(new SixViewFamilyPicker.RoomSelectionFilter().AllowElement(b.Room));
            Assert.False(new SixViewFamilyPicker.RoomSelectionFilter().AllowElement(b.Wall));
            Assert.True(new SixViewFamilyPicker.WallSelectionFilter().AllowElement(b.Wall));
            Assert.True(new SixViewFamilyPicker.ObjectSelectionFilter().AllowElement(chair));
            Assert.False(new SixViewFamilyPicker.ObjectSelectionFilter().AllowElement(b.Wall));
            Assert.True(new SixViewFamilyPicker.AllObjectSelectionFilter().AllowElement(b.Wall));
            Assert.False(new SixViewFamilyPicker.AllObjectSelectionFilter().AllowElement(b.Room));
            // The wall filter's AllowReference returns false, even for a reference to a wall it
            // accepts as an element.
            Assert.False(new SixViewFamilyPicker.WallSelectionFilter().AllowReference(new Reference(b.Wall), XYZ.Zero));
        }
    }
}
