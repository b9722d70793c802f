// Stand-in for the Unity engine, written for this project: objects, game objects, components,
// transforms and behaviours. Objects live in the scene that Engine holds.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private static int nextId;
        internal int id = ++nextId;
        internal bool destroyed;
        private string objectName = "";

        public virtual string name { get { return objectName; } set { objectName = value; } }

        // Clones a game object with copies of all its components and children into the scene.
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored, and original must be a GameObject: passing a
            // component throws an InvalidCastException here. Unity instead clones that component's
            // game object and returns the copied component.
            GameObject copy = cloneTree((GameObject)original, null);
            copy.name = original.name + "(Clone)";
            copy.transform.position = position;
            return copy;
        }

        private static GameObject cloneTree(GameObject source, Transform parent)
        {
            GameObject copy = (GameObject)source.MemberwiseClone();
            copy.id = ++nextId;
            copy.components = new List<Component>();
            foreach (Component component in source.components)
            {
                // Fields are copied shallowly, so a reference to another object still points at
                // the source's object. Unity remaps references inside the cloned hierarchy to the
                // copies and sends the copies Awake.
                Component clone = (Component)component.MemberwiseClone();
                clone.id = ++nextId;
                clone.gameObject = copy;
                clone.copied();
                copy.components.Add(clone);
            }
            copy.transform.attach(parent);
            Engine.scene.Add(copy);
            foreach (Transform child in source.transform.children)
            {
                cloneTree(child.gameObject, copy.transform);
            }
            return copy;
        }

        // Takes the game object out of the scene t seconds later.
        public static void Destroy(Object obj, float t)
        {
            // obj must be a GameObject: passing a component throws here, while Unity removes only
            // that component.
            Engine.destroyLater((GameObject)obj, t);
        }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        /// <summary>
        /// Unlike the == operator above and unlike Unity's Equals, a destroyed object does not
        /// equal null here.
        /// </summary>
        public override bool Equals(object other) { return ReferenceEquals(this, other); }
        public override int GetHashCode() { return id; }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Engine.scene.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T)
                {
                    found.Add((T)(object)component);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        // The object's own components come first, then its children's, depth first.
        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            collect(found);
            return found.ToArray();
        }

        private void collect<T>(List<T> found)
        {
            found.AddRange(GetComponents<T>());
            foreach (Transform child in transform.children)
            {
                child.gameObject.collect(found);
            }
        }

        public static GameObject Find(string name)
        {
            return Engine.scene.Find(o => o.name == name);
        }

        public static GameObject FindWithTag(string tag)
        {
            // A tag that no object carries gives null here, and FindGameObjectsWithTag gives an
            // empty array. Unity throws for a tag that is not defined.
            return Engine.scene.Find(o => o.tag == tag);
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Engine.scene.FindAll(o => o.tag == tag).ToArray();
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public Transform transform { get { return gameObject.transform; } }
        public Rigidbody rigidbody { get { return gameObject.rigidbody; } }
        public Collider collider { get { return gameObject.collider; } }
        public Renderer renderer { get { return gameObject.renderer; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }

        // Called on the copy that Instantiate makes, to give it its own state where the engine would.
        internal virtual void copied() { }

        public void SendMessage(string methodName, object value)
        {
            SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>())
            {
                received |= Engine.send(behaviour, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new List<Transform>();
        private Vector3 forwardDirection = new Vector3(0, 0, 1);

        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        // Relative to the parent; the stand-in neither rotates nor scales children.
        public Vector3 position
        {
            get { return (object)parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = (object)parentTransform == null ? value : value - parentTransform.position; }
        }

        // Keeps the world position when set.
        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                if ((object)parentTransform != null)
                {
                    parentTransform.children.Remove(this);
                }
                attach(value);
                position = world;
            }
        }

        public Vector3 forward { get { return forwardDirection; } set { forwardDirection = value.normalized; } }

        internal void attach(Transform newParent)
        {
            parentTransform = newParent;
            if ((object)newParent != null)
            {
                newParent.children.Add(this);
            }
        }

        internal override void copied()
        {
            children = new List<Transform>();
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.invokeRepeating(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Engine.cancelInvoke(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Engine.cancelInvoke(this, methodName);
        }

        internal override void copied()
        {
            started = false;
        }
    }
}
