/*
 * Keeps string settings per key in one JSON dictionary, stored as the first string of a list in
 * the extensible storage of the project information. Read and Write both go through ReadAll, so
 * every Write rewrites the whole dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json;

namespace DorbeRixLibraries.Models
{
    /// <summary>
    /// Robot settings in the document: one JSON object in the extensible storage of the project
    /// information, one entry (itself JSON) per key.
    /// </summary>
    internal static class SettingsStorage
    {
        private static Dictionary<string, string> ReadAll(Document doc)
        {
            var json = ExtStorageManager.GetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRobotSettings, doc).FirstOrDefault();
            if (string.IsNullOrEmpty(json)) return new Dictionary<string, string>();
            // An empty store gives an empty dictionary, and a stored literal null deserializes to
            // null, hence the fallback.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(json) ?? new Dictionary<string, string>();
        }

        public static string Read(Document doc, string key)
        {
            if (doc == null || !doc.IsValidObject) return "";
            return ReadAll(doc).TryGetValue(key, out var json) ? json : "";
        }

        public static void Write(Document doc, string key, string json)
        {
            var all = ReadAll(doc);
            // Other keys are kept unchanged; an existing key is overwritten.
            all[key] = json;
            ExtStorageManager.SetIListStrValue(doc.ProjectInformation.Id, ExtStorParName.TorbeLorRobotSettings, doc,
                new List<string> { JsonConvert.SerializeObject(all) });
        }
    }
}
