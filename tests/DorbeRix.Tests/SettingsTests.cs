/*
 * Checks per-item settings and the helpers around them. Settings are saved to and read back from a
 * document's extensible storage. View templates, view family types and tags are copied by name
 * from an example model. An abort handler stops long runs. Sheet and view names are built from
 * settings, levels and names already taken, and the material choices of a wall are listed. Each
 * test builds its own Document and asserts on that document alone.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using Xunit;
using static DorbeRixLibraries.Constants;
using ViewType = Autodesk.Revit.DB.ViewType;
using QuestionType = DorbeRixLibraries.Views.SixViewFamilySettingsOneQuestionView.QuestionType;

namespace DorbeRix.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Looks templates up through the same static lookup the add-in uses. It returns null when
        /// no template has both that view type and that name.
        /// </summary>
        private static ElementId TemplateId(Document doc, ViewType viewType, string name) =>
            SixViewFamilyUtility.ViewTemplateId(doc, viewType, name);

        /// <summary>
        /// An example model holding one floor plan template, one floor-plan view family type and
        /// one room tag type, one for each of the three Refresh methods tested below.
        /// </summary>
        private static Document ExampleWithOneOfEach()
        {
            var example = new Document("Modèle exemple");
            new View(example, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview") { IsTemplate = true };
            new ViewFamilyType(example, "xx-TorbeLor", ViewFamily.FloorPlan);
            new FamilySymbol(example, "TorbeLor Étiquette de pièce", "xx-TorbeLor-2DCom-Description-Tag-Yes", BuiltInCategory.OST_RoomTags);
            return example;
        }

        [Fact]
        public void SettingsSavedForOneItemAreReadBackForItOnlyOthersGetTheirDefaults()
        {
            var doc = new Document("Projet");
            // An empty string means nothing has been saved yet for the Room item.
            Assert.Equal("", SettingsModel.ReadFromExtensibleStorage(RibbonItemsTorbeLorAssistant.Room, doc));

            var room = new SixViewFamilyUtility(doc, RibbonItemsTorbeLorAssistant.Room, false).SettingsModel;
            room.DefaultPreNameTxB = "Lot A";
            room.SectionEnabledChB = true;
            room.IsBulkCreationProcess = true;
            room.MaterialElementIdInt = 7;
            // The document is not left modifiable after the save, so the save opens and closes its
            // own transaction.
            SettingsModel.SaveToExtensibleStorage(room, RibbonItemsTorbeLorAssistant.Room, doc, false);

            Assert.False(doc.IsModifiable);
            var readBack = new SixViewFamilyUtility(doc, RibbonItemsTorbeLorAssistant.Room, false).SettingsModel;
            Assert.Equal("Lot A", readBack.DefaultPreNameTxB);
            Assert.True(readBack.SectionEnabledChB);
            Assert.False(readBack.IsBulkCreationProcess); // working values of one run, never stored
            // MaterialElementIdInt comes back as 0 even though 7 was saved; like the bulk flag, it
            // is not kept.
            Assert.Equal(0, readBack.MaterialElementIdInt);

            // Wall was never saved, so it gets the defaults of its own item: prefix "6V",
            // elevation off, and its own item in SixViewSettingsType.
            var wall = new SixViewFamilyUtility(doc, RibbonItemsTorbeLorAssistant.Wall, false).SettingsModel;
            Assert.Equal("6V", wall.DefaultPreNameTxB);
            Assert.False(wall.ElevationEnabledChB);
            Assert.Equal(RibbonItemsTorbeLorAssistant.Wall, wall.SixViewSettingsType);
        }

        [Fact]
        public void SavingWithoutRunValuesDropsTheValuesOfThePick()
        {
            var doc = new Document("Projet");
            var s = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant.MosaiqueTwoCom);
            s.FlatNameValue = "A12";
            s.TypeName = "Mur béton";
            s.DefaultPreNumberTxB = "PV2-";
            // The last argument true drops the values tied to the picked element, here the flat
            // name and type name. Naming prefixes such as the number prefix are kept, as the
            // asserts below show.
            SettingsModel.SaveToExtensibleStorage(s, RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, doc, true);

            var stored = SettingsModel.FromExtensibleStorage(RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, doc);
            Assert.Equal("", stored.FlatNameValue);
            Assert.Equal("", stored.TypeName);
            Assert.Equal("PV2-", stored.DefaultPreNumberTxB);
        }

        [Fact]
        public void SettingsAreFilledInsideAnOpenTransactionWithoutStartingAnother()
        {
            var doc = new Document("Projet");
            // The settings are built while the caller's transaction is open. The test expects them
            // not to start a nested one: the outer Commit must still succeed, and the settings
            // string must be stored by it.
            using var t = new Transaction(doc, "tCreateViews");
            t.Start();
            var settings = new SixViewFamilyUtility(doc, RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor, false).SettingsModel;
            Assert.Equal(TransactionStatus.Committed, t.Commit());
            Assert.Equal(new ElementId(BuiltInCategory.OST_Floors), settings.CategoryElementId);
            Assert.NotEqual("", SettingsModel.ReadFromExtensibleStorage(RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor, doc));
        }

        [Fact]
        public void TemplateViewTypeAndTagAreCopiedFromTheExampleAndFoundByName()
        {
            var doc = new Document("Projet");
            var example = ExampleWithOneOfEach();
            var utility = new SixViewFamilyUtility();
            // Before the copy the project has no template of that type and name.
            Assert.Null(TemplateId(doc, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview"));

            // Each Refresh call copies from example into doc the element with the given name. The
            // view family type call gets an empty string as its second name.
            utility.RefreshViewTemplate(doc, example, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview");
            utility.RefreshViewFamilyTypesSelectedItem(doc, example, "xx-TorbeLor", string.Empty, ViewFamily.FloorPlan);
            utility.RefreshTagTypes(doc, example, (int)BuiltInCategory.OST_RoomTags, "xx-TorbeLor-2DCom-Description-Tag-Yes");

            Assert.NotNull(TemplateId(doc, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview"));
            // The lookup matches the view type as well as the name, so the same name under ThreeD
            // finds nothing.
            Assert.Null(TemplateId(doc, ViewType.ThreeD, "xx-TorbeLor-2DCom-Floor-Preview"));
            using var types = new FilteredElementCollector(doc);
            Assert.Contains(types.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>(), t => t.Name == "xx-TorbeLor" && t.ViewFamily == ViewFamily.FloorPlan);
            using var tags = new FilteredElementCollector(doc);
            Assert.Contains(tags.OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>(), t => t.Name == "xx-TorbeLor-2DCom-Description-Tag-Yes");
            // The three Refresh calls commit their own changes and leave no transaction open.
            Assert.False(doc.IsModifiable);
        }

        [Fact]
        public void RefreshingATemplateReplacesItAndKeepsItOnTheViewsUsingIt()
        {
            var doc = new Document("Projet");
            var example = ExampleWithOneOfEach();
            var utility = new SixViewFamilyUtility();
            utility.RefreshViewTemplate(doc, example, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview");
            // The id of the first copy, which is assigned to a plan below.
            var oldId = TemplateId(doc, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview");
            View plan;
            using (var t = new Transaction(doc, "t"))
            {
                t.Start();
                plan = new ViewPlan(doc, ViewType.FloorPlan, new Level(doc, "Niveau 1", 0), "Plan 1") { ViewTemplateId = oldId };
                t.Commit();
            }

            // A second refresh puts a new element in place of the template. The test expects the
            // plan to follow to the new id rather than lose its template.
            utility.RefreshViewTemplate(doc, example, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview");

            var newId = TemplateId(doc, ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview");
            Assert.NotEqual(oldId, newId);
            Assert.Equal(newId, plan.ViewTemplateId);
        }

        [Fact]
        public void AMissingExampleModelCopiesNothing()
        {
            var doc = new Document("Projet");
            // A null example model is accepted; nothing is copied and nothing is thrown.
            new SixViewFamilyUtility().RefreshViewTemplate(doc, null, ViewType.ThreeD, "xx-TorbeLor-TypeExplorer");
            Assert.Null(TemplateId(doc, ViewType.ThreeD, "xx-TorbeLor-TypeExplorer"));
        }

        [Fact]
        public void FirstSettingsOfEveryItemBringTheTypesTheyNameFromTheShippedExampleModel()
        {
            var doc = new Document("Projet");
            // Runs over every ribbon item on one project. The first settings of each item may name
            // only templates, tags, a title block and a section view family type that exist in the
            // project once those settings have been created.
            foreach (RibbonItemsTorbeLorAssistant item in System.Enum.GetValues(typeof(RibbonItemsTorbeLorAssistant)))
            {
                var s = new SixViewFamilyUtility(doc, item, false).SettingsModel;
                // Empty names mean the item does not use that view, so they are skipped.
                Assert.All(new[] { s.FloorPlanTemplatesItem, s.CeilingPlanTemplatesItem, s.ElevationTemplatesItem, s.SectionTemplatesItem,
                        s.ThreeDeeViewTemplatesItem, s.MarkingPlanTemplatesItem, s.LocalisationPlanTemplateCoBsItem,
                        s.InstanceScheduleTemplatesItem, s.MaterialScheduleTemplatesItem }.Where(x => x != ""),
                    name => Assert.Contains(doc.Elements.OfType<View>(), v => v.IsTemplate && v.Name == name));
                // The description tag is searched in the category held by TagElementIdInt;
                // material tags and the title block are searched in fixed categories.
                Assert.NotNull(SixViewFamilyViewCreator.GetTagSymbol(s.DescriptionTagsItem, doc, s.TagElementIdInt));
                Assert.All(new[] { s.MaterialTagsItem, s.MaterialMiddleTagsItem, s.MaterialShortTagsItem }.Where(x => x != ""),
                    name => Assert.NotNull(SixViewFamilyViewCreator.GetTagSymbol(name, doc, (int)BuiltInCategory.OST_MaterialTags)));
                Assert.NotNull(SixViewFamilyViewCreator.GetTagSymbol(s.TitleBlockItem, doc, (int)BuiltInCategory.OST_TitleBlocks));
                Assert.NotNull(SixViewFamilyUtility.FindViewFamilyType(doc, s.ViewFamilyTypeItem, ViewFamily.Section));
            }
            // ExampleSourceInitialRevitModel holds exactly one name, and ExampleDoc must return a
            // document with that title.
            Assert.Equal(SixViewFamilyNamingHelper.ExampleSourceInitialRevitModel.Single(), SixViewFamilyUtility.ExampleDoc(doc).Title);
        }

        [Fact]
        public void TwoDComTypesAreReloadedFromTheShippedExampleModel()
        {
            var doc = new Document("Projet");

            // Only the constructor is called. Its side effect, loading the 2D types into doc, is
            // what the asserts check.
            new SixViewFamilyUtilityForTwoDCom(doc, true);

            var creator = new SixViewFamilyViewCreator(doc);
            Assert.NotNull(creator.ViewTemplateId(ViewType.FloorPlan, "xx-TorbeLor-2DCom-Floor-Preview"));
            Assert.NotNull(creator.ViewFamilyType("xx-TorbeLor", ViewFamily.FloorPlan));
            Assert.NotNull(SixViewFamilyViewCreator.GetTagSymbol("xx-TorbeLor-2DCom-Description-Tag-No", doc));
        }

        [Fact]
        public void AbortedFirstInitializationGivesNoSettings()
        {
            var doc = new Document("Projet");
            // The handler is aborted before any settings exist, as when the first initialization
            // is stopped.
            var abortHandler = new AbortHandler(RibbonItemsTorbeLorAssistant.InitReportSettings, false)
            {
                NamingHelper = new NamingHelperForInitialization()
            };
            abortHandler.Abort();
            var utility = new SixViewFamilyUtility { AbortHandler = abortHandler };

            // With that handler, GetSettingsModel returns null instead of defaults, and nothing is
            // written to storage.
            Assert.Null(utility.GetSettingsModel(doc, RibbonItemsTorbeLorAssistant.SurfaceAssistantRobots));
            Assert.Equal("", SettingsModel.ReadFromExtensibleStorage(RibbonItemsTorbeLorAssistant.SurfaceAssistantRobots, doc));
            // Ends the handler's run before the test returns.
            abortHandler.ResultSuccessEnding();
        }

        [Fact]
        public void CheckIfMayContinueThrowsOnlyAfterAnAbort()
        {
            var handler = new AbortHandler(RibbonItemsTorbeLorAssistant._2DPieceReport, true, "");
            // Feeding progress data alone does not stop the run, so the CheckIfMayContinue call
            // that follows returns normally.
            handler.RefreshBlueViewWithNewData(ViewSixVType.None, "Plan R+1", ViewSixVType.None);
            handler.CheckIfMayContinue();

            handler.Abort();
            // After Abort, each check throws TerminateLongProcessException, which is how a long
            // run is broken off.
            Assert.Throws<TerminateLongProcessException>(handler.CheckIfMayContinue);
            handler.ResultSuccessEnding();
        }

        [Fact]
        public void RoomItemNamesComeFromFlatRoomAndLevelAndAvoidTakenNames()
        {
            // A plan and a sheet already use the names the room would get, so the helper has to
            // choose others.
            var doc = new Document("Projet");
            var level = new Level(doc, "Niveau 1", 0);
            new ViewPlan(doc, ViewType.FloorPlan, level, "6VPi-A12-Séjour-R+1 - Plan");
            new ViewSheet(doc, "6V-6VPi-A12-Séjour-R+1", "ancienne");
            var s = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant.Room);
            s.FlatNameValue = "A12";
            s.RoomNameValue = "Séjour";
            s.LevelShortNameValue = "R+1";

            // An empty level list is enough for a Room item. The names come from the flat, room
            // and level short name held in the settings.
            var names = new SixViewFamilyNamingHelper(RibbonItemsTorbeLorAssistant.Room, s, new List<CurrentLevelTable>(), doc);

            Assert.Equal("6V Pièce A12 Séjour R+1", names.SheetName);
            // Traced: the base number 6V-6VPi-A12-Séjour-R+1 is taken by the sheet made above, so
            // -2 is appended. The plan name is taken by the existing view, so (2) is added. The
            // section name is free and gets no suffix.
            Assert.Equal("6V-6VPi-A12-Séjour-R+1-2", names.SheetNumber);
            Assert.Equal(new[] { "6VPi-A12-Séjour-R+1 - Plan (2)" }, names.FloorPlanViewName);
            Assert.Equal("6VPi-A12-Séjour-R+1 - Coupe A", names.SectionViewName[0]);
        }

        [Fact]
        public void ReportNamesOnePlanPerCheckedLevelLowestFirst()
        {
            var doc = new Document("Projet");
            new ViewSheet(doc, "PV-2DComr-1", "Rapport précédent");
            var s = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant._2DComr);
            s.ReportSheetNameTxB = "Rapport Lot B";
            // The levels are out of order and one is unchecked. The plans follow project
            // elevation, RDC (0) then R+1 (10), and R+2 is left out. PV-2DComr-1 is already taken,
            // so the sheet number gets -2.
            var levels = new List<CurrentLevelTable>
            {
                new CurrentLevelTable { LevelId = 3, ShortName = "R+1", ProjectElevation = 10, IsChecked = true },
                new CurrentLevelTable { LevelId = 2, ShortName = "RDC", ProjectElevation = 0, IsChecked = true },
                new CurrentLevelTable { LevelId = 4, ShortName = "R+2", ProjectElevation = 20, IsChecked = false }
            };

            var names = new ComAndTypeReportNamingHelper(RibbonItemsTorbeLorAssistant._2DComr, s, levels, doc);

            Assert.Equal("Rapport Lot B", names.SheetName);
            Assert.Equal("PV-2DComr-2", names.SheetNumber);
            // Each plan name joins the sheet name, the sheet number and the level's short name.
            Assert.Equal(new[] { "Rapport Lot B PV-2DComr-2 - RDC", "Rapport Lot B PV-2DComr-2 - R+1" }, names.FloorPlanViewName);
            // The progress message counts the plans, here 2.
            Assert.Contains("2 plan(s)", names.MessageForLongProcessView(RibbonItemsTorbeLorAssistant._2DComr));
        }

        [Fact]
        public void MaterialChoicesAreTheWholeTypeThenEachLayerOfTheWallType()
        {
            var doc = new Document("Projet");
            var concrete = new Material(doc, "Béton");
            var insulation = new Material(doc, "Isolant");
            var type = new WallType(doc, "Mur 26");
            // Layer widths are given in feet: 0.2 m and 0.06 m divided by 0.3048.
            type.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(0.2 / 0.3048, MaterialFunctionAssignment.Structure, concrete.Id),
                new CompoundStructureLayer(0.06 / 0.3048, MaterialFunctionAssignment.Insulation, insulation.Id)
            }));
            var wall = new Wall(doc, type.Id, new Level(doc, "Niveau 1", 0), new XYZ(0, 0, 0), new XYZ(10, 1, 8));

            var choices = MaterialSelectionViewModel.MaterialChoices(wall);

            // The first choice stands for the whole type, then one choice follows for each layer
            // in order. Widths are shown back in millimetres: 200 and 60.
            Assert.Equal(new[] { "Type entier (sans matériau)", "Béton (200 mm)", "Isolant (60 mm)" }, choices.Select(x => x.Label));
            // Index 2 is the second layer, so it carries the insulation's id.
            Assert.Equal((int)insulation.Id.Value, choices[2].MaterialElementIdInt);
        }

        [Fact]
        public void QuestionWithoutUiKeepsTheSettingsAndRecordsTheNamingPrefixes()
        {
            var doc = new Document("Projet");
            var s = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant.MosaiqueTwoCom);
            s.DefaultPreNumberTxB = "LOT-";

            // Built with the UI flag set to false, the view model shows no window.
            var vm = new SixViewFamilySettingsOneQuestionViewModel(s, QuestionType.MoreNamingInfos,
                RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, false, doc);
            vm.SettingsModel.MoreNamingPrefixesModel.SaveToExtensibleStorage(doc);

            // The view model works on the given settings object itself, and the stored prefix list
            // starts with the number prefix "LOT-".
            Assert.Same(s, vm.SettingsModel);
            Assert.Equal("LOT-", s.DefaultPreNumberTxB);
            Assert.Equal("LOT-", MoreNamingPrefixesModel.ReadFromExtensibleStorage(doc).SheetNumberPrefixes.First());
        }
    }
}
