using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.Views;
using DorbeRixLibraries.ViewsManager;
using static DorbeRixLibraries.Constants;
using ViewType = Autodesk.Revit.DB.ViewType;

namespace DorbeRixLibraries.Utils
{
    /// <summary>
    /// Settings of a robot and the reference types (view templates, view family types, tag types)
    /// that its settings name, copied on demand from the example model shipped with the add-in.
    /// </summary>
    public class SixViewFamilyUtility
    {
        public const string TorbeLorViewFamilyTypeName = "xx-TorbeLor";
        public const string ExampleModelFileName = "ExampleModel";
        private static readonly string[] ExampleModelExtensions = { ".rvt", ".json" };
        private static readonly ViewFamily[] TorbeLorViewFamilies =
        {
            ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.Elevation, ViewFamily.Section, ViewFamily.ThreeDimensional
        };

        public Document CurrentDocument { get; set; }
        public RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
        public SettingsModel SettingsModel { get; set; }
        public AbortHandler AbortHandler { get; set; }

        public SixViewFamilyUtility()
        {
        }

        public SixViewFamilyUtility(Document doc, RibbonItemsTorbeLorAssistant itemsTorbeLor, bool refreshAllNeededTypes)
        {
            CurrentDocument = doc;
            ItemsTorbeLor = itemsTorbeLor;
            SettingsModel = GetSettingsModel(doc, itemsTorbeLor, false, refreshAllNeededTypes);
        }

        /// <summary>
        /// The stored settings of the item. On first use the defaults are stored, after the types
        /// they name were copied from the example model (progress and abort through AbortHandler).
        /// Null when the document is not valid or the user aborted.
        /// </summary>
        public SettingsModel GetSettingsModel(Document doc, RibbonItemsTorbeLorAssistant itemsTorbeLor,
            bool resetToDefaults = false, bool refreshAllNeededTypes = false)
        {
            if (doc == null || !doc.IsValidObject) return null;
            try
            {
                var stored = resetToDefaults ? null : SettingsModel.FromExtensibleStorage(itemsTorbeLor, doc);
                var settings = stored ?? SettingsModel.Defaults(itemsTorbeLor);
                if (stored != null && !refreshAllNeededTypes) return settings;
                EnsureNeededTypesExist(doc, settings, refreshAllNeededTypes);
                SettingsModel.SaveToExtensibleStorage(settings, itemsTorbeLor, doc, false);
                return settings;
            }
            catch (TerminateLongProcessException)
            {
                return null;
            }
        }

        /// <summary>Copies from the example model each template, view type and tag type that the settings name and the document lacks.</summary>
        public void EnsureNeededTypesExist(Document doc, SettingsModel settings, bool refreshAnyWay)
        {
            Document exampleDoc = null;
            Document Example() => exampleDoc ??= ExampleDoc(doc);

            var templates = new[]
            {
                settings.FloorPlanTemplatesItem, settings.CeilingPlanTemplatesItem, settings.ElevationTemplatesItem,
                settings.SectionTemplatesItem, settings.ThreeDeeViewTemplatesItem, settings.MarkingPlanTemplatesItem,
                settings.LocalisationPlanTemplateCoBsItem, settings.InstanceScheduleTemplatesItem, settings.MaterialScheduleTemplatesItem
            }.Where(x => !string.IsNullOrEmpty(x)).Distinct();
            foreach (var name in templates)
            {
                if (!refreshAnyWay && FindViewTemplate(doc, null, name) != null) continue;
                Progress(name);
                var template = FindViewTemplate(Example(), null, name);
                if (template != null) RefreshViewTemplate(doc, exampleDoc, template.ViewType, name);
            }
            // The floor plan type serves every robot; the others (same order) only the robots whose settings name a template for those views.
            var familyTemplates = new[] { "", settings.CeilingPlanTemplatesItem, settings.ElevationTemplatesItem, settings.SectionTemplatesItem, settings.ThreeDeeViewTemplatesItem };
            foreach (var family in TorbeLorViewFamilies.Where((x, i) => i == 0 || !string.IsNullOrEmpty(familyTemplates[i])))
            {
                var typeName = string.IsNullOrEmpty(settings.ViewFamilyTypeItem) ? TorbeLorViewFamilyTypeName : settings.ViewFamilyTypeItem;
                if (!refreshAnyWay && FindViewFamilyType(doc, typeName, family) != null) continue;
                Progress(typeName);
                RefreshViewFamilyTypesSelectedItem(doc, Example(), typeName, string.Empty, family);
            }
            var tags = new List<(int, string)>
            {
                (settings.TagElementIdInt, settings.DescriptionTagsItem),
                ((int)BuiltInCategory.OST_MaterialTags, settings.MaterialTagsItem),
                ((int)BuiltInCategory.OST_MaterialTags, settings.MaterialMiddleTagsItem),
                ((int)BuiltInCategory.OST_MaterialTags, settings.MaterialShortTagsItem),
                ((int)BuiltInCategory.OST_TitleBlocks, settings.TitleBlockItem)
            };
            foreach (var (categoryId, name) in tags.Where(x => !string.IsNullOrEmpty(x.Item2)).Distinct())
            {
                if (!refreshAnyWay && FindFamilySymbol(doc, categoryId, name) != null) continue;
                Progress(name);
                RefreshTagTypes(doc, Example(), categoryId, name);
            }
        }

