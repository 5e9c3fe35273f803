/*
 * Runs one six-view robot from its ribbon button. Each concrete command only picks the
 * RibbonItemsTorbeLorAssistant value for its element kind and leaves the work to the base Execute.
 * The two sheet-list commands replace Execute with a helper that builds the list and passes its
 * Result to ShowPane. ShowPane opens the list pane only when that helper succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static DorbeRixLibraries.Constants;

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.Command
{
    /// <summary>Ribbon button of a six-view robot: the picker asks for the element and builds the sheet.</summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class SixViewFamilyCommand : IExternalCommand
    {
        /// <summary>
        /// The element kind each concrete command passes on to the picker or helper; every subclass
        /// below overrides only this.
        /// </summary>
        protected abstract RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; }

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The picker's constructor does all the work, picking and sheet creation, and the
            // instance is not kept, so the command reports Succeeded whatever happened inside it.
            new SixViewFamilyPicker(ItemsTorbeLor, commandData);
            return Result.Succeeded;
        }
    }

    /// <summary>
    /// Each one-line command differs from the others only by the ItemsTorbeLor value it returns;
    /// the attribute is repeated on every class Revit loads as a command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class SixViewRoom : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Room; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewWall : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Wall; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewRoof : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Roof; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewFloor : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Floor; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewCeiling : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Ceiling; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewDoor : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Door; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewWindow : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Window; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewRailing : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Railing; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewObject : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Object; }

    [Transaction(TransactionMode.Manual)]
    public class SixViewAxonometry : SixViewFamilyCommand { protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Axonometry; }

    /// <summary>The six-view sheet list of the objects (doors, windows, furniture...): fills the list pane and shows it.</summary>
    [Transaction(TransactionMode.Manual)]
    public class SixVnSheetListCommand : SixViewFamilyCommand
    {
        /// <summary>
        /// The object list uses the same Object value as the SixViewObject robot.
        /// </summary>
        protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.Object;

        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The helper's constructor builds the table and bunch, and its Result decides in
            // ShowPane whether the pane is shown.
            return ShowPane(commandData, new SixVnSheetListTableAndBunchCreateHelper(ItemsTorbeLor, commandData).Result);
        }

        protected static Result ShowPane(ExternalCommandData commandData, Result result)
        {
            // The pane is shown only on Succeeded, and the null-conditional call skips Show when
            // GetDockablePane returns null; the helper's result is returned unchanged either way.
            if (result == Result.Succeeded) commandData.Application.GetDockablePane(ThisApplication.m_dpSixVListid)?.Show();
            return result;
        }
    }

    /// <summary>The six-view sheet list of walls, roofs, floors and ceilings, by material or type.</summary>
    [Transaction(TransactionMode.Manual)]
    public class SixVnSheetListWSRCCommand : SixVnSheetListCommand
    {
        /// <summary>
        /// Passes this value to the WSRC helper instead of Object; ShowPane is inherited unchanged.
        /// </summary>
        protected override RibbonItemsTorbeLorAssistant ItemsTorbeLor => RibbonItemsTorbeLorAssistant.BSSM_WSRCWall;

        public override Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return ShowPane(commandData, new SixVnSheetListTableAndBunchCreateHelperWSRC(ItemsTorbeLor, commandData).Result);
        }
    }
}
