using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries
{
    // Géométrie et unités partagées par les robots.
    public static partial class gUtil
    {
        public const double MillimetresInFoot = 304.8;

        public static double ConvertMillimetresToFeet(double millimetres) => millimetres / MillimetresInFoot;

        // Angle du plan (sens trigonométrique), via l'extension des vues.
        public static double GetViewRotationInRadians(ViewPlan view) => view.GetViewRotationInRadians();

        public static List<XYZ> ConvertIListCurveLoopToPath(IList<CurveLoop> curveLoops)
        {
            var path = new List<XYZ>();
            if (curveLoops == null) return path;
            foreach (var loop in curveLoops)
                foreach (var curve in loop)
                    path.Add(curve.GetEndPoint(0));
            return path;
        }

        // Boîte XY (et Z) englobant les points, null si aucun point.
        public static BoundingBoxXYZ ConvertPathToBoundingBox(List<XYZ> path)
        {
            if (path == null || !path.Any()) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(path.Min(p => p.X), path.Min(p => p.Y), path.Min(p => p.Z)),
                Max = new XYZ(path.Max(p => p.X), path.Max(p => p.Y), path.Max(p => p.Z))
            };
        }

        // Rectangle autour de toutes les pièces placées, agrandi de offsetMm ; null sans pièce.
        public static CurveLoop GetAllRoomsOffsetCropRegion(Document doc, double offsetMm)
        {
            BoundingBoxXYZ box;
            using (var collector = new FilteredElementCollector(doc))
            {
                box = RoomsBox(collector.OfCategory(BuiltInCategory.OST_Rooms).OfType<Room>(), ConvertMillimetresToFeet(offsetMm));
            }
            if (box == null) return null;
            return RectangleLoop(new XYZ(box.Min.X, box.Min.Y, 0), new XYZ(box.Max.X, box.Max.Y, 0));
        }

        // Union of the rooms' boxes, widened by the offset (feet) in X and Y only; null when no room has a box.
        public static BoundingBoxXYZ RoomsBox(IEnumerable<Room> rooms, double offset)
        {
            var boxes = rooms.Select(x => x.get_BoundingBox(null)).Where(x => x != null).ToList();
            if (!boxes.Any()) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X) - offset, boxes.Min(b => b.Min.Y) - offset, boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X) + offset, boxes.Max(b => b.Max.Y) + offset, boxes.Max(b => b.Max.Z))
            };
        }

        public static CurveLoop RectangleLoop(XYZ min, XYZ max)
        {
            var p1 = new XYZ(min.X, min.Y, min.Z);
            var p2 = new XYZ(max.X, min.Y, min.Z);
            var p3 = new XYZ(max.X, max.Y, min.Z);
            var p4 = new XYZ(min.X, max.Y, min.Z);
            return CurveLoop.Create(new List<Curve>
            {
                Line.CreateBound(p1, p2), Line.CreateBound(p2, p3), Line.CreateBound(p3, p4), Line.CreateBound(p4, p1)
            });
        }

        // Coupe en travers du mur, au milieu : la ligne traverse l'épaisseur (plus la marge, au moins
        // minSectionWidthHeightMm) et la vue regarde le long du mur.
        public static List<SectionLine> GetWallListOffsetSectionLine(Wall wall, double verticalOffsetCm, int minSectionWidthHeightMm)
        {
            var list = new List<SectionLine>();
            if (!(wall?.Location is LocationCurve locationCurve)) return list;
            var curve = locationCurve.Curve;
            var start = curve.GetEndPoint(0);
            var end = curve.GetEndPoint(1);
            var direction = (end - start).Normalize();
            var normal = new XYZ(-direction.Y, direction.X, 0);
            var middle = (start + end) / 2;
            var half = Math.Max(wall.Width / 2 + ConvertMillimetresToFeet(verticalOffsetCm * 10), ConvertMillimetresToFeet(minSectionWidthHeightMm) / 2);
            list.Add(new SectionLine(middle - normal * half, middle + normal * half, ConvertMillimetresToFeet(minSectionWidthHeightMm)));
            return list;
        }

        // Coupe au milieu d'un toit, sol ou plafond, le long de sa plus grande dimension, marge offsetMm.
        public static List<SectionLine> GetRoofFloorCeilingListOffsetSectionLine(ElementId elementId, double offsetMm, Document doc)
        {
            var list = new List<SectionLine>();
            var box = doc.GetElement(elementId)?.get_BoundingBox(null);
            if (box == null) return list;
            var offset = ConvertMillimetresToFeet(offsetMm);
            var center = (box.Min + box.Max) / 2;
            var depth = ConvertMillimetresToFeet(500);
            if (box.Max.X - box.Min.X >= box.Max.Y - box.Min.Y)
                list.Add(new SectionLine(new XYZ(box.Min.X - offset, center.Y, 0), new XYZ(box.Max.X + offset, center.Y, 0), depth));
            else
                list.Add(new SectionLine(new XYZ(center.X, box.Max.Y + offset, 0), new XYZ(center.X, box.Min.Y - offset, 0), depth));
            return list;
        }
    }

    public static partial class Util
    {
        public static double MmToFoot(double millimetres) => gUtil.ConvertMillimetresToFeet(millimetres);
    }
}
