// Part of the Revit stand-in (not the real Revit API): views, sheets, viewports, schedules and graphic overrides.
using System;
using System.Collections.Generic;
using System.Linq;
using static Autodesk.Revit.DB.BuiltInCategory;
using static Autodesk.Revit.DB.ElementId;
using static Autodesk.Revit.DB.ScheduleFilterType;
namespace Autodesk.Revit.DB;
public partial class OverrideGraphicSettings
{
	public OverrideGraphicSettings() { }
	public OverrideGraphicSettings(OverrideGraphicSettings other) { if (other != null) foreach (var p in GetType().GetProperties()) p.SetValue(this, p.GetValue(other)); }
	public int ProjectionLineWeight { get; private set; } = -1;
	public Color ProjectionLineColor { get; private set; } = Color.InvalidColorValue;
	public int Transparency { get; private set; }
	public bool Halftone { get; private set; }
	public ElementId SurfaceForegroundPatternId { get; private set; } = InvalidElementId;
	OverrideGraphicSettings With(Action a) { a(); return this; }
	/// <summary>
	/// Any integer is accepted here, while Revit throws for a weight outside its pen range unless
	/// it is InvalidPenNumber.
	/// </summary>
	public OverrideGraphicSettings SetProjectionLineWeight(int w) => With(() => ProjectionLineWeight = w);
	public OverrideGraphicSettings SetProjectionLineColor(Color c) => With(() => ProjectionLineColor = c);
	/// <summary>
	/// The cut line and cut pattern setters, the surface background pattern setters and
	/// SetSurfaceForegroundPatternColor all return this without storing anything in this stub,
	/// whereas Revit keeps each of these values in the settings.
	/// </summary>
	public OverrideGraphicSettings SetCutLineWeight(int w) => this;
	public OverrideGraphicSettings SetCutLineColor(Color c) => this;
	public OverrideGraphicSettings SetSurfaceTransparency(int t) => t < 0 || t > 100 ? throw new ArgumentOutOfRangeException(nameof(t)) : With(() => Transparency = t);
	public OverrideGraphicSettings SetHalftone(bool h) => With(() => Halftone = h);
	public OverrideGraphicSettings SetSurfaceForegroundPatternId(ElementId id) => With(() => SurfaceForegroundPatternId = id);
	public OverrideGraphicSettings SetSurfaceForegroundPatternColor(Color c) => this;
	public OverrideGraphicSettings SetSurfaceBackgroundPatternId(ElementId id) => this;
	public OverrideGraphicSettings SetSurfaceBackgroundPatternColor(Color c) => this;
	public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) => this;
	public OverrideGraphicSettings SetCutForegroundPatternColor(Color c) => this;
	public OverrideGraphicSettings SetCutBackgroundPatternId(ElementId id) => this;
	public OverrideGraphicSettings SetCutBackgroundPatternColor(Color c) => this;
}
public partial class View : Element
{
	internal HashSet<ElementId> hiddenElements = new(), hiddenCategories = new();
	internal Dictionary<ElementId, OverrideGraphicSettings> elementOverrides = new(), categoryOverrides = new(), filterOverrides = new();
	internal List<ElementId> filters = new();
	internal Dictionary<ElementId, bool> filterVisibility = new();
	internal CurveLoop cropShape;
	BoundingBoxXYZ cropBox = new() { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50) };
	ElementId viewTemplateId = InvalidElementId;
	public View(Document doc, ViewType viewType, string name) : base(doc) { ViewType = viewType; Category = doc?.Settings.Categories[OST_Views]; if (name != null) AssignName(name, false); }
	public ViewType ViewType { get; internal set; }
	public bool IsTemplate { get; set; }
	public int Scale { get; set; } = 100;
	public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;
	public Level GenLevel => Document?.GetElement(LevelId) as Level;
	public XYZ Origin { get; set; } = XYZ.Zero;
	public XYZ RightDirection { get; set; } = XYZ.BasisX;
	public bool AreImportCategoriesHidden { get; set; }
	public bool CropBoxActive { get; set; }
	public bool CropBoxVisible { get; set; } = true;
	public BoundingBoxXYZ CropBox { get => cropBox.Copy(); set { cropBox = value.Copy(); cropShape = null; Touch(); } }
	public override string Name { get => base.Name; set => AssignName(value, true); }
	internal void AssignName(string value, bool checkCharacters)
	{
		if (string.IsNullOrWhiteSpace(value) || checkCharacters && value.IndexOfAny("{}[]:\\|;<>?`~".ToCharArray()) >= 0) throw new ArgumentException($"The view name \"{value}\" is not valid.");
		if (Taken(value)) throw new ArgumentException($"The name \"{value}\" is already in use by another view of that type.");
		base.Name = value;
	}
	bool Taken(string n) => this is not ViewSheet && Document != null && Document.Elements.OfType<View>().Any(v => v != this && v is not ViewSheet && v.ViewType == ViewType && v.IsTemplate == IsTemplate && v.Name == n);
	internal string UniqueName(string wanted)
	{
		if (!Taken(wanted)) return wanted;
		int i = 1; while (Taken($"{wanted} ({i})")) i++;
		return $"{wanted} ({i})";
	}
	public ElementId ViewTemplateId
	{
		get => viewTemplateId;
		set
		{
			if (value == null || value == InvalidElementId) { viewTemplateId = InvalidElementId; Touch(); return; }
			if (!IsValidViewTemplate(value)) throw new ArgumentException("The id is not a valid view template for this view.");
			viewTemplateId = value;
			// The template's settings are copied once, at assignment, in this stub, so later
			// changes to the template do not reach this view. In Revit a view keeps following the
			// template assigned to it.
			ApplyViewTemplateParameters((View)Document.GetElement(value));
		}
	}
	public bool IsValidViewTemplate(ElementId templateId) => Document.GetElement(templateId) is View t && t.IsTemplate && !IsTemplate && (t.ViewType == ViewType || t is ViewPlan && this is ViewPlan);
	public void ApplyViewTemplateParameters(View template)
	{
		Scale = template.Scale; DetailLevel = template.DetailLevel; AreImportCategoriesHidden = template.AreImportCategoriesHidden;
		hiddenCategories = new(template.hiddenCategories);
		categoryOverrides = Copy(template.categoryOverrides);
		filters = template.filters.ToList();
		filterOverrides = Copy(template.filterOverrides);
		filterVisibility = new(template.filterVisibility);
		Touch();
	}
	static Dictionary<ElementId, OverrideGraphicSettings> Copy(Dictionary<ElementId, OverrideGraphicSettings> d) => d.ToDictionary(kv => kv.Key, kv => new OverrideGraphicSettings(kv.Value));
	static OverrideGraphicSettings Get(Dictionary<ElementId, OverrideGraphicSettings> d, ElementId id) => new(d.TryGetValue(id, out var o) ? o : null);
	void Put(Dictionary<ElementId, OverrideGraphicSettings> d, ElementId id, OverrideGraphicSettings o) { d[id] = new OverrideGraphicSettings(o); Touch(); }
	public void HideElements(ICollection<ElementId> ids) { hiddenElements.UnionWith(ids); Touch(); }
	public void UnhideElements(ICollection<ElementId> ids) { hiddenElements.ExceptWith(ids); Touch(); }
	/// <summary>
	/// Always true in this stub, while Revit returns false for categories whose visibility cannot
	/// be controlled in the view.
	/// </summary>
	public bool CanCategoryBeHidden(ElementId categoryId) => true;
	public void SetCategoryHidden(ElementId categoryId, bool hide) { if (hide) hiddenCategories.Add(categoryId); else hiddenCategories.Remove(categoryId); Touch(); }
	public bool GetCategoryHidden(ElementId categoryId) => hiddenCategories.Contains(categoryId);
	public void SetElementOverrides(ElementId id, OverrideGraphicSettings o) => Put(elementOverrides, id, o);
	public OverrideGraphicSettings GetElementOverrides(ElementId id) => Get(elementOverrides, id);
	public void SetCategoryOverrides(ElementId id, OverrideGraphicSettings o) => Put(categoryOverrides, id, o);
	public OverrideGraphicSettings GetCategoryOverrides(ElementId id) => Get(categoryOverrides, id);
	public void AddFilter(ElementId filterId)
	{
		if (Document.GetElement(filterId) is not FilterElement) throw new ArgumentException("The id is not a filter.");
		if (!filters.Contains(filterId)) filters.Add(filterId);
		Touch();
	}
	public ICollection<ElementId> GetFilters() => filters.ToList();
	public void SetFilterVisibility(ElementId filterId, bool visible) { if (!filters.Contains(filterId)) throw new ArgumentException("The filter is not applied to the view."); filterVisibility[filterId] = visible; Touch(); }
	public bool GetFilterVisibility(ElementId filterId) => !filterVisibility.TryGetValue(filterId, out var v) || v;
	public void SetFilterOverrides(ElementId filterId, OverrideGraphicSettings o) { if (!filters.Contains(filterId)) AddFilter(filterId); Put(filterOverrides, filterId, o); }
	public OverrideGraphicSettings GetFilterOverrides(ElementId filterId) => Get(filterOverrides, filterId);
	public ViewCropRegionShapeManager GetCropRegionShapeManager() => new(this);
	/// <summary>
	/// option is ignored in this stub, so every duplicate is made the same way, while Revit handles
	/// plain, with-detailing and dependent duplicates differently.
	/// </summary>
	public ElementId Duplicate(ViewDuplicateOption option)
	{
		if (this is ViewSheet || IsTemplate) throw new InvalidOperationException("The view cannot be duplicated with this option.");
		var c = (View)CopyInto(Document);
		c.AssignName(NextName(Document, ViewType, $"{Name} Copie "), false);
		return c.Id;
	}
	internal override void OnCopied(Element source)
	{
		hiddenElements = new(hiddenElements); hiddenCategories = new(hiddenCategories);
		elementOverrides = Copy(elementOverrides); categoryOverrides = Copy(categoryOverrides); filterOverrides = Copy(filterOverrides);
		filters = filters.ToList(); filterVisibility = new(filterVisibility);
		cropBox = cropBox.Copy();
	}
	internal static ViewType TypeOf(ViewFamily f) => f switch
	{
		ViewFamily.FloorPlan => ViewType.FloorPlan, ViewFamily.CeilingPlan => ViewType.CeilingPlan, ViewFamily.AreaPlan => ViewType.AreaPlan, ViewFamily.StructuralPlan => ViewType.EngineeringPlan,
		ViewFamily.ThreeDimensional => ViewType.ThreeD, ViewFamily.Section => ViewType.Section, ViewFamily.Detail => ViewType.Detail, ViewFamily.Elevation => ViewType.Elevation,
		ViewFamily.Legend => ViewType.Legend, ViewFamily.Drafting => ViewType.DraftingView, ViewFamily.Schedule => ViewType.Schedule, ViewFamily.Sheet => ViewType.DrawingSheet, _ => ViewType.Undefined
	};
	internal static ViewFamilyType FamilyType(Document doc, ElementId id, params ViewFamily[] allowed) => doc.GetElement(id) is ViewFamilyType t && allowed.Contains(t.ViewFamily) ? t
		: throw new ArgumentException($"The id {id} is not a view family type of the expected family ({string.Join(", ", allowed)}).");
	internal static BoundingBoxXYZ ModelExtents(Document doc)
	{
		var boxes = doc.Elements.Where(e => !e.ViewSpecific && e.BoundingBox != null && e is not ElementType).Select(e => e.BoundingBox).ToList();
		if (boxes.Count == 0) return new BoundingBoxXYZ { Min = new XYZ(-50, -50, -10), Max = new XYZ(50, 50, 40) };
		return new BoundingBoxXYZ { Min = new XYZ(boxes.Min(b => b.Min.X) - 3, boxes.Min(b => b.Min.Y) - 3, boxes.Min(b => b.Min.Z) - 3), Max = new XYZ(boxes.Max(b => b.Max.X) + 3, boxes.Max(b => b.Max.Y) + 3, boxes.Max(b => b.Max.Z) + 3) };
	}
	internal static string NextName(Document doc, ViewType vt, string prefix) { int i = 1; while (doc.Elements.OfType<View>().Any(v => v.ViewType == vt && !v.IsTemplate && v.Name == prefix + i)) i++; return prefix + i; }
}
public partial class ViewCropRegionShapeManager
{
	readonly View view;
	internal ViewCropRegionShapeManager(View view) => this.view = view;
	public double TopAnnotationCropOffset { get; set; } = 1.0;
	public double BottomAnnotationCropOffset { get; set; } = 1.0;
	public double LeftAnnotationCropOffset { get; set; } = 1.0;
	public double RightAnnotationCropOffset { get; set; } = 1.0;
	public IList<CurveLoop> GetCropShape()
	{
		if (view.cropShape != null) return new List<CurveLoop> { CurveLoop.CreateViaCopy(view.cropShape) };
		var b = view.CropBox;
		var loop = CurveLoop.CreateRectangle(b.Min, new XYZ(b.Max.X, b.Max.Y, b.Min.Z));
		loop.Transform(b.Transform);
		return new List<CurveLoop> { loop };
	}
	public void SetCropShape(CurveLoop boundary)
	{
		if (view is View3D || view is ViewSheet) throw new InvalidOperationException("This view cannot have a crop shape.");
		if (boundary.IsOpen()) throw new ArgumentException("The boundary is not a closed loop.");
		var o = boundary.Bounds();
		var b = view.CropBox;
		view.CropBox = new BoundingBoxXYZ { Min = new XYZ(o.MinimumPoint.X, o.MinimumPoint.Y, b.Min.Z), Max = new XYZ(o.MaximumPoint.X, o.MaximumPoint.Y, b.Max.Z), Transform = b.Transform };
		view.cropShape = CurveLoop.CreateViaCopy(boundary);
	}
	public CurveLoop GetAnnotationCropShape()
	{
		var b = view.CropBox;
		return CurveLoop.CreateRectangle(new XYZ(b.Min.X - LeftAnnotationCropOffset, b.Min.Y - BottomAnnotationCropOffset, b.Min.Z), new XYZ(b.Max.X + RightAnnotationCropOffset, b.Max.Y + TopAnnotationCropOffset, b.Min.Z));
	}
}
public partial class PlanViewRange
{
	readonly Dictionary<PlanViewPlane, (ElementId level, double offset)> planes = new();
	internal PlanViewRange(ElementId level, bool ceiling)
	{
		planes[PlanViewPlane.TopClipPlane] = (level, ceiling ? 12.0 : 7.5);
		planes[PlanViewPlane.CutPlane] = (level, 4.0);
		planes[PlanViewPlane.BottomClipPlane] = (level, ceiling ? 4.0 : 0.0);
		planes[PlanViewPlane.ViewDepthPlane] = (level, ceiling ? 12.0 : 0.0);
		planes[PlanViewPlane.UnderlayBottom] = (level, 0.0);
	}
	internal PlanViewRange Copy() { var c = new PlanViewRange(InvalidElementId, false); foreach (var kv in planes) c.planes[kv.Key] = kv.Value; return c; }
	public ElementId GetLevelId(PlanViewPlane plane) => planes[plane].level;
	public double GetOffset(PlanViewPlane plane) => planes[plane].offset;
	public void SetOffset(PlanViewPlane plane, double offset) => planes[plane] = (planes[plane].level, offset);
}
public partial class ViewPlan : View
{
	PlanViewRange range;
	public ViewPlan(Document doc, ViewType viewType, Level level, string name) : base(doc, viewType, null)
	{
		LevelId = level?.Id ?? InvalidElementId;
		range = new PlanViewRange(LevelId, viewType == ViewType.CeilingPlan);
		var ext = ModelExtents(doc);
		double z = level?.Elevation ?? 0;
		CropBox = new BoundingBoxXYZ { Min = new XYZ(ext.Min.X, ext.Min.Y, z - 1), Max = new XYZ(ext.Max.X, ext.Max.Y, z + 1) };
		AssignName(name ?? UniqueName(level?.Name ?? "Plan"), false);
	}
	public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
	{
		var t = FamilyType(document, viewFamilyTypeId, ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.AreaPlan, ViewFamily.StructuralPlan);
		var level = document.GetElement(levelId) as Level ?? throw new ArgumentException("levelId is not a level.");
		var v = new ViewPlan(document, TypeOf(t.ViewFamily), level, null) { TypeId = t.Id };
		if (t.DefaultTemplateId != InvalidElementId && v.IsValidViewTemplate(t.DefaultTemplateId)) v.ViewTemplateId = t.DefaultTemplateId;
		return v;
	}
	public PlanViewRange GetViewRange() => range.Copy();
	public void SetViewRange(PlanViewRange r) { range = r.Copy(); Touch(); }
	internal override void OnCopied(Element source) { base.OnCopied(source); range = range.Copy(); }
}
public partial class ViewOrientation3D
{
	public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
	{
		if (Math.Abs(upDirection.Normalize().DotProduct(forwardDirection.Normalize())) > 1e-6) throw new ArgumentException("The up direction must be perpendicular to the forward direction.");
		EyePosition = eyePosition; UpDirection = upDirection.Normalize(); ForwardDirection = forwardDirection.Normalize();
	}
	public XYZ EyePosition { get; }
	public XYZ UpDirection { get; }
	public XYZ ForwardDirection { get; }
}
public partial class View3D : View
{
	BoundingBoxXYZ sectionBox;
	ViewOrientation3D orientation;
	public View3D(Document doc, string name) : base(doc, ViewType.ThreeD, null)
	{
		SetOrientation(new ViewOrientation3D(new XYZ(100, -100, 100), new XYZ(-1, 1, 2).Normalize(), new XYZ(-1, 1, -1).Normalize()));
		sectionBox = ModelExtents(doc);
		AssignName(name ?? UniqueName("Vue 3D 1"), false);
	}
	public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
	{
		var t = FamilyType(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
		return new View3D(document, NextName(document, ViewType.ThreeD, "Vue 3D ")) { TypeId = t.Id };
	}
	public bool IsSectionBoxActive { get; set; }
	public void SetSectionBox(BoundingBoxXYZ box) { sectionBox = box.Copy(); IsSectionBoxActive = true; Touch(); }
	public BoundingBoxXYZ GetSectionBox() => sectionBox.Copy();
	public void SetOrientation(ViewOrientation3D o) { orientation = o; RightDirection = o.ForwardDirection.CrossProduct(o.UpDirection); Origin = o.EyePosition; Touch(); }
	public ViewOrientation3D GetOrientation() => orientation;
	internal override void OnCopied(Element source) { base.OnCopied(source); sectionBox = sectionBox.Copy(); }
}
public partial class ViewSection : View
{
	public ViewSection(Document doc, ViewType viewType, BoundingBoxXYZ box, string name) : base(doc, viewType, null)
	{
		CropBox = box; CropBoxActive = true; RightDirection = box.Transform.BasisX; Origin = box.Transform.Origin;
		get_Parameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR).Set(box.Max.Z - box.Min.Z);
		AssignName(name ?? UniqueName(viewType == ViewType.Detail ? "Détail 1" : "Coupe 1"), false);
	}
	public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
	{
		var t = FamilyType(document, viewFamilyTypeId, ViewFamily.Section);
		return new ViewSection(document, ViewType.Section, sectionBox, NextName(document, ViewType.Section, "Coupe ")) { TypeId = t.Id };
	}
}
public partial class ViewSheet : View
{
	string sheetNumber = "";
	public ViewSheet(Document doc, string sheetNumber, string name) : base(doc, ViewType.DrawingSheet, null)
	{
		Category = doc.Settings.Categories[OST_Sheets];
		if (sheetNumber == null) { int n = 101; while (doc.Elements.OfType<ViewSheet>().Any(s => s.sheetNumber == "A" + n)) n++; sheetNumber = "A" + n; }
		SheetNumber = sheetNumber;
		Name = name ?? "Sans nom";
	}
	public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
	{
		var sheet = new ViewSheet(document, null, null);
		if (titleBlockTypeId != InvalidElementId)
		{
			if (document.GetElement(titleBlockTypeId) is not FamilySymbol tb || tb.Category?.BuiltInCategory != OST_TitleBlocks) throw new ArgumentException("titleBlockTypeId is not a title block type.");
			new FamilyInstance(document, tb, null, XYZ.Zero, new XYZ(841 / 304.8, 594 / 304.8, 0)) { OwnerViewId = sheet.Id };
		}
		return sheet;
	}
	public string SheetNumber
	{
		get => sheetNumber;
		set
		{
			if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("The sheet number is empty.");
			if (Document.Elements.OfType<ViewSheet>().Any(s => s != this && s.sheetNumber == value)) throw new ArgumentException($"The sheet number \"{value}\" is already in use.");
			sheetNumber = value; Touch();
		}
	}
	public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Document.Elements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
}
public partial class Viewport : Element
{
	XYZ center;
	Viewport(Document doc, ElementId sheetId, ElementId viewId, XYZ point) : base(doc)
	{
		Category = doc.Settings.Categories[OST_Viewports]; SheetId = sheetId; ViewId = viewId; OwnerViewId = sheetId;
		Name = "Titre avec ligne"; SetBoxCenter(point);
	}
	public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId) =>
		document.GetElement(viewSheetId) is ViewSheet && document.GetElement(viewId) is View v && v is not ViewSheet && v is not ViewSchedule && !v.IsTemplate && v.ViewType != ViewType.ProjectBrowser
		&& (v.ViewType == ViewType.Legend || !document.Elements.OfType<Viewport>().Any(vp => vp.ViewId == viewId));
	public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point) =>
		CanAddViewToSheet(document, viewSheetId, viewId) ? new(document, viewSheetId, viewId, point) : throw new ArgumentException("The view cannot be added to the sheet.");
	public ElementId SheetId { get; }
	public ElementId ViewId { get; }
	public XYZ GetBoxCenter() => center;
	public void SetBoxCenter(XYZ c) { center = c; var o = GetBoxOutline(); BoundingBox = new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint }; Touch(); }
	/// <summary>
	/// The box is the view's crop box divided by its scale, or a fixed half-size of 0.5 for 3D
	/// views and 0.25 when the view is missing; Revit sizes a viewport from what the view actually
	/// shows. For example, a 100 by 60 crop at scale 100 gives a 1 by 0.6 box around the center.
	/// </summary>
	public Outline GetBoxOutline()
	{
		var v = Document?.GetElement(ViewId) as View;
		var b = v?.CropBox;
		double s = Math.Max(1, v?.Scale ?? 1);
		var h = v == null ? new XYZ(0.25, 0.25, 0) : v is View3D ? new XYZ(0.5, 0.5, 0) : new XYZ((b.Max.X - b.Min.X) / s / 2, (b.Max.Y - b.Min.Y) / s / 2, 0);
		return new Outline(center - h, center + h);
	}
}
public partial class ScheduleFieldId : IEquatable<ScheduleFieldId>
{
	public ScheduleFieldId(int id) => IntegerValue = id;
	public int IntegerValue { get; }
	public bool Equals(ScheduleFieldId o) => o is not null && o.IntegerValue == IntegerValue;
	public override bool Equals(object o) => Equals(o as ScheduleFieldId);
	public override int GetHashCode() => IntegerValue;
	public static bool operator ==(ScheduleFieldId a, ScheduleFieldId b) => a is null ? b is null : a.Equals(b);
	public static bool operator !=(ScheduleFieldId a, ScheduleFieldId b) => !(a == b);
}
public partial class SchedulableField
{
	public SchedulableField(ScheduleFieldType fieldType, ElementId parameterId) { FieldType = fieldType; ParameterId = parameterId; }
	internal string KnownName { get; set; }
	public ScheduleFieldType FieldType { get; set; }
	public ElementId ParameterId { get; set; }
	public string GetName(Document doc) => KnownName ?? (ParameterId.Value < 0 && BipTable.Map.TryGetValue((BuiltInParameter)ParameterId.Value, out var i) ? i.Name : doc.GetElement(ParameterId)?.Name ?? FieldType.ToString());
}
public partial class ScheduleField
{
	internal ScheduleField(ScheduleDefinition def, ScheduleFieldId id, SchedulableField f) { Definition = def; FieldId = id; FieldType = f.FieldType; ParameterId = f.ParameterId; }
	internal ScheduleDefinition Definition { get; }
	public ScheduleFieldId FieldId { get; }
	public ScheduleFieldType FieldType { get; }
	public ElementId ParameterId { get; }
	public string GetName() => GetSchedulableField().GetName(Definition.Document);
	public SchedulableField GetSchedulableField() => new(FieldType, ParameterId);
}
public partial class ScheduleFilter
{
	public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }
	public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) => Value = value;
	public ScheduleFieldId FieldId { get; set; }
	public ScheduleFilterType FilterType { get; set; }
	internal object Value { get; set; }
	public string GetStringValue() => Value as string;
	internal bool Accepts(Parameter p)
	{
		string s = p?.StorageType == StorageType.ElementId ? p.AsElementId().ToString() : p?.StorageType == StorageType.String ? p.AsString() ?? "" : p?.AsValueString() ?? "";
		double n = p == null ? 0 : p.StorageType == StorageType.Double ? p.AsDouble() : p.StorageType == StorageType.Integer ? p.AsInteger() : 0;
		string vs = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture) ?? "";
		int cmp = Value is string || p?.StorageType == StorageType.String || p?.StorageType == StorageType.ElementId ? string.Compare(s, vs, StringComparison.OrdinalIgnoreCase) : n.CompareTo(Convert.ToDouble(Value ?? 0.0));
		const StringComparison ic = StringComparison.OrdinalIgnoreCase;
		return FilterType switch
		{
			Equal => cmp == 0, NotEqual => cmp != 0, GreaterThan => cmp > 0, GreaterThanOrEqual => cmp >= 0,
			LessThan => cmp < 0, LessThanOrEqual => cmp <= 0, Contains => s.IndexOf(vs, ic) >= 0, NotContains => s.IndexOf(vs, ic) < 0,
			BeginsWith => s.StartsWith(vs, ic), NotBeginsWith => !s.StartsWith(vs, ic), EndsWith => s.EndsWith(vs, ic), NotEndsWith => !s.EndsWith(vs, ic),
			HasParameter => p != null, HasValue => p != null && p.HasValue && s != "", HasNoValue => p == null || !p.HasValue || s == "", _ => true
		};
	}
}
public partial class ScheduleDefinition
{
	internal readonly List<ScheduleField> fields = new();
	internal readonly List<ScheduleFilter> filterList = new();
	int nextField;
	internal ScheduleDefinition(ViewSchedule owner, ElementId categoryId) { Owner = owner; CategoryId = categoryId; }
	internal ViewSchedule Owner { get; }
	internal Document Document => Owner.Document;
	public ElementId CategoryId { get; }
	public bool IsMaterialTakeoff { get; internal set; }
	public IList<SchedulableField> GetSchedulableFields()
	{
		// Fields come from the parameters of elements already in the schedule's rows. With no such
		// elements only Count (plus the material entries for takeoffs) is offered, whereas Revit
		// lists the category's schedulable fields whether or not any element exists.
		var list = new List<SchedulableField> { new(ScheduleFieldType.Count, InvalidElementId) { KnownName = "Count" } };
		void Add(Element e, ScheduleFieldType type)
		{
			if (e == null) return;
			foreach (Parameter p in e.Parameters)
				if (!list.Any(x => x.FieldType == type && x.ParameterId == p.Id)) list.Add(new SchedulableField(type, p.Id) { KnownName = p.Definition.Name });
		}
		var samples = Owner.RowElements().ToList();
		foreach (var s in samples.GroupBy(e => e.GetType()).Select(g => g.First())) { Add(s, ScheduleFieldType.Instance); Add(Document.GetElement(s.GetTypeId()), ScheduleFieldType.ElementType); }
		if (IsMaterialTakeoff)
		{
			Add(samples.SelectMany(e => e.GetMaterialIds(false)).Select(Document.GetElement).FirstOrDefault() ?? Document.Elements.OfType<Material>().FirstOrDefault(), ScheduleFieldType.Material);
			list.Add(new SchedulableField(ScheduleFieldType.MaterialQuantity, new ElementId(BuiltInParameter.HOST_VOLUME_COMPUTED)) { KnownName = "Material: Volume" });
		}
		return list;
	}
	public ScheduleField AddField(SchedulableField f) { var sf = new ScheduleField(this, new ScheduleFieldId(nextField++), f); fields.Add(sf); Owner.Touch(); return sf; }
	public int GetFieldCount() => fields.Count;
	public ScheduleField GetField(int index) => fields[index];
	public ScheduleField GetField(ScheduleFieldId id) => fields.First(f => f.FieldId.Equals(id));
	public int GetFieldIndex(ScheduleFieldId id) => fields.FindIndex(f => f.FieldId.Equals(id));
	public void AddFilter(ScheduleFilter f) { if (GetFieldIndex(f.FieldId) < 0) throw new ArgumentException("The filter's field is not in the schedule."); filterList.Add(f); }
	public int GetFilterCount() => filterList.Count;
	public ScheduleFilter GetFilter(int index) => filterList[index];
	public IList<ScheduleFilter> GetFilters() => filterList.ToList();
	public void RemoveFilter(int index) => filterList.RemoveAt(index);
}
public partial class ViewSchedule : View
{
	public ViewSchedule(Document doc, ElementId categoryId, string name) : base(doc, ViewType.Schedule, null)
	{
		Category = doc.Settings.Categories[OST_Schedules];
		Definition = new ScheduleDefinition(this, categoryId ?? InvalidElementId);
		AssignName(name ?? UniqueName("Nomenclature de " + CatName(doc, Definition.CategoryId)), false);
	}
	static string CatName(Document doc, ElementId id) => Autodesk.Revit.DB.Category.GetCategory(doc, id)?.Name ?? "Multi-catégorie";
	public ScheduleDefinition Definition { get; private set; }
	public static ViewSchedule CreateSchedule(Document document, ElementId categoryId) => new(document, categoryId, null);
	public static ViewSchedule CreateMaterialTakeoff(Document document, ElementId categoryId)
	{
		var s = new ViewSchedule(document, categoryId, NextName(document, ViewType.Schedule, $"Métré des matériaux de {CatName(document, categoryId)} "));
		s.Definition.IsMaterialTakeoff = true;
		return s;
	}
	internal override void OnCopied(Element source)
	{
		base.OnCopied(source);
		var old = Definition;
		Definition = new ScheduleDefinition(this, old.CategoryId) { IsMaterialTakeoff = old.IsMaterialTakeoff };
		foreach (var f in old.fields) Definition.AddField(f.GetSchedulableField());
		Definition.filterList.AddRange(old.filterList);
	}
	internal IEnumerable<Element> RowElements()
	{
		var cat = Definition.CategoryId;
		var items = Document.Elements.Where(e => e is not ElementType && e.Category != null && (cat == InvalidElementId ? e.Category.CategoryType == CategoryType.Model : e.Category.Id == cat));
		if (cat.Value == (long)OST_Views) items = items.Where(e => e is View v && !v.IsTemplate);
		return items.ToList();
	}
	Parameter ValueOf(Element e, ElementId material, ScheduleField f) => f.FieldType == ScheduleFieldType.ElementType ? Document.GetElement(e.GetTypeId())?.ParameterById(f.ParameterId)
		: f.FieldType == ScheduleFieldType.Material ? Document.GetElement(material)?.ParameterById(f.ParameterId) : e.ParameterById(f.ParameterId) ?? Document.GetElement(e.GetTypeId())?.ParameterById(f.ParameterId);
	internal int RowCount() => RowElements().SelectMany(e => Definition.IsMaterialTakeoff ? e.GetMaterialIds(false).Select(m => (e, m)) : new[] { (e, m: InvalidElementId) })
		.Count(r => Definition.filterList.All(fl => Definition.GetField(fl.FieldId).FieldType == ScheduleFieldType.Count || fl.Accepts(ValueOf(r.e, r.m, Definition.GetField(fl.FieldId)))));
}
public partial class ScheduleSheetInstance : Element
{
	XYZ point;
	ScheduleSheetInstance(Document doc) : base(doc) { }
	public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
	{
		if (document.GetElement(viewSheetId) is not ViewSheet) throw new ArgumentException("viewSheetId is not a sheet.");
		if (document.GetElement(scheduleId) is not ViewSchedule s) throw new ArgumentException("scheduleId is not a schedule.");
		return new ScheduleSheetInstance(document) { ScheduleId = scheduleId, OwnerViewId = viewSheetId, Name = s.Name, Category = document.Settings.Categories[OST_Schedules], Point = origin };
	}
	public ElementId ScheduleId { get; private set; }
	public XYZ Point
	{
		get => point;
		set
		{
			point = value;
			var s = Document.GetElement(ScheduleId) as ViewSchedule;
			// The footprint is a fixed estimate of 0.1 per field in width, and 0.02 per filtered
			// row plus two more rows in height; Revit measures the drawn table. For example, 3
			// fields and 10 rows give 0.3 wide by (10 + 1 + 1) × 0.02 = 0.24 tall.
			double w = Math.Max(1, s?.Definition.fields.Count ?? 1) * 0.1, h = ((s == null ? 0 : s.RowCount() + 1) + 1) * 0.02;
			BoundingBox = new BoundingBoxXYZ { Min = new XYZ(value.X, value.Y - h, 0), Max = new XYZ(value.X + w, value.Y, 0) };
			Touch();
		}
	}
}
