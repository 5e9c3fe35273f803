/*
 * Revit command that shows the flat surface table. It refreshes the current document and runs
 * ShowFsTableHelper. The helper checks that the main page may be shown and that flats exist, then
 * loads server data behind a progress form. Unless only a data load was requested, it opens a
 * modal WPF container holding frmFSTables, owned by the host window. ShowFStableInBrowser closes a
 * given table form and opens its spreadsheet guid in a browser.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRix.Forms;
using DorbeRix.Forms.ProgressForm;
using DorbeRix.TopLevelCommands.DrafterRobots.TwoComFamily;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
#endregion

namespace DorbeRix.TopLevelCommands.AnalystRobots
{
    [Transaction(TransactionMode.Manual)]
    public class FsAnalystList : IExternalCommand
    {
        public static void ShowFStableInBrowser(frmFlatSurfaceTables formFS)
        {
            // The guid is read before Close, so it is taken while the form is still open.
            var guid = formFS.GSprGUID;
            formFS.Close();
            // A null or empty guid opens nothing.
            if (guid is {Length: > 0 })
            {
                guid.OpenAsSpreadSheetInBrowser();
            }
        }
        
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            DebugManager.MethStart("ShowFSTable");
            if (!SixViewFamilyUtilityForTwoDCom.RefreshCurrentDocument(commandData)) return Result.Failed;
            // The helper's result is inverted: true means it stopped without showing the table, so
            // the command reports Failed.
            if (ShowFsTableHelper()) return Result.Failed;
            DebugManager.MethEnd("ShowFSTable");
                            
            return Result.Succeeded;
        }

        /// <summary>
        /// Returns true when a check stops it, and false when it finished, whether or not a window
        /// was shown.
        /// </summary>
        public static bool ShowFsTableHelper(bool createSheet = false)
        {
            RibbonButtonsRaiser.UpdateRibbonFuncs(6);
            DebugManager.MethStart("Check the MainPage may be showed");
            // On this early exit the helper also ends the "ShowFSTable" debug scope that Execute
            // opened.
            if (!ConditionsCheker.MayShowMainPage)
            {
                DebugManager.MethEnd("Check the MainPage may be showed");
                DebugManager.MethEnd("ShowFSTable");
                return true;
            }
            
            DebugManager.MethEnd("Check the MainPage may be showed");
            if (!TwoDComInitializationHelper.CheckFlatExistAndShowWarning(ThisApplication.m_CurrentDoc)) return true;
            
            var f = new ProgressForm(DorbeRixLibraries.Constants.RibbonItemsNameFr[
                DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant.FlatTable], "Please wait ...", 82,
                ProgressForm.TextMessageType.Server);
            
            // The progress form is created just before this data load and closed right after it.
            TwoDComInitializationHelper.InitWithTorbelorData(f);
            
            f.Increment(2);
            f.Close();

            // With createSheet true the helper stops after loading data, so frmFSTables below is
            // always constructed with false.
            if (createSheet) return false;
            
            var doc = ThisApplication.m_CurrentDoc;
            if (doc == null)
            {
                DebugManager.MethEnd("ShowFSTable");
                return true;
            }
                
            // The shared form references are cleared before the new container is built and stored.
            ThisApplication.m_FSContainerForm = null;
            ThisApplication.m_dgr_FlatSurfacesTable = null;
            var formFsTables = new ContainerForWPFform
            {
                Title = DorbeRixLibraries.Constants.RibbonItemsNameFr[
                    DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant.FlatTable],
                Content =  new frmFSTables(createSheet)
            };
            formFsTables.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            formFsTables.ResizeMode = System.Windows.ResizeMode.NoResize;
            ThisApplication.m_FSContainerForm = formFsTables;
            
            nint appWindow = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
            // A zero main window handle leaves the dialog without an owner.
            if (appWindow != System.IntPtr.Zero)
            {
                System.Windows.Interop.IWin32Window ownerWindow = new JtWindowHandle(appWindow);
                new System.Windows.Interop.WindowInteropHelper(ThisApplication.m_FSContainerForm) {Owner = ownerWindow.Handle};
            }

            // Blocks until the window closes; the dialog result is ignored and false is returned.
            ThisApplication.m_FSContainerForm.ShowDialog();
            return false;
        }
    }
}
