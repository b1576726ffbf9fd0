// Stand-in for the Unity engine's object model: scene objects, assets, components and the
// messages (Awake, Start, Update, OnDestroy) that the engine sends to them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        /// <summary>
        /// A destroyed object is false, as in Unity.
        /// </summary>
        public static implicit operator bool(Object obj)
        {
            return !(obj is null) && !obj.destroyed;
        }

        /// <summary>
        /// A destroyed object equals null, as in Unity.
        /// </summary>
        public static bool operator ==(Object a, Object b)
        {
            if (!a || !b)
            {
                return !a && !b;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            // Unlike Unity, whose Equals treats a destroyed object as equal to null as the ==
            // operator does, this stub compares references only, so a destroyed object is not
            // Equal to null.
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies the hierarchy and each component's public fields, then wakes the copy. Only
        /// GameObjects are copied by this stand-in.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            // A Component passed here fails this cast, unlike Unity, which copies the component's
            // whole GameObject and returns the matching component of the copy.
            var source = (GameObject)(Object)original;
            return (T)(Object)GameObject.Clone(source, source.transform.position, source.transform.rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)(Object)GameObject.Clone((GameObject)(Object)original, position, rotation);
        }

        /// <summary>
        /// Unlike Unity, the stand-in destroys at once rather than at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        /// <summary>
        /// The allowDestroyingAssets argument is ignored: assets are destroyed like scene objects,
        /// whereas Unity refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (!obj)
            {
                return;
            }

            if (obj is GameObject gameObject)
            {
                gameObject.transform.parent = null;
                gameObject.DestroyTree();
                return;
            }

            if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                component.Release();
                return;
            }

            obj.destroyed = true;
        }

        /// <summary>
        /// Components of type T on the active objects of the scene; assets are not searched.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject gameObject in GameObject.SceneObjects.ToArray())
            {
                if (!gameObject.activeInHierarchy)
                {
                    continue;
                }

                // Only components are matched, so FindObjectsOfType<GameObject>() gives an empty
                // array here, while Unity returns the active GameObjects.
                foreach (Component component in gameObject.components)
                {
                    if (component is T match)
                    {
                        found.Add(match);
                    }
                }
            }

            return found.ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> SceneObjects = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        private bool inScene;
        private bool active = true;

        public int layer;

        public GameObject(string name) : this(name, true)
        {
        }

        /// <summary>
        /// An object made outside the scene is an asset: its components get no messages.
        /// </summary>
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (inScene)
            {
                EnterScene();
            }
        }

        public Transform transform { get; }

        public bool activeSelf
        {
            get { return active; }
        }

        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Activating a scene object wakes the components that were added while it was inactive.
        /// </summary>
        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent when the state changes, unlike Unity.
            active = value;
            if (value && inScene)
            {
                WakeTree();
            }
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            if (inScene && activeInHierarchy && component is MonoBehaviour behaviour)
            {
                behaviour.Wake();
            }

            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    return match;
                }
            }

            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectComponents(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform current = transform; current != null; current = current.parent)
            {
                T match = current.gameObject.GetComponent<T>();
                if (match != null)
                {
                    return match;
                }
            }

            return default(T);
        }

        private void CollectComponents<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }

            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }

            foreach (Transform child in transform.children)
            {
                child.gameObject.CollectComponents(found, includeInactive);
            }
        }

        /// <summary>
        /// Builds the whole copy outside the scene, then brings it in, so that every component
        /// exists before the first Awake. Private fields start fresh; public ones are copied.
        /// </summary>
        internal static GameObject Clone(GameObject source, Vector3 position, Quaternion rotation)
        {
            GameObject copy = CopyTree(source, null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.EnterScene();
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name, false);
            copy.layer = source.layer;
            copy.active = source.active;
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            foreach (Component component in source.components)
            {
                if (component is Transform)
                {
                    continue;
                }

                Component clone = copy.AddComponent(component.GetType());
                // Only public fields are copied. Private serialized fields start fresh, references
                // to objects inside the copied hierarchy still point into the original, and other
                // reference fields are shared. Unity copies serialized private fields, remaps
                // inner references to the copies and duplicates serializable nested data.
                foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Serialized lists and arrays are copied, so the clone holds its own.
                    object value = field.GetValue(component);
                    if (value is System.Collections.IList list)
                    {
                        // Arrays and lists are copied shallowly, and their elements stay shared
                        // with the original.
                        value = list is Array array ? array.Clone() : Activator.CreateInstance(list.GetType(), list);
                    }

                    field.SetValue(clone, value);
                }
            }

            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copy.transform);
            }

            return copy;
        }

        private void EnterScene()
        {
            inScene = true;
            SceneObjects.Add(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.EnterScene();
            }

            if (transform.parent == null)
            {
                WakeTree();
            }
        }

        private void WakeTree()
        {
            if (!activeInHierarchy)
            {
                return;
            }

            foreach (Component component in components.ToArray())
            {
                (component as MonoBehaviour)?.Wake();
            }

            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.WakeTree();
            }
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.DestroyTree();
            }

            foreach (Component component in components.ToArray())
            {
                component.Release();
            }

            destroyed = true;
            SceneObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return gameObject.GetComponentInParent<T>();
        }

        /// <summary>
        /// Sends OnDestroy to a woken behaviour, then marks the component destroyed.
        /// </summary>
        internal virtual void Release()
        {
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting enabled sends no OnEnable or OnDisable here, unlike Unity, which does.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public class Renderer : Component
    {
        public Bounds bounds;
    }

    public sealed class Sprite : Object
    {
        internal Sprite()
        {
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                parentTransform?.children.Add(this);
            }
        }

        public Vector3 position
        {
            // Transforms here have no scale, so positions ignore any scaling of parents, unlike
            // Unity.
            get { return parent == null ? localPosition : parent.position + parent.rotation * localPosition; }
            set { localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            return Quaternion.Inverse(rotation) * (point - position);
        }
    }

    public class MonoBehaviour : Behaviour
    {
        private bool awoken;
        private bool started;

        /// <summary>
        /// Runs the routine to its first yield at once; the engine loop resumes it later.
        /// </summary>
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            // Unlike Unity, which refuses to start a coroutine on an inactive GameObject, this
            // runs the routine whatever the object's state.
            var coroutine = new Coroutine(this, routine);
            if (coroutine.Advance())
            {
                EngineLoop.Coroutines.Add(coroutine);
            }

            return coroutine;
        }

        internal bool Running
        {
            get { return this && awoken && enabled && gameObject.activeInHierarchy; }
        }

        internal void Wake()
        {
            if (awoken)
            {
                return;
            }

            awoken = true;
            Send("Awake");
        }

        /// <summary>
        /// Start runs once, before the first Update.
        /// </summary>
        internal void StartOnce()
        {
            if (!started)
            {
                started = true;
                Send("Start");
            }
        }

        internal override void Release()
        {
            if (awoken && !destroyed)
            {
                Send("OnDestroy");
            }

            base.Release();
        }

        /// <summary>
        /// Calls the message method declared on the behaviour's own class or its bases, whatever
        /// its access; an exception is logged, as Unity does, and the caller goes on.
        /// </summary>
        internal void Send(string message)
        {
            for (Type type = GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null)
                {
                    continue;
                }

                try
                {
                    method.Invoke(this, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogError(e.InnerException);
                }

                return;
            }
        }
    }
}
