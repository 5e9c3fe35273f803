// Part of the Revit stand-in (not the real Revit API): the plain JSON document format (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static Autodesk.Revit.DB.BuiltInCategory;
using static Autodesk.Revit.DB.ElementId;
namespace Autodesk.Revit.DB;
public partial class Document
{
	public string ToJson() => DocumentJson.ToJObject(this).ToString(Formatting.Indented);
	public void ReassignId(Element e, long id)
	{
		if (e.Id.Value == id) return;
		if (elements.ContainsKey(id)) throw new ArgumentException($"The id {id} is already used.");
		var old = e.Id;
		elements.Remove(old.Value);
		e.Id = new ElementId(id);
		foreach (var x in elements.Values) { if (x.OwnerViewId == old) x.OwnerViewId = e.Id; if (x.LevelId == old) x.LevelId = e.Id; if (x.TypeId == old) x.TypeId = e.Id; }
		e.UniqueId = UniqueIdOf(id);
		elements[id] = e;
		nextId = Math.Max(nextId, id + 1);
	}
}
public static partial class DocumentJson
{
	public static Document Read(Application app, string json)
	{
		var root = JObject.Parse(json);
		var doc = new Document((string)root["title"] ?? "", app);
		if (root["documentGuid"] != null) doc.DocumentGuid = Guid.Parse((string)root["documentGuid"]);
		doc.IsFamilyDocument = (bool?)root["isFamilyDocument"] ?? false;
		var ids = root.Descendants().OfType<JProperty>().Where(p => p.Name == "id" && p.Value.Type == JTokenType.Integer).Select(p => (long)p.Value).ToList();
		if (ids.Count > 0) doc.nextId = Math.Max(doc.nextId, ids.Max() + 1);
		var r = new Reader(doc);
		r.Common(doc.ProjectInformation, root["projectInfo"] as JObject);
		foreach (JObject o in Arr(root, "levels")) r.Common(new Level(doc, (string)o["name"], D(o["elevation"])), o);
		foreach (JObject o in Arr(root, "types")) r.Common(r.Type(o), o);
		foreach (JObject o in Arr(root, "sharedParameters")) r.Shared(o);
		foreach (JObject o in Arr(root, "filters")) r.Filter(o);
		foreach (JObject o in Arr(root, "views").OrderByDescending(v => (bool?)v["isTemplate"] ?? false)) r.View(o);
		foreach (JObject o in Arr(root, "rooms")) r.Common(new Room(doc, r.Find<Level>(o["level"]), (string)o["name"], (string)o["number"], D(o["area"]), P(o["min"]), P(o["max"])), o);
		foreach (JObject o in Arr(root, "sheets")) r.Sheet(o);
		foreach (JObject o in Arr(root, "elements").OrderBy(o => ((string)o["class"] ?? "").EndsWith("Tag"))) r.Element(o);
		foreach (var (view, o) in r.Deferred) r.ViewState(view, o);
		if (root["activeView"] != null) doc.ActiveView = r.Find<View>(root["activeView"]);
		doc.IsModified = false;
		return doc;
	}
	static IEnumerable<JToken> Arr(JObject o, string name) => o[name] as JArray ?? new JArray();
	static double D(JToken t) => t == null || t.Type == JTokenType.Null ? 0.0 : (double)t;
	static XYZ P(JToken t) => t is JArray a ? new XYZ(D(a[0]), D(a[1]), a.Count > 2 ? D(a[2]) : 0) : null;
	static BoundingBoxXYZ Bx(JToken t) => new() { Min = P(t["min"]), Max = P(t["max"]) };
	static BuiltInCategory Cat(JToken t) => t == null ? INVALID : Enum.Parse<BuiltInCategory>((string)t);
	static T Parse<T>(JToken t) where T : struct => Enum.Parse<T>((string)t);
	sealed class Reader
	{
		readonly Document doc;
		public readonly List<(View, JObject)> Deferred = new();
		public Reader(Document doc) => this.doc = doc;
		public T Find<T>(JToken t, Func<T, bool> where = null) where T : Element
		{
			if (t == null || t.Type == JTokenType.Null) return null;
			if (t.Type == JTokenType.Integer) return doc.GetElement(new ElementId((long)t)) as T;
			var name = (string)t;
			return doc.Elements.OfType<T>().FirstOrDefault(e => (e.Name == name || e is Room rm && rm.RoomName == name) && (where == null || where(e))) ?? throw new ArgumentException($"No {typeof(T).Name} named \"{name}\" in the document.");
		}
		public void Common(Element e, JObject o)
		{
			if (o == null) return;
			if (o["id"] != null) doc.ReassignId(e, (long)o["id"]);
			if (o["parameters"] is JObject ps)
				foreach (var p in ps.Properties())
					e.SetParameterValue(p.Name, p.Value.Type switch { JTokenType.Integer => (int)(long)p.Value, JTokenType.Float => (double)p.Value, JTokenType.Boolean => (bool)p.Value, _ => (object)(string)p.Value });
			foreach (JObject en in Arr(o, "entities"))
			{
				var guid = Guid.Parse((string)en["schema"]);
				var fields = (en["fields"] as JObject)?.Properties().ToList() ?? new List<JProperty>();
				var schema = Schema.Lookup(guid);
				if (schema == null)
				{
					var b = new SchemaBuilder(guid).SetSchemaName((string)en["schemaName"] ?? "S" + guid.ToString("N"));
					foreach (var f in fields)
						if (f.Value is JArray) b.AddArrayField(f.Name, typeof(string));
						else b.AddSimpleField(f.Name, f.Value.Type switch { JTokenType.Integer => typeof(int), JTokenType.Float => typeof(double), JTokenType.Boolean => typeof(bool), _ => typeof(string) });
					schema = b.Finish();
				}
				var ent = new Entity(schema);
				foreach (var f in fields)
				{
					var field = schema.GetField(f.Name);
					if (field == null) continue;
					ent.values[f.Name] = f.Value is JArray a ? a.Select(x => (string)x).ToList() : field.ValueType == typeof(ElementId) ? new ElementId((long)f.Value) : f.Value.ToObject(field.ValueType);
				}
				e.entities[guid] = ent;
			}
		}
		public ElementType Type(JObject o)
		{
			var name = (string)o["name"];
			var cls = (string)o["class"];
			var cat = Cat(o["category"]);
			if (cls == "ViewFamilyType" || o["viewFamily"] != null) return new ViewFamilyType(doc, name, Parse<ViewFamily>(o["viewFamily"]));
			if (cls == "RoomTagType") return new RoomTagType(doc, (string)o["family"] ?? name, name);
			if (cls == "WallType") return new WallType(doc, name);
			if (cls == "TextNoteType") return new TextNoteType(doc, name);
			if (cls == "FamilySymbol" || o["family"] != null) return new FamilySymbol(doc, (string)o["family"] ?? name, name, cat);
			return new ElementType(doc, name, cat) { FamilyName = (string)o["familyName"] ?? "" };
		}
		public void Shared(JObject o)
		{
			var spec = DefinitionFile.Short.TryGetValue((string)o["type"] ?? "TEXT", out var t) ? t : SpecTypeId.String.Text;
			var def = new ExternalDefinition((string)o["name"], spec, o["guid"] != null ? Guid.Parse((string)o["guid"]) : Guid.NewGuid());
			var cats = new CategorySet();
			foreach (var c in Arr(o, "categories")) cats.Insert(doc.Settings.Categories[Cat(c)]);
			doc.ParameterBindings.Insert(def, (string)o["binding"] == "type" ? new TypeBinding(cats) : new InstanceBinding(cats));
			if (o["id"] != null) doc.ReassignId(SharedParameterElement.Lookup(doc, def.GUID), (long)o["id"]);
		}
		public void Filter(JObject o)
		{
			var rules = Arr(o, "rules").Select(ru =>
			{
				var pid = ru["parameter"].Type == JTokenType.Integer ? new ElementId((long)ru["parameter"]) : new ElementId(Parse<BuiltInParameter>(ru["parameter"]));
				var val = (string)ru["value"];
				return (ElementFilter)new ElementParameterFilter((string)ru["op"] switch
				{
					"notEquals" => ParameterFilterRuleFactory.CreateNotEqualsRule(pid, val), "contains" => ParameterFilterRuleFactory.CreateContainsRule(pid, val),
					"beginsWith" => ParameterFilterRuleFactory.CreateBeginsWithRule(pid, val), _ => ParameterFilterRuleFactory.CreateEqualsRule(pid, val)
				});
			}).ToList();
			var f = ParameterFilterElement.Create(doc, (string)o["name"], Arr(o, "categories").Select(c => new ElementId(Cat(c))).ToList());
			if (rules.Count > 0) f.SetElementFilter(rules.Count == 1 ? rules[0] : (string)o["combine"] == "or" ? new LogicalOrFilter(rules) : new LogicalAndFilter(rules));
			Common(f, o);
		}
		public void View(JObject o)
		{
			var vt = Parse<ViewType>(o["type"] ?? "FloorPlan");
			var name = (string)o["name"];
			bool template = (bool?)o["isTemplate"] ?? false;
			var n = template ? null : name;
			View v = vt switch
			{
				ViewType.FloorPlan or ViewType.CeilingPlan or ViewType.AreaPlan or ViewType.EngineeringPlan => new ViewPlan(doc, vt, Find<Level>(o["level"]), n),
				ViewType.ThreeD => new View3D(doc, n),
				ViewType.Section or ViewType.Detail or ViewType.Elevation => new ViewSection(doc, vt, o["cropBox"] is JObject cb ? Bx(cb) : new BoundingBoxXYZ { Min = new XYZ(-10, -10, 0), Max = new XYZ(10, 10, 10) }, n),
				ViewType.Schedule => new ViewSchedule(doc, o["category"] == null ? InvalidElementId : new ElementId(Cat(o["category"])), name),
				ViewType.DrawingSheet => throw new ArgumentException("Sheets go in the \"sheets\" list."),
				_ => new View(doc, vt, n)
			};
			if (v is ViewSchedule sched) sched.Definition.IsMaterialTakeoff = (bool?)o["materialTakeoff"] ?? false;
			if (template) { v.IsTemplate = true; v.AssignName(name, false); }
			if (o["scale"] != null) v.Scale = (int)o["scale"];
			if (o["familyType"] != null) v.TypeId = Find<ViewFamilyType>(o["familyType"]).Id;
			if (o["cropBox"] is JObject c && v is not ViewSection) v.CropBox = Bx(c);
			if (o["cropActive"] != null) v.CropBoxActive = (bool)o["cropActive"];
			if (o["cropVisible"] != null) v.CropBoxVisible = (bool)o["cropVisible"];
			if (v is View3D v3 && o["sectionBox"] is JObject sb) { v3.SetSectionBox(Bx(sb)); v3.IsSectionBoxActive = (bool?)sb["active"] ?? true; }
			if (v is ViewPlan plan && o["viewRange"] is JObject vr)
			{
				var range = plan.GetViewRange();
				foreach (var pr in vr.Properties()) range.SetOffset(Enum.Parse<PlanViewPlane>(pr.Name), (double)pr.Value);
				plan.SetViewRange(range);
			}
			if (o["viewTemplate"] != null) v.ViewTemplateId = Find<View>(o["viewTemplate"], x => x.IsTemplate).Id;
			foreach (var hc in Arr(o, "hiddenCategories")) v.SetCategoryHidden(new ElementId(Cat(hc)), true);
			foreach (JObject f in Arr(o, "filters")) { var fe = Find<ParameterFilterElement>(f["name"]); v.AddFilter(fe.Id); if (f["visible"] != null) v.SetFilterVisibility(fe.Id, (bool)f["visible"]); }
			Common(v, o);
			Deferred.Add((v, o));
		}
		public void ViewState(View v, JObject o)
		{
			if (v is ViewSchedule sched)
			{
				var fields = sched.Definition.GetSchedulableFields();
				foreach (var fn in Arr(o, "fields").Select(x => (string)x)) sched.Definition.AddField(fields.FirstOrDefault(f => f.GetName(doc) == fn) ?? throw new ArgumentException($"Schedule \"{v.Name}\": no field \"{fn}\"."));
			}
			var hidden = Arr(o, "hiddenElements").Select(x => new ElementId((long)x)).ToList();
			if (hidden.Count > 0) v.HideElements(hidden);
		}
		public void Element(JObject o)
		{
			var cat = Cat(o["category"]);
			var level = Find<Level>(o["level"]);
			XYZ min = P(o["min"]), max = P(o["max"]);
			View Owner() => Find<View>(o["ownerView"]);
			Element e = ((string)o["class"] ?? cat.ToString()) switch
			{
				"DataStorage" => DataStorage.Create(doc),
				"ColorFillLegend" or "OST_ColorFillLegends" => new ColorFillLegend(doc, Owner().Id, min, max),
				"IndependentTag" => IndependentTag.Create(doc, Owner().Id, new Reference(doc.GetElement(new ElementId((long)Arr(o, "tagged").First()))), (bool?)o["hasLeader"] ?? false,
					(bool?)o["material"] == true ? TagMode.TM_ADDBY_MATERIAL : TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, P(o["head"])),
				"Wall" => new Wall(doc, Find<WallType>(o["type"])?.Id, level, min, max),
				"TextNote" => TextNote.Create(doc, Owner().Id, P(o["point"]), (string)o["text"], Find<TextNoteType>(o["type"])?.Id ?? InvalidElementId),
				"RoomTag" => doc.Create.NewRoomTag(new LinkElementId(Find<Room>(o["room"]).Id), new UV(D(o["head"][0]), D(o["head"][1])), Owner().Id),
				_ => null
			};
			if (e is IndependentTag t && o["type"] != null) t.ChangeTypeId(Find<FamilySymbol>(o["type"]).Id);
			if (e == null)
			{
				var sym = o["type"] == null ? null : Find<FamilySymbol>(o["type"], x => cat == INVALID || x.Category?.BuiltInCategory == cat);
				e = sym != null ? new FamilyInstance(doc, sym, level, min, max)
					: new Element(doc) { Category = doc.Settings.Categories[cat], LevelId = level?.Id ?? InvalidElementId, Name = (string)o["name"] ?? "", BoundingBox = min == null ? null : new BoundingBoxXYZ { Min = min, Max = max } };
			}
			if (e is not IndependentTag && e is not RoomTag) { if (o["name"] != null) e.Name = (string)o["name"]; if (o["ownerView"] != null) e.OwnerViewId = Owner().Id; }
			Common(e, o);
		}
		public void Sheet(JObject o)
		{
			var s = ViewSheet.Create(doc, o["titleBlock"] == null ? InvalidElementId : Find<FamilySymbol>(o["titleBlock"], x => x.Category?.BuiltInCategory == OST_TitleBlocks).Id);
			if (o["number"] != null) s.SheetNumber = (string)o["number"];
			if (o["name"] != null) s.Name = (string)o["name"];
			Common(s, o);
			foreach (JObject vp in Arr(o, "viewports")) Common(Viewport.Create(doc, s.Id, Find<View>(vp["view"], x => !x.IsTemplate && x is not ViewSheet).Id, P(vp["center"]) ?? XYZ.Zero), vp);
			foreach (JObject si in Arr(o, "schedules")) Common(ScheduleSheetInstance.Create(doc, s.Id, Find<ViewSchedule>(si["schedule"]).Id, P(si["point"]) ?? XYZ.Zero), si);
		}
	}
	static JArray A(XYZ p) => p == null ? null : new JArray(R(p.X), R(p.Y), R(p.Z));
	static double R(double d) => Math.Round(d, 6);
	static JToken Id(ElementId id) => id == null || id == InvalidElementId ? null : new JValue(id.Value);
	static string LevelName(Element e) => (e.Document.GetElement(e.LevelId) as Level)?.Name;
	static string Bic(ElementId id) => ((BuiltInCategory)id.Value).ToString();
	static JToken Val(object v) => v is ElementId id ? new JValue(id.Value) : JToken.FromObject(v);
	static JObject Base(Element e, params (string k, object v)[] extra)
	{
		var o = new JObject { ["id"] = e.Id.Value };
		foreach (var (k, v) in extra) if (v != null) o[k] = v as JToken ?? JToken.FromObject(v);
		var ps = new JObject();
		foreach (var p in e.parameters.Values.Where(p => !p.IsLive && p.Value != null).OrderBy(p => p.Definition.Name)) ps[p.Definition.Name] = Val(p.Value);
		if (ps.Count > 0) o["parameters"] = ps;
		if (e.entities.Count > 0)
			o["entities"] = new JArray(e.entities.Values.Select(en => new JObject { ["schema"] = en.SchemaGUID.ToString(), ["schemaName"] = en.Schema.SchemaName, ["fields"] = new JObject(en.Schema.fields.Select(f => new JProperty(f.FieldName, Val(en.values.GetValueOrDefault(f.FieldName) ?? (f.ContainerType == ContainerType.Array ? new JArray() : ""))))) }));
		return o;
	}
	static JObject Box(BoundingBoxXYZ b) => b == null ? null : new JObject { ["min"] = A(b.Min), ["max"] = A(b.Max) };
	public static JObject ToJObject(Document doc)
	{
		var els = doc.Elements.ToList();
		string Name(ElementId id) => doc.GetElement(id)?.Name;
		var root = new JObject { ["title"] = doc.Title, ["documentGuid"] = doc.DocumentGuid.ToString() };
		if (doc.IsFamilyDocument) root["isFamilyDocument"] = true;
		if (doc.ActiveView != null) root["activeView"] = doc.ActiveView.Id.Value;
		root["projectInfo"] = Base(doc.ProjectInformation);
		root["levels"] = new JArray(els.OfType<Level>().Select(l => Base(l, ("name", l.Name), ("elevation", R(l.Elevation)))));
		root["types"] = new JArray(els.OfType<ElementType>().Select(t => Base(t, ("name", t.Name), ("class", t.GetType().Name), ("category", t.Category?.BuiltInCategory.ToString()),
			("family", (t as FamilySymbol)?.FamilyName), ("viewFamily", (t as ViewFamilyType)?.ViewFamily.ToString()))));
		var it = doc.ParameterBindings.ForwardIterator();
		var shared = new JArray();
		while (it.MoveNext())
			if (it.Key is ExternalDefinition x)
				shared.Add(new JObject
				{
					["id"] = SharedParameterElement.Lookup(doc, x.GUID)?.Id.Value, ["name"] = x.Name, ["guid"] = x.GUID.ToString(),
					["type"] = DefinitionFile.Short.FirstOrDefault(kv => kv.Value == x.Spec).Key ?? "TEXT",
					["binding"] = it.Current is TypeBinding ? "type" : "instance", ["categories"] = new JArray(((ElementBinding)it.Current).Categories.Select(c => c.BuiltInCategory.ToString()))
				});
		root["sharedParameters"] = shared;
		root["filters"] = new JArray(els.OfType<ParameterFilterElement>().Select(f => Base(f, ("name", f.Name), ("categories", new JArray(f.GetCategories().Select(Bic))), ("rules", Rules(f.GetElementFilter())))));
		root["views"] = new JArray(els.OfType<View>().Where(v => v is not ViewSheet).Select(v => View(v, Name)));
		root["rooms"] = new JArray(els.OfType<Room>().Select(r => Base(r, ("name", r.RoomName), ("number", r.Number), ("level", LevelName(r)), ("area", R(r.Area)), ("min", A(r.BoundingBox?.Min)), ("max", A(r.BoundingBox?.Max)))));
		root["elements"] = new JArray(els.Where(e => !(e is ElementType || e is View || e is Level || e is Material || e is Room || e is FillPatternElement || e is ProjectInfo || e is ParameterElement || e is FilterElement
				|| e is Family || e is Viewport || e is ScheduleSheetInstance || e is FamilyInstance && doc.GetElement(e.OwnerViewId) is ViewSheet))
			.Select(e => Base(e, ("class", e.GetType().Name), ("category", e.Category?.BuiltInCategory.ToString()), ("name", e.Name), ("type", Name(e.GetTypeId())), ("level", LevelName(e)),
				("ownerView", Id(e.OwnerViewId)), ("min", A(e.BoundingBox?.Min)), ("max", A(e.BoundingBox?.Max)),
				("head", e is IndependentTag t ? A(t.TagHeadPosition) : e is RoomTag rt ? A(rt.TagHeadPosition) : null),
				("tagged", e is IndependentTag t2 ? new JArray(t2.GetTaggedLocalElementIds().Select(i => i.Value)) : null),
				("room", e is RoomTag rt2 ? Id(rt2.TaggedLocalRoomId) : null),
				("material", e is IndependentTag t3 && t3.IsMaterialTag ? true : null),
				("hasLeader", e is IndependentTag t4 ? t4.HasLeader : e is RoomTag rt3 ? rt3.HasLeader : null),
				("text", (e as TextNote)?.Text), ("point", A((e as TextNote)?.Coord)))));
		root["sheets"] = new JArray(els.OfType<ViewSheet>().Select(s => Base(s, ("number", s.SheetNumber), ("name", s.Name),
			("titleBlock", els.OfType<FamilyInstance>().Where(f => f.OwnerViewId == s.Id).Select(f => f.Symbol?.Name).FirstOrDefault()),
			("viewports", new JArray(els.OfType<Viewport>().Where(p => p.SheetId == s.Id).Select(p => Base(p, ("view", Name(p.ViewId)), ("center", A(p.GetBoxCenter())))))),
			("schedules", new JArray(els.OfType<ScheduleSheetInstance>().Where(i => i.OwnerViewId == s.Id).Select(i => Base(i, ("schedule", Name(i.ScheduleId)), ("point", A(i.Point)))))))));
		return root;
	}
	static JArray Rules(ElementFilter f)
	{
		var list = new JArray();
		var leaves = f is ElementLogicalFilter lf ? lf.GetFilters() : f == null ? new ElementFilter[0] : new[] { f };
		foreach (var rule in leaves.OfType<ElementParameterFilter>().SelectMany(l => l.GetRules()))
		{
			var inner = rule is FilterInverseRule inv ? inv.GetInnerRule() : rule;
			var op = inner is FilterStringRule sr ? (sr.GetEvaluator() is FilterStringContains ? "contains" : sr.GetEvaluator() is FilterStringBeginsWith ? "beginsWith" : "equals") : "numeric";
			if (rule is FilterInverseRule) op = op == "equals" ? "notEquals" : "not " + op;
			list.Add(new JObject { ["parameter"] = rule.GetRuleParameter().Value, ["op"] = op, ["value"] = (inner as FilterStringRule)?.RuleString ?? "" });
		}
		return list;
	}
	static JObject View(View v, Func<ElementId, string> name)
	{
		var o = Base(v, ("name", v.Name), ("type", v.ViewType.ToString()), ("isTemplate", v.IsTemplate ? true : null), ("level", LevelName(v)),
			("familyType", Id(v.GetTypeId())), ("viewTemplate", name(v.ViewTemplateId)), ("scale", v.Scale), ("cropBox", Box(v.CropBox)), ("cropActive", v.CropBoxActive), ("cropVisible", v.CropBoxVisible));
		if (v is View3D v3) { var sb = v3.GetSectionBox(); o["sectionBox"] = new JObject { ["min"] = A(sb.Min), ["max"] = A(sb.Max), ["active"] = v3.IsSectionBoxActive }; }
		if (v is ViewPlan p) { var r = p.GetViewRange(); o["viewRange"] = new JObject(Enum.GetValues<PlanViewPlane>().Select(pl => new JProperty(pl.ToString(), R(r.GetOffset(pl))))); }
		if (v.hiddenElements.Count > 0) o["hiddenElements"] = new JArray(v.hiddenElements.Select(i => i.Value));
		if (v.hiddenCategories.Count > 0) o["hiddenCategories"] = new JArray(v.hiddenCategories.Select(Bic));
		if (v.filters.Count > 0) o["filters"] = new JArray(v.filters.Select(f => new JObject { ["name"] = name(f), ["visible"] = v.GetFilterVisibility(f) }));
		if (v is ViewSchedule s)
		{
			if (s.Definition.CategoryId != InvalidElementId) o["category"] = Bic(s.Definition.CategoryId);
			if (s.Definition.IsMaterialTakeoff) o["materialTakeoff"] = true;
			o["fields"] = new JArray(s.Definition.fields.Select(f => f.GetName()));
		}
		return o;
	}
}
