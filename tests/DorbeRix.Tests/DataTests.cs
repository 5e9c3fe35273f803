/*
 * Exercises the add-in's document data layer on a small Revit document built in code. It covers
 * shared-parameter creation and binding, values kept in extensible storage on the project
 * information element, flats built from rooms grouped by a flat-number parameter, the room-name
 * order table and the level short-name table. FlatsModel builds the document and stores the flat
 * parameter name and the habitable room names in extensible storage, and every flat computation
 * reads them back from there. Several tests go through static fields of ThisApplication, so they
 * first clear them with ResetThisApplication or LoadIntoThisApplication. Otherwise a value left by
 * an earlier test would be read instead of what the document holds.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using Xunit;

namespace DorbeRix.Tests
{
    /// <summary>
    /// A stand-in project: two levels; flat A01 (séjour, chambre, cellier) on the ground level, duplex A02 (séjour
    /// below, chambre and balcon above) and a hall that belongs to no flat. Séjour and chambre are habitable.
    /// </summary>
    internal sealed class FlatsModel
    {
        /// <summary>
        /// Room parameter whose value groups rooms into flats; the constructor writes it onto rooms
        /// and into extensible storage, and with an empty stored list no flat is found (see the
        /// test that overwrites it).
        /// </summary>
        public const string FlatParam = "N° Logement";
        public Document Doc { get; } = new Document("Résidence des Tilleuls");
        public Level Ground { get; }
        public Level First { get; }
        public Room SejourA01, ChambreA01, CellierA01, SejourA02, ChambreA02, BalconA02, Hall;

        public FlatsModel()
        {
            Ground = new Level(Doc, "Niveau 0", 0);
            // 3000 mm in feet (304.8 mm per foot), so the first level sits about 9.84 ft up and
            // its room boxes start at that height.
            First = new Level(Doc, "Niveau 1", 3000 / 304.8);
            // Areas are square metres: A01 has 25 + 12 habitable and 3 other, A02 has 30 (ground)
            // + 10 (first) habitable and 5 other; x spaces the boxes so rooms on one level do not
            // overlap.
            SejourA01 = NewRoom(Ground, "Séjour", "1", 25, 0, "A01");
            ChambreA01 = NewRoom(Ground, "Chambre", "2", 12, 20, "A01");
            CellierA01 = NewRoom(Ground, "Cellier", "3", 3, 40, "A01");
            SejourA02 = NewRoom(Ground, "Séjour", "4", 30, 60, "A02");
            ChambreA02 = NewRoom(First, "Chambre", "5", 10, 60, "A02");
            BalconA02 = NewRoom(First, "Balcon", "6", 5, 80, "A02");
            // Null flat: the Hall gets no flat parameter value, so it belongs to no flat and stays
            // out of every per-flat sum.
            Hall = NewRoom(Ground, "Hall", "7", 20, 100, null);

            // The flat list is rebuilt from these stored values, not from the constants in this
            // class.
            ExtStorageManager.SetIListStrValue(Doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFlatNameParamName,
                Doc, new List<string> { FlatParam });
            ExtStorageManager.SetIListStrValue(Doc.ProjectInformation.Id, ExtStorParName.TorbeLorHabitableRoomNames,
                Doc, new List<string> { "Séjour", "Chambre" });
        }

        private Room NewRoom(Level level, string name, string number, double squareMeters, double x, string flat)
        {
            var z = level.ProjectElevation;
            // Room takes its area in square feet, so the square-metre figure is divided by
            // Flat.SquareFeetToSquareMeters; the flat code converts back to the whole numbers the
            // tests compare. The box is 15 × 10 × 8 ft from the level's elevation.
            var room = new Room(Doc, level, name, number, squareMeters / Flat.SquareFeetToSquareMeters,
                new XYZ(x, 0, z), new XYZ(x + 15, 10, z + 8));
            // Only rooms with a flat get the parameter at all.
            if (flat != null) room.SetParameterValue(FlatParam, flat);
            return room;
        }

        /// <summary>
        /// Rebuilt on every call from the current room parameters and stored settings, so changes
        /// made after construction are seen.
        /// </summary>
        public List<Flat> Flats() => Flat.InitFromModelAndUpdateFromExtStorage(Doc);

        /// <summary>
        /// The per-document statics cleared as SetZeroStage does (SetZeroStage itself also clears window fields,
        /// which cannot load here).
        /// </summary>
        public static void ResetThisApplication()
        {
            ThisApplication.m_RevitFileGUID = "";
            ThisApplication.m_RevitFileGUIDold = "";
            ThisApplication.CurrentFlatNameParam = "";
            ThisApplication.Current2DEtalonSheetName = "";
            ThisApplication.Current3DEtalonSheetName = "";
            ThisApplication.CurrentFlat = null;
            ThisApplication.CurrentFlatListInst = null;
            // Tables become empty lists rather than null, while the flat fields go to null; the
            // update methods fill them again.
            ThisApplication.CurrentLevelTableInst = new List<CurrentLevelTable>();
            ThisApplication.CurrentRoomsTableInst = new List<OrderedClassifiedRoomsModel>();
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string>();
        }

        /// <summary>The application's static state as the Surface Assistant sets it up for this document.</summary>
        public void LoadIntoThisApplication()
        {
            // The reset blanks CurrentFlatNameParam, so the parameter is set after it, and the
            // update comes last to rebuild the lists on the cleared state.
            ResetThisApplication();
            // These are not touched by ResetThisApplication, so they are cleared here to keep
            // pending updates, rooms queued for removal or a highlighted room from another test
            // from carrying over.
            ThisApplication.CurrentUpdatingList.Clear();
            ThisApplication.m_RoomIdForDeletingFromFlat.Clear();
            ThisApplication.m_RoomIdForHighlighting = null;
            ThisApplication.CurrentFlatNameParam = FlatParam;
            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(Doc);
        }
    }

    /// <summary>
    /// Each test builds its own FlatsModel, so documents are never shared; only the ThisApplication
    /// statics are.
    /// </summary>
    public class DataTests
    {
        [Fact]
        public void CreateTorbeLorSharedParametersNew_CreatesAndBindsTheAddInParameters()
        {
            var model = new FlatsModel();
            // A new document has none of the add-in's room parameters until the creation call.
            Assert.False(SPManager.CheckIfRoomParametersExist(model.Doc));

            Assert.True(InitialSettingsRevitDoc.CreateTorbeLorSharedParametersNew(model.Doc));

            Assert.True(SPManager.CheckIfRoomParametersExist(model.Doc));
            Assert.True(SPManager.CheckIfRoomParametersExist(model.Doc, SPManager.TorbeLorSpGroupNames.ScheduleSurfaceAnalyze));
            Assert.True(SPManager.CheckIfRoomParametersExist(model.Doc, SPManager.TorbeLorSpGroupNames._1_Lots));
            Assert.True(SPManager.CheckIfSixVnSpParametersExist(model.Doc, SPManager.TorbeLorSpGroupNames.ViewElement));
            // Binding reaches rooms outside any flat too: the Hall gets TorbeLor_Batiment.
            Assert.NotNull(model.Hall.LookupParameter("TorbeLor_Batiment"));
            // No transaction is left open on the document once the call returns.
            Assert.False(model.Doc.IsModifiable);
        }

        [Fact]
        public void CreateAndSetValuesToSharedParametersHelper_BindsToTheElementCategoryThenReadsBack()
        {
            var model = new FlatsModel();
            var sheet = new ViewSheet(model.Doc, "A101", "Logement A01");
            // The helper runs inside a transaction that the test opens and commits.
            using (var t = new Transaction(model.Doc))
            {
                t.Start("t");
                // The parameter is bound to the room's category and the value set; the same call
                // on a sheet binds to the sheet category.
                Assert.True(model.ChambreA01.CreateAndSetValuesToSharedParametersHelper(SPManager.SharedParameterNames.TargetSheetNumber, "A101", false));
                Assert.True(SPManager.CreateAndSetValuesToSharedParametersHelper(sheet, SPManager.SharedParameterNames.ElementId_ItemCode, "abc", false));
                t.Commit();
            }

            Assert.Equal("A101", SPManager.GetStrValue(model.ChambreA01.Id, SPManager.SharedParameterNames.TargetSheetNumber, model.Doc, "?"));
            Assert.Equal("abc", SPManager.GetStrValue(sheet.Id, SPManager.SharedParameterNames.ElementId_ItemCode, model.Doc, "?"));
            // The Hall is a room too but was never given a value, so the fallback "?" reads back.
            Assert.Equal("?", SPManager.GetStrValue(model.Hall.Id, SPManager.SharedParameterNames.TargetSheetNumber, model.Doc, "?"));
        }

        [Fact]
        public void ReadDataFromExtStorageAndInitVariables_KeepsTheStoredIdentifierOnASecondRead()
        {
            var model = new FlatsModel();
            FlatsModel.ResetThisApplication();

            // The first read finds no stored identifier and creates one, and also loads the flat
            // parameter name the FlatsModel constructor stored.
            InitialSettingsRevitDoc.ReadDataFromExtStorageAndInitVariables(model.Doc, true);
            var guid = ThisApplication.m_RevitFileGUID;
            Assert.False(string.IsNullOrEmpty(guid));
            Assert.Equal(FlatsModel.FlatParam, ThisApplication.CurrentFlatNameParam);

            // Clearing the statics makes the second read take the identifier from storage, not
            // from the field.
            FlatsModel.ResetThisApplication();
            InitialSettingsRevitDoc.ReadDataFromExtStorageAndInitVariables(model.Doc, true);

            Assert.Equal(guid, ThisApplication.m_RevitFileGUID);
            // Storage holds a two-entry list: the identifier and an empty second entry.
            Assert.Equal(new[] { guid, "" }, ExtStorageManager.GetIListStrValue(model.Doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, model.Doc));
        }

        [Fact]
        public void ReadDataFromExtStorageAndInitVariables_KeepsAStoredSheetOnlyWhileItExists()
        {
            var model = new FlatsModel();
            var sheet = new ViewSheet(model.Doc, "E01", "Etage courant");
            var id = model.Doc.ProjectInformation.Id;
            // The 2D entry names sheet E01, which exists; the 3D entry names G01, which no sheet
            // carries.
            ExtStorageManager.SetIListStrValue(id, ExtStorParName.CurrentTorbeLor2DEtalonSheetName, model.Doc, new List<string> { "E01" });
            ExtStorageManager.SetIListStrValue(id, ExtStorParName.CurrentTorbeLor3DEtalonSheetName, model.Doc, new List<string> { "G01" });
            // Code names and table names are parallel lists; the read pairs them by position into
            // m_FlatSurfaceTables, so "s1" maps to the single table value.
            ExtStorageManager.SetIListStrValue(id, ExtStorParName.TorbeLorFlatSurfaceCodeNames, model.Doc, new List<string> { "s1" });
            ExtStorageManager.SetIListStrValue(id, ExtStorParName.TorbeLorFlatSurfaceTableNames, model.Doc, new List<string> { "2024-05-03_14:07;2;67" });

            FlatsModel.ResetThisApplication();
            InitialSettingsRevitDoc.ReadDataFromExtStorageAndInitVariables(model.Doc, true);
            Assert.Equal("E01", ThisApplication.Current2DEtalonSheetName);
            // A stored sheet number with no matching sheet reads back as empty.
            Assert.Equal("", ThisApplication.Current3DEtalonSheetName);
            Assert.Equal("2024-05-03_14:07;2;67", ThisApplication.m_FlatSurfaceTables["s1"]);

            using (var t = new Transaction(model.Doc))
            {
                t.Start("t");
                // Once E01 is deleted, the next read drops the stored 2D name as well.
                model.Doc.Delete(sheet.Id);
                t.Commit();
            }
            FlatsModel.ResetThisApplication();
            InitialSettingsRevitDoc.ReadDataFromExtStorageAndInitVariables(model.Doc, true);
            Assert.Equal("", ThisApplication.Current2DEtalonSheetName);
        }

        [Fact]
        public void InitFromModelAndUpdateFromExtStorage_BuildsTheFlatsWithTheirAreasPerLevel()
        {
            var model = new FlatsModel();

            // Two flats come back in name order, and the Hall is in neither.
            var flats = model.Flats();

            Assert.Equal(new[] { "A01", "A02" }, flats.Select(x => x.ToString()));
            var a01 = flats[0];
            var a02 = flats[1];
            // A01: séjour 25 + chambre 12 = 37 habitable; the 3 m² cellier is other, and 37 + 3 =
            // 40.
            Assert.Equal(37, a01.HabSurfDouble);
            Assert.Equal(3, a01.FlatSMQAreaOnlyOther.SMQ);
            Assert.Equal(40, a01.FlatSMQAreaPlusOtherSMQArea.SMQ);
            // A01 lies on the ground level only, short name RDC; A02 spans both levels and joins
            // their short names with a slash.
            Assert.Equal("RDC", a01.FlatRPM.CalculatedLevelName);
            Assert.Equal("RDC/R+1", a02.FlatRPM.CalculatedLevelName);
            Assert.False(flats.Any(x => x.RoomIsInFlat(model.Hall)));
            // The largest room on A01's ground level is the 25 m² séjour, ahead of 12 and 3.
            Assert.Equal(model.SejourA01.Id, a01.LargestRoomOnLevel(model.Ground.Id).Id);
            Assert.Equal(new[] { model.Ground.Id, model.First.Id }, a02.GetListAllLevelIDs);

            // A02 split per host level in elevation order: ground 30 habitable and 0 other, first
            // 10 habitable (chambre) and 5 other (balcon), totals 30 and 15.
            var perLevel = Flat.FlatSurfacesTable(a02.FlatRoomDataTable);
            Assert.Equal(new[] { model.Ground.Id, model.First.Id }, perLevel.Select(x => x.HostLevel.Id));
            Assert.Equal(new[] { 30d, 10d }, perLevel.Select(x => x.SurfaceHab.SMQ));
            Assert.Equal(new[] { 0d, 5d }, perLevel.Select(x => x.SurfaceOthers.SMQ));
            Assert.Equal(new[] { 30d, 15d }, perLevel.Select(x => x.SurfaceTot.SMQ));

            // Over both flats: habitable 37 + 40 = 77, and adding the 3 + 5 other area gives 85.
            var totals = new Flat.TotalData(flats);
            Assert.Equal(77, totals.TotalSums.Single(x => x.RoomName == "Total").RoomSMQArea.SMQ);
            Assert.Equal(85, totals.TotalSums.Single(x => x.RoomName == "Total").RoomOtherSMQAreaPlusRoomSMQArea.SMQ);
        }

        [Fact]
        public void InitFromModelAndUpdateFromExtStorage_WithoutAStoredFlatParameter_GivesNoFlat()
        {
            var model = new FlatsModel();
            // The rooms still carry the parameter, but with the stored name list emptied no flat
            // is built.
            ExtStorageManager.SetIListStrValue(model.Doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFlatNameParamName, model.Doc, new List<string>());

            Assert.Empty(model.Flats());
        }

        [Fact]
        public void RoomsTable_KeepsTheStoredOrderAndAppendsNewNames()
        {
            var model = new FlatsModel();
            // "Gone" is a stored name that no room uses.
            ExtStorageManager.SetIListStrValue(model.Doc.ProjectInformation.Id, ExtStorParName.TorbeLorRoomsOrder, model.Doc,
                new List<string> { "Séjour", "Chambre", "Gone" });

            var table = OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(model.Doc);

            // Stored names keep their order and the unused one is dropped; the model's other names
            // Balcon, Cellier and Hall follow alphabetically, and habitable flags come from the
            // stored habitable names.
            Assert.Equal(new[] { "Séjour", "Chambre", "Balcon", "Cellier", "Hall" }, table.Select(x => x.Name));
            Assert.Equal(new[] { true, true, false, false, false }, table.Select(x => x.Habitable));
        }

        [Fact]
        public void ChangeRoomsOrder_MovesOnePlaceButNotPastEitherEnd()
        {
            // Order starts as 0, 1, 2, matching list positions.
            var table = new[] { "Séjour", "Chambre", "Cellier" }
                .Select((x, i) => new OrderedClassifiedRoomsModel { Name = x, Order = i }).ToList();

            // Without the flag the entry moves one place toward the start: Cellier at index 2
            // swaps with Chambre, and Order is renumbered 0, 1, 2 by new position.
            var up = OrderedClassifiedRoomsModel.ChangeRoomsOrder(table, table[2]);
            Assert.Equal(new[] { "Séjour", "Cellier", "Chambre" }, up.Select(x => x.Name));
            Assert.Equal(new[] { 0, 1, 2 }, up.Select(x => x.Order));

            // The first entry cannot move up and the last cannot move down, so both calls leave
            // the order as it was; with true, Séjour at index 0 moves down one place.
            Assert.Equal(new[] { "Séjour", "Cellier", "Chambre" },
                OrderedClassifiedRoomsModel.ChangeRoomsOrder(up, up[0]).Select(x => x.Name));
            Assert.Equal(new[] { "Séjour", "Cellier", "Chambre" },
                OrderedClassifiedRoomsModel.ChangeRoomsOrder(up, up[2], true).Select(x => x.Name));
            Assert.Equal(new[] { "Cellier", "Séjour", "Chambre" },
                OrderedClassifiedRoomsModel.ChangeRoomsOrder(up, up[0], true).Select(x => x.Name));
        }

        [Fact]
        public void UpdateAllStaticDataThisAppInstForCurrentDoc_FollowsARoomMovedToAnotherFlat()
        {
            var model = new FlatsModel();
            // The flat list is in name order, so index 1 is A02.
            model.LoadIntoThisApplication();
            ThisApplication.CurrentFlat = ThisApplication.CurrentFlatListInst[1];

            // Only the room parameter changes here; the statics stay as they were until the
            // update.
            model.ChambreA01.SetParameterValue(FlatsModel.FlatParam, "A02");
            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(model.Doc);

            var a01 = ThisApplication.CurrentFlatListInst.Single(x => x.FlatName == "A01");
            var a02 = ThisApplication.CurrentFlatListInst.Single(x => x.FlatName == "A02");
            Assert.False(a01.RoomIsInFlat(model.ChambreA01));
            Assert.True(a02.RoomIsInFlat(model.ChambreA01));
            // A01 drops to 37 − 12 = 25 habitable and A02 rises to 40 + 12 = 52.
            Assert.Equal(25, a01.HabSurfDouble);
            Assert.Equal(52, a02.HabSurfDouble);
            // The update rebuilds the flat objects and points CurrentFlat, and its room table, at
            // the new instance with the same name.
            Assert.Same(a02, ThisApplication.CurrentFlat);
            Assert.Same(a02.FlatRoomDataTable, ThisApplication.CurrentFlatRoomDataInst);
        }

        [Fact]
        public void FlatLevelName_FollowsTheLevelShortNamesUnlessTyped()
        {
            var model = new FlatsModel();
            model.LoadIntoThisApplication();
            // A02 gets a typed level name in place of the computed one.
            ThisApplication.CurrentFlatListInst.Single(x => x.FlatName == "A02").FlatRPM = new Flat.FlatLevelNameData { CalculatedLevelName = "Duplex" };
            // Index 0 is the ground level; renaming and saving it gives A01 a stored short name to
            // follow.
            ThisApplication.CurrentLevelTableInst[0].ShortName = "Rez";
            CurrentLevelTable.SaveToExtStorage(model.Doc, ThisApplication.CurrentLevelTableInst);

            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(model.Doc);

            // A01, on the ground only, picks up Rez, while A02 keeps Duplex instead of the joined
            // short names.
            Assert.Equal(new[] { "Rez", "Duplex" }, ThisApplication.CurrentFlatListInst.Select(x => x.FlatRPM.CalculatedLevelName));
        }

        [Fact]
        public void LevelsTable_CountsShortNamesFromTheGroundUnlessStored()
        {
            var model = new FlatsModel();
            // A basement 3000 mm below the ground level at elevation 0.
            new Level(model.Doc, "Sous-sol", -3000 / 304.8);

            var table = CurrentLevelTable.GetLevelsTable(model.Doc, true);
            // Short names count from the level at elevation 0: RDC there, R-1 one below, R+1 one
            // above, listed by elevation.
            Assert.Equal(new[] { "R-1", "RDC", "R+1" }, table.Select(x => x.ShortName));

            table[1].ShortName = "Rez";
            CurrentLevelTable.SaveToExtStorage(model.Doc, table);
            // InitFromModelAndUpdateFromExtStorage returns the stored name, while GetLevelsTable
            // with false gives the computed RDC again.
            Assert.Equal("Rez", CurrentLevelTable.InitFromModelAndUpdateFromExtStorage(model.Doc)[1].ShortName);
            Assert.Equal("RDC", CurrentLevelTable.GetLevelsTable(model.Doc, false)[1].ShortName);
        }
    }
}
