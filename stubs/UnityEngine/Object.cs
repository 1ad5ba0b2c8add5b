// Stands in for the Unity engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity's object model with managed lists: each game object holds its components,
    /// transforms hold their children, copies are made by reflection, and a destroyed flag makes an
    /// object compare equal to null as in Unity.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        string title;

        public string name
        {
            get { return this is Component c ? c.gameObject.name : title; }
            set { if (this is Component c) c.gameObject.name = value; else title = value; }
        }

        /// <summary>Destroyed at the end of the frame while the player loop runs, at once otherwise.</summary>
        public static void Destroy(Object obj) { if (!IsNull(obj)) PlayerLoop.Destroy(obj); }

        public static T Instantiate<T>(T original) where T : Object
        {
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) { var copy = (T)Copy(original, new Dictionary<object, object>(), true); copy.name = original.name + "(Clone)"; return copy; }
            // The clone keeps the original's parent in this stub, while Unity's Instantiate
            // without a parent argument puts the clone at the scene root.
            var clone = source.Clone(source.transform.parent);
            clone.name = source.name + "(Clone)";
            return original is GameObject ? clone as T : (T)(Object)clone.components[source.components.IndexOf((Component)(Object)original)];
        }

        // Unity copies what an object holds; other engine objects it refers to stay shared.
        internal static object Copy(object value, Dictionary<object, object> done, bool root = false)
        {
            if (value == null || value is string || value is Delegate || value is Type || value.GetType().IsValueType || !root && value is Object) return value;
            if (done.TryGetValue(value, out var seen)) return seen;
            if (value is Array array)
            {
                var items = (Array)array.Clone();
                done[value] = items;
                if (items.Rank == 1) for (int i = 0; i < items.Length; i++) items.SetValue(Copy(items.GetValue(i), done), i);
                return items;
            }
            if (value is ICollection) return done[value] = Activator.CreateInstance(value.GetType(), value);
            var copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(value, null);
            done[value] = copy;
            for (var t = value.GetType(); t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsValueType) f.SetValue(copy, Copy(f.GetValue(copy), done));
            return copy;
        }

        static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
        public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && destroyed; }
        public override int GetHashCode() { return base.GetHashCode(); }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        internal virtual void Added() { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = Attach(new Transform());
            PlayerLoop.scene.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf { get { return active; } }
        internal bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        T Attach<T>(T c) where T : Component { c.owner = this; components.Add(c); return c; }

        public T AddComponent<T>() where T : Component
        {
            var c = Attach((T)Activator.CreateInstance(typeof(T), true));
            c.Added();
            if (c is MonoBehaviour b && activeInHierarchy) PlayerLoop.Wake(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T found) return found;
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t) found.Add(t);
            foreach (var child in transform.children.ToArray()) child.gameObject.Collect(found, includeInactive);
        }

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was == activeInHierarchy) return;
            foreach (var b in GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (value ? !b.gameObject.activeInHierarchy : !b.gameObject.activeSelf) continue;
                if (!b.awoken) { if (value) PlayerLoop.Wake(b); }
                else if (b.enabled) PlayerLoop.Send(b, value ? "OnEnable" : "OnDisable");
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            var mesh = Mesh.Primitive(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            // Every primitive gets a MeshCollider in this stub, whereas Unity adds a BoxCollider
            // for a cube, a SphereCollider for a sphere and a CapsuleCollider for a capsule or
            // cylinder.
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }

        internal GameObject Clone(Transform parent)
        {
            var clone = new GameObject(name) { layer = layer, tag = tag, active = active };
            clone.transform.SetParent(parent, false);
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localRotation = transform.localRotation;
            clone.transform.localScale = transform.localScale;
            var done = new Dictionary<object, object>();
            foreach (var c in components)
            {
                if (c is Transform) continue;
                var copy = clone.Attach((Component)Copy(c, done, true));
                if (copy is MonoBehaviour b) { b.awoken = b.started = false; if (clone.activeInHierarchy) PlayerLoop.Wake(b); }
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.Clone(clone.transform);
            return clone;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform up_;

        internal Transform() { }

        public Transform parent { get { return up_; } }
        public Vector3 localPosition { get; set; }
        internal Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return up_ == null ? local : up_.localToWorldMatrix * local;
            }
        }

        public Vector3 position
        {
            get { return up_ == null ? localPosition : up_.TransformPoint(localPosition); }
            set { localPosition = up_ == null ? value : up_.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return up_ == null ? localRotation : up_.rotation * localRotation; }
            set { localRotation = up_ == null ? value : Quaternion.Normalize(Inverse(up_.rotation) * value); }
        }

        public Vector3 lossyScale { get { return up_ == null ? localScale : Vector3.Scale(up_.lossyScale, localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 right { get { return rotation * Vector3.right; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        public Vector3 TransformPoint(Vector3 position) { return localToWorldMatrix.MultiplyPoint3x4(position); }
        public Vector3 InverseTransformPoint(Vector3 position) { return localToWorldMatrix.inverse.MultiplyPoint3x4(position); }
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 at = position, scale = lossyScale;
            Quaternion turn = rotation;
            up_?.children.Remove(this);
            up_ = parent;
            parent?.children.Add(this);
            if (!worldPositionStays) return;
            position = at;
            rotation = turn;
            var s = parent == null ? Vector3.one : parent.lossyScale;
            localScale = new Vector3(s.x == 0 ? scale.x : scale.x / s.x, s.y == 0 ? scale.y : scale.y / s.y, s.z == 0 ? scale.z : scale.z / s.z);
        }
    }
}
