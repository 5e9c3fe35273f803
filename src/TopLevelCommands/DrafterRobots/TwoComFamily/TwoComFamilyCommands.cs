using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Extensions;
using Constants = DorbeRixLibraries.Constants;
using MessageBox=System.Windows.MessageBox;
using MessageBoxButton=System.Windows.MessageBoxButton;
using MessageBoxImage=System.Windows.MessageBoxImage;
using MessageBoxResult=System.Windows.MessageBoxResult;
using View=Autodesk.Revit.DB.View;
using XYZ=Autodesk.Revit.DB.XYZ;
using ElementId=Autodesk.Revit.DB.ElementId;
using DorbeRixLibraries.Geometry;
using DorbeRixLibraries.ViewModels;


namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;

using DorbeRixLibraries;

/// <summary>
/// Only on 1 sheet : show and select a number of flats from 2Dcom family library. 
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TwoDComRobotList : IExternalCommand
{
    #region methods

    /// <summary>
    /// Get active UI view
    /// </summary>
    /// <param name="uiDoc">Current UIDocument</param>
    /// <returns>Current UIView</returns>
    public UIView ActiveUIView(UIDocument uiDoc)
    {
     // Null when uiDoc is null or no open UI view matches the active view id.
     return uiDoc?.GetOpenUIViews()?.FirstOrDefault(item => item.ViewId == uiDoc.ActiveView.Id);
    }

    /// <summary>
    /// Main executable command
    /// </summary>
    /// <param name="commandData">Data of command</param>
    /// <param name="message">Output information message</param>
    /// <param name="elements">Input set of elements to process</param>
    /// <returns></returns>
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        DebugManager.MethStart("ShowComSheets");

        // Get the current document and init flats
        if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;

        RibbonButtonsRaiser.UpdateRibbonFuncs(10);

        // When the room shared parameters already exist, no abort handler is made and the setup
        // below runs with a null handler.
        var roomSpParametersAlreadyCreated = SPManager.CheckIfRoomParametersExist(ThisApplication.m_CurrentDoc,
            SPManager.TorbeLorSpGroupNames._1_Lots
        );

        AbortHandler abortHandler = null;
        if (!roomSpParametersAlreadyCreated)
        {
            abortHandler = new AbortHandler(Constants.RibbonItemsTorbeLorAssistant._2DCOM_LIST, false, "")
            {
                NamingHelper = new NamingHelperForInitialization()
            };
        }

        // Setup failure is only reported; the command still goes on to initialization and the
        // listing window.
        var initedWithTorbeLorData = InitialSettingsRevitDoc.SetupOpenedDocumentWithTorbeLorData(ThisApplication.m_CurrentDoc, // revit doc
            abortHandler: abortHandler
        );

        if (!initedWithTorbeLorData)
        {
            TaskDialog.Show("Surface Assistant", "Can not init the document with TorbeLor data.");
        }

        // InitializationTwoDCom returns true to mean "stop", so true here cancels the command
        // after closing the abort handler.
        if (TwoDComInitializationHelper.InitializationTwoDCom(true))
        {
            abortHandler?.ResultSuccessEnding();
            return Result.Cancelled;
        }

        abortHandler?.ResultSuccessEnding();

        // The form and its container are kept in static application fields so they outlive this
        // command call.
        ThisApplication.m_frmTwoDcomInst = new FrmTwoDcom(ThisApplication.CurrentFlatListInst);
        var containerForm = new ContainerForWPFform { Title = "Plan de Commercialisation Listing" };

        containerForm.Content = ThisApplication.m_frmTwoDcomInst;
        containerForm.SizeToContent = SizeToContent.WidthAndHeight;
        containerForm.ResizeMode = ResizeMode.NoResize;
        ThisApplication.m_2DcomContainerForm = containerForm;

        // Owning the modeless WPF window to the Revit main window keeps it above Revit; skipped
        // when the process has no main window handle.
        var parentHandle = Process.GetCurrentProcess().MainWindowHandle;
        if (parentHandle != IntPtr.Zero)
        {
            System.Windows.Interop.IWin32Window jtFormsWindow = new JtWindowHandle(parentHandle);
            var helper = new WindowInteropHelper(ThisApplication.m_2DcomContainerForm);
            helper.Owner = jtFormsWindow.Handle;
        }

        // Show is modeless, so Execute returns while the window stays open.
        ThisApplication.m_2DcomContainerForm.Show();

        DebugManager.MethEnd("ShowComSheets");
        // Counted only when the window was shown, not on cancel or failure.
        ThisApplication.StatisticManager.Use2DComRobot++;
        return Result.Succeeded;
    }

    #endregion
}

