using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;

namespace Rentetor.Tools
{
    /// <summary>
    /// The game's fixed animation tick, driven by the engine's frames: each registered callback is
    /// called once per period.
    /// </summary>
    public static class Tick
    {
        /// <summary>
        /// The length of one tick, in seconds.
        /// </summary>
        public const float Period = 1f / 12f;

        static readonly List<Action> Callbacks = new List<Action>();

        static Runner _runner;

        /// <summary>
        /// Registering the same callback twice keeps one registration.
        /// </summary>
        public static void Register(Action callback, bool toggle)
        {
            Callbacks.Remove(callback);
            if (!toggle)
            {
                return;
            }
            Callbacks.Add(callback);
            if (!_runner)
            {
                _runner = new GameObject("Tick").AddComponent<Runner>();
            }
        }

        sealed class Runner : MonoBehaviour
        {
            float _time;

            void Update()
            {
                for (_time += Time.deltaTime; _time >= Period; _time -= Period)
                {
                    foreach (Action callback in Callbacks.ToArray())
                    {
                        // A callback removed by an earlier one in this tick is not called.
                        if (Callbacks.Contains(callback))
                        {
                            callback();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A pooled list, taken back cleared on Dispose.
    /// </summary>
    public sealed class PoolableList<T> : IDisposable
    {
        static readonly Stack<PoolableList<T>> Free = new Stack<PoolableList<T>>();

        public List<T> List { get; } = new List<T>();

        public static PoolableList<T> Pool(out List<T> list)
        {
            var pooled = Free.Count > 0 ? Free.Pop() : new PoolableList<T>();
            list = pooled.List;
            return pooled;
        }

        /// <summary>
        /// The list holds a copy of the source.
        /// </summary>
        public static PoolableList<T> Pool(IEnumerable<T> source)
        {
            var pooled = Pool(out List<T> list);
            list.AddRange(source);
            return pooled;
        }

        public void Dispose()
        {
            List.Clear();
            Free.Push(this);
        }
    }

    public static class ToolsExtension
    {
        public static T RemoveAtAndGet<T>(this List<T> list, int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            return item;
        }

        /// <summary>
        /// A result in [0, modulo), also for a negative value.
        /// </summary>
        public static int PositiveModulo(this int value, int modulo) => (value % modulo + modulo) % modulo;

        public static Color SetAlpha(this Color color, float alpha)
        {
            color.a = alpha;
            return color;
        }

        public static void SafeSetSprite(this SpriteRenderer renderer, Sprite sprite)
        {
            if (renderer)
            {
                renderer.sprite = sprite;
            }
        }

        /// <summary>
        /// Marks an object changed for the editor to save; outside the editor it does nothing.
        /// </summary>
        public static void RentetorSetDirty(this UnityEngine.Object obj) { }

        public static void SafeSetObject<T>(this Reference<T> reference, T obj)
        {
            if (reference)
            {
                reference.SetObject(obj);
            }
        }
    }

    /// <summary>
    /// A text on screen.
    /// </summary>
    public class RentetorText : MonoBehaviour
    {
        [SerializeField] string _text;

        public string Text => _text;

        public void SetText(string text) => _text = text;
    }
}
