/*
 * Builds the crop box for the object-finder 3D view from the plan view's crop shape and the
 * project's levels. The crop curves become a path, and the path becomes a bounding box that
 * supplies X and Y. The height runs from the lowest to the highest level elevation.
 * CurrentDocument is set as a side effect. BbThreeDView is assigned only when every step succeeds,
 * so any false return leaves it as it was.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Visual;
using Autodesk.Revit.UI;
using DorbeRixLibraries;
using DorbeRixLibraries.Extensions;
using System;
using System.Linq;

namespace DorbeRix.TopLevelCommands.InstantRobots
{
    public class ThreeDViewCreatorRectangleUtils : ThreeDViewCreatorUtils
    {
        public override bool InitThreeDCroppedBoundingBox()
        {
            if (PlanView == null || !PlanView.IsValidObject)
            {
                return false;
            }

            CurrentDocument = PlanView.Document;
            if (CurrentDocument == null)
            {
                return false;
            }

            //init levels
            var collector = new FilteredElementCollector(CurrentDocument);
            // Sorting by ProjectElevation makes First the lowest level and Last the highest. For
            // example, levels at 0, 3 and 6 give a box from Z 0 to Z 6.
            var levels = collector.WhereElementIsNotElementType()
                                                        .OfType<Autodesk.Revit.DB.Level>()
                                                        .OrderBy(x => x.ProjectElevation)
                                                        .ToList();
            // The collector can be disposed here because ToList has already materialized the
            // levels.
            collector.Dispose();
            // Two or more levels with different elevations are required, since otherwise the box
            // would have no height.
            if (levels == null || levels.Count<2)
            {
                return false;
            }

            var higherElevationLevel = levels.Last().ProjectElevation;
            var lowerElevationLevel = levels.First().ProjectElevation;
            if (higherElevationLevel == lowerElevationLevel)
            {
                return false;
            }

            ViewCropRegionShapeManager shapeManager = PlanView.GetCropRegionShapeManager();
            if (shapeManager == null)
            {
                return false;
            }

            // Only these crop curves feed the X and Y extents of the box.
            var curveLoopList = shapeManager.GetCropShape();
            if (curveLoopList == null || !curveLoopList.Any())
            {
                return false;
            }

            var path = gUtil.ConvertIListCurveLoopToPath(curveLoopList);
            if (path == null || !path.Any())
            {
                return false;
            }

            var bb = gUtil.ConvertPathToBoundingBox(path);
            if (bb == null)
            {
                return false;
            }

            // Z comes from the level elevations, not from the plan's view range. X and Y come from
            // the box derived from the crop.
            BbThreeDView = new BoundingBoxXYZ
            {
                Max = new XYZ(bb.Max.X, bb.Max.Y, higherElevationLevel),
                Min = new XYZ(bb.Min.X, bb.Min.Y, lowerElevationLevel),
            };

            return true;
        }
    }
}
