/*
 * Holds the add-in's shared keys: the enum of ribbon items and robot kinds with its French display
 * names, and enums for sheet kinds, view kinds and geometric setting keys. Callers index
 * RibbonItemsNameFr with an enum member to get the label to show. Other code switches on the same
 * members, such as the category lookup for robot items. The class is partial, so further nested
 * tables live in other parts of the one Constants type.
 */
using System.Collections.Generic;

namespace DorbeRixLibraries
{
    /// <summary>
    /// Keys and text tables shared by the add-in: robot items, ribbon texts, sheet and view kinds.
    /// Other parts add their own nested tables in further parts of this class.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// Members after Nothing get their numbers by counting on from it, so SurfaceAssistantShow
        /// is 1 and each later member is one more. Inserting a member renumbers every member below
        /// it, which matters wherever a member is kept as a number.
        /// </summary>
        public enum RibbonItemsTorbeLorAssistant
        {
            None = 0,
            /// <summary>
            /// Nothing is an alias with the same value 0, so it needs no key of its own. A lookup
            /// with Nothing finds the None entry, and adding a separate Nothing key would make the
            /// dictionary initializer throw on a duplicate key when the class is first used.
            /// </summary>
            Nothing = None,
            SurfaceAssistantShow,
            SurfaceAssistantSettings,
            SurfaceAssistantRobots,
            SixComGraphicsRobots,
            FlatTable,
            FsAnalystSettings,
            DescriptionFor2WsExcel,
            InsertRooms,
            _2DCOM,
            _2DCOM_LIST,
            _2DComr,
            _2DPieceReport,
            _2DColorPlanReport,
            PickerTwoCom,
            MosaiqueTwoCom,
            ReportTwoCom,
            InitReportSettings,
            SAsReport,
            Booklet6Personalized,
            Room,
            Wall,
            Roof,
            Floor,
            Ceiling,
            Door,
            Window,
            Railing,
            Object,
            Axonometry,
            SheetCallout,
            SixSLViewRoomOnlyFamilyForInstantUsage,
            BSSM_WSRCWall,
            BSSM_WSRCRoof,
            BSSM_WSRCFloor,
            BSSM_WSRCCeiling
        }

        /// <summary>
        /// Every enum member has an entry, so indexing with any member returns a label. A member
        /// added to the enum without a line here makes the indexer throw KeyNotFoundException,
        /// while TryGetValue only reports it as missing.
        /// </summary>
        public static readonly IDictionary<RibbonItemsTorbeLorAssistant, string> RibbonItemsNameFr =
            new Dictionary<RibbonItemsTorbeLorAssistant, string>
            {
                { RibbonItemsTorbeLorAssistant.None, "Aucun" },
                { RibbonItemsTorbeLorAssistant.SurfaceAssistantShow, "Assistant surfaces" },
                { RibbonItemsTorbeLorAssistant.SurfaceAssistantSettings, "Paramètres de l'assistant surfaces" },
                { RibbonItemsTorbeLorAssistant.SurfaceAssistantRobots, "Robots de l'assistant surfaces" },
                { RibbonItemsTorbeLorAssistant.SixComGraphicsRobots, "Robots graphiques" },
                { RibbonItemsTorbeLorAssistant.FlatTable, "Tableaux des surfaces" },
                { RibbonItemsTorbeLorAssistant.FsAnalystSettings, "Paramètres des tableaux des surfaces" },
                { RibbonItemsTorbeLorAssistant.DescriptionFor2WsExcel, "Descriptif deux sens" },
                { RibbonItemsTorbeLorAssistant.InsertRooms, "Pièces" },
                { RibbonItemsTorbeLorAssistant._2DCOM, "Plans commerciaux 2D" },
                { RibbonItemsTorbeLorAssistant._2DCOM_LIST, "Liste des plans commerciaux 2D" },
                { RibbonItemsTorbeLorAssistant._2DComr, "Rapport commercial 2D" },
                { RibbonItemsTorbeLorAssistant._2DPieceReport, "Rapport des pièces" },
                { RibbonItemsTorbeLorAssistant._2DColorPlanReport, "Plan couleur" },
                { RibbonItemsTorbeLorAssistant.PickerTwoCom, "Plan commercial par sélection" },
                { RibbonItemsTorbeLorAssistant.MosaiqueTwoCom, "Mosaïque commerciale" },
                { RibbonItemsTorbeLorAssistant.ReportTwoCom, "Rapport commercial" },
                { RibbonItemsTorbeLorAssistant.InitReportSettings, "Paramètres du rapport" },
                { RibbonItemsTorbeLorAssistant.SAsReport, "Rapport des surfaces" },
                { RibbonItemsTorbeLorAssistant.Booklet6Personalized, "Livret personnalisé" },
                { RibbonItemsTorbeLorAssistant.Room, "Pièce" },
                { RibbonItemsTorbeLorAssistant.Wall, "Mur" },
                { RibbonItemsTorbeLorAssistant.Roof, "Toit" },
                { RibbonItemsTorbeLorAssistant.Floor, "Sol" },
                { RibbonItemsTorbeLorAssistant.Ceiling, "Plafond" },
                { RibbonItemsTorbeLorAssistant.Door, "Porte" },
                { RibbonItemsTorbeLorAssistant.Window, "Fenêtre" },
                { RibbonItemsTorbeLorAssistant.Railing, "Garde-corps" },
                { RibbonItemsTorbeLorAssistant.Object, "Objet" },
                { RibbonItemsTorbeLorAssistant.Axonometry, "Axonométrie" },
                { RibbonItemsTorbeLorAssistant.SheetCallout, "Rappel de feuille" },
                { RibbonItemsTorbeLorAssistant.SixSLViewRoomOnlyFamilyForInstantUsage, "Vues de pièce instantanées" },
                { RibbonItemsTorbeLorAssistant.BSSM_WSRCWall, "Liste des murs" },
                { RibbonItemsTorbeLorAssistant.BSSM_WSRCRoof, "Liste des toits" },
                { RibbonItemsTorbeLorAssistant.BSSM_WSRCFloor, "Liste des sols" },
                { RibbonItemsTorbeLorAssistant.BSSM_WSRCCeiling, "Liste des plafonds" }
            };

        public enum SheetType
        {
            ETAGE,
            GROS_OEUVRE
        }

        /// <summary>The add-in's own view kinds, used in view names.</summary>
        public enum ViewType
        {
            /// <summary>
            /// The enum shares its name with Revit's ViewType, so code that imports both
            /// Autodesk.Revit.DB and this class through using static must qualify which one it
            /// means.
            /// </summary>
            FloorPlan,
            CeilingPlan,
            Elevation,
            Section,
            ThreeD,
            Schedule,
            Legend,
            Sheet
        }

        public enum GeometricalSettingsKeys
        {
            Plan_scale
        }
    }
}
