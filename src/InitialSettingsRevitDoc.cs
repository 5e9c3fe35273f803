/*
 * Prepares an opened Revit document for the add-in and clears that state again.
 * SetupOpenedDocumentWithTorbeLorData first resets the static fields on ThisApplication through
 * SetZeroStage. It then creates the shared parameters in one transaction and reads values saved in
 * the extensible storage of the project information element back into those fields.
 * GetAgreementForSharingData runs the same stored file GUID check, and when that check fails it
 * may ask the user with a task dialog. DeActivateTorbeLorRibbonPanel closes the open forms, resets
 * the state and can save the current document. All of this goes through ThisApplication's static
 * fields, so the reset has to come before the reads that refill them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using DorbeRix.Forms.ProgressForm;
using DorbeRixLibraries;
using static DorbeRixLibraries.Constants;
using static DorbeRixLibraries.Flat;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Utils;

namespace DorbeRix
{
    public class InitialSettingsRevitDoc
    {
        /// <summary>
        /// Creates two groups of shared parameters inside one transaction and returns true only if
        /// both calls succeed. The second group is still attempted when the first has failed,
        /// because the results are combined with &amp;= rather than by returning early. Any false
        /// rolls back the whole transaction, so the document never keeps only one of the two
        /// groups.
        /// </summary>
        public static bool CreateTorbeLorSharedParametersNew(
            Document doc,
            AbortHandler abortHandler = null)
        {
            DebugManager.MethStart("CreateTorbeLorSharedParametersNew");
            var result = true;
            using (Transaction tCreateTorbeLorSPs = new Transaction(doc))
            {
                // Revit allows document changes only inside a started transaction, so parameter
                // creation has to come after Start.
                tCreateTorbeLorSPs.Start("tCreateTorbeLorSPs");
                result = SPManager.CreateBunchSharedParametersByParametersGroupName(
                    doc,
                    SPManager.TorbeLorSpGroupNames.SpaceSurfaceArea,
                    abortHandler,
                    true);
                result &= SPManager.CreateBunchSharedParametersByParametersGroupName(
                    doc,
                    SPManager.TorbeLorSpGroupNames.ScheduleSurfaceAnalyze,
                    abortHandler,
                    false);

                // Rolling back here discards the first group together with the second, so a later
                // retry starts from a document that has neither group.
                if (!result)
                {
                    tCreateTorbeLorSPs.RollBack();
                }
                else
                {
                    tCreateTorbeLorSPs.Commit();
                }
            }

            DebugManager.MethEnd("CreateTorbeLorSharedParametersNew");

            return result;
        }

        /// <summary>
        /// Reads five kinds of stored values keyed on the project information element into
        /// ThisApplication's static fields: the file GUID pair, the flat name parameter, the 2D and
        /// 3D sheet numbers, and the paired flat surface code and table names. If a read throws,
        /// its error is shown in a dialog and the list stays empty, so that section is skipped.
        /// onlyReadNoUpdates only skips the final rebuild of the level, room and flat tables. The
        /// GUID write in the else branch below still happens when it is true.
        /// </summary>
        public static void ReadDataFromExtStorageAndInitVariables(
            Document doc,
            bool onlyReadNoUpdates = false)
        {
            DebugManager.MethStart(nameof(ReadDataFromExtStorageAndInitVariables));
            DebugManager.VarValue("doc.ProjectInformation.Id", doc.ProjectInformation.Id.ToString());

            if (doc.IsValidObject == false) return;

            IList<string> dataStrList = new List<string>();
            try
            {
                dataStrList = ExtStorageManager.GetIListStrValue(
                    doc.ProjectInformation.Id,
                    ExtStorParName.TorbeLorRevitFileGUID_2,
                    doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }

            /******* TorbeLor Revit File GUID *******/
            if (dataStrList != null &&
                dataStrList.Count == 2 &&
                dataStrList[0].Length > 0)
            {
                // The stored pair is accepted only when it has exactly two entries and a non-empty
                // first one. For example ["a1b2", ""] is accepted with an empty old GUID, while a
                // single-entry list or ["", "x"] falls to the else branch and gets a fresh GUID.
                ThisApplication.m_RevitFileGUID = dataStrList[0];
                DebugManager.VarValue(nameof(ThisApplication.m_RevitFileGUID), dataStrList[0]);
                ThisApplication.m_RevitFileGUIDold = dataStrList[1];
                DebugManager.VarValue(nameof(ThisApplication.m_RevitFileGUIDold), dataStrList[1]);
            }
            else
            {
                // на время обновления стоит остановить ивенты.
                try
                {
                    ThisApplication.m_thisUIapp.Application.DocumentChanged -= ThisApplication.Application_onDocumentChanged;
                }
                catch
                {
                    TaskDialog.Show("Surface Assistant", "Can not unsubscribe to 'Application_onDocumentChanged'.");
                }
                DebugManager.VarValue(nameof(ThisApplication.Application_onDocumentChanged), "unsubscribed");

                // update ExtStor
                try
                {
                    // The empty placeholder keeps the written list at exactly two entries, so the
                    // next read passes the Count == 2 check above.
                    const string emptyString = "";
                    var strListForUpdate = new List<string>();
                    // The new GUID is assigned to the static field before the write, so it stays
                    // in memory even when the write below throws.
                    ThisApplication.m_RevitFileGUID = Guid.NewGuid().ToString();

                    strListForUpdate.Add(ThisApplication.m_RevitFileGUID);
                    // SetZeroStage runs before this method in SetupOpenedDocumentWithTorbeLorData
                    // and clears m_RevitFileGUIDold, so on that path the second slot is written
                    // empty.
                    if (ThisApplication.m_RevitFileGUIDold != null && ThisApplication.m_RevitFileGUIDold.Length > 0)
                    {
                        strListForUpdate.Add(ThisApplication.m_RevitFileGUIDold);
                    }
                    else
                    {
                        strListForUpdate.Add(emptyString);
                    }

                    // Writes the pair [new GUID, old GUID or empty] under the same storage key
                    // that the check above reads.
                    ExtStorageManager.SetIListStrValue(
                        doc.ProjectInformation.Id,
                        ExtStorParName.TorbeLorRevitFileGUID_2,
                        doc,
                        strListForUpdate);
                    DebugManager.VarValue(nameof(ThisApplication.m_RevitFileGUID), strListForUpdate[0]);
                    DebugManager.VarValue(nameof(ThisApplication.m_RevitFileGUIDold), strListForUpdate[1]);
                }
                catch (Exception e)
                {
                    TaskDialog.Show("UpdateExtStor", e.Message);
                }

                // возобновить ивенты
                try
                {
                    // Resubscribing sits in its own try block after the caught write, so the
                    // handler is attached again even when the storage update fails.
                    ThisApplication.m_thisUIapp.Application.DocumentChanged += ThisApplication.Application_onDocumentChanged;
                }
                catch
                {
                    TaskDialog.Show("Surface Assistant", "Can not subscribe to 'Application_onDocumentChanged'.");
                }
                DebugManager.VarValue(nameof(ThisApplication.Application_onDocumentChanged), "subscribed");
            }

            /******* FlatNameParam *******/
            IList<string> curFlatNameParamList = new List<string>();

            try
            {
                curFlatNameParamList = ExtStorageManager.GetIListStrValue(
                doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorRevitFlatNameParamName,
                doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }
            // string.Any() is true only for a string with at least one character, so an empty
            // first entry leaves CurrentFlatNameParam unchanged. Only the first entry is used.
            if (curFlatNameParamList != null &&
                curFlatNameParamList.Any() &&
                curFlatNameParamList[0].Any())
            {
                ThisApplication.CurrentFlatNameParam = curFlatNameParamList[0];
                DebugManager.VarValue(nameof(ThisApplication.CurrentFlatNameParam), curFlatNameParamList[0]);
            }

            /******* Current 2DEtalonSheetName *******/
            IList<string> cur2DEtalonSheet = new List<string>();

            try
            {
                cur2DEtalonSheet = ExtStorageManager.GetIListStrValue(
                doc.ProjectInformation.Id,
                ExtStorParName.CurrentTorbeLor2DEtalonSheetName,
                doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }
            if (cur2DEtalonSheet != null &&
                cur2DEtalonSheet.Any() &&
                cur2DEtalonSheet[0].Any())
            {
                // The stored sheet number is applied only if a sheet with exactly that number
                // still exists. string.Equals compares case-sensitively, so a sheet that was
                // deleted or renumbered leaves Current2DEtalonSheetName as it was, which is empty
                // after SetZeroStage.
                using var collector = new FilteredElementCollector(doc);
                var curDoc2DEtalonSheet = collector.OfCategory(BuiltInCategory.OST_Sheets)
                    .WhereElementIsNotElementType()
                    .Cast<ViewSheet>()
                    .FirstOrDefault(a => string.Equals(a.SheetNumber, cur2DEtalonSheet[0]));

                if (curDoc2DEtalonSheet != null)
                {
                    DebugManager.VarValue("2D sheet.SheetNumber", curDoc2DEtalonSheet.SheetNumber);
                    ThisApplication.Current2DEtalonSheetName = curDoc2DEtalonSheet.SheetNumber;
                }
            }

            /******* Current 3DEtalonSheetName *******/
            IList<string> cur3DEtalonSheet = new List<string>();

            try
            {
                cur3DEtalonSheet = ExtStorageManager.GetIListStrValue(
                doc.ProjectInformation.Id,
                ExtStorParName.CurrentTorbeLor3DEtalonSheetName,
                doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }
            if (cur3DEtalonSheet != null &&
                cur3DEtalonSheet.Any() &&
                cur3DEtalonSheet[0].Any())
            {
                // Same lookup as for the 2D sheet: a stored 3D sheet number with no matching sheet
                // in the document is ignored.
                using var collector = new FilteredElementCollector(doc);
                var curDoc3DEtalonSheet = collector.OfCategory(BuiltInCategory.OST_Sheets)
                    .WhereElementIsNotElementType()
                    .Cast<ViewSheet>()
                    .FirstOrDefault(a => string.Equals(a.SheetNumber, cur3DEtalonSheet[0]));

                if (curDoc3DEtalonSheet != null)
                {
                    ThisApplication.Current3DEtalonSheetName = curDoc3DEtalonSheet.SheetNumber;
                    DebugManager.VarValue("3D sheet.SheetNumber", curDoc3DEtalonSheet.SheetNumber);
                }
            }

            /******* TorbeLorFlatSurfaceTables *******/
            IList<string> flatSurfaceCodeNamesList = new List<string>();

            try
            {
                flatSurfaceCodeNamesList = ExtStorageManager.GetIListStrValue(
                doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorFlatSurfaceCodeNames,
                doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }

            IList<string> flatSurfaceTableNamesList = new List<string>();

            try
            {
                flatSurfaceTableNamesList = ExtStorageManager.GetIListStrValue(
                doc.ProjectInformation.Id,
                ExtStorParName.TorbeLorFlatSurfaceTableNames,
                doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }

            // Both lists must be non-empty and of equal length, because they are paired by index.
            // For example, codes [A, B] and tables [T1, T2] add A→T1 and B→T2. Entries go into the
            // existing dictionary, which SetZeroStage replaces with an empty one. Dictionary.Add
            // throws on a key that is already present, and nothing in this method catches that.
            if (flatSurfaceCodeNamesList != null &&
                flatSurfaceCodeNamesList.Any() &&
                flatSurfaceTableNamesList != null &&
                flatSurfaceTableNamesList.Any() &&
                flatSurfaceCodeNamesList.Count == flatSurfaceTableNamesList.Count)
            {
                for (var i = 0; i < flatSurfaceTableNamesList.Count; i++)
                {
                    ThisApplication.m_FlatSurfaceTables.Add(
                        flatSurfaceCodeNamesList[i],
                        flatSurfaceTableNamesList[i]);
                }
            }

            if (onlyReadNoUpdates) return;

            // Rebuilds the level, room and flat tables from the model and storage. The flat list
            // receives the current CurrentFlatListInst, which is null after SetZeroStage.
            ThisApplication.CurrentLevelTableInst = CurrentLevelTable.InitFromModelAndUpdateFromExtStorage(doc);
            ThisApplication.CurrentRoomsTableInst = OrderedClassifiedRoomsModel.InitFromModelAndUpdateFromExtStorage(doc);
            ThisApplication.CurrentFlatListInst = Flat.InitFromModelAndUpdateFromExtStorage(
                doc,
                ThisApplication.CurrentFlatListInst,
                true);

            // Static data and the main page are refreshed only after the tables above have been
            // rebuilt, so they show the new tables.
            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(doc);
            ThisApplication.UpdateMainPageInstWithAllStaticDataThisAppInst();

            DebugManager.MethEnd(nameof(ReadDataFromExtStorageAndInitVariables));
        }

        /// <summary>
        /// Returns false for a null or invalid document. Otherwise it runs reset, static-data
        /// refresh, shared-parameter creation, storage read and main-page update, in that order.
        /// The result comes only from parameter creation: the storage read still runs when creation
        /// has failed, and it does not affect the return value. The progress increments add up to 1
        /// + 9 + 22 + 33 + 8 = 73.
        /// </summary>
        public static bool SetupOpenedDocumentWithTorbeLorData(
            Document doc,
            AbortHandler abortHandler = null,
            ProgressForm progressVisualizer = null)
        {
            if (doc == null) return false;
            if (doc.IsValidObject == false) return false;

            DebugManager.MethStart("SetupOpenedDocumentWithTorbeLorData");
            DebugManager.VarValue("doc.Title", doc.Title);

            var result = true;

            // Clearing first means that no GUID, sheet name or table from a previously handled
            // document carries over into the reads below.
            SetZeroStage();

            ThisApplication.UpdateAllStaticDataThisAppInstForCurrentDoc(doc);

            progressVisualizer?.Increment(1);

            result = CreateTorbeLorSharedParametersNew(doc, abortHandler);

            progressVisualizer?.Increment(9);

            ReadDataFromExtStorageAndInitVariables(doc);

            progressVisualizer?.Increment(22);

            progressVisualizer?.Increment(33);

            ThisApplication.UpdateMainPageInstWithAllStaticDataThisAppInst();
            progressVisualizer?.Increment(8);

            DebugManager.MethEnd("SetupOpenedDocumentWithTorbeLorData");
            return result;
        }

        public static void SetAccessibilityRibbonItems()
        {
            DebugManager.MethStart(nameof(SetAccessibilityRibbonItems));
        }

        /// <summary>
        /// Returns true without any dialog when a stored GUID pair passes the same test as in
        /// ReadDataFromExtStorageAndInitVariables and askAlways is false. It returns false for a
        /// null or invalid document, or when showInitForm is false and no dialog may be shown.
        /// Otherwise the user's choice decides the result. It only reads storage and never writes
        /// it, so consent itself leaves nothing in storage.
        /// </summary>
        public static bool GetAgreementForSharingData(
            Document doc,
            bool showInitForm,
            bool askAlways = false)
        {
            if (doc == null || doc.IsValidObject == false) return false;

            IList<string> dataStrList = new List<string>();
            try
            {
                dataStrList = ExtStorageManager.GetIListStrValue(
                    doc.ProjectInformation.Id,
                    ExtStorParName.TorbeLorRevitFileGUID_2,
                    doc);
            }
            catch (Exception e)
            {
                TaskDialog.Show("ReadDataFromExtStorageAndInitVariables", e.Message);
            }

            /******* TorbeLor Revit File GUID *******/
            if (dataStrList != null &&
                dataStrList.Count == 2 &&
                dataStrList[0].Length > 0 &&
                (askAlways == false))
            {
                return true;
            }
            

            if (showInitForm == false) return false;


            //https://forums.autodesk.com/t5/revit-api-forum/taskdialog-checkbox/td-p/5467257
            var tD = new TaskDialog("MidaZa Confidentialité");
            // With TitleAutoPrefix off, Revit shows the caption exactly as given, without adding
            // the add-in name in front of it.
            tD.TitleAutoPrefix = false;
            tD.MainContent = "TorbeLor fonctionne par projet et l'utilisation de TorbeLor Surface Assistant est gratuite " +
                "pendant le 1" +
                "er mois pour tous les projets." +
                "\n\nAUCUNE DONNEE GRAPHIQUE N'EST COLLECTEE." +
                "\n\nPour identifier une licence par rapport à un projet, nous collectons quelques données propres au projet : " +
                "\n- le nom du fichier Revit," +
                "\n- le nom de l'organisation," +
                "\n- le nom du bâtiment," +
                "\n- le nom et le numero du projet," +
                "\n- l'état du projet," +
                "\n- l'adresse du projet," +
                "\n\n- le nombre de niveaux," +
                "\n- la surface de toutes les pièces," +
                "\n- la surface habitable/utile (données identifiées par le Robot Surface Analyste)," +
                "\n- le nombre de logements/Zones (données identifiées par le Robot Surface Analyste)." +
                "\n\nMidaZa garantit :" +
                "\n- que ces données resteront confidentielles," +
                "\n- que ces données ne seront jamais communiquées à des tiers (y compris Autodesk)." +
                "\n\nMidaZa s'engage à :" +
                "\n- à détruire ces informations sur simple demande," +
                "\n- à vous communiquer la totalité des informations collectées sur simple demande (Email ou Courrier)," +
                "\n- à stocker ces informations exclusivement sur des serveurs européens.\n";
            tD.AddCommandLink(
                TaskDialogCommandLinkId.CommandLink1,
                "J'accepte de partager ces informations");
            tD.AddCommandLink(
                TaskDialogCommandLinkId.CommandLink2,
                "Je préfère travailler sans l'assistance des robots TorbeLor");
            tD.CommonButtons = TaskDialogCommonButtons.Close;
            // Close is the default and the only common button, so closing the dialog or pressing
            // Enter gives a result other than CommandLink1 and the method returns false.
            tD.DefaultButton = TaskDialogResult.Close;

            var result = tD.Show();

            // Only the first command link counts as consent; the second link and Close both return
            // false.
            return TaskDialogResult.CommandLink1 == result;
        }

        /// <summary>
        /// Closes both container forms if they are open, hides the pages and resets every
        /// per-document static field. It then saves the current document unless saveCurDoc is false
        /// or no current document is set. A failed save is shown in a dialog instead of being
        /// thrown.
        /// </summary>
        public static void DeActivateTorbeLorRibbonPanel(bool saveCurDoc = true)
        {
            ThisApplication.m_2DcomContainerForm?.Close();
            ThisApplication.m_FSContainerForm?.Close();

            ConditionsCheker.HidePages();

            ThisApplication.m_RibItemsEnabled = "100000000000000";
            SetAccessibilityRibbonItems();
            SetZeroStage();

            // Save current doc for refresh interface. В рабочем режиме это НЕ нужно!
            try
            {
                if (ThisApplication.m_CurrentDoc != null && saveCurDoc) ThisApplication.m_CurrentDoc.Save();
            }
            catch (Exception e)
            {
                TaskDialog.Show("TorbeLor-Arch. Assistant", e.Message);
            }
        }

        /// <summary>
        /// Resets every per-document static field on ThisApplication. Strings become empty and form
        /// and selection references become null. Collections are replaced with new empty instances,
        /// so later code can call Add without null checks. The robot call counters are initialised
        /// again. SetupOpenedDocumentWithTorbeLorData and DeActivateTorbeLorRibbonPanel both call
        /// it.
        /// </summary>
        public static void SetZeroStage()
        {
            ThisApplication.m_RibItemsEnabled = "100000000000000";
            ThisApplication.m_RevitFileGUIDold = "";
            ThisApplication.m_RevitFileGUID = "";
            ThisApplication.CurrentFlatNameParam = "";
            ThisApplication.Current2DEtalonSheetName = "";
            ThisApplication.Current3DEtalonSheetName = "";
            ThisApplication.CurrentFlat = null;
            ThisApplication.m_FSContainerForm = null;
            ThisApplication.m_dgr_FlatSurfacesTable = null;
            ThisApplication.m_frmTwoDcomInst = null;
            ThisApplication.m_currentBaseTwoDcomSheet = null;

            ThisApplication.CurrentLevelTableInst = new List<CurrentLevelTable>();
            ThisApplication.CurrentRoomsTableInst = new List<OrderedClassifiedRoomsModel>();
            ThisApplication.CurrentFlatRoomDataInst = new List<FlatRoomData>();
            ThisApplication.CurrentFlatExtraDataInst = new List<FlatExtraData>();

            // Left null rather than empty; ReadDataFromExtStorageAndInitVariables passes this
            // value as the previous flat list to Flat.InitFromModelAndUpdateFromExtStorage.
            ThisApplication.CurrentFlatListInst = null;

            ThisApplication.CurrentTextRoomParamNameList = new List<string>();
            ThisApplication.CurrentYesNoRoomParamNameList = new List<string>();
            ThisApplication.CurrentSurfacesRoomParamNameList = new List<string>();
            ThisApplication.Current2DSheetEtalonNameList = new List<string>();
            ThisApplication.Current3DSheetEtalonNameList = new List<string>();

            ThisApplication.m_FlatSurfaceTables = new Dictionary<string, string>();

            ThisApplication.LastDateTimeChecked = DateTime.MinValue;
            ThisApplication.CountRobotCallsList = CountRobotCalls.Init();

            ThisApplication.NeedRefreshRoomSp = false;
        }
    }
}
