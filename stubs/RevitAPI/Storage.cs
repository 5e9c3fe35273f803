// Part of the Revit stand-in (not the real Revit API): extensible storage (schemas and entities stored per element).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace Autodesk.Revit.DB.ExtensibleStorage
{
	public enum AccessLevel { Public }
	public enum ContainerType { Simple, Array, Map }
	public partial class FieldBuilder { internal FieldBuilder() { } }
	public partial class SchemaBuilder
	{
		readonly Schema schema;
		public SchemaBuilder(Guid guid) => schema = new Schema(guid);
		public bool Ready() => !string.IsNullOrEmpty(schema.SchemaName);
		public SchemaBuilder SetSchemaName(string name) { schema.SchemaName = name; return this; }
		/// <summary>
		/// Both access-level setters ignore their argument in this stub, while Revit records the
		/// levels on the schema and checks them when entities are read or written.
		/// </summary>
		public SchemaBuilder SetReadAccessLevel(AccessLevel level) => this;
		public SchemaBuilder SetWriteAccessLevel(AccessLevel level) => this;
		FieldBuilder Add(string name, System.Type valueType, ContainerType c)
		{
			// Only duplicate names are rejected here, while Revit also throws ArgumentException
			// for field names that are not valid identifiers.
			if (schema.fields.Any(f => f.FieldName == name)) throw new ArgumentException($"The field \"{name}\" already exists.");
			schema.fields.Add(new Field(name, valueType, c));
			return new FieldBuilder();
		}
		public FieldBuilder AddSimpleField(string fieldName, System.Type fieldType) => Add(fieldName, fieldType, ContainerType.Simple);
		public FieldBuilder AddArrayField(string fieldName, System.Type fieldType) => Add(fieldName, fieldType, ContainerType.Array);
		public Schema Finish()
		{
			if (!Ready()) throw new InvalidOperationException("The schema has no name.");
			lock (Schema.registry) { if (Schema.registry.TryGetValue(schema.GUID, out var existing)) return existing; Schema.registry[schema.GUID] = schema; }
			return schema;
		}
	}
	public partial class Schema
	{
		internal static readonly Dictionary<Guid, Schema> registry = new();
		internal readonly List<Field> fields = new();
		internal Schema(Guid guid) => GUID = guid;
		public Guid GUID { get; }
		public string SchemaName { get; internal set; } = "";
		public static Schema Lookup(Guid guid) { lock (registry) return registry.TryGetValue(guid, out var s) ? s : null; }
		public Field GetField(string name) => fields.FirstOrDefault(f => f.FieldName == name);
	}
	public partial class Field
	{
		internal Field(string name, System.Type valueType, ContainerType c) { FieldName = name; ValueType = valueType; ContainerType = c; }
		public string FieldName { get; }
		public System.Type ValueType { get; }
		public ContainerType ContainerType { get; }
	}
	public partial class Entity
	{
		internal readonly Dictionary<string, object> values = new();
		public Entity() { }
		public Entity(Schema schema) => Schema = schema;
		public Schema Schema { get; }
		public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
		public bool IsValid() => Schema != null;
		internal Entity Copy() { var c = new Entity(Schema); foreach (var kv in values) c.values[kv.Key] = CopyValue(kv.Value); return c; }
		static object CopyValue(object v)
		{
			if (v is Entity e) return e.Copy();
			if (v is string || v == null || !(v is IEnumerable en)) return v;
			var t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)) return Activator.CreateInstance(t, v);
			var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(t.IsArray ? t.GetElementType() : t.GetGenericArguments().FirstOrDefault() ?? typeof(object)));
			foreach (var x in en) list.Add(x);
			return list;
		}
		Field Check(string name)
		{
			if (Schema == null) throw new InvalidOperationException("The entity is not valid.");
			return Schema.GetField(name) ?? throw new ArgumentException($"The schema has no field \"{name}\".");
		}
		public void Set<FieldType>(string fieldName, FieldType value) { Check(fieldName); values[fieldName] = CopyValue(value); }
		public void Set<FieldType>(Field field, FieldType value) => Set(field.FieldName, value);
		public FieldType Get<FieldType>(string fieldName)
		{
			var f = Check(fieldName);
			if (values.TryGetValue(fieldName, out var v) && v != null)
			{
				var c = CopyValue(v);
				if (c is FieldType ok) return ok;
				if (c is IEnumerable en && typeof(FieldType).IsGenericType)
				{
					var l = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(FieldType).GetGenericArguments()[0]));
					foreach (var x in en) l.Add(x);
					return (FieldType)l;
				}
				return (FieldType)Convert.ChangeType(c, typeof(FieldType));
			}
			if (typeof(FieldType) == typeof(string)) return (FieldType)(object)"";
			if (f.ContainerType == ContainerType.Array && typeof(FieldType).IsGenericType)
				return (FieldType)Activator.CreateInstance(typeof(List<>).MakeGenericType(typeof(FieldType).GetGenericArguments()[0]));
			if (f.ContainerType == ContainerType.Map && typeof(FieldType).IsGenericType)
				return (FieldType)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(typeof(FieldType).GetGenericArguments()));
			if (typeof(FieldType) == typeof(ElementId)) return (FieldType)(object)ElementId.InvalidElementId;
			if (typeof(FieldType) == typeof(Entity)) return (FieldType)(object)new Entity();
			return default;
		}
		public FieldType Get<FieldType>(Field field) => Get<FieldType>(field.FieldName);
	}
	public partial class DataStorage : Element
	{
		DataStorage(Document doc) : base(doc) { }
		public static DataStorage Create(Document document) => new(document);
	}
}
namespace Autodesk.Revit.DB
{
	using Autodesk.Revit.DB.ExtensibleStorage;
	public partial class Element
	{
		public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.GUID, out var e) ? e.Copy() : new Entity();
		public void SetEntity(Entity entity) { if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid."); entities[entity.SchemaGUID] = entity.Copy(); Touch(); }
	}
}
