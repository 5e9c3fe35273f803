// Part of the Revit stand-in (not the real Revit API): the scripted host UI (commands, events, ribbon, panes, dialogs).
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using RvtApp = Autodesk.Revit.ApplicationServices.Application;
namespace Autodesk.Revit.ApplicationServices
{
	public partial class Application { internal readonly Autodesk.Revit.UI.UiState ui = new(); }
	public partial class ControlledApplication
	{
		readonly Application app;
		internal ControlledApplication(Application app) => this.app = app;
		public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => app.DocumentOpened += value; remove => app.DocumentOpened -= value; }
		public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => app.DocumentClosing += value; remove => app.DocumentClosing -= value; }
	}
}
namespace Autodesk.Revit.UI.Events
{
	public partial class ViewActivatedEventArgs : EventArgs
	{
		public ViewActivatedEventArgs(Document document) => Document = document;
		public Document Document { get; }
	}
}
namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
	public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
	public interface IExternalApplication { Result OnStartup(UIControlledApplication application); Result OnShutdown(UIControlledApplication application); }
	public interface IExternalEventHandler { void Execute(UIApplication app); string GetName(); }
	public partial class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application) => Application = application;
		public UIApplication Application { get; set; }
	}
	internal sealed class UiState
	{
		public UIApplication UIApplication;
		public readonly List<string> Tabs = new();
		public readonly List<RibbonPanel> Panels = new();
		public readonly Dictionary<DockablePaneId, DockablePane> Panes = new();
		public EventHandler<ViewActivatedEventArgs> ViewActivated;
		/// <summary>
		/// Only the ProjectBrowser id counts as built-in in this stub, and it is created on first
		/// request already shown. Revit knows further built-in panes, but here any other id that
		/// was not registered throws InvalidOperationException.
		/// </summary>
		public DockablePane Pane(DockablePaneId id) => Panes.TryGetValue(id, out var p) ? p : DockablePane.IsBuiltIn(id) ? Panes[id] = new DockablePane(id, "Built-in", true)
			: throw new InvalidOperationException($"No dockable pane is registered with id {id.Guid}.");
	}
	public enum ExternalEventRequest { Accepted, Pending }
	public partial class ExternalEvent : IDisposable
	{
		static readonly List<ExternalEvent> pending = new();
		readonly IExternalEventHandler handler;
		ExternalEvent(IExternalEventHandler handler) => this.handler = handler;
		public static ExternalEvent Create(IExternalEventHandler handler) => new(handler);
		public bool IsPending { get { lock (pending) return pending.Contains(this); } }
		/// <summary>
		/// Raise only queues the event in this stub. Handlers run when RunPending is called, in
		/// queue order and up to 1000 per call, and a handler's exception is written to the console
		/// instead of being rethrown. Revit calls raised handlers itself once it is idle.
		/// </summary>
		public ExternalEventRequest Raise() { lock (pending) { if (pending.Contains(this)) return ExternalEventRequest.Pending; pending.Add(this); } return ExternalEventRequest.Accepted; }
		public void Dispose() { lock (pending) pending.Remove(this); }
		public static int RunPending(UIApplication app)
		{
			int n = 0;
			for (; n < 1000; n++)
			{
				ExternalEvent next;
				lock (pending) { if (pending.Count == 0) break; next = pending[0]; pending.RemoveAt(0); }
				Console.WriteLine($"[ExternalEvent] {next.handler.GetName()}");
				try { next.handler.Execute(app); }
				catch (System.Exception ex) { Console.WriteLine($"[ExternalEvent] {next.handler.GetName()} threw {ex.GetType().Name}: {ex.Message}"); }
			}
			return n;
		}
	}
	public partial class UIApplication
	{
		public UIApplication(RvtApp application) { Application = application; application.ui.UIApplication ??= this; }
		public RvtApp Application { get; }
		public UIDocument ActiveUIDocument { get; set; }
		public DockablePane GetDockablePane(DockablePaneId id) => Application.ui.Pane(id);
	}
	public partial class UIControlledApplication
	{
		public UIControlledApplication(RvtApp application) { Application = application; ControlledApplication = new(application); }
		internal RvtApp Application { get; }
		public Autodesk.Revit.ApplicationServices.ControlledApplication ControlledApplication { get; }
		public event EventHandler<ViewActivatedEventArgs> ViewActivated { add => Application.ui.ViewActivated += value; remove => Application.ui.ViewActivated -= value; }
		public IList<RibbonPanel> Panels => Application.ui.Panels.ToList();
		public IList<DockablePane> Panes => Application.ui.Panes.Values.ToList();
		public void CreateRibbonTab(string tabName) { if (Application.ui.Tabs.Contains(tabName)) throw new ArgumentException($"The tab \"{tabName}\" already exists."); Application.ui.Tabs.Add(tabName); }
		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if (tabName != "Compléments" && !Application.ui.Tabs.Contains(tabName)) throw new ArgumentException($"The tab \"{tabName}\" does not exist.");
			if (Application.ui.Panels.Any(p => p.Tab == tabName && p.Name == panelName)) throw new ArgumentException($"The panel \"{panelName}\" already exists.");
			var panel = new RibbonPanel(tabName, panelName);
			Application.ui.Panels.Add(panel);
			return panel;
		}
		public DockablePane GetDockablePane(DockablePaneId id) => Application.ui.Pane(id);
		public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider)
		{
			if (Application.ui.Panes.ContainsKey(id)) throw new InvalidOperationException($"A dockable pane with id {id.Guid} is already registered.");
			var pane = Application.ui.Panes[id] = new DockablePane(id, title, false);
			try { provider.SetupDockablePane(pane.Data); }
			catch (System.Exception ex) { Console.WriteLine($"[DockablePane] \"{title}\": provider setup failed (needs WPF): {ex.Message}"); }
			pane.shown = pane.Data.VisibleByDefault;
		}
	}
	public partial class UIDocument
	{
		public UIDocument(Document document) => Document = document;
		public Document Document { get; }
		public UIApplication Application => Document.Application.ui.UIApplication ?? new UIApplication(Document.Application);
		public bool IsValidObject => Document.IsValidObject;
		public Selection.Selection Selection => new(this);
		public View ActiveView
		{
			get => Document.ActiveView;
			set
			{
				if (value == null || value.Document != Document) throw new ArgumentException("The view does not belong to this document.");
				if (Document.IsModifiable) throw new InvalidOperationException("The active view cannot be changed while a transaction is open.");
				if (value.IsTemplate) throw new ArgumentException("A view template cannot be made active.");
				Document.ActiveView = value;
				if (!Document.openViews.Contains(value.Id)) Document.openViews.Add(value.Id);
				Console.WriteLine($"[UI] Vue active : {value.Name}");
				RvtApp.Raise(Document.Application.ui.ViewActivated, this, new ViewActivatedEventArgs(Document));
			}
		}
		public IList<UIView> GetOpenUIViews()
		{
			Document.openViews.RemoveAll(id => Document.GetElement(id) is not View);
			if (Document.ActiveView != null && !Document.openViews.Contains(Document.ActiveView.Id)) Document.openViews.Add(Document.ActiveView.Id);
			return Document.openViews.Select(id => new UIView(Document, id)).ToList();
		}
		/// <summary>
		/// Empty body: this stub does nothing, while Revit shows and zooms to the given elements.
		/// </summary>
		public void ShowElements(ICollection<ElementId> ids) { }
	}
	public partial class UIView
	{
		readonly Document doc;
		internal UIView(Document doc, ElementId viewId) { this.doc = doc; ViewId = viewId; }
		public ElementId ViewId { get; }
		public void Close()
		{
			if (doc.openViews.Count <= 1) throw new InvalidOperationException("The last open view of a document cannot be closed.");
			doc.openViews.Remove(ViewId);
			if (doc.ActiveView?.Id == ViewId) doc.ActiveView = doc.GetElement(doc.openViews.Last()) as View;
		}
	}
	public partial class DockablePaneId : IEquatable<DockablePaneId>
	{
		public DockablePaneId(Guid value) => Guid = value;
		public Guid Guid { get; }
		public bool Equals(DockablePaneId o) => o is not null && o.Guid == Guid;
		public override bool Equals(object o) => Equals(o as DockablePaneId);
		public override int GetHashCode() => Guid.GetHashCode();
	}
	public partial class DockablePanes
	{
		public partial class BuiltInDockablePanes
		{
			public static DockablePaneId ProjectBrowser { get; } = new(new Guid("B1F6B7C2-0000-4000-8000-000000000001"));
		}
	}
	public enum DockPosition { Right = 59422, Floating = 59424, Tabbed = 59425 }
	public partial class DockablePaneState
	{
		public DockPosition DockPosition { get; set; } = DockPosition.Floating;
		public DockablePaneId TabBehind { get; set; }
	}
	public partial class DockablePaneProviderData
	{
		object frameworkElement;
		public System.Windows.FrameworkElement FrameworkElement { get => (System.Windows.FrameworkElement)frameworkElement; set => frameworkElement = value; }
		public DockablePaneState InitialState { get; set; } = new();
		public bool VisibleByDefault { get; set; } = true;
	}
	public interface IDockablePaneProvider { void SetupDockablePane(DockablePaneProviderData data); }
	public partial class DockablePane
	{
		internal bool shown;
		readonly string title;
		internal DockablePane(DockablePaneId id, string title, bool builtIn) { Id = id; this.title = title; shown = builtIn; }
		internal DockablePaneProviderData Data { get; } = new();
		public DockablePaneId Id { get; }
		public string GetTitle() => title;
		public void Show() { shown = true; Console.WriteLine($"[DockablePane] show \"{title}\""); }
		public void Hide() { shown = false; Console.WriteLine($"[DockablePane] hide \"{title}\""); }
		public bool IsShown() => shown;
		internal static bool IsBuiltIn(DockablePaneId id) => id.Equals(DockablePanes.BuiltInDockablePanes.ProjectBrowser);
	}
	public enum RibbonItemType { PushButton }
	public abstract partial class RibbonItemData
	{
		protected RibbonItemData(string name) => Name = name;
		public string Name { get; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
		public string LongDescription { get; set; }
	}
	public abstract partial class ButtonData : RibbonItemData
	{
		object image, largeImage;
		protected ButtonData(string name, string text) : base(name) => Text = text;
		public System.Windows.Media.ImageSource Image { get => (System.Windows.Media.ImageSource)image; set => image = value; }
		public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)largeImage; set => largeImage = value; }
	}
	public partial class PushButtonData : ButtonData
	{
		/// <summary>
		/// assemblyName and className are ignored here, so no command is attached to the button,
		/// whereas Revit stores them and runs that class when the button is clicked.
		/// </summary>
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text) { }
	}
	public partial class RibbonItem
	{
		internal RibbonItem(RibbonItemData d, RibbonItemType type) { Name = d.Name; ItemText = d.Text; ItemType = type; }
		public string Name { get; }
		public string ItemText { get; set; }
		public bool Enabled { get; set; } = true;
		public RibbonItemType ItemType { get; }
		public override string ToString() => $"{ItemType} {Name} \"{ItemText?.Replace("\n", " ")}\"{(Enabled ? "" : " (disabled)")}";
	}
	public partial class PushButton : RibbonItem { internal PushButton(PushButtonData d) : base(d, RibbonItemType.PushButton) { } }
	public partial class RibbonPanel
	{
		readonly List<RibbonItem> items = new();
		internal RibbonPanel(string tab, string name) { Tab = tab; Name = name; }
		public string Tab { get; }
		public string Name { get; }
		public RibbonItem AddItem(RibbonItemData data)
		{
			if (items.Any(i => i.Name == data.Name)) throw new ArgumentException($"An item named \"{data.Name}\" already exists in the panel.");
			RibbonItem item = data is PushButtonData p ? new PushButton(p) : throw new ArgumentException("Unsupported item data.");
			items.Add(item);
			return item;
		}
		public IList<RibbonItem> GetItems() => items.ToList();
	}
	[Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
	public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002 }
	public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }
	public partial class TaskDialog
	{
		static readonly Queue<TaskDialogResult> answers = new();
		readonly List<(TaskDialogCommandLinkId id, string text)> links = new();
		public static void QueueAnswer(TaskDialogResult answer) { lock (answers) answers.Enqueue(answer); }
		public static void ClearAnswers() { lock (answers) answers.Clear(); }
		public static List<string> Log { get; } = new();
		public TaskDialog(string title) => Title = title;
		public string Title { get; set; }
		public bool TitleAutoPrefix { get; set; } = true;
		public string MainInstruction { get; set; }
		public string MainContent { get; set; }
		public TaskDialogCommonButtons CommonButtons { get; set; }
		public TaskDialogResult DefaultButton { get; set; }
		public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => links.Add((id, mainContent));
		/// <summary>
		/// Revit shows a modal dialog; this stub prints it and returns the next queued answer. With
		/// none queued it returns DefaultButton if set, otherwise the first of Ok, Yes, No, Cancel,
		/// Retry, Close present in CommonButtons, otherwise Close. For Yes plus No with no default,
		/// that gives Yes.
		/// </summary>
		public TaskDialogResult Show()
		{
			Console.WriteLine($"[TaskDialog] {Title}");
			foreach (var t in new[] { MainInstruction, MainContent }) if (!string.IsNullOrEmpty(t)) Console.WriteLine("  " + t.Replace("\n", "\n  "));
			foreach (var l in links) Console.WriteLine($"  [{l.id}] {l.text}");
			if (CommonButtons != TaskDialogCommonButtons.None) Console.WriteLine($"  buttons: {CommonButtons}");
			lock (Log) Log.Add($"{Title}: {MainInstruction ?? MainContent}");
			TaskDialogResult r;
			bool queued;
			lock (answers) { queued = answers.Count > 0; r = queued ? answers.Dequeue() : TaskDialogResult.None; }
			if (!queued)
			{
				var first = new[] { TaskDialogCommonButtons.Ok, TaskDialogCommonButtons.Yes, TaskDialogCommonButtons.No, TaskDialogCommonButtons.Cancel, TaskDialogCommonButtons.Retry, TaskDialogCommonButtons.Close }.Where(b => CommonButtons.HasFlag(b)).ToList();
				r = DefaultButton != TaskDialogResult.None ? DefaultButton : first.Count == 0 ? TaskDialogResult.Close : Enum.Parse<TaskDialogResult>(first[0].ToString());
			}
			Console.WriteLine($"  -> {r}{(queued ? "" : " (default)")}");
			return r;
		}
		public static TaskDialogResult Show(string title, string mainInstruction) => Show(title, mainInstruction, TaskDialogCommonButtons.Close);
		public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) => new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();
	}
}
