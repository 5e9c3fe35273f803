// Part of the Revit stand-in (not the real Revit API): attributes, exceptions, events and namespace placeholders.
using System;
using System.Collections.Generic;
using System.Linq;
namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual }
	[AttributeUsage(AttributeTargets.Class)]
	public partial class TransactionAttribute : Attribute
	{
		/// <summary>
		/// The mode argument is ignored and kept nowhere, unlike Revit, whose TransactionAttribute
		/// exposes it through its Mode property.
		/// </summary>
		public TransactionAttribute(TransactionMode mode) { }
	}
}
namespace Autodesk.Revit.Exceptions
{
	public partial class ApplicationException : System.Exception
	{
		public ApplicationException(string message) : base(message) { }
	}
	public partial class OperationCanceledException : ApplicationException
	{
		public OperationCanceledException(string message) : base(message) { }
	}
}
namespace Autodesk.Revit.DB.Events
{
	public partial class DocumentChangedEventArgs : EventArgs
	{
		readonly Document doc;
		readonly ICollection<ElementId> added, modified, deleted;
		public DocumentChangedEventArgs(Document document, ICollection<ElementId> added, ICollection<ElementId> modified, ICollection<ElementId> deleted) { doc = document; this.added = added; this.modified = modified; this.deleted = deleted; }
		public Document GetDocument() => doc;
		public ICollection<ElementId> GetAddedElementIds() => added.ToList();
		public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
		public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
	}
	public abstract class DocumentEventArgs : EventArgs
	{
		protected DocumentEventArgs(Document document) => Document = document;
		public Document Document { get; }
	}
	public partial class DocumentOpenedEventArgs : DocumentEventArgs { public DocumentOpenedEventArgs(Document document) : base(document) { } }
	public partial class DocumentClosingEventArgs : DocumentEventArgs { public DocumentClosingEventArgs(Document document) : base(document) { } }
}
namespace Autodesk.Revit.DB.Visual { public partial class Asset { } }
namespace Autodesk.Revit.DB.IFC { public partial class IFCPlaceholder { } }
namespace Autodesk.Revit.DB.Structure { public enum StructuralType { } }
namespace Autodesk.Revit.DB.Electrical { public enum ElectricalSystemType { } }
