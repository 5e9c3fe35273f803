/*
 * Tests three things: the semicolon-separated flat surface rows held in
 * ThisApplication.m_FlatSurfaceTables, the fifteen-character ribbon flag string, and combo box
 * lists read from a document. Row cells are, in order, creation date, flat count, habitable
 * surface, approval flag and send date; the dictionary key becomes GuidFS. Each table test
 * replaces the static dictionary wholesale, so no test depends on rows another one left behind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Xunit;
using static DorbeRixLibraries.Constants;

namespace DorbeRix.Tests
{
    public class VariablesTests
    {
        [Fact]
        public void FlatSurfacesTable_ParsesAStoredRow()
        {
            // Five cells map in order to the properties; a "1" in the fourth cell makes Approved
            // true.
            var row = new FlatSurfacesTable("2024-05-03_14:07;12;845.5;1;2024-05-04_10:00", "sheet1");

            Assert.Equal("sheet1", row.GuidFS);
            Assert.Equal("2024-05-03_14:07", row.DateFScreation);
            Assert.Equal("12", row.FlatCount);
            Assert.Equal("845.5", row.HabSurf);
            Assert.True(row.Approved);
            Assert.Equal("2024-05-04_10:00", row.DateFSSend);
        }

        [Fact]
        public void FlatSurfacesTable_RowWithFewerThanThreeCells_StaysEmpty()
        {
            // With only two cells the row stays empty, and even the key passed in is not copied to
            // GuidFS.
            var row = new FlatSurfacesTable("2024-05-03_14:07;12", "sheet1");

            Assert.Equal("", row.GuidFS);
            Assert.Equal("", row.DateFScreation);
        }

        [Fact]
        public void GetFSListTable_SortsNewestFirst()
        {
            // Rows with only three cells are still listed. Sorting is newest creation date first,
            // so "new", "mid", "old" is expected regardless of insertion order.
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string>
            {
                { "old", "2023-11-30_09:00;4;210" },
                { "new", "2024-02-01_08:30;5;260;1;" },
                { "mid", "2023-12-15_17:45;4;215" }
            };

            var rows = FlatSurfacesTable.GetFSListTable();

            Assert.Equal(new[] { "new", "mid", "old" }, rows.Select(x => x.GuidFS));
        }

        [Fact]
        public void UpdaterDataFlatSurfaceTablesAgreedDateCells_ApprovesAShortRow()
        {
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string> { { "s", "2024-02-01_08:30;5;260" } };

            // Approving a three-cell row appends a "1" flag cell and an empty send-date cell.
            FlatSurfacesTable.UpdaterDataFlatSurfaceTablesAgreedDateCells("s", agreed: true);

            Assert.Equal("2024-02-01_08:30;5;260;1;", ThisApplication.m_FlatSurfaceTables["s"]);
        }

        [Fact]
        public void UpdaterDataFlatSurfaceTablesAgreedDateCells_WithdrawingClearsTheSendDate()
        {
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string> { { "s", "2024-02-01_08:30;5;260;1;2024-02-02_10:00" } };

            // Withdrawing approval sets the flag to "0" and clears the send date, keeping the
            // trailing empty cell.
            FlatSurfacesTable.UpdaterDataFlatSurfaceTablesAgreedDateCells("s", agreed: false);

            Assert.Equal("2024-02-01_08:30;5;260;0;", ThisApplication.m_FlatSurfaceTables["s"]);
        }

        [Fact]
        public void UpdaterDataFlatSurfaceTablesAgreedDateCells_SendingStampsTheDateAndKeepsApproval()
        {
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string> { { "s", "2024-02-01_08:30;5;260;1;" } };

            // sent: true keeps the existing "1" even though agreed is false, and stamps the
            // current date into the fifth cell.
            FlatSurfacesTable.UpdaterDataFlatSurfaceTablesAgreedDateCells("s", agreed: false, sent: true);

            var cells = ThisApplication.m_FlatSurfaceTables["s"].Split(';');
            Assert.Equal("1", cells[3]);
            // Only the yyyy-MM-dd part is compared, so the test does not depend on the minute it
            // runs.
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), cells[4].Substring(0, 10));
        }

        [Fact]
        public void UpdateRibbonFuncs_RaisesOnlyTheGivenButton()
        {
            // Position 6 is counted from zero: index 6 of the fifteen characters becomes '1' and
            // every other flag is '0'.
            RibbonButtonsRaiser.UpdateRibbonFuncs(6);

            Assert.Equal("000000100000000", ThisApplication.m_RibItemsRaised);
        }

        [Fact]
        public void UpdateRibbonFuncs_PositionOutsideTheFifteenFlags_Throws()
        {
            // Valid positions are 0 to 14, so 15 is the first one out of range.
            Assert.Throws<ArgumentOutOfRangeException>(() => RibbonButtonsRaiser.UpdateRibbonFuncs(15));
        }
        /// <summary>
        /// Sheets A10 and A02 each hold a floor plan, G01 holds a 3D view and V00 holds nothing.
        /// Room 101 carries a Logement text value and room 102 does not.
        /// </summary>
        private static Document DocumentWithSheetsAndRooms()
        {
            var doc = new Document("Tilleuls");
            var level = new Level(doc, "R+1", 10);
            var planType = new ViewFamilyType(doc, "Vue en plan", ViewFamily.FloorPlan);
            var plan1 = ViewPlan.Create(doc, planType.Id, level.Id);
            var plan2 = ViewPlan.Create(doc, planType.Id, level.Id);
            var view3D = new View3D(doc, "Axo");
            Viewport.Create(doc, new ViewSheet(doc, "A10", "Etage 10").Id, plan1.Id, XYZ.Zero);
            Viewport.Create(doc, new ViewSheet(doc, "A02", "Etage 2").Id, plan2.Id, XYZ.Zero);
            Viewport.Create(doc, new ViewSheet(doc, "G01", "Gros oeuvre").Id, view3D.Id, XYZ.Zero);
            new ViewSheet(doc, "V00", "Vide");
            var room = new Room(doc, level, "Séjour", "101", 0, new XYZ(0, 0, 10), new XYZ(20, 15, 18));
            room.SetParameterValue("Logement", "A01");
            new Room(doc, level, "Chambre", "102", 0, new XYZ(20, 0, 10), new XYZ(32, 12, 18));
            return doc;
        }

        [Fact]
        public void ListXDSheetEtalonNames_GivesTheSheetsWhoseFirstViewIsOfTheType()
        {
            var doc = DocumentWithSheetsAndRooms();

            // "A02" comes before "A10" though it was created later, so the result is sorted by
            // name. V00 appears in neither list, and G01 matches GROS_OEUVRE through its 3D view.
            Assert.Equal(new[] { "A02", "A10" }, CurrentListsForComboBoxes.ListXDSheetEtalonNames(doc, SheetType.ETAGE));
            Assert.Equal(new[] { "G01" }, CurrentListsForComboBoxes.ListXDSheetEtalonNames(doc, SheetType.GROS_OEUVRE));
        }

        [Fact]
        public void ListXDSheetEtalonNames_WithoutSheets_IsNull()
        {
            // A document with no sheets gives null, not an empty list.
            Assert.Null(CurrentListsForComboBoxes.ListXDSheetEtalonNames(new Document("Vide"), SheetType.ETAGE));
        }

        [Fact]
        public void ListTextRoomParameterNames_GivesTheFirstRoomsTextParametersSorted()
        {
            // Only the first room's text parameters are listed, and the second assertion requires
            // them in ordinal sort order.
            var names = CurrentListsForComboBoxes.ListTextRoomParameterNames(DocumentWithSheetsAndRooms());

            Assert.Contains("Logement", names);
            Assert.Equal(names.OrderBy(x => x).ToList(), names);
        }
    }
}
