/*
 * Builds a 2D report sheet from stored settings after a chain of user questions. The constructor
 * reads the stored settings to detect a first run, loads the settings model, and asks its
 * questions in a fixed order. It then saves the answers and hands them to a report creator. The
 * level table chosen during the questions is shared with that creator through
 * ThisApplication.CurrentLevelTableInst, so the questions must finish before AllReportViewsCreator
 * runs.
 */
using Autodesk.Revit.DB;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using System.Windows;
using System.Threading;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using System;
using System.Linq;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Views;
using System.ComponentModel;
using Autodesk.Revit.UI;
using Exception = System.Exception;

namespace DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily
{
  public class TwoDComReportHelper : SixViewFamilyUtilityForTwoDCom
  {
    public TwoDComReportHelper(RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc)
    {
      if (doc == null)
        return;
      if (!doc.IsValidObject)
        return;
      this.CurrentDocument = doc;
      this.ItemsTorbeLor = itemsTorbeLor;
      NeedRefreshRoomsSp = ThisApplication.NeedRefreshRoomSp;
      // A null or empty stored string for this item marks the first initialization, which gets an
      // abort handler with an initialization naming helper.
      var isFirstInitialization =
        string.IsNullOrEmpty(SettingsModel.ReadFromExtensibleStorage(itemsTorbeLor, doc));
      if (isFirstInitialization)
        AbortHandler = new AbortHandler(RibbonItemsTorbeLorAssistant.InitReportSettings, false)
        {
          NamingHelper = new NamingHelperForInitialization()
        };
      SettingsModel = GetSettingsModel(CurrentDocument, itemsTorbeLor, false,false);
      // The null-conditional call is needed because AbortHandler is only created on first
      // initialization.
      AbortHandler?.ResultSuccessEnding();
      if(SettingsModel==null)
        return;
      // Questions come before the save so the answers are persisted, and the save comes before
      // creation.
      SettingsModel.SixViewSettingsType = itemsTorbeLor;
      InitAndShowOneQuestionUis();
      SettingsModel.SaveToExtensibleStorage(SettingsModel, ItemsTorbeLor, CurrentDocument, false);
      AllReportViewsCreator();
    }

    #region Private methods
    /// <summary>
    /// The background worker defaults to null, and the constructor calls this method without one.
    /// </summary>
    private void AllReportViewsCreator(BackgroundWorker backgroundWorker = null)
    {
      SixViewFamilyViewCreatorForTwoDCom reporter = new SixViewFamilyViewCreatorForTwoDCom(CurrentDocument,
        ThisApplication.CurrentLevelTableInst, ThisApplication.CurrentFlatListInst, SettingsModel, ItemsTorbeLor,
        backgroundWorker);
      reporter.CreateReportSheet();
    }

    private void AllReportViewCreatorWithLongProcessView()
    {
      var count = ThisApplication.CurrentLevelTableInst.Count(x => x.IsChecked);

      // The step count is the number of checked levels plus 3 for ReportTwoCom, or plus 2
      // otherwise. For example, 4 checked levels give 7 steps for ReportTwoCom and 6 for any other
      // item.
      var stepsCount = ItemsTorbeLor == RibbonItemsTorbeLorAssistant.ReportTwoCom ? count + 3 : count + 2;
      var namingHelper = new ComAndTypeReportNamingHelper(ItemsTorbeLor, SettingsModel,
        ThisApplication.CurrentLevelTableInst, CurrentDocument);
      var message = namingHelper.MessageForLongProcessView(ItemsTorbeLor);
      var viewModel = new ProgressVisualizerBackgroundWorkerViewModel()
      {
        Title = "Votre robot travaille pour vous",
        Message = message,
        Maximum = stepsCount,
        AbortHandler = AbortProcessor
      };
      viewModel.StartLongProcessWithView();
      LongProcessImitation(viewModel);
      viewModel.Close();
    }

    /// <summary>
    /// The calling thread is blocked for about 20 seconds, ten sleeps of 2000 ms. Each pass writes
    /// the pass index, 0 to 9, into the minor message.
    /// </summary>
    public void LongProcessImitation(ProgressVisualizerBackgroundWorkerViewModel viewModel)
    {
      for (var i = 0; i < 10; i++)
      {
        Thread.Sleep(2000);
        viewModel.CurrentProgress = 1;
        viewModel.MinorMessage = $"Test message N {i}";
      }
    }
    /// <summary>
    /// This method is handed to the progress view model as its AbortHandler callback.
    /// </summary>
    public void AbortProcessor()
    {
      TaskDialog.Show("Test","Aborted");
    }

    /// <summary>
    /// Affiche des questions uniquement à la validation du robot
    /// </summary>
    private void InitAndShowOneQuestionUis()
    {
      // Each step below starts from the settings model returned by the previous step, so their
      // order decides which answers end up in the model.
      SixViewFamilyUtilityForTwoDCom.AskUserIfWantsRefreshTorbelorRoomsSpHelper(CurrentDocument, NeedRefreshRoomsSp);
      SettingsModel = SixViewFamilyUtility.ShowUiHelpText(SettingsModel, CurrentDocument);

      //Contient le nom de la feuille
      var nsvm = new ComReportSheetNameViewModel(ItemsTorbeLor, CurrentDocument); //Le nom lui même
      SettingsModel = nsvm.SettingsModel;

      //Label des niveaux
      var levelTable = CurrentLevelTable.GetLevelsTable(CurrentDocument, true);
      // Only flats with a positive HabSurfDouble count, and their level ids are gathered and
      // deduplicated.
      var levelsWithFlat = ThisApplication.CurrentFlatListInst
        .Where(x => x.HabSurfDouble > 0d)
        .SelectMany(x => x.GetListAllLevelIDs)
        .Distinct()
        .ToList();
      // A row is checked only when its LevelId matches one of those ids. For example, if flats
      // with area sit on levels 101 and 205, only those two rows start checked.
      levelTable.ForEach(x => x.IsChecked = levelsWithFlat.Exists(y => y.IntegerValue().Equals(x.LevelId)));
      var vm = new LevelShortNameAndCheckingViewModel(levelTable, CurrentDocument);
      // The table the user edits becomes the shared application table that AllReportViewsCreator
      // passes to the report creator.
      ThisApplication.CurrentLevelTableInst = vm.UpdatedLevelTable;

      var questionViewModel = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel,
        SixViewFamilySettingsOneQuestionView.QuestionType.EmployShortLongSurfDimensions, ItemsTorbeLor, false, CurrentDocument);
      SettingsModel = questionViewModel.SettingsModel;
    }
  }
  #endregion
}
