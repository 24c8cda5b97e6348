// Stand-in for the Unity engine: the player loop that the host drives, and the messages it sends.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        public static int frameCount { get; private set; }

        /// <summary>
        /// Makes a serializable object as the engine's loader does: its serialized lists and
        /// nested objects are never null.
        /// </summary>
        public static object New(Type type) => Serializer.New(type);

        /// <summary>
        /// Runs one frame: Start of new behaviours, Update of active ones, then one step of every
        /// coroutine that did not run yet in this frame.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            frameCount++;
            Time.deltaTime = deltaTime;
            foreach (var behaviour in MonoBehaviour.all.ToList().Where(b => b.enabled && !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in MonoBehaviour.all.ToList().Where(b => b.enabled))
            {
                Send(behaviour, "Update");
            }
            foreach (var behaviour in MonoBehaviour.all.ToList())
            {
                foreach (var routine in behaviour.routines.ToList().Where(r => !r.done && r.frame < frameCount))
                {
                    routine.Step();
                }
                behaviour.routines.RemoveAll(r => r.done);
            }
        }

        /// <summary>
        /// Applies a change of active flag or parent, then wakes, enables or disables the
        /// behaviours whose active-in-hierarchy it changed.
        /// </summary>
        internal static void ChangeActive(GameObject root, Action change)
        {
            var tree = root.Tree().ToList();
            var before = tree.ConvertAll(g => g.activeInHierarchy);
            change();
            for (int i = 0; i < tree.Count; i++)
            {
                bool now = tree[i].activeInHierarchy;
                if (now == before[i])
                {
                    continue;
                }
                foreach (var behaviour in tree[i].components.OfType<MonoBehaviour>().ToList())
                {
                    if (now)
                    {
                        behaviour.Enable();
                    }
                    else
                    {
                        behaviour.Disable();
                    }
                }
            }
        }

        /// <summary>
        /// Calls a message by name, private or not, declared on the type or a base type.
        /// </summary>
        internal static void Send(object target, string message)
        {
            MethodInfo method = null;
            for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
            {
                method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }
}
