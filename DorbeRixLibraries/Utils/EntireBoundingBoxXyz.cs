using System;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Utils
{
    // Boîte englobante de plusieurs boîtes (par ex. toutes les pièces), agrandie d'une marge en mètres.
    public class EntireBoundingBoxXyz
    {
        private const double FeetPerMetre = 1 / 0.3048;
        private XYZ min;
        private XYZ max;

        public double OffsetInM { get; set; }

        // faux tant qu'aucune boîte utilisable n'a été ajoutée
        public bool IsCorrect => min != null && max != null;

        public BoundingBoxXYZ BoundingBoxXYZ
        {
            get
            {
                if (!IsCorrect) return null;
                double offset = OffsetInM * FeetPerMetre;
                return new BoundingBoxXYZ
                {
                    Transform = Transform.Identity,
                    Min = new XYZ(min.X - offset, min.Y - offset, min.Z - offset),
                    Max = new XYZ(max.X + offset, max.Y + offset, max.Z + offset)
                };
            }
        }

        // une pièce non placée n'a pas de boîte : elle est ignorée
        public void ExpandBoundingBoxXyz(BoundingBoxXYZ bb)
        {
            if (bb?.Min == null || bb.Max == null) return;
            Transform transform = bb.Transform ?? Transform.Identity;
            foreach (double x in new[] { bb.Min.X, bb.Max.X })
            foreach (double y in new[] { bb.Min.Y, bb.Max.Y })
            foreach (double z in new[] { bb.Min.Z, bb.Max.Z })
            {
                XYZ p = transform.OfPoint(new XYZ(x, y, z));
                min = min == null ? p : new XYZ(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
                max = max == null ? p : new XYZ(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
            }
        }
    }
}
