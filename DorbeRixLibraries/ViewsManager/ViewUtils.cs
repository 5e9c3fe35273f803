/*
 * Finds and manages Revit views. The lookups pick view family types and the title block placed on
 * a sheet. SetActiveView deletes every non-template view with a given name, first moving the
 * active view off it, and opens its own transaction. RenameView gives a view a free name among
 * views of the same template status and kind, and relies on the caller's transaction. Each query
 * builds its list from its own FilteredElementCollector and disposes it afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DorbeRixLibraries.ViewsManager
{
    public static partial class ViewUtils
    {
        public static List<ViewFamilyType> ViewFamilyTypes(Document doc, ViewFamily viewFamily)
        {
            using (var collector = new FilteredElementCollector(doc))
            {
                // Returns every type of that view family, or an empty list; TorbelorViewFamilyType
                // falls back on the first entry.
                return collector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                    .Where(x => x.ViewFamily == viewFamily).ToList();
            }
        }

        // le cartouche posé sur la feuille, sinon null
        public static Element TitleBlockOn(ViewSheet sheet)
        {
            if (sheet == null) return null;
            using var collector = new FilteredElementCollector(sheet.Document);
            // Title block instances belong to the sheet view they are drawn in, so OwnerViewId
            // equal to the sheet's id selects this sheet's; only the first is returned.
            return collector.OfCategory(BuiltInCategory.OST_TitleBlocks).WhereElementIsNotElementType()
                .FirstOrDefault(x => x.OwnerViewId == sheet.Id);
        }

        // le type de vue "xx-TorbeLor" de la famille, sinon le premier type de cette famille
        public static ViewFamilyType TorbelorViewFamilyType(Document doc, ViewFamily viewFamily)
        {
            // Null when the document has no type of this family at all.
            return Utils.SixViewFamilyUtility.FindViewFamilyType(doc, Utils.SixViewFamilyUtility.TorbeLorViewFamilyTypeName, viewFamily)
                   ?? ViewFamilyTypes(doc, viewFamily).FirstOrDefault();
        }

        // On efface les vues portant ce nom ; si l'une d'elles est active, on active d'abord une autre vue.
        // A appeler hors transaction (Revit ne change pas de vue active pendant une transaction).
        public static void SetActiveView(Document doc, string viewName)
        {
            List<View> views;
            using (var collector = new FilteredElementCollector(doc))
            {
                // Templates are left out, so a template with that name is neither deleted nor
                // picked as the new active view.
                views = collector.OfClass(typeof(View)).Cast<View>().Where(x => !x.IsTemplate).ToList();
            }
            List<View> oldViews = views.Where(x => x.Name == viewName).ToList();
            if (!oldViews.Any()) return;

            var uiDoc = new UIDocument(doc);
            if (uiDoc.ActiveView != null && oldViews.Any(x => x.Id == uiDoc.ActiveView.Id))
            {
                List<View> others = views.Where(x => x.Name != viewName).ToList();
                // A floor plan is preferred as the new active view, then any other non-template
                // view; with no other view, the active view is left unchanged.
                View other = others.OfType<ViewPlan>().FirstOrDefault() ?? others.FirstOrDefault();
                if (other != null) uiDoc.ActiveView = other;
            }

            using (var t = new Transaction(doc, "Delete old views"))
            {
                t.Start();
                // All matching views are deleted in one transaction, so they form a single undo
                // step.
                foreach (View oldView in oldViews) doc.Delete(oldView.Id);
                t.Commit();
            }
        }

        // Renomme la vue ; si le nom est pris par une autre vue du même genre (le sien ou celui demandé),
        // on ajoute " (2)", " (3)"...
        // S'exécute dans la transaction de l'appelant.
        public static void RenameView(View view, string name, Constants.ViewType viewType = Constants.ViewType.FloorPlan)
        {
            if (view == null || string.IsNullOrEmpty(name)) return;
            Autodesk.Revit.DB.ViewType revitViewType = RevitViewType(viewType);
            HashSet<string> takenNames;
            using (var collector = new FilteredElementCollector(view.Document))
            {
                // Names of the other views with the same template flag whose type is either the
                // view's own or the one mapped from viewType; views of other kinds may share the
                // name.
                takenNames = collector.OfClass(typeof(View)).Cast<View>()
                    .Where(x => x.Id != view.Id && x.IsTemplate == view.IsTemplate && (x.ViewType == view.ViewType || x.ViewType == revitViewType))
                    .Select(x => x.Name).ToHashSet();
            }
            string newName = name;
            // Example: for "Niveau 1" with "Niveau 1" and "Niveau 1 (2)" taken, the loop tries
            // "Niveau 1 (2)" and settles on "Niveau 1 (3)"; the suffix is always added to the
            // requested name.
            for (int i = 2; takenNames.Contains(newName); i++)
                newName = $"{name} ({i})";
            view.Name = newName;
        }

        /// <summary>
        /// Maps the library's view kind to Revit's; Sheet becomes DrawingSheet, and FloorPlan or
        /// any unlisted value gives FloorPlan.
        /// </summary>
        private static Autodesk.Revit.DB.ViewType RevitViewType(Constants.ViewType viewType)
        {
            switch (viewType)
            {
                case Constants.ViewType.CeilingPlan: return Autodesk.Revit.DB.ViewType.CeilingPlan;
                case Constants.ViewType.Elevation: return Autodesk.Revit.DB.ViewType.Elevation;
                case Constants.ViewType.Section: return Autodesk.Revit.DB.ViewType.Section;
                case Constants.ViewType.ThreeD: return Autodesk.Revit.DB.ViewType.ThreeD;
                case Constants.ViewType.Schedule: return Autodesk.Revit.DB.ViewType.Schedule;
                case Constants.ViewType.Legend: return Autodesk.Revit.DB.ViewType.Legend;
                case Constants.ViewType.Sheet: return Autodesk.Revit.DB.ViewType.DrawingSheet;
                default: return Autodesk.Revit.DB.ViewType.FloorPlan;
            }
        }
    }
}
