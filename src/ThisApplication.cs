/*
 * The add-in's entry point and the static state that the windows, panes and robots share. Revit
 * calls OnStartup once. It creates the licence manager, loads the images, registers the two
 * dockable panes, creates the external events, builds the ribbon and subscribes to the document
 * events. A document that becomes current must first pass the consent check; StartForDocument then
 * clears and reloads the shared data, runs the licence check and raises the two external events.
 * Because m_CurrentDoc records which document that data describes, the change watcher ignores
 * every other document. Steps that need the Windows desktop run through RunStep, which reports a
 * failure once per step name and lets startup go on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DorbeRix.Utility;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRix
{
    /// <summary>
    /// The add-in as Revit starts it: the static state the windows and robots share, the ribbon,
    /// the two dockable panes, the licence check and the document events.
    /// </summary>
    public partial class ThisApplication : IExternalApplication
    {
        #region host and UI handles
        /// <summary>
        /// Set from the first document opened or shown, or from the sender of ViewActivated.
        /// WatchDocumentChanges and OnShutdown subscribe and unsubscribe through it.
        /// </summary>
        public static UIApplication m_thisUIapp;
        public static UIControlledApplication m_UiContrApp;
        /// <summary>
        /// The fixed ids under which RegisterMainPage and RegisterSixViewListPage register the two
        /// panes.
        /// </summary>
        public static DockablePaneId m_dpid = new DockablePaneId(new Guid("{63006318-b85f-43bc-86d4-ecc5713f3fb5}"));
        public static DockablePaneId m_dpSixVListid = new DockablePaneId(new Guid("{7a3f5c21-9d4e-4b8a-a2c6-5e1f0b3d8c47}"));
        public static MainPage m_SurfAssistPageInst;
        public static SixVnSheetListTableAndBunchCreateView SixVnSheetListTableAndBunchCreateViewInst;
        /// <summary>
        /// Stays null when its RunStep fails. CreateRibbon then creates every button disabled, and
        /// CheckLicence reports that no check can be made.
        /// </summary>
        public static EnablingManager EnablingManager;
        public static StatisticManager StatisticManager;
        public static ContainerForWPFform m_FSContainerForm;
        public static ContainerForWPFform m_2DcomContainerForm;
        public static FrmTwoDcom m_frmTwoDcomInst;
        public static System.Windows.Controls.DataGrid m_dgr_FlatSurfacesTable;
        public static System.Windows.Media.Imaging.BitmapSource m_GetOutFromFlatImg;
        public static System.Windows.Media.Imaging.BitmapSource m_UploadToTorbeLorImg;
        public static System.Windows.Media.Imaging.BitmapSource m_OpenGoogleSheetImg;
        #endregion

        #region current document and its data
        /// <summary>
        /// Set by StartForDocument only after the document's data are loaded, and reset to null by
        /// LeaveDocument. While it is null, Application_onDocumentChanged ignores every change.
        /// </summary>
        public static Document m_CurrentDoc;
        /// <summary>
        /// The queue of main-page requests; SetActiveSheet removes its own entries from it.
        /// </summary>
        public static List<APIUpdatingCommands.UpdatingTypeFromMainPage> CurrentUpdatingList = new List<APIUpdatingCommands.UpdatingTypeFromMainPage>();
        public static Flat CurrentFlat;
        public static List<Flat> CurrentFlatListInst;
        public static List<Flat.FlatRoomData> CurrentFlatRoomDataInst = new List<Flat.FlatRoomData>();
        public static List<Flat.FlatExtraData> CurrentFlatExtraDataInst = new List<Flat.FlatExtraData>();
        public static List<CurrentLevelTable> CurrentLevelTableInst = new List<CurrentLevelTable>();
        public static List<OrderedClassifiedRoomsModel> CurrentRoomsTableInst = new List<OrderedClassifiedRoomsModel>();
        public static string CurrentFlatNameParam = "";
        public static string Current2DEtalonSheetName = "";
        public static string Current3DEtalonSheetName = "";
        public static List<string> CurrentTextRoomParamNameList = new List<string>();
        public static List<string> CurrentYesNoRoomParamNameList = new List<string>();
        public static List<string> CurrentSurfacesRoomParamNameList = new List<string>();
        public static List<string> Current2DSheetEtalonNameList = new List<string>();
        public static List<string> Current3DSheetEtalonNameList = new List<string>();
        /// <summary>
        /// Written back to the document's storage by DispatchFsRequest on UpdateExtStorage.
        /// </summary>
        public static Dictionary<string, string> m_FlatSurfaceTables = new Dictionary<string, string>();
        public static string m_RevitFileGUID = "";
        public static string m_RevitFileGUIDold = "";
        public static string m_RibItemsEnabled = "100000000000000";
        public static string m_RibItemsRaised = "000000000000000";
        public static SheetTwoDcom m_currentBaseTwoDcomSheet;
        public static ElementId m_SheetIdForActivating;
        public static ElementId m_RoomIdForHighlighting;
        public static List<ElementId> m_RoomIdForDeletingFromFlat = new List<ElementId>();
        public static UpdateHabitableForRoomModel UpdateHabitableForRoom;
        public static SheetRenameModel SheetRenameModel;
        public static ViewSheet SheetForRenaming;
        public static TwoDComSheetPrefixes CurrentSheet2DComSheetPrefixes = new TwoDComSheetPrefixes();
        public static DateTime LastDateTimeChecked = DateTime.MinValue;
        public static List<CountRobotCalls> CountRobotCallsList = CountRobotCalls.Init();
        /// <summary>
        /// Set to true by Application_onDocumentChanged whenever RoomsChanged finds a room change
        /// in the current document.
        /// </summary>
        public static bool NeedRefreshRoomSp;
        public static string TitleDocWarnedAboutCreationSps = "";
        #endregion

        #region licence and statistics events
        /// <summary>
        /// The handler is kept as a field so StartForDocument can give it the current statistics
        /// manager before raising its event.
        /// </summary>
        public static ExternalEventHandlerResetGuid m_ResetGuidHandler;
        public static ExternalEvent m_ResetGuidEvent;
        public static ExternalEvent m_SaveEnablingStringEvent;
        /// <summary>
        /// One statistics manager per open document, so returning to a document reuses its manager.
        /// OnDocumentClosing removes the entry.
        /// </summary>
        private static readonly Dictionary<Document, StatisticManager> m_StatisticManagers = new Dictionary<Document, StatisticManager>();
        /// <summary>
        /// Documents already asked for consent, either on opening or on first showing.
        /// OnDocumentClosing removes the entry, so a reopened document is asked again.
        /// </summary>
        private static readonly HashSet<Document> m_ConsentAsked = new HashSet<Document>();
        #endregion

        /// <summary>
        /// EnablingManager is created before the ribbon because CreateRibbon either adds each
        /// button to its managed list or disables the button when there is no manager.
        /// </summary>
        public Result OnStartup(UIControlledApplication application)
        {
            DebugManager.MethStart(nameof(OnStartup));
            m_UiContrApp = application;

            // MainPage reads its initial button states from the enabling manager.
            RunStep("Gestionnaire de licence", () => EnablingManager = new EnablingManager());

            // These three steps are independent. A failed step leaves its field null, and the
            // steps after it still run.
            RunStep("Images des tableaux des surfaces", LoadTableImages);
            RunStep("Panneau Surface Assistant", () => RegisterMainPage(application));
            RunStep("Panneau liste six vues", () => RegisterSixViewListPage(application));

            // The events are created during startup; StartForDocument only raises them later, from
            // the document event handlers.
            m_ResetGuidHandler = new ExternalEventHandlerResetGuid();
            m_ResetGuidEvent = ExternalEvent.Create(m_ResetGuidHandler);
            m_SaveEnablingStringEvent = ExternalEvent.Create(new ExternalEventHandlerSaveEnablingString());

            // CreateRibbon reports an icon failure once and goes on without icons, so the buttons
            // are still created.
            CreateRibbon(application);
            // Until a document passes the licence check the managed commands stay disabled.
            EnablingManager?.SetActive();

            // DocumentChanged is not subscribed here; WatchDocumentChanges subscribes it through
            // m_thisUIapp once a document is opened.
            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentClosing += OnDocumentClosing;
            application.ViewActivated += OnViewActivated;

            DebugManager.MethEnd(nameof(OnStartup));
            return Result.Succeeded;
        }

        /// <summary>
        /// Undoes the subscriptions made in OnStartup and WatchDocumentChanges and disposes the two
        /// external events.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
            application.ControlledApplication.DocumentClosing -= OnDocumentClosing;
            application.ViewActivated -= OnViewActivated;
            // m_thisUIapp is still null when no document was ever opened or shown, and then there
            // is no DocumentChanged handler to remove.
            if (m_thisUIapp != null) m_thisUIapp.Application.DocumentChanged -= Application_onDocumentChanged;
            m_ResetGuidEvent?.Dispose();
            m_SaveEnablingStringEvent?.Dispose();
            return Result.Succeeded;
        }

        /// <summary>
        /// A step that needs the Windows desktop (WPF pages and windows, GDI images): when it fails
        /// the user is told which one (once per step), and the add-in goes on without it.
        /// </summary>
        private static void RunStep(string step, Action action)
        {
            // Any exception is caught, so one step that fails on a machine without the desktop
            // cannot stop the add-in from loading.
            try
            {
                action();
            }
            catch (Exception e)
            {
                ReportFailedStep(step, e);
            }
        }

        /// <summary>
        /// The step names already shown to the user. HashSet.Add returns false for a name already
        /// present, so a step that fails again is not reported twice.
        /// </summary>
        private static readonly HashSet<string> m_ReportedSteps = new HashSet<string>();

        /// <summary>
        /// The full exception, with its stack, goes to the debug log; the user sees only the type
        /// name and the message.
        /// </summary>
        private static void ReportFailedStep(string step, Exception e)
        {
            DebugManager.VarValue(step, e.ToString());
            ReportFailedStep(step, e.GetType().Name + " : " + e.Message);
        }

        private static void ReportFailedStep(string step, string reason)
        {
            if (!m_ReportedSteps.Add(step)) return;
            TaskDialog.Show("TorbeLor", step + " : non disponible.\n" + reason);
        }

        private static void LoadTableImages()
        {
            // The images for the row buttons of the surfaces tables grid, converted from GDI
            // bitmaps to WPF images.
            m_GetOutFromFlatImg = FileUtility.GetImage(Properties.Resources.GetOutFromFlat.GetHbitmap());
            m_UploadToTorbeLorImg = FileUtility.GetImage(Properties.Resources.UploadToTorbeLor.GetHbitmap());
            m_OpenGoogleSheetImg = FileUtility.GetImage(Properties.Resources.OpenGoogleSheet.GetHbitmap());
        }

        private static void RegisterMainPage(UIControlledApplication application)
        {
            m_SurfAssistPageInst = new MainPage();
            application.RegisterDockablePane(m_dpid, "Surface Assistant", m_SurfAssistPageInst);
        }

        private static void RegisterSixViewListPage(UIControlledApplication application)
        {
            SixVnSheetListTableAndBunchCreateViewInst = new SixVnSheetListTableAndBunchCreateView();
            application.RegisterDockablePane(m_dpSixVListid, "Liste des feuilles six vues", SixVnSheetListTableAndBunchCreateViewInst);
        }

        #region ribbon

        /// <summary>
        /// One push button per command class of the add-in, in a panel per robot family; every
        /// button is enabled or disabled by the licence check.
        /// </summary>
        private static void CreateRibbon(UIControlledApplication application)
        {
            // The tab and panel captions come from the French text table, keyed by the same enum.
            var tabName = RibbonItemsNortaRiaFr[RibbonItemsNortaRia.TabName];
            application.CreateRibbonTab(tabName);
            var panels = new Dictionary<RibbonItemsNortaRia, RibbonPanel>();
            // After the first icon failure the later buttons skip icons, so the failure is
            // reported once and not once per button.
            var iconsAvailable = true;

            // The commands come sorted by panel and then by class name, so panels appear in the
            // order of their enum values and buttons are alphabetical within a panel.
            foreach (var command in RibbonCommandTypes())
            {
                var panelKey = RibbonPanelOf(command);
                // A panel is created only when the first command belonging to it arrives; panels
                // without commands never appear.
                if (!panels.TryGetValue(panelKey, out var panel))
                {
                    panel = application.CreateRibbonPanel(tabName, RibbonItemsNortaRiaFr[panelKey]);
                    panels.Add(panelKey, panel);
                }

                var itemData = RibbonItemDataOf(command);
                // The full class name gives each button a unique name and tells Revit which class
                // in this assembly to run. The caption falls back to the short class name when no
                // text exists.
                var buttonData = new PushButtonData(command.FullName, RibbonText(itemData?.Name, command.Name),
                    command.Assembly.Location, command.FullName)
                {
                    ToolTip = RibbonText(itemData?.ShortTips, command.Name),
                    LongDescription = RibbonText(itemData?.Tips, "")
                };
                if (iconsAvailable && itemData != null)
                {
                    try
                    {
                        SetRibbonIcons(itemData, buttonData);
                    }
                    catch (Exception e)
                    {
                        iconsAvailable = false;
                        ReportFailedStep("Icônes du ruban", e);
                    }
                }

                // Buttons in the managed list are the ones that EnablingManager.SetActive and
                // CheckLicence later enable or disable.
                var item = panel.AddItem(buttonData);
                // Without a licence manager no check can enable the command.
                if (EnablingManager == null) item.Enabled = false;
                else EnablingManager.RibbonItemsWithEnablingManagement.Add(item);
            }
        }

        /// <summary>
        /// Every concrete class of this assembly that implements IExternalCommand becomes a button.
        /// </summary>
        public static List<Type> RibbonCommandTypes()
        {
            Type[] types;
            try
            {
                // GetTypes throws when some types cannot load. In that case e.Types holds null for
                // each failed type, and those nulls are dropped.
                types = typeof(ThisApplication).Assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                // Without the Windows desktop the window classes cannot load; the commands can.
                types = e.Types.Where(x => x != null).ToArray();
            }
            return types
                .Where(x => x.IsClass && !x.IsAbstract && typeof(IExternalCommand).IsAssignableFrom(x))
                .OrderBy(x => RibbonPanelOf(x)).ThenBy(x => x.Name)
                .ToList();
        }

        /// <summary>
        /// The first namespace fragment that matches decides the panel. For example,
        /// "DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily" contains both ".DrafterRobots"
        /// and ".SixViewFamily"; the SixViewFamily test comes first, so such a command goes to
        /// PanelSixView. Any namespace matching no fragment goes to PanelInstant.
        /// </summary>
        public static RibbonItemsNortaRia RibbonPanelOf(Type command)
        {
            var ns = command.Namespace ?? "";
            if (ns.Contains(".AssistantRobots")) return RibbonItemsNortaRia.PanelAssistant;
            if (ns.Contains(".AnalystRobots")) return RibbonItemsNortaRia.PanelAnalyst;
            if (ns.Contains(".SixViewFamily")) return RibbonItemsNortaRia.PanelSixView;
            if (ns.Contains(".DrafterRobots")) return RibbonItemsNortaRia.PanelDrafter;
            return RibbonItemsNortaRia.PanelInstant;
        }

        /// <summary>
        /// The text keys of a command: its class name, the same name + "Tips" and + "ShortTips";
        /// null for a command without texts.
        /// </summary>
        public static RibbonItemData RibbonItemDataOf(Type command)
        {
            // A class name with no matching enum member returns null, and its button then gets its
            // class name as caption and tooltip, an empty description and no icons. When the name
            // does match, the "Tips" and "ShortTips" members must also exist, because Enum.Parse
            // throws for an unknown name.
            if (!Enum.TryParse(command.Name, out RibbonItemsNortaRia name)) return null;
            return new RibbonItemData
            {
                Name = name,
                Tips = Enum.Parse<RibbonItemsNortaRia>(command.Name + "Tips"),
                ShortTips = Enum.Parse<RibbonItemsNortaRia>(command.Name + "ShortTips")
            };
        }

        private static string RibbonText(RibbonItemsNortaRia? key, string fallback)
        {
            // A null key, or a key with no French text, yields the fallback.
            return key.HasValue && RibbonItemsNortaRiaFr.TryGetValue(key.Value, out var text) ? text : fallback;
        }

        // GDI bitmaps and WPF images: kept apart, as they need the Windows desktop.
        private static void SetRibbonIcons(RibbonItemData itemData, PushButtonData buttonData)
        {
            // Every button gets the same two images; the bitmaps are also kept on itemData.
            itemData.Icon32px = Properties.Resources.Ribbon_32.GetHbitmap();
            itemData.Icon16px = Properties.Resources.Ribbon_16.GetHbitmap();
            buttonData.LargeImage = FileUtility.GetImage(itemData.Icon32px);
            buttonData.Image = FileUtility.GetImage(itemData.Icon16px);
        }

        #endregion

        #region document events

        private static void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            var doc = e.Document;
            // The shipped example model, opened by the add-in itself, is not the user's document.
            if (DorbeRixLibraries.Utils.SixViewFamilyNamingHelper.ExampleSourceInitialRevitModel.Contains(doc.Title)) return;
            // ??= keeps the handle from the first document and only fills it when it is still
            // missing.
            m_thisUIapp ??= new UIDocument(doc).Application;
            // This runs before the condition and consent checks, so the watcher is attached even
            // if the document is then left.
            WatchDocumentChanges();

            if (!ConditionsCheker.MayContinueOnDocumentOpened) return;
            // The document is recorded before the consent question, so OnViewActivated passes
            // false for it later instead of asking a second time.
            m_ConsentAsked.Add(doc);
            if (!InitialSettingsRevitDoc.GetAgreementForSharingData(doc, true))
            {
                LeaveDocument();
                return;
            }
            // Passing null makes StartForDocument create a new statistics manager, because a
            // freshly opened document has none stored.
            StartForDocument(doc, null);
        }

        private static void OnViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // The sender replaces the stored handle whenever it is a UIApplication.
            if (sender is UIApplication uiApp) m_thisUIapp = uiApp;
            var doc = e.Document;
            // Switching between views of the current document does nothing; only a change of
            // document goes further.
            if (doc == null || doc.Equals(m_CurrentDoc)) return;
            m_thisUIapp ??= new UIDocument(doc).Application;

            if (!ConditionsCheker.MayContinueOnViewActivated) return;
            // The consent is asked once per document, when it is opened or first shown.
            if (!InitialSettingsRevitDoc.GetAgreementForSharingData(doc, m_ConsentAsked.Add(doc)))
            {
                LeaveDocument();
                return;
            }
            // known stays null for a document never started, so StartForDocument creates its
            // manager. A document shown again reuses its manager, so the server is asked once per
            // document.
            m_StatisticManagers.TryGetValue(doc, out var known);
            StartForDocument(doc, known);
        }

        private static void OnDocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            m_StatisticManagers.Remove(e.Document);
            m_ConsentAsked.Remove(e.Document);
            // Closing a document that is not the current one leaves the current state untouched.
            if (e.Document.Equals(m_CurrentDoc)) LeaveDocument();
        }

        /// <summary>
        /// Without the user's consent, or when the current document closes, the panes and windows
        /// close, the document's data are cleared and the managed commands are disabled.
        /// </summary>
        private static void LeaveDocument()
        {
            // m_CurrentDoc is cleared before the parameterless SetActive, the same call as at
            // startup. From then on the watcher ignores changes until another document starts.
            RunStep("Fermeture des panneaux TorbeLor", () => InitialSettingsRevitDoc.DeActivateTorbeLorRibbonPanel(false));
            m_CurrentDoc = null;
            EnablingManager?.SetActive();
        }

        /// <summary>
        /// Makes the document the current one: its stored data are read, its statistics manager
        /// (kept per document, so the server is asked once per document) runs the licence check,
        /// and the two external events store the reply and renew the GUID when the server asked.
        /// </summary>
        private static void StartForDocument(Document doc, StatisticManager statisticManager)
        {
            // The previous document's data go; the stored keys of this one are read, then its flats.
            RunStep("Remise à zéro des données TorbeLor", InitialSettingsRevitDoc.SetZeroStage);
            // The document's stored data are read before m_CurrentDoc is set. Until then the
            // watcher ignores changes in this document and cannot reload half-loaded data.
            InitialSettingsRevitDoc.ReadDataFromExtStorageAndInitVariables(doc, true);
            UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            RunStep("Actualisation du panneau Surface Assistant", UpdateMainPageInstWithAllStaticDataThisAppInst);
            m_CurrentDoc = doc;
            StatisticManager = statisticManager ?? new StatisticManager(doc);
            m_StatisticManagers[doc] = StatisticManager;

            // The licence check runs before the events are raised, so the stored enabling reply
            // and the GUID renewal follow its outcome.
            CheckLicence();

            // The handler runs only later, when Revit processes the raised event, and it reads the
            // manager stored here at that time.
            m_ResetGuidHandler.StatisticManager = StatisticManager;
            m_SaveEnablingStringEvent.Raise();
            m_ResetGuidEvent.Raise();
            EnablingManager?.ShowMessageAboutBlocking(doc);
        }

        /// <summary>
        /// A check that cannot be made leaves the managed commands disabled (without a manager they
        /// were created disabled).
        /// </summary>
        private static void CheckLicence()
        {
            if (EnablingManager == null)
            {
                // Reported under the same step name as the catch below, so the user sees at most
                // one licence message.
                ReportFailedStep("Vérification de la licence", "pas de gestionnaire de licence : les commandes restent désactivées.");
                return;
            }
            try
            {
                EnablingManager.SetActive(StatisticManager);
            }
            catch (Exception e)
            {
                // A failed check explicitly disables every managed button, whatever state the
                // manager left them in.
                EnablingManager.RibbonItemsWithEnablingManagement.ForEach(x => x.Enabled = false);
                ReportFailedStep("Vérification de la licence", e);
            }
        }

        private static void WatchDocumentChanges()
        {
            // Removing a handler that is not attached does nothing in C#, so repeated document
            // openings always leave exactly one subscription.
            m_thisUIapp.Application.DocumentChanged -= Application_onDocumentChanged;
            m_thisUIapp.Application.DocumentChanged += Application_onDocumentChanged;
        }

        /// <summary>
        /// The document watcher: rooms added, changed or deleted mark the rooms' shared parameters
        /// for refreshing; while the Surface Assistant pane is shown its data are refreshed.
        /// </summary>
        public static void Application_onDocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            var doc = e.GetDocument();
            // Changes in any other document are ignored, and so is every change while m_CurrentDoc
            // is null.
            if (!doc.Equals(m_CurrentDoc)) return;
            // The room flag and the 2D com window are updated even when
            // MayContinueOnEventExecution stops the reload below.
            if (RoomsChanged(e, doc))
            {
                NeedRefreshRoomSp = true;
                RunStep("Actualisation de la liste 2D com", ShowRoomsChangedInTwoDComWindow);
            }
            if (!ConditionsCheker.MayContinueOnEventExecution) return;
            // The whole static data of the current document is reloaded on each change that passes
            // the checks.
            UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            RunStep("Actualisation du panneau Surface Assistant", UpdateMainPageInstWithAllStaticDataThisAppInst);
        }

        public static bool RoomsChanged(DocumentChangedEventArgs e, Document doc)
        {
            // A deleted element can no longer be fetched with GetElement. Deletions are therefore
            // matched against the room ids held by the loaded flats, while additions and
            // modifications are tested by type.
            if (e.GetAddedElementIds().Concat(e.GetModifiedElementIds()).Any(x => doc.GetElement(x) is Room)) return true;
            // With no flats loaded the id list is empty, so deletions alone never count as a room
            // change.
            var knownRoomIds = (CurrentFlatListInst ?? new List<Flat>())
                .SelectMany(x => x.FlatRoomDataTable).Select(x => x.RoomObj.Id).ToList();
            return e.GetDeletedElementIds().Any(x => knownRoomIds.Contains(x));
        }

        #endregion
    }

    /// <summary>
    /// Prefixes of the names and numbers of the 2D commercial sheets, from the 2D com settings.
    /// </summary>
    public class TwoDComSheetPrefixes
    {
        /// <summary>
        /// The empty defaults make CreateTwoDComSheets fall back to the stored 2D com settings.
        /// </summary>
        public string SheetNamePrefix { get; set; } = "";
        public string SheetNumberPrefix { get; set; } = "";
    }
}
