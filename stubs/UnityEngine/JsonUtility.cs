// Stand-in for the Unity engine (a host, not rebuilt): JsonUtility. Writes and reads the fields Unity
// serializes (public or [SerializeField]) of [Serializable] classes and structs, arrays and lists; a
// UnityEngine.Object field is written as the live object's instance id, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint }))
                    WriteObject(writer, obj);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            // Any type is created here, UnityEngine.Object types included. Unity's FromJson throws
            // for types derived from MonoBehaviour or ScriptableObject, which must go through
            // FromJsonOverwrite instead.
            object obj = Activator.CreateInstance(typeof(T), true);
            using (var doc = JsonDocument.Parse(json))
                obj = ReadObject(doc.RootElement, obj);
            return (T)obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var doc = JsonDocument.Parse(json))
                ReadObject(doc.RootElement, objectToOverwrite);
        }

        private static void WriteObject(Utf8JsonWriter writer, object obj)
        {
            writer.WriteStartObject();
            foreach (var f in Serialization.SerializedFields(obj.GetType()))
            {
                writer.WritePropertyName(f.Name);
                WriteValue(writer, f.GetValue(obj), f.FieldType);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }
            else if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float))
                writer.WriteNumberValue((float)value);
            else if (type == typeof(double))
                writer.WriteNumberValue((double)value);
            else if (type.IsPrimitive)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type.IsArray || IsList(type))
            {
                writer.WriteStartArray();
                var elementType = ElementType(type);
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                        WriteValue(writer, item, elementType);
                writer.WriteEndArray();
            }
            else
                WriteObject(writer, value ?? Activator.CreateInstance(type, true));
        }

        private static object ReadObject(JsonElement element, object target)
        {
            foreach (var f in Serialization.SerializedFields(target.GetType()))
            {
                if (element.TryGetProperty(f.Name, out var property))
                    f.SetValue(target, ReadValue(property, f.FieldType, f.GetValue(target)));
            }
            return target;
        }

        private static object ReadValue(JsonElement element, Type type, object existing)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                var obj = Object.FindByInstanceId(element.GetProperty("instanceID").GetInt32());
                return type.IsInstanceOfType(obj) ? obj : null;
            }
            if (type == typeof(string)) return element.GetString();
            if (type == typeof(bool)) return element.GetBoolean();
            if (type.IsEnum) return Enum.ToObject(type, element.GetInt64());
            if (type == typeof(float)) return element.GetSingle();
            if (type == typeof(double)) return element.GetDouble();
            if (type.IsPrimitive) return Convert.ChangeType(element.GetInt64(), type);
            if (type.IsArray || IsList(type))
            {
                var elementType = ElementType(type);
                var items = element.EnumerateArray().Select(e => ReadValue(e, elementType, null)).ToArray();
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(elementType, items.Length);
                    for (int i = 0; i < items.Length; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            return ReadObject(element, existing ?? Activator.CreateInstance(type, true));
        }

        private static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        private static Type ElementType(Type type) => type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
    }
}
