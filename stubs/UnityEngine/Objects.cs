// Stand-in for Unity's object model: objects, components, the hierarchy, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string objectName = "";
        internal bool destroyed;
        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => (a is null || a.destroyed) ? (b is null || b.destroyed) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => ReferenceEquals(this, o);
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().Name + ")";

        public static void Destroy(Object obj) => PlayerLoop.destroyQueue.Add(obj);

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Casts the original to GameObject, so passing a component throws an
            // InvalidCastException, where Unity clones the component's object and returns the
            // matching component.
            var source = (GameObject)(Object)original;
            var copy = GameObject.Copy(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                RemapFields(pair.Value, map);
            copy.name = source.name + "(Clone)";
            copy.transform.SetParent(parent, false);
            return (T)(Object)copy;
        }

        // Fields that point inside the original point at the copy; every event gets fresh listeners.
        static void RemapFields(Object copy, Dictionary<Object, Object> map)
        {
            for (var t = copy.GetType(); t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = f.GetValue(copy);
                    if (value is UnityEventBase)
                        f.SetValue(copy, Activator.CreateInstance(value.GetType()));
                    else if (value is Object o && map.TryGetValue(o, out var mapped))
                        f.SetValue(copy, mapped);
                }
        }

        internal Object ShallowCopy() => (Object)MemberwiseClone();

        public static T FindObjectOfType<T>() where T : Object =>
            PlayerLoop.SceneObjects(false).SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;
        internal bool prefab;
        public string tag = "Untagged";
        public Transform transform { get; private set; }

        public GameObject(string name = "New Game Object", params Type[] componentTypes)
        {
            this.name = name;
            transform = (Transform)AddComponent(componentTypes.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            PlayerLoop.roots.Add(this);
            foreach (var t in componentTypes.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                AddComponent(t);
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null ? !prefab : transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only sets the flag, so no OnEnable or OnDisable runs as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Creates and attaches the component without calling Awake or adding types named by
        /// RequireComponent, both of which Unity does at once.
        /// </summary>
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var g in child.gameObject.Walk(includeInactive))
                    yield return g;
        }

        public void SendMessage(string methodName, object value)
        {
            bool received = false;
            foreach (var c in components.ToList())
            {
                var m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(mi => mi.Name == methodName && mi.GetParameters().Length <= 1);
                if (m == null)
                    continue;
                received = true;
                m.Invoke(c, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string path)
        {
            var parts = path.Trim('/').Split('/');
            return PlayerLoop.SceneObjects(false).FirstOrDefault(g =>
            {
                var t = g.transform;
                for (int i = parts.Length - 1; i >= 0; i--, t = t.parent)
                    if (t == null || t.name != parts[i])
                        return false;
                return !path.StartsWith("/") || t == null;
            });
        }

        /// <summary>
        /// A tag with no match gives null whether or not it is defined, where Unity throws for a
        /// tag that is not defined.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => PlayerLoop.SceneObjects(false).FirstOrDefault(g => g.tag == tag);

        internal static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { tag = source.tag, active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            source.transform.CopyTo(copy.transform);
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)c.ShallowCopy();
                cc.gameObject = copy;
                cc.awoken = cc.started = false;
                copy.components.Add(cc);
                map[c] = cc;
            }
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so changing it calls no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int lastFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine { owner = this, routine = routine, lastFrame = PlayerLoop.frameCount };
            if (PlayerLoop.Resume(co))
                PlayerLoop.coroutines.Add(co);
            return co;
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos, localScl = Vector3.one;
        Quaternion localRot = Quaternion.identity;
        Vector3? eulerSet; // angles that were set read back as set, as Unity's do

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 pos = position;
            Quaternion rot = rotation;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            else
                PlayerLoop.roots.Remove(gameObject);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            else
                PlayerLoop.roots.Add(gameObject);
            // Keeps world position and rotation but not world scale, which Unity also keeps, so
            // localScale stays as it was.
            if (worldPositionStays)
            {
                position = pos;
                localRot = newParent == null ? rot : Quaternion.Inverse(newParent.rotation) * rot;
            }
        }

        internal void CopyTo(Transform t)
        {
            t.localPos = localPos;
            t.localRot = localRot;
            t.localScl = localScl;
            t.eulerSet = eulerSet;
            if (this is RectTransform r)
                ((RectTransform)t).rect = r.rect;
        }

        public Vector3 localPosition { get => localPos; set => localPos = value; }
        public Vector3 localScale { get => localScl; set => localScl = value; }
        public Vector3 position
        {
            get => parentTransform == null ? localPos : parentTransform.localToWorldMatrix.MultiplyPoint3x4(localPos);
            set => localPos = parentTransform == null ? value : parentTransform.localToWorldMatrix.inverse.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => parentTransform == null ? localRot : parentTransform.rotation * localRot;
            set
            {
                localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
                eulerSet = null;
            }
        }
        public Vector3 eulerAngles
        {
            get => eulerSet ?? rotation.eulerAngles;
            set
            {
                rotation = Quaternion.Euler(value);
                eulerSet = value;
            }
        }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public void Translate(Vector3 translation) => position += rotation * translation;
        public void Rotate(Vector3 eulers) => rotation = rotation * Quaternion.Euler(eulers);
        public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            var q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Vector3 target)
        {
            var f = (target - position).normalized;
            if (f == Vector3.zero)
                return;
            rotation = Quaternion.Euler(MathF.Asin(-f.y) * 180f / MathF.PI, MathF.Atan2(f.x, f.z) * 180f / MathF.PI, 0);
        }

        /// <summary>
        /// Matches direct children by name only, so a path such as "a/b" finds nothing here, where
        /// Unity walks it down the hierarchy.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    // UI objects: position is the centre in screen pixels, rect is relative to it.
    public class RectTransform : Transform
    {
        public Rect rect = new Rect(-50, -50, 100, 100);
        internal bool Contains(Vector2 p)
        {
            var pos = position;
            return new Rect(pos.x + rect.x, pos.y + rect.y, rect.width, rect.height).Contains(p);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Tests the unrotated, unscaled rect around the object's position and takes no camera,
        /// where Unity maps the point through the camera and the full transform.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => rect.Contains(screenPoint);
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public class SerializeField : Attribute { }

    public class RequireComponent : Attribute
    {
        /// <summary>
        /// Ignores the type, and AddComponent never reads the attribute, so the required component
        /// is not added as it is in Unity.
        /// </summary>
        public RequireComponent(Type type) { }
    }
}
