/*
 * Holds the options of one ribbon item and builds item-specific defaults. The options are read and
 * written as JSON through SettingsStorage, under the item's enum name. Defaults starts from values
 * shared by every item, then overrides views, templates, tag categories and texts per item.
 * Members marked JsonIgnore are working values of one run: they never reach the stored JSON, and
 * Copy carries them over by hand after its JSON round trip. MoreNamingPrefixesModel keeps typed
 * prefixes in a separate storage entry, most recent first.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Utils;
using Newtonsoft.Json;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// Settings of one robot (ribbon item), stored as JSON in the document's extensible storage,
    /// one entry per item. Working values of a single run are not stored (JsonIgnore).
    /// </summary>
    public class SettingsModel
    {
        /// <summary>
        /// Tells which item these settings belong to; SaveToExtensibleStorage overwrites it in the
        /// stored copy with the item it stores under.
        /// </summary>
        public RibbonItemsTorbeLorAssistant SixViewSettingsType { get; set; }

        // views to create
        public bool FloorPlanEnabledChB { get; set; }
        public bool CeilingPlanEnabledChB { get; set; }
        public bool ElevationEnabledChB { get; set; }
        public bool SectionEnabledChB { get; set; }
        public bool ThreeDeeViewEnabledChB { get; set; }
        public bool LocallisationEnabledChB { get; set; }
        public bool ScheduleEnabledChB { get; set; }
        public bool MarkingEnabledChB { get; set; }
        public bool SheetEnabledChB { get; set; }

        /// <summary>
        /// SheetEnabledChB is not part of the test, so settings that enable only the sheet give
        /// false.
        /// </summary>
        [JsonIgnore]
        public bool AtLeastOneViewShouldBeCreated =>
            FloorPlanEnabledChB || CeilingPlanEnabledChB || ElevationEnabledChB || SectionEnabledChB ||
            ThreeDeeViewEnabledChB || LocallisationEnabledChB || ScheduleEnabledChB || MarkingEnabledChB;

        // help and hints
        public string BlueSquarePopupWindowMessage { get; set; } = "";
        public string HelpText { get; set; } = "";
        public bool ShowHelpTextChB { get; set; } = true;
        /// <summary>
        /// The stored choice; FromExtensibleStorage copies it into the run's working copy below.
        /// </summary>
        public bool ShowInfOnSheetChB { get; set; } = true;
        // working copy of ShowInfOnSheetChB for one run (the questions may change it)
        [JsonIgnore]
        public bool ShowInfoOnSheetShowOneQuestionUi { get; set; } = true;
        public bool EmployShortLongSurfDimensionsChB { get; set; }

        // reference types (view templates, tags) looked up by name, loaded from the example model
        public string FloorPlanTemplatesItem { get; set; } = "";
        public string CeilingPlanTemplatesItem { get; set; } = "";
        public string ElevationTemplatesItem { get; set; } = "";
        public string SectionTemplatesItem { get; set; } = "";
        public string ThreeDeeViewTemplatesItem { get; set; } = "";
        public string MarkingPlanTemplatesItem { get; set; } = "";
        public string LocalisationPlanTemplateCoBsItem { get; set; } = "";
        public string InstanceScheduleTemplatesItem { get; set; } = "";
        public string MaterialScheduleTemplatesItem { get; set; } = "";
        public string DescriptionTagsItem { get; set; } = "";
        /// <summary>
        /// Holds a BuiltInCategory as an int for JSON; Defaults replaces it per item, for example
        /// door tags for Door.
        /// </summary>
        public int TagElementIdInt { get; set; } = (int)BuiltInCategory.OST_MultiCategoryTags;
        public string MaterialTagsItem { get; set; } = "";
        public string MaterialShortTagsItem { get; set; } = "";
        public string MaterialMiddleTagsItem { get; set; } = "";
        /// <summary>
        /// Defaults to the view family type name defined by SixViewFamilyUtility.
        /// </summary>
        public string ViewFamilyTypeItem { get; set; } = SixViewFamilyUtility.TorbeLorViewFamilyTypeName;
        public string TitleBlockItem { get; set; } = "xx-TorbeLor-A3";

        // naming
        public string DefaultPreNameTxB { get; set; } = "";
        public string DefaultPreNumberTxB { get; set; } = "";
        public string ReportSheetNameTxB { get; set; } = "";
        /// <summary>
        /// TypeName, TypeMarkValue and the flat, room and level values below belong to the current
        /// pick. SaveToExtensibleStorage can clear them from the stored copy, while
        /// FlatNameUniqueParameterName is always kept.
        /// </summary>
        public string TypeName { get; set; } = "";
        public string TypeMarkValue { get; set; } = "";
        public string FlatNameUniqueParameterName { get; set; } = "";
        public string FlatNameValue { get; set; } = "";
        public string FlatTypeValue { get; set; } = "";
        public string RoomNameValue { get; set; } = "";
        public string LevelShortNameValue { get; set; } = "";

        // geometry: offsets in cm
        public double VerticaloffsetValueTxB { get; set; } = 150;
        public double PlanOffsetValueTxB { get; set; } = 100;

        // material of a wall/slab/roof/ceiling run; 0 = no material (one run's choice: never stored)
        [JsonIgnore]
        public int MaterialElementIdInt { get; set; }
        [JsonIgnore]
        public double MaterialWidth { get; set; }
        /// <summary>
        /// Stored form of CategoryElementId; INVALID means no category.
        /// </summary>
        public int CategoryIdInt { get; set; } = (int)BuiltInCategory.INVALID;
        [JsonIgnore]
        public ElementId CategoryElementId
        {
            // Each get builds a new ElementId from the int; setting null stores INVALID.
            get => new ElementId(CategoryIdInt);
            set => CategoryIdInt = value == null ? (int)BuiltInCategory.INVALID : (int)value.Value;
        }

        /// <summary>
        /// This flag and the prefixes model below are not stored. Copy passes both on, the prefixes
        /// model as the same instance.
        /// </summary>
        [JsonIgnore]
        public bool IsBulkCreationProcess { get; set; }
        [JsonIgnore]
        public MoreNamingPrefixesModel MoreNamingPrefixesModel { get; set; }

        /// <summary>Default settings of a ribbon item.</summary>
        public static SettingsModel Defaults(RibbonItemsTorbeLorAssistant item)
        {
            // Common defaults come first; the switch then overrides them for some items, and items
            // it does not list keep the common values.
            var s = new SettingsModel { SixViewSettingsType = item };
            // The display name comes from RibbonItemsNameFr, or from the enum name when the item
            // has no entry, and is used in the help and prompt texts.
            var itemFr = RibbonItemsNameFr.TryGetValue(item, out var fr) ? fr : item.ToString();
            s.HelpText = $"Le robot « {itemFr} » crée les vues et la feuille de l'élément choisi avec les gabarits « xx-TorbeLor ». " +
                         "Les réglages choisis sont enregistrés dans le document pour la prochaine fois.";
            s.FloorPlanTemplatesItem = "xx-TorbeLor-6V-Floor";
            s.CeilingPlanTemplatesItem = "xx-TorbeLor-6V-Ceiling";
            s.ElevationTemplatesItem = "xx-TorbeLor-6V-Elevation";
            s.SectionTemplatesItem = "xx-TorbeLor-6V-Section";
            s.ThreeDeeViewTemplatesItem = "xx-TorbeLor-6V-ThreeD";
            s.MarkingPlanTemplatesItem = "xx-TorbeLor-6V-Marking";
            s.LocalisationPlanTemplateCoBsItem = "xx-TorbeLor-6V-Localisation";
            s.InstanceScheduleTemplatesItem = "xx-TorbeLor-6V-Schedule";
            s.MaterialScheduleTemplatesItem = "xx-TorbeLor-6V-Schedule-Material";
            s.DescriptionTagsItem = "xx-TorbeLor-6V-Description-Tag";
            s.MaterialTagsItem = "xx-TorbeLor-6V-Material-Tag-Large";
            s.MaterialMiddleTagsItem = "xx-TorbeLor-6V-Material-Tag-Middle";
            s.MaterialShortTagsItem = "xx-TorbeLor-6V-Material-Tag-Short";
            s.DefaultPreNameTxB = "6V";
            s.DefaultPreNumberTxB = "6V-";
            s.BlueSquarePopupWindowMessage = $"Robot « {itemFr} » : sélectionnez l'élément dans le plan. Échap pour annuler.";
            // Chained assignment enables these seven; the ceiling plan and 3D view stay off unless
            // a case below turns them on.
            s.FloorPlanEnabledChB = s.ElevationEnabledChB = s.SectionEnabledChB = s.LocallisationEnabledChB =
                s.ScheduleEnabledChB = s.MarkingEnabledChB = s.SheetEnabledChB = true;
            switch (item)
            {
                // Room: no section or marking view, and room tags.
                case RibbonItemsTorbeLorAssistant.Room:
                    s.SectionEnabledChB = s.MarkingEnabledChB = false;
                    s.TagElementIdInt = (int)BuiltInCategory.OST_RoomTags;
                    s.BlueSquarePopupWindowMessage = "Robot « Pièce » : sélectionnez une pièce visible dans le plan. Échap pour annuler.";
                    break;
                // Axonometry adds the ceiling plan, drops the schedule and marking, and keeps the
                // default tag category.
                case RibbonItemsTorbeLorAssistant.Axonometry:
                    s.CeilingPlanEnabledChB = true;
                    s.ScheduleEnabledChB = s.MarkingEnabledChB = false;
                    s.BlueSquarePopupWindowMessage = "Robot « Axonométrie » : tracez un rectangle autour de la zone à représenter. Échap pour annuler.";
                    break;
                case RibbonItemsTorbeLorAssistant.Door:
                    s.TagElementIdInt = (int)BuiltInCategory.OST_DoorTags;
                    break;
                case RibbonItemsTorbeLorAssistant.Window:
                    s.TagElementIdInt = (int)BuiltInCategory.OST_WindowTags;
                    break;
                // Layered hosts turn off elevation and localisation, and their tag and element
                // categories follow the host: BSSM_WSRCRoof gives OST_Roofs and OST_RoofTags.
                case RibbonItemsTorbeLorAssistant.Wall:
                case RibbonItemsTorbeLorAssistant.Roof:
                case RibbonItemsTorbeLorAssistant.Floor:
                case RibbonItemsTorbeLorAssistant.Ceiling:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCWall:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling:
                    s.ElevationEnabledChB = s.LocallisationEnabledChB = false;
                    s.TagElementIdInt = (int)WsrcTagCategory(item);
                    s.CategoryElementId = new ElementId(WsrcCategory(item));
                    break;
                // Two-dimensional items keep only the floor plan, schedule and sheet enabled.
                // Their view template, material schedule and material tag names are cleared, and
                // the marking, schedule, localisation and description tag names are replaced.
                case RibbonItemsTorbeLorAssistant._2DCOM:
                case RibbonItemsTorbeLorAssistant._2DCOM_LIST:
                case RibbonItemsTorbeLorAssistant._2DComr:
                case RibbonItemsTorbeLorAssistant._2DPieceReport:
                case RibbonItemsTorbeLorAssistant._2DColorPlanReport:
                case RibbonItemsTorbeLorAssistant.PickerTwoCom:
                case RibbonItemsTorbeLorAssistant.MosaiqueTwoCom:
                case RibbonItemsTorbeLorAssistant.ReportTwoCom:
                case RibbonItemsTorbeLorAssistant.SAsReport:
                case RibbonItemsTorbeLorAssistant.SixComGraphicsRobots:
                case RibbonItemsTorbeLorAssistant.SurfaceAssistantRobots:
                    s.CeilingPlanEnabledChB = s.ElevationEnabledChB = s.SectionEnabledChB = s.ThreeDeeViewEnabledChB =
                        s.LocallisationEnabledChB = s.MarkingEnabledChB = false;
                    s.FloorPlanTemplatesItem = s.CeilingPlanTemplatesItem = s.ElevationTemplatesItem = s.SectionTemplatesItem =
                        s.ThreeDeeViewTemplatesItem = s.MaterialScheduleTemplatesItem = s.MaterialTagsItem =
                            s.MaterialMiddleTagsItem = s.MaterialShortTagsItem = "";
                    s.MarkingPlanTemplatesItem = "xx-TorbeLor-2DCom-Floor-Preview";
                    s.InstanceScheduleTemplatesItem = "xx-TorbeLor-2DCom-Schedule-Rooms";
                    s.LocalisationPlanTemplateCoBsItem = "xx-TorbeLor-2DCom-Schedule-CoBs";
                    s.DescriptionTagsItem = "xx-TorbeLor-2DCom-Description-Tag-Yes";
                    s.TagElementIdInt = (int)BuiltInCategory.OST_RoomTags;
                    s.DefaultPreNameTxB = "Plan de vente";
                    s.DefaultPreNumberTxB = "PV-";
                    // Report sheets are named after the item's display name.
                    s.ReportSheetNameTxB = itemFr;
                    s.BlueSquarePopupWindowMessage = "Plan commercial : sélectionnez une pièce du logement dans le plan. Échap pour annuler.";
                    s.HelpText = $"Le robot « {itemFr} » crée une feuille par logement ou un rapport par niveau, avec les plans « xx-TorbeLor ». " +
                                 "Relancez le calcul des surfaces avec Surface Assistant avant l'impression.";
                    break;
            }
            return s;
        }

        /// <summary>
        /// Plain items and their BSSM_WSRC variants map to the same category; every other item
        /// gives INVALID.
        /// </summary>
        internal static BuiltInCategory WsrcCategory(RibbonItemsTorbeLorAssistant item)
        {
            switch (item)
            {
                case RibbonItemsTorbeLorAssistant.Wall:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCWall: return BuiltInCategory.OST_Walls;
                case RibbonItemsTorbeLorAssistant.Roof:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof: return BuiltInCategory.OST_Roofs;
                case RibbonItemsTorbeLorAssistant.Floor:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor: return BuiltInCategory.OST_Floors;
                case RibbonItemsTorbeLorAssistant.Ceiling:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling: return BuiltInCategory.OST_Ceilings;
            }
            return BuiltInCategory.INVALID;
        }

        /// <summary>
        /// Anything that is not a wall, roof or floor, INVALID included, maps to ceiling tags.
        /// </summary>
        private static BuiltInCategory WsrcTagCategory(RibbonItemsTorbeLorAssistant item)
        {
            switch (WsrcCategory(item))
            {
                case BuiltInCategory.OST_Walls: return BuiltInCategory.OST_WallTags;
                case BuiltInCategory.OST_Roofs: return BuiltInCategory.OST_RoofTags;
                case BuiltInCategory.OST_Floors: return BuiltInCategory.OST_FloorTags;
                default: return BuiltInCategory.OST_CeilingTags;
            }
        }

        /// <summary>The JSON stored for the item, or an empty string when none was ever saved.</summary>
        public static string ReadFromExtensibleStorage(RibbonItemsTorbeLorAssistant item, Document doc)
        {
            // The storage key is the enum member's name, so renaming a member reads a different
            // entry.
            return SettingsStorage.Read(doc, item.ToString());
        }

        /// <summary>
        /// Stores the settings of the item in the document, in its own transaction (or in the open one).
        /// withoutRunValues drops the values of the current pick (flat, room, type, material) from the stored copy.
        /// </summary>
        public static void SaveToExtensibleStorage(SettingsModel settingsModel, RibbonItemsTorbeLorAssistant item, Document doc,
            bool withoutRunValues)
        {
            if (settingsModel == null || doc == null) return;
            // Works on a copy so that clearing run values leaves the caller's object unchanged.
            var stored = settingsModel.Copy();
            stored.SixViewSettingsType = item;
            if (withoutRunValues)
            {
                // Clears the values of the current pick; the JsonIgnore material values never
                // reach storage anyway.
                stored.TypeName = stored.TypeMarkValue = stored.FlatNameValue = stored.FlatTypeValue =
                    stored.RoomNameValue = stored.LevelShortNameValue = "";
            }
            // The serializer leaves out JsonIgnore members, so only the lasting options are
            // written.
            SettingsStorage.Write(doc, item.ToString(), JsonConvert.SerializeObject(stored));
        }

        /// <summary>The stored settings of the item, or null when none were saved or they cannot be read.</summary>
        public static SettingsModel FromExtensibleStorage(RibbonItemsTorbeLorAssistant item, Document doc)
        {
            var json = ReadFromExtensibleStorage(item, doc);
            // Returning null lets callers tell "nothing saved" apart from stored settings.
            if (string.IsNullOrEmpty(json)) return null;
            try
            {
                var settings = JsonConvert.DeserializeObject<SettingsModel>(json);
                // The working copy starts from the stored choice instead of the constructor's
                // true.
                settings.ShowInfoOnSheetShowOneQuestionUi = settings.ShowInfOnSheetChB;
                return settings;
            }
            catch (JsonException)
            {
                // Malformed JSON is treated like no saved settings; other exception types are not
                // caught here.
                return null;
            }
        }

        public SettingsModel Copy()
        {
            // The JSON round trip copies every stored member into a new object. JsonIgnore members
            // come back with their defaults, hence the assignments below.
            var copy = JsonConvert.DeserializeObject<SettingsModel>(JsonConvert.SerializeObject(this));
            copy.IsBulkCreationProcess = IsBulkCreationProcess;
            copy.ShowInfoOnSheetShowOneQuestionUi = ShowInfoOnSheetShowOneQuestionUi;
            // The prefixes model is shared with the original, not copied.
            copy.MoreNamingPrefixesModel = MoreNamingPrefixesModel;
            copy.MaterialElementIdInt = MaterialElementIdInt;
            copy.MaterialWidth = MaterialWidth;
            return copy;
        }
    }

    /// <summary>
    /// Naming prefixes the user typed in the naming questions, kept per document so that the next
    /// questions offer them again.
    /// </summary>
    public class MoreNamingPrefixesModel
    {
        /// <summary>
        /// Its own storage key, separate from the per-item entries.
        /// </summary>
        private const string StorageKey = "MoreNamingPrefixes";
        public List<string> SheetNamePrefixes { get; set; } = new List<string>();
        public List<string> SheetNumberPrefixes { get; set; } = new List<string>();
        public List<string> ViewNamePrefixes { get; set; } = new List<string>();

        public static MoreNamingPrefixesModel ReadFromExtensibleStorage(Document doc)
        {
            var json = SettingsStorage.Read(doc, StorageKey);
            // No entry gives empty lists, and so does a stored JSON null on the next line.
            if (string.IsNullOrEmpty(json)) return new MoreNamingPrefixesModel();
            return JsonConvert.DeserializeObject<MoreNamingPrefixesModel>(json) ?? new MoreNamingPrefixesModel();
        }

        /// <summary>Adds the values to the front of their lists (most recent first, no repeats).</summary>
        public void Remember(string sheetNamePrefix, string sheetNumberPrefix, string viewNamePrefix)
        {
            // Blank values are ignored per list, so one blank prefix does not stop the others from
            // being remembered.
            Push(SheetNamePrefixes, sheetNamePrefix);
            Push(SheetNumberPrefixes, sheetNumberPrefix);
            Push(ViewNamePrefixes, viewNamePrefix);
        }

        private static void Push(List<string> list, string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            // Removing first moves an existing value to the front: pushing "A" onto ["B", "A"]
            // gives ["A", "B"]. The comparison is exact and case-sensitive.
            list.Remove(value);
            list.Insert(0, value);
        }

        public void SaveToExtensibleStorage(Document doc)
        {
            // Writes all three lists as one JSON entry, which ReadFromExtensibleStorage reads
            // back.
            SettingsStorage.Write(doc, StorageKey, JsonConvert.SerializeObject(this));
        }
    }
}
