/*
 * Exercises the add-in's startup, document-opening and server-statistics code against in-memory
 * Revit documents. NewDocument builds a small project, and StartAddIn runs OnStartup so the add-in
 * subscribes to the same Application whose events the tests then raise. Handlers and managers are
 * called directly, and their effects are checked in extensible storage, in ThisApplication's
 * static fields or in the ribbon. Many tests read and write those static fields (current document,
 * statistic manager, flat list, refresh flag), so each test sets the ones it depends on before
 * acting.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Utility;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using Xunit;

namespace DorbeRix.Tests
{
    /// <summary>
    /// Tests in one xUnit collection never run in parallel, which matters because they share
    /// ThisApplication's static state and the server setting.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class StartTests
    {
        /// <summary>
        /// Builds a document with one level at elevation 0 and one room on it; the document-opened
        /// handler stops at its room check when no room exists. A non-null guid is stored as the
        /// pair {guid, ""} under TorbeLorRevitFileGUID_2, while null leaves that key empty for the
        /// consent test. Passing app lets the document share the Application that StartAddIn
        /// subscribed to.
        /// </summary>
        private static (Document doc, UIApplication uiApp) NewDocument(string guid, Application app = null)
        {
            var doc = new Document("Résidence Les Tilleuls", app ?? new Application()) { PathName = "/projets/tilleuls.rvt" };
            new Autodesk.Revit.DB.Architecture.Room(doc, new Level(doc, "RDC", 0), "Séjour", "1", 200, XYZ.Zero, new XYZ(15, 10, 8));
            if (guid != null)
                ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, doc, new List<string> { guid, "" });
            var uiApp = new UIApplication(doc.Application) { ActiveUIDocument = new UIDocument(doc) };
            return (doc, uiApp);
        }

        /// <summary>
        /// Returns the string list stored under key on the project information element; tests
        /// expect an empty list when nothing was written.
        /// </summary>
        private static IList<string> Stored(Document doc, ExtStorParName key) =>
            ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, key, doc);

        /// <summary>
        /// A provider that configures nothing, used only to fill pane ids that startup left
        /// unregistered.
        /// </summary>
        private sealed class EmptyPane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        /// <summary>
        /// Starts the add-in; the two pages cannot be built without WPF, so their panes are registered
        /// empty, as they would be there on Windows.
        /// </summary>
        private static UIControlledApplication StartAddIn(Application app)
        {
            var controlled = new UIControlledApplication(app);
            // Clears the static UI application and current document so one left by an earlier test
            // cannot influence this startup.
            ThisApplication.m_thisUIapp = null;
            ThisApplication.m_CurrentDoc = null;
            Assert.Equal(Result.Succeeded, new ThisApplication().OnStartup(controlled));
            // Registers an empty pane only for ids that OnStartup did not register itself, so no
            // id is registered twice.
            foreach (var id in new[] { ThisApplication.m_dpid, ThisApplication.m_dpSixVListid })
                if (controlled.Panes.All(x => !x.Id.Equals(id))) controlled.RegisterDockablePane(id, "vide", new EmptyPane());
            return controlled;
        }

        [Fact]
        public void ResetGuidHandler_StoresTheNewGuidPairWhenTheServerAskedForIt()
        {
            // The stored pair starts as {guid-1, ""}; with SetNewGuid "1" the handler is expected
            // to write {guid-2, guid-1}, make guid-2 the current file GUID and clear the flag.
            var (doc, uiApp) = NewDocument("guid-1");
            var manager = new StatisticManager(doc) { TemporaryGuid = "guid-2", SetNewGuid = "1" };

            new ExternalEventHandlerResetGuid { StatisticManager = manager }.Execute(uiApp);

            Assert.Equal(new[] { "guid-2", "guid-1" }, Stored(doc, ExtStorParName.TorbeLorRevitFileGUID_2));
            Assert.Equal("guid-2", ThisApplication.m_RevitFileGUID);
            Assert.Equal("", manager.SetNewGuid);
        }

        [Fact]
        public void ResetGuidHandler_WithoutTheServersRequest_KeepsTheGuid()
        {
            var (doc, uiApp) = NewDocument("guid-1");
            // SetNewGuid is left unset, so the stored pair must stay unchanged even though a
            // temporary GUID is available.
            var manager = new StatisticManager(doc) { TemporaryGuid = "guid-2" };

            new ExternalEventHandlerResetGuid { StatisticManager = manager }.Execute(uiApp);

            Assert.Equal(new[] { "guid-1", "" }, Stored(doc, ExtStorParName.TorbeLorRevitFileGUID_2));
        }

        [Fact]
        public void SaveEnablingStringHandler_StoresTheReplyOfTheCurrentManager()
        {
            var (doc, uiApp) = NewDocument("guid-1");
            // The handler has no manager property and reads the static
            // ThisApplication.StatisticManager, so the reply is set there.
            ThisApplication.StatisticManager = new StatisticManager(doc) { EnablingStringReply = "01" };

            new ExternalEventHandlerSaveEnablingString().Execute(uiApp);

            Assert.Equal("01", Stored(doc, ExtStorParName.TorbeLorEnablingString)[0]);
        }

        [Fact]
        public void SaveEnablingStringHandler_BeforeAnyReply_WritesNothing()
        {
            var (doc, uiApp) = NewDocument("guid-1");
            // No EnablingStringReply is set, so the key must stay empty.
            ThisApplication.StatisticManager = new StatisticManager(doc);

            new ExternalEventHandlerSaveEnablingString().Execute(uiApp);

            Assert.Empty(Stored(doc, ExtStorParName.TorbeLorEnablingString));
        }

        [Fact]
        public void CreateParameterRequestString_CarriesTheGuidProjectDataCountersAndInstances()
        {
            var (doc, _) = NewDocument("guid-1");
            // Sets each project-information field that the request is expected to echo under its
            // own query key.
            doc.ProjectInformation.Number = "2024-17";
            doc.ProjectInformation.SetParameterValue("Project Name", "Les Tilleuls");
            doc.ProjectInformation.OrganizationName = "Atelier Nord";
            doc.ProjectInformation.BuildingName = "Bât. A";
            doc.ProjectInformation.Status = "APD";
            ThisApplication.CurrentFlatListInst = null;
            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string> { { "s1", "2024-02-01_08:30;5;260" } };
            // UseSAs and Use2DComRobot are expected back as useSAs and use2DCom, while no
            // robotCalls key may appear.
            var manager = new StatisticManager(doc) { UseSAs = 3, Use2DComRobot = 1 };

            // Splits on & and =, then percent-decodes each value so accented text such as the file
            // name compares as written; only the part before a second = would be kept.
            var query = manager.CreateParameterRequestString().Split('&')
                .Select(x => x.Split('=')).ToDictionary(x => x[0], x => System.Uri.UnescapeDataString(x[1]));

            Assert.Equal("guid-1", query["guid"]);
            Assert.Equal("Résidence Les Tilleuls", query["file"]);
            Assert.Equal("2024-17", query["number"]);
            Assert.Equal("Les Tilleuls", query["project"]);
            Assert.Equal("Atelier Nord", query["organisation"]);
            Assert.Equal("Bât. A", query["building"]);
            Assert.Equal("APD", query["status"]);
            Assert.False(query.ContainsKey("robotCalls"));
            Assert.Equal("3", query["useSAs"]);
            Assert.Equal("1", query["use2DCom"]);
            Assert.Equal("1;0;0;0;0;0;0;0;", query["instances"]);
        }

        [Fact]
        public void SupportMail_CarriesTheProjectDataOfTheDocument()
        {
            var (doc, _) = NewDocument("guid-1");
            doc.ProjectInformation.Number = "2024-17";

            // Combines the document's extra data with a subject prefix, a recipient and a body
            // that is already encoded; the subject's spaces must come out as %20.
            var link = TorbeLorServerConnector.MailtoLink(new StatisticManager(doc).InitEmailExtraData(),
                "Question - ", "contact@vendor.example", "Bonjour%0D%0A", true);

            Assert.StartsWith("mailto:contact@vendor.example?subject=Question%20-%20", link);
            Assert.Contains("&body=Bonjour%0D%0A%0D%0A", link);
            // The 6 added to the index skips "&body=" itself, so only the body is decoded and
            // searched for the number and the GUID.
            var body = System.Uri.UnescapeDataString(link.Substring(link.IndexOf("&body=") + 6));
            Assert.Contains("2024-17", body);
            Assert.Contains("guid-1", body);
        }

        [Fact]
        public void OnStartup_BuildsOneButtonPerCommandWithItsFrenchText()
        {
            // Startup must create exactly one ribbon item per type returned by RibbonCommandTypes,
            // each named after the command type's full name, which the Single lookup relies on.
            var controlled = StartAddIn(new Application());

            var items = controlled.Panels.SelectMany(x => x.GetItems()).ToList();
            Assert.Equal(ThisApplication.RibbonCommandTypes().Count, items.Count);
            Assert.All(ThisApplication.RibbonCommandTypes(), x => Assert.NotNull(ThisApplication.RibbonItemDataOf(x)));
            Assert.Equal("Assistant\nsurfaces",
                items.Single(x => x.Name == typeof(TopLevelCommands.AssistantRobots.SurfaceAssistantShow).FullName).ItemText);
        }

        [Fact]
        public void DocumentOpened_ConsentRefused_LeavesTheDocumentWithoutGuid()
        {
            var app = new Application();
            StartAddIn(app);
            var (doc, _) = NewDocument(null, app);
            // CommandLink2 is queued as the answer to the consent dialog; as a refusal it must
            // leave no current document, no manager on this document and no stored GUID.
            TaskDialog.ClearAnswers();
            TaskDialog.QueueAnswer(TaskDialogResult.CommandLink2);

            app.RaiseDocumentOpened(doc);

            Assert.Null(ThisApplication.m_CurrentDoc);
            Assert.NotSame(doc, ThisApplication.StatisticManager?.Doc);
            Assert.Empty(Stored(doc, ExtStorParName.TorbeLorRevitFileGUID_2));
        }

        [Fact]
        public void DocumentOpened_WithConsent_MakesItCurrentAndRaisesTheTwoEvents()
        {
            var app = new Application();
            var controlled = StartAddIn(app);
            var (doc, _) = NewDocument("guid-1", app);
            // No answer is queued, and the opening is expected to go ahead as consented.
            TaskDialog.ClearAnswers();

            app.RaiseDocumentOpened(doc);

            Assert.Same(doc, ThisApplication.m_CurrentDoc);
            Assert.Same(doc, ThisApplication.StatisticManager.Doc);
            Assert.Equal("guid-1", ThisApplication.m_RevitFileGUID);
            // Both external events are expected to be raised and still waiting to run.
            Assert.True(ThisApplication.m_SaveEnablingStringEvent.IsPending);
            Assert.True(ThisApplication.m_ResetGuidEvent.IsPending);
            // The server refuses, and a check that cannot run (no WPF here) leaves the buttons off too.
            Assert.All(controlled.Panels.SelectMany(x => x.GetItems()), x => Assert.False(x.Enabled));
        }

        [Fact]
        public void DocumentOpened_WithoutRoom_StopsBeforeTheConsent()
        {
            var app = new Application();
            StartAddIn(app);
            var (doc, _) = NewDocument("guid-1", app);
            // Deletes every room so opening stops at the room check, before consent, and shows a
            // message asking to create a room.
            doc.Delete(new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Rooms).ToElementIds());
            TaskDialog.Log.Clear();

            app.RaiseDocumentOpened(doc);

            Assert.Null(ThisApplication.m_CurrentDoc);
            Assert.Contains(TaskDialog.Log, x => x.Contains("Créez une pièce"));
        }

        [Fact]
        public void DocumentOpened_OfTheExampleModelDuringACommand_LeavesTheUsersDocumentCurrent()
        {
            var app = new Application();
            StartAddIn(app);
            var (doc, _) = NewDocument("guid-1", app);
            // The user's document is opened and made current first; opening the example model
            // afterwards must neither replace it nor give the example model a GUID.
            app.RaiseDocumentOpened(doc);
            TaskDialog.ClearAnswers();

            var example = DorbeRixLibraries.Utils.SixViewFamilyUtility.ExampleDoc(doc);

            Assert.Same(doc, ThisApplication.m_CurrentDoc);
            Assert.Empty(Stored(example, ExtStorParName.TorbeLorRevitFileGUID_2));
        }

        [Fact]
        public void ViewActivated_OnAnotherProject_ReadsItsFlatsSoApplyKeepsTheirStoredData()
        {
            // FlatsModel supplies a second project whose Application is reused, so the add-in
            // starts on it and the test document is opened first as the current one.
            var model = new FlatsModel();
            var app = model.Doc.Application;
            StartAddIn(app);
            var (doc, uiApp) = NewDocument("guid-1", app);
            app.RaiseDocumentOpened(doc);
            var flats = model.Flats();
            // Stores staircase E1 and a GUID in the second project before it becomes active.
            flats[0].StairCase = "E1";
            Flat.SaveFlatsExtraDataToExtStorage(model.Doc, flats);
            ExtStorageManager.SetIListStrValue(model.Doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, model.Doc, new List<string> { "guid-2", "" });

            // Activating a plan of the second project is expected to load its flats, so the save
            // below keeps E1 and does not overwrite it with blank data.
            uiApp.ActiveUIDocument = new UIDocument(model.Doc);
            uiApp.ActiveUIDocument.ActiveView = new ViewPlan(model.Doc, ViewType.FloorPlan, model.Ground, "Niveau 0");
            ThisApplication.SaveAllDataToDocument(model.Doc);

            Assert.Equal("E1", model.Flats().Single(x => x.FlatName == "A01").StairCase);
            Assert.Equal(new[] { "A01", "A02" }, ThisApplication.CurrentFlatListInst.Where(x => x.FlatDoc == model.Doc).Select(x => x.FlatName));
        }

        [Fact]
        public void RoomAddedToTheCurrentDocument_MarksTheRoomParametersForRefresh()
        {
            var app = new Application();
            StartAddIn(app);
            var (doc, _) = NewDocument("guid-1", app);
            app.RaiseDocumentOpened(doc);
            var level = new Level(doc, "R+1", 10);
            // Cleared first so the assertion shows the flag was set by the new room and not left
            // over from opening.
            ThisApplication.NeedRefreshRoomSp = false;

            using (var t = new Transaction(doc, "tRoom"))
            {
                t.Start();
                doc.Create.NewRoom(level, new UV(0, 0));
                t.Commit();
            }

            Assert.True(ThisApplication.NeedRefreshRoomSp);
        }

        [Fact]
        public void HelperVisualizationInfiniteLongProcess_GetsTheBlockedReplyFromTheServer()
        {
            // The request text is supplied as a function that the process calls.
            var process = new HelperVisualizationInfiniteLongProcess { ParameterRequestString = () => "guid=guid-1&file=Tilleuls" };

            process.RunAsync().Wait();

            // The whole result must equal the blocking reply, and its first two characters the
            // blocked enabling string.
            Assert.Equal(EnablingManager.ServerReplyAboutBlocking, process.Result);
            Assert.Equal(EnablingManager.EnablingStringBlocked, process.Result.Substring(0, 2));
        }

        [Fact]
        public void HelperVisualizationInfiniteLongProcess_WithoutServerSetting_GivesTheConnectionFailureReply()
        {
            // Saves the server URL variable and clears it so no connection can be made; the
            // finally block restores it for later tests.
            var url = System.Environment.GetEnvironmentVariable(TorbeLorServerConnector.ServerUrlVariable);
            System.Environment.SetEnvironmentVariable(TorbeLorServerConnector.ServerUrlVariable, null);
            try
            {
                var process = new HelperVisualizationInfiniteLongProcess { ParameterRequestString = () => "guid=guid-1" };
                process.RunAsync().Wait();
                // Without the setting the process is expected to return this fixed failure reply.
                Assert.Equal(";;;00", process.Result);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable(TorbeLorServerConnector.ServerUrlVariable, url);
            }
        }
    }
}
