// Part of the Revit stand-in (not the real Revit API): the application services and creation objects.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application
	{
		internal readonly List<Document> documents = new();
		public Autodesk.Revit.Creation.Application Create { get; } = new();
		public string SharedParametersFilename { get; set; } = "";
		public IEnumerable<Document> Documents => documents.ToList();
		public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
		public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
		public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
		internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => Raise(DocumentChanged, this, args);
		public void RaiseDocumentOpened(Document doc) => Raise(DocumentOpened, this, new DocumentOpenedEventArgs(doc));
		public void RaiseDocumentClosing(Document doc) => Raise(DocumentClosing, this, new DocumentClosingEventArgs(doc));
		internal static void Raise<T>(EventHandler<T> handlers, object sender, T args)
		{
			if (handlers == null) return;
			foreach (EventHandler<T> h in handlers.GetInvocationList())
			{
				try { h(sender, args); }
				catch (System.Exception ex) { Console.WriteLine($"[Revit] the handler {h.Method.DeclaringType?.Name}.{h.Method.Name} of {typeof(T).Name} threw {ex.GetType().Name}: {ex.Message}"); }
			}
		}
		public DefinitionFile OpenSharedParameterFile() => string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename) ? null : new DefinitionFile(SharedParametersFilename);
		public Document OpenDocumentFile(string modelPathName)
		{
			// The real Revit OpenDocumentFile opens a Revit model file; this stub reads the file
			// as text and builds the document with DocumentJson.
			var doc = DocumentJson.Read(this, File.ReadAllText(modelPathName));
			doc.PathName = Path.GetFullPath(modelPathName);
			if (string.IsNullOrEmpty(doc.Title)) doc.Title = Path.GetFileNameWithoutExtension(modelPathName);
			doc.IsModified = false;
			RaiseDocumentOpened(doc);
			return doc;
		}
	}
}
namespace Autodesk.Revit.Creation
{
	public partial class Application
	{
		public CategorySet NewCategorySet() => new();
		public InstanceBinding NewInstanceBinding(CategorySet categories) => new(categories);
		public TypeBinding NewTypeBinding(CategorySet categories) => new(categories);
	}
}
