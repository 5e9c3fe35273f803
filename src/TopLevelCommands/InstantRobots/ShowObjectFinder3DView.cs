/*
 * Runs as a Revit external command that turns a pick in the active plan view into a 3D preview.
 * The user picks an element, and the creator then derives its category and material and a crop
 * box. It then builds the 3D view, copies the plan's graphics onto it, applies filters and makes
 * it the active view. Each stage must report success before the next one runs, and a failure at
 * any stage ends the command as Failed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Views;
using Newtonsoft.Json.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;

namespace DorbeRix.TopLevelCommands.InstantRobots
{
    // Extern Command start
    [Transaction(TransactionMode.Manual)]
    public class ShowObjectFinder3DView : IExternalCommand
    {
        /// <summary>
        /// Every failure path returns Failed without setting message. Succeeded is returned only
        /// after the new 3D view has been made active.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            DebugManager.MethStart("ShowObjectFinder3DView");
            UIDocument currentUIDocument = commandData.Application.ActiveUIDocument;
            // The as-cast gives null when the active view is not a plan, such as a section or 3D
            // view. The creator receives that null, and the check on the next lines runs before
            // anything uses the view.
            ViewPlan currentUIViewPlan = currentUIDocument.ActiveView as ViewPlan;
            var creator = new ThreeDViewCreatorUtils { PlanView = currentUIViewPlan };
            if (!creator.CheckAndInformUserViewIsNotPlanView())
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            // The tooltip is closed once the pick is over, whether it succeeded or not.
            var frmBottomRightToolTips = new FrmBottomRightToolTips("Please pick an object", null, null, 150, 15000);
            frmBottomRightToolTips.Show();
            bool successful = creator.PickElementOnScreen();
            frmBottomRightToolTips.Close();
            if (!successful)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            successful = creator.InitCategoryAndMaterial();

            if (!successful)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            // The order matters: the init steps run only after a successful pick, and the view is
            // created only after both of them report success.
            successful = creator.InitThreeDCroppedBoundingBoxAllRooms();
            if (!successful)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            successful = creator.CreateThreeDView("xx-TorbeLor-Preview-ThreeDExplorer", "xx-TorbeLor-TypeExplorer");
            if (!successful)
            {
                return Autodesk.Revit.UI.Result.Failed;
            }
            // This runs once the 3D view exists, so the halftone and filter changes made next are
            // applied on top of the copied plan settings.
            currentUIViewPlan.CopyGraphicSettingsFromOneViewToOther(creator.ThreeDView);
            creator.SetHalftoneForPickedObjectCategory(false);
            creator.ApplyFiltersToView();

            currentUIDocument.ActiveView = creator.ThreeDView;

            // The usage counter is raised only on this success path, after the view switch.
            ThisApplication.StatisticManager.UseObjectExplorerRobot++;

            return Autodesk.Revit.UI.Result.Succeeded;
        }

    }
    // Extern Command end
}
