/*
 * Runs a floor-plan picking workflow that turns one picked room into a create or refresh of its
 * flat's 2D sheet. The constructor does all the work: it checks that a floor plan is active,
 * builds a picking plan, loads the flats, and waits for an on-screen pick. It then maps the picked
 * room to a flat, settles on create or refresh, and opens the resulting sheet. The settings model
 * is built twice, first from the document alone and then again once the flat is known.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Exception = System.Exception;
using Window = System.Windows.Window;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily
{
    public class TwoComFamilyPicker : SixViewFamilyPicker
    {
      /// <summary>
      /// Each failed precondition (no document, invalid document, no picking plan, no flats, failed
      /// visibility check or no selection) ends the constructor without any message.
      /// </summary>
      public TwoComFamilyPicker(ExternalCommandData commandData, Action<SixViewFamilyUtilityForTwoDCom> launchCreationPickingPlan, bool needRefreshRoomsSp)
      {
        var doc = commandData?.Application?.ActiveUIDocument?.Document;
        if (doc == null)
          return;
        if (!doc.IsValidObject)
          return;
        this.CurrentDocument = doc;
        ItemsTorbeLor =   RibbonItemsTorbeLorAssistant.PickerTwoCom;
        SettingsModel = TwoComFamilyUtility.InitAndSetTwoDComSettingModel(CurrentDocument);
        // The pattern match binds activeView only when the view really is a ViewPlan, so the else
        // branch can use it safely alongside the FloorPlan type check.
        if (commandData.Application.ActiveUIDocument.ActiveView.ViewType != Autodesk.Revit.DB.ViewType.FloorPlan || !(commandData.Application.ActiveUIDocument.ActiveView is ViewPlan activeView))
        {
          TaskDialog.Show("Vue active", "La vue active doit être un plan d'étage pour utiliser ce robot");
        }
        else
        {
          SixViewFamilyUtilityForTwoDCom sixViewFamilyUtilityForTwo = new SixViewFamilyUtilityForTwoDCom(doc, activeView, launchCreationPickingPlan, needRefreshRoomsSp);
          // Execute has to run before PickingPlan is read; a null PickingPlan afterwards means
          // there is nothing to pick on.
          sixViewFamilyUtilityForTwo.Execute();
          var pickingView = sixViewFamilyUtilityForTwo.PickingPlan;
          if (pickingView == null)
            return;
          var flats = Flat.InitFromModelAndUpdateFromExtStorage(doc);
          if (!flats.Any())
            return;
          //Verification des conditions nécessaire au bon fonctionement du robot
          if (!Is6VrAndRoomsAreVisible(pickingView))
            return;
          // Initialization et affichage de la petite fenêtre d'aide
          FrmBottomRightToolTips toolTips = InitAndShowTipsBlueWindow();
          if (!GetObjectsBySelectOnScreen(toolTips))
            return;
          // GetPickedFlat relies on the element id that the on-screen selection just recorded.
          Flat pickedFlat = GetPickedFlat(flats, doc);
          if (pickedFlat == null)
          {
            // The tooltip window is still open at this point, so its timer is stopped and the
            // window closed before leaving.
            toolTips.Timer.Enabled = false;
            toolTips.Close();
            return;
          }
          // The model is rebuilt for the picked flat, and the earlier model is passed in as a
          // starting point.
          SettingsModel = TwoComFamilyUtility.InitAndSetTwoDComSettingModel(CurrentDocument, pickedFlat, SettingsModel);
          //Une boite de dialogue pour demander si on veux créer une nouvelle feuille ou en refresh une existante
          var result = InitAndShowOneQuestionUis(toolTips, pickedFlat);
          if (result == TwoDComSheetDialogView.ViewResult.Cancel)
            return;
          if (result == TwoDComSheetDialogView.ViewResult.Create)
          {
            var mievm = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel, SixViewFamilySettingsOneQuestionView.QuestionType.MoreNamingInfos, RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, false, CurrentDocument);
            SettingsModel = mievm.SettingsModel;
            // The naming prefixes are saved under their own storage and then cleared, so they are
            // not present when the settings model itself is saved.
            SettingsModel.MoreNamingPrefixesModel?.SaveToExtensibleStorage(CurrentDocument);
            SettingsModel.MoreNamingPrefixesModel = null;
            SettingsModel.SaveToExtensibleStorage(SettingsModel, RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, CurrentDocument, true);
          }
          CreateOrRefreshTwoDComSheet(result, pickedFlat);
        }
      }

      #region Private methods
      
      /// <summary>
      /// The dialog only appears when CanCreateSheet is false after RefreshSheet2DId. Otherwise the
      /// method returns Create straight away, and a null flat returns Cancel.
      /// </summary>
      private TwoDComSheetDialogView.ViewResult InitAndShowOneQuestionUis(FrmBottomRightToolTips toolTips,Flat pickedFlat)
      {
        if (toolTips != null)
        {
          toolTips.Timer.Enabled = false;
          toolTips.Close();
        }
        if (pickedFlat == null)
          return TwoDComSheetDialogView.ViewResult.Cancel;
        pickedFlat.RefreshSheet2DId();
        if (pickedFlat.CanCreateSheet)
          return TwoDComSheetDialogView.ViewResult.Create;
        var view = new TwoDComSheetDialogView(pickedFlat.FlatName);
        var interopHelper = new System.Windows.Interop.WindowInteropHelper(view);
        // Parenting the WPF dialog to the host process main window keeps it modal over that
        // window.
        interopHelper.Owner = Process.GetCurrentProcess().MainWindowHandle;
        view.ShowDialog();
        return view.Result;
      }
      /// <summary>
      /// A null result can mean three things: nothing was picked, the flat list is empty, or the
      /// picked element is not a Room. Otherwise the first flat whose RoomIsInFlat accepts the room
      /// wins.
      /// </summary>
      private Flat GetPickedFlat(List<Flat> flats, Document doc)
      {
        if (PickedElementId == ElementId.InvalidElementId)
          return null;
        if (!flats.Any())
          return null;
        var pickedRoom = doc.GetElement(PickedElementId) as Room;
        if (pickedRoom == null)
          return null;
        return flats.FirstOrDefault(x => x.RoomIsInFlat(pickedRoom));
      }
      private void CreateOrRefreshTwoDComSheet(TwoDComSheetDialogView.ViewResult res, Flat flat)
      {
        if (flat?.FlatDoc == null)
          return;

        if (res == TwoDComSheetDialogView.ViewResult.Cancel)
          return;

        // On Create, the flat's existing 2D sheet is deleted before a new one is built, so the
        // flat is left with one sheet rather than two.
        if (res == TwoDComSheetDialogView.ViewResult.Create)
          SheetTwoDcom.Delete2DComSheetForFlat(flat);

        var idNewSheet = res == TwoDComSheetDialogView.ViewResult.Create ? ThisApplication.CreateTwoDComSheets(flat.FlatDoc, flat) : ThisApplication.RefreshTwoDComSheetViews(flat);
        var sheet = flat.FlatDoc.GetElement(idNewSheet) as ViewSheet;
        if (sheet == null)
          return;
        // Setting ActiveView on a UIDocument for the flat's document opens the new or refreshed
        // sheet.
        new UIDocument(flat.FlatDoc) {ActiveView = sheet};
      }
      private void DeletePickingPlanAndRestoreStartView(View pickingView, View startView,UIDocument uidoc)
      {
        if (pickingView == null)
          return;
        if (startView == null)
          return;
        // The start view is activated first, so the picking view is no longer the active view when
        // it is deleted.
        uidoc.ActiveView = startView;
        // Deleting an element changes the model, so it has to happen inside a started and
        // committed Transaction.
        using (var t = new Transaction(uidoc.Document))
        {
          t.Start("Delete picking view");
          uidoc.Document.Delete(pickingView.Id);
          t.Commit();
        }
      }
      #endregion
    }
}
