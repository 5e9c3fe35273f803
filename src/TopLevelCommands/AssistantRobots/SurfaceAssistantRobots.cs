/*
 * Ribbon commands for the Surface Assistant: showing its dockable pane, a report placeholder, a
 * settings window and a helper that hides the pages. SurfaceAssistantShow sets the shared
 * current-document reference on ThisApplication and checks that the main page may show. It then
 * initializes the document with TorbeLor data while the DocumentChanged handler is detached, so
 * that handler does not run alongside the setup. After that it requires minimal TwoDCom settings
 * and a settings model, hands UpdateHabitableForRoom to the page as a callback, shows the pane and
 * counts the use. UpdateHabitableForRoom renames a room, stores the rebuilt room table in shared
 * state and refreshes the page.
 */
#region Namespaces
using System;
using System.Windows;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using DorbeRix;
using DorbeRix.TopLevelCommands.InstantRobots;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;
using Autodesk.Revit.UI.Events;

#endregion

namespace DorbeRix.TopLevelCommands.AssistantRobots
{
    /// <summary>
    /// Opens the Surface Assistant dockable pane, first initializing the document with TorbeLor
    /// data and minimal TwoDCom settings.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SurfaceAssistantShow : IExternalCommand
    {
        #region Fields

        /// <summary>
        /// Set by Execute(Document) and used later by the UpdateHabitableForRoom callback for its
        /// transaction and room query, so it holds the document of the most recent show.
        /// </summary>
        private Document _doc;

        #endregion

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            // Delegates to the Document overload, which can also be called with a document
            // directly.
            return doc == null ? Result.Failed : Execute(doc);
        }

        public Result Execute(Document doc)
        {
            _doc = doc;

            // A null or no longer valid document cancels rather than fails.
            if (_doc == null || !_doc.IsValidObject) return Result.Cancelled;
            ThisApplication.m_CurrentDoc = _doc; // When document is changing we have to be sure that the ref to current doc is valid

            RibbonButtonsRaiser.UpdateRibbonFuncs();


            DebugManager.MethStart("Check the MainPage may be showed");

            if (!ConditionsCheker.MayShowMainPage)
                return Result.Cancelled;

            DebugManager.MethEnd("Check the MainPage may be showed");


            DebugManager.MethStart("Init the current document with TorbeLor data after showing MainPage");

            ThisApplication.m_CurrentDoc = ThisApplication.m_thisUIapp.ActiveUIDocument.Document;  // In MainPageShower.Show _doc may come wrong document, so we update it
            DebugManager.VarValue("m_CurrentDoc.Title", ThisApplication.m_CurrentDoc.Title);

            // First run.
            var torbelorParamAreExist = SPManager.CheckIfRoomParametersExist(ThisApplication.m_CurrentDoc);

            // An abort handler is made only on first run, when the room parameters are missing.
            // Otherwise it stays null and each ?. call on it does nothing.
            AbortHandler abortHandler = null;
            if (!torbelorParamAreExist)
            {
                abortHandler = new AbortHandler(
                     RibbonItemsTorbeLorAssistant.SurfaceAssistantShow, false)
                { NamingHelper = new NamingHelperForInitialization() };// step for to check if current ext. command has been aborted
            }
            try
            {
                ThisApplication.m_thisUIapp.Application.DocumentChanged -= ThisApplication.Application_onDocumentChanged; // Otherwise method Application_onDocumentChanged is running and the current method too
            }
            catch
            {
                TaskDialog.Show("Surface Assistant", "Can not unsubscribe to 'Application_onDocumentChanged'.");
            }

            DebugManager.VarValue("Application_onDocumentChanged", "unsubscribed");

         
            // Setup runs while the handler is unsubscribed. Neither branch below returns, so the
            // handler is subscribed again whatever the outcome.
            var initialized = InitialSettingsRevitDoc.SetupOpenedDocumentWithTorbeLorData(ThisApplication.m_CurrentDoc, abortHandler);
            abortHandler?.ResultSuccessEnding();
            if (!initialized)
            {
                // A failed initialization only warns; the command still goes on to the TwoDCom
                // check.
                TaskDialog.Show("Surface Assistant", $"Can not init the document before \n showing MainPage with TorbeLor settings");
            }
           
            else
            {
                try
                {

                }
                catch (Exception e)
                {
                    TaskDialog.Show("TorbeLor", e.Message);
                }
                // The page gets a full refresh of data and tabs only after a successful
                // initialization.
                ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(setDefaultWarned: false,
                    updateAllData: true, updateAllTabs: true);
            }
            try
            {
                ThisApplication.m_thisUIapp.Application.DocumentChanged += ThisApplication.Application_onDocumentChanged;
            }
            catch
            {
                TaskDialog.Show("Surface Assistant", "Can not subscribe to 'Application_onDocumentChanged'.");
            }

            DebugManager.VarValue("Application_onDocumentChanged", "subscribed");

            DebugManager.MethEnd("Init the current document with TorbeLor data after showing MainPage");

            #region Check that For TwoDCom has been completed correctly minimal settings

            // Checked against the passed-in doc, while the initialization above used
            // ThisApplication.m_CurrentDoc, taken from the active UI document.
            var templateStoreAndPathChecker = new TwoDComMinimalSettingsEnsurer(doc, RibbonItemsTorbeLorAssistant.SixComGraphicsRobots);

            if (!templateStoreAndPathChecker.MinimalTwoDComSettingsExist)
            {
                abortHandler?.ResultSuccessEnding();
                return Result.Cancelled;
            }

            #endregion

            // On first run a fresh abort handler is made for the settings-model step, because the
            // first one was ended after initialization.
            if (!torbelorParamAreExist)
                abortHandler = new AbortHandler(
            RibbonItemsTorbeLorAssistant.SurfaceAssistantShow, false)
                { NamingHelper = new NamingHelperForInitialization() };// step for to check if current ext. command has been aborted

            var s = new SixViewFamilyUtility { AbortHandler = abortHandler };

            var set = s.GetSettingsModel(doc, RibbonItemsTorbeLorAssistant.SurfaceAssistantRobots);
            abortHandler?.ResultSuccessEnding();
            // A null settings model cancels before the pane is shown.
            if (set == null) return Result.Cancelled;

            // The page gets this instance's method as a callback, so its later calls use the _doc
            // set in this run.
            ThisApplication.m_SurfAssistPageInst.UpdateHabitableForRoom = UpdateHabitableForRoom;
            var uiDoc = new UIDocument(doc);

            // The pane is looked up by a fixed id, which must match the id under which the
            // dockable pane was registered.
            var DockageIDPaneProp = new DockablePaneId(new Guid("{63006318-b85f-43bc-86d4-ecc5713f3fb5}"));
            var p = uiDoc.Application.GetDockablePane(DockageIDPaneProp);
            p.Show();

            ThisApplication.m_SurfAssistPageInst.TabFlat.Visibility = Visibility.Visible;
            ThisApplication.m_SurfAssistPageInst.TabFlats.Visibility = Visibility.Visible;

          
           
            // Counts only shows that passed every check above.
            ThisApplication.StatisticManager.UseSAs = ThisApplication.StatisticManager.UseSAs + 1;         


            return Result.Succeeded;
        }