        private void Progress(string name)
        {
            AbortHandler?.RefreshBlueViewWithNewData(ViewSixVType.None, name, ViewSixVType.None);
            AbortHandler?.CheckIfMayContinue();
        }

        public static bool IsWSRCcategory(RibbonItemsTorbeLorAssistant itemsTorbeLor)
        {
            return SettingsModel.WsrcCategory(itemsTorbeLor) != BuiltInCategory.INVALID;
        }

        /// <summary>
        /// Shows the robot's help text unless the user turned it off or a bulk run is going on;
        /// returns the settings with the user's "show again" choice.
        /// </summary>
        public static SettingsModel ShowUiHelpText(SettingsModel settingsModel, Document doc)
        {
            if (settingsModel == null) return null;
            if (!settingsModel.ShowHelpTextChB || settingsModel.IsBulkCreationProcess || string.IsNullOrEmpty(settingsModel.HelpText))
                return settingsModel;
            var showAgain = AskShowHelpTextAgain(settingsModel.SixViewSettingsType, settingsModel.HelpText);
            if (showAgain) return settingsModel;
            settingsModel.ShowHelpTextChB = false;
            // kept at once: some robots read their settings again from the document after this
            if (doc != null && doc.IsValidObject)
                SettingsModel.SaveToExtensibleStorage(settingsModel, settingsModel.SixViewSettingsType, doc, false);
            return settingsModel;
        }

        // The window lives in its own method: nothing else here needs WPF loaded.
        private static bool AskShowHelpTextAgain(RibbonItemsTorbeLorAssistant item, string helpText)
        {
            var showAgain = QuestionField.Check("Afficher cette aide la prochaine fois", true);
            var title = RibbonItemsNameFr.TryGetValue(item, out var fr) ? $"Aide - {fr}" : "Aide";
            SixViewFamilySettingsOneQuestionView.Ask(title, helpText, new List<QuestionField> { showAgain });
            return showAgain.BoolValue;
        }

        /// <summary>Id of the view template of that view type and name, or null.</summary>
        public static ElementId ViewTemplateId(Document doc, ViewType viewType, string templateName)
        {
            return FindViewTemplate(doc, viewType, templateName)?.Id;
        }

        internal static View FindViewTemplate(Document doc, ViewType? viewType, string templateName)
        {
            if (doc == null || string.IsNullOrEmpty(templateName)) return null;
            using var collector = new FilteredElementCollector(doc);
            return collector.WhereElementIsNotElementType().OfType<View>()
                .FirstOrDefault(v => v.IsTemplate && v.Name == templateName && (viewType == null || v.ViewType == viewType));
        }

        public static ViewFamilyType FindViewFamilyType(Document doc, string typeName, ViewFamily viewFamily)
        {
            return doc == null ? null : ViewUtils.ViewFamilyTypes(doc, viewFamily).FirstOrDefault(t => t.Name == typeName);
        }

        /// <summary>The family symbol (tag, title block) of that name, in that category unless categoryId is 0; or null.</summary>
        public static FamilySymbol FindFamilySymbol(Document doc, int categoryId, string name)
        {
            if (doc == null || string.IsNullOrEmpty(name)) return null;
            using var collector = new FilteredElementCollector(doc);
            return collector.OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>()
                .FirstOrDefault(s => s.Name == name && (categoryId == 0 || s.Category?.Id.Value == categoryId));
        }

