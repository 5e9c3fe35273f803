/*
 * Settings, minimal-settings checks and initialization for the 2Dcom robot, all working through
 * static state on ThisApplication: current document, rooms table, flat list, flat-name parameter
 * and the base 2Dcom sheet. InitializationTwoDCom resets per-run globals, confirms that flats
 * exist and can build the base sheet, returning true when the caller should stop.
 * TwoDComRobotSettingsHelper opens the settings window and gives it callbacks that reset or show
 * the base sheet and edit rooms, the flat-name parameter and level short names, then saves the
 * chosen prefixes and plan offset. TwoDComMinimalSettingsEnsurer reuses those callbacks to require
 * habitable rooms and a flat-name parameter before the robot runs.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using DorbeRix.Forms.ProgressForm;
using DorbeRix.TopLevelCommands.AssistantRobots;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;
using Autodesk.Revit.DB;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Geometry;
using System.Windows.Interop;
using UIView = Autodesk.Revit.UI.UIView;
using View = Autodesk.Revit.DB.View;
using Window = System.Windows.Window;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;

public class TwoDComRobotSettingsHelper
{
    #region properties
    public Document Document { get; set; }
    public ComFamilySettingsView ComFamilySettingsView { get; set; }
    
    #endregion properties
    
    #region constructor
    
    /// <summary>
    /// Does nothing, so TwoDComMinimalSettingsEnsurer can inherit the window methods without
    /// opening the settings window.
    /// </summary>
    public TwoDComRobotSettingsHelper() {}

    public TwoDComRobotSettingsHelper(Document doc, Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor)
    {
        if (doc == null) return;
        
        Document = doc;
        // Each delegate lets the settings window call back into this helper, which then writes to
        // the shared ThisApplication state.
        var utils = new TwoComFamilyUtility(itemsTorbeLor, doc)
        {
            ResetFromInitialFile = ResetInitialFile,
            ShowBaseTwoDComSheet = ShowBaseTwoDComSheet,
            InitAndShowFlatNameParameterWindow = InitAndShowFlatNameParameterWindow,
            InitAndShowRoomSurfaceHabitableWindow = InitAndShowRoomSurfaceHabitableWindow,
            InitAndShowRoomOrderedWindow = InitAndShowRoomOrderedWindow,
            InitAndShowLevelShortNameWindow = InitAndShowLevelShortNameWindow,
        };
        utils.InitAndShowWindow();
        
        // Nothing is saved when the window leaves no SettingsModel.
        if (utils.SettingsModel == null) return;
        
        SaveAndCopy(utils.SettingsModel);
    }
    
    #endregion constructor

    #region methods
    
    private void ResetInitialFile()
    {
        // Builds the base sheet on demand; if initialization stops (no document, no flats) the
        // global stays null and the reset is skipped below.
        if (ThisApplication.m_currentBaseTwoDcomSheet == null)
        {
            TwoDComInitializationHelper.InitializationTwoDCom(true);
        }
        
        if (ThisApplication.m_currentBaseTwoDcomSheet == null) return;
        if (ThisApplication.m_CurrentDoc == null) return;
        
        // The active view id is stored globally before the duplication, which receives it as its
        // argument.
        ThisApplication.m_SheetIdForActivating = ThisApplication.m_CurrentDoc.ActiveView.Id;

        // init base picking sheet
        ThisApplication.m_currentBaseTwoDcomSheet.DuplicateBaseTwoDcomSheet(
            ThisApplication.m_SheetIdForActivating);
        
        // The instance is discarded; constructing it with true resets the picking-plan data after
        // the base sheet was redone.
        new SixViewFamilyUtilityForTwoDCom(
            ThisApplication.m_CurrentDoc, //doc
            true // reset pickingPlan data
        );
    }
    
    private void ShowBaseTwoDComSheet(bool resetExisting)
    {
        // With resetExisting the old base sheet is deleted and its reference cleared, so the check
        // below builds a fresh one.
        if (resetExisting)
        {
            ResetExistedTwoDComBaseSheet();
        }

        if (ThisApplication.m_currentBaseTwoDcomSheet == null)
        {
            TwoDComInitializationHelper.InitializationTwoDCom(true);
        }

        if (ThisApplication.m_currentBaseTwoDcomSheet?.m_curBase2DSheetId == null )  return;
        if (ThisApplication.m_CurrentDoc == null) return;

        // If the stored id no longer resolves to a view, nothing is activated.
        var sheetRevit = ThisApplication.m_CurrentDoc.GetElement(ThisApplication.m_currentBaseTwoDcomSheet
            .m_curBase2DSheetId) as View;
        if (sheetRevit == null) return;

        var uiDoc = new UIDocument(ThisApplication.m_CurrentDoc);
        uiDoc.ActiveView = sheetRevit;
    }
    
    private void ResetExistedTwoDComBaseSheet()
    {
        if (ThisApplication.m_currentBaseTwoDcomSheet == null) return;

        try
        {
            // old one (we do not need it, because need to do base again.
            ThisApplication.m_CurrentDoc.DeleteSheetWithAllViewsById(
                ThisApplication.m_currentBaseTwoDcomSheet.GetCurrent2DbaseSheet?.Id);

            // Cleared only after a successful delete; on failure the error is shown and the old
            // reference is kept, so ShowBaseTwoDComSheet will not rebuild the sheet.
            ThisApplication.m_currentBaseTwoDcomSheet = null;
        }
        catch (Exception ex)
        {
            TaskDialog.Show("Error", ex.Message);
        }
        
    }

    public void InitAndShowFlatNameParameterWindow()
    {
        // Using LINQ to filter and select data
        var roomNames = ThisApplication.CurrentRoomsTableInst
            .Where(x => x.Habitable)
            .Select(x => x.Name)
            .ToList();
        
        // Only habitable room names from the cached rooms table are offered; the returned room
        // supplies the parameters the window lists.
        var room = FlatNameParameter.GetRoomForExtractingParameters(this.Document, roomNames);
        var flatNameParamNameViewModel = new FlatNameParameterNameViewModel(room, true);

        // An empty choice leaves the stored parameter and the main page unchanged.
        if (string.IsNullOrEmpty(flatNameParamNameViewModel.CurrentFlatNameParam)) return;

        ThisApplication.CurrentFlatNameParam = flatNameParamNameViewModel.CurrentFlatNameParam;
        ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(false, true, true, false);
    }

    public void InitAndShowRoomSurfaceHabitableWindow()
    {
        // 1 - get rooms with surface and name
        var form = new RoomSurfaceHabitableAndOrderedViewModel(Document, true); // fill from revit doc

        // An empty ordered list leaves the rooms table as it was; otherwise the table, current
        // document and main page are updated together.
        if (form.OrderedClassifiedRooms?.Count == 0) return;
        ThisApplication.CurrentRoomsTableInst = form.OrderedClassifiedRooms?.ToList();
        ThisApplication.m_CurrentDoc = Document;
        ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(false, true, true, true);
    }

    private void InitAndShowRoomOrderedWindow()
    {
        // rooms
        var form = new RoomSurfaceHabitableAndOrderedViewModel(Document, false); // fill from revit doc

        // Same flow as the habitable-room window, but the view model is built with false.
        if (form.OrderedClassifiedRooms?.Count == 0) return;
        ThisApplication.CurrentRoomsTableInst = form.OrderedClassifiedRooms?.ToList();
        ThisApplication.m_CurrentDoc = Document;
        ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(false, true, true, true);
    }

    private void InitAndShowLevelShortNameWindow()
    {
        var form = new LevelsShortNameViewModel(ThisApplication.CurrentLevelTableInst, Document); // fill from revit doc
        // Unlike the room windows there is no empty check: UpdatedLevelTable always replaces the
        // cached level table.
        ThisApplication.CurrentLevelTableInst = form.UpdatedLevelTable;
        ThisApplication.m_CurrentDoc = Document;
        ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(false, true, true, false);
    }
    private void SaveAndCopy(SettingsModel model)
    {
        //save sheet prefixes for this model
        ThisApplication.CurrentSheet2DComSheetPrefixes.SheetNamePrefix = model.DefaultPreNameTxB;
        ThisApplication.CurrentSheet2DComSheetPrefixes.SheetNumberPrefix = model.DefaultPreNumberTxB;

        // save plan offset
        var geometricalSettings = new GeometricalSettings(ThisApplication.m_CurrentDoc);
        // The offset is written as text multiplied by 10 under the Plan_scale key, so 2.5 is
        // stored as "25".
        geometricalSettings.WriteWithTransaction(
            (model.PlanOffsetValueTxB * 10).ToString(),
            Constants.GeometricalSettingsKeys.Plan_scale
        );
    }

    #endregion methods
}

/// <summary>
/// Checks minimal settings and opens a window only for what is missing; callers read
/// MinimalTwoDComSettingsExist afterwards.
/// </summary>
public class TwoDComMinimalSettingsEnsurer : TwoDComRobotSettingsHelper
{
    public bool MinimalTwoDComSettingsExist { get; set; } = false;
    /// <summary>
    /// The parameterless base constructor runs implicitly, so no settings window opens up front.
    /// </summary>
    public TwoDComMinimalSettingsEnsurer(Document doc, Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor)
    {
        if (doc == null) return;
        
        Document = doc;
        
        // A table with no habitable room counts as missing; the room window is offered once and
        // the same test is repeated.
        if (!ThisApplication.CurrentRoomsTableInst.Any() // if old file store no rooms data
            || ThisApplication.CurrentRoomsTableInst.FirstOrDefault(x => x.Habitable) == null)
        {
            InitAndShowRoomSurfaceHabitableWindow();
        }

        if (!ThisApplication.CurrentRoomsTableInst.Any() // if old file store no rooms data
            || ThisApplication.CurrentRoomsTableInst.FirstOrDefault(x => x.Habitable) == null)
        {
            // Still missing after the window: warn, open the full settings window and stop with
            // the flag false.
            ShowWarningAboutMinimalSettingsDemands(doc, itemsTorbeLor);
            return;
        }
        
        // The flat-name parameter gets the same treatment: one window, then a second check.
        if (string.IsNullOrEmpty(ThisApplication.CurrentFlatNameParam)) // if we do no have room name parameter
        {
            InitAndShowFlatNameParameterWindow();
        }
        
        if (string.IsNullOrEmpty(ThisApplication.CurrentFlatNameParam))
        {
            ShowWarningAboutMinimalSettingsDemands(doc, itemsTorbeLor);
        }
        else
        {
            // True only when habitable rooms and a flat-name parameter both exist.
            MinimalTwoDComSettingsExist = true;
        }
    }
    
    private void ShowWarningAboutMinimalSettingsDemands(Document doc, Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor)
    {
        TaskDialog.Show("Configuration Surface Assistant", "Surface Assistant doit avoir été lancé au moins une fois avant d'utiliser ce robot.", TaskDialogCommonButtons.Ok);
        // Opens the full settings window through the base constructor after the dialog is closed.
        new TwoDComRobotSettingsHelper(doc, itemsTorbeLor);
    }
}

public class TwoDComInitializationHelper
{
    /// <summary>
    /// Returns true when the caller must stop and false when ready; the commands map true to
    /// Result.Cancelled. The form, table and activation globals are cleared first, even on the
    /// stopping paths.
    /// </summary>
    public static bool InitializationTwoDCom(bool initTwoDComBaseSheet = true)
    {
        ThisApplication.m_FSContainerForm = null;
        ThisApplication.m_dgr_FlatSurfacesTable = null;
        ThisApplication.m_SheetIdForActivating = null;
        
        // Get the current document and flats
        ThisApplication.m_CurrentDoc = ThisApplication.m_thisUIapp.ActiveUIDocument.Document;
        if (ThisApplication.m_CurrentDoc == null) return true;
        if (ConditionsCheker.MayShowMainPage == false) return true;
        if (!CheckFlatExistAndShowWarning(ThisApplication.m_CurrentDoc)) return true;

        // RUN FIRST TIME
        if (initTwoDComBaseSheet) Init2DComBaseSheet();
        
        return false;
    }

    public static void Init2DComBaseSheet(AbortHandler abortHandler = null, ProgressForm progressVisualizer = null)
    {
        if (ThisApplication.m_CurrentDoc == null || !ThisApplication.m_CurrentDoc.IsValidObject) return;

        
        // Captured before the base sheet is built so it can be reactivated afterwards.
        var currentView = ThisApplication.m_CurrentDoc?.ActiveView;
        
        ThisApplication.m_currentBaseTwoDcomSheet = new SheetTwoDcom(ThisApplication.m_CurrentDoc, ThisApplication.CurrentFlatListInst,
            false,"xx-TorbeLor-Sample-2Dcom-Sheet");
        ThisApplication.m_currentBaseTwoDcomSheet.InitBaseSheet();
        ThisApplication.m_currentBaseTwoDcomSheet.AbortHandler?.ResultSuccessEnding();
    
        // try to activate current view
        if (currentView != null && currentView.ViewType != ViewType.ProjectBrowser)
        {
            try
            {
                var uiDoc = new UIDocument(ThisApplication.m_CurrentDoc);
                uiDoc.ActiveView = currentView;
            }
            catch (Exception)
            {
            }
  
        }
        
        // Reached only when the document is valid; the early return leaves the progress form
        // untouched.
        progressVisualizer?.Increment(11);
    }

    /// <summary>
    /// Unsubscribes DocumentChanged while the document is set up, so Application_onDocumentChanged
    /// does not run for the setup's own changes, then subscribes again whether or not setup
    /// succeeded.
    /// </summary>
    public static void InitWithTorbelorData(ProgressForm progressVisualizer = null)
     {
         // turn off document watcher, fow time saving
         try
         {
             ThisApplication.m_thisUIapp.Application.DocumentChanged -=
                 ThisApplication.Application_onDocumentChanged; // Document chanded event
         }
         catch
         {
             TaskDialog.Show("Surface Assistant", "Can not unsubscribe to 'Application_onDocumentChanged'.");
         }
         DebugManager.VarValue("Application_onDocumentChanged", "unsubscribed");
    
         var initedWithTorbeLorData = InitialSettingsRevitDoc.SetupOpenedDocumentWithTorbeLorData(ThisApplication.m_CurrentDoc, // revit doc
            abortHandler: null, //abortHandler
            progressVisualizer: progressVisualizer // progerss visualizer
         );
         
         // The main page is refreshed and progress advanced only after a successful setup.
         if (!initedWithTorbeLorData)
         {
             TaskDialog.Show("Surface Assistant", "Can not init the document befor \n showing MainPage with TorbeLor settings");
         }
         else
         {
             // call refreshing for showing dockable page
             ThisApplication.m_SurfAssistPageInst.FullRefreshingMainPage(false, true, true, false);
             progressVisualizer?.Increment(14);
         }

         // subscribe to events on Application level
         try
         {
             ThisApplication.m_thisUIapp.Application.DocumentChanged +=
                 ThisApplication.Application_onDocumentChanged; // Document chanded event
         }
         catch
         {
             TaskDialog.Show("Surface Assistant", "Can not subscribe to 'Application_onDocumentChanged'.");
         }
         DebugManager.VarValue("Application_onDocumentChanged", "subscribed");
     }

     /// <summary>
     /// Check if flat exist and ask to launch settings robot if no flats
     /// </summary>
     /// <param name="doc">Revit document</param>
     /// <param name="progressVisualizer">Progress form to close before launching settings robot</param>
     /// <returns>True if there are flats, false if not</returns>
     public static bool CheckFlatExistAndShowWarning(Document doc, ProgressForm progressVisualizer = null)
     {
         // Cached flats are used first; otherwise flats are reloaded from the model, and only when
         // both are empty is the user asked.
         if (doc == null || !doc.IsValidObject) return false;
         
         if (ThisApplication.CurrentFlatListInst != null && ThisApplication.CurrentFlatListInst.Any()) return true;

         ThisApplication.CurrentFlatListInst = Flat.InitFlatListFromModel(doc, ThisApplication.CurrentFlatListInst, true);
         if (ThisApplication.CurrentFlatListInst != null && ThisApplication.CurrentFlatListInst.Any()) return true;

         var dialog = new AskIfLaunchSettingsSurfaceAssistantDialogView();
         // Owned by the Revit main window, so the dialog stays in front of it.
         new WindowInteropHelper(dialog).Owner = Process.GetCurrentProcess().MainWindowHandle;

         var dialogResult = dialog.ShowDialog();
         if (dialogResult == true)
         {
             try
             {
                 // The progress form is closed before the settings robot opens.
                 progressVisualizer?.Close();

                 var settingsRobot = new SurfaceAssistantShow();
                 settingsRobot.Execute(doc);
             }
             catch (Exception ex)
             {
                 TaskDialog.Show("TorbeLor-Arch. Assistant", ex.Message);
             }
         }

         // Returns false even after the settings robot ran, so the calling command still stops.
         return false;
     }
}
