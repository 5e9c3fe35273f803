/*
 * Passes the list page's actions to Revit through one external event and refreshes the list after
 * each one. Run stores a single pending request in the handler and raises the event. When Revit
 * calls Execute, the request is taken and cleared, then run. Any error is shown in a dialog, and
 * afterwards the model is refilled and Refilled is raised so the page can redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;

namespace DorbeRixLibraries.ViewModels
{
    // Pilote la page liste 6V : la remplit et passe ses boutons au document par un événement externe
    // (la page est non modale, Revit n'accepte les modifications que dans son contexte).
    public class SixVnSheetListTableAndBunchCreateViewModel
    {
        private readonly ExternalEvent externalEvent;
        private readonly ListRequestHandler handler = new ListRequestHandler();

        public SixVnSheetListTableAndBunchCreateViewModel(SixVnSheetListTableAndBunchCreateModel model)
        {
            // A missing model or document stops here with the same exception that Run swallows
            // silently.
            if (model?.Document == null) throw new TerminateBunchCreationException();
            Model = model;
            // The model is filled before the page is bound, so the page sees rows on its first
            // binding.
            Model.Refill();
            externalEvent = ExternalEvent.Create(handler);
            Model.ListPage?.Bind(this);
        }

        public SixVnSheetListTableAndBunchCreateModel Model { get; }
        public event Action Refilled;

        private void Run(Action action)
        {
            // A second Run before Revit executes the event replaces this request instead of
            // queueing it.
            handler.Request = () =>
            {
                try
                {
                    action();
                }
                catch (TerminateBunchCreationException)
                {
                }
                catch (Exception ex)
                {
                    TaskDialog.Show("TorbeLor", ex.Message);
                }
                // The list is refilled after a success, a silent stop or a shown error alike.
                Model.Refill();
                Refilled?.Invoke();
            };
            externalEvent.Raise();
        }

        public void CreateCheckedSheets(bool showUi)
        {
            // The ids are copied now, so rows ticked after the click do not join this run.
            var ids = Model.New6VnSheetDataModel.Rows.Where(x => x.IsChecked).Select(x => x.ElementId).ToList();
            // Revit's thread is busy until the series ends: it stops when the user aborts one sheet's progress window
            var aborts = AbortHandler.AbortCount;
            // The stop test compares against the count taken here. For example, with 3 at the
            // click, one abort makes it 4 and the test turns true.
            Run(() => Model.CreateSheets(ids, showUi, () => AbortHandler.AbortCount != aborts));
        }

        public void RefreshSheets(IEnumerable<ElementId> sheetIds)
        {
            var ids = sheetIds.ToList();
            Run(() => ids.ForEach(id => Model.RefreshOneSixVSheetAction?.Invoke(id)));
        }

        public void OpenTypeExplorer(ElementId id) => Run(() =>
        {
            if (Model.Document.GetElement(id) is Material material)
                Model.OpenMaterialTypeExplorerAction?.Invoke(material, material.LargestElementByItemsTorbelor(Model.ItemsTorbeLor)?.Category);
            else
                Model.OpenTypeExplorerAction?.Invoke(id);
        });

        private class ListRequestHandler : IExternalEventHandler
        {
            public Action Request { get; set; }
            public void Execute(UIApplication app)
            {
                // Taking and clearing the request before invoking it means a raise with no new
                // request does nothing.
                var request = Request;
                Request = null;
                request?.Invoke();
            }

            public string GetName() => "SixVnSheetListRequest";
        }
    }
}
