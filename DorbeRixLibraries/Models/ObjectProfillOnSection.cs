/*
 * Computes a model-space point at the centre of each layer where the section view cuts the
 * element, for a wall, floor, roof or ceiling whose type has a compound structure. The points are
 * kept in MaterialCenterModels in layer order. The constructor does all the measuring. The tag
 * methods then place tag heads relative to the view's crop box, using any ShortTag already set on
 * the layer entries. When the view, element or compound structure is missing, the list stays
 * empty.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    // Couches de la structure composée d'un mur, sol, toit ou plafond telles que la coupe les montre,
    // et rangement des étiquettes de matériau dans le cadre de la vue.
    public class ObjectProfillOnSection
    {
        private readonly View sectionView;

        public ObjectProfillOnSection(ElementId elementId, View sectionView)
        {
            this.sectionView = sectionView;
            var doc = sectionView?.Document;
            var element = doc?.GetElement(elementId);
            var structure = (doc?.GetElement(element?.GetTypeId() ?? ElementId.InvalidElementId) as HostObjAttributes)?.GetCompoundStructure();
            if (element == null || structure == null) return;
            var layers = structure.GetLayers();
            var box = element.get_BoundingBox(null);
            var cut = CutPoint(element, box);
            // done is the total width of the layers already placed, so each layer's centre sits
            // half its own width beyond it.
            double done = 0;
            for (var i = 0; i < layers.Count; i++)
            {
                var width = layers[i].Width;
                XYZ center;
                if (element is Wall wall)
                {
                    // les couches vont de la face extérieure vers l'intérieur
                    var exterior = cut + wall.Orientation * (wall.Width / 2);
                    // Example: for a 0.9 ft wall with layers of 0.1 and 0.8, layer 0 is centred
                    // 0.05 inside the exterior face and layer 1 is centred 0.5 inside it, that is
                    // 0.05 past the cut point on the interior side.
                    center = exterior - wall.Orientation * (done + width / 2);
                }
                else
                {
                    // Other hosts stack their layers downward from the top of the bounding box,
                    // keeping the cut point's X and Y.
                    center = new XYZ(cut.X, cut.Y, box.Max.Z - done - width / 2);
                }
                MaterialCenterModels.Add(new MaterialCenterModel
                {
                    LayerNumber = i,
                    MaterialId = (int)layers[i].MaterialId.Value,
                    MaterialWidth = width,
                    MaterialCenter = center
                });
                done += width;
            }
        }

        public List<MaterialCenterModel> MaterialCenterModels { get; } = new List<MaterialCenterModel>();

        // Point de la coupe sur l'axe de l'élément, à mi-hauteur.
        private XYZ CutPoint(Element element, BoundingBoxXYZ box)
        {
            var origin = sectionView.Origin;
            // The height is the middle of the bounding box, or the view origin's height when the
            // element has no box.
            var z = box == null ? origin.Z : (box.Min.Z + box.Max.Z) / 2;
            if (element.Location is LocationCurve locationCurve)
            {
                // the section origin brought onto the location line
                var start = locationCurve.Curve.GetEndPoint(0);
                var direction = (locationCurve.Curve.GetEndPoint(1) - start).Normalize();
                // along is the horizontal offset from the curve start to the view origin, measured
                // along the curve, so the point is the foot of the perpendicular from the origin;
                // it is not clamped to the curve's ends.
                var along = new XYZ(origin.X - start.X, origin.Y - start.Y, 0).DotProduct(direction);
                var point = start + direction * along;
                return new XYZ(point.X, point.Y, z);
            }
            return new XYZ(origin.X, origin.Y, z);
        }

        // Coin haut droit du cadre, en coordonnées du modèle, retrait de 'inset' pieds.
        private XYZ CropCorner(bool right, double inset, double down)
        {
            var crop = sectionView.CropBox;
            // The crop box is in the view's own coordinates. right picks the Max or Min X edge
            // moved inward by inset, and Y is measured down from the top edge by inset plus down.
            // Transform then brings the point into the model.
            var local = new XYZ(right ? crop.Max.X - inset : crop.Min.X + inset, crop.Max.Y - inset - down, 0);
            return crop.Transform.OfPoint(local);
        }

        public void MoveLargeTagTopRightViewBorder(IndependentTag tag)
        {
            if (tag == null || sectionView == null) return;
            tag.TagHeadPosition = CropCorner(true, gUtil.ConvertMillimetresToFeet(300), 0);
        }

        public void SpreadTagsByVerticalAligneByLeftViewBorder()
        {
            if (sectionView == null) return;
            // Tag heads sit 300 in from the crop edge and 400 lower per tag, both passed through
            // gUtil.ConvertMillimetresToFeet; the third tag (i = 2) sits 800 below the first.
            var step = gUtil.ConvertMillimetresToFeet(400);
            // Only layers that already have a ShortTag are moved, in layer order.
            var tags = MaterialCenterModels.Where(x => x.ShortTag != null).ToList();
            for (var i = 0; i < tags.Count; i++)
                tags[i].ShortTag.TagHeadPosition = CropCorner(false, gUtil.ConvertMillimetresToFeet(300), i * step);
        }
    }
}