        /// <summary>
        /// The example model that ships beside the add-in, opened once and reused while it stays
        /// open; null when the file is missing.
        /// </summary>
        public static Document ExampleDoc(Document doc)
        {
            if (doc == null) return null;
            var folder = Path.GetDirectoryName(typeof(SixViewFamilyUtility).Assembly.Location) ?? "";
            var path = ExampleModelExtensions.Select(x => Path.Combine(folder, ExampleModelFileName + x)).FirstOrDefault(File.Exists);
            if (path == null) return null;
            var opened = doc.Application.Documents.Cast<Document>()
                .FirstOrDefault(d => d.IsValidObject && string.Equals(d.PathName, path, StringComparison.OrdinalIgnoreCase));
            return opened ?? doc.Application.OpenDocumentFile(path);
        }

        /// <summary>Copies the view template from the example model, replacing the one of that name in the document.</summary>
        public void RefreshViewTemplate(Document doc, Document exampleDoc, ViewType viewType, string templateName)
        {
            var source = FindViewTemplate(exampleDoc, viewType, templateName);
            if (doc == null || source == null) return;
            RunInTransaction(doc, "tRefreshViewTemplate", () =>
            {
                var old = FindViewTemplate(doc, viewType, templateName);
                var users = old == null
                    ? new List<View>()
                    : new FilteredElementCollector(doc).WhereElementIsNotElementType().OfType<View>()
                        .Where(v => v.ViewTemplateId == old.Id).ToList();
                var typesUsing = old == null
                    ? new List<ViewFamilyType>()
                    : new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
                        .Where(t => t.DefaultTemplateId == old.Id).ToList();
                if (old != null) doc.Delete(old.Id);
                var copiedId = CopyFromExample(exampleDoc, source.Id, doc);
                users.ForEach(v => v.ViewTemplateId = copiedId);
                typesUsing.ForEach(t => t.DefaultTemplateId = copiedId);
            });
        }

        /// <summary>
        /// Copies the view family type of that name and family from the example model, replacing
        /// the document's one; a template name, when given, is copied as well.
        /// </summary>
        public void RefreshViewFamilyTypesSelectedItem(Document doc, Document exampleDoc, string typeName, string viewTemplateName,
            ViewFamily viewFamily)
        {
            var source = FindViewFamilyType(exampleDoc, typeName, viewFamily);
            if (doc == null || source == null) return;
            ReloadType(doc, exampleDoc, source.Id, FindViewFamilyType(doc, typeName, viewFamily));
            if (string.IsNullOrEmpty(viewTemplateName)) return;
            var template = FindViewTemplate(exampleDoc, null, viewTemplateName);
            if (template != null) RefreshViewTemplate(doc, exampleDoc, template.ViewType, viewTemplateName);
        }

        /// <summary>Copies the tag type (family symbol) of that category and name from the example model, replacing the document's one.</summary>
        public void RefreshTagTypes(Document doc, Document exampleDoc, int categoryId, string tagTypeName)
        {
            var source = FindFamilySymbol(exampleDoc, categoryId, tagTypeName);
            if (doc == null || source == null) return;
            ReloadType(doc, exampleDoc, source.Id, FindFamilySymbol(doc, categoryId, tagTypeName));
        }

        /// <summary>Copies the type from the example model; the document's old one, renamed aside first, hands its elements to the copy and goes.</summary>
        private static void ReloadType(Document doc, Document exampleDoc, ElementId sourceId, Element old)
        {
            RunInTransaction(doc, "tReloadType", () =>
            {
                if (old != null) old.Name += " (ancien)";
                var copiedId = CopyFromExample(exampleDoc, sourceId, doc);
                if (old == null) return;
                new FilteredElementCollector(doc).WhereElementIsNotElementType().Where(x => x.GetTypeId() == old.Id).ToList()
                    .ForEach(x => x.ChangeTypeId(copiedId));
                doc.Delete(old.Id);
            });
        }

        private static ElementId CopyFromExample(Document exampleDoc, ElementId sourceId, Document doc)
        {
            var options = new CopyPasteOptions();
            options.SetDuplicateTypeNamesHandler(new UseDestinationTypesHandler());
            return ElementTransformUtils.CopyElements(exampleDoc, new List<ElementId> { sourceId }, doc, Transform.Identity, options)
                .FirstOrDefault();
        }

        private class UseDestinationTypesHandler : IDuplicateTypeNamesHandler
        {
            public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args) => DuplicateTypeAction.UseDestinationTypes;
        }

        /// <summary>Runs the change in a transaction of its own, or in the one already open.</summary>
        internal static void RunInTransaction(Document doc, string name, Action action)
        {
            if (doc.IsModifiable)
            {
                action();
                return;
            }
            using var t = new Transaction(doc, name);
            t.Start();
            action();
            t.Commit();
        }
    }
}
