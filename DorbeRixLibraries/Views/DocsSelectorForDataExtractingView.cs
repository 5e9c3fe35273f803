/*
 * Shows the given document entries in a table window with two columns: an editable "Envoyer" check
 * column bound by path to Checked, and a read-only column bound to Title.
 */
using System.Collections.ObjectModel;
using DorbeRixLibraries.Models;

namespace DorbeRixLibraries.Views
{
    /// <summary>Ticks the documents (host and loaded links) whose data are sent.</summary>
    public class DocsSelectorForDataExtractingView : TableEditWindow
    {
        public DocsSelectorForDataExtractingView(ObservableCollection<DocsSelectorForDataExtractingModel> models)
            : base("Documents", "Cochez les documents dont les données sont envoyées.", models, new[]
            {
                new Column { Header = "Envoyer", Path = nameof(DocsSelectorForDataExtractingModel.Checked), IsCheckBox = true },
                new Column { Header = "Document", Path = nameof(DocsSelectorForDataExtractingModel.Title), IsReadOnly = true }
            })
        {
        }
    }
}
