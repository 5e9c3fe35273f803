using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using DorbeRix.Utility;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;
using DorbeRixLibraries.ViewsManager;
using static DorbeRixLibraries.Constants;
using UpdatingType = DorbeRix.APIUpdatingCommands.UpdatingTypeFromMainPage;

namespace DorbeRix
{
    /// <summary>
    /// The document data of the Surface Assistant held in the application's static fields: refreshing it from the
    /// model, showing it on MainPage, and carrying out in the model the requests the windows queue.
    /// </summary>
    public partial class ThisApplication
    {
        #region data

        /// <summary>
        /// Rebuilds the combo-box lists, the rooms and levels tables and the flats from the model, keeping the
        /// in-memory settings (flat-name parameter, room classification and order, unsaved flat edits).
        /// </summary>
        public static void UpdateAllStaticDataThisAppInstForCurrentDoc(Document doc)
        {
            if (doc == null || !doc.IsValidObject) return;
            DebugManager.MethStart(nameof(UpdateAllStaticDataThisAppInstForCurrentDoc));
            m_CurrentDoc = doc;

            Current2DSheetEtalonNameList = CurrentListsForComboBoxes.ListXDSheetEtalonNames(doc, SheetType.ETAGE) ?? new List<string>();
            Current3DSheetEtalonNameList = CurrentListsForComboBoxes.ListXDSheetEtalonNames(doc, SheetType.GROS_OEUVRE) ?? new List<string>();
            CurrentTextRoomParamNameList = CurrentListsForComboBoxes.ListTextRoomParameterNames(doc) ?? new List<string>();

            CurrentRoomsTableInst = MergeRoomsTable(OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(doc),
                CurrentRoomsTableInst);
            if (CurrentLevelTableInst == null || !CurrentLevelTableInst.Any())
                CurrentLevelTableInst = CurrentLevelTable.GetLevelsTable(doc, true);

            CurrentFlatListInst = Flat.BuildFlatList(doc, CurrentFlatNameParam, CurrentRoomsTableInst,
                CurrentFlatListInst?.Where(x => x.FlatDoc == doc).ToList(), true);
            CurrentFlat = CurrentFlatListInst.FirstOrDefault(x => x.FlatName == CurrentFlat?.FlatName);
            CurrentFlatRoomDataInst = CurrentFlat?.FlatRoomDataTable ?? new List<Flat.FlatRoomData>();

            DebugManager.MethEnd(nameof(UpdateAllStaticDataThisAppInstForCurrentDoc));
        }

        /// <summary>The model's room names, with the order and habitable flags kept in memory for the names it knows.</summary>
        public static List<OrderedClassifiedRoomsModel> MergeRoomsTable(List<OrderedClassifiedRoomsModel> fromModel,
            List<OrderedClassifiedRoomsModel> inMemory)
        {
            if (inMemory == null || !inMemory.Any()) return fromModel;
            var merged = inMemory.Where(m => fromModel.Any(x => x.Name == m.Name))
                .Concat(fromModel.Where(x => inMemory.All(m => m.Name != x.Name)))
                .ToList();
            for (var i = 0; i < merged.Count; i++)
            {
                var model = fromModel.First(x => x.Name == merged[i].Name);
                merged[i].Order = i;
                merged[i].RoomsCount = model.RoomsCount;
                merged[i].AreaSMQ = model.AreaSMQ;
            }
            return merged;
        }

        #endregion

        #region page

        /// <summary>Fills the Surface Assistant page with the current data; nothing when the page does not exist.</summary>
        public static void UpdateMainPageInstWithAllStaticDataThisAppInst()
        {
            if (m_SurfAssistPageInst == null) return;
            FillMainPage(m_SurfAssistPageInst);
        }

