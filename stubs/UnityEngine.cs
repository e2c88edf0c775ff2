// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Transform,
// Component, MonoBehaviour). The engine is not rebuilt: this holds only what the game's scripts and
// the example call, and runs their Awake, Start, Update, OnDestroy and coroutines the way Unity
// does, driven by Engine (Engine.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        static bool IsAlive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // A destroyed object reads as false and compares equal to null, as in Unity.
        public static implicit operator bool(Object o)
        {
            return IsAlive(o);
        }

        public static bool operator ==(Object x, Object y)
        {
            if (!IsAlive(x) || !IsAlive(y))
            {
                return !IsAlive(x) && !IsAlive(y);
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !IsAlive(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            Engine.KeepAcrossLoads(go.transform.root.gameObject);
        }

        /// <summary>
        /// Only a GameObject is destroyed here; a component passed in is left as it is, unlike
        /// Unity, which removes that component from its object.
        /// </summary>
        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject go)
            {
                go.MarkDestroyed();
                go.transform.SetParent(null);
            }
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in Engine.Roots())
            {
                T found = root.GetComponentInChildren<T>();
                if (found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool activeSelf = true;

        public Transform transform { get; }
        public string tag { get; set; } = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
            Engine.AddRoot(this);
        }

        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // Deactivating sends no message in this stub, unlike Unity, which calls OnDisable on
            // the object's enabled behaviours.
            bool wasActive = activeInHierarchy;
            activeSelf = value;
            if (!wasActive && activeInHierarchy)
            {
                Engine.Awaken(this);
            }
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this, name = name };
            components.Add(component);
            if (activeInHierarchy)
            {
                Engine.Awaken(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            T[] found = GetComponents<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component component in components)
            {
                if (component is T match)
                {
                    found.Add(match);
                }
            }
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        // Depth first, parents before children and children in order; inactive objects are
        // skipped unless asked for, as in Unity.
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !activeInHierarchy))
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
            foreach (Transform child in transform.children.ToArray())
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        /// <summary>
        /// A tag that no active object carries gives null here, and so does one that is not
        /// defined, unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject root in Engine.Roots())
            {
                foreach (Transform t in root.GetComponentsInChildren<Transform>())
                {
                    if (t.gameObject.tag == tag)
                    {
                        return t.gameObject;
                    }
                }
            }
            return null;
        }

        internal void MarkDestroyed()
        {
            destroyed = true;
            foreach (Component component in components)
            {
                component.destroyed = true;
                if (component is MonoBehaviour behaviour && behaviour.awoken)
                {
                    behaviour.RunMessage("OnDestroy");
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.MarkDestroyed();
            }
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

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        public Transform root => parent == null ? this : parent.root;

        /// <summary>
        /// worldPositionStays is ignored in this stub, whose Transform holds no position, rotation
        /// or scale to keep.
        /// </summary>
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            bool wasActive = gameObject.activeInHierarchy;
            if (parent != null)
            {
                parent.children.Remove(this);
            }
            else
            {
                Engine.Forget(gameObject);
            }
            parent = newParent;
            if (parent != null)
            {
                parent.children.Add(this);
            }
            else if (!gameObject.destroyed)
            {
                Engine.AddRoot(gameObject);
            }
            if (!wasActive && gameObject.activeInHierarchy)
            {
                Engine.Awaken(gameObject);
            }
        }
    }

    public class Behaviour : Component
    {
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal int startFrame;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { owner = this, routine = routine };
            Engine.StartCoroutine(coroutine);
            return coroutine;
        }

        // Unity finds the coroutine method by name, private ones included.
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            return StartCoroutine((IEnumerator)method.Invoke(this, null));
        }

        internal void RunMessage(string message)
        {
            MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
