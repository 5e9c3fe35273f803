// Stand-in for Revit (not Revit): the example host. It plays Revit's part for the add-in and no
// more: reads a document file in the Revit stand-in's JSON format, starts the add-in as Revit does
// (OnStartup, then the document-opened event and the first view activated), runs the command named
// on the command line with scripted dialog answers and picks, runs the external events queued
// meanwhile, and prints the elements created or changed. A step that needs WPF or GDI (Windows
// desktop) is reported and the host goes on with the next one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DorbeRix;

namespace RevitHost
{
    internal static class Program
    {
        private const string Usage =
            "usage: RevitHost <document.json> <CommandClassName> [--answer <TaskDialogResult>]... [--pick <element id>]...\n" +
            "       e.g. RevitHost example.json SurfaceAssistantReport";

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine(Usage);
                return 2;
            }
            var documentPath = args[0];
            var commandName = args[1];
            var answers = new List<TaskDialogResult>();
            var picks = new List<long>();
            for (var i = 2; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--answer") answers.Add(Enum.Parse<TaskDialogResult>(args[i + 1]));
                else if (args[i] == "--pick") picks.Add(long.Parse(args[i + 1]));
                else
                {
                    Console.WriteLine(Usage);
                    return 2;
                }
            }
            var app = new Application();
            var uiApp = new UIApplication(app);
            var controlled = new UIControlledApplication(app);
            // Revit makes an opened document the active one before the add-ins hear of it.
            app.DocumentOpened += (s, e) => uiApp.ActiveUIDocument = new UIDocument(e.Document);
            var changed = new SortedSet<long>();
            var deleted = new SortedSet<long>();

            var addIn = new ThisApplication();
            Step("1. Démarrage du complément (ThisApplication.OnStartup)", () =>
            {
                Console.WriteLine("  -> " + addIn.OnStartup(controlled));
                foreach (var panel in controlled.Panels)
                {
                    Console.WriteLine($"  Ruban {panel.Tab} / {panel.Name}");
                    foreach (var item in panel.GetItems()) Console.WriteLine("    " + item);
                }
                foreach (var id in new[] { ThisApplication.m_dpid, ThisApplication.m_dpSixVListid })
                {
                    if (controlled.Panes.Any(x => x.Id.Equals(id))) continue;
                    // The page could not be built here (WPF): an empty pane stands in for it, so the
                    // add-in can show and hide it as in Revit.
                    Console.WriteLine("  (page non construite ici : l'hôte enregistre un panneau vide " + id.Guid + ")");
                    controlled.RegisterDockablePane(id, "Panneau vide (WPF absent)", new EmptyPane());
                }
                foreach (var pane in controlled.Panes) Console.WriteLine("  Panneau " + pane.GetTitle());
            });
            // The scripted answers are for the dialogs from the document's opening on.
            answers.ForEach(TaskDialog.QueueAnswer);

            Document doc = null;
            Step("2. Ouverture du document " + documentPath, () =>
            {
                doc = app.OpenDocumentFile(documentPath);
                var view = doc.ActiveView ?? new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>()
                    .FirstOrDefault(x => !x.IsTemplate && x is not ViewSheet);
                if (view != null) uiApp.ActiveUIDocument.ActiveView = view;
            });
            if (doc == null) return 1;
            app.DocumentChanged += (s, e) =>
            {
                foreach (var id in e.GetAddedElementIds().Concat(e.GetModifiedElementIds())) changed.Add(id.Value);
                foreach (var id in e.GetDeletedElementIds()) deleted.Add(id.Value);
            };

            Step("3. Événements externes après l'ouverture", () => RunExternalEvents(uiApp));

            Step("4. Commande " + commandName, () =>
            {
                foreach (var id in picks) Selection.QueuePick(doc.GetElement(new ElementId(id)));
                var type = ThisApplication.RibbonCommandTypes().FirstOrDefault(x => x.Name == commandName || x.FullName == commandName)
                           ?? throw new ArgumentException("Aucune commande " + commandName + " dans le complément.");
                var button = controlled.Panels.SelectMany(x => x.GetItems()).FirstOrDefault(x => x.Name == type.FullName);
                if (button == null || !button.Enabled)
                {
                    // As in Revit, a disabled button cannot be clicked: the licence check stays in force.
                    Console.WriteLine("  le bouton est désactivé (licence refusée ou non vérifiée) : la commande n'est pas lancée");
                    return;
                }
                var command = (IExternalCommand)Activator.CreateInstance(type);
                var message = "";
                var result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                Console.WriteLine("  -> " + result + (string.IsNullOrEmpty(message) ? "" : " : " + message));
            });

            Step("5. Événements externes après la commande", () => RunExternalEvents(uiApp));

            Step("6. Éléments créés ou modifiés", () =>
            {
                foreach (var id in changed)
                {
                    var element = doc.GetElement(new ElementId(id));
                    if (element != null) Console.WriteLine("  " + Describe(element));
                }
                foreach (var id in deleted) Console.WriteLine($"  supprimé : {id}");
                if (changed.Count + deleted.Count == 0) Console.WriteLine("  aucun");
            });

            Step("7. Arrêt du complément (ThisApplication.OnShutdown)", () => Console.WriteLine("  -> " + addIn.OnShutdown(controlled)));
            return 0;
        }

        private sealed class EmptyPane : IDockablePaneProvider
        {
            public void SetupDockablePane(DockablePaneProviderData data) { }
        }

        private static void RunExternalEvents(UIApplication uiApp)
        {
            Console.WriteLine($"  {ExternalEvent.RunPending(uiApp)} événement(s) exécuté(s)");
        }

        private static string Describe(Element element)
        {
            var values = element.Parameters.Cast<Parameter>()
                .Where(x => x.HasValue)
                .Select(x => x.Definition.Name + "=" + (x.StorageType == StorageType.String ? x.AsString() : x.AsValueString()))
                .OrderBy(x => x);
            return $"{element.Id} {element.GetType().Name} \"{element.Name}\" [{element.Category?.Name}] {string.Join("; ", values)}";
        }

        private static void Step(string title, Action action)
        {
            Console.WriteLine();
            Console.WriteLine("== " + title);
            try
            {
                action();
            }
            catch (Exception e) when (NeedsWindowsDesktop(e))
            {
                Console.WriteLine("  Cette étape a besoin de WPF/GDI (bureau Windows), absent ici : " + e.GetType().Name + " " + e.Message);
            }
            catch (Exception e)
            {
                Console.WriteLine("  Échec : " + e);
            }
        }

        private static bool NeedsWindowsDesktop(Exception e)
        {
            for (var x = e; x != null; x = x.InnerException)
            {
                if ((x is FileNotFoundException || x is FileLoadException || x is TypeLoadException ||
                     x is PlatformNotSupportedException || x is DllNotFoundException) &&
                    new[] { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Windows", "System.Drawing", "System.Xaml", "gdi32", "user32" }
                        .Any(n => x.Message.Contains(n)))
                    return true;
            }
            return false;
        }
    }
}
