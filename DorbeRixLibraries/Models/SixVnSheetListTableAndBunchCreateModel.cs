/*
 * Backs a list page of sheets tied to model elements. Existing6VnSheetDataModel lists the sheets
 * of the current robot item, and New6VnSheetDataModel lists the elements, types or materials that
 * still lack one. CreateSheets makes sheets in bulk through CreateOneSixVSheetAction, which the
 * caller sets, and finds out what was made by comparing sheet IDs before and after. Refill must
 * fill the existing list first, because the new list leaves out whatever the existing rows already
 * cover.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Models
{
    // Ce que la page liste 6V affiche et les actions qu'elle déclenche ; le travail sur le document
    // se fait ici, sans fenêtre.
    public class SixVnSheetListTableAndBunchCreateModel
    {
        public RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
        public Document Document { get; set; }
        public Existing6VnSheetDataModel Existing6VnSheetDataModel { get; set; }
        public New6VnSheetDataModel New6VnSheetDataModel { get; set; }
        public Action<ElementId, bool> CreateOneSixVSheetAction { get; set; }
        public Action<ElementId> RefreshOneSixVSheetAction { get; set; }
        public Action<ElementId> OpenTypeExplorerAction { get; set; }
        public Action<Material, Category> OpenMaterialTypeExplorerAction { get; set; }
        public Action<Document, List<ElementId>> RefreshJustCreatedVSheetsAction { get; set; }
        public SixVnSheetListTableAndBunchCreateView ListPage { get; set; }

        public void Refill()
        {
            Existing6VnSheetDataModel.Fill(Document, ItemsTorbeLor);
            New6VnSheetDataModel.Fill(Document, ItemsTorbeLor, Existing6VnSheetDataModel);
        }

        // Crée une feuille par élément ; cancelRequested() arrête la série. Rend les feuilles créées.
        public List<ElementId> CreateSheets(IEnumerable<ElementId> elementIds, bool showUi, Func<bool> cancelRequested)
        {
            // Snapshot of every sheet ID. Created sheets are found afterwards as the difference,
            // so every sheet the action makes for an element is counted.
            var before = Existing6VnSheetDataModel.AllSheetIds(Document);
            var created = new List<ElementId>();
            try
            {
                foreach (var elementId in elementIds.ToList())
                {
                    // Checked before each element, so a cancel stops before the next creation. The
                    // exception leaves the loop and reaches the caller after the finally block has
                    // run.
                    if (cancelRequested?.Invoke() == true) throw new TerminateBunchCreationException();
                    CreateOneSixVSheetAction?.Invoke(elementId, showUi);
                }
            }
            finally
            {
                // Runs on success, cancel or failure, so sheets made before a stop are still
                // refreshed and the lists are rebuilt. Example: 10 sheets before and 13 after give
                // the 3 new IDs.
                created = Existing6VnSheetDataModel.AllSheetIds(Document).Except(before).ToList();
                if (created.Any()) RefreshJustCreatedVSheetsAction?.Invoke(Document, created);
                Refill();
            }
            return created;
        }
    }

    public class TerminateBunchCreationException : Exception
    {
        public TerminateBunchCreationException() : base("Création en série interrompue") { }
    }

    public class Existing6VnSheetRow
    {
        public ElementId SheetId { get; set; }
        public string SheetNumber { get; set; }
        public string SheetName { get; set; }
        public ElementId ElementId { get; set; }
        public string ElementName { get; set; }
    }

    // Les feuilles 6V existantes du robot (les quatre robots WSRC forment une seule liste).
    public class Existing6VnSheetDataModel
    {
        public List<Existing6VnSheetRow> Rows { get; } = new List<Existing6VnSheetRow>();

        /// <summary>
        /// None never matches. Otherwise two items match when they are equal or when both are WSRC
        /// items, so a WSRC list shows the sheets of all WSRC items.
        /// </summary>
        public static bool SameList(RibbonItemsTorbeLorAssistant listItem, RibbonItemsTorbeLorAssistant sheetItem) =>
            sheetItem != RibbonItemsTorbeLorAssistant.None &&
            (listItem == sheetItem || SixViewFamilyUtility.IsWSRCcategory(listItem) && SixViewFamilyUtility.IsWSRCcategory(sheetItem));

        public static List<ElementId> AllSheetIds(Document doc)
        {
            using (var collector = new FilteredElementCollector(doc))
                return collector.OfClass(typeof(ViewSheet)).Select(x => x.Id).ToList();
        }

        public void Fill(Document doc, RibbonItemsTorbeLorAssistant item)
        {
            Rows.Clear();
            List<ViewSheet> sheets;
            using (var collector = new FilteredElementCollector(doc))
                sheets = collector.OfClass(typeof(ViewSheet)).Cast<ViewSheet>().ToList();
            foreach (var sheet in sheets)
            {
                var sheetItem = sheet.ItemTorbeLor();
                if (!SameList(item, sheetItem)) continue;
                // The element code comes from the sheet's ElementId_ItemCode parameter (empty when
                // absent) and is resolved against the sheet's own item. An unresolved element
                // still gives a row, with null ElementId and ElementName, and DoneKeys ignores
                // that row.
                var element = SPManager.GetStrValue(sheet.Id, SPManager.SharedParameterNames.ElementId_ItemCode, doc, string.Empty)
                    .GetElementByTorbelorIdSpValue(doc, sheetItem);
                Rows.Add(new Existing6VnSheetRow
                {
                    SheetId = sheet.Id, SheetNumber = sheet.SheetNumber, SheetName = sheet.Name,
                    ElementId = element?.Id, ElementName = element?.Name
                });
            }
        }
    }

    public class New6VnSheetRow
    {
        public ElementId ElementId { get; set; }
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public bool IsChecked { get; set; }
    }

    // Candidats sans feuille : un élément par type (une ligne par pièce pour les pièces).
    public class New6VnSheetDataModel
    {
        public List<New6VnSheetRow> Rows { get; } = new List<New6VnSheetRow>();

        public virtual void Fill(Document doc, RibbonItemsTorbeLorAssistant item, Existing6VnSheetDataModel existing)
        {
            Rows.Clear();
            var done = DoneKeys(doc, existing);
            foreach (var element in Instances(doc, item))
            {
                // Rooms are keyed by their own ID and other elements by their type ID, so only the
                // first instance of each type gets a row. Example: three walls of type T, none on
                // a sheet, give one row; if one of them already has a sheet, T is already in done
                // and no row is added.
                var key = item == RibbonItemsTorbeLorAssistant.Room ? element.Id : element.GetTypeId();
                if (!done.Add(key)) continue;
                Rows.Add(new New6VnSheetRow { ElementId = element.Id, Name = RowName(doc, element), CategoryName = element.Category?.Name });
            }
        }

        // Éléments et types qui ont déjà leur feuille (plus les matériaux pour la liste WSRC).
        protected static HashSet<ElementId> DoneKeys(Document doc, Existing6VnSheetDataModel existing)
        {
            var done = new HashSet<ElementId>();
            foreach (var row in existing.Rows.Where(x => x.ElementId != null))
            {
                // Both the element and its type are marked, so neither the element itself nor
                // another instance of its type comes back as a candidate. A material adds only its
                // own ID.
                done.Add(row.ElementId);
                var element = doc.GetElement(row.ElementId);
                if (!(element is Material) && element?.GetTypeId() != ElementId.InvalidElementId) done.Add(element.GetTypeId());
            }
            return done;
        }

        protected static List<Element> Instances(Document doc, RibbonItemsTorbeLorAssistant item)
        {
            // Category IDs are compared as integers. The collector excludes element types, and the
            // is View test drops views.
            var categories = ElementExtensions.CategoriesOfItem(item).Select(x => (int)x).ToList();
            using (var collector = new FilteredElementCollector(doc))
                return collector.WhereElementIsNotElementType()
                    .Where(x => x.Category != null && categories.Contains(x.Category.Id.IntegerValue()) && !(x is View))
                    .ToList();
        }

        protected static string RowName(Document doc, Element element)
        {
            var type = element.Id.TypeSecure(doc);
            // Example: an element named E whose type lookup gives T shows as "T (E)"; with no type
            // found it shows as E.
            return type == null ? element.Name : $"{type.Name} ({element.Name})";
        }
    }

    // Liste WSRC : les matériaux des murs, sols, toits et plafonds, puis leurs types.
    public class New6VnSheetDataModelWSRC : New6VnSheetDataModel
    {
        public override void Fill(Document doc, RibbonItemsTorbeLorAssistant item, Existing6VnSheetDataModel existing)
        {
            Rows.Clear();
            var done = DoneKeys(doc, existing);
            // Always collects the instances of BSSM_WSRCWall, whatever item is passed in, and uses
            // them for both passes below.
            var instances = Instances(doc, RibbonItemsTorbeLorAssistant.BSSM_WSRCWall);
            // Non-paint material IDs of all instances, each taken once. done.Add skips materials
            // that already have a sheet, and the is Material test drops IDs that are not
            // materials.
            foreach (var materialId in instances.SelectMany(x => x.GetMaterialIds(false)).Distinct().ToList())
            {
                if (!done.Add(materialId) || !(doc.GetElement(materialId) is Material material)) continue;
                Rows.Add(new New6VnSheetRow { ElementId = material.Id, Name = material.ModelNameSecure(doc), CategoryName = material.Category?.Name ?? "Matériaux" });
            }
            // Materials come before types. A type that already has a sheet, or was already listed
            // for an earlier instance, is skipped.
            foreach (var element in instances)
            {
                if (!done.Add(element.GetTypeId())) continue;
                Rows.Add(new New6VnSheetRow { ElementId = element.Id, Name = RowName(doc, element), CategoryName = element.Category?.Name });
            }
        }
    }
}
