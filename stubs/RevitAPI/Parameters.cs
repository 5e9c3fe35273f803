// Part of the Revit stand-in (not the real Revit API): parameters, definitions, shared parameters and bindings.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using static Autodesk.Revit.DB.BuiltInParameter;
using static Autodesk.Revit.DB.ElementId;
namespace Autodesk.Revit.DB;
public partial class ForgeTypeId : IEquatable<ForgeTypeId>
{
	public ForgeTypeId(string typeId) => TypeId = typeId ?? "";
	public string TypeId { get; }
	public bool Equals(ForgeTypeId o) => o is not null && o.TypeId == TypeId;
	public override bool Equals(object o) => Equals(o as ForgeTypeId);
	public override int GetHashCode() => TypeId.GetHashCode();
	public override string ToString() => TypeId;
}
public static partial class SpecTypeId
{
	public static partial class String { public static ForgeTypeId Text { get; } = new("autodesk.spec:spec.string-2.0.0"); public static ForgeTypeId Url { get; } = new("autodesk.spec.string:url-2.0.0"); }
	public static partial class Int { public static ForgeTypeId Integer { get; } = new("autodesk.spec:spec.int64-2.0.0"); }
	public static partial class Boolean { public static ForgeTypeId YesNo { get; } = new("autodesk.spec:spec.bool-1.0.0"); }
	public static ForgeTypeId Reference { get; } = new("autodesk.spec:spec.reference-1.0.0");
	public static ForgeTypeId Number { get; } = new("autodesk.spec.aec:number-2.0.0");
	public static ForgeTypeId Length { get; } = new("autodesk.spec.aec:length-2.0.0");
	public static ForgeTypeId Area { get; } = new("autodesk.spec.aec:area-2.0.0");
	public static ForgeTypeId Volume { get; } = new("autodesk.spec.aec:volume-2.0.0");
	public static ForgeTypeId Angle { get; } = new("autodesk.spec.aec:angle-2.0.0");
}
public static partial class GroupTypeId
{
	public static ForgeTypeId Data { get; } = new("autodesk.parameter.group:data-1.0.0");
}
public abstract partial class Definition
{
	public string Name { get; protected set; }
	internal ForgeTypeId Spec { get; set; } = SpecTypeId.String.Text;
	internal StorageType Storage => Spec == SpecTypeId.String.Text || Spec == SpecTypeId.String.Url ? StorageType.String : Spec == SpecTypeId.Int.Integer || Spec == SpecTypeId.Boolean.YesNo ? StorageType.Integer
		: Spec == SpecTypeId.Reference ? StorageType.ElementId : StorageType.Double;
	internal static ForgeTypeId SpecFor(StorageType st) => st == StorageType.Integer ? SpecTypeId.Int.Integer : st == StorageType.Double ? SpecTypeId.Number : st == StorageType.ElementId ? SpecTypeId.Reference : SpecTypeId.String.Text;
}
public partial class InternalDefinition : Definition
{
	internal InternalDefinition(string name, ForgeTypeId spec) { Name = name; Spec = spec; }
}
public partial class ExternalDefinition : Definition
{
	internal ExternalDefinition(string name, ForgeTypeId spec, Guid guid) { Name = name; Spec = spec; GUID = guid; }
	public Guid GUID { get; }
	public bool Visible { get; internal set; } = true;
	public string Description { get; internal set; } = "";
	public bool UserModifiable { get; internal set; } = true;
	public bool HideWhenNoValue { get; internal set; }
}
public partial class ExternalDefinitionCreationOptions
{
	public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
	public string Name { get; set; }
	public ForgeTypeId Type { get; set; }
	public Guid GUID { get; set; } = Guid.Empty;
	public bool Visible { get; set; } = true;
	public bool UserModifiable { get; set; } = true;
	public bool HideWhenNoValue { get; set; }
	public string Description { get; set; } = "";
}
internal sealed record BipInfo(string Name, ForgeTypeId Spec, Func<Element, bool> Applies, Func<Element, object> Get, Action<Element, object> Set)
{
	public bool ReadOnly => Get != null && Set == null;
}
internal static class BipTable
{
	static bool Type(Element e) => e is ElementType || e is Material;
	static bool Model(Element e) => e is not ElementType && e.Category != null && e.Category.CategoryType == CategoryType.Model;
	static bool AnyView(Element e) => e is View && e is not ViewSheet;
	static string FamName(Element e) => e is ElementType t ? t.FamilyName : (e.Document?.GetElement(e.GetTypeId()) as ElementType)?.FamilyName ?? "";
	static string TypeName(Element e) => e is ElementType t ? t.Name : e.Document?.GetElement(e.GetTypeId())?.Name ?? "";
	static BipInfo R(string n, ForgeTypeId s, Func<Element, bool> a, Func<Element, object> g = null, Action<Element, object> st = null) => new(n, s, a, g, st);
	static ForgeTypeId Txt => SpecTypeId.String.Text;
	static ForgeTypeId Ref => SpecTypeId.Reference;
	static object Lvl(Element e) => e.LevelId;
	static void SetLvl(Element e, object v) => e.LevelId = (ElementId)v;
	static void SetName(Element e, object v) => e.Name = (string)v;
	internal static readonly Dictionary<BuiltInParameter, BipInfo> Map = new()
	{
		[ALL_MODEL_MODEL] = R("Model", Txt, Type),
		[ALL_MODEL_TYPE_MARK] = R("Type Mark", Txt, e => e is ElementType),
		[ALL_MODEL_DESCRIPTION] = R("Description", Txt, Type),
		[ALL_MODEL_MANUFACTURER] = R("Manufacturer", Txt, Type),
		[ALL_MODEL_MARK] = R("Mark", Txt, e => Model(e) && e is not Room || e is Material),
		[ALL_MODEL_INSTANCE_COMMENTS] = R("Comments", Txt, e => Model(e) || e is Material),
		[ALL_MODEL_TYPE_NAME] = R("Type Name", Txt, e => e is ElementType, e => e.Name),
		[SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM] = R("Family and Type", Txt, e => e is ElementType || e.GetTypeId() != InvalidElementId, e => $"{FamName(e)}: {TypeName(e)}"),
		[ELEM_TYPE_PARAM] = R("Type", Ref, e => e is not ElementType && e.GetTypeId() != InvalidElementId, e => e.GetTypeId(), (e, v) => e.ChangeTypeId((ElementId)v)),
		[ROOM_NAME] = R("Name", Txt, e => e is Room, e => ((Room)e).RoomName, SetName),
		[ROOM_NUMBER] = R("Number", Txt, e => e is Room, e => ((Room)e).Number, (e, v) => ((Room)e).Number = (string)v),
		[ROOM_LEVEL_ID] = R("Level", Ref, e => e is Room, Lvl),
		[VIEW_DESCRIPTION] = R("Title on Sheet", Txt, AnyView),
		[VIEWER_CROP_REGION_VISIBLE] = R("Crop Region Visible", SpecTypeId.Boolean.YesNo, AnyView, e => ((View)e).CropBoxVisible ? 1 : 0, (e, v) => ((View)e).CropBoxVisible = Convert.ToInt32(v) != 0),
		[VIEWER_ANNOTATION_CROP_ACTIVE] = R("Annotation Crop", SpecTypeId.Boolean.YesNo, AnyView),
		[VIEWER_BOUND_OFFSET_FAR] = R("Far Clip Offset", SpecTypeId.Length, AnyView),
		[VIEWER_BOUND_ACTIVE_FAR] = R("Far Clip Active", SpecTypeId.Boolean.YesNo, AnyView),
		[VIEWER_VOLUME_OF_INTEREST_CROP] = R("Scope Box", Ref, e => e is ViewPlan),
		[LEVEL_ELEV] = R("Elevation", SpecTypeId.Length, e => e is Level, e => ((Level)e).Elevation, (e, v) => ((Level)e).Elevation = (double)v),
		[DATUM_TEXT] = R("Name", Txt, e => e is Level, e => e.Name, SetName),
		[LEVEL_PARAM] = R("Level", Ref, e => Model(e) && e is not Room && e is not Wall, Lvl, SetLvl),
		[FAMILY_LEVEL_PARAM] = R("Level", Ref, e => e is FamilyInstance, Lvl, SetLvl),
		[SCHEDULE_LEVEL_PARAM] = R("Level", Ref, e => e is Floor || e is Ceiling || e is RoofBase || e is FamilyInstance, Lvl),
		[WALL_BASE_CONSTRAINT] = R("Base Constraint", Ref, e => e is Wall, Lvl, SetLvl),
		[PROJECT_NUMBER] = R("Project Number", Txt, e => e is ProjectInfo),
		[CLIENT_NAME] = R("Client Name", Txt, e => e is ProjectInfo),
		[PROJECT_ADDRESS] = R("Project Address", Txt, e => e is ProjectInfo),
		[PROJECT_NAME] = R("Project Name", Txt, e => e is ProjectInfo),
		[PROJECT_STATUS] = R("Project Status", Txt, e => e is ProjectInfo),
		[PROJECT_ORGANIZATION_NAME] = R("Organization Name", Txt, e => e is ProjectInfo),
		[PROJECT_BUILDING_NAME] = R("Building Name", Txt, e => e is ProjectInfo),
		[MATERIAL_NAME] = R("Name", Txt, e => e is Material, e => e.Name, SetName),
	};
}
public partial class Parameter
{
	readonly BipInfo info;
	object raw;
	internal Parameter(Element element, Definition definition, ElementId id, BipInfo info = null, object value = null)
	{
		Element = element; Definition = definition; Id = id; this.info = info; raw = value;
		IsReadOnly = info?.ReadOnly ?? false;
	}
	internal Parameter Rebind(Element e) => new(e, Definition, Id, info, raw) { IsReadOnly = IsReadOnly };
	public Element Element { get; }
	public Definition Definition { get; }
	public ElementId Id { get; }
	public StorageType StorageType => Definition.Storage;
	public bool IsReadOnly { get; set; }
	public bool HasValue => Value != null;
	internal object Value => IsLive ? info.Get(Element) : raw;
	internal bool IsLive => info?.Get != null;
	public string AsString() => StorageType == StorageType.String ? (string)Value : null;
	public int AsInteger() => StorageType == StorageType.Integer && Value != null ? Convert.ToInt32(Value) : 0;
	public double AsDouble() => StorageType == StorageType.Double && Value != null ? Convert.ToDouble(Value) : 0.0;
	public ElementId AsElementId() => StorageType == StorageType.ElementId ? Value as ElementId ?? InvalidElementId : InvalidElementId;
	public string AsValueString()
	{
		var ci = CultureInfo.InvariantCulture;
		var s = Definition.Spec;
		double d = AsDouble();
		return StorageType switch
		{
			StorageType.String => AsString(),
			StorageType.Integer => s == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString(ci),
			StorageType.ElementId => Element.Document?.GetElement(AsElementId())?.Name ?? "",
			StorageType.Double => s == SpecTypeId.Area ? (d * 0.09290304).ToString("0.00", ci) + " m²" : s == SpecTypeId.Volume ? (d * 0.028316846592).ToString("0.00", ci) + " m³"
				: s == SpecTypeId.Length ? (d * 304.8).ToString("0", ci) : d.ToString("0.###", ci),
			_ => null
		};
	}
	bool Store(StorageType st, object v)
	{
		if (IsReadOnly) throw new InvalidOperationException($"The parameter \"{Definition.Name}\" is read-only.");
		if (StorageType != st) return false;
		if (info?.Set != null) info.Set(Element, v); else raw = v;
		Element.Touch();
		return true;
	}
	public bool Set(string value) => Store(StorageType.String, value);
	public bool Set(int value) => Store(StorageType.Integer, value);
	public bool Set(double value) => Store(StorageType.Double, value);
	public bool Set(ElementId value) => Store(StorageType.ElementId, value);
	public override string ToString() => $"{Definition.Name} = {AsValueString()}";
}
public partial class ParameterSet : IEnumerable
{
	readonly List<Parameter> items = new();
	public bool Insert(Parameter p) { if (items.Contains(p)) return false; items.Add(p); return true; }
	public IEnumerator GetEnumerator() => items.GetEnumerator();
}
public partial class Element
{
	public Parameter get_Parameter(BuiltInParameter parameterId)
	{
		if (!BipTable.Map.TryGetValue(parameterId, out var info) || !info.Applies(this)) return null;
		var key = "#" + parameterId;
		if (!parameters.TryGetValue(key, out var p)) parameters[key] = p = new Parameter(this, new InternalDefinition(info.Name, info.Spec), new ElementId(parameterId), info);
		return p;
	}
	public Parameter LookupParameter(string name)
	{
		if (parameters.TryGetValue(name, out var p0)) return p0;
		foreach (var kv in BipTable.Map) if (kv.Value.Name == name && kv.Value.Applies(this)) return get_Parameter(kv.Key);
		return Document?.ParameterBindings.ParameterFor(this, name);
	}
	public ParameterSet Parameters
	{
		get
		{
			foreach (var kv in BipTable.Map) if (kv.Value.Applies(this)) get_Parameter(kv.Key);
			Document?.ParameterBindings.BindAll(this);
			var set = new ParameterSet();
			foreach (var p in parameters.Values) set.Insert(p);
			return set;
		}
	}
	internal Parameter ParameterById(ElementId id) => id.Value < 0 ? get_Parameter((BuiltInParameter)id.Value) : Parameters.Cast<Parameter>().FirstOrDefault(p => p.Id == id);
	public Parameter SetParameterValue(string name, object value)
	{
		var p = LookupParameter(name);
		if (p == null)
		{
			var st = value is string ? StorageType.String : value is int || value is long || value is bool ? StorageType.Integer : value is ElementId ? StorageType.ElementId : StorageType.Double;
			parameters[name] = p = new Parameter(this, new InternalDefinition(name, Definition.SpecFor(st)), Document?.ProjectParameterId(name, st) ?? InvalidElementId);
		}
		bool ro = p.IsReadOnly; p.IsReadOnly = false;
		var ci = CultureInfo.InvariantCulture;
		_ = p.StorageType switch
		{
			StorageType.String => p.Set(value?.ToString()),
			StorageType.Integer => p.Set(value is bool b ? (b ? 1 : 0) : Convert.ToInt32(value, ci)),
			StorageType.Double => p.Set(Convert.ToDouble(value, ci)),
			StorageType.ElementId => p.Set(value as ElementId ?? new ElementId(Convert.ToInt64(value, ci))),
			_ => false
		};
		p.IsReadOnly = ro;
		return p;
	}
	internal void CopyParametersFrom(Element src) { parameters.Clear(); foreach (var kv in src.parameters) parameters[kv.Key] = kv.Value.Rebind(this); }
}
public partial class ParameterElement : Element
{
	public ParameterElement(Document doc, Definition definition) : base(doc) => Name = definition.Name;
}
public partial class SharedParameterElement : ParameterElement
{
	public SharedParameterElement(Document doc, ExternalDefinition definition) : base(doc, definition) => GuidValue = definition.GUID;
	public Guid GuidValue { get; }
	public static SharedParameterElement Lookup(Document doc, Guid guid) => doc.Elements.OfType<SharedParameterElement>().FirstOrDefault(s => s.GuidValue == guid);
}
public partial class Document
{
	internal ElementId ProjectParameterId(string name, StorageType st) => (Elements.OfType<ParameterElement>().FirstOrDefault(x => x.Name == name) ?? new ParameterElement(this, new InternalDefinition(name, Definition.SpecFor(st)))).Id;
}
public partial class CategorySet : IEnumerable<Category>
{
	readonly List<Category> items = new();
	public bool Insert(Category c) { if (Contains(c)) return false; items.Add(c); return true; }
	public bool Contains(Category c) => c != null && items.Any(x => x.Id == c.Id);
	public IEnumerator<Category> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
public abstract partial class ElementBinding
{
	protected ElementBinding(CategorySet categories) => Categories = categories ?? new CategorySet();
	public CategorySet Categories { get; set; }
}
public partial class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories) : base(categories) { } }
public partial class TypeBinding : ElementBinding { public TypeBinding(CategorySet categories) : base(categories) { } }
public partial class DefinitionBindingMapIterator
{
	readonly List<(Definition def, ElementBinding binding, ForgeTypeId group, ElementId id)> items;
	int i = -1;
	internal DefinitionBindingMapIterator(List<(Definition, ElementBinding, ForgeTypeId, ElementId)> items) => this.items = items;
	public bool MoveNext() => ++i < items.Count;
	public Definition Key => items[i].def;
	public object Current => items[i].binding;
}
public partial class BindingMap : IEnumerable
{
	readonly Document doc;
	readonly List<(Definition def, ElementBinding binding, ForgeTypeId group, ElementId id)> items = new();
	internal BindingMap(Document doc) => this.doc = doc;
	int IndexOf(Definition d) => d == null ? -1 : items.FindIndex(x => x.def.Name == d.Name);
	public bool Contains(Definition key) => IndexOf(key) >= 0;
	public bool Insert(Definition key, ElementBinding binding) => Insert(key, binding, GroupTypeId.Data);
	public bool Insert(Definition key, ElementBinding binding, ForgeTypeId groupTypeId)
	{
		if (Contains(key)) return false;
		var id = key is ExternalDefinition x ? (SharedParameterElement.Lookup(doc, x.GUID) ?? new SharedParameterElement(doc, x)).Id : doc.ProjectParameterId(key.Name, key.Storage);
		items.Add((key, binding, groupTypeId, id));
		return true;
	}
	public bool ReInsert(Definition key, ElementBinding binding, ForgeTypeId groupTypeId)
	{
		int i = IndexOf(key);
		if (i < 0) return Insert(key, binding, groupTypeId);
		items[i] = (items[i].def, binding, groupTypeId, items[i].id);
		return true;
	}
	public DefinitionBindingMapIterator ForwardIterator() => new(items.ToList());
	public IEnumerator GetEnumerator() => items.Select(x => x.binding).ToList().GetEnumerator();
	static bool Applies(ElementBinding b, Element e) => (b is TypeBinding) == (e is ElementType) && b.Categories.Contains(e.Category);
	internal Parameter ParameterFor(Element e, string name)
	{
		var x = items.FirstOrDefault(x => x.def.Name == name && Applies(x.binding, e));
		return x.def == null ? null : e.parameters[name] = new Parameter(e, x.def, x.id);
	}
	internal void BindAll(Element e) { foreach (var x in items) if (!e.parameters.ContainsKey(x.def.Name) && Applies(x.binding, e)) ParameterFor(e, x.def.Name); }
}
public partial class DefinitionFile
{
	internal static readonly Dictionary<string, ForgeTypeId> Short = new()
	{
		["TEXT"] = SpecTypeId.String.Text, ["INTEGER"] = SpecTypeId.Int.Integer, ["YESNO"] = SpecTypeId.Boolean.YesNo, ["AREA"] = SpecTypeId.Area,
		["NUMBER"] = SpecTypeId.Number, ["LENGTH"] = SpecTypeId.Length, ["VOLUME"] = SpecTypeId.Volume, ["ANGLE"] = SpecTypeId.Angle, ["URL"] = SpecTypeId.String.Url,
	};
	internal DefinitionFile(string path)
	{
		Filename = path;
		Groups = new DefinitionGroups(this);
		var groupIds = new Dictionary<string, DefinitionGroup>();
		foreach (var line in File.ReadAllLines(path))
		{
			var f = line.Split('\t');
			if (f[0] == "GROUP" && f.Length >= 3) groupIds[f[1]] = Groups.Add(f[2]);
			else if (f[0] == "PARAM" && f.Length >= 7 && groupIds.TryGetValue(f[5], out var g))
				g.Definitions.items.Add(new ExternalDefinition(f[2], Short.TryGetValue(f[3], out var t) ? t : new ForgeTypeId(f[3]), Guid.Parse(f[1]))
					{ Visible = f[6] == "1", Description = f.Length > 7 ? f[7] : "", UserModifiable = f.Length <= 8 || f[8] != "0" });
		}
	}
	public string Filename { get; }
	public DefinitionGroups Groups { get; }
	internal void Write()
	{
		var lines = new List<string> { "# This is a Revit shared parameter file.", "# Do not edit manually.", "*META\tVERSION\tMINVERSION", "META\t2\t1", "*GROUP\tID\tNAME" };
		var groups = Groups.ToList();
		for (int i = 0; i < groups.Count; i++) lines.Add($"GROUP\t{i + 1}\t{groups[i].Name}");
		lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
		for (int i = 0; i < groups.Count; i++)
			foreach (ExternalDefinition d in groups[i].Definitions)
				lines.Add($"PARAM\t{d.GUID}\t{d.Name}\t{Short.FirstOrDefault(kv => kv.Value == d.Spec).Key ?? d.Spec.TypeId}\t\t{i + 1}\t{(d.Visible ? 1 : 0)}\t{d.Description}\t{(d.UserModifiable ? 1 : 0)}\t{(d.HideWhenNoValue ? 1 : 0)}");
		File.WriteAllLines(Filename, lines);
	}
}
public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
{
	readonly DefinitionFile file;
	readonly List<DefinitionGroup> items = new();
	internal DefinitionGroups(DefinitionFile file) => this.file = file;
	internal DefinitionGroup Add(string name) { var g = new DefinitionGroup(file, name); items.Add(g); return g; }
	public DefinitionGroup Create(string name) { if (get_Item(name) != null) throw new ArgumentException($"The group \"{name}\" already exists."); var g = Add(name); file.Write(); return g; }
	public DefinitionGroup get_Item(string name) => items.FirstOrDefault(g => g.Name == name);
	public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
public partial class DefinitionGroup
{
	internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file); }
	public string Name { get; }
	public Definitions Definitions { get; }
}
public partial class Definitions : IEnumerable<Definition>
{
	readonly DefinitionFile file;
	internal readonly List<ExternalDefinition> items = new();
	internal Definitions(DefinitionFile file) => this.file = file;
	public Definition Create(ExternalDefinitionCreationOptions o)
	{
		if (get_Item(o.Name) != null) throw new ArgumentException($"The definition \"{o.Name}\" already exists in this group.");
		var d = new ExternalDefinition(o.Name, o.Type, o.GUID == Guid.Empty ? Guid.NewGuid() : o.GUID) { Visible = o.Visible, Description = o.Description ?? "", UserModifiable = o.UserModifiable, HideWhenNoValue = o.HideWhenNoValue };
		items.Add(d); file.Write();
		return d;
	}
	public Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
	public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
