using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools
{
    [Serializable]
    public abstract class Pooler<T> where T : Component
    {
        public abstract T Get();

        public abstract void Free(T item);

        /// <summary>
        /// Frees the last items or gets new ones until the list holds count of them.
        /// </summary>
        internal void Resize(List<T> items, int count)
        {
            for (; items.Count > count; items.RemoveAt(items.Count - 1))
            {
                Free(items[items.Count - 1]);
            }
            while (items.Count < count)
            {
                items.Add(Get());
            }
        }
    }

    /// <summary>
    /// Makes instances of a template under a parent, reuses the freed ones, and starts with count
    /// of them.
    /// </summary>
    [Serializable]
    public class BehaviourPooler<T> : Pooler<T> where T : Component
    {
        [SerializeField] T _template;
        [SerializeField] Transform _parent;
        [SerializeField] int _count;
        [NonSerialized] Stack<T> _free;

        public BehaviourPooler(int count) => _count = count;

        Stack<T> FreeItems
        {
            get
            {
                if (_free == null)
                {
                    _free = new Stack<T>();
                    for (int i = 0; i < _count; i++)
                    {
                        _free.Push(Make());
                    }
                }
                return _free;
            }
        }

        T Make()
        {
            T item = UnityEngine.Object.Instantiate(_template, _parent);
            item.gameObject.SetActive(false);
            return item;
        }

        public override T Get()
        {
            T item = FreeItems.Count > 0 ? FreeItems.Pop() : Make();
            item.gameObject.SetActive(true);
            return item;
        }

        public override void Free(T item)
        {
            item.gameObject.SetActive(false);
            FreeItems.Push(item);
        }

        /// <summary>
        /// Grows or shrinks the views to count, with a separator between two views.
        /// </summary>
        public void FreeOrGetCount(List<T> items, int count, TransformPooler separators, List<PoolableTransform> separatorItems)
        {
            Resize(items, count);
            separators?.Resize(separatorItems, Math.Max(0, count - 1));
        }
    }

    [Serializable]
    public class TransformPooler : BehaviourPooler<PoolableTransform>
    {
        public TransformPooler(int count) : base(count) { }
    }

    public class PoolableTransform : MonoBehaviour { }
}
