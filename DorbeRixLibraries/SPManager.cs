/*
 * Defines the add-in's shared parameters in one table (name, value kind, group, categories) and
 * creates, binds, checks, reads and writes them. Every creation path ends in
 * CreateAndBindSharedParameter. That method points the application at a temporary shared parameter
 * file, finds or creates the group and the definition there, merges the requested categories into
 * any existing binding, and then inserts or reinserts the binding. Writes convert a string value
 * according to SpKind, so callers always pass text, with areas in square metres. Creation and
 * binding run inside a transaction that the caller has opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Autodesk.Revit.DB;
using DorbeRixLibraries.Utils;

namespace DorbeRixLibraries
{
    /// <summary>
    /// The add-in's shared parameters: their definitions (a code table), creation, binding, reading and writing.
    /// </summary>
    public static partial class SPManager
    {
        /// <summary>
        /// The ToString() of these values is the group name written into the shared parameter file,
        /// so renaming a value changes the group under which new definitions are created.
        /// </summary>
        public enum TorbeLorSpGroupNames
        {
            SpaceSurfaceArea,
            ScheduleSurfaceAnalyze,
            _1_Lots,
            ViewElement
        }

        /// <summary>
        /// Keys into Definitions; a key with no Def entry makes GetDefinition throw.
        /// </summary>
        public enum SharedParameterNames
        {
            FlatName,
            Building,
            FlatType,
            StairCase,
            FlatLevelName,
            RoomIsHabitable,
            RoomOrder,
            FlatHabitableArea,
            FlatOtherArea,
            FlatTotalArea,
            FlatUsableArea,
            RoomHabitableArea,
            RoomOtherArea,
            TargetSheetNumber,
            LotName,
            ViewUid,
            RobotShortName,
            ElementId_ItemCode,
            ItemTorbeLor,
            FlatName2DCom
        }

        /// <summary>
        /// Selects both the Revit spec in SpecOf and the string conversion in SetParameterValue.
        /// </summary>
        public enum SpKind { Text, YesNo, Integer, Area }

        public class SharedParameterDefinition
        {
            public SharedParameterNames Key { get; set; }
            public string Name { get; set; }
            public SpKind Kind { get; set; }
            public TorbeLorSpGroupNames Group { get; set; }
            public BuiltInCategory[] Categories { get; set; }
        }

        /// <summary>
        /// Several definitions share these arrays. CreateAndSetValuesToSharedParametersHelper
        /// copies them with ToList before adding a category, so the arrays themselves are never
        /// changed.
        /// </summary>
        private static readonly BuiltInCategory[] Rooms = { BuiltInCategory.OST_Rooms };
        private static readonly BuiltInCategory[] ViewsAndSheets = { BuiltInCategory.OST_Views, BuiltInCategory.OST_Sheets };
        private static readonly BuiltInCategory[] Sheets = { BuiltInCategory.OST_Sheets };

        /// <summary>Every shared parameter of the add-in: name, kind, group and the categories it is bound to.</summary>
        public static readonly List<SharedParameterDefinition> Definitions = new List<SharedParameterDefinition>
        {
            Def(SharedParameterNames.FlatName, "TorbeLor_Logement", SpKind.Text, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.Building, "TorbeLor_Batiment", SpKind.Text, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatType, "TorbeLor_Typologie", SpKind.Text, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.StairCase, "TorbeLor_Escalier", SpKind.Text, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatLevelName, "TorbeLor_Etage", SpKind.Text, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.RoomIsHabitable, "TorbeLor_SHAB", SpKind.YesNo, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.RoomOrder, "TorbeLor_Ordre", SpKind.Integer, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatHabitableArea, "TorbeLor_SurfaceHabitableLogement", SpKind.Area, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatOtherArea, "TorbeLor_SurfaceAutresLogement", SpKind.Area, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatTotalArea, "TorbeLor_SurfaceTotaleLogement", SpKind.Area, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.FlatUsableArea, "TorbeLor_SurfaceUtileLogement", SpKind.Area, TorbeLorSpGroupNames.SpaceSurfaceArea, Rooms),
            Def(SharedParameterNames.RoomHabitableArea, "TorbeLor_SurfaceHabitablePiece", SpKind.Area, TorbeLorSpGroupNames.ScheduleSurfaceAnalyze, Rooms),
            Def(SharedParameterNames.RoomOtherArea, "TorbeLor_SurfaceAutresPiece", SpKind.Area, TorbeLorSpGroupNames.ScheduleSurfaceAnalyze, Rooms),
            Def(SharedParameterNames.TargetSheetNumber, "TorbeLor_NumeroFeuilleCible", SpKind.Text, TorbeLorSpGroupNames._1_Lots, Rooms),
            Def(SharedParameterNames.LotName, "TorbeLor_Lot", SpKind.Text, TorbeLorSpGroupNames._1_Lots, Rooms),
            Def(SharedParameterNames.ViewUid, "TorbeLor_VueUid", SpKind.Text, TorbeLorSpGroupNames.ViewElement, ViewsAndSheets),
            Def(SharedParameterNames.RobotShortName, "TorbeLor_Robot", SpKind.Text, TorbeLorSpGroupNames.ViewElement, ViewsAndSheets),
            Def(SharedParameterNames.ElementId_ItemCode, "TorbeLor_CodeElement", SpKind.Text, TorbeLorSpGroupNames.ViewElement, Sheets),
            Def(SharedParameterNames.ItemTorbeLor, "TorbeLor_TypeRobot", SpKind.Text, TorbeLorSpGroupNames.ViewElement, Sheets),
            Def(SharedParameterNames.FlatName2DCom, "TorbeLor_Logement2DCom", SpKind.Text, TorbeLorSpGroupNames.ViewElement, Sheets),
        };

        /// <summary>Groups created together with a group when the caller asks for its linked groups.</summary>
        private static readonly Dictionary<TorbeLorSpGroupNames, TorbeLorSpGroupNames[]> LinkedGroups =
            new Dictionary<TorbeLorSpGroupNames, TorbeLorSpGroupNames[]>
            {
                { TorbeLorSpGroupNames.SpaceSurfaceArea, new[] { TorbeLorSpGroupNames._1_Lots, TorbeLorSpGroupNames.ViewElement } }
            };

        private static SharedParameterDefinition Def(SharedParameterNames key, string name, SpKind kind,
            TorbeLorSpGroupNames group, BuiltInCategory[] categories) =>
            new SharedParameterDefinition { Key = key, Name = name, Kind = kind, Group = group, Categories = categories };

        /// <summary>
        /// First throws when no definition has the key, and only the first match is used if a key
        /// appears twice.
        /// </summary>
        public static SharedParameterDefinition GetDefinition(SharedParameterNames key) => Definitions.First(x => x.Key == key);

        public static string ParameterName(this SharedParameterNames key) => GetDefinition(key).Name;

        /// <summary>
        /// Creates the group's shared parameters and binds them to their categories, inside the caller's open
        /// transaction. With includeLinkedGroups the groups linked to it are created too. False on any failure.
        /// </summary>
        public static bool CreateBunchSharedParametersByParametersGroupName(
            Document doc,
            TorbeLorSpGroupNames groupName,
            AbortHandler abortHandler,
            bool includeLinkedGroups)
        {
            DebugManager.MethStart(nameof(CreateBunchSharedParametersByParametersGroupName));
            var groups = new List<TorbeLorSpGroupNames> { groupName };
            // Only SpaceSurfaceArea has linked groups, so for any other group the flag changes
            // nothing. Example: SpaceSurfaceArea with the flag creates the SpaceSurfaceArea,
            // _1_Lots and ViewElement parameters, in the order of the table.
            if (includeLinkedGroups && LinkedGroups.TryGetValue(groupName, out var linked)) groups.AddRange(linked);

            try
            {
                foreach (var definition in Definitions.Where(x => groups.Contains(x.Group)))
                {
                    // Called before each parameter so the abort handler can stop the series. Any
                    // exception, whether from it or from binding, is logged and reported as false.
                    abortHandler?.CheckIfMayContinue();
                    // Stops at the first failure. Parameters bound before it are not undone here;
                    // that is left to the caller's transaction.
                    if (!CreateAndBindSharedParameter(doc, definition.Name, definition.Kind, definition.Group.ToString(),
                            definition.Categories))
                        return false;
                }
            }
            catch (Exception e)
            {
                DebugManager.VarValue(nameof(CreateBunchSharedParametersByParametersGroupName), e.Message);
                return false;
            }
            finally
            {
                DebugManager.MethEnd(nameof(CreateBunchSharedParametersByParametersGroupName));
            }

            return true;
        }

        /// <summary>True when every parameter of the group is bound to all of its categories.</summary>
        public static bool CheckIfRoomParametersExist(Document doc,
            TorbeLorSpGroupNames groupName = TorbeLorSpGroupNames.SpaceSurfaceArea)
        {
            if (doc == null || !doc.IsValidObject) return false;
            // A group with no definitions gives true, because All on an empty sequence is true.
            // Each check scans all document bindings by name.
            return Definitions.Where(x => x.Group == groupName)
                .All(x => x.Categories.All(c => IsBoundToCategory(doc, x.Name, c)));
        }

        public static bool CheckIfSixVnSpParametersExist(Document doc, TorbeLorSpGroupNames groupName) =>
            CheckIfRoomParametersExist(doc, groupName);

        /// <summary>The string value of the element's shared parameter, or the fallback when it is missing or empty.</summary>
        public static string GetStrValue(ElementId elementId, SharedParameterNames name, Document doc, string fallback)
        {
            var parameter = doc?.GetElement(elementId)?.LookupParameter(name.ParameterName());
            if (parameter == null) return fallback;
            // String parameters give their raw text. Other parameters give Revit's formatted
            // display string, with units, and not the stored number.
            var value = parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString();
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        /// <summary>
        /// Binds the shared parameter to the element's category when needed, then sets the value on the element
        /// (or on its type when onType). Runs inside the caller's open transaction. Areas are given in m².
        /// </summary>
        public static bool CreateAndSetValuesToSharedParametersHelper(this Element element, SharedParameterNames name,
            string value, bool onType)
        {
            if (element == null || !element.IsValidObject) return false;
            // With onType the value goes to the element's type. An element with no type, or a
            // target with no category, gives false.
            var target = onType ? element.Document.GetElement(element.GetTypeId()) : element;
            if (target?.Category == null) return false;

            var definition = GetDefinition(name);
            var parameter = target.LookupParameter(definition.Name);
            // The binding is extended only when the parameter is missing. It then covers the
            // definition's categories plus the target's own category, as a type binding when
            // onType, and the lookup is retried.
            if (parameter == null)
            {
                var categories = definition.Categories.ToList();
                categories.Add(target.Category.BuiltInCategory);
                if (!CreateAndBindSharedParameter(target.Document, definition.Name, definition.Kind,
                        definition.Group.ToString(), categories, onType))
                    return false;
                parameter = target.LookupParameter(definition.Name);
            }

            return SetParameterValue(parameter, definition.Kind, value);
        }

        internal static bool SetParameterValue(Parameter parameter, SpKind kind, string value)
        {
            if (parameter == null || parameter.IsReadOnly) return false;
            // A null value is treated as empty, which stores 0 for YesNo, Integer and Area.
            value ??= "";
            switch (kind)
            {
                case SpKind.YesNo:
                    // Only "1" or "true" in any letter case gives 1; "yes" gives 0.
                    return parameter.Set(value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) ? 1 : 0);
                case SpKind.Integer:
                    // Text that is not an integer, such as "2.5", stores 0.
                    return parameter.Set(int.TryParse(value, out var i) ? i : 0);
                case SpKind.Area:
                    // Commas become dots, so "12,5" parses invariantly as 12.5, and unparseable
                    // text leaves 0. The square-metre value is divided by
                    // Flat.SquareFeetToSquareMeters before it is stored.
                    double.TryParse(value.Replace(',', '.'), System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out var sqm);
                    return parameter.Set(sqm / Flat.SquareFeetToSquareMeters);
                default:
                    return parameter.Set(value);
            }
        }

        /// <summary>Sets the value of one of the add-in's shared parameters already bound to the element.</summary>
        public static bool SetSpValue(this Element element, SharedParameterNames name, string value)
        {
            var definition = GetDefinition(name);
            // Unlike CreateAndSetValuesToSharedParametersHelper, this never binds: a parameter
            // missing on the element gives false.
            return SetParameterValue(element?.LookupParameter(definition.Name), definition.Kind, value);
        }

        /// <summary>
        /// Creates (or finds) the shared parameter in the add-in's shared parameter file and binds it to the
        /// categories, keeping the categories it is already bound to. Needs an open transaction.
        /// </summary>
        public static bool CreateAndBindSharedParameter(Document doc, string name, SpKind kind, string groupName,
            IEnumerable<BuiltInCategory> categories, bool typeBinding = false)
        {
            // The lock serializes calls, because each call swaps the application-wide
            // SharedParametersFilename and then restores it.
            lock (SharedParameterFileLock) return CreateAndBindSharedParameterLocked(doc, name, kind, groupName, categories, typeBinding);
        }

        private static readonly object SharedParameterFileLock = new object();

        private static bool CreateAndBindSharedParameterLocked(Document doc, string name, SpKind kind, string groupName,
            IEnumerable<BuiltInCategory> categories, bool typeBinding)
        {
            var app = doc.Application;
            // Remembered so the finally block can point the application back at the file that was
            // set before.
            var previousFile = app.SharedParametersFilename;
            try
            {
                // A fixed file in the temp folder, created empty when absent; definitions
                // accumulate in it from one call to the next.
                var path = Path.Combine(Path.GetTempPath(), "TorbeLorSharedParameters.txt");
                if (!File.Exists(path)) File.WriteAllText(path, "");
                app.SharedParametersFilename = path;
                var file = app.OpenSharedParameterFile();
                if (file == null) return false;

                // The group and the definition are reused when the file already has them by name.
                // A reused definition keeps its own kind even if another kind is requested.
                var group = file.Groups.get_Item(groupName) ?? file.Groups.Create(groupName);
                // The GUID is derived from the name, so the same name gets the same GUID even when
                // the file is recreated.
                var definition = group.Definitions.get_Item(name) ?? group.Definitions.Create(
                    new ExternalDefinitionCreationOptions(name, SpecOf(kind)) { GUID = GuidOf(name) });

                var categorySet = app.Create.NewCategorySet();
                var existing = FindBinding(doc, name, out var boundDefinition);
                if (existing != null)
                {
                    foreach (Category c in existing.Categories) categorySet.Insert(c);
                }

                var missing = false;
                foreach (var bic in categories.Distinct())
                {
                    var category = doc.Settings.Categories.get_Item(bic);
                    // Categories that are absent from the document or do not accept bound
                    // parameters are skipped without failing.
                    if (category == null || !category.AllowsBoundParameters) continue;
                    if (!categorySet.Contains(category)) missing = true;
                    categorySet.Insert(category);
                }

                // Nothing is changed when every requested category is already bound. Example: a
                // parameter bound to Rooms and asked for Rooms returns true at once; asked for
                // Rooms and Sheets, it is rebound to both.
                if (existing != null && !missing) return true;

                // The kind of the new binding follows typeBinding, even when it replaces an
                // existing binding of the other kind.
                ElementBinding binding = typeBinding
                    ? app.Create.NewTypeBinding(categorySet)
                    : app.Create.NewInstanceBinding(categorySet);

                // An existing binding is replaced through the definition the document already
                // holds under that name, and a new binding is inserted with the file's definition.
                // Both place the parameter in the Data group.
                return existing != null
                    ? doc.ParameterBindings.ReInsert(boundDefinition, binding, GroupTypeId.Data)
                    : doc.ParameterBindings.Insert(definition, binding, GroupTypeId.Data);
            }
            finally
            {
                // When no file was set before, the temporary file stays set.
                if (!string.IsNullOrEmpty(previousFile)) app.SharedParametersFilename = previousFile;
            }
        }

        /// <summary>
        /// Returns the first binding whose definition name equals name (ordinal and
        /// case-sensitive), or null. The matching definition comes back through the out parameter.
        /// </summary>
        private static ElementBinding FindBinding(Document doc, string name, out Definition definition)
        {
            definition = null;
            var iterator = doc.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (iterator.Key?.Name != name) continue;
                definition = iterator.Key;
                return iterator.Current as ElementBinding;
            }
            return null;
        }

        private static bool IsBoundToCategory(Document doc, string name, BuiltInCategory bic)
        {
            var binding = FindBinding(doc, name, out _);
            if (binding == null) return false;
            var category = doc.Settings.Categories.get_Item(bic);
            // False when the parameter is unbound or the category does not exist in the document.
            return category != null && binding.Categories.Contains(category);
        }

        /// <summary>
        /// Text, and any kind not listed, maps to the text spec.
        /// </summary>
        private static ForgeTypeId SpecOf(SpKind kind)
        {
            switch (kind)
            {
                case SpKind.YesNo: return SpecTypeId.Boolean.YesNo;
                case SpKind.Integer: return SpecTypeId.Int.Integer;
                case SpKind.Area: return SpecTypeId.Area;
                default: return SpecTypeId.String.Text;
            }
        }

        private static Guid GuidOf(string name)
        {
            // MD5 yields 16 bytes, exactly the size a Guid needs, so the same name always gives
            // the same GUID.
            using var md5 = MD5.Create();
            return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes("TorbeLor:" + name)));
        }
    }
}
