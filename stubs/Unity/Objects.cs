// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour): only the members that the scripts call. Engine sends the messages and runs the
// coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        /// <summary>
        /// Position and rotation are ignored in this stub and the copy keeps the original's
        /// transform, unlike Unity, which places the clone at the given position and rotation.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            return Engine.Copy(original);
        }

        /// <summary>
        /// Destruction takes effect at once in this stub: a GameObject is deactivated, unlinked and
        /// flagged before the call returns, and a component leaves its object's list. Unity instead
        /// defers the destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object o)
        {
            GameObject go = o as GameObject;
            if (go)
            {
                go.SetActive(false);
                go.transform.Link(null);
                Engine.roots.Remove(go);
            }
            else if (o is Component c)
            {
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            activeSelf = true;
            Attach(new RectTransform());
            Engine.roots.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }

        public bool activeSelf { get; internal set; }

        public bool activeInHierarchy
        {
            get { return activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
                return;
            bool was = activeInHierarchy;
            activeSelf = value;
            Engine.Changed(this, was);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T c = new T();
            Attach(c);
            if (activeInHierarchy)
                Engine.Enable(c);
            return c;
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            found.AddRange(components.OfType<T>());
            foreach (Transform child in transform.children)
                if (includeInactive || child.gameObject.activeSelf)
                    child.gameObject.Collect(found, includeInactive);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name
        {
            get { return gameObject.name; }
            set { gameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        /// <summary>What the console's screen shows of this component after its object's name.</summary>
        internal virtual string Describe()
        {
            return "";
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored in this stub, unlike Unity, which uses it to decide
        /// whether the child keeps its world position or its local position.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Link(newParent);
            Engine.Changed(gameObject, was);
        }

        internal void Link(Transform newParent)
        {
            if (parent != null)
                parent.children.Remove(this);
            else
                Engine.roots.Remove(gameObject);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
            else
                Engine.roots.Add(gameObject);
        }
    }

    public class RectTransform : Transform
    {
        public Quaternion rotation;

        internal override string Describe()
        {
            Vector3 e = rotation.eulerAngles;
            return e.x == 0 && e.y == 0 && e.z == 0 ? "" : string.Format(" rotated ({0}, {1}, {2})", e.x, e.y, e.z);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.StartRoutine(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Engine.StopRoutine(routine);
        }

        public void Invoke(string methodName, float time)
        {
            Engine.Schedule(this, methodName, time);
        }
    }

    public sealed class Coroutine
    {
        internal bool done;
    }
}
