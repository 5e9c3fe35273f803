/*
 * Hides unneeded sections in the active document by calling HideSections with true inside a single
 * transaction, and always reports success.
 */
#region Namespaces
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;

#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    [Transaction(TransactionMode.Manual)]
    public class SixViewHideOneNotNeededSections : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            var doc = commandData.Application.ActiveUIDocument.Document;

            // The transaction is opened here because the command runs in Manual mode, and
            // HideSections is called inside it.
            using (var t = new Transaction(doc))
            {
                t.Start("tHideSomeSections");
                SixViewFamilyViewCreator.HideSections(doc, true);
                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
