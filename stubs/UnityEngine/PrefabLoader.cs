// Part of the Unity engine stand-in: Resources, the JSON prefab loader and the clone used by Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Assets come from JSON files in a Resources folder beside the running program, not
            // from Unity's built assets; PrefabLoader.Load decides what a missing path gives.
            return (T)PrefabLoader.Load(path, typeof(T));
        }
    }

    // Serializable members of a type, as Unity picks them: public or [SerializeField] instance fields,
    // not static, readonly, const or [NonSerialized], of a serializable type.
    internal static class Serial
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] Fields(Type t)
        {
            FieldInfo[] result;
            if (s_Fields.TryGetValue(t, out result)) return result;
            List<FieldInfo> list = new List<FieldInfo>();
            List<Type> chain = new List<Type>();
            for (Type cur = t; cur != null && cur != typeof(object) && cur != typeof(Object) && cur != typeof(ValueType); cur = cur.BaseType)
                chain.Insert(0, cur);
            foreach (Type cur in chain)
            {
                foreach (FieldInfo f in cur.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    #pragma warning disable SYSLIB0050 // the attribute flag is what [NonSerialized] sets
                    if (f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
#pragma warning restore SYSLIB0050
                    if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (!IsSerializableType(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            result = list.ToArray();
            s_Fields[t] = result;
            return result;
        }

        internal static bool IsBuiltinValue(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
                || (t.IsValueType && t.Namespace == "UnityEngine" && t.Assembly == typeof(Object).Assembly);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (IsBuiltinValue(t)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
            if (t.IsGenericTypeDefinition || t.IsInterface || t.IsPointer) return false;
            if (t.IsGenericType && !typeof(UnityEventBase).IsAssignableFrom(t)) return false;
#pragma warning disable SYSLIB0050 // the attribute flag is what [Serializable] sets
            return (t.Attributes & TypeAttributes.Serializable) != 0;
#pragma warning restore SYSLIB0050
        }

        internal static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                return Activator.CreateInstance(t, true);
            return RuntimeHelpers.GetUninitializedObject(t);
        }
    }

    internal static class Cloner
    {
        internal static GameObject CloneLive(GameObject src, Transform parent, bool worldPositionStays, bool setPose, Vector3 position,
            Quaternion rotation, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> comps = new List<KeyValuePair<Component, Component>>();
            GameObject root = CreateTree(src, map, comps);
            foreach (KeyValuePair<Component, Component> kv in comps)
                CopyFields(kv.Key, kv.Value, kv.Key.GetType(), map, 0);
            root.name = src.name + "(Clone)";
            if (parent != null) root.transform.SetParent(parent, worldPositionStays);
            if (setPose)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            Host.MakeLive(root);
            return root;
        }

        private static GameObject CreateTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> comps)
        {
            GameObject go = new GameObject(src.name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            if (src.transform is RectTransform) go.MakeRectTransform();
            Transform st = src.transform, nt = go.transform;
            nt.m_LocalPosition = st.m_LocalPosition;
            nt.m_LocalRotation = st.m_LocalRotation;
            map[src] = go;
            map[st] = nt;
            comps.Add(new KeyValuePair<Component, Component>(st, nt));
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component c = src.m_Components[i];
                if (c.m_Destroyed) continue;
                Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.m_GameObject = go;
                go.m_Components.Add(nc);
                map[c] = nc;
                comps.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (Transform ch in st.m_Children)
            {
                if (ch.m_Destroyed || ch.gameObject.m_Destroyed) continue;
                GameObject cc = CreateTree(ch.gameObject, map, comps);
                cc.transform.m_Parent = nt;
                nt.m_Children.Add(cc.transform);
            }
            return go;
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Serial.Fields(type))
                f.SetValue(dst, CloneValue(f.GetValue(src), map, depth));
        }

        private static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (!ReferenceEquals(o, null))
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (Serial.IsBuiltinValue(t)) return value;
            if (t.IsArray)
            {
                Array a = (Array)value;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList l = (IList)value;
                IList nl = (IList)Activator.CreateInstance(t);
                foreach (object e in l) nl.Add(CloneValue(e, map, depth));
                return nl;
            }
            if (!Serial.IsSerializableType(t)) return value;
            if (depth > 10) return null;
            object copy = Serial.New(t);
            CopyFields(value, copy, t, map, depth + 1);
            return copy;
        }
    }

    internal static class PrefabLoader
    {
        private static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>();
        private static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        private static string FileFor(string path)
        {
            return Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
        }

        internal static void DestroyCache()
        {
            foreach (GameObject go in s_Prefabs.Values) Host.MarkDestroyed(go);
            foreach (Object o in s_Assets.Values)
            {
                Component c = o as Component;
                if (c != null) Host.MarkDestroyed(c.gameObject);
                else o.m_Destroyed = true;
            }
            s_Prefabs.Clear();
            s_Assets.Clear();
        }

        internal static Object Load(string path, Type type)
        {
            if (path == null) throw new ArgumentNullException("path");
            if (type == typeof(GameObject) || type == typeof(Object))
                return LoadPrefab(path);
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab != null) return prefab.GetComponent(type);
                // When no prefab file exists, a component type gets a blank component on a new,
                // not-live GameObject, or null for an abstract type; Unity's Resources.Load
                // returns null for a path it cannot find.
                return Placeholder(path, type);
            }
            if (!typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Resources.Load: not an Object type: " + type);
            // Any other Object type is never looked up on disk. The first load of a path creates a
            // blank instance named after the path, or null for an abstract type, and later loads
            // return that same instance. Unity returns null for a missing asset.
            return Placeholder(path, type);
        }

        // A blank asset (or a not-live GameObject with the component) carrying the path as its name.
        private static Object Placeholder(string path, Type type)
        {
            string key = type.FullName + "|" + path;
            Object o;
            if (s_Assets.TryGetValue(key, out o)) return o;
            if (type.IsAbstract) return null;
            if (typeof(Component).IsAssignableFrom(type))
            {
                GameObject go = new GameObject(Path.GetFileName(path), false);
                o = go.AddComponent(type);
            }
            else
            {
                o = (Object)Activator.CreateInstance(type, true);
                o.name = path;
            }
            s_Assets[key] = o;
            return o;
        }

        private static GameObject LoadPrefab(string path)
        {
            GameObject go;
            if (s_Prefabs.TryGetValue(path, out go)) return go;
            string file = FileFor(path);
            if (!File.Exists(file)) return null;
            JsonDocumentOptions opts = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), opts))
            {
                List<KeyValuePair<Component, JsonElement>> fields = new List<KeyValuePair<Component, JsonElement>>();
                go = BuildNode(Path.GetFileName(path), doc.RootElement, null, fields);
                s_Prefabs[path] = go;
                foreach (KeyValuePair<Component, JsonElement> kv in fields)
                    ApplyObject(kv.Key, kv.Key.GetType(), kv.Value, go);
            }
            return go;
        }

        private static GameObject BuildNode(string name, JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> fields)
        {
            GameObject go = new GameObject(name, false);
            if (parent != null)
            {
                go.transform.m_Parent = parent;
                parent.m_Children.Add(go.transform);
            }
            JsonElement v;
            if (e.TryGetProperty("active", out v)) go.m_ActiveSelf = v.GetBoolean();
            if (e.TryGetProperty("layer", out v)) go.layer = LayerMask.NameToLayer(v.GetString());
            if (e.TryGetProperty("tag", out v)) go.tag = v.GetString();
            if (e.TryGetProperty("position", out v)) go.transform.m_LocalPosition = (Vector3)Convert(v, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out v)) go.transform.m_LocalRotation = Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), null));
            if (e.TryGetProperty("components", out v))
            {
                HashSet<Component> listed = new HashSet<Component>();
                foreach (JsonProperty p in v.EnumerateObject())
                {
                    Component c;
                    if (p.Name == "Transform") continue;
                    if (p.Name == "RectTransform") c = go.MakeRectTransform();
                    else
                    {
                        Type t = FindComponentType(p.Name);
                        c = null;
                        foreach (Component existing in go.m_Components)
                            if (existing.GetType() == t && !listed.Contains(existing)) { c = existing; break; }
                        if (c == null) c = go.AddComponent(t);
                    }
                    listed.Add(c);
                    if (p.Value.ValueKind == JsonValueKind.Object) fields.Add(new KeyValuePair<Component, JsonElement>(c, p.Value));
                }
            }
            if (e.TryGetProperty("children", out v))
            {
                foreach (JsonProperty p in v.EnumerateObject()) BuildNode(p.Name, p.Value, go.transform, fields);
            }
            return go;
        }

        private static Type FindComponentType(string name)
        {
            Type t;
            if (s_Types.TryGetValue(name, out t)) return t;
            t = ScanTypes(name);
            if (t == null)
            {
                Assembly entry = Assembly.GetEntryAssembly();
                if (entry != null)
                {
                    foreach (AssemblyName an in entry.GetReferencedAssemblies())
                    {
                        try { Assembly.Load(an); } catch (Exception) { }
                    }
                }
                t = ScanTypes(name);
            }
            s_Types[name] = t;
            return t;
        }

        private static Type ScanTypes(string name)
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                {
                    if (t == null || t.Name != name || t.IsAbstract || t.IsGenericTypeDefinition) continue;
                    if (typeof(Component).IsAssignableFrom(t)) return t;
                }
            }
            return null;
        }

        // Fills the members of target (a component, or a boxed struct / class instance) from a JSON object.
        private static void ApplyObject(object target, Type type, JsonElement obj, GameObject root)
        {
            foreach (JsonProperty p in obj.EnumerateObject())
            {
                FieldInfo f;
                PropertyInfo pi;
                FindMember(type, p.Name, out f, out pi);
                Type mt = f != null ? f.FieldType : pi.PropertyType;
                if (typeof(UnityEventBase).IsAssignableFrom(mt) && (p.Value.ValueKind == JsonValueKind.String || p.Value.ValueKind == JsonValueKind.Array))
                {
                    UnityEventBase ev = (UnityEventBase)(f != null ? f.GetValue(target) : pi.GetValue(target));
                    if (ev == null)
                    {
                        ev = (UnityEventBase)Serial.New(mt);
                        if (f != null) f.SetValue(target, ev); else pi.SetValue(target, ev);
                    }
                    if (p.Value.ValueKind == JsonValueKind.String) ev.AddPersistentCall(p.Value.GetString());
                    else foreach (JsonElement m in p.Value.EnumerateArray()) ev.AddPersistentCall(m.GetString());
                    continue;
                }
                object value = Convert(p.Value, mt, root);
                if (f != null) f.SetValue(target, value);
                else pi.SetValue(target, value);
            }
        }

        private static void FindMember(Type type, string name, out FieldInfo field, out PropertyInfo prop)
        {
            field = null;
            prop = null;
            foreach (FieldInfo f in Serial.Fields(type))
            {
                if (f.Name == name) field = f;
            }
            if (field != null) return;
            for (Type cur = type; cur != null && cur != typeof(object); cur = cur.BaseType)
            {
                PropertyInfo p = cur.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite && p.GetIndexParameters().Length == 0 && p.SetMethod != null && p.SetMethod.IsPublic
                    && cur.Assembly == typeof(Object).Assembly)
                {
                    prop = p;
                    return;
                }
                if (p != null && typeof(UnityEventBase).IsAssignableFrom(p.PropertyType) && cur.Assembly == typeof(Object).Assembly)
                {
                    prop = p;
                    return;
                }
            }
        }

        private static float F(JsonElement e) { return (float)e.GetDouble(); }

        private static float[] Floats(JsonElement e)
        {
            float[] r = new float[e.GetArrayLength()];
            int i = 0;
            foreach (JsonElement x in e.EnumerateArray()) r[i++] = F(x);
            return r;
        }

        private static object Convert(JsonElement e, Type t, GameObject root)
        {
            if (e.ValueKind == JsonValueKind.Null)
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            if (t == typeof(bool)) return e.GetBoolean();
            if (t.IsEnum) return Enum.Parse(t, e.GetString());
            if (t.IsPrimitive || t == typeof(decimal))
            {
                if (t == typeof(float)) return (float)e.GetDouble();
                if (t == typeof(double)) return e.GetDouble();
                return System.Convert.ChangeType(e.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Vector3))
            {
                float[] f = Floats(e);
                return new Vector3(f[0], f[1], f.Length > 2 ? f[2] : 0f);
            }
            if (t == typeof(Color))
            {
                float[] f = Floats(e);
                return new Color(f[0], f[1], f[2], f.Length > 3 ? f[3] : 1f);
            }
            if (t == typeof(Keyframe))
            {
                float[] f = Floats(e);
                return new Keyframe(f[0], f[1]);
            }
            if (t == typeof(AnimationCurve))
            {
                List<Keyframe> keys = new List<Keyframe>();
                foreach (JsonElement k in e.EnumerateArray()) keys.Add((Keyframe)Convert(k, typeof(Keyframe), root));
                return new AnimationCurve(keys.ToArray());
            }
            if (typeof(Object).IsAssignableFrom(t))
            {
                string s = e.GetString();
                if (s.StartsWith("@")) return ResolveRef(s.Substring(1), t, root);
                return Load(s.Substring(4), t);
            }
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                Array a = Array.CreateInstance(et, e.GetArrayLength());
                int i = 0;
                foreach (JsonElement x in e.EnumerateArray()) a.SetValue(Convert(x, et, root), i++);
                return a;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                IList l = (IList)Activator.CreateInstance(t);
                foreach (JsonElement x in e.EnumerateArray()) l.Add(Convert(x, et, root));
                return l;
            }
            object inst = Serial.New(t);
            ApplyObject(inst, t, e, root);
            return inst;
        }

        private static Object ResolveRef(string path, Type t, GameObject root)
        {
            path = path.Trim('/');
            Transform tr = path.Length == 0 ? root.transform : root.transform.Find(path);
            GameObject go = tr.gameObject;
            if (t == typeof(GameObject) || t == typeof(Object)) return go;
            return go.GetComponent(t);
        }
    }
}
