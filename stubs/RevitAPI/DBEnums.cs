// Part of the Revit stand-in (not the real Revit API): categories and the built-in enums.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace Autodesk.Revit.DB;
public enum BuiltInCategory { INVALID = -1, OST_Rooms = -2000160, OST_Sheets = -2003100, OST_Walls = -2000011, OST_Roofs = -2000035, OST_Floors = -2000032, OST_Ceilings = -2000038, OST_RoomTags = -2000480, OST_Doors = -2000023, OST_Windows = -2000014, OST_StairsRailing = -2000126, OST_Views = -2000279, OST_RvtLinks = -2001352, OST_MaterialTags = -2005027, OST_ColorFillLegends = -2000890, OST_TitleBlocks = -2000280, OST_GenericModel = -2000151, OST_Furniture = -2000080, OST_Stairs = -2000120, OST_Railings = -2000127, OST_Viewports = -2000510, OST_Levels = -2000240, OST_Materials = -2000700, OST_ProjectInformation = -2003101, OST_Sections = -2000200, OST_Schedules = -2000573, OST_Casework = -2001000, OST_PlumbingFixtures = -2001160, OST_SpecialityEquipment = -2001350, OST_Columns = -2000100, OST_StructuralColumns = -2001330, OST_StructuralFraming = -2001320, OST_CurtainWallPanels = -2000170, OST_CurtainWallMullions = -2000171, OST_WallTags = -2005010, OST_DoorTags = -2000460, OST_WindowTags = -2000600, OST_MultiCategoryTags = -2008017, OST_TextNotes = -2000300, OST_Furniture_Tags = -2005011, OST_GenericModelTags = -2005012, OST_FloorTags = -2005013, OST_CeilingTags = -2005014, OST_RoofTags = -2005015, OST_StairsTags = -2005016, OST_Entourage = -2001370, OST_Planting = -2001360, OST_LightingFixtures = -2001120, OST_ElectricalFixtures = -2001060, OST_MechanicalEquipment = -2001140 }
public enum CategoryType { Model, Annotation, Internal }
public partial class Category
{
	internal Category(BuiltInCategory bic)
	{
		BuiltInCategory = bic;
		Id = new ElementId((long)bic);
		var raw = bic.ToString().Substring(4).Replace("_", " ");
		// Names are made from the enum member name with its prefix cut, underscores turned into
		// spaces and camel-case words split, unlike Revit, where category names come from the
		// application in its language.
		Name = Regex.Replace(raw, "(?<=[a-z])(?=[A-Z])", " ");
		CategoryType = Categories.Annotations.Contains(bic) || Name.EndsWith("Tags") ? CategoryType.Annotation
			: Categories.Internals.Contains(bic) ? CategoryType.Internal : CategoryType.Model;
	}
	public ElementId Id { get; }
	public string Name { get; set; }
	public BuiltInCategory BuiltInCategory { get; }
	public CategoryType CategoryType { get; }
	public bool AllowsBoundParameters => CategoryType == CategoryType.Model || BuiltInCategory == BuiltInCategory.OST_Sheets || BuiltInCategory == BuiltInCategory.OST_Views || BuiltInCategory == BuiltInCategory.OST_ProjectInformation
		|| BuiltInCategory == BuiltInCategory.OST_Materials || BuiltInCategory == BuiltInCategory.OST_Levels;
	/// <summary>
	/// The view argument is ignored, unlike Revit, which answers for the given view.
	/// </summary>
	public bool get_AllowsVisibilityControl(View view) => CategoryType != CategoryType.Internal;
	public static Category GetCategory(Document doc, ElementId id) => doc.Settings.Categories.FirstOrDefault(c => c.Id == id);
	public override string ToString() => Name;
}
public partial class Categories : IEnumerable<Category>
{
	internal static readonly HashSet<BuiltInCategory> Annotations = new HashSet<BuiltInCategory> {
		BuiltInCategory.OST_Sheets, BuiltInCategory.OST_Views, BuiltInCategory.OST_ColorFillLegends, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_Viewports, BuiltInCategory.OST_Sections,
		BuiltInCategory.OST_Levels, BuiltInCategory.OST_TextNotes,
		BuiltInCategory.OST_Schedules };
	internal static readonly HashSet<BuiltInCategory> Internals = new HashSet<BuiltInCategory> {
		BuiltInCategory.OST_Materials, BuiltInCategory.OST_ProjectInformation };
	readonly Dictionary<BuiltInCategory, Category> map;
	internal Categories() { map = Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Where(b => b != BuiltInCategory.INVALID) .Distinct().ToDictionary(b => b, b => new Category(b)); }
	[System.Runtime.CompilerServices.IndexerName("ItemAt")] public Category this[BuiltInCategory bic] => get_Item(bic);
	public Category get_Item(BuiltInCategory bic) => map.TryGetValue(bic, out var c) ? c : null;
	public IEnumerator<Category> GetEnumerator() => map.Values.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
public enum BuiltInParameter { INVALID = -1, ALL_MODEL_MODEL = -1002101, ALL_MODEL_TYPE_MARK = -1002102, ALL_MODEL_MARK = -1001203, ALL_MODEL_DESCRIPTION = -1002103, ALL_MODEL_MANUFACTURER = -1002104, ALL_MODEL_INSTANCE_COMMENTS = -1001204, ALL_MODEL_TYPE_NAME = -1002106, ELEM_TYPE_PARAM = -1002110, SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM = -1002116, ROOM_NAME = -1006901, ROOM_NUMBER = -1006902, ROOM_LEVEL_ID = -1006904, VIEW_DESCRIPTION = -1005102, VIEWER_CROP_REGION_VISIBLE = -1005114, VIEWER_ANNOTATION_CROP_ACTIVE = -1005115, VIEWER_BOUND_OFFSET_FAR = -1005116, VIEWER_BOUND_ACTIVE_FAR = -1005117, VIEWER_VOLUME_OF_INTEREST_CROP = -1005118, LEVEL_ELEV = -1007101, DATUM_TEXT = -1007103, LEVEL_PARAM = -1007104, FAMILY_LEVEL_PARAM = -1007105, SCHEDULE_LEVEL_PARAM = -1007106, WALL_BASE_CONSTRAINT = -1007107, HOST_VOLUME_COMPUTED = -1007111, PROJECT_NUMBER = -1008102, CLIENT_NAME = -1008103, PROJECT_ADDRESS = -1008104, PROJECT_NAME = -1008101, PROJECT_STATUS = -1008106, PROJECT_ORGANIZATION_NAME = -1008112, PROJECT_BUILDING_NAME = -1008113, MATERIAL_NAME = -1008107 }
public enum StorageType { Integer, Double, String, ElementId }
public enum ViewType { Undefined = 0, FloorPlan = 1, CeilingPlan = 2, Elevation = 3, ThreeD = 4, Schedule = 5, DrawingSheet = 6, ProjectBrowser = 7, DraftingView = 10, Legend = 11, EngineeringPlan = 115, AreaPlan = 116, Section = 117, Detail = 118 }
public enum ViewFamily { ThreeDimensional, Sheet, FloorPlan, CeilingPlan, AreaPlan, StructuralPlan, Elevation, Section, Detail, Legend, Drafting, Schedule }
public enum ViewDuplicateOption { Duplicate }
public enum ViewDetailLevel { Coarse }
public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }
public enum TagMode { TM_ADDBY_CATEGORY, TM_ADDBY_MULTICATEGORY, TM_ADDBY_MATERIAL }
public enum TagOrientation { Horizontal }
public enum LeaderEndCondition { Attached, Free }
public enum ScheduleFieldType { Instance, ElementType, Count, Material, MaterialQuantity }
public enum ScheduleFilterType { Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains, BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, HasParameter, HasValue, HasNoValue }
