// Part of the Revit stand-in (not the real Revit API): model elements, types, tags, filters and element copying.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using static Autodesk.Revit.DB.BuiltInCategory;
using static Autodesk.Revit.DB.ElementId;
namespace Autodesk.Revit.DB
{
	public partial class ElementType : Element
	{
		public ElementType(Document doc, string name, BuiltInCategory category) : base(doc) { Name = name; Category = doc?.Settings.Categories[category]; }
		public string FamilyName { get; set; } = "";
	}
	public partial class Family : Element
	{
		public Family(Document doc, string name, BuiltInCategory category) : base(doc) { Name = name; Category = FamilyCategory = doc.Settings.Categories[category]; }
		public Category FamilyCategory { get; }
	}
	public partial class FamilySymbol : ElementType
	{
		/// <summary>
		/// When no family with this name and category exists, a new Family element is created in
		/// the document, unlike Revit, where a symbol belongs to a family loaded into the document
		/// and is never built this way.
		/// </summary>
		public FamilySymbol(Document doc, string familyName, string typeName, BuiltInCategory category) : base(doc, typeName, category)
		{
			FamilyName = familyName;
			Family = doc.Elements.OfType<Family>().FirstOrDefault(f => f.Name == familyName && f.FamilyCategory.BuiltInCategory == category) ?? new Family(doc, familyName, category);
		}
		public Family Family { get; internal set; }
	}
	public partial class FamilyInstance : Element
	{
		public FamilyInstance(Document doc, FamilySymbol symbol, Level level, XYZ min, XYZ max) : base(doc)
		{
			TypeId = symbol.Id; Category = symbol.Category; Name = symbol.Name; LevelId = level?.Id ?? InvalidElementId;
			if (min != null && max != null) { BoundingBox = new BoundingBoxXYZ { Min = min, Max = max }; Location = new LocationPoint(new XYZ((min.X + max.X) / 2, (min.Y + max.Y) / 2, min.Z)); }
		}
		public FamilySymbol Symbol => Document.GetElement(TypeId) as FamilySymbol;
	}
	public partial class ViewFamilyType : ElementType
	{
		public ViewFamilyType(Document doc, string name, ViewFamily viewFamily) : base(doc, name, OST_Views) { ViewFamily = viewFamily; FamilyName = viewFamily.ToString(); }
		public ViewFamily ViewFamily { get; }
		public ElementId DefaultTemplateId { get; set; } = InvalidElementId;
	}
	public partial class Level : Element
	{
		double elevation;
		public Level(Document doc, string name, double elevation) : base(doc) { Category = doc?.Settings.Categories[OST_Levels]; Name = name; Elevation = elevation; }
		public double Elevation { get => elevation; set { elevation = value; Touch(); } }
		/// <summary>
		/// Always equal to Elevation here, unlike Revit, where the two can differ because they are
		/// measured from different bases.
		/// </summary>
		public double ProjectElevation => Elevation;
	}
	public partial class Material : Element
	{
		public Material(Document doc, string name) : base(doc) { Category = doc?.Settings.Categories[OST_Materials]; Name = name; }
	}
	public partial class FillPattern
	{
		public FillPattern(bool solid) => IsSolidFill = solid;
		public bool IsSolidFill { get; }
	}
	public partial class FillPatternElement : Element
	{
		readonly FillPattern pattern;
		public FillPatternElement(Document doc, string name, bool isSolid) : base(doc) { Name = name; pattern = new FillPattern(isSolid); }
		public FillPattern GetFillPattern() => pattern;
	}
	public partial class HostObjAttributes
	{
		internal override void OnCopied(Element source) { if (structure != null) structure = CompoundStructure.CreateSimpleCompoundStructure(structure.GetLayers().Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId)).ToList()); }
	}
	public partial class WallType : HostObjAttributes { public WallType(Document doc, string name) : base(doc, name, OST_Walls) { } }
	public partial class FloorType : HostObjAttributes { public FloorType(Document doc, string name) : base(doc, name, OST_Floors) { } }
	public partial class HostObject : Element
	{
		public HostObject(Document doc, BuiltInCategory category, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc)
		{
			Category = doc.Settings.Categories[category]; TypeId = typeId ?? InvalidElementId;
			Name = doc.GetElement(TypeId)?.Name ?? ""; LevelId = level?.Id ?? InvalidElementId;
			BoundingBox = new BoundingBoxXYZ { Min = min, Max = max };
		}
		internal double ComputedArea() { if (BoundingBox == null) return 0; var d = BoundingBox.Max - BoundingBox.Min; return this is Wall ? Math.Max(d.X, d.Y) * d.Z : d.X * d.Y; }
	}
	public partial class Wall : HostObject
	{
		public Wall(Document doc, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc, OST_Walls, typeId, level, min, max)
		{
			double z = min.Z, mx = (min.X + max.X) / 2, my = (min.Y + max.Y) / 2;
			Location = new LocationCurve(max.X - min.X >= max.Y - min.Y ? Line.CreateBound(new XYZ(min.X, my, z), new XYZ(max.X, my, z)) : Line.CreateBound(new XYZ(mx, min.Y, z), new XYZ(mx, max.Y, z)));
		}
		/// <summary>
		/// Taken as the smaller horizontal side of the bounding box, unlike Revit, where a wall's
		/// width comes from its wall type.
		/// </summary>
		public double Width { get { var d = BoundingBox.Max - BoundingBox.Min; return Math.Min(d.X, d.Y); } }
	}
	public partial class Floor : HostObject { public Floor(Document doc, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc, OST_Floors, typeId, level, min, max) { } }
	public partial class Ceiling : HostObject { public Ceiling(Document doc, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc, OST_Ceilings, typeId, level, min, max) { } }
	public partial class RoofBase : HostObject { public RoofBase(Document doc, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc, OST_Roofs, typeId, level, min, max) { } }
	public partial class ExtrusionRoof : RoofBase { public ExtrusionRoof(Document doc, ElementId typeId, Level level, XYZ min, XYZ max) : base(doc, typeId, level, min, max) { } }
	public partial class RevitLinkInstance : Element
	{
		public RevitLinkInstance(Document doc, string name) : base(doc) { Name = name; Category = doc.Settings.Categories[OST_RvtLinks]; }
		public Document LinkedDocument { get; set; }
		public Document GetLinkDocument() => LinkedDocument;
	}
	public partial class ColorFillLegend : Element
	{
		public ColorFillLegend(Document doc, ElementId viewId, XYZ min, XYZ max) : base(doc)
		{
			Category = doc.Settings.Categories[OST_ColorFillLegends]; OwnerViewId = viewId;
			BoundingBox = new BoundingBoxXYZ { Min = min, Max = max }; Location = new LocationPoint(new XYZ(min.X, max.Y, 0)); Name = "Légende de remplissage de couleur";
		}
	}
	public partial class Reference
	{
		public Reference(Element element) => ElementId = element.Id;
		public ElementId ElementId { get; }
		public override string ToString() => $"Reference to {ElementId}";
	}
	public partial class LinkElementId
	{
		public LinkElementId(ElementId hostElementId) => HostElementId = hostElementId;
		public ElementId HostElementId { get; }
	}
	public partial class IndependentTag : Element
	{
		internal List<ElementId> taggedIds = new();
		readonly Dictionary<ElementId, XYZ> leaderEnds = new();
		IndependentTag(Document doc) : base(doc) { }
		/// <summary>
		/// The tagOrientation argument is ignored, unlike Revit, which uses it to set the tag's
		/// orientation.
		/// </summary>
		public static IndependentTag Create(Document doc, ElementId ownerViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
		{
			var target = doc.GetElement(referenceToTag.ElementId) ?? throw new ArgumentException("The reference does not point at an element.");
			var tagCat = tagMode == TagMode.TM_ADDBY_MATERIAL ? OST_MaterialTags : tagMode == TagMode.TM_ADDBY_MULTICATEGORY ? OST_MultiCategoryTags : TagCategoryFor(target.Category);
			var type = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Category?.BuiltInCategory == tagCat);
			return Create(doc, type?.Id ?? InvalidElementId, ownerViewId, referenceToTag, addLeader, pnt, tagCat);
		}
		static IndependentTag Create(Document doc, ElementId typeId, ElementId ownerViewId, Reference r, bool leader, XYZ pnt, BuiltInCategory cat)
		{
			if (doc.GetElement(ownerViewId) is not View view) throw new ArgumentException("ownerViewId is not a view.");
			var t = new IndependentTag(doc) { OwnerViewId = ownerViewId, TypeId = typeId, HasLeader = leader, IsMaterialTag = cat == OST_MaterialTags, Category = doc.Settings.Categories[cat] };
			t.taggedIds.Add(r.ElementId);
			t.Name = doc.GetElement(typeId)?.Name ?? "";
			t.Location = new LocationPoint(pnt);
			double s = view.Scale / 100.0, w = Math.Max(3, t.TagText.Length) * 0.55 * s, h = 0.8 * s;
			t.BoundingBox = new BoundingBoxXYZ { Min = new XYZ(pnt.X - w / 2, pnt.Y - h / 2, pnt.Z), Max = new XYZ(pnt.X + w / 2, pnt.Y + h / 2, pnt.Z) };
			return t;
		}
		internal static BuiltInCategory TagCategoryFor(Category c) => c?.BuiltInCategory switch
		{
			OST_Walls => OST_WallTags, OST_Doors => OST_DoorTags, OST_Windows => OST_WindowTags,
			OST_Rooms => OST_RoomTags, OST_Floors => OST_FloorTags, OST_Ceilings => OST_CeilingTags,
			OST_Roofs => OST_RoofTags, OST_Furniture => OST_Furniture_Tags,
			OST_GenericModel => OST_GenericModelTags, OST_Stairs => OST_StairsTags, _ => OST_MultiCategoryTags
		};
		public bool HasLeader { get; set; }
		public LeaderEndCondition LeaderEndCondition { get; set; } = LeaderEndCondition.Attached;
		public bool IsMaterialTag { get; private set; }
		public XYZ TagHeadPosition { get => ((LocationPoint)Location).Point; set => Location.Move(value - TagHeadPosition); }
		public string TagText
		{
			// The text is worked out only from the tagged element's mark, a room's name or, for
			// material tags, the first material's name, with a question mark when nothing is
			// found, unlike Revit, which shows the label text defined in the tag family.
			get
			{
				var e = Document?.GetElement(taggedIds.FirstOrDefault());
				if (e == null) return "?";
				if (IsMaterialTag) return Document.GetElement(e.GetMaterialIds(false).FirstOrDefault())?.Name ?? "?";
				var mark = e.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString();
				return string.IsNullOrEmpty(mark) ? (e is Room r ? r.Name : "?") : mark;
			}
		}
		public IList<Reference> GetTaggedReferences() => taggedIds.Select(Document.GetElement).Where(e => e != null).Select(e => new Reference(e)).ToList();
		public ISet<ElementId> GetTaggedLocalElementIds() => new HashSet<ElementId>(taggedIds);
		void CheckFreeLeader() { if (!HasLeader || LeaderEndCondition != LeaderEndCondition.Free) throw new InvalidOperationException("The tag has no free leader end."); }
		public XYZ GetLeaderEnd(Reference r)
		{
			CheckFreeLeader();
			if (leaderEnds.TryGetValue(r.ElementId, out var p)) return p;
			var box = Document.GetElement(r.ElementId)?.BoundingBox;
			return box == null ? TagHeadPosition : (box.Min + box.Max) / 2;
		}
		public void SetLeaderEnd(Reference r, XYZ p) { CheckFreeLeader(); leaderEnds[r.ElementId] = p; Touch(); }
		internal override void OnCopied(Element source) => taggedIds = new List<ElementId>(taggedIds);
	}
	public partial class Color : IEquatable<Color>
	{
		public Color(byte red, byte green, byte blue) { Red = red; Green = green; Blue = blue; IsValid = true; }
		Color() { }
		public static Color InvalidColorValue => new();
		public byte Red { get; }
		public byte Green { get; }
		public byte Blue { get; }
		public bool IsValid { get; }
		public bool Equals(Color o) => o is not null && o.IsValid == IsValid && o.Red == Red && o.Green == Green && o.Blue == Blue;
		public override bool Equals(object o) => Equals(o as Color);
		public override int GetHashCode() => (Red << 16) | (Green << 8) | Blue;
		public override string ToString() => IsValid ? $"RGB({Red},{Green},{Blue})" : "invalid";
	}
	public abstract partial class ElementFilter
	{
		public bool Inverted { get; protected set; }
		internal abstract bool Test(Element e);
		public bool PassesFilter(Element element) => Test(element) != Inverted;
	}
	public partial class ElementParameterFilter : ElementFilter
	{
		readonly List<FilterRule> rules;
		public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
		public ElementParameterFilter(FilterRule rule, bool inverted) : this(new List<FilterRule> { rule }, inverted) { }
		public ElementParameterFilter(IList<FilterRule> rules, bool inverted) { this.rules = rules.ToList(); Inverted = inverted; }
		public IList<FilterRule> GetRules() => rules.ToList();
		internal override bool Test(Element e) => rules.All(r => r.Matches(e));
	}
	public abstract partial class ElementLogicalFilter : ElementFilter
	{
		protected List<ElementFilter> filters;
		public IList<ElementFilter> GetFilters() => filters.ToList();
	}
	public partial class LogicalOrFilter : ElementLogicalFilter
	{
		public LogicalOrFilter(IList<ElementFilter> filters) => this.filters = filters.ToList();
		internal override bool Test(Element e) => filters.Any(f => f.PassesFilter(e));
	}
	public partial class LogicalAndFilter : ElementLogicalFilter
	{
		public LogicalAndFilter(IList<ElementFilter> filters) => this.filters = filters.ToList();
		internal override bool Test(Element e) => filters.All(f => f.PassesFilter(e));
	}
	public abstract partial class FilterRule
	{
		public abstract ElementId GetRuleParameter();
		internal abstract bool Matches(Element e);
	}
	public abstract partial class FilterStringRuleEvaluator { internal abstract bool Eval(string value, string rule); }
	public partial class FilterStringEquals : FilterStringRuleEvaluator { internal override bool Eval(string v, string r) => string.Equals(v ?? "", r ?? "", StringComparison.OrdinalIgnoreCase); }
	public partial class FilterStringContains : FilterStringRuleEvaluator { internal override bool Eval(string v, string r) => (v ?? "").IndexOf(r ?? "", StringComparison.OrdinalIgnoreCase) >= 0; }
	public partial class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool Eval(string v, string r) => (v ?? "").StartsWith(r ?? "", StringComparison.OrdinalIgnoreCase); }
	public partial class FilterStringRule : FilterRule
	{
		readonly ElementId parameterId;
		readonly FilterStringRuleEvaluator evaluator;
		public FilterStringRule(ElementId parameterId, FilterStringRuleEvaluator evaluator, string ruleString) { this.parameterId = parameterId; this.evaluator = evaluator; RuleString = ruleString; }
		public string RuleString { get; set; }
		public FilterStringRuleEvaluator GetEvaluator() => evaluator;
		public override ElementId GetRuleParameter() => parameterId;
		internal override bool Matches(Element e)
		{
			var p = e.ParameterById(parameterId) ?? e.Document?.GetElement(e.GetTypeId())?.ParameterById(parameterId);
			return p != null && p.StorageType == StorageType.String && evaluator.Eval(p.AsString(), RuleString);
		}
	}
	public partial class FilterInverseRule : FilterRule
	{
		readonly FilterRule inner;
		public FilterInverseRule(FilterRule innerRule) => inner = innerRule;
		public FilterRule GetInnerRule() => inner;
		public override ElementId GetRuleParameter() => inner.GetRuleParameter();
		internal override bool Matches(Element e) => !inner.Matches(e);
	}
	public static partial class ParameterFilterRuleFactory
	{
		public static FilterRule CreateEqualsRule(ElementId parameter, string value) => new FilterStringRule(parameter, new FilterStringEquals(), value);
		public static FilterRule CreateNotEqualsRule(ElementId parameter, string value) => new FilterInverseRule(CreateEqualsRule(parameter, value));
		public static FilterRule CreateContainsRule(ElementId parameter, string value) => new FilterStringRule(parameter, new FilterStringContains(), value);
		public static FilterRule CreateBeginsWithRule(ElementId parameter, string value) => new FilterStringRule(parameter, new FilterStringBeginsWith(), value);
	}
	public abstract partial class FilterElement : Element { protected FilterElement(Document doc) : base(doc) { } }
	public partial class ParameterFilterElement : FilterElement
	{
		List<ElementId> categories;
		ElementFilter filter;
		ParameterFilterElement(Document doc, string name, ICollection<ElementId> cats) : base(doc) { Name = name; categories = cats.ToList(); }
		public static bool IsNameUnique(Document doc, string name) => !doc.Elements.OfType<FilterElement>().Any(f => f.Name == name);
		public static ParameterFilterElement Create(Document doc, string name, ICollection<ElementId> categories) =>
			IsNameUnique(doc, name) ? new(doc, name, categories) : throw new ArgumentException($"The name \"{name}\" is already in use by another filter.");
		public ICollection<ElementId> GetCategories() => categories.ToList();
		public ElementFilter GetElementFilter() => filter;
		public bool SetElementFilter(ElementFilter f) { filter = f; Touch(); return true; }
		public bool Matches(Element e) => e.Category != null && categories.Contains(e.Category.Id) && (filter == null || filter.PassesFilter(e));
		internal override void OnCopied(Element source) => categories = categories.ToList();
	}
	public partial class CopyPasteOptions { public void SetDuplicateTypeNamesHandler(IDuplicateTypeNamesHandler handler) { } }
	public enum DuplicateTypeAction { UseDestinationTypes }
	public interface IDuplicateTypeNamesHandler { DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args); }
	public partial class DuplicateTypeNamesHandlerArgs { }
	public static partial class ElementTransformUtils
	{
		/// <summary>
		/// Both overloads ignore the options argument, so no duplicate type names handler is ever
		/// called, unlike Revit, where the options decide how types with the same names are
		/// handled.
		/// </summary>
		public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options) =>
			Copy(sourceView.Document, elementsToCopy, destinationView.Document, additionalTransform ?? Transform.Identity, destinationView);
		public static ICollection<ElementId> CopyElements(Document sourceDocument, ICollection<ElementId> elementsToCopy, Document destinationDocument, Transform transform, CopyPasteOptions options) =>
			Copy(sourceDocument, elementsToCopy, destinationDocument, transform ?? Transform.Identity, null);
		static ICollection<ElementId> Copy(Document src, ICollection<ElementId> ids, Document dst, Transform t, View destView)
		{
			var result = new List<ElementId>();
			foreach (var id in ids)
			{
				var e = src.GetElement(id) ?? throw new ArgumentException($"The element {id} is not in the source document.");
				var c = e.CopyInto(dst);
				if (destView != null && e.ViewSpecific) c.OwnerViewId = destView.Id;
				else if (src != dst) c.OwnerViewId = InvalidElementId;
				if (src != dst) { c.TypeId = MapByName(src, e.TypeId, dst); c.LevelId = MapByName(src, e.LevelId, dst); if (c is IndependentTag tag) tag.taggedIds.Clear(); }
				c.Location?.Apply(t);
				if (c.BoundingBox != null) c.BoundingBox = c.BoundingBox.Moved(t);
				c.Touch();
				result.Add(c.Id);
			}
			return result;
		}
		static ElementId MapByName(Document src, ElementId id, Document dst)
		{
			var e = src.GetElement(id);
			if (e == null) return InvalidElementId;
			var same = dst.Elements.FirstOrDefault(x => x.GetType() == e.GetType() && x.Name == e.Name && x.Category?.BuiltInCategory == e.Category?.BuiltInCategory);
			if (same != null) return same.Id;
			if (e is not ElementType) return InvalidElementId;
			var c = e.CopyInto(dst);
			if (c is FamilySymbol fs) fs.Family = dst.Elements.OfType<Family>().FirstOrDefault(f => f.Name == fs.FamilyName) ?? new Family(dst, fs.FamilyName, fs.Category.BuiltInCategory);
			c.Category = dst.Settings.Categories[e.Category.BuiltInCategory];
			return c.Id;
		}
	}
}
namespace Autodesk.Revit.DB.Architecture
{
	public partial class Room : Element
	{
		string roomName, number;
		public Room(Document doc, Level level, string name, string number, double area, XYZ min, XYZ max) : base(doc)
		{
			Category = doc.Settings.Categories[OST_Rooms];
			LevelId = level?.Id ?? InvalidElementId; roomName = name ?? ""; this.number = number ?? "";
			BoundingBox = new BoundingBoxXYZ { Min = min, Max = max };
			Area = area > 0 ? area : (max.X - min.X) * (max.Y - min.Y);
			Location = new LocationPoint(new XYZ((min.X + max.X) / 2, (min.Y + max.Y) / 2, min.Z));
		}
		public override string Name { get => $"{roomName} {number}".Trim(); set { roomName = value ?? ""; Touch(); } }
		internal string RoomName => roomName;
		public string Number { get => number; set { number = value ?? ""; Touch(); } }
		/// <summary>
		/// Settable here, unlike Revit, where a room's area is read-only and computed from its
		/// boundaries.
		/// </summary>
		public double Area { get; set; }
		public Level Level => Document?.GetElement(LevelId) as Level;
	}
	public partial class RoomTagType : FamilySymbol { public RoomTagType(Document doc, string familyName, string typeName) : base(doc, familyName, typeName, OST_RoomTags) { } }
	public partial class RoomTag : Element
	{
		XYZ leaderEnd;
		internal RoomTag(Document doc, Room room, XYZ point, View view, ElementId typeId) : base(doc)
		{
			Category = doc.Settings.Categories[OST_RoomTags];
			TaggedLocalRoomId = room.Id; OwnerViewId = view.Id; TypeId = typeId; Name = doc.GetElement(typeId)?.Name ?? "";
			Location = new LocationPoint(point);
			double s = view.Scale / 100.0, w = Math.Max(3, Math.Max(room.RoomName.Length, room.Number.Length)) * 0.55 * s, h = 1.6 * s;
			BoundingBox = new BoundingBoxXYZ { Min = new XYZ(point.X - w / 2, point.Y - h / 2, point.Z), Max = new XYZ(point.X + w / 2, point.Y + h / 2, point.Z) };
		}
		public ElementId TaggedLocalRoomId { get; }
		public Room Room => Document.GetElement(TaggedLocalRoomId) as Room;
		public XYZ TagHeadPosition => ((LocationPoint)Location).Point;
		public bool HasLeader { get; set; }
		public XYZ LeaderEnd
		{
			get => HasLeader ? leaderEnd ?? ((LocationPoint)Room?.Location)?.Point ?? TagHeadPosition : throw new InvalidOperationException("The tag has no leader.");
			set { if (!HasLeader) throw new InvalidOperationException("The tag has no leader."); leaderEnd = value; Touch(); }
		}
	}
}
namespace Autodesk.Revit.Creation
{
	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.Architecture;
	public partial class Document
	{
		readonly Autodesk.Revit.DB.Document doc;
		internal Document(Autodesk.Revit.DB.Document doc) => this.doc = doc;
		public RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId)
		{
			var room = doc.GetElement(roomId.HostElementId) as Room ?? throw new ArgumentException("roomId is not a room.");
			var view = doc.GetElement(viewId) as View ?? doc.ActiveView ?? throw new ArgumentException("viewId is not a view.");
			var type = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Category?.BuiltInCategory == OST_RoomTags);
			return new RoomTag(doc, room, new XYZ(point.U, point.V, view.GenLevel?.Elevation ?? 0), view, type?.Id ?? InvalidElementId);
		}
		/// <summary>
		/// The room always gets a fixed name, the next number by count of rooms and a box ten units
		/// square and eight high around the point, unlike Revit, which bounds the new room by the
		/// elements enclosing the point.
		/// </summary>
		public Room NewRoom(Level level, UV point) => new(doc, level, "Pièce", (doc.Elements.OfType<Room>().Count() + 1).ToString(), 0,
			new XYZ(point.U - 5, point.V - 5, level?.Elevation ?? 0), new XYZ(point.U + 5, point.V + 5, (level?.Elevation ?? 0) + 8));
	}
}
