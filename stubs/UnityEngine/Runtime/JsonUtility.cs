// Stands in for the Unity engine (part: JsonUtility, with the engine's rules: the public and [SerializeField] fields of
// [Serializable] types, nested classes, arrays and lists; enums as numbers; no properties, no dictionaries).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private const int MaxDepth = 10;

		public static string ToJson(object obj) => ToJson(obj, false);

		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return string.Empty;
			Type type = obj.GetType();
			// An array or list at the root throws here, whereas Unity's ToJson returns "{}" for
			// one.
			if (type.IsPrimitive || type == typeof(string) || type.IsEnum || type.IsArray || obj is IList)
				throw new ArgumentException("JsonUtility.ToJson does not support engine types or primitives and arrays as the root.");
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					WriteObject(w, obj, 0);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

		public static object FromJson(string json, Type type)
		{
			if (string.IsNullOrEmpty(json)) return null;
			if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object result = New(type);
			Overwrite(json, result);
			return result;
		}

		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (string.IsNullOrEmpty(json)) return;
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			Overwrite(json, objectToOverwrite);
		}

		private static void Overwrite(string json, object target)
		{
			JsonDocument doc;
			try
			{
				doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
			}
			catch (JsonException e)
			{
				throw new ArgumentException("JSON parse error: " + e.Message);
			}
			using (doc)
			{
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				ReadInto(doc.RootElement, target, 0);
			}
		}

		private static object New(Type type)
		{
			if (type.IsValueType) return Activator.CreateInstance(type);
			return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(type, true)
				: System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
		}

		private static bool IsJsonClass(Type t) => !t.IsPrimitive && !t.IsEnum && t != typeof(string) && !typeof(Object).IsAssignableFrom(t)
			&& !t.IsArray && !IsList(t) && Serialization.IsSerializable(t);

		private static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

		// ---- writing ----

		private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			(obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
			w.WriteStartObject();
			foreach (FieldInfo f in Serialization.Fields(obj.GetType()))
			{
				if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
				w.WritePropertyName(f.Name);
				WriteValue(w, f.GetValue(obj), f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		private static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
		{
			if (typeof(Object).IsAssignableFrom(type))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", Object.IsDead((Object)value) ? 0 : ((Object)value).GetInstanceID());
				w.WriteEndObject();
				return;
			}
			if (type == typeof(string)) { w.WriteStringValue((string)value ?? string.Empty); return; }
			if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
			if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
			if (type == typeof(float)) { w.WriteRawValue(((float)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (type == typeof(double)) { w.WriteRawValue(((double)value).ToString("R", CultureInfo.InvariantCulture)); return; }
			if (type == typeof(char)) { w.WriteNumberValue((char)value); return; }
			if (type == typeof(ulong)) { w.WriteNumberValue((ulong)value); return; }
			if (type.IsPrimitive || type == typeof(decimal)) { w.WriteNumberValue(Convert.ToDecimal(value, CultureInfo.InvariantCulture)); return; }
			if (type.IsArray || IsList(type))
			{
				Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
				w.WriteStartArray();
				if (value != null)
					foreach (object item in (IEnumerable)value) WriteValue(w, item, element, depth + 1);
				w.WriteEndArray();
				return;
			}
			// A nested class: a missing value is written as a blank one, as the engine does; deeper than its limit, as {}.
			if (depth >= MaxDepth) { w.WriteStartObject(); w.WriteEndObject(); return; }
			WriteObject(w, value ?? New(type), depth + 1);
		}

		// ---- reading ----

		private static void ReadInto(JsonElement obj, object target, int depth)
		{
			foreach (FieldInfo f in Serialization.Fields(target.GetType()))
			{
				if (!obj.TryGetProperty(f.Name, out JsonElement e)) continue;
				if (typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType)) continue;
				if (IsJsonClass(f.FieldType) && e.ValueKind == JsonValueKind.Object)
				{
					object existing = f.GetValue(target) ?? New(f.FieldType);
					if (depth < MaxDepth) ReadInto(e, existing, depth + 1);
					f.SetValue(target, existing);
					continue;
				}
				if (TryRead(e, f.FieldType, depth, out object value)) f.SetValue(target, value);
			}
			(target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
		}

		private static bool TryRead(JsonElement e, Type type, int depth, out object value)
		{
			value = null;
			try
			{
				if (type == typeof(string))
				{
					if (e.ValueKind == JsonValueKind.String) { value = e.GetString(); return true; }
					if (e.ValueKind == JsonValueKind.Null) { value = null; return true; }
					return false;
				}
				if (type == typeof(bool))
				{
					if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False) { value = e.GetBoolean(); return true; }
					if (e.ValueKind == JsonValueKind.Number) { value = e.GetDouble() != 0; return true; }
					return false;
				}
				if (type.IsEnum || type.IsPrimitive || type == typeof(decimal))
				{
					if (e.ValueKind != JsonValueKind.Number) return false;
					Type numeric = type.IsEnum ? Enum.GetUnderlyingType(type) : type;
					object number;
					if (numeric == typeof(float)) number = (float)e.GetDouble();
					else if (numeric == typeof(double)) number = e.GetDouble();
					else if (numeric == typeof(decimal)) number = e.GetDecimal();
					else if (numeric == typeof(ulong)) number = e.GetUInt64();
					else if (numeric == typeof(char)) number = (char)e.GetInt32();
					else number = Convert.ChangeType(e.TryGetInt64(out long l) ? l : (long)e.GetDouble(), numeric, CultureInfo.InvariantCulture);
					value = type.IsEnum ? Enum.ToObject(type, number) : number;
					return true;
				}
				if (type.IsArray || IsList(type))
				{
					if (e.ValueKind != JsonValueKind.Array) return false;
					Type element = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
					IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
					foreach (JsonElement item in e.EnumerateArray())
					{
						if (IsJsonClass(element))
						{
							object o = New(element);
							if (item.ValueKind == JsonValueKind.Object && depth < MaxDepth) ReadInto(item, o, depth + 1);
							items.Add(o);
						}
						else if (TryRead(item, element, depth + 1, out object v)) items.Add(v);
						else items.Add(element.IsValueType ? Activator.CreateInstance(element) : null);
					}
					if (!type.IsArray) { value = items; return true; }
					Array array = Array.CreateInstance(element, items.Count);
					items.CopyTo(array, 0);
					value = array;
					return true;
				}
				if (IsJsonClass(type) && e.ValueKind == JsonValueKind.Object)
				{
					object o = New(type);
					if (depth < MaxDepth) ReadInto(e, o, depth + 1);
					value = o;
					return true;
				}
			}
			catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException)
			{
				return false;
			}
			return false;
		}
	}
}
