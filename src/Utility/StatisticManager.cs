using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using DorbeRixLibraries;
using DorbeRixLibraries.Models;
using DorbeRixLibraries.Views;

namespace DorbeRix.Utility
{
    /// <summary>
    /// Usage statistics and licence identity of one document: the GUID pair kept in the document's
    /// storage, the counters of the robots used, and the request sent to the server with them.
    /// </summary>
    public class StatisticManager
    {
        public StatisticManager(Document doc)
        {
            Doc = doc;
            var stored = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, doc);
            if (stored.Count == 2 && stored[0].Length > 0)
            {
                RevitFileGuid = stored[0];
                RevitFileGuidOld = stored[1];
            }
        }

        public Document Doc { get; }
        public string RevitFileGuid { get; private set; } = "";
        public string RevitFileGuidOld { get; private set; } = "";
        public string TemporaryGuid { get; set; } = "";
        public string EnablingStringReply { get; set; }
        public string SetNewGuid { get; set; } = "";
        public string CommentsFromTorbelorServer { get; set; } = "";

        public int UseSAs { get; set; }
        public int UseSAn { get; set; }
        public int Use2DComRobot { get; set; }
        public int UseObjectExplorerRobot { get; set; }

        /// <summary>
        /// The query of the licence request: the GUIDs, the project data named in the consent
        /// dialog (file, organisation, building, project, status, address, levels, areas, flats),
        /// the usage counters and the instances created.
        /// </summary>
        public string CreateParameterRequestString()
        {
            var info = Doc.ProjectInformation;
            var rooms = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Rooms)
                .WhereElementIsNotElementType().OfType<Room>().ToList();
            var levelCount = new FilteredElementCollector(Doc).OfClass(typeof(Level)).Count();
            var flats = ThisApplication.CurrentFlatListInst?.Where(x => x.HabSurfDouble > 0).ToList() ?? new List<Flat>();
            var parameters = new List<KeyValuePair<string, string>>
            {
                new("guid", RevitFileGuid),
                new("oldGuid", RevitFileGuidOld),
                new("tempGuid", TemporaryGuid),
                new("file", Doc.Title),
                new("organisation", info.OrganizationName),
                new("building", info.BuildingName),
                new("project", info.Name),
                new("number", info.Number),
                new("client", info.ClientName),
                new("status", info.Status),
                new("address", info.Address),
                new("levels", levelCount.ToString()),
                new("roomsArea", rooms.Sum(x => x.Area).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)),
                new("flats", flats.Count.ToString()),
                new("habArea", flats.Sum(x => x.HabSurfDouble).ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)),
                new("useSAs", UseSAs.ToString()),
                new("useSAn", UseSAn.ToString()),
                new("use2DCom", Use2DComRobot.ToString()),
                new("useObjectExplorer", UseObjectExplorerRobot.ToString()),
                new("instances", new InstancesCreated().InstancesCreatedStr),
                new("version", typeof(StatisticManager).Assembly.GetName().Version?.ToString())
            };
            return string.Join("&", parameters.Select(x => x.Key + "=" + Uri.EscapeDataString(x.Value ?? "")));
        }

        public void ShowServerComments(InfiniteProgressVisualizerView owner)
        {
            if (string.IsNullOrWhiteSpace(CommentsFromTorbelorServer)) return;
            System.Windows.MessageBox.Show(owner, ServerCommentsText(), "TorbeLor",
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
        }

        /// <summary>
        /// The server's comment with the file title in place of the placeholder and the %%
        /// marks around mail addresses removed.
        /// </summary>
        public string ServerCommentsText()
        {
            return CommentsFromTorbelorServer
                .Replace(EnablingManager.RevitFileTitleSymbol, Doc.Title)
                .Replace("%%", "");
        }

        public EmailExtraDataModel InitEmailExtraData()
        {
            var info = Doc.ProjectInformation;
            return new EmailExtraDataModel
            {
                FileTitle = Doc.Title,
                ProjectName = info.Name,
                ProjectNumber = info.Number,
                ProjectAddress = info.Address,
                ClientName = info.ClientName,
                RevitFileGuid = RevitFileGuid,
                UserName = Environment.UserName,
                AddInVersion = typeof(StatisticManager).Assembly.GetName().Version?.ToString()
            };
        }

        /// <summary>
        /// When the server asked for a new identifier (SetNewGuid "1"), the temporary GUID becomes
        /// the file's GUID and the previous one is kept as the old one, in the document's storage.
        /// </summary>
        public static void ResetGuid(Document doc, StatisticManager statisticManager)
        {
            if (statisticManager.SetNewGuid != "1") return;

            var stored = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, doc);
            var oldGuid = stored.Count > 0 && stored[0].Length > 0 ? stored[0] : statisticManager.RevitFileGuid;
            var newGuid = statisticManager.TemporaryGuid;

            using (var t = new Transaction(doc))
            {
                t.Start("tResetTorbeLorGuid");
                ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRevitFileGUID_2, doc,
                    new List<string> { newGuid, oldGuid });
                t.Commit();
            }

            ThisApplication.m_RevitFileGUID = newGuid;
            ThisApplication.m_RevitFileGUIDold = oldGuid;
            statisticManager.RevitFileGuid = newGuid;
            statisticManager.RevitFileGuidOld = oldGuid;
            statisticManager.TemporaryGuid = "";
            statisticManager.SetNewGuid = "";
            DorbeRixLibraries.DebugManager.VarValue(nameof(ResetGuid), newGuid);
        }

        /// <summary>
        /// Keeps the server's last code for the file and the time of the check in the document's
        /// storage. It is a record only: the check asks the server again for each new manager.
        /// </summary>
        public static void WriteEnablingStringToExtStr(string enablingString, Document doc)
        {
            using (var t = new Transaction(doc))
            {
                t.Start("tTorbeLorEnablingString");
                ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorEnablingString, doc,
                    new List<string> { enablingString, DateTime.Now.ToString("yyyy-MM-dd_HH:mm") });
                t.Commit();
            }
        }
    }
}
