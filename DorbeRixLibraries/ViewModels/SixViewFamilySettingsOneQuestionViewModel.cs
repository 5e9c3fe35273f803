/*
 * Builds the fields of one settings question chosen by QuestionType, can show them in the question
 * window, and copies accepted answers back into the shared SettingsModel. The constructor does all
 * of it in order: for the two naming questions it first loads the prefix history from the document
 * (or starts an empty one without a valid document), then builds the fields from the current
 * settings, asks, applies, and finally hands the sheet prefixes and level short name to the
 * history. BuildFields and ApplyAnswers must list the same fields in the same order, because
 * answers are read back by position.
 */
using System.Collections.Generic;
using System.Globalization;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;
using static DorbeRixLibraries.Constants;
using QuestionType = DorbeRixLibraries.Views.SixViewFamilySettingsOneQuestionView.QuestionType;

namespace DorbeRixLibraries.ViewModels
{
    /// <summary>
    /// One question of a robot (views to create, naming, draftsman checks, sheet...). With showUi
    /// the window asks it and the answers go into SettingsModel; without it the settings stay as
    /// they are. The naming questions also record the prefixes in MoreNamingPrefixesModel.
    /// </summary>
    public class SixViewFamilySettingsOneQuestionViewModel
    {
        public SettingsModel SettingsModel { get; }
        public QuestionType QuestionType { get; }
        public RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; }
        public List<QuestionField> Fields { get; }

        public SixViewFamilySettingsOneQuestionViewModel(SettingsModel settingsModel, QuestionType questionType,
            RibbonItemsTorbeLorAssistant itemsTorbeLor, bool showUi, Document doc = null)
        {
            SettingsModel = settingsModel;
            QuestionType = questionType;
            ItemsTorbeLor = itemsTorbeLor;
            // Without settings nothing is built: Fields stays null and no window appears.
            if (settingsModel == null) return;
            var isNaming = questionType == QuestionType.LevelNamePrefix || questionType == QuestionType.MoreNamingInfos;
            if (isNaming)
                settingsModel.MoreNamingPrefixesModel = doc != null && doc.IsValidObject
                    ? MoreNamingPrefixesModel.ReadFromExtensibleStorage(doc)
                    : new MoreNamingPrefixesModel();
            // Fields are built only after the prefix history is loaded, because the naming text
            // fields take its prefix lists as suggestions.
            Fields = BuildFields();
            if (showUi && Ask()) ApplyAnswers();
            // This runs whether or not the window was shown or accepted, so the current values are
            // recorded even when nothing was asked.
            if (isNaming)
                settingsModel.MoreNamingPrefixesModel.Remember(settingsModel.DefaultPreNameTxB, settingsModel.DefaultPreNumberTxB,
                    settingsModel.LevelShortNameValue);
        }

        public string Title
        {
            get
            {
                // Any question type not listed here gets the surface-dimensions title, matching
                // the default branches of BuildFields and ApplyAnswers.
                switch (QuestionType)
                {
                    case QuestionType.UiExample: return "Vues à créer";
                    case QuestionType.LevelNamePrefix: return "Nommage des vues et de la feuille";
                    case QuestionType.DraftsmanControl: return "Contrôle dessinateur";
                    case QuestionType.SheetsEnabledChB: return "Feuille";
                    case QuestionType.MoreNamingInfos: return "Préfixes de la feuille";
                    default: return "Cotes de surface";
                }
            }
        }

