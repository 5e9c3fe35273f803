/*
 * Computes the names of the sheet and views a robot creates, from the settings, the checked levels
 * and the ribbon item. The base constructor stores the item, settings, levels and document,
 * derives the robot short name, then calls the virtual InitNames, which the report helper
 * overrides. Every view name goes through UniqueViewName, which checks the document's non-sheet
 * views (read once and cached) and the names this instance has already returned, so the order of
 * the calls decides which name gets a suffix. Sheet numbers are checked against the document's
 * sheets on each call, with no memory of earlier results.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Models;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Utils
{
    /// <summary>Kind of a view (or sheet element) a robot creates; used for names, the progress view and placing on sheets.</summary>
    public enum ViewSixVType
    {
        None,
        TooltipsInfo,
        Schedule,
        FloorPlan,
        CeilingPlan,
        Elevation,
        Section,
        ThreeD,
        Localisation,
        Marking,
        Sheet
    }

    /// <summary>
    /// French label of each view kind; None and any unlisted value give the empty string.
    /// </summary>
    public static class ViewSixVTypeNames
    {
        public static string Fr(ViewSixVType type)
        {
            switch (type)
            {
                case ViewSixVType.TooltipsInfo: return "Info-bulle";
                case ViewSixVType.Schedule: return "Nomenclature";
                case ViewSixVType.FloorPlan: return "Plan d'étage";
                case ViewSixVType.CeilingPlan: return "Plan de plafond";
                case ViewSixVType.Elevation: return "Élévation";
                case ViewSixVType.Section: return "Coupe";
                case ViewSixVType.ThreeD: return "Vue 3D";
                case ViewSixVType.Localisation: return "Plan de localisation";
                case ViewSixVType.Marking: return "Plan de repérage";
                case ViewSixVType.Sheet: return "Feuille";
                default: return "";
            }
        }
    }

    /// <summary>
    /// Names of the sheet and views that a six-view robot creates, from the settings (prefixes,
    /// type mark, flat and room names), the levels and the item. Every view name is unique in the
    /// document and within this helper; the sheet number is unique among the sheets.
    /// </summary>
    public class SixViewFamilyNamingHelper
    {
        /// <summary>Titles of the example models shipped with the add-in.</summary>
        public static readonly List<string> ExampleSourceInitialRevitModel = new List<string> { SixViewFamilyUtility.ExampleModelFileName };

        /// <summary>
        /// Every name returned by UniqueViewName on this instance, so two names built in one pass
        /// never collide even before their views exist.
        /// </summary>
        private readonly HashSet<string> _usedViewNames = new HashSet<string>();
        /// <summary>
        /// Robot short name plus subject code, set by the base InitNames and used by
        /// MarkingPlanViewName; it stays empty when InitNames is overridden or never runs.
        /// </summary>
        private string _baseName = "";

        protected RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
        protected SettingsModel SettingsModel { get; set; }
        protected List<CurrentLevelTable> Levels { get; set; } = new List<CurrentLevelTable>();
        public Document Document { get; set; }

        public string RobotShortName { get; protected set; } = "";
        public string SheetName { get; set; } = "";
        public string SheetNumber { get; set; } = "";
        public List<string> FloorPlanViewName { get; set; } = new List<string>();
        public string CeilingPlanViewName { get; set; } = "";
        public List<string> ElevationViewName { get; set; } = new List<string>();
        public List<string> SectionViewName { get; protected set; } = new List<string>();
        public List<string> SectionViewNameCustom { get; set; } = new List<string>();
        public string ThreeDViewName { get; set; } = "";
        public string LocalisationPlanViewName { get; set; } = "";
        public string ScheduleViewName { get; set; } = "";
        public string SecondScheduleViewName { get; set; } = "";

        /// <summary>
        /// Leaves settings null and skips InitNames, so all names keep their empty defaults;
        /// NamingHelperForInitialization is built through this constructor and only uses the
        /// progress message.
        /// </summary>
        public SixViewFamilyNamingHelper()
        {
        }

        public SixViewFamilyNamingHelper(RibbonItemsTorbeLorAssistant itemsTorbeLor, SettingsModel settingsModel,
            List<CurrentLevelTable> levels, Document doc)
        {
            ItemsTorbeLor = itemsTorbeLor;
            // A null settings object is replaced by SettingsModel.Defaults for the item, so
            // InitNames never reads a null settings object.
            SettingsModel = settingsModel ?? SettingsModel.Defaults(itemsTorbeLor);
            Levels = levels ?? new List<CurrentLevelTable>();
            Document = doc;
            // The short name must exist before InitNames, which builds the sheet number and the
            // base name from it.
            RobotShortName = ShortNameOf(itemsTorbeLor);
            // Virtual call from the constructor: an override runs before the derived constructor
            // body, so it may rely only on the properties set above.
            InitNames();
        }

        /// <summary>
        /// The French ribbon name when RibbonItemsNameFr has one, else the enum member name.
        /// </summary>
        protected static string ItemFr(RibbonItemsTorbeLorAssistant item) =>
            RibbonItemsNameFr.TryGetValue(item, out var fr) ? fr : item.ToString();

        protected virtual void InitNames()
        {
            var s = SettingsModel;
            // The subject of the names. For Room it is the flat, room and level short names. For
            // Axonometry it is the checked levels' short names in elevation order, or the settings
            // level short name when none is checked. Otherwise it is the type name when a material
            // id is set, else the type mark, or the type name when the mark is blank. Join drops
            // blank parts: flat "A12", room "Séjour" and an empty level give "A12 Séjour".
            var subject = ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Room
                ? Join(" ", s.FlatNameValue, s.RoomNameValue, s.LevelShortNameValue)
                : ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Axonometry
                    ? Join(" ", CheckedLevels().Select(LevelShortName).DefaultIfEmpty(s.LevelShortNameValue).ToArray())
                    : s.MaterialElementIdInt != 0 ? s.TypeName : FirstNotEmpty(s.TypeMarkValue, s.TypeName);
            // Spaces become hyphens for the code used in the sheet number and view names, so "A12
            // Séjour" becomes "A12-Séjour".
            var code = subject.Replace(' ', '-');
            SheetName = Join(" ", s.DefaultPreNameTxB, ItemFr(ItemsTorbeLor), subject);
            // The prefix is concatenated without a separator: prefix "PV-", short name "6VPi" and
            // code "A12-Séjour" give "PV-6VPi-A12-Séjour", or "PV-6VPi-A12-Séjour-2" when a sheet
            // already has that number.
            SheetNumber = UniqueSheetNumber(s.DefaultPreNumberTxB + Join("-", RobotShortName, code));
            var baseName = _baseName = Join("-", RobotShortName, code);
            var checkedLevels = CheckedLevels();
            // One floor plan name per checked level, in elevation order; with no checked level
            // there is a single plan name without a level suffix.
            FloorPlanViewName = checkedLevels.Any()
                ? checkedLevels.Select(x => UniqueViewName($"{baseName} - Plan {LevelShortName(x)}")).ToList()
                : new List<string> { UniqueViewName($"{baseName} - Plan") };
            CeilingPlanViewName = UniqueViewName($"{baseName} - Plafond");
            // Four elevation names lettered A to D, for example "6VPi-A12-Séjour - Élévation A",
            // each reserved in turn.
            ElevationViewName = new[] { "A", "B", "C", "D" }.Select(x => UniqueViewName($"{baseName} - Élévation {x}")).ToList();
            SectionViewName = new[] { "A", "B" }.Select(x => UniqueViewName($"{baseName} - Coupe {x}")).ToList();
            // An independent copy, so the custom section names can be edited without changing
            // SectionViewName.
            SectionViewNameCustom = SectionViewName.ToList();
            ThreeDViewName = UniqueViewName($"{baseName} - 3D");
            LocalisationPlanViewName = UniqueViewName($"{baseName} - Localisation");
            ScheduleViewName = UniqueViewName($"{baseName} - Nomenclature");
            SecondScheduleViewName = UniqueViewName($"{baseName} - Nomenclature 2");
        }

        /// <summary>
        /// Reserves the name on each call, so asking twice for the same level gives " (2)" the
        /// second time.
        /// </summary>
        public string MarkingPlanViewName(string levelShortName)
        {
            // TrimEnd removes the trailing space when levelShortName is empty, giving "<base> -
            // Repérage".
            return UniqueViewName(_baseName + $" - Repérage {levelShortName}".TrimEnd());
        }

        public virtual string MessageForLongProcessView(RibbonItemsTorbeLorAssistant itemsTorbeLor)
        {
            return $"Le robot « {ItemFr(itemsTorbeLor)} » crée la feuille « {SheetName} » ({SheetNumber}) et ses vues.\r\n\r\n" +
                   "Cette opération peut prendre quelques minutes, nous vous remercions pour votre patience.\r\n\r\nL'équipe TorbeLor";
        }

        /// <summary>Writes the view's "Title on sheet"; needs an open transaction.</summary>
        public static void SetParameterTitleOnSheet(View view, string title)
        {
            // VIEW_DESCRIPTION is the built-in parameter behind the view's title on sheet; a null
            // view or a missing or read-only parameter leaves the view unchanged.
            var parameter = view?.get_Parameter(BuiltInParameter.VIEW_DESCRIPTION);
            if (parameter == null || parameter.IsReadOnly) return;
            // A null title writes an empty string.
            parameter.Set(title ?? "");
        }

        public static string ShortNameOf(RibbonItemsTorbeLorAssistant item)
        {
            // Each wall, roof, floor or ceiling item shares its short name with its BSSM_WSRC
            // variant; any unlisted item gives its enum name without leading underscores.
            switch (item)
            {
                case RibbonItemsTorbeLorAssistant.Room: return "6VPi";
                case RibbonItemsTorbeLorAssistant.Wall:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCWall: return "6VMu";
                case RibbonItemsTorbeLorAssistant.Roof:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof: return "6VTo";
                case RibbonItemsTorbeLorAssistant.Floor:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor: return "6VSo";
                case RibbonItemsTorbeLorAssistant.Ceiling:
                case RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling: return "6VPl";
                case RibbonItemsTorbeLorAssistant.Door: return "6VPo";
                case RibbonItemsTorbeLorAssistant.Window: return "6VFe";
                case RibbonItemsTorbeLorAssistant.Railing: return "6VGc";
                case RibbonItemsTorbeLorAssistant.Object: return "6VOb";
                case RibbonItemsTorbeLorAssistant.Axonometry: return "6VAx";
                case RibbonItemsTorbeLorAssistant._2DComr:
                case RibbonItemsTorbeLorAssistant._2DPieceReport: return "2DComr";
                case RibbonItemsTorbeLorAssistant._2DColorPlanReport:
                case RibbonItemsTorbeLorAssistant.SAsReport: return "SAr";
                default: return item.ToString().TrimStart('_');
            }
        }

        /// <summary>
        /// Only checked levels, lowest project elevation first; this order sets the order of the
        /// floor plan names.
        /// </summary>
        protected List<CurrentLevelTable> CheckedLevels() =>
            Levels.Where(x => x.IsChecked).OrderBy(x => x.ProjectElevation).ToList();

        protected string LevelShortName(CurrentLevelTable level)
        {
            // The stored short name is used first, then the name of the level element in the
            // document, then the level id as text when there is no document or no such element.
            if (!string.IsNullOrEmpty(level.ShortName)) return level.ShortName;
            return Document?.GetElement(new ElementId(level.LevelId))?.Name ?? level.LevelId.ToString();
        }

        /// <summary>The name itself, or with " (2)", " (3)"... when a view or an earlier name of this helper has it.</summary>
        public string UniqueViewName(string name)
        {
            // Suffixes always start from the original name and never stack: with "X - 3D" and "X -
            // 3D (2)" taken, the loop ends on "X - 3D (3)", which is then reserved.
            var taken = ExistingViewNames();
            var candidate = name;
            for (var i = 2; taken.Contains(candidate) || _usedViewNames.Contains(candidate); i++)
                candidate = $"{name} ({i})";
            _usedViewNames.Add(candidate);
            return candidate;
        }

        /// <summary>
        /// The document's view names, read on first use; views created after that are not seen, and
        /// only names returned by UniqueViewName are tracked beyond it.
        /// </summary>
        private HashSet<string> _existingViewNames;

        private HashSet<string> ExistingViewNames()
        {
            if (_existingViewNames != null) return _existingViewNames;
            _existingViewNames = new HashSet<string>();
            if (Document == null) return _existingViewNames;
            using var collector = new FilteredElementCollector(Document);
            // Sheets are left out, so a sheet's name never forces a suffix onto a view name.
            _existingViewNames.UnionWith(collector.WhereElementIsNotElementType().OfType<View>().Where(v => !(v is ViewSheet)).Select(v => v.Name));
            return _existingViewNames;
        }

        public string UniqueSheetNumber(string number)
        {
            // Read from the document on every call, with no cache and no record of numbers already
            // returned: with "6VPi-A" and "6VPi-A-2" taken, "6VPi-A" gives "6VPi-A-3".
            var taken = new HashSet<string>();
            if (Document != null)
            {
                using var collector = new FilteredElementCollector(Document);
                taken.UnionWith(collector.OfClass(typeof(ViewSheet)).Cast<ViewSheet>().Select(x => x.SheetNumber));
            }
            var candidate = number;
            for (var i = 2; taken.Contains(candidate); i++) candidate = $"{number}-{i}";
            return candidate;
        }

        /// <summary>
        /// Drops null, empty and whitespace parts and trims the others before joining, so missing
        /// settings leave no doubled separators.
        /// </summary>
        protected static string Join(string separator, params string[] parts) =>
            string.Join(separator, parts.Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()));

        /// <summary>
        /// The first value that is not blank, returned untrimmed, or the empty string when all are
        /// blank.
        /// </summary>
        protected static string FirstNotEmpty(params string[] values) => values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? "";
    }

    /// <summary>Names of a report sheet (2D com report, colour plan report): one floor plan per checked level.</summary>
    public class ComAndTypeReportNamingHelper : SixViewFamilyNamingHelper
    {
        public ComAndTypeReportNamingHelper(RibbonItemsTorbeLorAssistant itemsTorbeLor, SettingsModel settingsModel,
            List<CurrentLevelTable> levels, Document doc) : base(itemsTorbeLor, settingsModel, levels, doc)
        {
        }

        protected override void InitNames()
        {
            var s = SettingsModel;
            // The report sheet name from the settings, or the item's French name when it is blank.
            SheetName = FirstNotEmpty(s.ReportSheetNameTxB, ItemFr(ItemsTorbeLor));
            // With one argument, FirstNotEmpty only turns a null or blank prefix into the empty
            // string.
            var prefix = FirstNotEmpty(s.DefaultPreNumberTxB) + RobotShortName + "-";
            // Counts up from 1 to the first free number, because UniqueSheetNumber returns its
            // input unchanged only when no sheet has it: with "SAr-1" and "SAr-2" taken, the
            // number is "SAr-3".
            var number = 1;
            while (UniqueSheetNumber(prefix + number) != prefix + number) number++;
            SheetNumber = prefix + number;
            // One plan name per checked level, built from the sheet name and number, and none when
            // no level is checked. The ceiling, elevation, section, 3D and localisation names keep
            // their empty defaults.
            FloorPlanViewName = CheckedLevels().Select(x => UniqueViewName($"{SheetName} {SheetNumber} - {LevelShortName(x)}")).ToList();
            ScheduleViewName = UniqueViewName($"{SheetName} {SheetNumber} - Surfaces");
            SecondScheduleViewName = UniqueViewName($"{SheetName} {SheetNumber} - Surfaces CoBs");
        }

        public override string MessageForLongProcessView(RibbonItemsTorbeLorAssistant itemsTorbeLor)
        {
            return $"Le robot « {ItemFr(itemsTorbeLor)} » crée la feuille « {SheetName} » ({SheetNumber}) avec " +
                   $"{FloorPlanViewName.Count} plan(s) : {string.Join(", ", FloorPlanViewName)}.\r\n\r\n" +
                   "Cette opération prend une trentaine de secondes par niveau, nous vous remercions pour votre patience.\r\n\r\nL'équipe TorbeLor";
        }
    }

    /// <summary>Naming helper of the one-time preparation of a document (shared parameters, templates and types).</summary>
    public class NamingHelperForInitialization : SixViewFamilyNamingHelper
    {
        /// <summary>
        /// Only the message differs; the item comes as an argument because a helper built without
        /// arguments has no item of its own.
        /// </summary>
        public override string MessageForLongProcessView(RibbonItemsTorbeLorAssistant itemsTorbeLor)
        {
            return $"Préparation du document pour « {ItemFr(itemsTorbeLor)} » : paramètres partagés, gabarits de vue et types TorbeLor.\r\n\r\n" +
                   "Cette opération n'a lieu qu'une fois par document.\r\n\r\nL'équipe TorbeLor";
        }
    }
}
