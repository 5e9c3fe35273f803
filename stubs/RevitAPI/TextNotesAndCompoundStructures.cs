// Part of the Revit stand-in (not the real Revit API): text notes, default types, compound structures
// and wall orientation, used by the six-view robots.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ElementTypeGroup { TextNoteType }

    public partial class Document
    {
        // Stand-in: the first type of the group in the document.
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            Elements.OfType<TextNoteType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
    }

    public partial class TextNoteType : ElementType
    {
        public TextNoteType(Document doc, string name) : base(doc, name, BuiltInCategory.OST_TextNotes) { }
    }

    public partial class TextNote : Element
    {
        private TextNote(Document doc) : base(doc) { }
        public string Text { get; set; } = "";
        public XYZ Coord => ((LocationPoint)Location).Point;

        /// <summary>
        /// Unlike Revit, which throws when no transaction is open, this stub creates the note
        /// without checking for one or for a valid text note type.
        /// </summary>
        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (!(document.GetElement(viewId) is View)) throw new System.ArgumentException("viewId is not a view.");
            return new TextNote(document)
            {
                Category = document.Settings.Categories[BuiltInCategory.OST_TextNotes], OwnerViewId = viewId, TypeId = typeId,
                Text = text ?? "", Location = new LocationPoint(position), Name = "Texte"
            };
        }
    }

    public enum MaterialFunctionAssignment { Structure, Insulation, Finish2 }

    public partial class CompoundStructureLayer
    {
        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width; Function = function; MaterialId = materialId;
        }
        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; }
    }

    public partial class CompoundStructure
    {
        private List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers) =>
            new CompoundStructure { layers = layers.ToList() };
        public IList<CompoundStructureLayer> GetLayers() => layers.ToList();
    }

    // Stand-in: the type of a wall, floor, roof or ceiling, with its layers.
    public partial class HostObjAttributes : ElementType
    {
        private CompoundStructure structure;
        public HostObjAttributes(Document doc, string name, BuiltInCategory category) : base(doc, name, category) { }
        public CompoundStructure GetCompoundStructure() => structure;
        public void SetCompoundStructure(CompoundStructure value) { structure = value; Touch(); }
    }

    public partial class Wall
    {
        // Stand-in: the exterior side, to the left of the location line.
        public XYZ Orientation
        {
            get
            {
                var curve = ((LocationCurve)Location).Curve;
                var d = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                // Unlike Revit, whose orientation turns around when the wall is flipped, this stub
                // always gives the left-hand normal of the location line.
                return new XYZ(-d.Y, d.X, 0);
            }
        }
    }
}