/// <summary>
/// Pick flats and create a picking plan on the current view
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TwoDComRobotPick : IExternalCommand
{
    #region methods

    /// <summary>
    /// Main executable command
    /// </summary>
    /// <param name="commandData">Data of command</param>
    /// <param name="message">Output information message</param>
    /// <param name="elements">Input set of elements to process</param>
    /// <returns></returns>
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        // Get the current document and init flats
        if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;

        // A true result means initialization stopped, so the picker is never created.
        if (TwoDComInitializationHelper.InitializationTwoDCom(true)) return Result.Cancelled;
        // The picker is driven by its constructor; CreateNewPickingPlan is handed in as the
        // callback that builds the plan.
        new TwoComFamilyPicker(commandData, CreateNewPickingPlan, ThisApplication.NeedRefreshRoomSp);

        return Result.Succeeded;
    }

    /// <summary>
    /// Create new picking plan on the current view
    /// </summary>
    /// <param name="helper">Input data depending on revit model</param>
    public void CreateNewPickingPlan(SixViewFamilyUtilityForTwoDCom helper)
    {
        if (helper == null) return;

        var doc = helper.Document;
        var flats = helper.Flats;
        var view = helper.CurrentView;

        // PickingPlan becomes null when CreatePickingPlan returns null.
        helper.PickingPlan = SixViewFamilyUtilityForTwoDCom.CreatePickingPlan(doc, view, flats, helper)?.PickingPlan;
    }

    #endregion
}

/// <summary>
/// Settings of the 2Dcom family robot
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TwoDComRobotSettings : IExternalCommand
{
    #region methods

    /// <summary>
    /// Main executable command
    /// </summary>
    /// <param name="commandData">Data of command</param>
    /// <param name="message">Output information message</param>
    /// <param name="elements">Input set of elements to process</param>
    /// <returns>Result succeeded</returns>
    public Result Execute(
        ExternalCommandData commandData,
        ref string message,
        ElementSet elements)
    {
        // Get the current document and init flats
        if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;
        var revitDoc = commandData?.Application?.ActiveUIDocument?.Document;

        if (revitDoc == null) return Result.Failed;

        // Without flats the settings window is not opened and the command fails.
        if (!TwoDComInitializationHelper.CheckFlatExistAndShowWarning(ThisApplication.m_CurrentDoc)) return Result.Failed;

        new TwoDComRobotSettingsHelper(revitDoc, Constants.RibbonItemsTorbeLorAssistant._2DCOM);
        return Result.Succeeded;
    }

    #endregion
}

/// <summary>
/// Report of the 2Dcom family robot
/// </summary>
[Transaction(TransactionMode.Manual)]
public class TwoDComRobotReport : IExternalCommand
{
    #region methods

    /// <summary>
    /// Main executable command
    /// </summary>
    /// <param name="commandData">Data of command</param>
    /// <param name="message">Output information message</param>
    /// <param name="elements">Input set of elements to process</param>
    /// <returns>Result succeeded</returns>
    public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
    {
        if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;
        var doc = commandData?.Application?.ActiveUIDocument?.Document;

        // end if no Revit document exist
        if (doc is not { IsValidObject: true }) return Result.Failed;
        // Passes false so the base sheet is not built just for a report.
        if (TwoDComInitializationHelper.InitializationTwoDCom(false)) return Result.Cancelled;
        new TwoDComReportHelper(Constants.RibbonItemsTorbeLorAssistant._2DCOM, doc);

        return Result.Succeeded;
    }

    #endregion
}
