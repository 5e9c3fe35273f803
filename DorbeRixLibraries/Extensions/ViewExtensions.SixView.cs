using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Extensions
{
    public static partial class ViewExtensions
    {
        // Le robot 6V qui a créé la feuille (paramètre partagé ItemTorbeLor de la feuille), sinon None.
        public static RibbonItemsTorbeLorAssistant ItemTorbeLor(this ViewSheet sheet)
        {
            if (sheet == null) return RibbonItemsTorbeLorAssistant.None;
            var value = SPManager.GetStrValue(sheet.Id, SPManager.SharedParameterNames.ItemTorbeLor, sheet.Document, string.Empty);
            if (string.IsNullOrEmpty(value) || char.IsDigit(value[0])) return RibbonItemsTorbeLorAssistant.None;
            return Enum.TryParse(value, out RibbonItemsTorbeLorAssistant item) ? item : RibbonItemsTorbeLorAssistant.None;
        }

        // Les vues posées sur la feuille : celles de ses fenêtres, puis ses nomenclatures.
        public static List<View> PlacedViews(this ViewSheet sheet)
        {
            var doc = sheet.Document;
            var ids = sheet.GetAllPlacedViews().ToList();
            using (var collector = new FilteredElementCollector(doc))
            {
                ids.AddRange(collector.OfClass(typeof(ScheduleSheetInstance)).Cast<ScheduleSheetInstance>()
                    .Where(x => x.OwnerViewId == sheet.Id).Select(x => x.ScheduleId));
            }
            return ids.Select(doc.GetElement).OfType<View>().ToList();
        }

        // Le plan posé sur la feuille dont l'échelle est la plus petite.
        public static ViewPlan GetViewPlanWithLowestScale(this ViewSheet sheet)
        {
            var doc = sheet?.Document;
            if (doc == null) return null;
            using (var collector = new FilteredElementCollector(doc))
            {
                return collector.OfClass(typeof(Viewport)).Cast<Viewport>()
                    .Where(x => x.SheetId == sheet.Id)
                    .Select(x => doc.GetElement(x.ViewId)).OfType<ViewPlan>()
                    .OrderBy(x => x.Scale).FirstOrDefault();
            }
        }

        // Rend la vue active ; hors transaction seulement (Revit refuse pendant une transaction).
        public static void SetAsCurrent(this View view)
        {
            if (view == null || !view.IsValidObject || view.Document.IsModifiable) return;
            new UIDocument(view.Document).ActiveView = view;
        }

        // Ferme la vue si elle est ouverte, jamais la dernière vue ouverte ; sans erreur.
        public static void CloseSecure(this View view)
        {
            if (view == null || !view.IsValidObject) return;
            try
            {
                var openViews = new UIDocument(view.Document).GetOpenUIViews();
                if (openViews.Count <= 1) return;
                openViews.FirstOrDefault(x => x.ViewId == view.Id)?.Close();
            }
            catch (Exception ex)
            {
                DebugManager.VarValue("CloseSecure", ex.Message);
            }
        }
    }
}
