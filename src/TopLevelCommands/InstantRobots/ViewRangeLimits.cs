using Autodesk.Revit.DB;
using DorbeRixLibraries.Extensions;

namespace DorbeRix.TopLevelCommands.InstantRobots;

/// <summary>
/// View range limits of a plan view
/// </summary>
public class ViewRangeLimits
{
    /// <summary>
    /// 25.4 mm per inch times 12 inches gives 304.8 mm per foot, used to turn millimetre offsets
    /// into Revit internal feet.
    /// </summary>
    private const double ConvertFootToMm = 25.4 * 12.0;
    /// <summary>
    /// Fallback top limit is 2500 mm above the view level, 2500 / 304.8 ≈ 8.20 ft.
    /// </summary>
    private const double UpperOffset = 2500.0 / ConvertFootToMm;
    /// <summary>
    /// Fallback bottom limit is 1000 mm below the view level, 1000 / 304.8 ≈ 3.28 ft.
    /// </summary>
    private const double BottomOffset = 1000.0 / ConvertFootToMm;

    private readonly ViewPlan _viewPlan = null;

    /// <summary>Constructor.</summary>
    /// <param name="viewPlanIn">Input viewPlan</param>
    public ViewRangeLimits(ViewPlan viewPlanIn)
    {
        _viewPlan = viewPlanIn;
    }

    /// <summary>
    /// Get TopLimit – check and set before check from levels
    /// </summary>
    public double TopLimit => TopBottomLimit(PlanViewPlane.TopClipPlane);

    /// <summary>
    /// Get BottomLimit – check and set before check from levels
    /// </summary>
    public double BottomLimit => TopBottomLimit(PlanViewPlane.BottomClipPlane);

    /// <summary>Get top or bottom limit
    /// </summary>
    /// <param name="planViewPlane">Plane to get info</param>
    /// <returns>Top or bottom limit</returns>
    private double TopBottomLimit(PlanViewPlane planViewPlane)
    {
        // Default computed from the view level; it is returned only when the view range plane has
        // no usable level, so a view with neither a level nor a GenLevel still gets its range
        // level.
        double Default() => planViewPlane == PlanViewPlane.TopClipPlane
                         ? ViewLevel.ProjectElevation + UpperOffset
                         : ViewLevel.ProjectElevation - BottomOffset;

        PlanViewRange viewRange = _viewPlan.GetViewRange();

        ElementId lvId
            = viewRange.GetLevelId(planViewPlane);
        double offset = viewRange.GetOffset(planViewPlane);

        // Non-positive ids cover InvalidElementId and the special "unlimited" level ids, which
        // name no real level.
        if (lvId.IntegerValue() <= 0) return Default();

        if (_viewPlan.Document.GetElement(lvId) is not Level level) return Default();

        // Both branches add the plane offset to the level elevation, so for either plane the
        // result is level elevation plus the stored offset, in feet.
        return planViewPlane == PlanViewPlane.TopClipPlane
                  ? level.ProjectElevation + offset
                  : level.ProjectElevation + offset;
    }

    /// <summary>
    /// Get information about level (assigned or related)
    /// </summary>
    public Level ViewLevel
    {
        // Prefers the view's LevelId element; falls back to GenLevel, and returns null when
        // neither gives a level.
        get
        {
            // try to set from level id of view
            if (_viewPlan.Document.GetElement(_viewPlan.LevelId) is not Level result)
            {
                result = _viewPlan.GenLevel;

                if (result is null) return null;
            }

            return result;
        }
    }
}
