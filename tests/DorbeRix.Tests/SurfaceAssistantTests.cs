/*
 * Tests the surface assistant's flat and room operations on a FlatsModel project loaded into
 * ThisApplication's static tables. LoadedModel can create the shared parameters that tests read
 * from rooms, then loads the model so CurrentFlatListInst, CurrentRoomsTableInst and
 * CurrentLevelTableInst describe it. Each test edits those tables and calls a ThisApplication
 * method that writes them into rooms, views, the selection or extensible storage. Areas are stored
 * in square feet, so assertions convert them with Flat.SquareFeetToSquareMeters and compare to six
 * decimal places.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.ViewModels;
using Xunit;

namespace DorbeRix.Tests
{
    public class SurfaceAssistantTests
    {
        /// <summary>
        /// Pass false for tests that only touch the selection, flat membership or views and read no
        /// TorbeLor_ parameter.
        /// </summary>
        private static FlatsModel LoadedModel(bool withSharedParameters = true)
        {
            var model = new FlatsModel();
            if (withSharedParameters) InitialSettingsRevitDoc.CreateTorbeLorSharedParametersNew(model.Doc);
            model.LoadIntoThisApplication();
            return model;
        }

        /// <summary>
        /// Single throws when the loaded model has no flat or several flats with that name.
        /// </summary>
        private static Flat FlatNamed(string name) => ThisApplication.CurrentFlatListInst.Single(x => x.FlatName == name);

        private static IList<string> Stored(FlatsModel model, ExtStorParName key) =>
            ExtStorageManager.GetIListStrValue(model.Doc.ProjectInformation.Id, key, model.Doc);

        [Fact]
        public void SaveAllDataToDocument_StoresTheEditedFlatDataAndWritesItToTheRooms()
        {
            // Edits A01 in memory only; the save must push these values to every room of the flat
            // and to extensible storage.
            var model = LoadedModel();
            var a01 = FlatNamed("A01");
            a01.Building = "B";
            a01.FlatType = "T2";
            a01.StairCase = "E1";
            a01.SurfaceUtileManual.SMQ = 38.5;

            ThisApplication.SaveAllDataToDocument(model.Doc);

            Assert.Equal("B", model.CellierA01.LookupParameter("TorbeLor_Batiment").AsString());
            Assert.Equal("A01", model.CellierA01.LookupParameter("TorbeLor_Logement").AsString());
            Assert.Equal("T2", model.SejourA01.LookupParameter("TorbeLor_Typologie").AsString());
            // Every room of A01 carries the flat's habitable surface of 37 m², while the cellier,
            // not habitable, has 0 as its own habitable surface.
            Assert.Equal(37, model.ChambreA01.LookupParameter("TorbeLor_SurfaceHabitableLogement").AsDouble() * Flat.SquareFeetToSquareMeters, 6);
            Assert.Equal(0, model.CellierA01.LookupParameter("TorbeLor_SurfaceHabitablePiece").AsDouble());
            // A fresh read of the model plus storage must give back the staircase and the manual
            // SMQ.
            var reread = Flat.InitFromModelAndUpdateFromExtStorage(model.Doc).Single(x => x.FlatName == "A01");
            Assert.Equal("E1", reread.StairCase);
            Assert.Equal(38.5, reread.SurfaceUtileManual.SMQ);
        }

        [Fact]
        public void SaveSettingsToDocument_StoresRoomsLevelsAndFlatParameterThenRecomputesTheFlats()
        {
            var model = LoadedModel();
            // Marks Cellier habitable, moves it in the room order and gives the first level the
            // short name Rez.
            var cellier = ThisApplication.CurrentRoomsTableInst.Single(x => x.Name == "Cellier");
            cellier.Habitable = true;
            ThisApplication.CurrentRoomsTableInst = OrderedClassifiedRoomsModel.ChangeRoomsOrder(ThisApplication.CurrentRoomsTableInst, cellier);
            ThisApplication.CurrentLevelTableInst[0].ShortName = "Rez";

            ThisApplication.SaveSettingsToDocument(model.Doc);

            Assert.Contains("Cellier", Stored(model, ExtStorParName.TorbeLorHabitableRoomNames));
            Assert.Equal(ThisApplication.CurrentRoomsTableInst.Select(x => x.Name), Stored(model, ExtStorParName.TorbeLorRoomsOrder));
            // Level short names are stored as "levelId;shortName" strings.
            Assert.Contains($"{model.Ground.Id.Value};Rez", Stored(model, ExtStorParName.TorbeLorLevelShortNames));
            Assert.Equal(1, model.CellierA01.LookupParameter("TorbeLor_SHAB").AsInteger());
            // A01 goes from 37 m² to 40 m² once the cellier counts as habitable, so the cellier
            // adds 3 m².
            Assert.Equal(40, FlatNamed("A01").HabSurfDouble);
            Assert.Equal(40, model.CellierA01.LookupParameter("TorbeLor_SurfaceHabitableLogement").AsDouble() * Flat.SquareFeetToSquareMeters, 6);
        }

        [Fact]
        public void HighlightRooms_WithARoomId_SelectsOnlyThatRoom()
        {
            var model = LoadedModel(false);
            ThisApplication.CurrentFlat = FlatNamed("A02");

            // With a room id queued, only that room is selected, not the whole current flat A02.
            ThisApplication.m_RoomIdForHighlighting = model.BalconA02.Id;
            ThisApplication.HighlightRooms(model.Doc);
            Assert.Equal(new[] { model.BalconA02.Id }, new UIDocument(model.Doc).Selection.GetElementIds());
        }

        [Fact]
        public void RemoveRoomsFromFlat_ClearsTheFlatNameOfEachQueuedRoom()
        {
            var model = LoadedModel(false);
            // Queues the cellier's id; RemoveRoomsFromFlat must clear its flat parameter and empty
            // the queue.
            ThisApplication.m_RoomIdForDeletingFromFlat.Add(model.CellierA01.Id);

            ThisApplication.RemoveRoomsFromFlat(model.Doc);

            Assert.Equal("", model.CellierA01.LookupParameter(FlatsModel.FlatParam).AsString());
            Assert.Empty(ThisApplication.m_RoomIdForDeletingFromFlat);
            // Membership is recomputed from the rooms only after the static data are reloaded.
            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(model.Doc);
            Assert.False(FlatNamed("A01").RoomIsInFlat(model.CellierA01));
        }

        [Fact]
        public void CreateFlatFloorPlan_CropsAPlanOfTheCurrentLevelToTheFlatRooms()
        {
            var model = LoadedModel(false);
            // Creates the floor-plan view family type the new plan can be built from.
            new ViewFamilyType(model.Doc, "Plan d'étage", ViewFamily.FloorPlan);
            var a02 = FlatNamed("A02");
            // Setting R+1 as the current level puts the plan on model.First and names it "A02 -
            // R+1".
            a02.SetCurrentLevel(model.First);

            var plan = ThisApplication.CreateFlatFloorPlan(model.Doc, a02);

            Assert.Equal(model.First.Id, plan.GenLevel.Id);
            Assert.Equal("A02 - R+1", plan.Name);
            Assert.True(plan.CropBoxActive);
            // The crop box is the rooms' extent widened by 1000 mm on each side: 1000 / 304.8 ≈
            // 3.28 ft, so X runs from about 56.72 to 98.28.
            Assert.Equal(60 - 1000 / 304.8, plan.CropBox.Min.X, 6);
            Assert.Equal(95 + 1000 / 304.8, plan.CropBox.Max.X, 6);
            // A second plan for the same flat and level gets the suffix (2), so the name stays
            // unique.
            Assert.Equal("A02 - R+1 (2)", ThisApplication.CreateFlatFloorPlan(model.Doc, a02).Name);
        }

        [Fact]
        public void CreateFlatThreeDView_BoxesTheFlatRoomsUpToTheLevelAbove()
        {
            var model = LoadedModel(false);
            new ViewFamilyType(model.Doc, "Vue 3D", ViewFamily.ThreeDimensional);
            var a01 = FlatNamed("A01");

            var view = ThisApplication.CreateFlatThreeDView(model.Doc, a01);

            // The section box spans Z from A01's level to the level above and reaches X = 55 ft
            // plus the same 1000 mm margin.
            var box = view.GetSectionBox();
            Assert.True(view.IsSectionBoxActive);
            Assert.Equal(model.Ground.ProjectElevation, box.Min.Z, 6);
            Assert.Equal(model.First.ProjectElevation, box.Max.Z, 6);
            Assert.Equal(55 + 1000 / 304.8, box.Max.X, 6);
        }

        [Fact]
        public void Dispatcher_WithAnEmptyQueue_WritesTheFlatsDataToTheRooms()
        {
            var model = LoadedModel();
            // With the flag set and nothing queued, the dispatcher must write the flats' data to
            // the rooms and clear the flag.
            ThisApplication.NeedRefreshRoomSp = true;

            ThisApplication.UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage(model.Doc);

            Assert.False(ThisApplication.NeedRefreshRoomSp);
            // A02's balcony is expected to get RDC/R+1 as its floor text and 5 m² as its
            // other-room surface.
            Assert.Equal("RDC/R+1", model.BalconA02.LookupParameter("TorbeLor_Etage").AsString());
            Assert.Equal(5, model.BalconA02.LookupParameter("TorbeLor_SurfaceAutresPiece").AsDouble() * Flat.SquareFeetToSquareMeters, 6);
        }

        [Fact]
        public void ExternalEvent_RunsTheQueuedHighlightOfTheWholeFlatAndEmptiesTheQueue()
        {
            var model = LoadedModel(false);
            ThisApplication.CurrentFlat = FlatNamed("A02");
            // Queues HighlightFlat; Execute must run it on the active document, selecting A02's
            // three rooms, and then empty the list.
            ThisApplication.CurrentUpdatingList.Add(APIUpdatingCommands.UpdatingTypeFromMainPage.HighlightFlat);

            new APIExternalEventHandler().Execute(new UIApplication(model.Doc.Application) { ActiveUIDocument = new UIDocument(model.Doc) });

            Assert.Empty(ThisApplication.CurrentUpdatingList);
            // Both sides are sorted by id, since the test does not check the selection order.
            Assert.Equal(new[] { model.SejourA02.Id, model.ChambreA02.Id, model.BalconA02.Id }.OrderBy(x => x.Value),
                new UIDocument(model.Doc).Selection.GetElementIds().OrderBy(x => x.Value));

            // Raised again after the project is closed: nothing to update, and no crash.
            new APIExternalEventHandler().Execute(new UIApplication(model.Doc.Application));
        }

        [Fact]
        public void RoomSurfaceHabitableAndOrderedViewModel_ReclassifiesOneRoomNameWithoutAWindow()
        {
            var model = new FlatsModel();

            // The view model takes a room name and a target habitable state and stores the change
            // as soon as it is built.
            var toHabitable = new RoomSurfaceHabitableAndOrderedViewModel(model.Doc, "Cellier", true);
            Assert.True(toHabitable.OrderedClassifiedRooms.Single(x => x.Name == "Cellier").Habitable);

            var toOther = new RoomSurfaceHabitableAndOrderedViewModel(model.Doc, "Séjour", false);
            Assert.False(toOther.OrderedClassifiedRooms.Single(x => x.Name == "Séjour").Habitable);
            // After both changes the stored habitable names are Cellier and Chambre, and A01's
            // habitable surface falls to 15 m².
            Assert.Equal(new[] { "Cellier", "Chambre" }, Stored(model, ExtStorParName.TorbeLorHabitableRoomNames));
            Assert.Equal(15, model.Flats().Single(x => x.FlatName == "A01").HabSurfDouble);

            // A name that no room carries gives an empty list.
            Assert.Empty(new RoomSurfaceHabitableAndOrderedViewModel(model.Doc, "Garage", true).OrderedClassifiedRooms);
        }
    }
}
