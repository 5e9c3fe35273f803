// Part of the Revit stand-in (not the real Revit API): scripted picking and the current selection.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using OperationCanceledException = Autodesk.Revit.Exceptions.OperationCanceledException;
namespace Autodesk.Revit.UI.Selection;
public enum ObjectType { Element }
public enum PickBoxStyle { Crossing }
public interface ISelectionFilter { bool AllowElement(Element elem); bool AllowReference(Reference reference, XYZ position); }
public partial class PickedBox
{
	public XYZ Min { get; }
	public XYZ Max { get; }
}
public partial class Selection
{
	static readonly Queue<Reference> picks = new();
	static readonly Queue<PickedBox> boxes = new();
	public static void QueuePick(Reference reference) { lock (picks) picks.Enqueue(reference); }
	public static void QueuePick(Element element) => QueuePick(new Reference(element));
	public static void ClearQueues() { lock (picks) picks.Clear(); lock (boxes) boxes.Clear(); }
	readonly UIDocument uidoc;
	internal Selection(UIDocument uidoc) => this.uidoc = uidoc;
	static T Next<T>(Queue<T> q, string what, string prompt)
	{
		Console.WriteLine($"[Selection] {what}: {prompt}");
		lock (q) { if (q.Count == 0) { Console.WriteLine("  -> cancelled (nothing queued)"); throw new OperationCanceledException("The user aborted the pick operation."); } return q.Dequeue(); }
	}
	Reference Filtered(Reference r, ISelectionFilter filter)
	{
		var e = uidoc.Document.GetElement(r.ElementId);
		// A queued pick that the filter rejects throws OperationCanceledException in this stub,
		// while Revit keeps the prompt open and only lets the user pick elements the filter
		// allows; AllowReference is never called here.
		if (filter != null && (e == null || !filter.AllowElement(e)))
		{
			Console.WriteLine($"  -> {r.ElementId} rejected by the selection filter");
			throw new OperationCanceledException("The queued pick was rejected by the selection filter.");
		}
		Console.WriteLine($"  -> {e?.ToString() ?? r.ElementId.ToString()}");
		return r;
	}
	public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter) => PickObject(objectType, selectionFilter, "");
	public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt) => Filtered(Next(picks, "PickObject", statusPrompt), selectionFilter);
	public PickedBox PickBox(PickBoxStyle style, string statusPrompt) { var b = Next(boxes, "PickBox", statusPrompt); Console.WriteLine($"  -> {b.Min} .. {b.Max}"); return b; }
	public ICollection<ElementId> GetElementIds() => uidoc.Document.selectedIds.Where(id => uidoc.Document.GetElement(id) != null).ToList();
	public void SetElementIds(ICollection<ElementId> ids) { uidoc.Document.selectedIds.Clear(); uidoc.Document.selectedIds.AddRange(ids); }
}
