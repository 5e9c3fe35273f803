using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using static DorbeRixLibraries.Constants;

namespace DorbeRixLibraries.Geometry
{
    /// <summary>
    /// Geometrical settings of the 2D com robots (plan scale, ...), one string per key, kept in the
    /// extensible storage of the project information.
    /// </summary>
    public class GeometricalSettings
    {
        private Document Document { get; }

        public GeometricalSettings(Document doc)
        {
            Document = doc;
        }

        private IList<string> Stored() =>
            ExtStorageManager.GetIListStrValue(Document.ProjectInformation.Id, ExtStorParName.TorbeLorGeometricalSettings, Document);

        /// <summary>
        /// The stored value, or an empty string when nothing was written under the key.
        /// </summary>
        public string Read(GeometricalSettingsKeys key)
        {
            var stored = Stored();
            return (int)key < stored.Count ? stored[(int)key] : "";
        }

        /// <summary>
        /// Writes the value in a transaction of its own (or in the open one when there is one).
        /// </summary>
        public void WriteWithTransaction(string value, GeometricalSettingsKeys key)
        {
            var stored = Stored().ToList();
            while (stored.Count <= (int)key) stored.Add("");
            stored[(int)key] = value ?? "";
            ExtStorageManager.SetIListStrValue(Document.ProjectInformation.Id, ExtStorParName.TorbeLorGeometricalSettings, Document, stored);
        }
    }
}
