using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    // Une couche coupée : son numéro, son matériau, son épaisseur et le point où l'étiqueter.
    public class MaterialCenterModel
    {
        public int LayerNumber { get; set; }
        public int MaterialId { get; set; }
        public double MaterialWidth { get; set; }
        public XYZ MaterialCenter { get; set; }
        public IndependentTag ShortTag { get; set; }
    }
}
