// Stand-in for the Unity engine: objects, game objects, components and their lifecycle messages.
// Nothing is rendered; the host runs frames through Host.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        /// <summary>
        /// A destroyed object reads as null, as in the engine.
        /// </summary>
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Clones the original's game object with its children and components.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var source = original as GameObject ?? ((Component)(Object)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            // The clone keeps the original's name here, while Unity's Instantiate appends
            // "(Clone)" to the root's name.
            var clone = Serializer.CloneTree(source, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component && pair.Key is not Transform)
                {
                    Serializer.CopyFields(pair.Key, pair.Value, map);
                }
            }
            Host.ChangeActive(clone, () => { clone.transform.Attach(parent); clone.awaiting = false; });
            return (T)map[original];
        }

        /// <summary>
        /// Runs OnDisable and OnDestroy at once and makes the object read as null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity delays the actual destruction until after the current Update loop. This stub
            // sends OnDisable and OnDestroy and makes the object read as null before Destroy
            // returns, so code that uses the object later in the same frame sees null here but not
            // in Unity.
            if (!obj)
            {
                return;
            }
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToList())
                    {
                        Destroy(child.gameObject);
                    }
                    foreach (var component in go.components.ToList())
                    {
                        Destroy(component);
                    }
                    go.transform.Attach(null);
                    break;
                case MonoBehaviour behaviour:
                    behaviour.Disable();
                    if (behaviour.awoken)
                    {
                        Host.Send(behaviour, "OnDestroy");
                    }
                    MonoBehaviour.all.Remove(behaviour);
                    behaviour.gameObject.components.Remove(behaviour);
                    break;
            }
            obj.destroyed = true;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        bool _active = true;
        // True while Instantiate builds a clone: nothing wakes before its fields are copied.
        internal bool awaiting;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
        }

        public Transform transform { get; }

        public bool activeSelf => _active;

        public bool activeInHierarchy => _active && !awaiting && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component
        {
            var component = (T)Serializer.New(typeof(T));
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.all.Add(behaviour);
                behaviour.Enable();
            }
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (_active != value)
            {
                Host.ChangeActive(this, () => _active = value);
            }
        }

        internal void SetActiveFlag(bool value) => _active = value;

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(c => c.gameObject.Tree()).Prepend(this);
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent) => Host.ChangeActive(gameObject, () => Attach(newParent));

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
        internal readonly List<Coroutine> routines = new List<Coroutine>();
        internal bool awoken;
        internal bool enabled;
        internal bool started;

        /// <summary>
        /// Runs the routine at once up to its first yield.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            routines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        internal void Enable()
        {
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            if (!awoken)
            {
                awoken = true;
                Host.Send(this, "Awake");
            }
            if (!enabled && gameObject.activeInHierarchy)
            {
                enabled = true;
                Host.Send(this, "OnEnable");
            }
        }

        internal void Disable()
        {
            if (enabled)
            {
                enabled = false;
                Host.Send(this, "OnDisable");
                routines.ForEach(r => r.done = true);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Serializer.New(typeof(T));
    }

    /// <summary>
    /// A running routine: a stack of nested enumerators, stepped once a frame.
    /// </summary>
    public sealed class Coroutine
    {
        readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool done;
        internal int frame = -1;

        internal Coroutine(IEnumerator routine) => _stack.Push(routine);

        internal void Step()
        {
            frame = Host.frameCount;
            while (!done && _stack.Count > 0)
            {
                var top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                }
                else if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                }
                else
                {
                    // Any yielded value that is not an IEnumerator, including a yielded Coroutine,
                    // only waits until the next frame here, while Unity waits for that coroutine
                    // to finish.
                    return;
                }
            }
            done = true;
        }
    }
}
