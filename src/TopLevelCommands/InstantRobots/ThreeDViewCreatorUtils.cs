using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using static DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DorbeRix.TopLevelCommands.InstantRobots
{
    public class ThreeDViewCreatorUtils : SixViewFamilyUtility
    {
        public ViewPlan PlanView { get; set; }               // informations sur la vue en plan ayant le focus
        public View3D ThreeDView { get; set; }               // vue 3D que l'on va créer
        public XYZ CenterPickedBox { get; set; } 
        public BoundingBoxXYZ BbThreeDView { get; set; }     // délimitation de l'axo

        public Autodesk.Revit.DB.Element PickedElement { get; set; }   

        public Autodesk.Revit.DB.Material Material { get; set; }  // matériau de la sélection
        public Autodesk.Revit.DB.Category Category { get; set; }  // catégorie de la sélection

        public bool InitCategoryAndMaterial()
        {
            if (PickedElement == null || !PickedElement.IsValidObject) return false;
            Category = (
                PickedElement is Autodesk.Revit.DB.Material ? 
                    CategoriesWithParticularMaterial().FirstOrDefault() : 
                    PickedElement?.Category);
            Material = PickedElement as Autodesk.Revit.DB.Material;
            return (Category != null);

        }
        const double AllRoomsOffsetInM = 5.0;   // marge en mètre lorsque l'on base l'axo sur les Pièces

        public virtual bool CheckAndInformUserViewIsNotPlanView()
        {
            if (PlanView != null && PlanView.IsValidObject)
                return true;
            // sinon on avertit l'utilisateur
            TaskDialog.Show("TorbeLor", "La vue active doit être un plan d'étage pour utiliser ce robot");   
            return false;
        }

        // on recentre la section box sur le point central de PickedBox
        // Translate SectionBox
        public virtual void TranslateSectionBox()
        {
            if (CenterPickedBox == null) return;
            if (PlanView == null) return;
            if (ThreeDView == null) return;

            BoundingBoxXYZ sectionBox = ThreeDView.GetSectionBox();

            // centre courant de la boîte englobante de la section box
            XYZ oldCenterSectionBox = (sectionBox.Max + sectionBox.Min) / 2;

            // centre courant de la boîte englobante de la section box
            XYZ oldTmpCenterSectionBox = (sectionBox.Transform.OfPoint(sectionBox.Max) + sectionBox.Transform.OfPoint(sectionBox.Min)) / 2;

            // hauteur de mon ancien centre de section box
            XYZ pointUsedForZ = oldTmpCenterSectionBox;

            // dorénavant j'ai un nouveau point XZ = Centre de PickedBox, et Z = z de la section box
            XYZ pointUsedForXy = new XYZ(CenterPickedBox.X, CenterPickedBox.Y, oldTmpCenterSectionBox.Z);

            // calcul de la transformation de la section box pour obtenir la meilleure axo
            // en utilisant le nouveau centre de la section box et l'ancien
            Transform trf = Transform.CreateTranslation(pointUsedForXy - pointUsedForZ);

            // Applies the world-space translation after the box's own transform, so the box keeps
            // its size and rotation and only its origin moves. The XY offset comes from the picked
            // centre and the Z offset is zero, so the height stays as it was.
            sectionBox.Transform = trf.Multiply(sectionBox.Transform);

            using (Transaction t = new Transaction(PlanView.Document, "translate"))
            {
                t.Start();
                ThreeDView.SetSectionBox(sectionBox);
                t.Commit();
            }

        }
        /// <summary>
        /// Gets the new coordinates of a point after a transformation in 3D space.
        /// </summary>
        /// <param name="point">The XYZ coordinates of the point.</param>
        /// <param name="transform">The transformation to apply.</param>
        /// <returns>The transformed XYZ point.</returns>
        public XYZ TransformPoint(XYZ point, Transform transform)
        {
            double x = point.X;
            double y = point.Y;
            double z = point.Z;

            // base vectors
            var xVec = transform.BasisX;
            var yVec = transform.BasisY;
            var zVec = transform.BasisZ;

            // origin of the transformation
            var origin = transform.Origin;

            // new coordinates after transformation
            double newX = x * xVec.X + y * yVec.X + z * zVec.X + origin.X;
            double newY = x * xVec.Y + y * yVec.Y + z * zVec.Y + origin.Y;
            double newZ = x * xVec.Z + y * yVec.Z + z * zVec.Z + origin.Z;

            return new XYZ(newX, newY, newZ);
        }

        // rotation de la section box en fonction de l'angle de la vue en plan / Horizontale
        public virtual void RotateSectionBoxAccordingToPlanRotation()
        {
            if (PlanView == null) return;
            if (ThreeDView == null) return;

            BoundingBoxXYZ sectionBox = ThreeDView.GetSectionBox();
            // centre courant de la boîte englobante de la section box
            XYZ oldCenterSectionBox = (sectionBox.Max + sectionBox.Min) / 2;

            XYZ pointCible = oldCenterSectionBox;

            XYZ pointSurAxeOz = new XYZ(0, 0, 1);
            double a = PlanView.GetViewRotationInRadians();

            // Rotates about the world Z axis through the box centre by minus the plan rotation, so
            // the 3D crop turns the same way as the plan on screen. This centre is taken from the
            // local Max and Min, not from the transformed points.
            Transform trf = Transform.CreateRotationAtPoint(pointSurAxeOz, -1 * a, pointCible);

            sectionBox.Transform = sectionBox.Transform.Multiply(trf);

            using (Transaction t = new Transaction(PlanView.Document, "rotate"))
            {
                t.Start();
                ThreeDView.SetSectionBox(sectionBox);
                t.Commit();
            }
        }

        // Rotate Section Box
        public void RotateSectionBox(Autodesk.Revit.DB.View threeDView, double frontAngle)
        {
            if (threeDView == null) return;
            // la condition arrêtant les calculs grâce à l'alerte configurée dans le Form
            if (frontAngle == 0) return;
            // Section boxes exist only on View3D, so any other view type is left unchanged.
            if (!(threeDView is View3D settingViewThreeD)) return;
            Document doc = settingViewThreeD.Document;

            // Obtenir la section box actuelle
            BoundingBoxXYZ sectionBox = settingViewThreeD.GetSectionBox();

            // pivot de rotation
            XYZ pivotPoint = new XYZ(0, 0, 0);

            // axe de rotation
            XYZ pointSurAxeOz = new XYZ(0, 0, 1);

            // Angle de rotation
            double a = -1 * frontAngle;

            // Rotation autour de l'axe Z
            Transform trf = Transform.CreateRotationAtPoint(pointSurAxeOz, a, pivotPoint);

            // The pivot is the world origin, not the box centre. A box far from the origin is
            // swung around the origin as well as turned.
            sectionBox.Transform *= trf;

            // Appliquez la transformation à la section box
            using (Transaction t = new Transaction(doc, "rotate"))
            {
                t.Start();
                settingViewThreeD.SetSectionBox(sectionBox);
                t.Commit();
            }
        }

        public virtual bool InitThreeDCroppedBoundingBox()
        {
            CenterPickedBox = new XYZ();
            // Si ma vue active n'est pas une vue en plan c'est mort...
            if (PlanView == null)
                return false;

            // La vue active
            UIDocument uidoc = new UIDocument(PlanView.Document);

            // Je verifie bien que je travaille sur la vue active si ce n'est pas le cas 
            if (uidoc == null || !uidoc.IsValidObject)
                //c'est mort
                return false;

            //rectangle de sélection -> plage de Z:
            PickedBox pickedBox = null;
            try
            {
                pickedBox = uidoc.Selection.PickBox(PickBoxStyle.Crossing, "Dessinez un rectangle avec votre souris pour délimiter l'axonométrie.");
            }
            catch (Exception)
            {
                // PickBox throws when the user presses Escape, so a cancelled pick simply aborts
                // the command.
                return false;
            }
            if (pickedBox == null)
                return false;
            //centre au milieu 
            CenterPickedBox = (pickedBox.Max + pickedBox.Min) / 2;

            // ma cropbox en Coordonnées des murs !
            ViewRangeLimits rangeLimits = new ViewRangeLimits(PlanView);

            //Si le plan n'as pas de niveau associé alors pas de détection des plages de Z donc annulé
            if (rangeLimits.ViewLevel == null)
                return false;

            // ========== Calcul Z ============
            //Positionne la hauteur de l'axo sur la Limite Supérieure du plan
            double topZLimitation = rangeLimits.TopLimit;
            double bottomZlimitation = rangeLimits.BottomLimit;
            // ========== Calcul XY ============
            //Transforme les coordonnée du centre de la sélection sur le rectangle en coordonnée dans l'espace de la CropBox
            // La rectangle de sélection nous donne des coordonnée dans l'espace de l'écran nous devons donc le convertir dans l'espace des murs
            //Inversion de la matrice de transformation
            Transform inverseMatrix = PlanView.CropBox.Transform.Inverse;
            //Application de la matrice à mes positions XY
            XYZ boxMaximumPositionXY = inverseMatrix.OfPoint(pickedBox.Max);
            XYZ boxMinimumPositionXY = inverseMatrix.OfPoint(pickedBox.Min);

            // positionnement de la bounding box de l'axo
            BbThreeDView = new BoundingBoxXYZ
            {
                Max = new XYZ(boxMaximumPositionXY.X, boxMaximumPositionXY.Y, topZLimitation),
                Min = new XYZ(boxMinimumPositionXY.X, boxMinimumPositionXY.Y, bottomZlimitation)
            };
            return true;
        }

        // pour Debug seulement
        public void DrawTwoDiagonalsForRectangle(Document doc, XYZ max, XYZ min)
        {

        }

        // Création de la vue 3D Isométrique via les bounding box et Init 3D view
        public virtual bool CreateThreeDView(string viewName, string templateName = null)
        {
            if (BbThreeDView == null)
                return false;
            if (string.IsNullOrEmpty(viewName))
                return false;
            // The first available document wins: the material's, then the picked element's, then
            // the plan's. All three are expected to be the same project.
            Document doc = (Material?.Document ??
                            PickedElement?.Document ??
                            PlanView?.Document);

            if (doc == null) return false;

            // ---------- Creation of the 3D view ------------
            ViewFamilyType viewFamilyType3D = ViewUtils.TorbelorViewFamilyType(doc, ViewFamily.ThreeDimensional);
            
            if (viewFamilyType3D == null) return false;

            // -------- On efface les vues avec les mêmes noms ------
            ViewUtils.SetActiveView(doc, viewName);
            ThreeDView = null;
            using (Transaction t = new Transaction(doc))
            {
                t.Start("Create 3D view");

                // ======= Creation de la Vue en 3D =======
                ThreeDView = View3D.CreateIsometric(doc, viewFamilyType3D.Id);

                // Returning here leaves the using block without Commit. Disposing a started
                // transaction rolls it back, so nothing is created.
                if (ThreeDView == null)
                    return false;

                //============ Modifier l'orientation de la vue ============

                double horApHzd = 125, verApVzd = -25;

                double horizontalAngle = (PlanView != null ? 
                        PlanView.GetHorizontalAngleFromBaseViewOrientation() : 
                        horApHzd);

                XYZ eyesPosition = XYZ.Zero;
                

                // SetViewOrientation writes to ThreeDView, so it must come after the view exists
                // and inside the open transaction.
                SetViewOrientation(horizontalAngle, verApVzd, eyesPosition);
                
                // Les lignes coupées sont en valeurs absolues attention à rejetter les geometries en dehors des crop box
                Parameter farClipActiveParam = ThreeDView.LookupParameter("Far Clip Active");
                // The far clip is turned off so that clipping depends only on the section box and
                // nothing beyond it is cut.
                farClipActiveParam?.Set(0);

                //============ Ajouter la cropbox ============
                AddSectionCropBox3DView();

                // Renommer la vue
                ViewUtils.RenameView(ThreeDView, viewName, DorbeRixLibraries.Constants.ViewType.ThreeD);

                // desactiver les boites de découpage
                ThreeDView.CropBoxActive = false;
                // Cacher les bounding box
                ThreeDView.CropBoxVisible = false;
                
                t.Commit();
            }
            // The template is applied in its own transaction, after the creation transaction has
            // been committed.
            ApplyTemplateThreeDView(templateName);
            return true;
        }

        public virtual void AddSectionCropBox3DView()
        {
            if (ThreeDView == null)
                return;
            if (BbThreeDView == null)
                return;

            // The loop is drawn at Z = 0, so only its X and Y are used here. The height comes from
            // BbThreeDView separately.
            var curveLoop = GetCurveLoopFromBoundingBox(BbThreeDView);
            if (curveLoop == null || !curveLoop.Any()) return;
            var curveArray = new CurveArray();
            var filteredList = new List<XYZ>();

            foreach (Curve curve in curveLoop)
            {
                curveArray.Append(curve);
            }
            //Eviter les doublons
            foreach (Curve curve in curveArray)
            {
                // Taking only the start point of each segment gives each corner once, because
                // every end point is the next segment's start point.
                filteredList.Add(curve.GetEndPoint(0));
            }


            /**
             * ===============================================================
             *                      Section Box in 3D View
             * ===============================================================
             **/
            double xMin = 0;
            double yMin = 0;
            double xMax = 0;
            double yMax = 0;
            double zMax = BbThreeDView.Max.Z;
            double zMin = BbThreeDView.Min.Z;
            var firstEntry = true;
            // Bounding-box scan: the first point seeds both min and max, and each later point can
            // only widen them. Four corners of a rectangle give its extents even if the corners
            // are unordered.
            foreach (var point in filteredList)
            {
                if (firstEntry)
                {
                    // Coordonnée X,Y minimum
                    xMin = point.X;
                    yMin = point.Y;
                    // Coordonnée X,Y maximum
                    xMax = point.X;
                    yMax = point.Y;
                    firstEntry = false;
                }
                else
                {
                    //Coordonne minimum
                    if (xMin > point.X) xMin = point.X;
                    if (yMin > point.Y) yMin = point.Y;
                    //Coordonnee maximum
                    if (xMax < point.X) xMax = point.X;
                    if (yMax < point.Y) yMax = point.Y;
                }
            }

            XYZ max = new XYZ(xMax, yMax, zMax);
            XYZ min = new XYZ(xMin, yMin, zMin);

            ThreeDView.IsSectionBoxActive = true;
            BoundingBoxXYZ sectionBox = ThreeDView.GetSectionBox();

            var sectionBoxTransform = sectionBox.Transform;
            var sectionBoxTransformInverse = sectionBoxTransform.Inverse;

            // The section box stores Max and Min in its own frame, so the world corners are
            // brought into that frame before being written back.
            sectionBox.Max = sectionBoxTransformInverse.OfPoint(max);
            sectionBox.Min = sectionBoxTransformInverse.OfPoint(min);

            ThreeDView.SetSectionBox(sectionBox);

            /**
             * ===============================================================
             *             CropBox (rectangle de m2 dans dessous)
             * ===============================================================
             * */

            var cropBox = ThreeDView.CropBox;
            var cropBoxTransform = cropBox.Transform;
            var cropBoxTransformInverse = cropBoxTransform.Inverse;
            // All eight corners of the world box are projected into the crop frame, because after
            // the isometric rotation any corner can be the extreme one on screen.
            List<XYZ> listOfPoint = new List<XYZ>(){
                    cropBoxTransformInverse.OfPoint( new XYZ(min.X  , min.Y , min.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(min.X  , min.Y , max.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(min.X  , max.Y , min.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(min.X  , max.Y , max.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(max.X  , min.Y , min.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(max.X  , min.Y , max.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(max.X  , max.Y , min.Z ) ),
                    cropBoxTransformInverse.OfPoint( new XYZ(max.X  , max.Y , max.Z ) )
                };

            //Obtention des coordonnée max 
            xMin = 0;
            yMin = 0;
            xMax = 0;
            yMax = 0;
            firstEntry = true;
            foreach (var entry in listOfPoint)
            {
                if (firstEntry)
                {
                    // Coordonnée X,Y minimum
                    xMin = entry.X;
                    yMin = entry.Y;
                    // Coordonnée X,Y maximum
                    xMax = entry.X;
                    yMax = entry.Y;
                    firstEntry = false;
                }
                else
                {
                    //Coordonne minimum
                    if (xMin > entry.X) xMin = entry.X;
                    if (yMin > entry.Y) yMin = entry.Y;
                    //Coordonnee maximum
                    if (xMax < entry.X) xMax = entry.X;
                    if (yMax < entry.Y) yMax = entry.Y;

                }
            }

            // The crop box keeps its own near and far Z. Only the screen-space X and Y are fitted
            // to the section box.
            max = new XYZ(xMax, yMax, cropBox.Max.Z);
            min = new XYZ(xMin, yMin, cropBox.Min.Z);

            cropBox.Max = max;
            cropBox.Min = min;
            // Assigning a degenerate crop box throws, so a box that is flat on any axis leaves the
            // existing crop unchanged.
            if (cropBox.Max.X > cropBox.Min.X && cropBox.Max.Y > cropBox.Min.Y && cropBox.Max.Z > cropBox.Min.Z)
            {
                ThreeDView.CropBox = cropBox;
            }
            ThreeDView.CropBoxActive = true;
            ThreeDView.CropBoxVisible = false;
        }

        public virtual void SetViewOrientation(double angleHorizD, double angleVertD, XYZ eyesPosition)
        {
            /**
             * Ex. votre image à un angle de 30° par rapport au = horizontal et un angle de 25°par rapport au sol donc l'angle vertical est de 90 - 25°
             * HorizontalAngle = 0 => vue de devant
             * VerticalAngle = 90 => vue du dessus
            **/
            if (ThreeDView == null)
                return;

            XYZ eyePosition = eyesPosition;

            XYZ forwardDirection = VectorFromHorizVertAngles(angleHorizD, angleVertD);
            // Adding 90° to the vertical angle gives a vector perpendicular to the forward one in
            // the same vertical plane. ViewOrientation3D requires the up and forward directions to
            // be orthogonal.
            XYZ upDirection = VectorFromHorizVertAngles(angleHorizD, angleVertD + 90);

            ViewOrientation3D vio3D = new ViewOrientation3D(eyePosition, upDirection, forwardDirection);

            ThreeDView.SetOrientation(vio3D);
        }
        private XYZ VectorFromHorizVertAngles(double angleHorizD, double angleVertD)
        {
            double D2R = Math.PI / 180.0;
            double angleHorizR = angleHorizD * D2R;
            double angleVertR = angleVertD * D2R;

            double cosVert = Math.Cos(angleVertR);
            double cosHor = Math.Cos(angleHorizR);
            double sinHor = Math.Sin(angleHorizR);
            double sinvert = Math.Sin(angleVertR);

            // Spherical to Cartesian with unit length. For example, horizontal 0° and vertical 0°
            // give (1, 0, 0), and vertical 90° gives (0, 0, 1).
            return new XYZ(cosVert * cosHor, cosVert * sinHor, sinvert);
        }
        private CurveLoop GetCurveLoopFromBoundingBox(BoundingBoxXYZ boundingBox)
        {
            if (boundingBox == null) return null;
            var line = new List<Line>();
            try
            {
                line = new List<Line>
                {
                    Line.CreateBound(new XYZ(boundingBox.Min.X, boundingBox.Min.Y,   0),
                        new XYZ(boundingBox.Min.X,boundingBox.Max.Y, 0)),
                    Line.CreateBound(new XYZ(boundingBox.Min.X, boundingBox.Max.Y,    0),
                        new XYZ(boundingBox.Max.X,boundingBox.Max.Y, 0)),
                    Line.CreateBound(new XYZ(boundingBox.Max.X, boundingBox.Max.Y,    0),
                        new XYZ(boundingBox.Max.X, boundingBox.Min.Y,0)),
                    Line.CreateBound(new XYZ(boundingBox.Max.X,boundingBox.Min.Y,    0),
                        new XYZ(boundingBox.Min.X, boundingBox.Min.Y,0))
                };
            }
            catch (Exception e)
            {
                TaskDialog.Show("TorbeLor", e.Message);
                return null;
            }

            var cloop = new CurveLoop();
            foreach (var curve in line) cloop.Append(curve);

            return cloop;
        }

        internal bool PickElementOnScreen()
        {
            if (PlanView == null) return false;
            
            // La vue active
            var uiDoc = new UIDocument(PlanView.Document);

            // je demande à l'utilisateur de choisir un élément
            var pickedReference = uiDoc.Selection.PickObject(ObjectType.Element, new AllObjectSelectionFilter());

            if (pickedReference == null)
                // c'est mort
                return false;

            // je recupere l'élément sélectionné
            PickedElement = PlanView.Document.GetElement(pickedReference.ElementId);
            if (PickedElement == null)
                return false;

            return true;
        }

        internal bool InitThreeDCroppedBoundingBoxAllRooms()
        {
            Document doc = (Material?.Document ??
                            PickedElement?.Document);

            if (doc == null) return false;

            var collector = new FilteredElementCollector(doc);
            // A room that is unplaced or has no geometry yields a null bounding box, which is
            // passed on to ExpandBoundingBoxXyz as it is.
            var allRoomsBoundingBoxList = collector
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_Rooms)
                .ToElements()
                .Select(x => x.get_BoundingBox(null))
                .ToList();
            collector.Dispose();

            if (allRoomsBoundingBoxList == null || !allRoomsBoundingBoxList.Any())
            {
                // c'est mort
                return false;
            }
            //on définie les bornes de notre axo dans les coordonnées du plan

            // je vais parcourir les boites englobantes de chaque pièce pour trouver
            // la x,y,z la plus petite et x,y,z la plus grande
            var boundingBoxVar = new EntireBoundingBoxXyz { OffsetInM = AllRoomsOffsetInM };
            foreach (var bb in allRoomsBoundingBoxList)
            {
                boundingBoxVar.ExpandBoundingBoxXyz(bb);
            }

            // IsCorrect rejects the aggregate when no usable box was added.
            if (!boundingBoxVar.IsCorrect) return false;
            BbThreeDView = boundingBoxVar.BoundingBoxXYZ;
            return true;
        }

        // Applay FiltersToViewCroptBounding Box 3D
        public virtual void ApplyFiltersToView()
        {
            if (PickedElement == null || !PickedElement.IsValidObject) return;
            
            if (ThreeDView == null || !ThreeDView.IsValidObject) return;
            
            if (Category == null) return;
            

            // j'obtiens le premier Type de mes Objets avec la meme catégorie et le même materiau sous forme
            // d'exemplaireur de Murs à la recherche du parametre série comme parametres partagés
            Autodesk.Revit.DB.Element element =
                (PickedElement is Autodesk.Revit.DB.Material
                    ? TypesByCategoryAndMaterial().FirstOrDefault()
                    : PickedElement.Document.GetElement(PickedElement.GetTypeId()));

            if (element == null)  return;
            // j'obtiens le paramètre
            var param = element.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
            if (param == null) return;
            //j'obtiens la valeur de ce paramètre pour matcher avec le Filtre
            var paramValue = param.AsString();
            if (string.IsNullOrEmpty(paramValue)) return;
            //j'obtiens l'id de la Category sélectionnée
            var categoryId = Category?.Id;
            if (categoryId == null || categoryId == ElementId.InvalidElementId) return;
            
            // j'applique le filtre avec les modèles d'adapteurs pour l'affichage on
            ApplyFiltersToViewWithTransaction(element, new List<ElementId> { categoryId }, new List<string> { paramValue }, "xx-TorbeLor-TypeExplorer-FilteOn");
            // j'applique le filtre sans le modèle d'adapteur pour l'affichage off
            ApplyFiltersToViewWithTransaction(element, new List<ElementId> { categoryId }, new List<string> { paramValue }, "xx-TorbeLor-TypeExplorer-FilteOff");

        }

        protected ElementFilter CreateElementFilterFromFilterRules(IList<FilterRule> filterRules, string filterName)
        {
            IList<ElementFilter> elementFilterList = new List<ElementFilter>();

            foreach (FilterRule rule in filterRules)
            {
                ElementParameterFilter elementParameterFilter = new ElementParameterFilter(rule);
                elementFilterList.Add(elementParameterFilter);
            }

            // With one rule, Or and And select the same elements. They differ only when more model
            // names are passed.
            ElementFilter elementFilter = filterName == "xx-TorbeLor-TypeExplorer-FilteOn"
                ? new LogicalOrFilter(elementFilterList)
                : new LogicalAndFilter(elementFilterList);

            return elementFilter;
        }

        private void ApplyTemplateThreeDView(string templateName)
        {
            if (string.IsNullOrEmpty(templateName))
                return;
            if (ThreeDView == null)
                return;
            //Get the viewTemplate
            ElementId templateId = ViewTemplateId(ThreeDView.Document, Autodesk.Revit.DB.ViewType.ThreeD, templateName);
            // If the template is not in the project, it is loaded from the example document and
            // then looked up again. Only after that second attempt fails is the view left without
            // a template.
            if (templateId == null || templateId == ElementId.InvalidElementId)
            {
                //Charger les modèles
                Document doc = ExampleDoc(ThreeDView.Document);
                RefreshViewTemplate(ThreeDView.Document,doc,Autodesk.Revit.DB.ViewType.ThreeD,templateName);
                templateId = ViewTemplateId(ThreeDView.Document, Autodesk.Revit.DB.ViewType.ThreeD, templateName);
            }
            //Si rien trouvé on quitte
            if (templateId == null || templateId == ElementId.InvalidElementId)
                return;
            //Appliquer le modèle
            Transaction t = new(ThreeDView.Document);
            t.Start("Apply Template to the view");
            ThreeDView.ViewTemplateId = templateId;
            t.Commit();
            t.Dispose();
        }
        // Set Halftone pour le Category dans la Pick Element
        internal void SetHalftoneForPickedObjectCategory(bool halftone)
        {
            if (ThreeDView == null)
                return;
            if (Category == null)
                return;

            Transaction trans = null;
            // The method runs either inside a caller's transaction or alone. It opens a
            // transaction only when none is open, and commits only the one it opened.
            if (!ThreeDView.Document.IsModifiable)
            {
                trans = new Transaction(ThreeDView.Document);
                // je m'embarque dans une transaction que je vais devoir tuer à la fin
                trans.Start("Uncheck categories halfton");
            }

            // je ne montre pas les éléments 
            OverrideGraphicSettings overrideGraphicSettings = new OverrideGraphicSettings();

            // je vais utilisé l'override pour mettre les eléments en halftone
            overrideGraphicSettings.SetHalftone(halftone);

            // j'applique à la vue 3D
            foreach (Autodesk.Revit.DB.Category cat in ThreeDView.Document.Settings.Categories)
            {
                if (!cat.get_AllowsVisibilityControl(ThreeDView))
                    continue;
                // Only the category matching the picked one is overridden. The break stops at the
                // first match, and a category that rejects overrides is skipped.
                if (!cat.BuiltInCategory.Equals(Category.BuiltInCategory)) continue;

                try
                {
                    ThreeDView.SetCategoryOverrides(cat.Id, overrideGraphicSettings);
                    break;
                }
                catch (Exception)
                {
                    //ignored
                }
            }

            if (trans != null)
            {
                trans.Commit();
                trans.Dispose();
            }
        }

        internal void SetVisibilityAllImportedCategories(bool hide = true)
        {
            if (ThreeDView == null)
                return;

            Transaction trans = null;
            if (!ThreeDView.Document.IsModifiable)
            {
                trans = new Transaction(ThreeDView.Document);
                // je m'embarque dans une transaction que je vais devoir tuer à la fin
                trans.Start("Setting view graphic");
            }

            //je détache mon template
            ThreeDView.ViewTemplateId = ElementId.InvalidElementId;

            ThreeDView.AreImportCategoriesHidden = hide;
            if (trans != null)
            {
                trans.Commit();
                trans.Dispose();
            }
        }

        internal OverrideGraphicSettings GetGraphicOverridesFilterOn(Document doc)
        {
            var overrideGraphicSettings = new OverrideGraphicSettings();

            var redLineColor = new Color(255, 0, 0);
            var yellowSurfaceBackgroundPatternColor = new Color(255, 255, 0);
            var projectionLineWeight = 15;

            overrideGraphicSettings.SetProjectionLineWeight(projectionLineWeight);
            overrideGraphicSettings.SetCutLineWeight(projectionLineWeight);

            overrideGraphicSettings.SetProjectionLineColor(redLineColor);
            overrideGraphicSettings.SetCutLineColor(redLineColor);

            // Transparency is a percentage from 0 to 100. A value of 1 keeps matching surfaces
            // almost opaque, while 99 in the Off overrides makes the rest nearly invisible.
            overrideGraphicSettings.SetSurfaceTransparency(1);
            overrideGraphicSettings.SetHalftone(false);

            overrideGraphicSettings.SetSurfaceBackgroundPatternColor(yellowSurfaceBackgroundPatternColor);
            overrideGraphicSettings.SetSurfaceForegroundPatternColor(yellowSurfaceBackgroundPatternColor);
            overrideGraphicSettings.SetCutBackgroundPatternColor(yellowSurfaceBackgroundPatternColor);
            overrideGraphicSettings.SetCutForegroundPatternColor(yellowSurfaceBackgroundPatternColor);
            // The pattern colours are visible only with a fill pattern. If the document has no
            // solid fill, only the line colour and weight apply.
            var solidFillPattern = doc.SolidFillFillPatternElement();

            if (solidFillPattern != null)
            {
                overrideGraphicSettings.SetSurfaceForegroundPatternId(solidFillPattern.Id);
                overrideGraphicSettings.SetSurfaceBackgroundPatternId(solidFillPattern.Id);
                overrideGraphicSettings.SetCutForegroundPatternId(solidFillPattern.Id);
                overrideGraphicSettings.SetCutBackgroundPatternId(solidFillPattern.Id);
            }

            return overrideGraphicSettings;
        }

        internal OverrideGraphicSettings GetGraphicOverridesFilterOff()
        {
            var overrideGraphicSettings = new OverrideGraphicSettings();
            overrideGraphicSettings.SetSurfaceTransparency(99);
            overrideGraphicSettings.SetHalftone(true);
            return overrideGraphicSettings;
        }

        
        protected void ApplyFiltersToViewWithTransaction(Autodesk.Revit.DB.Element sourceElement,
            List<ElementId> categoryIds, List<string> modelNames, string filterName)
        {
            if (ThreeDView == null)
                return;
            if (sourceElement == null)
                return;
            if (categoryIds == null || !categoryIds.Any())
                return;
            if (modelNames == null || !modelNames.Any())
                return;
            Document doc = ThreeDView?.Document;
            if (doc == null)
                return;
            Parameter param = sourceElement.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL);
            if (param == null)
                return;

            var transaction = new Transaction(doc);
            transaction.Start("Apply filter to view");

            // remove filter if exist
            var fec = new FilteredElementCollector(doc);
            // Any existing filter with the same name is deleted first, because
            // ParameterFilterElement.Create throws on a duplicate name. Running the command again
            // therefore replaces its own filters.
            var filterToDelete = fec.WhereElementIsNotElementType().OfClass(typeof(ParameterFilterElement)).ToElements().ToList()
                .FirstOrDefault(x => string.Equals(x.Name, filterName));
            fec.Dispose();
            if (filterToDelete != null)
                doc.Delete(filterToDelete.Id);

            // Every rule reads ALL_MODEL_MODEL, so each category passed in must support that
            // parameter, or the filter cannot be set.
            var filterElement = ParameterFilterElement.Create(doc, filterName, categoryIds);

            var filterRules = new List<FilterRule>();
            foreach (var modelName in modelNames)
            {
                filterRules.Add(CreateRule(param.Id, modelName, filterName));
            }

            // finally, must set the filter rule to be applied to the view, according to filter name
            ElementFilter elementFilter = CreateElementFilterFromFilterRules(filterRules, filterName);
            filterElement.SetElementFilter(elementFilter);

            OverrideGraphicSettings overrideGraphicSettings = GetGraphicOverrides(ThreeDView.Document, filterName);
            ThreeDView.SetFilterOverrides(filterElement.Id, overrideGraphicSettings);
            
            transaction.Commit();
            transaction.Dispose();
        }

        protected FilterRule CreateRule(ElementId elementId, string value, string filterName)
        {
            return filterName == "xx-TorbeLor-TypeExplorer-FilteOn" ? 
                ParameterFilterRuleFactory.CreateEqualsRule(elementId, value) : 
                ParameterFilterRuleFactory.CreateNotEqualsRule(elementId, value);
        }

        protected OverrideGraphicSettings GetGraphicOverrides(Document doc, string filterName)
        {
            return filterName == "xx-TorbeLor-TypeExplorer-FilteOn" ? GetGraphicOverridesFilterOn(doc) : GetGraphicOverridesFilterOff();
        }
        protected List<Autodesk.Revit.DB.Category> CategoriesWithParticularMaterial()
        {
            List<Autodesk.Revit.DB.Category> localCat = new List<Autodesk.Revit.DB.Category>();
            
            if (!(PickedElement is Autodesk.Revit.DB.Material material)) return localCat;
            Document doc = material.Document;
            if (doc == null) return localCat;

            var collector = new FilteredElementCollector(doc);
            List<Autodesk.Revit.DB.Element> allElements = collector.WhereElementIsNotElementType().ToList();
            collector.Dispose();
            if (!allElements.Any()) return localCat;
            foreach (Autodesk.Revit.DB.Element element in allElements)
            {
                // Both passes are needed. Without the flag, GetMaterialIds returns the materials
                // on the element's geometry; with it, the paint materials. Each break stops after
                // the first match, so an element adds its category at most twice, and Distinct
                // removes the repeat.
                foreach (ElementId elementId in element.GetMaterialIds(false))
                {
                    // Ids are compared by integer value rather than by reference.
                    if (elementId.IntegerValue() != material.Id.IntegerValue()) continue;
                    localCat.Add(element.Category);
                    break;
                }
                foreach (ElementId elementId in element.GetMaterialIds(true))
                {
                    if (elementId.IntegerValue() != material.Id.IntegerValue()) continue;
                    localCat.Add(element.Category);
                    break;
                }
            }

            return localCat.Distinct().ToList();
        }

        protected List<Autodesk.Revit.DB.Element> TypesByCategoryAndMaterial()
        {
            List<Autodesk.Revit.DB.Element> localEl = new List<Autodesk.Revit.DB.Element>();

            if (Material == null) return localEl;
            if (Category == null) return localEl;
            Document doc = Material.Document;
            if (doc == null) return localEl;

            HashSet<ElementId> hashTypeIds = new HashSet<ElementId>();
            var collector = new FilteredElementCollector(doc);
            List<Autodesk.Revit.DB.Element> allElementsByCategory = collector.WhereElementIsNotElementType().OfCategory(Category.BuiltInCategory).ToList();
            collector.Dispose();
            if (!allElementsByCategory.Any())
                return localEl;
            foreach (Autodesk.Revit.DB.Element element in allElementsByCategory)
            {
                foreach (ElementId elementId in element.GetMaterialIds(false))
                {
                    if (elementId.IntegerValue() != Material.Id.IntegerValue()) continue;
                    // GetTypeId gives the same id for every instance of a type, so the set keeps
                    // each type once, no matter how many instances use the material.
                    hashTypeIds.Add(element.GetTypeId());
                    break;
                }
                foreach (ElementId elementId in element.GetMaterialIds(true))
                {
                    if (elementId.IntegerValue() != Material.Id.IntegerValue()) continue;
                    hashTypeIds.Add(element.GetTypeId());
                    break;
                }
            }
            foreach (var typeId in hashTypeIds)
            {
                localEl.Add(doc.GetElement(typeId));
            }
            return localEl.ToList();
        }
    }
}