        private static void FillMainPage(MainPage page)
        {
            var flats = CurrentFlatListInst ?? new List<Flat>();
            var totals = new Flat.TotalData(flats);

            page.DgrFlats.ItemsSource = flats.Where(x => x.HabSurfDouble > 0).ToList();
            page.DgrNotFlats.ItemsSource = flats.Where(x => x.HabSurfDouble <= 0).ToList();
            page.DgrTotals.ItemsSource = totals.TotalSums;
            page.DgrTypologie.ItemsSource = totals.TypologieSums;

            var current = CurrentFlat;
            page.CbCurrentFlatName.ItemsSource = flats;
            page.CbCurrentFlatName.SelectedItem = current;
            CurrentFlat = current;

            page.DgrExtraFlatInformation.ItemsSource = current?.FlatExtraDataTable;
            page.DgrFlatRooms.ItemsSource = current != null ? CurrentFlatRoomDataInst : null;
            page.DgrFlatSurfaces.ItemsSource = current != null ? Flat.FlatSurfacesTable(CurrentFlatRoomDataInst) : null;

            if (EnablingManager != null)
            {
                page.RecalculateBtnSAsIsActive = EnablingManager.RecalculateBtnSAsIsActive;
                page.DetailTabSAsIsActive = EnablingManager.DetailTabSAsIsActive;
            }
        }

        /// <summary>After a model change: data rebuilt, page and 2D com list refreshed, the hidden FS tables window shown again.</summary>
        private static void RefreshPagesAfterUpdate(Document doc)
        {
            UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            m_SurfAssistPageInst?.FullRefreshingMainPage(true, false, true, false);
            m_frmTwoDcomInst?.RefreshingSheetsTab();
            ShowFsContainerFormAgain();
        }

        private static void InvokeUpdateHabitableForRoom(UpdateHabitableForRoomModel model)
        {
            if (model == null) return;
            m_SurfAssistPageInst?.UpdateHabitableForRoom?.Invoke(model.RoomObj, model.FlatName, model.IsHabitable);
        }

        #endregion

        #region dispatcher

        /// <summary>
        /// Carries out the queued requests in their order, each change in its own transaction, then refreshes the
        /// windows. With an empty queue it writes the flats' data into the rooms' parameters.
        /// </summary>
        public static void UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage(Document doc)
        {
            if (doc == null || !doc.IsValidObject) return;
            DebugManager.MethStart(nameof(UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage));

            var requests = CurrentUpdatingList.ToList();
            CurrentUpdatingList.Clear();

            if (!requests.Any())
            {
                WriteFlatsDataToRooms(doc);
                NeedRefreshRoomSp = false;
                DebugManager.MethEnd(nameof(UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage));
                return;
            }

            var refreshPages = false;
            foreach (var request in requests)
            {
                DebugManager.VarValue("request", request.ToString());
                try
                {
                    switch (request)
                    {
                        case UpdatingType.SaveAllDataToExtStorage:
                            SaveAllDataToDocument(doc);
                            refreshPages = true;
                            break;
                        case UpdatingType.Settings:
                            SaveSettingsToDocument(doc);
                            refreshPages = true;
                            break;
                        case UpdatingType.HighlightFlat:
                            HighlightRooms(doc);
                            break;
                        case UpdatingType.RemoveRoomFromFlat:
                            RemoveRoomsFromFlat(doc);
                            refreshPages = true;
                            break;
                        case UpdatingType.CreateDetailView:
                            ActivateView(doc, CreateFlatFloorPlan(doc, CurrentFlat));
                            break;
                        case UpdatingType.CreateThreeDView:
                            ActivateView(doc, CreateFlatThreeDView(doc, CurrentFlat));
                            break;
                        case UpdatingType.UpdateHabitableForRoom:
                            InvokeUpdateHabitableForRoom(UpdateHabitableForRoom);
                            break;
                        case UpdatingType.UpdateExtStorage:
                        case UpdatingType.UploadDataForFSTable:
                            DispatchFsRequest(request, doc);
                            break;
                        case UpdatingType.CreateTwoDcomSheets:
                        case UpdatingType.DeleteTwoDcomSheets:
                        case UpdatingType.RenameExistingSheet:
                        case UpdatingType.RefreshTwoDComSheetDetailViews:
                            DispatchTwoDComRequest(request, doc);
                            break;
                    }
                }
                catch (Exception e)
                {
                    TaskDialog.Show("Surface Assistant", e.Message);
                }
            }

            if (refreshPages) RefreshPagesAfterUpdate(doc);
            DebugManager.MethEnd(nameof(UpdateCurrentDocAccordingToStaticDataThisAppInstAndMainPage));
        }

