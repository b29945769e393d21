// Stand-in for the Unity engine's object model: objects, game objects, components, behaviours and
// transforms, with the engine's null for destroyed objects and Instantiate's deep copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (!a && !b) || (a && b && ReferenceEquals(a, b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object other && this == other;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static T Instantiate<T>(T original) where T : Object
        {
            Transform t = Root(original).transform;
            return Instantiate(original, t.position, t.rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Instantiate(original, position, rotation, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Copy(Root(original), map);
            copy.name += "(Clone)";
            copy.transform.SetParentRaw(parent);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            foreach (var (from, to) in map)
                if (to is Component c && c is not Transform)
                    CopyFields(from, to, map);
            foreach (Component c in copy.GetComponentsInChildren<Component>(true)) Engine.Awake(c);
            return (T)map[original];
        }

        static GameObject Root(Object o) => o as GameObject ?? ((Component)o).gameObject;

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, SceneManager.active) { layer = source.layer, activeSelf = source.activeSelf, tag = source.tag };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components.Skip(1))
                map[c] = copy.Add((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (Transform child in source.transform)
                Copy(child.gameObject, map).transform.SetParentRaw(copy.transform);
            return copy;
        }

        // Field values are copied as the engine serializes them; references into the copied
        // hierarchy are pointed at their copies.
        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == nameof(MonoBehaviour.started)) continue;
                    object v = f.GetValue(from);
                    if (v is Object o && o is not null && map.TryGetValue(o, out Object mapped)) v = mapped;
                    // Every instance field is copied here, private and unserialized ones too, and
                    // lists and arrays end up shared with the original, whereas Unity's
                    // Instantiate copies only serialized fields and gives the clone its own lists.
                    f.SetValue(to, v);
                }
        }

        public static void Destroy(Object obj)
        {
            if (obj) Engine.pendingDestroys.Add(obj);
        }

        public static void DontDestroyOnLoad(Object obj)
        {
            Root(obj).transform.root.gameObject.scene = SceneManager.dontDestroyOnLoad;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene scene;
        public int layer;
        public string tag = "Untagged";
        public bool activeSelf { get; internal set; } = true;
        public Transform transform => (Transform)components[0];

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, SceneManager.active) { }

        // The scene is the root's: a child follows its parent's.
        internal Scene Scene => transform.root.gameObject.scene;

        // Assets are built with no scene: they get no messages and are not listed.
        internal GameObject(string name, Scene scene, Transform transform = null)
        {
            this.name = name;
            this.scene = scene;
            Add(transform ?? new Transform());
            if (scene != null) Engine.Track(this);
        }

        internal Component Add(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        /// <summary>
        /// Only the flag is set here, while Unity's SetActive also runs OnEnable or OnDisable on
        /// the object's behaviours within the call.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component c = Add((Component)Activator.CreateInstance(type, true));
            Engine.Awake(c);
            return c;
        }

        public T GetComponent<T>() => transform.GetComponent<T>();
        public T GetComponentInChildren<T>() => transform.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => transform.GetComponentsInChildren<T>(includeInactive);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponents<T>() => gameObject.components.OfType<T>().Where(c => c is Object o && o).ToArray();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transform, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !t.gameObject.activeSelf) return;
            found.AddRange(t.gameObject.components.OfType<T>().Where(c => c is Object o && o));
            foreach (Transform child in t) Collect(child, includeInactive, found);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Transform : Component, IEnumerable
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => parentTransform;
            set => SetParent(value);
        }

        public Transform root => parentTransform ? parentTransform.root : this;
        public int childCount => children.Count(c => c);
        public Transform GetChild(int index) => children.Where(c => c).ElementAt(index);
        public IEnumerator GetEnumerator() => children.Where(c => c).ToList().GetEnumerator();

        // Keeps the world position and rotation, as the engine does.
        public void SetParent(Transform p)
        {
            // Only world position and rotation are kept here, unlike Unity's SetParent, which also
            // adjusts localScale to keep the world scale as near as it can.
            Vector3 pos = position;
            Quaternion rot = rotation;
            SetParentRaw(p);
            position = pos;
            rotation = rot;
        }

        internal void SetParentRaw(Transform p)
        {
            if (parentTransform) gameObject.scene = root.gameObject.scene;
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parentTransform ? parentTransform.TransformPoint(v) : v;
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = parentTransform ? parentTransform.InverseTransformPoint(p) : p;
            v = Quaternion.Inverse(localRotation) * (v - localPosition);
            return new Vector3(v.x / localScale.x, v.y / localScale.y, v.z / localScale.z);
        }

        public Vector3 position
        {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }

        public Quaternion rotation
        {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void LookAt(Vector3 target) => rotation = Quaternion.LookRotation(target - position, Vector3.up);
    }

    public class RectTransform : Transform { }
}
