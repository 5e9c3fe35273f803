using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    // Trait de coupe en plan : de Start à End ; la vue regarde à gauche du trait, jusqu'à Depth pieds derrière.
    public class SectionLine
    {
        public SectionLine(XYZ start, XYZ end, double depth)
        {
            Start = new XYZ(start.X, start.Y, 0);
            End = new XYZ(end.X, end.Y, 0);
            Depth = depth;
        }

        public XYZ Start { get; }
        public XYZ End { get; }
        public double Depth { get; }
        public XYZ Middle => (Start + End) / 2;
        public double Length => Start.DistanceTo(End);
        public XYZ Direction => (End - Start).Normalize();
        public XYZ ViewDirection => Direction.CrossProduct(XYZ.BasisZ);

        // Boîte de coupe pour ViewSection.CreateSection, entre les cotes bottom et top (pieds) : le Z de la
        // boîte pointe vers l'observateur, le plan de coupe est en Max.Z et la limite lointaine en Min.Z.
        public BoundingBoxXYZ SectionBox(double bottom, double top)
        {
            var transform = Transform.Identity;
            transform.Origin = Middle;
            transform.BasisX = Direction;
            transform.BasisY = XYZ.BasisZ;
            transform.BasisZ = ViewDirection;
            return new BoundingBoxXYZ
            {
                Transform = transform,
                Min = new XYZ(-Length / 2, bottom, -Depth),
                Max = new XYZ(Length / 2, top, 0)
            };
        }
    }
}
