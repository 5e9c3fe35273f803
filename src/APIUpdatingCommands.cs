/*
 * Declares the kinds of update the main page can request, as an enum nested in
 * APIUpdatingCommands. Only names are given, so the members take implicit values counting up from
 * 0 in declaration order.
 */
using Autodesk.Revit.Attributes;

namespace DorbeRix
{
    public class APIUpdatingCommands
    {
        /// <summary>
        /// SaveAllDataToExtStorage is 0 and UpdateHabitableForRoom is 26. Adding or moving a member
        /// anywhere but the end renumbers every member after it, which matters wherever these
        /// values are stored or compared as integers.
        /// </summary>
        public enum UpdatingTypeFromMainPage
        {
            SaveAllDataToExtStorage,
            Settings,
            Flats,
            SetActiveSheet,
            CreateDetailView,
            CreateTwoDcomSheets,
            DeleteTwoDcomSheets,
            RefreshBaseTwoDcomSheets,
            RefreshBaseExtStorWithGeomSet,
            SetInitialLocViewScaleValue,
            OpenTemplateViewDialogWindow,
            OpenTypePropertiesDialogWindow,
            OpenFamilyEditorWindow,
            DuplicateBaseTwoDcomSheet,
            CreateThreeDView,
            HighlightFlat,
            RemoveRoomFromFlat,
            UpdateCurrentFlat,
            UpdateCurrentFlatName,
            UpdateAllFlat,
            UpdateExtStorage,
            UploadDataForFSTable,
            RenameExistingSheet,
            InitTwoDComSheetCommand,
            ResetGuid,
            RefreshTwoDComSheetDetailViews,
            UpdateHabitableForRoom
        }
    }
}
