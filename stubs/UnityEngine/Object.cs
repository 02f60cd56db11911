// Stand-in for the Unity engine (UnityEngine): objects, GameObjects and components, with the
// members that the scripts, the other stand-ins and the host call. Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int lastID;
        int id = ++lastID;
        internal bool destroyed;
        public HideFlags hideFlags;

        public virtual string name { get; set; }

        public int GetInstanceID()
        {
            return id;
        }

        static Object Alive(Object o)
        {
            return o is null || o.destroyed ? null : o;
        }

        public static implicit operator bool(Object o)
        {
            return Alive(o) is not null;
        }

        public static bool operator ==(Object a, Object b)
        {
            return ReferenceEquals(Alive(a), Alive(b));
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o && this == o;
        }

        public override int GetHashCode()
        {
            return id;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, null, position, rotation);
        }

        /// <summary>
        /// A Mesh is copied; a GameObject or Component copies its whole tree, with the references
        /// inside the tree pointing into the copy. The copy keeps the local transform values.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (original is Mesh)
            {
                var mesh = (Object)original.MemberwiseClone();
                mesh.id = ++lastID;
                mesh.name = original.name + "(Clone)";
                return (T)mesh;
            }
            // Any other asset, such as a Material or a Texture2D, also comes this way. There the
            // source GameObject is null and the copy fails. Unity copies such assets too.
            return Instantiate(original, parent, null, null);
        }

        static T Instantiate<T>(T original, Transform parent, Vector3? position, Quaternion? rotation) where T : Object
        {
            GameObject source = original is Component c ? c.gameObject : original as GameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, (Component)pair.Value, map);
            }
            copy.transform.localPosition = position ?? copy.transform.localPosition;
            copy.transform.localRotation = rotation ?? copy.transform.localRotation;
            copy.transform.SetParent(parent);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType());
            copy.activeSelf = source.activeSelf;
            map[source] = copy;
            foreach (Component component in source.components)
            {
                map[component] = component is Transform ? copy.transform : copy.Attach(component.GetType());
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.Attach(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Copies what Unity serializes: public and [SerializeField] fields of plain values, Object
        /// references, arrays and lists. Other fields keep the new instance's own values.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            Func<object, object> remap = v => v is Object o && map.ContainsKey(o) ? map[o] : v;
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsInitOnly)
                        continue;
                    object value = f.GetValue(from);
                    if (value is Array array)
                    {
                        var copy = (Array)array.Clone();
                        for (int i = 0; i < copy.Length; i++)
                            copy.SetValue(remap(copy.GetValue(i)), i);
                        f.SetValue(to, copy);
                    }
                    else if (value is IList list && value.GetType().IsGenericType)
                    {
                        var copy = (IList)Activator.CreateInstance(value.GetType());
                        foreach (object item in list)
                            copy.Add(remap(item));
                        f.SetValue(to, copy);
                    }
                    else if (value == null || value is Object || value is string || f.FieldType.IsValueType)
                    {
                        f.SetValue(to, remap(value));
                    }
                }
            }
        }

        /// <summary>
        /// Takes effect at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            Engine.dying.Add(obj);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!obj)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyImmediate(child.gameObject);
                foreach (Component component in go.components.ToArray())
                    DestroyImmediate(component);
                go.transform.Attach(null);
                Engine.objects.Remove(go);
            }
            else if (obj is Component component)
            {
                if (component.live)
                    Engine.Call(component, "OnDisable");
                if (component.awoken)
                    Engine.Call(component, "OnDestroy");
                component.gameObject.components.Remove(component);
            }
            obj.destroyed = true;
        }

        /// <summary>
        /// Enabled components on objects active in the scene.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so asking for GameObject gives an empty array. Unity's
            // FindObjectsOfType<GameObject> returns the active GameObjects.
            return Engine.objects.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<T>())
                .Where(c => !(c is Behaviour b) || b.enabled).ToArray();
        }
    }

    public class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        public bool activeSelf { get; internal set; } = true;

        public Transform transform { get; private set; }

        public GameObject gameObject
        {
            get
            {
                return this;
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
            }
        }

        /// <summary>
        /// A Transform type among the types (RectTransform) becomes the object's transform.
        /// </summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)Attach(components.FirstOrDefault(typeof(Transform).IsAssignableFrom) ?? typeof(Transform));
            Engine.objects.Add(this);
            foreach (Type type in components.Where(type => !typeof(Transform).IsAssignableFrom(type)))
                AddComponent(type);
        }

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public Component AddComponent(Type type)
        {
            Component component = Attach(type);
            Engine.Refresh(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>()
        {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// Itself first, then its children depth first; objects that are not active are skipped.
        /// </summary>
        public T[] GetComponentsInChildren<T>()
        {
            if (!activeInHierarchy)
                return new T[0];
            return components.OfType<T>()
                .Concat(transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>())).ToArray();
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            Engine.RefreshTree(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        internal bool live, awoken, started;

        public Transform transform
        {
            get
            {
                return gameObject.transform;
            }
        }

        public override string name
        {
            get
            {
                return gameObject.name;
            }
            set
            {
                gameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return gameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool m_Enabled = true;

        public bool enabled
        {
            get
            {
                return m_Enabled;
            }
            set
            {
                m_Enabled = value;
                Engine.Refresh(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get
            {
                return m_Enabled && gameObject.activeInHierarchy;
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Runs to the first yield at once; the frame loop resumes it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            Engine.Resume(new Engine.Routine { owner = this, steps = routine });
        }
    }

    /// <summary>
    /// Position, rotation and scale relative to the parent. The position and rotation setters
    /// set the local values, which are the world values at the root, where every caller sets them.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount
        {
            get
            {
                return children.Count;
            }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Vector3 position
        {
            get
            {
                return parent == null ? localPosition : parent.TransformPoint(localPosition);
            }
            set
            {
                localPosition = value;
            }
        }

        public Quaternion rotation
        {
            get
            {
                return parent == null ? localRotation : parent.rotation * localRotation;
            }
            set
            {
                localRotation = value;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 local = localPosition + localRotation * Vector3.Scale(localScale, point);
            return parent == null ? local : parent.TransformPoint(local);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        /// <summary>
        /// Keeps the local values, and enables or disables the tree as its new place decides.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            // Unity's one-argument SetParent keeps the world position and changes the local values
            // to match. This one keeps the local values, so the object moves with its new parent.
            Attach(newParent);
            Engine.RefreshTree(gameObject);
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
    }
}