        #endregion

        #region document-side requests (no window)

        /// <summary>Apply: flat-name parameter, reference sheets, FS tables and the flats' edited data stored; flats' data written to their rooms.</summary>
        public static void SaveAllDataToDocument(Document doc)
        {
            var ownerId = doc.ProjectInformation.Id;
            if (m_FlatSurfaceTables != null) FlatSurfacesTableModel.SaveTables(doc, m_FlatSurfaceTables);
            using var t = new Transaction(doc);
            t.Start("tSaveAllDataToExtStorage");

            if (!string.IsNullOrEmpty(CurrentFlatNameParam))
                ExtStorageManager.SetIListStrValue(ownerId, ExtStorParName.TorbeLorRevitFlatNameParamName, doc, new List<string> { CurrentFlatNameParam });
            ExtStorageManager.SetIListStrValue(ownerId, ExtStorParName.CurrentTorbeLor2DEtalonSheetName, doc, new List<string> { Current2DEtalonSheetName ?? "" });
            ExtStorageManager.SetIListStrValue(ownerId, ExtStorParName.CurrentTorbeLor3DEtalonSheetName, doc, new List<string> { Current3DEtalonSheetName ?? "" });

            var flats = CurrentFlatListInst?.Where(x => x.FlatDoc == doc).ToList() ?? new List<Flat>();
            Flat.SaveFlatsExtraDataToExtStorage(doc, flats);
            Flat.WriteFlatsDataToRoomsParameters(flats);
            t.Commit();
        }

        /// <summary>Settings: rooms order and classification, level short names and flat-name parameter stored; flats rebuilt and written to the rooms.</summary>
        public static void SaveSettingsToDocument(Document doc)
        {
            using var t = new Transaction(doc);
            t.Start("tSaveSettings");

            if (CurrentRoomsTableInst != null && CurrentRoomsTableInst.Any())
            {
                OrderedClassifiedRoomsModel.SaveToExtStorage(doc, CurrentRoomsTableInst);
                OrderedClassifiedRoomsModel.WriteToRoomsParameters(doc, CurrentRoomsTableInst);
            }
            if (CurrentLevelTableInst != null && CurrentLevelTableInst.Any())
                CurrentLevelTable.SaveToExtStorage(doc, CurrentLevelTableInst);
            if (!string.IsNullOrEmpty(CurrentFlatNameParam))
                ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFlatNameParamName,
                    doc, new List<string> { CurrentFlatNameParam });

            UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            Flat.WriteFlatsDataToRoomsParameters(CurrentFlatListInst);
            t.Commit();
        }

        /// <summary>The flats rebuilt from the model and their data written into the rooms' parameters.</summary>
        public static void WriteFlatsDataToRooms(Document doc)
        {
            UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            using var t = new Transaction(doc);
            t.Start("tRefreshRoomsSp");
            Flat.WriteFlatsDataToRoomsParameters(CurrentFlatListInst);
            t.Commit();
        }

        /// <summary>The rooms of the current flat selected, or only m_RoomIdForHighlighting when set.</summary>
        public static ICollection<ElementId> HighlightRooms(Document doc)
        {
            var ids = m_RoomIdForHighlighting != null
                ? new List<ElementId> { m_RoomIdForHighlighting }
                : CurrentFlat?.FlatRoomDataTable.Select(x => x.RoomObj.Id).ToList() ?? new List<ElementId>();
            ids = ids.Where(x => doc.GetElement(x) != null).ToList();
            if (!ids.Any()) return ids;

            var uiDoc = new UIDocument(doc);
            uiDoc.Selection.SetElementIds(ids);
            uiDoc.ShowElements(ids);
            return ids;
        }

