/*
 * WSRC variant of the sheet list helper. It sets up the same page with the WSRC new-sheet data
 * model and with HideSectionsWithAbortingUi as the action run on sheets just created. Sheet
 * creation uses the ribbon item of the row element's own category, and refresh uses the WSRC
 * creator.
 */
#region Namespaces

using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
#endregion

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
    public class SixVnSheetListTableAndBunchCreateHelperWSRC : SixVnSheetListTableAndBunchCreateHelper
    {
        #region Constructors

        /// <summary>
        /// Adds nothing; all work happens in the base constructor, which calls the overridden
        /// MainMethod.
        /// </summary>
        public SixVnSheetListTableAndBunchCreateHelperWSRC(RibbonItemsTorbeLorAssistant torbelorItem, ExternalCommandData commandData)
            : base(torbelorItem, commandData)
        {
        }

        /// <summary>
        /// Runs from the base constructor, so it can rely only on properties the base constructor
        /// set: Document and TorbeLorAssistant.
        /// </summary>
        protected override void MainMethod()
        {
            SixVnSheetListTableAndBunchCreateModel sixVnSheetListTableAndBunchCreateModel = new()
            {
                ItemsTorbeLor = TorbeLorAssistant,
                Document = Document,
                Existing6VnSheetDataModel = new Existing6VnSheetDataModel(),
                New6VnSheetDataModel = new New6VnSheetDataModelWSRC(),
                CreateOneSixVSheetAction = CreateOneSixVSheet,
                RefreshOneSixVSheetAction = RefreshOneSixVSheet,
                OpenTypeExplorerAction = OpenTypeExplorer,
                OpenMaterialTypeExplorerAction = OpenMaterialTypeExplorer,
                RefreshJustCreatedVSheetsAction = SixViewFamilyViewCreator.HideSectionsWithAbortingUi,
                ListPage = ThisApplication.SixVnSheetListTableAndBunchCreateViewInst,
            };
            new SixVnSheetListTableAndBunchCreateViewModel(sixVnSheetListTableAndBunchCreateModel);
        }

        #endregion


        #region Standard Methods

        /// <summary>
        /// As the base, with the item of the row element's own category (for a material, of the
        /// largest element holding it), so the sheet is named and stored as through its own button.
        /// </summary>
        public override void CreateOneSixVSheet(ElementId elementId, bool showUi)
        {
            new SixViewFamilyPicker(ItemOfRow(Document, elementId, TorbeLorAssistant), Document, elementId, showUi);
        }

        /// <summary>
        /// Maps a row element to Wall, Roof, Floor or Ceiling by its built-in category. A material
        /// is replaced by its largest element for the list item. A missing element or category
        /// gives INVALID, and when no item's categories contain the category, the list item is
        /// returned. If a category belongs to two items, the first in array order wins.
        /// </summary>
        internal static RibbonItemsTorbeLorAssistant ItemOfRow(Document doc, ElementId elementId, RibbonItemsTorbeLorAssistant listItem)
        {
            var element = doc.GetElement(elementId);
            // If a material has no largest element, ?? falls back to the material itself and its
            // category is used; a non-material element is used as it is.
            var category = ((element as Material)?.LargestElementByItemsTorbelor(listItem) ?? element)?.Category?.BuiltInCategory ?? BuiltInCategory.INVALID;
            return new[] { RibbonItemsTorbeLorAssistant.Wall, RibbonItemsTorbeLorAssistant.Roof, RibbonItemsTorbeLorAssistant.Floor, RibbonItemsTorbeLorAssistant.Ceiling }
                .Where(x => ElementExtensions.CategoriesOfItem(x).Contains(category)).DefaultIfEmpty(listItem).First();
        }

        public override void RefreshOneSixVSheet(ElementId elementId)
        {
            // Refresh uses the WSRC creator whatever the row's category.
            SixViewFamilyViewCreator.RefreshSixVSheet(elementId, Document, new SixViewFamilyViewCreatorWSRC());
        }

        #endregion
    }
}
