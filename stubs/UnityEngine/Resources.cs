// Stand-in for the Unity engine (UnityEngine): Resources (assets read from JSON files under a
// folder "assets/") and JsonUtility.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// One JSON file per asset, assets/&lt;any subfolder&gt;/&lt;Name&gt;.json; its "$type" names the class
    /// ("GameObject" for a prefab). Loads are cached by name until UnloadAll.
    /// </summary>
    public static class Resources
    {
        internal static readonly JsonDocumentOptions s_JsonOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();
        private static readonly List<Object> s_PendingMessages = new List<Object>();
        private static Dictionary<string, string> s_Index;
        private static string s_Root;
        private static int s_LoadDepth;

        /// <summary>Default: the first folder named "assets" walking up from the current directory, then from the app's folder.</summary>
        public static string Root
        {
            get => s_Root ??= FindRoot(Directory.GetCurrentDirectory()) ?? FindRoot(AppContext.BaseDirectory);
            set
            {
                s_Root = value;
                UnloadAll();
            }
        }

        public static T Load<T>(string name) where T : Object => (T)Load(name, typeof(T));

        /// <summary>The asset of that name (or relative path, without ".json"); null if none or not of that type.</summary>
        public static Object Load(string name, Type type) => Coerce(LoadAsset(name), type);

        /// <summary>Forgets the cache (and the file index): the next Load reads the files again, as fresh instances.</summary>
        public static void UnloadAll()
        {
            s_Cache.Clear();
            s_Index = null;
        }

        private static string FindRoot(string start)
        {
            for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
            {
                if (Directory.Exists(Path.Combine(dir.FullName, "assets")))
                {
                    return Path.Combine(dir.FullName, "assets");
                }
            }

            return null;
        }

        /// <summary>Name → file, by file name and by path relative to the root (without ".json").</summary>
        private static Dictionary<string, string> Index
        {
            get
            {
                if (s_Index == null)
                {
                    s_Index = new Dictionary<string, string>();
                    foreach (string file in Root != null && Directory.Exists(Root) ? Directory.GetFiles(Root, "*.json", SearchOption.AllDirectories) : Array.Empty<string>())
                    {
                        string name = Path.GetFileNameWithoutExtension(file);
                        // Here an asset is also found by its bare file name from any subfolder
                        // under the root; Unity's Resources.Load needs the path relative to a
                        // Resources folder, so a file at "a/b" is found there only as "a/b", never
                        // as "b".
                        if (!s_Index.TryAdd(name, file))
                        {
                            Debug.LogWarning($"Two assets named '{name}': {s_Index[name]} and {file}; the first is used");
                        }

                        s_Index[Path.GetRelativePath(Root, file).Replace('\\', '/')[..^5]] = file;
                    }
                }

                return s_Index;
            }
        }

        /// <summary>The object itself if it is a T, else the GameObject or component of that type it leads to.</summary>
        internal static Object Coerce(Object obj, Type type)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            return obj is null || type.IsInstanceOfType(obj) ? obj
                : go is null ? null
                : type == typeof(GameObject) ? go
                : typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        /// <summary>The asset of that name (any type), from the cache or its file; null if none.</summary>
        internal static Object LoadAsset(string name)
        {
            if (name != null && s_Cache.TryGetValue(name, out Object cached) && Object.IsAlive(cached))
            {
                return cached;
            }

            if (string.IsNullOrEmpty(name) || !Index.TryGetValue(name, out string file))
            {
                return null;
            }

            if (Path.GetFileNameWithoutExtension(file) != name)
            {
                return LoadAsset(Path.GetFileNameWithoutExtension(file));
            }

            s_LoadDepth++;
            try
            {
                return ReadAsset(name, file);
            }
            finally
            {
                // Awake/OnEnable of loaded ScriptableObjects run once the whole load (with what it references) is filled.
                if (--s_LoadDepth == 0)
                {
                    Object[] loaded = s_PendingMessages.ToArray();
                    s_PendingMessages.Clear();
                    foreach (Object o in loaded)
                    {
                        Messages.Send(o, "Awake");
                        Messages.Send(o, "OnEnable");
                    }
                }
            }
        }

        private static Object ReadAsset(string name, string file)
        {
            JsonDocument document;
            try
            {
                document = JsonDocument.Parse(File.ReadAllText(file), s_JsonOptions);
            }
            catch (JsonException e)
            {
                Debug.LogError($"Asset '{name}' ({file}): invalid JSON: {e.Message}");
                return null;
            }

            using (document)
            {
                JsonElement root = document.RootElement;
                string typeName = root.ValueKind == JsonValueKind.Object && root.TryGetProperty("$type", out JsonElement t) ? t.GetString() : null;
                Type type = typeName == "GameObject" || typeName == "UnityEngine.GameObject" ? typeof(GameObject) : TypeFinder.Find(typeName);
                if (type == typeof(GameObject))
                {
                    return ReadPrefab(name, root);
                }

                if (type == null || !typeof(Object).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                {
                    Debug.LogError($"Asset '{name}': \"$type\" '{typeName}' is not a known asset type (a ScriptableObject, GameObject or other Object)");
                    return null;
                }

                var asset = (Object)Serializer.New(type);
                asset.name = name;
                s_Cache[name] = asset;
                Serializer.Fill(asset, root, name, string.Empty);
                Serializer.Init(asset);
                if (asset is ScriptableObject)
                {
                    s_PendingMessages.Add(asset);
                }

                return asset;
            }
        }

        /// <summary>A prefab: built whole (not live), cached, then its components' fields are filled.</summary>
        private static GameObject ReadPrefab(string name, JsonElement root)
        {
            var fills = new List<(Component, JsonElement)>();
            GameObject prefab = BuildGameObject(name, root, null, fills, name);
            s_Cache[name] = prefab;
            foreach ((Component component, JsonElement json) in fills)
            {
                Serializer.Fill(component, json, name, string.Empty);
                Serializer.Init(component);
            }

            return prefab;
        }

        /// <summary>Keys: name (children), active, position (local), localScale, layer, tag, components, children.</summary>
        private static GameObject BuildGameObject(string goName, JsonElement json, Transform parent, List<(Component, JsonElement)> fills, string asset)
        {
            bool rect = json.TryGetProperty("components", out JsonElement list) && list.ValueKind == JsonValueKind.Array
                && list.EnumerateArray().Any(c => c.TryGetProperty("$type", out JsonElement ct) && TypeFinder.Find(ct.GetString()) == typeof(RectTransform));
            var go = new GameObject(goName, false, rect);
            go.transform.m_Parent = parent;
            parent?.m_Children.Add(go.transform);
            foreach (JsonProperty p in json.EnumerateObject())
            {
                try
                {
                    switch (p.Name)
                    {
                        case "$type" or "name":
                            break;
                        case "active":
                            go.m_ActiveSelf = p.Value.GetBoolean();
                            break;
                        case "position":
                            go.transform.m_LocalPosition = (Vector3)Serializer.Read(p.Value, typeof(Vector3), Vector3.zero, asset, p.Name);
                            break;
                        case "localScale":
                            go.transform.m_LocalScale = (Vector3)Serializer.Read(p.Value, typeof(Vector3), Vector3.one, asset, p.Name);
                            break;
                        case "layer":
                            go.layer = p.Value.GetInt32();
                            break;
                        case "tag":
                            go.tag = p.Value.GetString();
                            break;
                        case "components":
                            foreach (JsonElement c in p.Value.EnumerateArray())
                            {
                                string typeName = c.TryGetProperty("$type", out JsonElement ct) ? ct.GetString() : null;
                                Type type = TypeFinder.Find(typeName);
                                Component component = typeof(Transform).IsAssignableFrom(type) ? go.transform
                                    : type != null && typeof(Component).IsAssignableFrom(type) ? go.AddComponent(type) : null;
                                if (component is null)
                                {
                                    Debug.LogError($"Asset '{asset}': object '{goName}': unknown component \"$type\" '{typeName}'");
                                    continue;
                                }

                                fills.Add((component, c));
                            }

                            break;
                        case "children":
                            foreach (JsonElement child in p.Value.EnumerateArray())
                            {
                                BuildGameObject(child.TryGetProperty("name", out JsonElement n) ? n.GetString() : "GameObject", child, go.transform, fills, asset);
                            }

                            break;
                        default:
                            Debug.LogWarning($"Asset '{asset}': object '{goName}': unknown property '{p.Name}'");
                            break;
                    }
                }
                catch (Exception e) when (e is InvalidOperationException || e is JsonDataException || e is FormatException)
                {
                    Debug.LogError($"Asset '{asset}': object '{goName}': property '{p.Name}': {e.Message}");
                }
            }

            return go;
        }

        /// <summary>
        /// A reference written as a string: "Name" is that asset, "Name/Child/Sub" an object of that prefab's
        /// hierarchy; a component-typed field gets the component of the object named. A missing Sprite or
        /// Material becomes a named empty placeholder.
        /// </summary>
        internal static Object ResolveReference(string reference, Type type)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return null;
            }

            string[] parts = reference.Split('/', 2);
            Object target = LoadAsset(parts[0]);
            if (target is null && (type == typeof(Sprite) || type == typeof(Material)))
            {
                target = s_Cache[parts[0]] = (Object)Serializer.New(type);
                target.name = parts[0];
            }

            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            target = target is null ? throw new JsonDataException($"no asset named '{parts[0]}'")
                : parts.Length == 1 ? target
                : go?.transform.Find(parts[1])?.gameObject ?? throw new JsonDataException($"no object '{parts[1]}' under '{parts[0]}'");
            return Coerce(target, type) ?? throw new JsonDataException($"'{reference}' is a {target.GetType().Name}, not a {type.Name}");
        }
    }

    public static class JsonUtility
    {
        /// <summary>Fills the serialized fields of the target; the same rules as asset loading.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using JsonDocument document = JsonDocument.Parse(json, Resources.s_JsonOptions);
            Serializer.Fill(objectToOverwrite, document.RootElement, (objectToOverwrite as Object)?.name ?? objectToOverwrite.GetType().Name, string.Empty);
            Serializer.Init(objectToOverwrite);
        }

        public static T FromJson<T>(string json)
        {
            // Unity's JsonUtility.FromJson throws an ArgumentException for any type derived from
            // UnityEngine.Object and leaves those types to FromJsonOverwrite; this stub instead
            // creates a ScriptableObject through CreateInstance, and any other type through
            // Serializer.New, and then fills it.
            object target = typeof(ScriptableObject).IsAssignableFrom(typeof(T)) ? ScriptableObject.CreateInstance(typeof(T)) : Serializer.New(typeof(T));
            Serializer.Init(target);
            FromJsonOverwrite(json, target);
            return (T)target;
        }

        /// <summary>The serialized fields as JSON; references to Objects are written as their name (or null).</summary>
        public static string ToJson(object obj, bool prettyPrint = false)
        {
            if (obj == null)
            {
                return string.Empty;
            }

            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
            {
                writer.WriteStartObject();
                Serializer.WriteMembers(writer, obj, 0);
                writer.WriteEndObject();
            }

            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }
}
