/*
 * Drives ThreeDViewCreatorUtils through the object-finder sequence on a Revit document built in
 * code. The sequence picks an element on the active floor plan, reads its category and material,
 * and boxes all placed rooms. It then creates the 3D view, copies the plan's graphics, sets
 * halftone and applies on/off filters. Model supplies what the steps look up by name: an existing
 * view named like the new one, the TorbeLor 3D view type, the explorer template and a solid fill.
 * The other tests vary one input, such as the active view, the plan rotation, the template or the
 * rooms, and check where the sequence stops or what changes.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily;
using DorbeRix.TopLevelCommands.InstantRobots;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using Xunit;

namespace DorbeRix.Tests
{
    // ShowObjectFinder3DView after its hint window: the same ThreeDViewCreatorUtils steps, in its order.
    public class ObjectFinderTests
    {
        /// <summary>
        /// The created view is looked up and replaced by this name; the filters below are found by
        /// theirs.
        /// </summary>
        private const string ViewName = "xx-TorbeLor-Preview-ThreeDExplorer";
        private const string TemplateName = "xx-TorbeLor-TypeExplorer";
        private const string FilterOn = "xx-TorbeLor-TypeExplorer-FilteOn";
        private const string FilterOff = "xx-TorbeLor-TypeExplorer-FilteOff";
        /// <summary>
        /// 5 m in feet (0.3048 m per foot), about 16.40 ft: the margin the section box adds around
        /// the rooms.
        /// </summary>
        private const double OffsetFt = 5 / 0.3048;

        // Two placed rooms and an unplaced one, two wall types with their Model value, a TorbeLor 3D
        // type, the explorer template, a solid fill, a floor plan (furniture hidden) as active view,
        // and a 3D view left by an earlier run.
        private sealed class Model
        {
            public readonly Document Doc = new Document("Immeuble");
            public readonly UIDocument UiDoc;
            public readonly ViewPlan Plan;
            public readonly ViewFamilyType TorbeLor3D;
            public readonly View3D Template, OldView;
            public readonly Wall Wall, OtherWall;
            public readonly FillPatternElement Solid;

            public Model(bool withTemplate = true)
            {
                var level = new Level(Doc, "RDC", 0);
                // A plain 3D view type exists as well, so the assertions can tell that the
                // TorbeLor type is the one chosen.
                new ViewFamilyType(Doc, "Vue 3D", ViewFamily.ThreeDimensional);
                TorbeLor3D = new ViewFamilyType(Doc, "xx-TorbeLor", ViewFamily.ThreeDimensional);
                if (withTemplate) Template = new View3D(Doc, TemplateName) { IsTemplate = true };
                // An older view already named ViewName, which view creation must remove.
                OldView = new View3D(Doc, ViewName);
                Solid = new FillPatternElement(Doc, "<Remplissage de solide>", true);
                new Room(Doc, level, "Séjour", "1", 0, new XYZ(0, 0, 0), new XYZ(20, 15, 9));
                new Room(Doc, level, "Chambre", "2", 0, new XYZ(20, -4, 0), new XYZ(35, 12, 9));
                // With its box cleared this room counts as unplaced; the placed rooms span x
                // 0..35, y −4..15 and z 0..9.
                new Room(Doc, level, "Cellier", "3", 0, new XYZ(500, 500, 0), new XYZ(510, 510, 9)).BoundingBox = null;
                // Each wall type carries its own Model value; the filters split walls by the
                // picked wall's value, BA-200.
                Wall = new Wall(Doc, WallType("Voile BA 20", "BA-200").Id, level, new XYZ(0, 0, 0), new XYZ(20, 0.66, 9));
                OtherWall = new Wall(Doc, WallType("Voile BA 16", "BA-160").Id, level, new XYZ(0, 15, 0), new XYZ(20, 15.5, 9));
                Plan = new ViewPlan(Doc, ViewType.FloorPlan, level, "RDC");
                // Furniture hidden in the plan shows whether graphic settings reach the 3D view.
                Plan.SetCategoryHidden(new ElementId(BuiltInCategory.OST_Furniture), true);
                UiDoc = new UIDocument(Doc) { ActiveView = Plan };
            }

            private ElementType WallType(string name, string model)
            {
                var type = new ElementType(Doc, name, BuiltInCategory.OST_Walls);
                // The Model value the filters compare against.
                type.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL).Set(model);
                return type;
            }
        }

        // the steps before the view, as in the command; the room box is left null when it fails
        private static ThreeDViewCreatorUtils PickedAndBoxed(Model m)
        {
            // Picks are queued, and clearing first keeps a pick left by another test from being
            // taken.
            Selection.ClearQueues();
            Selection.QueuePick(m.Wall);
            var creator = new ThreeDViewCreatorUtils { PlanView = m.Plan };
            creator.PickElementOnScreen();
            creator.InitCategoryAndMaterial();
            creator.InitThreeDCroppedBoundingBoxAllRooms();
            return creator;
        }

        [Fact]
        public void PickedWall_Gives3DViewBoxedOnRoomsWithTemplateFiltersAndActivation()
        {
            var m = new Model();
            Selection.ClearQueues();
            Selection.QueuePick(m.Wall);

            // The active view is cast with as, so a non-plan view leaves PlanView null.
            var creator = new ThreeDViewCreatorUtils { PlanView = m.UiDoc.ActiveView as ViewPlan };
            // Returns true when the active view is a floor plan.
            Assert.True(creator.CheckAndInformUserViewIsNotPlanView());
            Assert.True(creator.PickElementOnScreen());
            Assert.True(creator.InitCategoryAndMaterial());
            Assert.True(creator.InitThreeDCroppedBoundingBoxAllRooms());
            Assert.True(creator.CreateThreeDView(ViewName, TemplateName));
            // Copies the plan's graphics, such as the hidden furniture category, onto the new view
            // before halftone and filters are set.
            m.Plan.CopyGraphicSettingsFromOneViewToOther(creator.ThreeDView);
            creator.SetHalftoneForPickedObjectCategory(false);
            creator.ApplyFiltersToView();
            m.UiDoc.ActiveView = creator.ThreeDView;

            View3D view = creator.ThreeDView;
            Assert.False(m.OldView.IsValidObject);
            Assert.Equal(view.Id, m.Doc.Elements.OfType<View3D>().Single(v => v.Name == ViewName).Id);
            Assert.Equal(m.TorbeLor3D.Id, view.GetTypeId());
            Assert.Equal(view.Id, m.UiDoc.ActiveView.Id);

            // section box: both placed rooms, plus 5 m on every side; the unplaced room is ignored
            BoundingBoxXYZ box = view.GetSectionBox();
            Assert.True(view.IsSectionBoxActive);
            // Rooms' union widened by OffsetFt ≈ 16.40: Min.X ≈ −16.40, Min.Y ≈ −20.40, Max.X ≈
            // 51.40, Max.Y ≈ 31.40, and the 9 ft room top becomes ≈ 25.40.
            Assert.Equal(-OffsetFt, box.Min.X, 6);
            Assert.Equal(-4 - OffsetFt, box.Min.Y, 6);
            Assert.Equal(35 + OffsetFt, box.Max.X, 6);
            Assert.Equal(15 + OffsetFt, box.Max.Y, 6);
            Assert.Equal(9 + OffsetFt, box.Max.Z, 6);
            // The section box alone limits the view; the crop box stays off.
            Assert.False(view.CropBoxActive);

            // unrotated plan: the eye looks along 125° horizontally and 25° down
            XYZ forward = view.GetOrientation().ForwardDirection;
            // Heading comes from atan2 of the forward vector's X and Y, pitch from the arcsine of
            // its Z.
            Assert.Equal(125, Math.Atan2(forward.Y, forward.X) * 180 / Math.PI, 6);
            Assert.Equal(-25, Math.Asin(forward.Z) * 180 / Math.PI, 6);

            Assert.Equal(m.Template.Id, view.ViewTemplateId);
            Assert.True(view.GetCategoryHidden(new ElementId(BuiltInCategory.OST_Furniture)));
            // With false, the picked wall's category keeps full tone.
            Assert.False(view.GetCategoryOverrides(new ElementId(BuiltInCategory.OST_Walls)).Halftone);

            var filters = view.GetFilters().Select(id => (ParameterFilterElement)m.Doc.GetElement(id)).ToList();
            var on = filters.Single(f => f.Name == FilterOn);
            var off = filters.Single(f => f.Name == FilterOff);
            // The on filter covers walls only and matches Model value BA-200 but not BA-160; the
            // off filter matches the reverse.
            Assert.Equal(new[] { new ElementId(BuiltInCategory.OST_Walls) }, on.GetCategories());
            Assert.True(on.Matches(m.Wall));
            Assert.False(on.Matches(m.OtherWall));
            Assert.True(off.Matches(m.OtherWall));
            Assert.False(off.Matches(m.Wall));
            OverrideGraphicSettings onGraphics = view.GetFilterOverrides(on.Id);
            // Matching elements get red projection lines and the solid fill; the rest is 99 %
            // transparent and halftone, so the picked type stands out.
            Assert.Equal(new Color(255, 0, 0), onGraphics.ProjectionLineColor);
            Assert.Equal(m.Solid.Id, onGraphics.SurfaceForegroundPatternId);
            Assert.Equal(99, view.GetFilterOverrides(off.Id).Transparency);
            Assert.True(view.GetFilterOverrides(off.Id).Halftone);
        }

        [Fact]
        public void MaterialExplorerOfTheList_HighlightsTheTypesHoldingTheMaterial()
        {
            var m = new Model();
            var brick = new Material(m.Doc, "Brique");
            // Only the first wall's volumes include brick, so the filters should pick out its type
            // alone.
            m.Wall.MaterialVolumes[brick.Id] = 1;
            // its list page cannot load here (no WPF): the helper reports it and keeps the document
            var helper = new SixVnSheetListTableAndBunchCreateHelper(Constants.RibbonItemsTorbeLorAssistant.BSSM_WSRCWall,
                new ExternalCommandData(new UIApplication(m.Doc.Application) { ActiveUIDocument = m.UiDoc }));

            // The filters are read from the document afterwards, not from a view.
            helper.OpenMaterialTypeExplorer(brick, m.Doc.Settings.Categories[BuiltInCategory.OST_Walls]);

            var filters = m.Doc.Elements.OfType<ParameterFilterElement>().ToList();
            Assert.True(filters.Single(f => f.Name == FilterOn).Matches(m.Wall));
            Assert.False(filters.Single(f => f.Name == FilterOn).Matches(m.OtherWall));
            Assert.False(filters.Single(f => f.Name == FilterOff).Matches(m.Wall));
        }

        [Fact]
        public void NonPlanActiveView_IsRefused()
        {
            var m = new Model();
            // A 3D view is active, so the as cast below gives a null PlanView.
            m.UiDoc.ActiveView = m.OldView;
            TaskDialog.Log.Clear();

            var creator = new ThreeDViewCreatorUtils { PlanView = m.UiDoc.ActiveView as ViewPlan };

            Assert.False(creator.CheckAndInformUserViewIsNotPlanView());
            // One dialog says the active view must be a floor plan; its text is logged rather than
            // shown.
            Assert.Equal("TorbeLor: La vue active doit être un plan d'étage pour utiliser ce robot", TaskDialog.Log.Single());
        }

        [Fact]
        public void RotatedPlan_TurnsThe3DEyeWithIt()
        {
            var m = new Model();
            // Turns the plan 90° counterclockwise, so its right direction points along +Y.
            m.Plan.RightDirection = XYZ.BasisY;
            var creator = PickedAndBoxed(m);
            Assert.True(creator.CreateThreeDView(ViewName, TemplateName));

            XYZ forward = creator.ThreeDView.GetOrientation().ForwardDirection;
            // The heading turns with the plan: 125° + 90° = 215°, which atan2 reports as −145°.
            Assert.Equal(-145, Math.Atan2(forward.Y, forward.X) * 180 / Math.PI, 6);

            // the box turned with the plan, then moved onto a picked centre
            creator.RotateSectionBoxAccordingToPlanRotation();
            creator.CenterPickedBox = new XYZ(30, 40, 0);
            creator.TranslateSectionBox();
            BoundingBoxXYZ box = creator.ThreeDView.GetSectionBox();
            // The section box has its own transform, so its centre is mapped to model coordinates
            // before comparing.
            XYZ centre = box.Transform.OfPoint((box.Min + box.Max) / 2);
            Assert.Equal(30, centre.X, 6);
            Assert.Equal(40, centre.Y, 6);
        }

        [Fact]
        public void PlanWithoutLevelOfItsOwn_TakesItsLimitsFromItsViewRange()
        {
            var m = new Model();
            m.Plan.LevelId = ElementId.InvalidElementId;
            var limits = new ViewRangeLimits(m.Plan);

            // With no level, ViewLevel is null and TopLimit is the top clip offset alone, with no
            // level elevation added.
            Assert.Null(limits.ViewLevel);
            Assert.Equal(m.Plan.GetViewRange().GetOffset(PlanViewPlane.TopClipPlane), limits.TopLimit, 6);
        }

        [Fact]
        public void MissingTemplate_IsLoadedFromTheExampleModel()
        {
            // No template named TemplateName exists at the start.
            var m = new Model(withTemplate: false);
            var creator = PickedAndBoxed(m);
            Assert.True(creator.CreateThreeDView(ViewName, TemplateName));

            // The view still ends with a 3D template of that name.
            var template = (View)m.Doc.GetElement(creator.ThreeDView.ViewTemplateId);
            Assert.True(template.IsTemplate);
            Assert.Equal(TemplateName, template.Name);
            Assert.Equal(ViewType.ThreeD, template.ViewType);
        }

        [Fact]
        public void EarlierViewStillActive_PlanIsActivatedBeforeItIsRemoved()
        {
            var m = new Model();
            m.UiDoc.ActiveView = m.OldView;
            var creator = PickedAndBoxed(m);
            Assert.True(creator.CreateThreeDView(ViewName, TemplateName));

            Assert.False(m.OldView.IsValidObject);
            // The plan is made active, the old view removed, and the new view takes its name.
            Assert.Equal(m.Plan.Id, m.UiDoc.ActiveView.Id);
            Assert.Equal(ViewName, creator.ThreeDView.Name);
        }

        [Fact]
        public void NoPlacedRoom_StopsBeforeTheView()
        {
            var m = new Model();
            // Clearing every room box leaves no placed room to frame.
            foreach (Room room in m.Doc.Elements.OfType<Room>()) room.BoundingBox = null;
            var creator = PickedAndBoxed(m);

            // The box step fails and leaves BbThreeDView null, so view creation refuses and the
            // older view is not deleted.
            Assert.False(creator.InitThreeDCroppedBoundingBoxAllRooms());
            Assert.Null(creator.BbThreeDView);
            Assert.False(creator.CreateThreeDView(ViewName, TemplateName));
            Assert.True(m.OldView.IsValidObject);
        }
    }
}