        /// <summary>
        /// Callback from the page. It renames the room with the flat name appended, rebuilds the
        /// ordered room list for that name and fully refreshes the page, model included.
        /// </summary>
        public void UpdateHabitableForRoom(Autodesk.Revit.DB.Architecture.Room roomObj, string flatName, bool isHabitable = false)
        {
            if (roomObj == null || (!roomObj.IsValidObject)) return;

            // Strips the room number from the name: Name "Bedroom 12" with Number "12" gives
            // "Bedroom". Replace removes every occurrence, so the number is also cut from inside
            // the text if it appears there.
            var roomNumberLessChars = roomObj.Name.Replace(roomObj.Number, "").Trim(); //TorbeLor pattern

            var roomFullName = roomNumberLessChars; // Initial value of room name for habitable or not

            // With flatName "A3" the name becomes "Bedroom-A3". Without a flat name the room is
            // not renamed and the lookup below uses the stripped name.
            if (!string.IsNullOrEmpty(flatName))
            {
                roomFullName = roomNumberLessChars + "-" + flatName;

                // The rename needs its own transaction because the command runs in Manual
                // transaction mode.
                using (var t = new Transaction(_doc))
                {
                    t.Start("tRenameRoom");

                    var nameParam = roomObj.get_Parameter(BuiltInParameter.ROOM_NAME);
                    nameParam?.Set(roomFullName);

                    t.Commit();
                }
            }


            var instRooms = new RoomSurfaceHabitableAndOrderedViewModel(_doc, roomFullName, isHabitable);
            // An empty list returns and leaves the shared table as it was. A null list passes this
            // test, so the shared table is set to null.
            if (instRooms.OrderedClassifiedRooms?.Count == 0) return;

            ThisApplication.CurrentRoomsTableInst = instRooms.OrderedClassifiedRooms?.ToList();

            ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(setDefaultWarned: false,
                updateAllData: true, updateAllTabs: true, updateModel: true);
        }


    }

    [Transaction(TransactionMode.Manual)]
    public class SurfaceAssistantReport : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
     ElementSet elements)
        {
            // Shows a placeholder message and reports success without doing any work.
            TaskDialog.Show("SurfaceAssistantReport", "Under construction");
            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class SurfaceAssistantSettings : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
            ElementSet elements)
        {
            var uiApp = commandData?.Application;
            var uiDoc = uiApp?.ActiveUIDocument;
            var doc = uiDoc?.Document;
            if (doc == null) return Result.Failed;
            // Only the constructor is called; the instance is not kept.
            new TwoDComRobotSettingsHelper(doc, RibbonItemsTorbeLorAssistant.SurfaceAssistantSettings);

            return Result.Succeeded;
        }
    }

    public static class SurfaceAssistantHelper
    {
        // Click on button for hide SurfaceAssistantForm
        public static void HideSurfaceAssistantForm()
        {
            // Hides the pages only when a Surface Assistant page instance exists.
            if (ThisApplication.m_SurfAssistPageInst != null)
            {
                ConditionsCheker.HidePages();
            }
        }
    }

}