        public List<QuestionField> BuildFields()
        {
            var s = SettingsModel;
            // When no history was loaded, the naming fields get the empty prefix lists of a new
            // model.
            var prefixes = s.MoreNamingPrefixesModel ?? new MoreNamingPrefixesModel();
            switch (QuestionType)
            {
                case QuestionType.UiExample:
                    return new List<QuestionField>
                    {
                        QuestionField.Check("Plan d'étage", s.FloorPlanEnabledChB),
                        QuestionField.Check("Plan de plafond", s.CeilingPlanEnabledChB),
                        QuestionField.Check("Élévations", s.ElevationEnabledChB),
                        QuestionField.Check("Coupes", s.SectionEnabledChB),
                        QuestionField.Check("Vue 3D", s.ThreeDeeViewEnabledChB),
                        QuestionField.Check("Plan de localisation", s.LocallisationEnabledChB),
                        QuestionField.Check("Nomenclature", s.ScheduleEnabledChB),
                        QuestionField.Check("Plan de repérage", s.MarkingEnabledChB),
                        QuestionField.Check("Feuille", s.SheetEnabledChB)
                    };
                case QuestionType.LevelNamePrefix:
                    return new List<QuestionField>
                    {
                        QuestionField.Text("Nom du type (Modèle)", s.TypeName),
                        QuestionField.Text("Marque de type", s.TypeMarkValue),
                        QuestionField.Text("Nom court du niveau", s.LevelShortNameValue, prefixes.ViewNamePrefixes),
                        QuestionField.Text("Préfixe du nom de la feuille", s.DefaultPreNameTxB, prefixes.SheetNamePrefixes),
                        QuestionField.Text("Préfixe du numéro de la feuille", s.DefaultPreNumberTxB, prefixes.SheetNumberPrefixes)
                    };
                case QuestionType.DraftsmanControl:
                    return new List<QuestionField>
                    {
                        QuestionField.Check("Afficher les informations pour le dessinateur sur la feuille", s.ShowInfoOnSheetShowOneQuestionUi),
                        QuestionField.Text("Décalage vertical des coupes (cm)", s.VerticaloffsetValueTxB.ToString(CultureInfo.CurrentCulture))
                    };
                case QuestionType.SheetsEnabledChB:
                    return new List<QuestionField>
                    {
                        QuestionField.Check("Créer la feuille et y placer les vues", s.SheetEnabledChB),
                        QuestionField.Text("Cartouche", s.TitleBlockItem)
                    };
                case QuestionType.MoreNamingInfos:
                    return new List<QuestionField>
                    {
                        QuestionField.Text("Préfixe du nom de la feuille", s.DefaultPreNameTxB, prefixes.SheetNamePrefixes),
                        QuestionField.Text("Préfixe du numéro de la feuille", s.DefaultPreNumberTxB, prefixes.SheetNumberPrefixes)
                    };
                default:
                    return new List<QuestionField>
                    {
                        QuestionField.Check("Afficher les cotes courtes et longues des surfaces", s.EmployShortLongSurfDimensionsChB)
                    };
            }
        }

        /// <summary>Copies the answers of Fields into SettingsModel.</summary>
        public void ApplyAnswers()
        {
            var s = SettingsModel;
            var f = Fields;
            switch (QuestionType)
            {
                case QuestionType.UiExample:
                    s.FloorPlanEnabledChB = f[0].BoolValue;
                    s.CeilingPlanEnabledChB = f[1].BoolValue;
                    s.ElevationEnabledChB = f[2].BoolValue;
                    s.SectionEnabledChB = f[3].BoolValue;
                    s.ThreeDeeViewEnabledChB = f[4].BoolValue;
                    s.LocallisationEnabledChB = f[5].BoolValue;
                    s.ScheduleEnabledChB = f[6].BoolValue;
                    s.MarkingEnabledChB = f[7].BoolValue;
                    s.SheetEnabledChB = f[8].BoolValue;
                    break;
                case QuestionType.LevelNamePrefix:
                    // Text answers are trimmed before they are stored, so " A " becomes "A", and
                    // an emptied box stores an empty string.
                    s.TypeName = f[0].TextValue.Trim();
                    s.TypeMarkValue = f[1].TextValue.Trim();
                    s.LevelShortNameValue = f[2].TextValue.Trim();
                    s.DefaultPreNameTxB = f[3].TextValue.Trim();
                    s.DefaultPreNumberTxB = f[4].TextValue.Trim();
                    break;
                case QuestionType.DraftsmanControl:
                    // Both sheet-info flags receive the same tick.
                    s.ShowInfoOnSheetShowOneQuestionUi = s.ShowInfOnSheetChB = f[0].BoolValue;
                    // When the text does not parse, e.g. "abc", the previous offset is kept
                    // unchanged.
                    if (double.TryParse(f[1].TextValue.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var offset))
                        s.VerticaloffsetValueTxB = offset;
                    break;
                case QuestionType.SheetsEnabledChB:
                    s.SheetEnabledChB = f[0].BoolValue;
                    s.TitleBlockItem = f[1].TextValue.Trim();
                    break;
                case QuestionType.MoreNamingInfos:
                    s.DefaultPreNameTxB = f[0].TextValue.Trim();
                    s.DefaultPreNumberTxB = f[1].TextValue.Trim();
                    break;
                default:
                    s.EmployShortLongSurfDimensionsChB = f[0].BoolValue;
                    break;
            }
        }

        // The window lives in its own method: nothing else here needs WPF loaded.
        private bool Ask()
        {
            // The subtitle names the robot in French when the Constants table has an entry for it;
            // otherwise it stays empty.
            return SixViewFamilySettingsOneQuestionView.Ask(Title,
                RibbonItemsNameFr.TryGetValue(ItemsTorbeLor, out var fr) ? $"Robot « {fr} »" : "", Fields);
        }
    }
}
