using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// Asks which material of the picked wall / slab / roof / ceiling the views are about ("the
    /// whole type" = no material) and writes the choice into the settings in place.
    /// </summary>
    public class MaterialSelectionViewModel
    {
        public class MaterialChoice
        {
            public int MaterialElementIdInt { get; set; }
            public string Label { get; set; } = "";
            public string ModelName { get; set; } = "";
            public double Width { get; set; }
        }

        public SettingsModel SettingsModel { get; }
        public List<MaterialChoice> Choices { get; }

        public MaterialSelectionViewModel(Document doc, SettingsModel settingsModel, ElementId pickedElementId)
        {
            SettingsModel = settingsModel;
            var element = pickedElementId == null ? null : doc?.GetElement(pickedElementId);
            Choices = MaterialChoices(element);
            if (settingsModel == null || element == null) return;
            if (element.Category != null) settingsModel.CategoryElementId = element.Category.Id;
            // only "the whole type" to choose from: nothing to ask
            if (Choices.Count < 2) return;
            var index = Ask();
            if (index >= 0) Apply(Choices[index]);
        }

        /// <summary>
        /// "The whole type" first, then one choice per layer of the element type's compound
        /// structure (material and width), or per material of the element when it has no layers.
        /// </summary>
        public static List<MaterialChoice> MaterialChoices(Element element)
        {
            var choices = new List<MaterialChoice> { new MaterialChoice { Label = "Type entier (sans matériau)" } };
            if (element == null) return choices;
            var doc = element.Document;
            var layers = (doc.GetElement(element.GetTypeId()) as HostObjAttributes)?.GetCompoundStructure()?.GetLayers();
            var materials = layers != null && layers.Any()
                ? layers.Select(l => (id: l.MaterialId, width: l.Width))
                : element.GetMaterialIds(false).Select(id => (id, width: 0.0)).OrderByDescending(x => element.GetMaterialVolume(x.id));
            foreach (var (id, width) in materials)
            {
                if (!(doc.GetElement(id) is Material m)) continue;
                choices.Add(new MaterialChoice
                {
                    MaterialElementIdInt = (int)m.Id.Value,
                    Width = width,
                    Label = width > 0 ? $"{m.Name} ({Math.Round(width * gUtil.MillimetresInFoot)} mm)" : m.Name,
                    ModelName = m.ModelNameSecure(doc)
                });
            }
            return choices;
        }

        public void Apply(MaterialChoice choice)
        {
            SettingsModel.MaterialElementIdInt = choice.MaterialElementIdInt;
            SettingsModel.MaterialWidth = choice.Width;
            if (choice.MaterialElementIdInt != 0) SettingsModel.TypeName = choice.ModelName;
        }

        // The window lives in its own method: nothing else here needs WPF loaded.
        private int Ask()
        {
            var field = QuestionField.Choice("Matériau", Choices.Select(x => x.Label).ToList(), 0);
            var accepted = SixViewFamilySettingsOneQuestionView.Ask("Choix du matériau",
                "Les vues peuvent montrer un matériau de l'élément choisi (coupe, étiquettes, nomenclature des matériaux) ou son type entier.",
                new List<QuestionField> { field });
            return accepted ? field.SelectedIndex : -1;
        }
    }
}
