/*
 * Tests the 2D com sheet workflow against a document built in code by the nested Model. The
 * workflow covers the picking-plan preview, per-flat sale sheets with one cropped plan per level,
 * refreshing and deleting those sheets, duplicating the base sheet, dispatching queued requests,
 * storing settings, and building report sheets. Each test builds a fresh Model. Tests that go
 * through ThisApplication call UseAsCurrent first, because those methods take the document, flat
 * list, base sheet, sheet prefixes and updating queue from static fields rather than from
 * parameters. Crop boxes are checked against room extents plus a margin converted from millimetres
 * to feet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using Xunit;
using static DorbeRixLibraries.Constants;
using ViewType = Autodesk.Revit.DB.ViewType;
using UpdatingType = DorbeRix.APIUpdatingCommands.UpdatingTypeFromMainPage;

namespace DorbeRix.Tests
{
    public class TwoDComTests
    {
        /// <summary>
        /// 1000 mm expressed in feet (304.8 mm per foot), about 3.281 ft. This is the expected
        /// default gap between a flat's room extents and each plan's crop box, so A01's ground plan
        /// has max X = 20 + CropOffsetFt.
        /// </summary>
        private const double CropOffsetFt = 1000 / 304.8;

        /// <summary>
        /// Two levels; flat A01 (living room on the ground floor, bedroom upstairs), flat A02 (living
        /// room on the ground floor) and a landing between them that belongs to no flat; the 2D com
        /// preview template, the TorbeLor plan type, title block and the two room tag types.
        /// </summary>
        private sealed class Model
        {
            public readonly Document Doc = new Document("Logements");
            public readonly Level Ground, First;
            public readonly Room LivingA01, BedroomA01, LivingA02, Landing;
            public readonly ViewFamilyType PlanType;
            public readonly View Template;
            /// <summary>
            /// Left writable so a test can rebuild the flats after adding rooms; the indexer always
            /// reads the current list.
            /// </summary>
            public List<Flat> Flats;

            /// <summary>
            /// Types, the template and the rooms exist before the flat names are written inside a
            /// transaction. The two storage entries on the project information element come next,
            /// and Flats is built last, once all of these exist. The landing never gets a flat
            /// name, so it belongs to no flat.
            /// </summary>
            public Model()
            {
                Ground = new Level(Doc, "RDC", 0);
                First = new Level(Doc, "R+1", 10);
                PlanType = new ViewFamilyType(Doc, "xx-TorbeLor", ViewFamily.FloorPlan);
                new ViewFamilyType(Doc, "Plan d'étage", ViewFamily.FloorPlan);
                new FamilySymbol(Doc, "Cartouche", "xx-TorbeLor-A3", BuiltInCategory.OST_TitleBlocks);
                // Both tag types share one family name and differ only in the Yes/No suffix; the
                // picking-plan test expects Yes for a flat that has a sheet and No otherwise.
                new RoomTagType(Doc, "Etiquette 2DCom", "xx-TorbeLor-2DCom-Description-Tag-Yes");
                new RoomTagType(Doc, "Etiquette 2DCom", "xx-TorbeLor-2DCom-Description-Tag-No");
                Template = new ViewPlan(Doc, ViewType.FloorPlan, Ground, "xx-TorbeLor-2DCom-Floor-Preview") { IsTemplate = true };
                // Plan extents: A01 living room x 0..20, y 0..15; landing x 20..30; A02 living
                // room x 30..50, y 0..12. All three are on the ground level, so they sit side by
                // side without overlapping.
                LivingA01 = NewRoom("Séjour", "1", Ground, 0, 0, 20, 15);
                BedroomA01 = NewRoom("Chambre", "2", First, 0, 0, 12, 10);
                LivingA02 = NewRoom("Séjour", "3", Ground, 30, 0, 50, 12);
                Landing = NewRoom("Palier", "4", Ground, 20, 0, 30, 15);
                using (var t = new Transaction(Doc, "flats"))
                {
                    t.Start();
                    LivingA01.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName, "A01", false);
                    BedroomA01.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName, "A01", false);
                    LivingA02.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName, "A02", false);
                    t.Commit();
                }
                var owner = Doc.ProjectInformation.Id;
                ExtStorageManager.SetIListStrValue(owner, ExtStorParName.TorbeLorRevitFlatNameParamName, Doc,
                    new List<string> { SPManager.SharedParameterNames.FlatName.ParameterName() });
                ExtStorageManager.SetIListStrValue(owner, ExtStorParName.TorbeLorHabitableRoomNames, Doc,
                    new List<string> { "Séjour", "Chambre" });
                Flats = Flat.InitFromModelAndUpdateFromExtStorage(Doc);
            }

            /// <summary>
            /// Single throws when no flat, or more than one flat, carries the name.
            /// </summary>
            public Flat this[string name] => Flats.Single(x => x.FlatName == name);

            /// <summary>
            /// Each room is a box from (x0, y0) at the level's elevation up to (x1, y1) eight feet
            /// above it.
            /// </summary>
            public Room NewRoom(string name, string number, Level level, double x0, double y0, double x1, double y1) =>
                new Room(Doc, level, name, number, 0, new XYZ(x0, y0, level.Elevation), new XYZ(x1, y1, level.Elevation + 8));

            /// <summary>
            /// Only plan views on the sheet are returned, ordered by level elevation, so index 0 is
            /// the ground level (0) and index 1 is the first floor (10).
            /// </summary>
            public List<ViewPlan> PlacedPlans(ElementId sheetId) => ((ViewSheet)Doc.GetElement(sheetId)).GetAllPlacedViews()
                .Select(Doc.GetElement).OfType<ViewPlan>().OrderBy(x => x.GenLevel.Elevation).ToList();

            /// <summary>The 2D com statics as the list window leaves them for this document.</summary>
            public void UseAsCurrent()
            {
                ThisApplication.m_CurrentDoc = Doc;
                ThisApplication.CurrentFlatListInst = Flats;
                // The fields are static and shared by every test in the process, so they are reset
                // here to keep one test's base sheet or queued requests from leaking into the
                // next.
                ThisApplication.m_currentBaseTwoDcomSheet = null;
                ThisApplication.CurrentSheet2DComSheetPrefixes = new TwoDComSheetPrefixes();
                ThisApplication.CurrentUpdatingList.Clear();
            }
        }

        [Fact]
        public void CreatePickingPlan_HidesRoomsOutsideFlatsAndTagsEachFlatBySheetState()
        {
            // A01 counts as having a sheet because an existing sheet is tagged with FlatName2DCom
            // "A01"; A02 has none. The expected tag types therefore differ between the two flats.
            var m = new Model();
            var a01Sheet = new ViewSheet(m.Doc, "PV-A01", "Plan de vente A01");
            using (var t = new Transaction(m.Doc, "sheet"))
            {
                t.Start();
                a01Sheet.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName2DCom, "A01", false);
                t.Commit();
            }
            // Runs after the commit so each flat re-reads which sheet now carries its name.
            m.Flats.ForEach(x => x.RefreshSheet2DId());
            var basePlan = ViewPlan.Create(m.Doc, m.PlanType.Id, m.Ground.Id);

            var output = SixViewFamilyUtilityForTwoDCom.CreatePickingPlan(m.Doc, basePlan, m.Flats, new SixViewFamilyUtilityForTwoDCom());

            var plan = output.PickingPlan;
            Assert.Equal("x-TorbeLor-Preview-2DCom", plan.Name);
            Assert.Equal(m.Template.Id, plan.ViewTemplateId);
            Assert.True(m.Landing.IsHidden(plan));
            Assert.False(m.LivingA01.IsHidden(plan) || m.LivingA02.IsHidden(plan));
            // ToDictionary throws on a repeated room id, so this line also proves no room was
            // tagged twice.
            var tagTypes = output.TagElements.Cast<RoomTag>().ToDictionary(x => x.TaggedLocalRoomId, x => m.Doc.GetElement(x.GetTypeId()).Name);
            Assert.Equal("xx-TorbeLor-2DCom-Description-Tag-Yes", tagTypes[m.LivingA01.Id]);
            Assert.Equal("xx-TorbeLor-2DCom-Description-Tag-No", tagTypes[m.LivingA02.Id]);
            // Exactly two tags: the landing belongs to no flat, and A01's bedroom is on the other
            // level from the ground-level base plan.
            Assert.Equal(2, tagTypes.Count);
            // Creating the picking plan also writes the sheet number of A01's sheet onto A01's
            // living room.
            Assert.Equal("PV-A01", SPManager.GetStrValue(m.LivingA01.Id, SPManager.SharedParameterNames.TargetSheetNumber, m.Doc, ""));
        }

        [Fact]
        public void CreateTwoDComSheets_MakesTheFlatSheetWithOneCroppedPlanPerLevel()
        {
            var m = new Model();
            m.UseAsCurrent();
            var a01 = m["A01"];

            // With the default prefixes, flat A01 yields sheet number "PV-A01" and name "Plan de
            // vente A01".
            var sheetId = ThisApplication.CreateTwoDComSheets(m.Doc, a01);

            var sheet = (ViewSheet)m.Doc.GetElement(sheetId);
            Assert.Equal("PV-A01", sheet.SheetNumber);
            Assert.Equal("Plan de vente A01", sheet.Name);
            Assert.True(a01.Sheet2DExist);
            Assert.Equal(sheetId, a01.Sheet2DId);
            var plans = m.PlacedPlans(sheetId);
            Assert.Equal(new[] { m.Ground.Id, m.First.Id }, plans.Select(x => x.LevelId));
            // A01's ground-floor room spans x 0..20 and y 0..15, so the crop box reaches 20 +
            // CropOffsetFt on X and -CropOffsetFt on Y.
            Assert.Equal(20 + CropOffsetFt, plans[0].CropBox.Max.X, 6);
            Assert.Equal(-CropOffsetFt, plans[0].CropBox.Min.Y, 6);
            Assert.True(plans.All(x => x.CropBoxActive));
            // The first sheet creation also makes a base sheet under the default name, holding a
            // single plan.
            var baseSheet = ThisApplication.m_currentBaseTwoDcomSheet.GetCurrent2DbaseSheet;
            Assert.Equal(SheetTwoDcom.DefaultBaseSheetName, baseSheet.Name);
            Assert.Single(m.PlacedPlans(baseSheet.Id));
        }

        [Fact]
        public void RefreshTwoDComSheetViews_RebuildsThePlansFromTheFlatsCurrentRooms()
        {
            var m = new Model();
            m.UseAsCurrent();
            var sheetId = ThisApplication.CreateTwoDComSheets(m.Doc, m["A01"]);
            var oldPlans = m.PlacedPlans(sheetId);
            // A kitchen at x 0..10, y -10..0 on the ground level extends A01's footprint downward.
            var kitchen = m.NewRoom("Cuisine", "5", m.Ground, 0, -10, 10, 0);
            using (var t = new Transaction(m.Doc, "kitchen"))
            {
                t.Start();
                kitchen.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.FlatName, "A01", false);
                t.Commit();
            }
            // The flats are rebuilt so that A01's room list includes the kitchen before the
            // refresh.
            m.Flats = Flat.InitFromModelAndUpdateFromExtStorage(m.Doc);

            // The sheet id is kept, the old plans are deleted, and the new ground plan's crop
            // reaches -10 - CropOffsetFt on Y.
            var refreshedId = ThisApplication.RefreshTwoDComSheetViews(m["A01"]);

            Assert.Equal(sheetId, refreshedId);
            Assert.All(oldPlans, x => Assert.Null(m.Doc.GetElement(x.Id)));
            var plans = m.PlacedPlans(sheetId);
            Assert.Equal(2, plans.Count);
            Assert.Equal(-10 - CropOffsetFt, plans[0].CropBox.Min.Y, 6);
        }

        [Fact]
        public void Delete2DComSheetForFlat_RemovesTheSheetAndItsPlansButKeepsTheBaseSheet()
        {
            var m = new Model();
            m.UseAsCurrent();
            var a01 = m["A01"];
            var sheetId = ThisApplication.CreateTwoDComSheets(m.Doc, a01);
            var planIds = m.PlacedPlans(sheetId).Select(x => x.Id).ToList();

            // Only the flat's sheet and its plans go; the base sheet and its single plan stay.
            SheetTwoDcom.Delete2DComSheetForFlat(a01);

            Assert.Null(m.Doc.GetElement(sheetId));
            Assert.All(planIds, x => Assert.Null(m.Doc.GetElement(x)));
            Assert.False(a01.Sheet2DExist);
            Assert.Single(m.PlacedPlans(ThisApplication.m_currentBaseTwoDcomSheet.m_curBase2DSheetId));
        }

        [Fact]
        public void DuplicateBaseTwoDcomSheet_OfTheActiveBaseSheet_ReplacesItAndActivatesTheNewOne()
        {
            var m = new Model();
            // Built directly rather than through UseAsCurrent, so this path needs none of the
            // ThisApplication statics.
            var baseSheet = new SheetTwoDcom(m.Doc, m.Flats, false, SheetTwoDcom.DefaultBaseSheetName);
            baseSheet.InitBaseSheet();
            var oldId = baseSheet.m_curBase2DSheetId;
            var oldPlanId = m.PlacedPlans(oldId).Single().Id;
            // The base sheet is made the active view first, which is the case this test covers.
            new UIDocument(m.Doc).ActiveView = baseSheet.GetCurrent2DbaseSheet;

            // The old sheet and its plan are deleted, the new sheet becomes current and active,
            // and it still holds one ground-level plan.
            baseSheet.DuplicateBaseTwoDcomSheet(oldId);

            Assert.Null(m.Doc.GetElement(oldId));
            Assert.Null(m.Doc.GetElement(oldPlanId));
            Assert.Equal(baseSheet.m_curBase2DSheetId, new UIDocument(m.Doc).ActiveView.Id);
            Assert.Equal(m.Ground.Id, m.PlacedPlans(baseSheet.m_curBase2DSheetId).Single().LevelId);
        }

        [Fact]
        public void CreateTwoDcomSheetsRequest_AfterAModelChange_MakesSheetsForTheFlatsTickedInTheWindow()
        {
            var m = new Model();
            m.UseAsCurrent();
            m["A02"].FlatChecker = true;
            // The ticked flats are captured as the create button does, before the model-change
            // rebuild below replaces every Flat object.
            ThisApplication.TwoDComRequestFlats = m.Flats.Where(x => x.FlatChecker).ToList(); // as BtnCreateSheets_Click
            m.Flats = ThisApplication.CurrentFlatListInst = Flat.InitFromModelAndUpdateFromExtStorage(m.Doc); // the watcher's rebuild

            // The assertions show the request follows the list captured before the rebuild: A02
            // gets a sheet and A01 does not.
            ThisApplication.RunTwoDComRequest(UpdatingType.CreateTwoDcomSheets, m.Doc);

            Assert.True(m["A02"].Sheet2DExist);
            Assert.False(m["A01"].Sheet2DExist);
        }

        [Fact]
        public void SettingsWindow_HelpSwitchIsStoredWhereTheReportsReadIt()
        {
            var m = new Model();
            var utility = new TwoComFamilyUtility(RibbonItemsTorbeLorAssistant._2DCOM, m.Doc);
            var edited = utility.SettingsModel.Copy();
            edited.ShowHelpTextChB = false;

            // The help switch is switched off through the 2D com utility, then read back through
            // fresh utilities for both 2D com and the SAs report, which shows both read the same
            // stored value.
            utility.ApplySettings(edited);

            Assert.All(new[] { RibbonItemsTorbeLorAssistant._2DCOM, RibbonItemsTorbeLorAssistant.SAsReport },
                x => Assert.False(new SixViewFamilyUtility(m.Doc, x, false).SettingsModel.ShowHelpTextChB));
        }

        [Fact]
        public void ReloadFromInitialFile_ReplacesTheExistingPlanTypeAndTagType()
        {
            var m = new Model();
            var plan = ViewPlan.Create(m.Doc, m.PlanType.Id, m.Ground.Id);
            var oldTagId = SixViewFamilyUtility.FindFamilySymbol(m.Doc, 0, "xx-TorbeLor-2DCom-Description-Tag-No").Id;

            // Passing true reloads from the initial file. The old plan type and tag type ids
            // disappear, the existing plan still has a type named "xx-TorbeLor", and a tag type
            // with the old name can be found again.
            new SixViewFamilyUtilityForTwoDCom(m.Doc, true);

            Assert.Null(m.Doc.GetElement(m.PlanType.Id));
            Assert.Equal("xx-TorbeLor", m.Doc.GetElement(plan.GetTypeId()).Name);
            Assert.Null(m.Doc.GetElement(oldTagId));
            Assert.NotNull(SixViewFamilyUtility.FindFamilySymbol(m.Doc, 0, "xx-TorbeLor-2DCom-Description-Tag-No"));
        }

        [Fact]
        public void FirstTwoDComSettings_BringNoSixViewTypes()
        {
            // A bare document with no Model types in it.
            var doc = new Document("Projet");

            new SixViewFamilyUtility(doc, RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, false);

            // No element whose name contains "-6V-" is brought in, and exactly one plan type named
            // "xx-TorbeLor" exists afterwards.
            Assert.DoesNotContain(doc.Elements, x => x.Name.Contains("-6V-"));
            Assert.Single(doc.Elements.OfType<ViewFamilyType>(), x => x.Name == "xx-TorbeLor");
        }

        [Fact]
        public void BaseSheetOfAFreshProject_TakesTheTorbeLorTitleBlockAndPlanType()
        {
            var m = new Model();
            // Removing the plan type and the A3 title block, then adding an unrelated title block,
            // checks that the base sheet ends up with those two named types rather than whatever
            // is left in the project.
            m.Doc.Delete(new List<ElementId> { m.PlanType.Id, m.Doc.Elements.OfType<FamilySymbol>().Single(x => x.Name == "xx-TorbeLor-A3").Id });
            new FamilySymbol(m.Doc, "Cartouche client", "A1 client", BuiltInCategory.OST_TitleBlocks);
            var baseSheet = new SheetTwoDcom(m.Doc, m.Flats, false, SheetTwoDcom.DefaultBaseSheetName);

            baseSheet.InitBaseSheet();

            var sheet = baseSheet.GetCurrent2DbaseSheet;
            var titleBlock = new FilteredElementCollector(m.Doc).OfClass(typeof(FamilyInstance)).First(x => x.OwnerViewId == sheet.Id);
            Assert.Equal("xx-TorbeLor-A3", m.Doc.GetElement(titleBlock.GetTypeId()).Name);
            Assert.Equal("xx-TorbeLor", m.Doc.GetElement(m.PlacedPlans(sheet.Id).Single().GetTypeId()).Name);
        }

        [Fact]
        public void CancelledReportSheetName_NullSettingsStopTheReport()
        {
            var m = new Model();
            var sheetCount = m.Doc.Elements.OfType<ViewSheet>().Count();

            // Null settings stand for a cancelled sheet-name question; the sheet count must not
            // change.
            new SixViewFamilyViewCreatorForTwoDCom(m.Doc, CurrentLevelTable.GetLevelsTable(m.Doc, true), m.Flats, null,
                RibbonItemsTorbeLorAssistant._2DCOM).CreateReportSheet();

            Assert.Equal(sheetCount, m.Doc.Elements.OfType<ViewSheet>().Count());
        }

        [Fact]
        public void SetActiveSheet_ActivatesTheSheetAndConsumesTheQueuedRequest()
        {
            var m = new Model();
            m.UseAsCurrent();
            var sheetId = ThisApplication.CreateTwoDComSheets(m.Doc, m["A01"]);
            ThisApplication.m_SheetIdForActivating = sheetId;
            ThisApplication.CurrentUpdatingList.Add(UpdatingType.SetActiveSheet);

            // Activates the sheet whose id is held in m_SheetIdForActivating and removes the
            // queued SetActiveSheet entry, leaving the queue empty.
            ThisApplication.SetActiveSheet(m.Doc);

            Assert.Equal(sheetId, new UIDocument(m.Doc).ActiveView.Id);
            Assert.Empty(ThisApplication.CurrentUpdatingList);
        }

        [Fact]
        public void CreateReportSheet_For2DCom_PlacesAPlanPerCheckedLevelAndTheTwoSchedules()
        {
            var m = new Model();
            m.UseAsCurrent();
            var settings = SettingsModel.Defaults(RibbonItemsTorbeLorAssistant._2DCOM);
            var levels = CurrentLevelTable.GetLevelsTable(m.Doc, true);
            levels.ForEach(x => x.IsChecked = true);
            // The naming helper is built for _2DComr with the same settings and levels, so its
            // sheet number, sheet name and view names are exactly what the report should produce.
            var naming = new ComAndTypeReportNamingHelper(RibbonItemsTorbeLorAssistant._2DComr, settings, levels, m.Doc);

            new SixViewFamilyViewCreatorForTwoDCom(m.Doc, levels, m.Flats, settings, RibbonItemsTorbeLorAssistant._2DCOM)
                .CreateReportSheet();

            var sheet = new FilteredElementCollector(m.Doc).OfClass(typeof(ViewSheet)).Cast<ViewSheet>()
                .Single(x => x.SheetNumber == naming.SheetNumber);
            Assert.Equal(naming.SheetName, sheet.Name);
            var plans = m.PlacedPlans(sheet.Id);
            // View names come back in level order, matching FloorPlanViewName item by item.
            Assert.Equal(naming.FloorPlanViewName, plans.Select(x => x.Name));
            Assert.Equal(new[] { m.Ground.Id, m.First.Id }, plans.Select(x => x.LevelId));
            Assert.All(plans, x => Assert.Equal("2DComr", SPManager.GetStrValue(x.Id, SPManager.SharedParameterNames.RobotShortName, m.Doc, "")));
            var schedules = new FilteredElementCollector(m.Doc).OfClass(typeof(ScheduleSheetInstance))
                .Where(x => x.OwnerViewId == sheet.Id).ToList();
            Assert.Equal(2, schedules.Count);
            // Only two non-template plans exist in the whole document, so the report leaves no
            // extra plans besides the two it placed.
            Assert.Equal(2, new FilteredElementCollector(m.Doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Count(x => !x.IsTemplate));
        }

        [Fact]
        public void CreateReportSheet_ForSAsReport_PutsTheColourLegendOnTheFirstPlan()
        {
            var m = new Model();
            m.UseAsCurrent();
            var levels = CurrentLevelTable.GetLevelsTable(m.Doc, true);
            levels.ForEach(x => x.IsChecked = true);

            new SixViewFamilyViewCreatorForTwoDCom(m.Doc, levels, m.Flats, SettingsModel.Defaults(RibbonItemsTorbeLorAssistant.SAsReport),
                RibbonItemsTorbeLorAssistant.SAsReport).CreateReportSheet();

            // Single throws unless exactly one colour legend was made; its owner view must be the
            // ground-floor plan.
            var plan = (ViewPlan)m.Doc.GetElement(m.Doc.Elements.OfType<ColorFillLegend>().Single().OwnerViewId);
            Assert.Equal(m.Ground.Id, plan.LevelId);
            Assert.Equal("SAr", SPManager.GetStrValue(plan.Id, SPManager.SharedParameterNames.RobotShortName, m.Doc, ""));
        }

        [Fact]
        public void SAsReportSettings_SheetNameReachesTheReportSheet()
        {
            var m = new Model();
            m.UseAsCurrent();
            var window = new SAsReportFamilyUtilityViewModel(RibbonItemsTorbeLorAssistant.SAsReport, m.Doc);
            var edited = window.SettingsModel.Copy();
            edited.ReportSheetNameTxB = "Surfaces lot B";
            window.ApplySettings(edited);
            var levels = CurrentLevelTable.GetLevelsTable(m.Doc, true);
            levels.ForEach(x => x.IsChecked = true);

            // the stored settings, as the report's sheet-name question reads them
            new SixViewFamilyViewCreatorForTwoDCom(m.Doc, levels, m.Flats, SettingsModel.FromExtensibleStorage(RibbonItemsTorbeLorAssistant.SAsReport, m.Doc),
                RibbonItemsTorbeLorAssistant.SAsReport).CreateReportSheet();

            Assert.Single(m.Doc.Elements.OfType<ViewSheet>(), x => x.Name == "Surfaces lot B");
        }

        [Fact]
        public void TwoDComRobotSettings_PrefixesAndMarginReachTheSheetsMadeAfterwards()
        {
            var m = new Model();
            m.UseAsCurrent();
            var utility = new TwoComFamilyUtility(RibbonItemsTorbeLorAssistant._2DCOM, m.Doc);
            var edited = utility.SettingsModel.Copy();
            edited.DefaultPreNameTxB = "Vente";
            edited.DefaultPreNumberTxB = "V-";
            edited.PlanOffsetValueTxB = 50;
            utility.ApplySettings(edited);
            // what TwoDComRobotSettingsHelper does once its window is closed with OK
            typeof(TwoDComRobotSettingsHelper).GetMethod("SaveAndCopy", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new TwoDComRobotSettingsHelper(), new object[] { utility.SettingsModel });

            var sheetId = ThisApplication.CreateTwoDComSheets(m.Doc, m["A01"]);

            var sheet = (ViewSheet)m.Doc.GetElement(sheetId);
            // Prefixes "V-" and "Vente" yield "V-A01" and "Vente A01"; a space is inserted only
            // before the flat name in the sheet name.
            Assert.Equal("V-A01", sheet.SheetNumber);
            Assert.Equal("Vente A01", sheet.Name);
            // The margin setting of 50 is expected to appear as 500 mm converted to feet, so the
            // ground plan reaches 20 + 500 / 304.8 on X.
            Assert.Equal(20 + 500 / 304.8, m.PlacedPlans(sheetId)[0].CropBox.Max.X, 6);
        }
    }
}
