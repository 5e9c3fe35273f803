using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using DorbeRixLibraries.Extensions;
using Newtonsoft.Json;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// Client side of the vendor's server. The base URLs are settings: the environment variables
    /// TORBELOR_SERVER_URL / TORBELOR_SPREADSHEET_URL, else the file TorbeLorServer.settings.json
    /// beside this assembly ({"ServerBaseUrl": "...", "SpreadSheetBaseUrl": "..."}). Without a
    /// setting there is no server address, and every request fails as unreachable.
    /// </summary>
    public static partial class TorbeLorServerConnector
    {
        public const string ServerUrlVariable = "TORBELOR_SERVER_URL";
        public const string SpreadSheetUrlVariable = "TORBELOR_SPREADSHEET_URL";
        public const string SettingsFileName = "TorbeLorServer.settings.json";

        public static HttpClient HttpClient { get; } = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public static string ServerBaseUrl =>
            (Environment.GetEnvironmentVariable(ServerUrlVariable)
             ?? ReadSetting("ServerBaseUrl")
             ?? "").TrimEnd('/');

        /// <summary>
        /// Base of the address a spreadsheet opens at in the browser; the sheet id is appended.
        /// </summary>
        public static string SpreadSheetBaseUrl =>
            Environment.GetEnvironmentVariable(SpreadSheetUrlVariable)
            ?? ReadSetting("SpreadSheetBaseUrl")
            ?? ServerBaseUrl + "/spreadsheets/d/";

        private static string ReadSetting(string key)
        {
            var dir = Path.GetDirectoryName(typeof(TorbeLorServerConnector).Assembly.Location);
            if (string.IsNullOrEmpty(dir)) return null;
            var path = Path.Combine(dir, SettingsFileName);
            if (!File.Exists(path)) return null;
            var settings = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            return settings != null && settings.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value) ? value : null;
        }

        /// <summary>
        /// Opens the mail client with a mail to the given address. The body may already hold
        /// URL-encoded parts (%0D%0A), so it is passed as is; with addExtraData the project data
        /// are appended.
        /// </summary>
        public static void CallEmailClient(EmailExtraDataModel extraData, string subjectPrefix, string to, string body, bool addExtraData)
        {
            var link = MailtoLink(extraData, subjectPrefix, to, body, addExtraData);
            DebugManager.VarValue(nameof(CallEmailClient), link);
            link.OpenAsUrlInBrowser();
        }

        public static string MailtoLink(EmailExtraDataModel extraData, string subjectPrefix, string to, string body, bool addExtraData)
        {
            var subject = (subjectPrefix ?? "") + (extraData?.Subject ?? "");
            var text = body ?? "";
            if (addExtraData && extraData != null)
                text += "%0D%0A%0D%0A" + Uri.EscapeDataString(extraData.Details.Replace("\n", "\r\n"));
            return "mailto:" + (to ?? "") + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + text;
        }
    }
}
