// A stand-in for the Unity engine: objects, components, messages and the transform hierarchy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Object has no == override in this stub, so a reference to a destroyed object stays non-null.
    /// In Unity, such a reference compares equal to null.
    /// </summary>
    public class Object
    {
        public string name { get; set; }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.Active().SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original);
            copy.transform.SetParent(parent);
            if (copy.activeInHierarchy)
            {
                copy.Enable();
            }
            return copy;
        }

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            Engine.destroyed.Add(obj);
        }

        internal virtual void DestroyNow()
        {
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = null)
        {
            this.name = name;
            components.Add(new Transform { gameObject = this });
            Engine.roots.Add(transform);
        }

        internal GameObject(GameObject original)
        {
            name = original.name;
            activeSelf = original.activeSelf;
            components.AddRange(original.components.Select(c => c.Copy(this)));
            foreach (Transform child in original.transform.children)
            {
                new GameObject(child.gameObject).transform.SetParent(transform);
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Deactivating sends no OnDisable here. Unity sends it to each behaviour of an object that
        /// stops being active.
        /// </summary>
        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            if (!was && activeInHierarchy)
            {
                Enable();
            }
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            if (component is Transform t)
            {
                transform.ReplaceWith(t);
            }
            else
            {
                components.Add(component);
            }
            if (component is MonoBehaviour b && activeInHierarchy && !Engine.loading)
            {
                b.Send("OnEnable");
            }
            return component;
        }

        /// <summary>
        /// Runs OnEnable on this object and on each child that is active, parents first; a scene that
        /// is loading is enabled once it is built.
        /// </summary>
        internal void Enable()
        {
            if (Engine.loading)
            {
                return;
            }
            List<Transform> activeChildren = transform.children.Where(c => c.gameObject.activeSelf).ToList();
            foreach (MonoBehaviour b in components.OfType<MonoBehaviour>().ToList())
            {
                b.Send("OnEnable");
            }
            foreach (Transform child in activeChildren.Where(c => c.gameObject.activeSelf))
            {
                child.gameObject.Enable();
            }
        }

        internal IEnumerable<GameObject> ActiveTree()
        {
            if (!activeSelf)
            {
                return Enumerable.Empty<GameObject>();
            }
            return new[] { this }.Concat(transform.children.ToList().SelectMany(c => c.gameObject.ActiveTree()));
        }

        internal override void DestroyNow()
        {
            transform.SetParent(null);
            Engine.roots.Remove(transform);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return gameObject.ActiveTree().Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);
        }

        /// <summary>A copy with every field's value, for Instantiate.</summary>
        internal virtual Component Copy(GameObject owner)
        {
            // Fields that point into the original hierarchy still point there in the copy. Unity's
            // Instantiate redirects such references to the copied objects.
            Component c = (Component)MemberwiseClone();
            c.gameObject = owner;
            return c;
        }

        internal override void DestroyNow()
        {
            gameObject.components.Remove(this);
        }
    }

    /// <summary>Messages are found by name, private or public, as the engine does.</summary>
    public class MonoBehaviour : Component
    {
        internal bool started;

        internal void Send(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal override Component Copy(GameObject owner)
        {
            MonoBehaviour b = (MonoBehaviour)base.Copy(owner);
            b.started = false;
            return b;
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public int childCount => children.Count;

        List<Transform> Siblings => parent != null ? parent.children : Engine.roots;

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>Null detaches; the child goes last among its new siblings.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            // worldPositionStays is ignored and position is never recomputed from the parent,
            // whereas Unity keeps the world position when it is true.
            Siblings.Remove(this);
            this.parent = parent;
            Siblings.Add(this);
        }

        public int GetSiblingIndex()
        {
            return Siblings.IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> siblings = Siblings;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        /// <summary>Puts t in this transform's place, as AddComponent&lt;RectTransform&gt; does.</summary>
        internal void ReplaceWith(Transform t)
        {
            Siblings[GetSiblingIndex()] = t;
            t.parent = parent;
            t.children = children;
            t.position = position;
            t.rotation = rotation;
            children.ForEach(c => c.parent = t);
            gameObject.components[0] = t;
        }

        internal override Component Copy(GameObject owner)
        {
            Transform t = (Transform)base.Copy(owner);
            t.children = new List<Transform>();
            t.parent = null;
            return t;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMax { get; set; }
    }

    public class CanvasGroup : Component
    {
        float alphaValue = 1;

        public float alpha
        {
            get => alphaValue;
            set => alphaValue = Mathf.Clamp01(value);
        }

        public bool blocksRaycasts { get; set; } = true;
    }

    public class Camera : Component
    {
        public static Camera main => FindObjectOfType<Camera>();
    }
}
