// Stand-in for the Unity engine (UnityEngine.Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, RectTransform, ScriptableObject): a plain object hierarchy whose lifecycle messages are
// sent by the stand-in's player loop (Player.cs), not by the real engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name = "";

        public virtual string name { get => _name; set => _name = value ?? ""; }

        /// <summary>
        /// The runtime hash code used here can repeat between live objects, unlike Unity, whose
        /// instance IDs are unique among loaded objects.
        /// </summary>
        public int GetInstanceID() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);

        static bool IsNull(Object o) => o is null || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : (other == null && destroyed);

        public override int GetHashCode() => GetInstanceID();

        public override string ToString() => name + " (" + GetType().Name + ")";

        /// <summary>
        /// The delay t is ignored in this stub: the object is queued and destroyed at the end of
        /// the current frame, unlike Unity, which waits t seconds first.
        /// </summary>
        public static void Destroy(Object obj, float t = 0f) => Player.Destroy(obj);

        /// <summary>
        /// DontDestroyOnLoad does nothing in this stub, unlike Unity, which moves the root object
        /// into a scene that survives scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);

        public static Object Instantiate(Object original)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            // Only GameObjects and Components can be cloned here, and anything else throws, unlike
            // Unity, which also copies other objects such as ScriptableObjects.
            if (go == null) throw new ArgumentException("Instantiate: not a GameObject or Component");
            var map = new Dictionary<Object, Object>();
            var clone = Cloner.CloneHierarchy(go, null, map);
            Cloner.CopyFields(map);
            clone.name = go.name + "(Clone)";
            Player.Activate(clone);
            return original is GameObject ? clone : map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => Player.FindObjectsOfType(typeof(T)).OfType<T>().FirstOrDefault();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>();
    }

    public class ScriptableObject : Object { }

    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool _enabled = true;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (go == null || !go.activeInHierarchy || go.isPrefab) return;
                if (value) Player.AwakeAndEnable(this); else Player.DisableBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => go != null && go.activeInHierarchy && _enabled;

        /// <summary>Raised when OnDisable runs (the stand-in's hook for UniRx's TakeUntilDisable).</summary>
        internal event Action Disabled;
        /// <summary>Raised when the component is destroyed (the hook for UniRx's AddTo).</summary>
        internal event Action Destroyed;
        internal void RaiseDisabled() { var d = Disabled; d?.Invoke(); }
        internal void RaiseDestroyed() { var d = Destroyed; Destroyed = null; d?.Invoke(); }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
        public void StopCoroutine(IEnumerator routine) => Player.StopCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine)
        {
            if (routine == null) throw new NullReferenceException("StopCoroutine: the routine is null");
            Player.StopCoroutine(this, routine);
        }
        public void StopAllCoroutines() => Player.StopAllCoroutines(this);
        public void Invoke(string methodName, float time) => Player.AddInvoke(this, methodName, time, -1);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.AddInvoke(this, methodName, time, repeatRate);
        public void CancelInvoke() => Player.CancelInvoke(this);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isPrefab;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Attach(rect ? new RectTransform() : new Transform());
            Player.Register(this);
            foreach (var c in components)
                if (c != typeof(RectTransform) && c != typeof(Transform)) AddComponent(c);
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            Attach(rect ? new RectTransform() : new Transform());
            Player.Register(this);
        }

        void Attach(Component c) { c.go = this; components.Add(c); }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => !destroyed && _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (isPrefab) return;
            bool now = activeInHierarchy;
            if (was != now)
            {
                if (now) Player.Activate(this); else Player.Deactivate(this);
            }
        }

        internal void SetActiveSilently(bool value) => _activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (rt != null && GetComponent(rt) == null)
                    {
                        if (rt == typeof(RectTransform) || rt == typeof(Transform)) continue;
                        AddComponent(rt);
                    }
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && activeInHierarchy && !isPrefab) Player.AwakeAndEnable(b);
            return c;
        }

        internal void RemoveComponent(Component c) => components.Remove(c);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();

        public T GetComponentInChildren<T>()
        {
            foreach (var g in Descendants(this, false))
            {
                var c = g.GetComponent(typeof(T));
                if (c != null) return (T)(object)c;
            }
            return default;
        }

        internal static IEnumerable<GameObject> Descendants(GameObject root, bool includeInactive)
        {
            if (!includeInactive && !root.activeInHierarchy) yield break;
            yield return root;
            foreach (var child in root.transform.children.ToList())
                foreach (var d in Descendants(child.gameObject, includeInactive))
                    yield return d;
        }

        public static GameObject Find(string name) => Player.Find(name);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        /// <summary>
        /// Position is stored per transform and never combined with the parent's, so moving a
        /// parent does not move its children, unlike Unity, where position is in world space and
        /// follows the hierarchy.
        /// </summary>
        public Vector3 position { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value);
        }

        public int childCount => children.Count;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>
        /// worldPositionStays is ignored, and position and scale are left as they are, unlike
        /// Unity, which recomputes local values so that the world position either stays or follows
        /// the new parent.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (_parent == newParent) return;
            var g = gameObject;
            bool was = g.activeInHierarchy;
            if (_parent != null) _parent.children.Remove(this); else Player.Unroot(g);
            _parent = newParent;
            if (_parent != null) _parent.children.Add(this); else Player.Root(g);
            if (g.isPrefab) return;
            bool now = g.activeInHierarchy;
            if (was != now) { if (now) Player.Activate(g); else Player.Deactivate(g); }
        }

        public Transform GetChild(int index) => children[index];

        public Transform Find(string path)
        {
            Transform cur = this;
            foreach (var part in path.Split('/'))
            {
                cur = cur.children.FirstOrDefault(c => !c.destroyed && c.gameObject.name == part);
                if (cur == null) return null;
            }
            return cur;
        }

        public void SetSiblingIndex(int index)
        {
            if (_parent == null) return;
            var list = _parent.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        /// <summary>When set, the rect spans the window less these margins (a stretched UI element).</summary>
        public Vector2? stretchMargin { get; set; }

        public Rect rect
        {
            get
            {
                if (stretchMargin.HasValue)
                    return new Rect(0, 0, Screen.width - stretchMargin.Value.x, Screen.height - stretchMargin.Value.y);
                // The rect here is sizeDelta alone, unlike Unity, which derives it from the
                // anchors, pivot and parent rect, so the two only agree when the anchors meet at
                // one point.
                return new Rect(0, 0, sizeDelta.x, sizeDelta.y);
            }
        }
    }

    /// <summary>Copies a prefab hierarchy as Unity's Instantiate does: serialized fields are copied and
    /// references to objects inside the copied hierarchy point at their copies.</summary>
    static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            var dst = new GameObject(src.name, src.transform is RectTransform);
            dst.SetActiveSilently(src.activeSelf);
            map[src] = dst;
            map[src.transform] = dst.transform;
            if (parent != null) dst.transform.SetParent(parent, false);
            foreach (var c in src.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = dst;
                dst.components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in src.transform.children)
                CloneHierarchy(child.gameObject, dst.transform, map);
            return dst;
        }

        internal static void CopyFields(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
            {
                if (!(pair.Key is Component src)) continue;
                var dst = (Component)pair.Value;
                for (var t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly) continue;
                        if (t == typeof(Behaviour) && f.Name != "_enabled") continue;
                        var v = f.GetValue(src);
                        // Only values Unity would serialize are copied; other objects keep the copy's own.
                        if (v != null && !f.FieldType.IsValueType && !(v is string) && !(v is Object) && !(v is Array) && !(v is IList)) continue;
                        f.SetValue(dst, Remap(v, f.FieldType, map));
                    }
                }
            }
        }

        static object Remap(object v, Type type, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            if (v is Array arr && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var copy = Array.CreateInstance(type.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(Remap(arr.GetValue(i), type.GetElementType(), map), i);
                return copy;
            }
            if (v is IList list && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                var et = type.GetGenericArguments()[0];
                foreach (var e in list) copy.Add(Remap(e, et, map));
                return copy;
            }
            return v;
        }
    }
}
