using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace DorbeRixLibraries
{
    /// <summary>
    /// Keys of the string lists the add-in keeps on an element (the project information) of a document.
    /// </summary>
    public enum ExtStorParName
    {
        TorbeLorRevitFileGUID_2,
        TorbeLorRevitFlatNameParamName,
        CurrentTorbeLor2DEtalonSheetName,
        CurrentTorbeLor3DEtalonSheetName,
        TorbeLorFlatSurfaceCodeNames,
        TorbeLorFlatSurfaceTableNames,
        TorbeLorRoomsOrder,
        TorbeLorHabitableRoomNames,
        TorbeLorLevelShortNames,
        TorbeLorFlatsExtraData,
        TorbeLorEnablingString,
        TorbeLorRobotSettings,
        TorbeLorGeometricalSettings
    }

    /// <summary>
    /// Lists of strings stored in the document's extensible storage, one array field per key.
    /// </summary>
    public static class ExtStorageManager
    {
        private static readonly Guid SchemaGuid = new Guid("6a1d3c52-2f0b-4d7e-9a41-5c3e8b7d2f11");
        private const string SchemaName = "TorbeLorDataStorage";

        private static Schema GetOrCreateSchema()
        {
            var schema = Schema.Lookup(SchemaGuid);
            if (schema != null) return schema;

            var builder = new SchemaBuilder(SchemaGuid);
            builder.SetReadAccessLevel(AccessLevel.Public);
            builder.SetWriteAccessLevel(AccessLevel.Public);
            builder.SetSchemaName(SchemaName);
            foreach (ExtStorParName key in Enum.GetValues(typeof(ExtStorParName)))
            {
                builder.AddArrayField(key.ToString(), typeof(string));
            }
            return builder.Finish();
        }

        /// <summary>
        /// The stored list, or an empty list when the element, the entity or the key holds nothing.
        /// </summary>
        public static IList<string> GetIListStrValue(ElementId ownerId, ExtStorParName key, Document doc)
        {
            var element = doc?.GetElement(ownerId);
            if (element == null) return new List<string>();

            var schema = GetOrCreateSchema();
            var entity = element.GetEntity(schema);
            if (entity == null || !entity.IsValid()) return new List<string>();

            var values = entity.Get<IList<string>>(schema.GetField(key.ToString()));
            return values?.ToList() ?? new List<string>();
        }

        /// <summary>
        /// Writes the list under the key; when no transaction is open it runs in its own one.
        /// </summary>
        public static void SetIListStrValue(ElementId ownerId, ExtStorParName key, Document doc, List<string> values)
        {
            var element = doc?.GetElement(ownerId);
            if (element == null) return;

            if (doc.IsModifiable)
            {
                WriteEntity(element, key, values);
                return;
            }

            using (var t = new Transaction(doc))
            {
                t.Start("tTorbeLorExtStorage");
                WriteEntity(element, key, values);
                t.Commit();
            }
        }

        private static void WriteEntity(Element element, ExtStorParName key, List<string> values)
        {
            var schema = GetOrCreateSchema();
            var entity = element.GetEntity(schema);
            if (entity == null || !entity.IsValid()) entity = new Entity(schema);

            IList<string> stored = (values ?? new List<string>()).Select(x => x ?? "").ToList();
            entity.Set(schema.GetField(key.ToString()), stored);
            element.SetEntity(entity);
        }
    }
}
