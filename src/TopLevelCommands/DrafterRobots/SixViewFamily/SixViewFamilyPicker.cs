/*
 * Runs one six-view robot pass in Revit: it gets a target element or a plan rectangle, asks a
 * chain of one-question dialogs that refine a SettingsModel, saves that model to extensible
 * storage, and hands the target, plan view and level table to a view creator. The interactive
 * constructor works from the active floor plan. The bulk constructor takes an element id and
 * builds a temporary floor plan, which it deletes afterwards. A third constructor only syncs the
 * picked type's model and type mark parameters. The shared state is the instance properties plus
 * the static level table on ThisApplication, which is rebuilt with every level unchecked before
 * the dialogs. Nested filters limit what can be picked on screen.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.Command;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using DorbeRixLibraries.Extensions;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewModels;
using DorbeRixLibraries.ViewsManager;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Data;
using static DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.Command.SixViewFamilyCommand;
using WallSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.WallSelectionFilter;
using RoofSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.RoofSelectionFilter;
using FloorSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.FloorSelectionFilter;
using CeilingSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.CeilingSelectionFilter;
using RoomSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.RoomSelectionFilter;
using DoorSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.DoorSelectionFilter;
using WindowSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.WindowSelectionFilter;
using RailingSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.RailingSelectionFilter;
using ObjectSelectionFilter = DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily.SixViewFamilyPicker.ObjectSelectionFilter;
using FlatNameParameterNameViewModel = DorbeRixLibraries.ViewModels.FlatNameParameterNameViewModel;
using DorbeRixLibraries.Views;
using System.Windows.Threading;
using System.Threading;

namespace DorbeRix.TopLevelCommands.DrafterRobots.SixViewFamily
{
	/// <summary>
	/// All work happens inside the constructors, so creating an instance runs the whole robot; the
	/// properties carry the target and settings between the helper steps.
	/// </summary>
	public class SixViewFamilyPicker
	{
		#region Properties
		internal Document CurrentDocument { get; set; }
		internal RibbonItemsTorbeLorAssistant ItemsTorbeLor { get; set; }
		public SettingsModel SettingsModel { get; set; }
		/// <summary>
		/// Stays null until a pick or a constructor sets it; GetObjectsBySelectOnScreen and
		/// ModelNameRefresherHelper both test it for null.
		/// </summary>
		public ElementId PickedElementId { get; set; }
		/// <summary>
		/// Set only by BoundingBoxSelectorHelper, with Z flattened to 0; element picks leave it
		/// null, and the bulk constructor passes that null on to the view creator.
		/// </summary>
		public BoundingBoxXYZ PickedBoundingBoxXyz { get; set; }
		#endregion Properties

		#region	ctor
		/// <summary>
		/// Leaves every property null and runs nothing.
		/// </summary>
		public SixViewFamilyPicker()
		{
		}
		/// <summary>
		/// Interactive entry point: it checks the document and plan view, room visibility, level
		/// table, settings, tooltip, pick, dialogs, save, then view creation. Any failed step
		/// returns early without an exception and leaves the instance partly filled.
		/// </summary>
		public SixViewFamilyPicker(DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor, ExternalCommandData commandData)
		{
			var uiDoc = commandData?.Application?.ActiveUIDocument;
			var doc = uiDoc?.Document;
			if (doc == null) return;
			if (!doc.IsValidObject) return;
			CurrentDocument = doc;
			ItemsTorbeLor = itemsTorbeLor;

			// The plan is needed later for the view creator and for the room's level short name.
			if (!(uiDoc.ActiveView is ViewPlan curPlanView))
			{
				TaskDialog.Show("Vue active", "La vue active doit être un plan d'étage pour utiliser ce robot");
				return;
			}

			// Only room runs can stop here; other categories always pass.
			if (!Is6VrAndRoomsAreVisible(curPlanView)) return;
			ThisApplication.CurrentLevelTableInst = CurrentLevelTable.GetLevelsTable(doc, true);
			// Clearing every check mark keeps level choices from an earlier run out of this one;
			// the Axonometry dialog may replace the table afterwards.
			ThisApplication.CurrentLevelTableInst.ForEach(x => x.IsChecked = false);

			var svfu = new SixViewFamilyUtility(CurrentDocument, ItemsTorbeLor,false);
			SettingsModel = svfu.SettingsModel;
			if (SettingsModel == null) return;
			// Seeds the value shown by the one-question dialogs from the stored ShowInfOnSheetChB
			// setting.
			SettingsModel.ShowInfoOnSheetShowOneQuestionUi = SettingsModel.ShowInfOnSheetChB;

			// Must run after SettingsModel is loaded because the tooltip text comes from it; the
			// window is closed later by the pick helper on failure or by the dialog chain.
			var toolTips = this.InitAndShowTipsBlueWindow();

			// False when the pick is cancelled, or when a rectangle was needed but the active view
			// is not a plan.
			if (!GetObjectsBySelectOnScreen(toolTips)) return;

			InitAndShowOneQuestionUis(toolTips, curPlanView);
			// Settings are saved before the no-view check, so the answers persist even when the
			// run ends without creating views.
			SettingsModel.SaveToExtensibleStorage(SettingsModel, ItemsTorbeLor, CurrentDocument, false);
			if (!SettingsModel.AtLeastOneViewShouldBeCreated)
			{
				TaskDialog.Show("Aucune vue sélectionnée", "Aucune vue n'a été sélectionnée, l'exécution du robot sera terminée.");
				return;
			}

			try
			{
				// WSRC categories use a creator that takes neither the bounding box nor the plan
				// view.
				if (SixViewFamilyUtility.IsWSRCcategory(itemsTorbeLor))
				{
					new SixViewFamilyViewCreatorWSRC(ItemsTorbeLor, SettingsModel, PickedElementId, ThisApplication.CurrentLevelTableInst, CurrentDocument);
				}
				else
				{
					new SixViewFamilyViewCreator(ItemsTorbeLor, SettingsModel, PickedElementId, PickedBoundingBoxXyz, curPlanView, ThisApplication.CurrentLevelTableInst, CurrentDocument);
				}
			}
			catch (Exception ex)
			{
				// A creator failure only shows its message; nothing is rethrown.
				TaskDialog.Show("SixViewFamilyPicker", ex.Message);
			}
		}

		/// <summary>
		/// Bulk entry point for a known element, with no screen pick. showUi is passed to every
		/// dialog, and IsBulkCreationProcess stops the material selection dialog from opening.
		/// </summary>
		public SixViewFamilyPicker(DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc, ElementId elementId, bool showUi)
		{
			if (doc == null || !doc.IsValidObject) return;
			if (elementId == ElementId.InvalidElementId) return;
			CurrentDocument = doc;
			ItemsTorbeLor = itemsTorbeLor;
			PickedElementId = elementId;
			if (doc.GetElement(PickedElementId) is Material mat)
			{
				// A material id is replaced by the largest element of this category that uses it;
				// the run stops if there is none.
				PickedElementId = mat.LargestElementByItemsTorbelor(itemsTorbeLor)?.Id;
				if (PickedElementId == null || PickedElementId == ElementId.InvalidElementId) return;
			}

			// A temporary floor plan on the element's level stands in for the active view, and it
			// is deleted once views are created.
			var selectedViewPlan = this.InitTempViewPlan(PickedElementId, doc);
			if (selectedViewPlan == null) return;

			ThisApplication.CurrentLevelTableInst = CurrentLevelTable.GetLevelsTable(doc, true);
			ThisApplication.CurrentLevelTableInst.ForEach(x => x.IsChecked = false);

			var svfu = new SixViewFamilyUtility(CurrentDocument, ItemsTorbeLor,false);
			SettingsModel = svfu.SettingsModel;
			if (SettingsModel == null) return;

			// This tests the original elementId, not PickedElementId, because PickedElementId may
			// already hold the element found for the material. A non-zero MaterialElementIdInt
			// later keeps TypeName and skips writing parameters to the type.
			if (doc.GetElement(elementId) is Material mat2)
			{
				mat2.EnsureModelParametersValueNotEmpty(doc, mat2.Name);
				SettingsModel.MaterialElementIdInt = mat2.Id.IntegerValue();
				SettingsModel.TypeName = mat2.ModelNameSecure(doc);
			}
			SettingsModel.ShowInfoOnSheetShowOneQuestionUi = SettingsModel.ShowInfOnSheetChB;
			SettingsModel.IsBulkCreationProcess = true;

			// No tooltip window exists in this path, so null is passed.
			InitAndShowOneQuestionUis(null, selectedViewPlan, showUi);
			SettingsModel.SaveToExtensibleStorage(SettingsModel, ItemsTorbeLor, CurrentDocument, false);

			if (SixViewFamilyUtility.IsWSRCcategory(itemsTorbeLor))
			{
				new SixViewFamilyViewCreatorWSRC(ItemsTorbeLor, SettingsModel, PickedElementId, ThisApplication.CurrentLevelTableInst, CurrentDocument);
			}
			else
			{
				new SixViewFamilyViewCreator(ItemsTorbeLor, SettingsModel, PickedElementId, PickedBoundingBoxXyz, selectedViewPlan, ThisApplication.CurrentLevelTableInst, CurrentDocument);
			}

			// Deletion runs in its own transaction; if it fails, the message is shown and the
			// empty transaction is still committed.
			using (var trans = new Transaction(doc))
			{
				trans.Start("tDeleteTempView");
				try
				{
					doc.Delete(selectedViewPlan.Id);
				}
				catch (Exception ex)
				{
					TaskDialog.Show("SixViewFamilyPicker", ex.Message);
				}

				trans.Commit();
			}
		}

		/// <summary>
		/// Runs no dialog and creates no view: it only computes TypeName and TypeMarkValue from the
		/// element's type and writes them back, unless the settings carry a material id.
		/// </summary>
		public SixViewFamilyPicker(DorbeRixLibraries.Constants.RibbonItemsTorbeLorAssistant itemsTorbeLor, Document doc, ElementId elementId, SettingsModel settingsModel)
		{
			if (doc == null || !doc.IsValidObject) return;
			if (elementId == ElementId.InvalidElementId) return;
			CurrentDocument = doc;
			ItemsTorbeLor = itemsTorbeLor;
			PickedElementId = elementId;
			SettingsModel = settingsModel;

			ModelNameRefresherHelper(initMarkTypeValue: true);
		}
		#endregion ctor

		#region Methods
		/// <summary>
		/// Returns null when the element, a floor plan view family type, or the element's level is
		/// missing. A creation failure is shown, the transaction is still committed, and null is
		/// returned, so the bulk constructor stops silently.
		/// </summary>
		private ViewPlan InitTempViewPlan(ElementId elementId, Document doc)
		{
			var selectedElement = doc.GetElement(elementId);
			if (selectedElement == null) return null;
			var viewFamilyType = ViewUtils.TorbelorViewFamilyType(doc, ViewFamily.FloorPlan);
			if (viewFamilyType == null) return null;
			var elementLevel = selectedElement.LevelSecure();
			if (elementLevel == null) return null;

			ViewPlan viewPlan = null;
			using (var t = new Transaction(doc))
			{
				t.Start("tCreateTempView");
				try
				{
					viewPlan = ViewPlan.Create(doc, viewFamilyType.Id, elementLevel.Id);
				}
				catch (Exception ex)
				{
					TaskDialog.Show("SixViewFamilyPicker", ex.Message);
				}

				t.Commit();
			}

			return viewPlan;
		}

		/// <summary>
		/// Room runs need the Rooms category shown in the plan, since hidden rooms can't be picked.
		/// Otherwise the user is told and the interactive run ends.
		/// </summary>
		internal bool Is6VrAndRoomsAreVisible(ViewPlan curPlanView)
		{
			if (this.ItemsTorbeLor != RibbonItemsTorbeLorAssistant.Room) return true;
			if (curPlanView == null) return false;
			Category cat = curPlanView.Document.Settings.Categories[BuiltInCategory.OST_Rooms];
			if (!curPlanView.GetCategoryHidden(cat.Id)) return true;
			TaskDialog.Show("Robots 6V", "Pour 6VPi seules les pièces 'visibles' pourront être sélectionnées");
			return false;
		}
		/// <summary>
		/// Shown without blocking, so the user reads it while picking; the caller must close it.
		/// </summary>
		internal FrmBottomRightToolTips InitAndShowTipsBlueWindow()
		{
			string message = this.SettingsModel.BlueSquarePopupWindowMessage;
			FrmBottomRightToolTips toolTips = new FrmBottomRightToolTips(message);
			toolTips.Show();
			return toolTips;
		}

		/// <summary>
		/// Picks by category. PickerTwoCom shares the room filter, and any unlisted value, such as
		/// Axonometry, gets a rectangle pick instead. Revit pick calls throw when the user cancels,
		/// so the catch closes the tooltip and swallows the error. The result is then decided by
		/// whichever property is set.
		/// </summary>
		internal bool GetObjectsBySelectOnScreen(FrmBottomRightToolTips toolTips)
		{
			try
			{
				switch (this.ItemsTorbeLor)
				{
					case RibbonItemsTorbeLorAssistant.Wall:
						PickElementHelper(new WallSelectionFilter(), "Pick a wall");
						break;
					case RibbonItemsTorbeLorAssistant.Roof:
						PickElementHelper(new RoofSelectionFilter(), "Pick a roof");
						break;
					case RibbonItemsTorbeLorAssistant.Floor:
						PickElementHelper(new FloorSelectionFilter(), "Pick a floor");
						break;
					case RibbonItemsTorbeLorAssistant.Ceiling:
						PickElementHelper(new CeilingSelectionFilter(), "Pick a ceiling");
						break;
					case RibbonItemsTorbeLorAssistant.PickerTwoCom:
					case RibbonItemsTorbeLorAssistant.Room:
						PickElementHelper(new RoomSelectionFilter(), "Pick a room");
						break;
					case RibbonItemsTorbeLorAssistant.Door:
						PickElementHelper(new DoorSelectionFilter(), "Pick a door");
						break;
					case RibbonItemsTorbeLorAssistant.Window:
						PickElementHelper(new WindowSelectionFilter(), "Pick a window");
						break;
					case RibbonItemsTorbeLorAssistant.Railing:
						PickElementHelper(new RailingSelectionFilter(), "Pick a railing");
						break;
					case RibbonItemsTorbeLorAssistant.Object:
						PickElementHelper(new ObjectSelectionFilter(), "Pick an object");
						break;
					default:
						BoundingBoxSelectorHelper();
						break;
				}
			}
			catch
			{
				if (toolTips != null)
				{
					toolTips.Timer.Enabled = false;
					toolTips.Close();
				}
			}

			return PickedBoundingBoxXyz != null || PickedElementId != null;
		}

		/// <summary>
		/// A new UIDocument is built from CurrentDocument, and the check is made on its active
		/// view.
		/// </summary>
		private void BoundingBoxSelectorHelper()
		{
			var uiDoc = new UIDocument(this.CurrentDocument);
			if (!(uiDoc.ActiveView is ViewPlan curPlanView))
			{
				TaskDialog.Show("TorbeLor", "La vue active doit être un plan d'étage pour utiliser ce robot");
				return;
			}

			// A cancelled rectangle throws on to the caller, which closes the tooltip window.
			PickedBox pickedBox = uiDoc.Selection.PickBox(PickBoxStyle.Crossing, "Dessinez un rectangle avec votre souris pour délimiter l'axonométrie.");

			// PickBox corners follow the drag direction, so each axis is sorted. Dragging from
			// (10,2) to (4,8) gives Max (10,8,0) and Min (4,2,0).
			if (pickedBox == null) return;
			PickedBoundingBoxXyz = new BoundingBoxXYZ
			{
				Max = new XYZ(Math.Max(pickedBox.Max.X, pickedBox.Min.X), Math.Max(pickedBox.Max.Y, pickedBox.Min.Y), 0),
				Min = new XYZ(Math.Min(pickedBox.Max.X, pickedBox.Min.X), Math.Min(pickedBox.Max.Y, pickedBox.Min.Y), 0)
			};
		}

		/// <summary>
		/// The filter keeps the user from picking other categories; only the element id is kept,
		/// not the picked reference.
		/// </summary>
		private void PickElementHelper(ISelectionFilter selFilter, string message)
		{
			var uiDoc = new UIDocument(this.CurrentDocument);
			var pickedObject = uiDoc.Selection.PickObject(ObjectType.Element, selFilter, message);
			if (pickedObject == null) return;
			PickedElementId = pickedObject.ElementId;
		}
		/// <summary>
		/// Each dialog returns a SettingsModel that replaces the field, so later questions see
		/// earlier answers. The order is: close the tooltip, material choice (WSRC, not bulk), help
		/// text, room data, example, levels (Axonometry), name prefixes, draftsman controls, then
		/// sheets.
		/// </summary>
		private void InitAndShowOneQuestionUis(FrmBottomRightToolTips toolTips, ViewPlan curPlanView, bool showUi = true)
		{
			if (toolTips != null)
			{
				toolTips.Timer.Enabled = false;
				toolTips.Close();
			}

			if (SixViewFamilyUtility.IsWSRCcategory(ItemsTorbeLor) && !SettingsModel.IsBulkCreationProcess)
			{
				new MaterialSelectionViewModel(CurrentDocument, SettingsModel, PickedElementId);
			}

			SettingsModel = SixViewFamilyUtility.ShowUiHelpText(SettingsModel, CurrentDocument);

			// Fills the flat, room name and level fields used for naming room views; it needs a
			// valid picked room.
			if (ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Room && PickedElementId != null && CurrentDocument.GetElement(PickedElementId) is Autodesk.Revit.DB.Architecture.Room room)
			{
				var roomFlat = new FlatNameParameterNameViewModel(room);
				SettingsModel.FlatNameUniqueParameterName = roomFlat.CurrentFlatNameParam;
				SettingsModel.FlatNameValue = roomFlat.FlatNameValue;
				SettingsModel.FlatTypeValue = roomFlat.FlatTypeValue;
				// The room number is removed from the room name, so the name is stored without its
				// number; a room without a number keeps its whole name.
				SettingsModel.RoomNameValue = (string.IsNullOrEmpty(room.Number) ? room.Name : room.Name.Replace(room.Number, string.Empty)).Trim();
				// Matches the plan's level by integer id; the value stays null if the plan has no
				// level or the table has no match.
				SettingsModel.LevelShortNameValue = ThisApplication.CurrentLevelTableInst.FirstOrDefault(ls => ls.LevelId == curPlanView.GenLevel?.Id.IntegerValue())?.ShortName;
			}

			if (!SixViewFamilyUtility.	IsWSRCcategory(ItemsTorbeLor))
			{
				// Skipped for WSRC categories; the question is asked with the Object category
				// whatever was picked.
				var pickTypeInPlan_VM = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel, SixViewFamilySettingsOneQuestionView.QuestionType.UiExample, RibbonItemsTorbeLorAssistant.Object, showUi);
				SettingsModel = pickTypeInPlan_VM.SettingsModel;
			}

			if (ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Axonometry)
			{
				var levelShortNameViewModel = new LevelShortNameAndCheckingViewModel(ThisApplication.CurrentLevelTableInst, curPlanView, true);
				ThisApplication.CurrentLevelTableInst = levelShortNameViewModel.UpdatedLevelTable;
			}

			// The first call fills TypeName and TypeMarkValue from the type, and writes them, so
			// the prefix dialog shows current values. The second call writes any values edited in
			// that dialog back to the type.
			ModelNameRefresherHelper(true);
			var LevelNamePrefix_VM = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel, SixViewFamilySettingsOneQuestionView.QuestionType.LevelNamePrefix, RibbonItemsTorbeLorAssistant.Object, showUi, CurrentDocument);
			SettingsModel = LevelNamePrefix_VM.SettingsModel;
			ModelNameRefresherHelper(false);

			// The extra prefixes are saved on their own and then cleared, so SettingsModel no
			// longer holds them when the constructor saves it.
			SettingsModel.MoreNamingPrefixesModel?.SaveToExtensibleStorage(CurrentDocument);
			SettingsModel.MoreNamingPrefixesModel = null;

			var drawInPlanDrafterChecks_VM = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel, SixViewFamilySettingsOneQuestionView.QuestionType.DraftsmanControl, ItemsTorbeLor, showUi);
			SettingsModel = drawInPlanDrafterChecks_VM.SettingsModel;

			// The sheets question is asked only when sheets are already enabled in the settings.
			if (SettingsModel.SheetEnabledChB)
			{
				var sheetsEnabled_VM = new SixViewFamilySettingsOneQuestionViewModel(SettingsModel, SixViewFamilySettingsOneQuestionView.QuestionType.SheetsEnabledChB, ItemsTorbeLor, showUi, CurrentDocument);
				SettingsModel = sheetsEnabled_VM.SettingsModel;
			}

			return;
		}

		/// <summary>
		/// Skips rooms and runs with no pick. For a material, the material itself is the type
		/// object; otherwise the element's type is used. When a material id is stored, TypeName is
		/// kept and nothing is written.
		/// </summary>
		private void ModelNameRefresherHelper(bool initMarkTypeValue)
		{
			if (ItemsTorbeLor == RibbonItemsTorbeLorAssistant.Room || PickedElementId == null) return;
			var selectedObject = CurrentDocument.GetElement(PickedElementId);
			var typeObject = CurrentDocument.GetElement(selectedObject is Material ? selectedObject.Id : selectedObject.GetTypeId());
			if (initMarkTypeValue)
			{
				var modelParameterValue = EnsureTypeNameValueIsCorrect(typeObject);
				var typeMarkValue = EnsureTypeMarkValueIsCorrect(typeObject, modelParameterValue);
				SettingsModel.TypeName = SettingsModel.MaterialElementIdInt != 0 ? SettingsModel.TypeName : modelParameterValue;
				SettingsModel.TypeMarkValue = typeMarkValue;
			}
			if (SettingsModel.MaterialElementIdInt != 0) return;
			SetTypeMarkParameterFromSettingModelToFamilySymbol(typeObject);
			SetModelParameterFromSettingModelToFamilySymbol(typeObject);
		}
		/// <summary>
		/// Each write commits its own transaction. A null type or a missing parameter leaves it
		/// unchanged, and errors from Set are swallowed.
		/// </summary>
		private void SetTypeMarkParameterFromSettingModelToFamilySymbol(Element typeObject)
		{
			using (var t = new Transaction(CurrentDocument))
			{
				t.Start("tUpdateModel");
				try
				{
					typeObject?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)?.Set(SettingsModel.TypeMarkValue);
				}
				catch (Exception)
				{ }
				t.Commit();
			}
		}

		/// <summary>
		/// Same pattern as the type mark write, applied to the model parameter with TypeName.
		/// </summary>
		private void SetModelParameterFromSettingModelToFamilySymbol(Element typeObject)
		{
			using (var t = new Transaction(CurrentDocument))
			{
				t.Start("tUpdateModel");
				try
				{
					typeObject?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.Set(SettingsModel.TypeName);
				}
				catch (Exception)
				{ }

				t.Commit();
			}
		}
		/// <summary>
		/// An existing type mark is returned unchanged. An empty one starts from the model name:
		/// its part before the first '_' is the base, and marks of other element types that contain
		/// the base (such as "XA12" for "A12") are collected. With none found, or exactly one that
		/// differs, the model name is used. Otherwise base_i is tried from 1 to 999: with "A12" and
		/// "A12_1" taken, the result is "A12_2".
		/// </summary>
		private string EnsureTypeMarkValueIsCorrect(Element typeObject, string modelParameterValue)
		{
			if (typeObject == null) return string.Empty;
			if (string.IsNullOrEmpty(modelParameterValue)) return string.Empty;

			var typeMarkValue = typeObject?.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)?.AsString();
			var writeModelNameInTypeMark = false;
			if (string.IsNullOrEmpty(typeMarkValue))
			{
				typeMarkValue = modelParameterValue;
				writeModelNameInTypeMark = true;
			}
			else
			{
				return typeMarkValue;
			}

			var typeMarkBase = typeMarkValue.Split('_')[0];
			var typeMarkValues = new FilteredElementCollector(typeObject.Document)
				.WhereElementIsElementType()
				.Where(x => x.Id.IntegerValue() != typeObject.Id.IntegerValue())
				.Select(x => x.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)?.AsString())
				.Where(x => !string.IsNullOrEmpty(x))
				.Where(x => x.Contains(typeMarkBase))
				.Distinct()
				.ToList();

			if (!typeMarkValues.Any()) return typeMarkValue;
			//If it contains the type, then there is not much detail, a suffix of _1 is added if there is another of the same type mark
			if (typeMarkValues.Count() == 1 && writeModelNameInTypeMark && typeMarkValues[0] != typeMarkValue) return typeMarkValue;
			for (int i = 1; i < 1000; i++)
			{
				typeMarkValue = $"{typeMarkBase}_{i}";
				string objectName = typeMarkValues.FirstOrDefault(x => string.Equals(x, typeMarkValue));
				if (string.IsNullOrEmpty(objectName))
				{
					return typeMarkValue;
				}
			}

			return typeMarkValue;
		}
		/// <summary>
		/// Falls back to the type's Name when the model parameter is missing or empty, so the
		/// result is empty only when typeObject is null.
		/// </summary>
		private string EnsureTypeNameValueIsCorrect(Element typeObject)
		{
			if (typeObject == null) return string.Empty;
			string parameterValue = typeObject?.get_Parameter(BuiltInParameter.ALL_MODEL_MODEL)?.AsString();
			return string.IsNullOrEmpty(parameterValue) ? typeObject?.Name : parameterValue;
		}

		/// <summary>
		/// Presets which view kinds are checked: rooms get plan, elevation, location, schedule and
		/// sheet; Axonometry adds ceiling plan and section but no schedule; windows, doors, objects
		/// and railings add section and marking. Other categories keep their current values.
		/// </summary>
		private void SetDefaultCheckedItems()
		{
			switch (this.ItemsTorbeLor)
			{
				case RibbonItemsTorbeLorAssistant.Room:
					SettingsModel.FloorPlanEnabledChB = true;
					SettingsModel.CeilingPlanEnabledChB = false;
					SettingsModel.ElevationEnabledChB = true;
					SettingsModel.SectionEnabledChB = false;
					SettingsModel.ThreeDeeViewEnabledChB = false;
					SettingsModel.LocallisationEnabledChB = true;
					SettingsModel.ScheduleEnabledChB = true;
					SettingsModel.MarkingEnabledChB = false;
					SettingsModel.SheetEnabledChB = true;
					break;
				case RibbonItemsTorbeLorAssistant.Axonometry:
					SettingsModel.FloorPlanEnabledChB = true;
					SettingsModel.CeilingPlanEnabledChB = true;
					SettingsModel.ElevationEnabledChB = true;
					SettingsModel.SectionEnabledChB = true;
					SettingsModel.ThreeDeeViewEnabledChB = false;
					SettingsModel.LocallisationEnabledChB = true;
					SettingsModel.ScheduleEnabledChB = false;
					SettingsModel.MarkingEnabledChB = false;
					SettingsModel.SheetEnabledChB = true;
					break;
				case RibbonItemsTorbeLorAssistant.Window:
				case RibbonItemsTorbeLorAssistant.Door:
				case RibbonItemsTorbeLorAssistant.Object:
				case RibbonItemsTorbeLorAssistant.Railing:
					SettingsModel.FloorPlanEnabledChB = true;
					SettingsModel.CeilingPlanEnabledChB = false;
					SettingsModel.ElevationEnabledChB = true;
					SettingsModel.SectionEnabledChB = true;
					SettingsModel.ThreeDeeViewEnabledChB = false;
					SettingsModel.LocallisationEnabledChB = true;
					SettingsModel.ScheduleEnabledChB = true;
					SettingsModel.MarkingEnabledChB = true;
					SettingsModel.SheetEnabledChB = true;
					break;
			}
		}

		/// <summary>
		/// Mutates and returns the given box, or returns null if any input is null. First the box's
		/// model-space center is moved over the picked center in X and Y, keeping Z: center (0,0,5)
		/// and pick (10,4,0) translate by (10,4,0). Then the box is turned about a vertical axis
		/// through its center to match the plan's rotation.
		/// </summary>
		public static BoundingBoxXYZ MoveAndRotateBoundingBoxForThreeDViewBaseOnScopedPlanView(ViewPlan curPlanView, BoundingBoxXYZ bbThreeDView, XYZ centerPickedBox)
		{
			if (curPlanView == null) return null;
			if (bbThreeDView == null) return null;
			if (centerPickedBox == null) return null;

			var centerBbThreeDView = (bbThreeDView.Transform.OfPoint(bbThreeDView.Max) + bbThreeDView.Transform.OfPoint(bbThreeDView.Min)) / 2;
			var P1 = centerBbThreeDView;
			var P2 = new XYZ(centerPickedBox.X, centerPickedBox.Y, centerBbThreeDView.Z);
			var v = P2 - P1;
			var translationT = Transform.CreateTranslation(v);
			bbThreeDView.Transform = bbThreeDView.Transform.Multiply(translationT);

			// Max and Min are in the box's own frame, so this is the local center, and multiplying
			// on the right applies the rotation in that frame before the existing transform.
			var bbThreeD_ModelCenter = (bbThreeDView.Max + bbThreeDView.Min) / 2;
			var P3 = bbThreeD_ModelCenter;
			var axis = new XYZ(0, 0, 1);
			var angleRadians = gUtil.GetViewRotationInRadians(curPlanView);      //revit.rotation is counter clockwise, autocad rotation is clockwise
			var rotationT = Transform.CreateRotationAtPoint(axis, -1 * angleRadians, P3); //transform.createRotationAtPoint , rotation is clockwise
			bbThreeDView.Transform = bbThreeDView.Transform.Multiply(rotationT);

			return bbThreeDView;
		}
		#endregion Methods

		#region Selection filters
		/// <summary>
		/// Each filter accepts only whole elements; AllowReference returning false blocks faces and
		/// edges. Elements without a category are rejected.
		/// </summary>
		public class RoomSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Rooms;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Doors category.
		/// </summary>
		public class DoorSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Doors;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Windows category.
		/// </summary>
		public class WindowSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Windows;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only stair railings, by their built-in category.
		/// </summary>
		public class RailingSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_StairsRailing;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Walls category.
		/// </summary>
		public class WallSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Walls;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Roofs category.
		/// </summary>
		public class RoofSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Roofs;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Floors category.
		/// </summary>
		public class FloorSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Floors;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only elements in the Ceilings category.
		/// </summary>
		public class CeilingSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element == null) return false;
				return element.Category?.Id.IntegerValue() == (int)BuiltInCategory.OST_Ceilings;
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts any category in the list given by CategoriesOnlyForSixViewObjectsPick, compared
		/// by integer id.
		/// </summary>
		public class ObjectSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element?.Category == null) return false;
				return CategoriesManagerForExport.CategoriesOnlyForSixViewObjectsPick().Any(x => (int)x == element.Category.Id.IntegerValue());
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}

		/// <summary>
		/// Same check against CategoriesForSixViewObjectsPick(false); the picking switch above does
		/// not use it.
		/// </summary>
		public class AllObjectSelectionFilter : ISelectionFilter
		{
			public bool AllowElement(Element element)
			{
				if (element?.Category == null) return false;
				return CategoriesManagerForExport.CategoriesForSixViewObjectsPick(false).Any(x => (int)x == element.Category.Id.IntegerValue());
			}

			public bool AllowReference(Reference refer, XYZ point)
			{
				return false;
			}
		}
		#endregion Selection filters
	}
}