        /// <summary>Each room of m_RoomIdForDeletingFromFlat leaves its flat: its flat-name parameter and flat data are cleared.</summary>
        public static void RemoveRoomsFromFlat(Document doc)
        {
            var ids = m_RoomIdForDeletingFromFlat.ToList();
            m_RoomIdForDeletingFromFlat.Clear();
            if (string.IsNullOrEmpty(CurrentFlatNameParam) || !ids.Any()) return;

            using var t = new Transaction(doc);
            t.Start("tRemoveRoomFromFlat");
            foreach (var room in ids.Select(doc.GetElement).OfType<Room>())
            {
                room.LookupParameter(CurrentFlatNameParam)?.Set("");
                Flat.WriteFlatDataToRoom(room, null);
            }
            t.Commit();
        }

        /// <summary>A floor plan of the flat's current level cropped to its rooms on that level (1 m margin).</summary>
        public static ViewPlan CreateFlatFloorPlan(Document doc, Flat flat)
        {
            var level = flat?.CurrentLevel;
            if (level == null) return null;
            var box = FlatRoomsBox(flat, level);
            var viewType = ViewUtils.ViewFamilyTypes(doc, ViewFamily.FloorPlan).FirstOrDefault();
            if (box == null || viewType == null) return null;

            using var t = new Transaction(doc);
            t.Start("tCreateFlatDetailView");
            var plan = ViewPlan.Create(doc, viewType.Id, level.Id);
            plan.Name = new SixViewFamilyNamingHelper { Document = doc }.UniqueViewName($"{flat.FlatName} - {LevelShortName(level)}");
            plan.CropBox = box;
            plan.CropBoxActive = true;
            plan.CropBoxVisible = true;
            t.Commit();
            return plan;
        }

        /// <summary>A 3D view boxed to the flat's rooms on its current level, from that level up to the level above.</summary>
        public static View3D CreateFlatThreeDView(Document doc, Flat flat)
        {
            var level = flat?.CurrentLevel;
            if (level == null) return null;
            var box = FlatRoomsBox(flat, level);
            var viewType = ViewUtils.ViewFamilyTypes(doc, ViewFamily.ThreeDimensional).FirstOrDefault();
            if (box == null || viewType == null) return null;

            using (var collector = new FilteredElementCollector(doc))
            {
                var above = collector.OfClass(typeof(Level)).OfType<Level>()
                    .Where(x => x.ProjectElevation > level.ProjectElevation + 1e-6)
                    .OrderBy(x => x.ProjectElevation).FirstOrDefault();
                var top = above?.ProjectElevation ?? level.ProjectElevation + gUtil.ConvertMillimetresToFeet(3000);
                box.Min = new XYZ(box.Min.X, box.Min.Y, level.ProjectElevation);
                box.Max = new XYZ(box.Max.X, box.Max.Y, top);
            }

            using var t = new Transaction(doc);
            t.Start("tCreateFlatThreeDView");
            var view = View3D.CreateIsometric(doc, viewType.Id);
            view.Name = new SixViewFamilyNamingHelper { Document = doc }.UniqueViewName($"{flat.FlatName} - {LevelShortName(level)} - 3D");
            view.SetSectionBox(box);
            view.IsSectionBoxActive = true;
            t.Commit();
            return view;
        }

        private static void ActivateView(Document doc, View view)
        {
            if (view == null) return;
            new UIDocument(doc).ActiveView = view;
        }

        private static BoundingBoxXYZ FlatRoomsBox(Flat flat, Level level) => gUtil.RoomsBox(
            flat.FlatRoomDataTable.Where(x => x.RoomObj.IsValidObject && x.RoomObj.LevelId == level.Id).Select(x => x.RoomObj),
            gUtil.ConvertMillimetresToFeet(1000));

        private static string LevelShortName(Level level) =>
            CurrentLevelTableInst?.FirstOrDefault(x => x.LevelId == (int)level.Id.Value)?.ShortName is string s && s.Length > 0
                ? s
                : level.Name;

        #endregion
    }
}
