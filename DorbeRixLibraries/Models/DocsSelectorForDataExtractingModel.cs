/*
 * Lists the documents an export can read. The host comes first and is checked by default, followed
 * by each loaded link document, unchecked, whose title gets a " (lien)" suffix.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorbeRixLibraries.Models
{
    /// <summary>A document whose data may be extracted: the host document or one of its loaded links.</summary>
    public class DocsSelectorForDataExtractingModel
    {
        public DocsSelectorForDataExtractingModel(Document document, bool isLink)
        {
            Document = document;
            IsLink = isLink;
            Checked = !isLink;
        }

        public Document Document { get; }
        public bool IsLink { get; }
        public bool Checked { get; set; }
        public string Title => IsLink ? $"{Document.Title} (lien)" : Document.Title;

        public static ObservableCollection<DocsSelectorForDataExtractingModel> InitModels(Document host)
        {
            var models = new ObservableCollection<DocsSelectorForDataExtractingModel>();
            // A null or invalid host yields an empty collection; otherwise the host is always the
            // first entry.
            if (host == null || !host.IsValidObject) return models;
            models.Add(new DocsSelectorForDataExtractingModel(host, false));
            using var collector = new FilteredElementCollector(host);
            // GetLinkDocument gives null for links that are not loaded, and those are dropped.
            // Distinct keeps one entry when several instances place the same link document.
            foreach (var linkDoc in collector.OfClass(typeof(RevitLinkInstance)).Cast<RevitLinkInstance>()
                         .Select(x => x.GetLinkDocument()).Where(x => x != null && x.IsValidObject).Distinct())
            {
                models.Add(new DocsSelectorForDataExtractingModel(linkDoc, true));
            }
            return models;
        }
    }
}
