using System;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Extensions
{
    public static partial class ViewExtensions
    {
        // Angle horizontal de l'axo par défaut (vue de devant-droite, plan non tourné), en degrés.
        private const double DefaultThreeDHorizontalAngleInDegrees = 125;

        // Rotation du plan : angle de sa direction "droite" depuis l'axe X, sens trigonométrique.
        public static double GetViewRotationInRadians(this ViewPlan viewPlan)
        {
            XYZ right = viewPlan.RightDirection;
            return Math.Atan2(right.Y, right.X);
        }

        // Angle horizontal (degrés) de l'œil de l'axo, pour que la 3D soit tournée comme le plan à l'écran.
        public static double GetHorizontalAngleFromBaseViewOrientation(this ViewPlan viewPlan)
        {
            double angle = DefaultThreeDHorizontalAngleInDegrees + viewPlan.GetViewRotationInRadians() * 180.0 / Math.PI;
            angle %= 360;
            return angle < 0 ? angle + 360 : angle;
        }

        // Copie la visibilité et les remplacements graphiques des catégories, et le niveau de détail,
        // d'une vue vers une autre ; ouvre sa propre transaction si aucune n'est ouverte.
        public static void CopyGraphicSettingsFromOneViewToOther(this View source, View target)
        {
            if (source == null || target == null) return;
            Document doc = target.Document;
            Utils.SixViewFamilyUtility.RunInTransaction(doc, "Copy graphic settings", () =>
            {
                // a setting driven by the target's view template refuses the change: it is skipped
                try { target.DetailLevel = source.DetailLevel; } catch (Exception) { }
                foreach (Category cat in doc.Settings.Categories)
                {
                    if (!cat.get_AllowsVisibilityControl(source) || !cat.get_AllowsVisibilityControl(target)) continue;
                    try
                    {
                        target.SetCategoryHidden(cat.Id, source.GetCategoryHidden(cat.Id));
                        target.SetCategoryOverrides(cat.Id, source.GetCategoryOverrides(cat.Id));
                    }
                    catch (Exception)
                    {
                        // catégorie que cette vue refuse : ignorée
                    }
                }
            });
        }
    }
}
