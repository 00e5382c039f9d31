// Stand-in for the Unity engine (UnityEngine.dll): Object, the base of everything the engine owns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        internal bool destroyed;

        public virtual string name { get => m_Name; set => m_Name = value; }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static implicit operator bool(Object o) => !IsNull(o);

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace = false) => Clone(original, parent, instantiateInWorldSpace, null, default);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, position, rotation);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object => (T)Instantiate((Object)original, parent, worldPositionStays);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Instantiate((Object)original, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Instantiate((Object)original, position, rotation, parent);

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj))
                Engine.pendingDestroys.Add((obj, Time.now + t));
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            // Marks the root of whatever hierarchy the target sits in, unlike Unity, which keeps
            // only root objects and warns when given a child.
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
                go.transform.root.gameObject.keep = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (go is T g)
                    found.Add(g);
                foreach (var c in go.components)
                    if (c is T t)
                        found.Add(t);
            }
            return found.ToArray();
        }

        // Copies original: a GameObject (or a Component's GameObject) with its whole hierarchy, every
        // reference inside it re-pointed at the copy; any other Object member for member.
        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion rotation)
        {
            if (IsNull(original))
                throw new ArgumentException("The Object you want to instantiate is null.");
            var srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // A non-GameObject such as a Mesh gets a shallow copy that shares every reference
                // field with the original, unlike Unity, which copies its serialized data.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var go = CloneGameObject(srcGo, map);
            go.name = srcGo.name + "(Clone)";
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Value is Component k && !(k is Transform))
                    FixFields(k, map, k.GetType());
            Transform t = go.transform, s = srcGo.transform;
            if (s.parent != null && (parent == null || worldStays))
            {
                t.localPosition = s.position;
                t.localRotation = s.rotation;
                t.localScale = s.lossyScale;
            }
            if (parent != null)
                t.Reparent(parent, position == null && worldStays);
            if (position != null)
            {
                t.position = position.Value;
                t.rotation = rotation;
            }
            foreach (var pair in new List<KeyValuePair<object, object>>(map))
                if (pair.Value is Component k)
                {
                    k.OnCloned((Component)pair.Key);
                    k.OnComponentAdded();
                }
            Engine.Refresh(go);
            return (Object)map[original];
        }

        static GameObject CloneGameObject(GameObject src, Dictionary<object, object> map)
        {
            var go = (GameObject)src.MemberwiseClone();
            go.isPrefab = go.keep = false;
            go.components = new List<Component>();
            map[src] = go;
            foreach (var c in src.components)
            {
                var k = (Component)c.MemberwiseClone();
                k.gameObject = go;
                k.awoken = k.started = k.isOn = false;
                go.components.Add(k);
                map[c] = k;
            }
            go.transform = (Transform)map[src.transform];
            go.transform.m_Parent = null;
            go.transform.children = new List<Transform>();
            Engine.objects.Add(go);
            foreach (var child in src.transform.children)
            {
                var cgo = CloneGameObject(child.gameObject, map);
                cgo.transform.m_Parent = go.transform;
                go.transform.children.Add(cgo.transform);
            }
            return go;
        }

        static bool IsCore(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(RectTransform);

        /// <summary>
        /// Every instance reference field is remapped or copied whether Unity would serialize it or
        /// not, and collections other than arrays and lists stay shared with the original; Unity
        /// copies through serialization, so fields it does not serialize start from their initial
        /// values in the clone.
        /// </summary>
        static void FixFields(object obj, Dictionary<object, object> map, Type type)
        {
            for (; type != null && !IsCore(type); type = type.BaseType)
                foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsValueType)
                        f.SetValue(obj, Fix(f.GetValue(obj), map));
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        // A reference into the cloned hierarchy becomes its counterpart; arrays, lists and [Serializable]
        // objects are copied; anything else is shared.
        static object Fix(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string)
                return v;
            if (map.TryGetValue(v, out object m))
                return m;
            if (v is Object)
                return v;
            object r = v;
            var type = v.GetType();
            if (v is Delegate d)
            {
                Delegate nd = null;
                foreach (var part in d.GetInvocationList())
                    nd = Delegate.Combine(nd, part.Target != null && map.TryGetValue(part.Target, out object tg) ? Delegate.CreateDelegate(part.GetType(), tg, part.Method) : part);
                r = nd;
            }
            else if (v is Array a && a.Rank == 1)
            {
                var na = (Array)a.Clone();
                map[v] = na;
                if (!type.GetElementType().IsValueType)
                    for (int i = 0; i < na.Length; i++)
                        na.SetValue(Fix(na.GetValue(i), map), i);
                return na;
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(type);
                map[v] = nl;
                foreach (var e in (IList)v)
                    nl.Add(Fix(e, map));
                return nl;
            }
            else if (type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly)
            {
                r = memberwiseClone.Invoke(v, null);
                map[v] = r;
                FixFields(r, map, type);
            }
            map[v] = r;
            return r;
        }
    }
}
