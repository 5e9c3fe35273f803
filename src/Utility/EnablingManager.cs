/*
 * Decides whether the add-in's ribbon commands are enabled for the current project and shows the
 * related dialogs. SetActive is the entry point. RefreshEnablingStatusForCurrentProject derives a
 * commercial flag and a blocked flag from a two-character enabling string cached on
 * StatisticManager, and asks a server through a modal progress window when nothing is cached.
 * RecalculateActive turns those flags and the LastWorkedDate cutoff into six activity properties,
 * and then every registered ribbon item is enabled or disabled from CommandsAreActive.
 * ShowMessageAboutBlocking and ShowMessageFromTorbelorServer display messages; the second runs a
 * one-shot action set during the refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Interop;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Interfaces;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRix.Utility
{
    public class EnablingManager
    {

        public bool RecalculateBtnSAsIsActive { get; set; } = true;
        public bool DetailTabSAsIsActive { get; set; } = true;
        public bool NewCommandSAnIsActive { get; set; } = true;
        public bool CreateBtnTwoDComIsActive { get; set; } = true;
        public bool CreateTabTwoDComIsActive { get; set; } = true;
        public bool CommandsAreActive { get; set; } = true;

        /// <summary>
        /// Filled from outside this class; SetActive sets Enabled on each item from
        /// CommandsAreActive.
        /// </summary>
        public List<RibbonItem> RibbonItemsWithEnablingManagement { get; set; }= new List<RibbonItem>();

        /// <summary>
        /// Character 0 of an enabling string is the commercial flag and character 1 the block flag.
        /// "01" therefore reads as not commercial and blocked, and "00" as not commercial and not
        /// blocked.
        /// </summary>
        public const string EnablingStringBlocked = "01";
        public const string EnablingStringEnabled = "00";

        /// <summary>
        /// Cutoff after which commands stay active only for commercial projects, and after which
        /// IsBlocked returns true.
        /// </summary>
        public DateTime LastWorkedDate { get; set; } = new DateTime(2032,8,31); 
        /// <summary>
        /// Starting at MaxValue makes the first blocking warning pass the time check in
        /// ShowMessageAboutBlocking.
        /// </summary>
        private DateTime LastBlockingWarnedDate { get; set; }= DateTime.MaxValue;
        private DateTime LastDemoWarnedDate { get; set; }= DateTime.MaxValue;

        private bool IsCommercialForCurrentProject { get; set; } = false;
        private bool BlockForCurrentProject { get; set; }= false; 

        /// <summary>
        /// Commands are active when (now is on or before LastWorkedDate, or the project is
        /// commercial) and the project is not blocked. For example, after the cutoff "10" gives
        /// active, while "11" gives inactive even before the cutoff. All six properties are always
        /// set together to the same value.
        /// </summary>
        private void RecalculateActive()
        {
            if ((DateTime.Now <= LastWorkedDate || IsCommercialForCurrentProject) &&
                !BlockForCurrentProject)
            {
                RecalculateBtnSAsIsActive = true;
                DetailTabSAsIsActive = true;
                NewCommandSAnIsActive = true;
                CreateBtnTwoDComIsActive = true;
                CreateTabTwoDComIsActive = true;
                CommandsAreActive = true;
            }
            else
            {
                RecalculateBtnSAsIsActive = false;
                DetailTabSAsIsActive = false;
                NewCommandSAnIsActive = false;
                CreateBtnTwoDComIsActive = false;
                CreateTabTwoDComIsActive = false;
                CommandsAreActive = false;
            }
        }

        /// <summary>
        /// Starts from not commercial and blocked, so a null manager or a manager with both GUIDs
        /// empty returns early with commands disabled. A cached EnablingStringReply skips the
        /// server call and is parsed directly at the end.
        /// </summary>
        private void RefreshEnablingStatusForCurrentProject(StatisticManager statisticManager)
        {
            IsCommercialForCurrentProject = false;
            BlockForCurrentProject = true;

            if (statisticManager == null) return;

            if (string.IsNullOrEmpty(statisticManager.RevitFileGuid) &&
                string.IsNullOrEmpty(statisticManager.TemporaryGuid)) return;

            var enablingString = statisticManager?.EnablingStringReply;
            if (string.IsNullOrEmpty(enablingString))
            {
                var lResult = GetEnablingStringWithUiHelper(statisticManager);
                var serverReply = lResult.ServerReply;
                // Parsed reply layout: characters 0–1 are the enabling string, character 3 is a
                // flag and comments start at index 5. For example "10;1;text" gives "10", flag '1'
                // and comments "text". An empty reply or one shorter than five characters is
                // cached as "01", so later refreshes stay blocked without asking again.
                if (string.IsNullOrEmpty(serverReply) ||
                    serverReply.ToCharArray().Length < 5)
                {
                    lResult.InfiniteProgressVisualizerView.Close();
                    statisticManager.EnablingStringReply = EnablingStringBlocked;
                    return;
                }
                // A five-character reply that contains ";;;" is handled as failing to reach the
                // server: a dialog is shown and "01" is cached, the same as a short reply.
                if (serverReply.Contains(";;;") &&
                    serverReply.Length == 5)
                {
                    TaskDialog.Show(
                        "Problème de connection", 
                        "TORBELOR n'arrive pas a contacter nos serveurs pour vérifier le satut de votre TorbeLor " +
                        "licence. \nL'accès aux TorbeLor Robots est limité. " +
                        "\n\nReessayer lorsque votre connexion internet sera rétablie. " +
                        "\n\nVous pouvez aussi échanger avec nos services sur la chat de notre site Web www.vendor.example. " +
                        "\n\nA bientôt.",
                        TaskDialogCommonButtons.Ok);
                    lResult.InfiniteProgressVisualizerView.Close();
                    statisticManager.EnablingStringReply = EnablingStringBlocked;
                    return;
                }

                // When character 3 is '1', the agreement dialog is forced with askAlways true. On
                // consent, a new TemporaryGuid is created and the server is asked again, and that
                // second reply replaces the first for the parsing below. On refusal, the pages are
                // hidden but the first reply is still parsed.
                var t = serverReply.Substring(3, 1);
                if (string.Equals(t,"1"))
                {
                    if (InitialSettingsRevitDoc.GetAgreementForSharingData(statisticManager.Doc, true, true))
                    {   
                        // The first progress window is closed before GetEnablingStringWithUiHelper
                        // opens a second one.
                        lResult?.InfiniteProgressVisualizerView?.Close();
                        statisticManager.TemporaryGuid = Guid.NewGuid().ToString();
                        lResult = GetEnablingStringWithUiHelper(statisticManager);
                        serverReply = lResult.ServerReply;
                        statisticManager.SetNewGuid = t;
                    }
                    else
                    {
                        ConditionsCheker.HidePages();
                    }
                }

                enablingString = serverReply.Substring(0, 2);
                statisticManager.EnablingStringReply = enablingString;
                statisticManager.CommentsFromTorbelorServer = serverReply.Substring(5);
                // The comments action is set, run once by ShowMessageFromTorbelorServer with the
                // progress window, and cleared there, before that window is closed.
                ShowMessageFromTorbelorServerAction = statisticManager.ShowServerComments;
                ShowMessageFromTorbelorServer(null,lResult?.InfiniteProgressVisualizerView);
                lResult?.InfiniteProgressVisualizerView?.Close();
            }

            // Indexes characters 0 and 1, so any cached value needs at least two characters. "10"
            // sets commercial true and blocked false.
            IsCommercialForCurrentProject = enablingString.
                ToCharArray()[0].Equals('1');
            BlockForCurrentProject = enablingString.
                ToCharArray()[1].Equals('1');
        }

        /// <summary>
        /// Shows a modal progress window that performs the request built by
        /// CreateParameterRequestString. It returns that window together with the reply text, so
        /// callers can pass the window on and close it.
        /// </summary>
        private static InfiniteProgressVisualizerResultModel GetEnablingStringWithUiHelper(StatisticManager statisticManager)
        {
            DebugManager.MethStart(nameof(GetEnablingStringWithUiHelper));

            var longProcess =
                new HelperVisualizationInfiniteLongProcess
                {
                    ParameterRequestString = statisticManager.CreateParameterRequestString
                };
            
            var progressVisualizerView = new InfiniteProgressVisualizerView(longProcess);
            // Making Revit's main window the owner keeps the modal WPF window tied to and above
            // the Revit window.
            new WindowInteropHelper(progressVisualizerView).Owner = Process.GetCurrentProcess().MainWindowHandle;
            progressVisualizerView.ShowDialog();
            var serverReply = longProcess.Result;

            DebugManager.VarValue(nameof(serverReply),serverReply);
            DebugManager.MethEnd(nameof(GetEnablingStringWithUiHelper));
            return new InfiniteProgressVisualizerResultModel
            {
                InfiniteProgressVisualizerView = progressVisualizerView,
                ServerReply = longProcess.Result
            };
        }

        /// <summary>
        /// Order matters: the flags are refreshed first, then the six properties are recomputed
        /// from them, then the result is pushed to the ribbon. Calling without a manager disables
        /// every managed ribbon item.
        /// </summary>
        public void SetActive(StatisticManager statisticManager= null)
        {
            RefreshEnablingStatusForCurrentProject(statisticManager);
            RecalculateActive();
            RibbonItemsWithEnablingManagement.ForEach(x => x.Enabled = CommandsAreActive);
        }

        /// <summary>
        /// Shows the blocking dialog only when IsBlocked is true or showAnyWay is set.
        /// LastBlockingWarnedDate starts at MaxValue and is set to now after the first display, so
        /// without showAnyWay the dialog appears at most once per instance. Choosing the command
        /// link opens an email client with extra data from a new StatisticManager for the document.
        /// </summary>
        public void ShowMessageAboutBlocking(Document doc,bool showAnyWay=false)
        {
            if (!IsBlocked(doc) && !showAnyWay) return;

            if (DateTime.Now >= LastBlockingWarnedDate && !showAnyWay) return;

            LastBlockingWarnedDate = DateTime.Now;

            var tD = new TaskDialog("Déblocage TorbeLor") 
            {
                MainContent = "Les outils et robots TorbeLor pour ce projet sont bloqués, si vous pensez que c'est une erreur, " +
                "contactez nos services techniques."
            };
            tD.AddCommandLink(
                TaskDialogCommandLinkId.CommandLink1,
                "Contacter nos services.");
            tD.CommonButtons = TaskDialogCommonButtons.Ok;
            tD.DefaultButton = TaskDialogResult.Ok;

            var result = tD.Show();

            if (TaskDialogResult.CommandLink1 != result) return;

            var statisticManager = new StatisticManager(doc);
            var mailExtraData = statisticManager.InitEmailExtraData();
            TorbeLorServerConnector.CallEmailClient(
                mailExtraData,
                "Question aux services Techniques TorbeLor - ", 
                "contact@vendor.example",
                "", 
                true);
        }

        /// <summary>
        /// One-shot callback: ShowMessageFromTorbelorServer invokes it at most once and then sets
        /// it back to null.
        /// </summary>
        public Action<InfiniteProgressVisualizerView> ShowMessageFromTorbelorServerAction = null;
        public void ShowMessageFromTorbelorServer(Document doc, InfiniteProgressVisualizerView infiniteProgressVisualizerView)
        {
            if(ShowMessageFromTorbelorServerAction == null) return;
            ShowMessageFromTorbelorServerAction(infiniteProgressVisualizerView);
            ShowMessageFromTorbelorServerAction = null;
        }

        /// <summary>
        /// Shaped like a server reply. Its first two characters, "01", parse as not commercial and
        /// blocked, and the text contains the RevitFileTitleSymbol placeholder.
        /// </summary>
        public const string ServerReplyAboutBlocking =
            "01;0;Les outils et robots TorbeLor pour le fichier ##revitFileTitle## sont bloqués. \n\nSi vous " +
            "pensez que c'est une erreur, contactez nos services par mail à %%contact@vendor.example%% pour " +
            "justifier de la continuité de la licence pour ce projet.";
        /// <summary>
        /// Depends only on the document being non-null and on the current time being past
        /// LastWorkedDate. The commercial and block flags are not consulted.
        /// </summary>
        private bool IsBlocked(Document doc)
        {

            if (doc == null) return false;
            if (DateTime.Now <= LastWorkedDate) return false;
            return true;
        }

        public const string RevitFileTitleSymbol = "##revitFileTitle##";
    }
}
