// Part of the Revit stand-in (not the real Revit API): ids, elements, documents, transactions, collectors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using RvtApp = Autodesk.Revit.ApplicationServices.Application;
using static Autodesk.Revit.DB.ElementId;
using static Autodesk.Revit.DB.BuiltInCategory;
namespace Autodesk.Revit.DB;
public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
{
	public ElementId(long id) => Value = id;
	public ElementId(int id) : this((long)id) { }
	public ElementId(BuiltInCategory category) : this((long)category) { }
	public ElementId(BuiltInParameter parameter) : this((long)parameter) { }
	public long Value { get; }
	public static ElementId InvalidElementId { get; } = new(-1L);
	public bool Equals(ElementId other) => other is not null && other.Value == Value;
	public override bool Equals(object obj) => Equals(obj as ElementId);
	public override int GetHashCode() => Value.GetHashCode();
	public int CompareTo(ElementId other) => Value.CompareTo(other is null ? long.MinValue : other.Value);
	public override string ToString() => Value.ToString();
	public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
	public static bool operator !=(ElementId a, ElementId b) => !(a == b);
}
public partial class ElementSet : IEnumerable<Element>
{
	readonly List<Element> items = new();
	public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
public partial class Element
{
	internal readonly Dictionary<string, Parameter> parameters = new();
	internal Dictionary<Guid, Entity> entities = new();
	string name = "";
	Location location;
	/// <summary>
	/// Constructing any element registers it in the given document at once, which gives it an id,
	/// unlike Revit, where elements have no such public constructor and come from the API's
	/// creation methods.
	/// </summary>
	public Element(Document document) => document?.AddElement(this);
	public Document Document { get; internal set; }
	public ElementId Id { get; internal set; } = InvalidElementId;
	public string UniqueId { get; internal set; } = "";
	public virtual string Name { get => name; set { name = value ?? ""; Touch(); } }
	public Category Category { get; set; }
	public ElementId LevelId { get; set; } = InvalidElementId;
	public ElementId OwnerViewId { get; set; } = InvalidElementId;
	public bool ViewSpecific => OwnerViewId != InvalidElementId;
	public ElementId TypeId { get; set; } = InvalidElementId;
	public Location Location { get => location; set { location = value; if (value != null) value.Owner = this; } }
	public BoundingBoxXYZ BoundingBox { get; set; }
	public Dictionary<ElementId, double> MaterialVolumes { get; internal set; } = new();
	public bool IsValidObject => Document != null && Document.IsValidObject && Document.GetElement(Id) == this;
	public virtual ElementId GetTypeId() => TypeId;
	public virtual ElementId ChangeTypeId(ElementId typeId) { TypeId = typeId; Touch(); return typeId; }
	public ICollection<ElementId> GetValidTypes() => Document.Elements.OfType<ElementType>().Where(t => t.Category != null && t.Category == Category && t.GetType() != typeof(ViewFamilyType)).Select(t => t.Id).ToList();
	/// <summary>
	/// Asking for paint materials always gives an empty list here, unlike Revit, which returns the
	/// materials painted on the element.
	/// </summary>
	public ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => returnPaintMaterials ? new List<ElementId>() : Volumes().Keys.ToList();
	public double GetMaterialVolume(ElementId materialId) => Volumes().TryGetValue(materialId, out var v) ? v : 0.0;
	Dictionary<ElementId, double> Volumes()
	{
		if (MaterialVolumes.Count > 0 || this is not HostObject h || Document?.GetElement(TypeId) is not HostObjAttributes t || t.GetCompoundStructure() == null) return MaterialVolumes;
		var area = h.ComputedArea();
		return t.GetCompoundStructure().GetLayers().Where(l => l.MaterialId != InvalidElementId).GroupBy(l => l.MaterialId).ToDictionary(g => g.Key, g => g.Sum(l => l.Width) * area);
	}
	/// <summary>
	/// Always returns zero and ignores both arguments, unlike Revit, which computes the material's
	/// area on the element.
	/// </summary>
	public double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => 0.0;
	public BoundingBoxXYZ get_BoundingBox(View view) => (this is View v ? v.CropBox : BoundingBox)?.Copy();
	public bool IsHidden(View view) => view != null && view.hiddenElements.Contains(Id);
	public bool CanBeHidden(View view) => this is not View && this is not ElementType;
	public override string ToString() => $"{GetType().Name} {Id} \"{Name}\"";
	internal void Touch() => Document?.MarkModified(this);
	internal virtual void OnCopied(Element source) { }
	internal Element CopyInto(Document target)
	{
		var c = (Element)MemberwiseClone();
		c.Document = null; c.Id = InvalidElementId; c.BoundingBox = BoundingBox?.Copy(); c.MaterialVolumes = new(MaterialVolumes);
		c.entities = entities.ToDictionary(kv => kv.Key, kv => kv.Value.Copy());
		c.location = null;
		if (location != null) c.Location = location.CopyLocation();
		c.CopyParametersFrom(this);
		c.OnCopied(this);
		target.AddElement(c);
		return c;
	}
}
internal sealed class ChangeFrame
{
	public readonly List<Element> Added = new(), Deleted = new();
	public readonly HashSet<ElementId> Modified = new();
	public void Merge(ChangeFrame child) { Added.AddRange(child.Added); foreach (var e in child.Deleted) if (!Added.Remove(e)) Deleted.Add(e); Modified.UnionWith(child.Modified); }
}
public partial class Document
{
	readonly SortedDictionary<long, Element> elements = new();
	internal readonly List<ChangeFrame> frames = new();
	internal readonly List<ElementId> openViews = new(), selectedIds = new();
	internal Transaction openTransaction;
	internal long nextId = 1;
	View activeView;
	Guid documentGuid = Guid.NewGuid();
	public Document(string title) : this(title, null) { }
	/// <summary>
	/// Documents are built directly here and, when no application is given, get a new one of their
	/// own, unlike Revit, where a Document has no public constructor and comes from the application
	/// opening or creating it.
	/// </summary>
	public Document(string title, RvtApp application)
	{
		Title = title ?? "";
		Application = application ?? new RvtApp();
		Application.documents.Add(this);
		Settings = new Settings();
		ParameterBindings = new BindingMap(this);
		ProjectInformation = new ProjectInfo(this);
	}
	public RvtApp Application { get; }
	public Autodesk.Revit.Creation.Document Create => new(this);
	public string Title { get; set; }
	public string PathName { get; set; } = "";
	public bool IsFamilyDocument { get; set; }
	public bool IsModified { get; internal set; }
	public bool IsValidObject { get; internal set; } = true;
	public ProjectInfo ProjectInformation { get; }
	public Settings Settings { get; }
	public BindingMap ParameterBindings { get; }
	public bool IsModifiable => openTransaction != null;
	public View ActiveView { get => activeView != null && activeView.IsValidObject ? activeView : null; set => activeView = value; }
	public IEnumerable<Element> Elements => elements.Values.ToList();
	public Guid DocumentGuid { get => documentGuid; set { documentGuid = value; foreach (var e in elements.Values) e.UniqueId = UniqueIdOf(e.Id.Value); } }
	internal string UniqueIdOf(long id) => $"{DocumentGuid}-{id:x8}";
	internal void AddElement(Element e)
	{
		long v = nextId++;
		e.Document = this; e.Id = new ElementId(v); e.UniqueId = UniqueIdOf(v);
		elements[v] = e;
		IsModified = true;
		frames.LastOrDefault()?.Added.Add(e);
	}
	internal void MarkModified(Element e) { if (e.Id == InvalidElementId || !elements.ContainsKey(e.Id.Value)) return; IsModified = true; frames.LastOrDefault()?.Modified.Add(e.Id); }
	public Element GetElement(ElementId id) => id is not null && elements.TryGetValue(id.Value, out var e) ? e : null;
	public Element GetElement(string uniqueId) => elements.Values.FirstOrDefault(e => e.UniqueId == uniqueId);
	internal IEnumerable<Element> DependentsOf(Element e)
	{
		var id = e.Id;
		return elements.Values.Where(d => d != e && (d.OwnerViewId == id || d is Viewport vp && (vp.ViewId == id || vp.SheetId == id) || d is ScheduleSheetInstance si && si.ScheduleId == id
			|| d is IndependentTag t && t.taggedIds.Contains(id) || d is Architecture.RoomTag rt && rt.TaggedLocalRoomId == id
			|| e is Level && d is ViewPlan v && !v.IsTemplate && v.LevelId == id)).ToList();
	}
	public ICollection<ElementId> Delete(ElementId elementId) => Delete(new List<ElementId> { elementId });
	public ICollection<ElementId> Delete(ICollection<ElementId> elementIds)
	{
		var gone = new List<ElementId>();
		var queue = new Queue<Element>();
		foreach (var id in elementIds)
		{
			var e = GetElement(id) ?? throw new ArgumentException($"The element {id} is not in the document.");
			if (e == ProjectInformation) throw new ArgumentException("The element cannot be deleted.");
			queue.Enqueue(e);
		}
		while (queue.Count > 0)
		{
			var e = queue.Dequeue();
			if (!elements.ContainsKey(e.Id.Value)) continue;
			foreach (var d in DependentsOf(e)) queue.Enqueue(d);
			elements.Remove(e.Id.Value);
			gone.Add(e.Id);
			IsModified = true;
			var f = frames.LastOrDefault();
			if (f != null && !f.Added.Remove(e)) f.Deleted.Add(e);
		}
		return gone;
	}
	internal void Undo(ChangeFrame f) { for (int i = f.Added.Count - 1; i >= 0; i--) elements.Remove(f.Added[i].Id.Value); foreach (var e in f.Deleted) elements[e.Id.Value] = e; }
	internal void RaiseChanged(ChangeFrame f) => Application.RaiseDocumentChanged(new DocumentChangedEventArgs(this, f.Added.Select(e => e.Id).ToList(),
		f.Modified.Where(id => elements.ContainsKey(id.Value) && !f.Added.Any(a => a.Id == id)).ToList(), f.Deleted.Select(e => e.Id).ToList()));
	public bool Save() { if (string.IsNullOrEmpty(PathName)) throw new InvalidOperationException("The document has never been saved."); SaveAs(PathName); return true; }
	/// <summary>
	/// Writes the JSON text from ToJson, unlike Revit's SaveAs, which writes a Revit project file.
	/// </summary>
	public void SaveAs(string path) { System.IO.File.WriteAllText(path, ToJson()); PathName = path; Title = System.IO.Path.GetFileNameWithoutExtension(path); IsModified = false; }
	public bool Close(bool saveModified)
	{
		if (openTransaction != null) throw new InvalidOperationException("A transaction is open.");
		Application.RaiseDocumentClosing(this);
		if (saveModified && IsModified && !string.IsNullOrEmpty(PathName)) Save();
		IsValidObject = false;
		Application.documents.Remove(this);
		return true;
	}
	public override string ToString() => Title;
}
public partial class Settings
{
	internal Settings() => Categories = new Categories();
	public Categories Categories { get; }
}
public partial class ProjectInfo : Element
{
	public ProjectInfo(Document doc) : base(doc) { Category = doc.Settings.Categories[OST_ProjectInformation]; base.Name = "Informations sur le projet"; }
	public new string Name => Get(BuiltInParameter.PROJECT_NAME);
	public string Number { get => Get(BuiltInParameter.PROJECT_NUMBER); set => get_Parameter(BuiltInParameter.PROJECT_NUMBER).Set(value); }
	public string ClientName => Get(BuiltInParameter.CLIENT_NAME);
	public string Address => Get(BuiltInParameter.PROJECT_ADDRESS);
	public string Status { get => Get(BuiltInParameter.PROJECT_STATUS); set => get_Parameter(BuiltInParameter.PROJECT_STATUS).Set(value); }
	public string OrganizationName { get => Get(BuiltInParameter.PROJECT_ORGANIZATION_NAME); set => get_Parameter(BuiltInParameter.PROJECT_ORGANIZATION_NAME).Set(value); }
	public string BuildingName { get => Get(BuiltInParameter.PROJECT_BUILDING_NAME); set => get_Parameter(BuiltInParameter.PROJECT_BUILDING_NAME).Set(value); }
	string Get(BuiltInParameter p) => get_Parameter(p).AsString();
}
public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
public abstract class TransactionBase : IDisposable
{
	private protected readonly Document doc;
	private protected ChangeFrame frame;
	private protected TransactionStatus status;
	readonly string what;
	private protected TransactionBase(Document document, string what) { doc = document; this.what = what; }
	private protected TransactionStatus Open() { frame = new ChangeFrame(); doc.frames.Add(frame); return status = TransactionStatus.Started; }
	private protected void Close(bool commit)
	{
		if (status != TransactionStatus.Started) throw new InvalidOperationException($"The {what} has not been started.");
		doc.frames.Remove(frame);
		if (this is Transaction) doc.openTransaction = null;
		if (commit) { doc.frames.LastOrDefault()?.Merge(frame); status = TransactionStatus.Committed; }
		else { doc.Undo(frame); status = TransactionStatus.RolledBack; }
	}
	public TransactionStatus RollBack() { Close(false); return status; }
	public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
}
public partial class Transaction : TransactionBase
{
	string name;
	FailureHandlingOptions options = new();
	public Transaction(Document document) : base(document, "transaction") { }
	public Transaction(Document document, string name) : this(document) => this.name = name;
	public FailureHandlingOptions GetFailureHandlingOptions() => options;
	public void SetFailureHandlingOptions(FailureHandlingOptions o) => options = o;
	public TransactionStatus Start(string transactionName) { name = transactionName; return Start(); }
	public TransactionStatus Start()
	{
		if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The transaction has already been started.");
		if (doc.openTransaction != null) throw new InvalidOperationException("Another transaction is already open in the document.");
		if (string.IsNullOrEmpty(name)) throw new InvalidOperationException("The transaction has no name.");
		doc.openTransaction = this;
		return Open();
	}
	public TransactionStatus Commit() { Close(true); doc.RaiseChanged(frame); return status; }
}
public partial class TransactionGroup : TransactionBase
{
	public TransactionGroup(Document document) : base(document, "group") { }
	/// <summary>
	/// The name is ignored, unlike Revit, where the name given to Start becomes the group's name.
	/// </summary>
	public TransactionStatus Start(string name) => Start();
	public TransactionStatus Start()
	{
		if (status != TransactionStatus.Uninitialized) throw new InvalidOperationException("The group has already been started.");
		if (doc.openTransaction != null) throw new InvalidOperationException("A transaction is open in the document.");
		return Open();
	}
	public TransactionStatus Assimilate() => Commit();
	public TransactionStatus Commit() { Close(true); return status; }
}
public partial class SubTransaction : TransactionBase
{
	public SubTransaction(Document document) : base(document, "sub-transaction") { }
	public TransactionStatus Start() => doc.openTransaction == null ? throw new InvalidOperationException("A sub-transaction needs an open transaction.") : Open();
}
public enum FailureSeverity { Warning }
public enum FailureProcessingResult { Continue }
public interface IFailuresPreprocessor { FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor); }
public partial class FailureHandlingOptions { public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor p) => this; }
public partial class FailureMessageAccessor { }
public partial class FailuresAccessor
{
	/// <summary>
	/// Always empty, whatever severity is asked for, unlike Revit, which returns the failure
	/// messages posted in the transaction.
	/// </summary>
	public IList<FailureMessageAccessor> GetFailureMessages(FailureSeverity s) => new List<FailureMessageAccessor>();
	/// <summary>
	/// Does nothing, unlike Revit, which removes the warning from the failures being processed.
	/// </summary>
	public void DeleteWarning(FailureMessageAccessor m) { }
}
public partial class FilteredElementCollector : IEnumerable<Element>, IDisposable
{
	readonly Document doc;
	readonly List<Func<Element, bool>> tests = new();
	public FilteredElementCollector(Document document) => doc = document;
	FilteredElementCollector Add(Func<Element, bool> t) { tests.Add(t); return this; }
	public FilteredElementCollector OfCategory(BuiltInCategory category) => Add(e => e.Category != null && e.Category.BuiltInCategory == category);
	public FilteredElementCollector OfClass(System.Type type) => Add(type.IsInstanceOfType);
	public FilteredElementCollector WhereElementIsElementType() => Add(e => e is ElementType);
	public FilteredElementCollector WhereElementIsNotElementType() => Add(e => e is not ElementType);
	public IList<Element> ToElements() => this.ToList();
	public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
	/// <summary>
	/// Iterating with no filter added yields every element, unlike Revit, which throws when a
	/// collector with no filter applied is iterated.
	/// </summary>
	public IEnumerator<Element> GetEnumerator() => doc.Elements.Where(e => tests.All(t => t(e))).ToList().GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	public void Dispose() { }
}
