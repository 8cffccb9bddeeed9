// Stand-in for the Unity engine (UnityEngine): the serializer's rules (which fields, null-free
// initialisation, JSON reading and writing, copying for Instantiate) and the type lookup of assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.AddressableAssets;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>A serialized field (or, for a few engine types, a property).</summary>
    internal sealed class Member(string name, Type type, FieldInfo field, PropertyInfo property)
    {
        public readonly string Name = name;
        public readonly Type Type = type;
        public readonly FieldInfo Field = field;
        public readonly bool IsReference = field != null && field.IsDefined(typeof(SerializeReference), true);
        private readonly string[] m_OldNames = field?.GetCustomAttributes<FormerlySerializedAsAttribute>().Select(a => a.oldName).ToArray() ?? [];

        public bool HasName(string jsonName) => jsonName == Name || m_OldNames.Contains(jsonName);
        public object Get(object target) => Field != null ? Field.GetValue(target) : property.GetValue(target);

        public void Set(object target, object value)
        {
            if (Field != null)
            {
                Field.SetValue(target, value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }
    }

    internal sealed class JsonDataException(string message) : Exception(message);

    internal static class Serializer
    {
        private const int MaxDepth = 10;
        private static readonly Dictionary<Type, Member[]> s_Members = new Dictionary<Type, Member[]>();

        /// <summary>Engine types read and written through these properties instead of fields.</summary>
        private static readonly Dictionary<Type, string[]> s_PropertyTypes = new Dictionary<Type, string[]>
        {
            { typeof(BoundsInt), new[] { "position", "size" } },
            { typeof(Rect), new[] { "x", "y", "width", "height" } },
            { typeof(AnimationCurve), new[] { "keys" } },
        };

        internal static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        internal static bool IsCollection(Type t) => (t.IsArray && t.GetArrayRank() == 1) || IsList(t);
        internal static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        private static bool IsSimple(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string);

        /// <summary>The engine's own structs (vectors, colours, bounds...) hold no references: copied as they are.</summary>
        private static bool IsEngineValue(Type t) => t.IsValueType && t.Assembly == typeof(Vector3).Assembly;

        internal static bool IsSerializableType(Type t, bool inCollection = false)
        {
            if (IsSimple(t) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }

            if (t.IsArray || IsList(t))
            {
                return !inCollection && IsCollection(t) && IsSerializableType(ElementType(t), true);
            }

            return !t.IsAbstract && !t.IsGenericTypeDefinition && !typeof(Delegate).IsAssignableFrom(t)
                && t.Namespace?.StartsWith("System", StringComparison.Ordinal) != true && t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Public or [SerializeField] (or [SerializeReference]), not static, readonly or [NonSerialized], of a serializable type.</summary>
        private static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsDefined(typeof(SerializeReference), true)
                ? !f.FieldType.IsValueType
                : (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && IsSerializableType(f.FieldType));

        /// <summary>Serialized members, base classes first (their private [SerializeField] fields included).</summary>
        internal static Member[] GetMembers(Type type)
        {
            if (s_Members.TryGetValue(type, out Member[] members))
            {
                return members;
            }

            var list = new List<Member>();
            if (s_PropertyTypes.TryGetValue(type, out string[] names))
            {
                Array.ForEach(names, n => list.Add(new Member(n, type.GetProperty(n).PropertyType, null, type.GetProperty(n))));
            }
            else
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object); t = t.BaseType)
                {
                    chain.Insert(0, t);
                }

                foreach (Type t in chain)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (IsSerialized(f))
                        {
                            list.Add(new Member(f.Name, f.FieldType, f, null));
                        }
                    }
                }
            }

            return s_Members[type] = list.ToArray();
        }

        /// <summary>A new instance: the parameterless constructor if any (even private), else an uninitialised object.</summary>
        internal static object New(Type type) =>
            type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : RuntimeHelpers.GetUninitializedObject(type);

        /// <summary>Unity never leaves a serialized List, array or [Serializable] class null: fill them, recursively.</summary>
        internal static void Init(object target, int depth = 0)
        {
            foreach (Member m in depth > MaxDepth ? Array.Empty<Member>() : GetMembers(target.GetType()))
            {
                if (m.IsReference || m.Field == null || IsSimple(m.Type) || typeof(Object).IsAssignableFrom(m.Type) || IsEngineValue(m.Type))
                {
                    continue;
                }

                object value = m.Get(target) ?? (m.Type.IsArray ? Array.CreateInstance(m.Type.GetElementType(), 0) : New(m.Type));
                if (value is IList list)
                {
                    foreach (object item in list)
                    {
                        if (item != null && !IsSimple(item.GetType()) && item is not Object && !item.GetType().IsValueType)
                        {
                            Init(item, depth + 1);
                        }
                    }
                }
                else
                {
                    Init(value, depth + 1);
                }

                m.Set(target, value);
            }
        }

        /// <summary>Fills the target's serialized members from a JSON object; absent properties leave the field as it is.</summary>
        internal static void Fill(object target, JsonElement json, string asset, string path)
        {
            Member[] members = GetMembers(target.GetType());
            foreach (JsonProperty property in json.EnumerateObject())
            {
                Member member = Array.Find(members, m => m.HasName(property.Name));
                // Unity's JsonUtility passes over a JSON key that matches no field without any
                // message; this stub logs a warning for each one, except "$type", which it skips
                // silently.
                if (member == null && property.Name != "$type")
                {
                    Debug.LogWarning($"Asset '{asset}': unknown property '{path}{property.Name}' (no serialized field of that name in {target.GetType().Name})");
                    continue;
                }

                try
                {
                    member?.Set(target, Read(property.Value, member.Type, member.Get(target), asset, path + property.Name));
                }
                catch (Exception e) when (e is JsonDataException || e is ArgumentException || e is FormatException || e is InvalidOperationException || e is OverflowException)
                {
                    Debug.LogError($"Asset '{asset}': field '{path}{property.Name}': {e.Message}");
                }
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        internal static object Read(JsonElement json, Type type, object existing, string asset, string path)
        {
            JsonValueKind kind = json.ValueKind;
            if (kind == JsonValueKind.Null)
            {
                return type.IsValueType ? throw new JsonDataException($"null is not a {type.Name}") : null;
            }

            if (type == typeof(string) || typeof(Object).IsAssignableFrom(type) || typeof(AssetReference).IsAssignableFrom(type) && kind == JsonValueKind.String)
            {
                string text = kind == JsonValueKind.String ? json.GetString() : throw Mismatch(type, kind);
                return type == typeof(string) ? text
                    : typeof(Object).IsAssignableFrom(type) ? Resources.ResolveReference(text, type)
                    : AssetReference.Create(type, text);
            }

            if (type == typeof(bool))
            {
                return kind == JsonValueKind.True || kind == JsonValueKind.False ? json.GetBoolean() : throw Mismatch(type, kind);
            }

            if (type.IsEnum)
            {
                // Unity's JsonUtility reads an enum only from its integer value; this stub also
                // accepts the member's name, ignoring case.
                return kind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true)
                    : kind == JsonValueKind.Number ? Enum.ToObject(type, json.GetInt64()) : throw Mismatch(type, kind);
            }

            if (type.IsPrimitive)
            {
                if (kind != JsonValueKind.Number)
                {
                    throw Mismatch(type, kind);
                }

                if (type == typeof(float) || type == typeof(double))
                {
                    return Convert.ChangeType(json.GetDouble(), type);
                }

                decimal number = json.GetDecimal();
                return decimal.Truncate(number) == number ? Convert.ChangeType(number, type) : throw new JsonDataException($"{number} is not a whole number");
            }

            if (IsCollection(type))
            {
                var items = new List<object>();
                foreach (JsonElement item in kind == JsonValueKind.Array ? json.EnumerateArray() : throw Mismatch(type, kind))
                {
                    items.Add(Read(item, ElementType(type), null, asset, $"{path}[{items.Count}]"));
                }

                return MakeCollection(type, items);
            }

            if (kind != JsonValueKind.Object)
            {
                throw Mismatch(type, kind);
            }

            Type actual = json.TryGetProperty("$type", out JsonElement typeName) ? TypeFinder.Find(typeName.GetString()) : type;
            if (actual == null || !type.IsAssignableFrom(actual) || actual.IsAbstract || actual.IsInterface)
            {
                throw new JsonDataException($"no concrete {type.Name} named in \"$type\" ('{(actual == type ? null : typeName.GetString())}')");
            }

            object target = existing != null && existing.GetType() == actual ? existing : New(actual);
            Fill(target, json, asset, path + ".");
            return target;
        }

        private static object MakeCollection(Type type, List<object> items)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), items.Count);
                Array.Copy(items.ToArray(), array, items.Count);
                return array;
            }

            var list = (IList)Activator.CreateInstance(type);
            items.ForEach(item => list.Add(item));
            return list;
        }

        private static JsonDataException Mismatch(Type type, JsonValueKind kind) =>
            new JsonDataException($"a JSON {kind.ToString().ToLowerInvariant()} cannot be read as {type.Name}");

        internal static void WriteMembers(Utf8JsonWriter writer, object value, int depth)
        {
            (value as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (Member m in GetMembers(value.GetType()))
            {
                writer.WritePropertyName(m.Name);
                Write(writer, m.Get(value), m.Type, depth + 1);
            }
        }

        /// <summary>Objects are written as their name ("Root/Child" below a root), an AssetReference as its key.</summary>
        private static void Write(Utf8JsonWriter writer, object value, Type declared, int depth)
        {
            switch (value)
            {
                case null:
                case Object o when !Object.IsAlive(o):
                    writer.WriteNullValue();
                    break;
                // Unity's JsonUtility writes a UnityEngine.Object reference as an object that
                // holds its instanceID. This stub writes a GameObject or component as its
                // hierarchy path, built by walking up m_Parent, and any other live Object as its
                // name.
                case GameObject or Component:
                    Transform t = (value as GameObject)?.transform ?? ((Component)value).transform;
                    string path = t.name;
                    for (Transform p = t.m_Parent; p is not null; p = p.m_Parent)
                    {
                        path = p.name + "/" + path;
                    }

                    writer.WriteStringValue(path);
                    break;
                case Object o:
                    writer.WriteStringValue(o.name);
                    break;
                // Unity's JsonUtility writes an enum as its integer value; here Enum.ToString
                // writes the member's name instead.
                case string or Enum or AssetReference:
                    writer.WriteStringValue(value is AssetReference r ? r.m_AssetGUID : value.ToString());
                    break;
                case bool b:
                    writer.WriteBooleanValue(b);
                    break;
                case float f:
                    writer.WriteNumberValue(f);
                    break;
                case double d:
                    writer.WriteNumberValue(d);
                    break;
                case IList list:
                    writer.WriteStartArray();
                    foreach (object item in list)
                    {
                        Write(writer, item, ElementType(declared), depth + 1);
                    }

                    writer.WriteEndArray();
                    break;
                default:
                    if (value.GetType().IsPrimitive)
                    {
                        writer.WriteNumberValue(Convert.ToDecimal(value));
                        break;
                    }

                    writer.WriteStartObject();
                    if (value.GetType() != declared)
                    {
                        writer.WriteString("$type", value.GetType().FullName);
                    }

                    if (depth <= MaxDepth)
                    {
                        WriteMembers(writer, value, depth);
                    }

                    writer.WriteEndObject();
                    break;
            }
        }

        /// <summary>Copies serialized members; references to objects in the map are remapped, the rest kept; lists and classes deep-copied.</summary>
        internal static void CopyMembers(object source, object target, Dictionary<Object, Object> map, int depth = 0)
        {
            (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            foreach (Member m in GetMembers(source.GetType()))
            {
                m.Set(target, Copy(m.Get(source), map, depth + 1));
            }

            (target as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            Type type = value?.GetType();
            if (value == null || IsSimple(type) || IsEngineValue(type) || depth > MaxDepth)
            {
                return value;
            }

            if (value is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }

            if (value is IList list && IsCollection(type))
            {
                return MakeCollection(type, list.Cast<object>().Select(item => Copy(item, map, depth + 1)).ToList());
            }

            object target = type.IsValueType ? value : New(type);
            CopyMembers(value, target, map, depth);
            return target;
        }
    }

    /// <summary>Finds a type by full name (or short name when unique) in every loaded assembly.</summary>
    internal static class TypeFinder
    {
        private static readonly Dictionary<string, List<Type>> s_Types = new Dictionary<string, List<Type>>();
        private static readonly HashSet<Assembly> s_Scanned = new HashSet<Assembly>();

        internal static Type Find(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            Type found = Lookup(name);
            if (found == null)
            {
                // Assemblies are loaded lazily: load every referenced one, then look again.
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    foreach (AssemblyName reference in IsFramework(assembly.GetName().Name) ? Array.Empty<AssemblyName>() : assembly.GetReferencedAssemblies())
                    {
                        try
                        {
                            _ = IsFramework(reference.Name) ? null : Assembly.Load(reference);
                        }
                        catch (Exception)
                        {
                            // Not loadable here: its types are simply not found.
                        }
                    }
                }

                found = Lookup(name);
            }

            return found;
        }

        private static bool IsFramework(string name) =>
            name.StartsWith("System", StringComparison.Ordinal) || name.StartsWith("Microsoft", StringComparison.Ordinal)
            || name.StartsWith("xunit", StringComparison.Ordinal) || name == "netstandard" || name == "mscorlib";

        private static Type Lookup(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic && !IsFramework(assembly.GetName().Name) && s_Scanned.Add(assembly))
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = Array.FindAll(e.Types, t => t != null);
                    }

                    foreach (Type t in Array.FindAll(types, t => t.FullName != null && !t.IsGenericTypeDefinition))
                    {
                        foreach (string key in new[] { t.FullName, t.FullName.Replace('+', '.'), t.Name })
                        {
                            if (!s_Types.TryGetValue(key, out List<Type> list))
                            {
                                s_Types[key] = list = new List<Type>();
                            }

                            if (!list.Contains(t))
                            {
                                list.Add(t);
                            }
                        }
                    }
                }
            }

            if (s_Types.TryGetValue(name, out List<Type> candidates) && candidates.Count > 1)
            {
                Debug.LogError($"Type name '{name}' is ambiguous: give the full name ({candidates[0].FullName}, {candidates[1].FullName}, ...)");
                return null;
            }

            return candidates?[0];
        }
    }

    internal static class Cloner
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
        {
            if (!Object.IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                var clone = (Object)Serializer.New(original.GetType());
                Serializer.CopyMembers(original, clone, map);
                Serializer.Init(clone);
                clone.name = original.name + "(Clone)";
                if (clone is ScriptableObject)
                {
                    Messages.Send(clone, "Awake");
                    Messages.Send(clone, "OnEnable");
                }

                return clone;
            }

            GameObject copy = CloneHierarchy(source, map);
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                if (pair.Key is Component)
                {
                    Serializer.CopyMembers(pair.Key, pair.Value, map);
                    Serializer.Init(pair.Value);
                }
            }

            copy.name = source.name + "(Clone)";
            bool live = parent is null || parent.gameObject.m_Live;
            Lifecycle.ChangeHierarchy(copy, () =>
            {
                Lifecycle.Subtree(copy).ForEach(go => go.m_Live = live);
                copy.transform.m_Parent = parent;
                parent?.m_Children.Add(copy.transform);
                if (parent is null && live)
                {
                    GameObject.s_Roots.Add(copy);
                }
            });
            // Only the world position is carried over when worldPositionStays is true. Unity's
            // Instantiate also keeps the world rotation and scale in that case, and this stub does
            // not.
            if (parent is not null && worldPositionStays)
            {
                copy.transform.position = source.transform.position;
            }

            return map[original];
        }

        /// <summary>New objects and components for the whole hierarchy, not live yet; fields are copied afterwards.</summary>
        private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false, source.transform is RectTransform) { layer = source.layer, tag = source.tag, m_ActiveSelf = source.m_ActiveSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components.FindAll(c => c is not Transform && Object.IsAlive(c)))
            {
                var component = (Component)Serializer.New(c.GetType());
                component.m_GameObject = copy;
                copy.m_Components.Add(component);
                map[c] = component;
            }

            foreach (Transform child in source.transform.m_Children)
            {
                Transform childCopy = CloneHierarchy(child.gameObject, map).transform;
                childCopy.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy);
            }

            return copy;
        }
    }
}
