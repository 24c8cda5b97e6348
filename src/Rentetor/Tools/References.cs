using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor.Tools.References
{
    /// <summary>
    /// An asset that holds one object and tells its listeners when the object changes.
    /// </summary>
    public abstract class Reference<T> : ScriptableObject
    {
        T _object;

        Action _onChanged;

        public T Object => _object;

        /// <summary>
        /// Setting the object it already holds calls nobody.
        /// </summary>
        public virtual void SetObject(T obj)
        {
            if (EqualityComparer<T>.Default.Equals(_object, obj))
            {
                return;
            }
            _object = obj;
            InvokeOnChanged();
        }

        protected void InvokeOnChanged() => _onChanged?.Invoke();

        public void Register(object owner, Action callback, bool toggle) => Listeners.Toggle(ref _onChanged, callback, toggle);
    }
}

namespace Rentetor.Tools.Tables
{
    /// <summary>
    /// A map filled while the game runs; its listeners hear of every change.
    /// </summary>
    public abstract class RuntimeTable<TKey, TValue> : ScriptableObject
    {
        readonly Dictionary<TKey, TValue> _values = new Dictionary<TKey, TValue>();

        Action _onChanged;

        public bool TryGetValue(TKey key, out TValue value) => _values.TryGetValue(key, out value);

        /// <summary>
        /// Maps the key, or removes it while it still maps to that value.
        /// </summary>
        public void Register(TKey key, TValue value, bool toggle)
        {
            if (toggle)
            {
                _values[key] = value;
            }
            else if (!_values.TryGetValue(key, out TValue current) || !EqualityComparer<TValue>.Default.Equals(current, value))
            {
                return;
            }
            else
            {
                _values.Remove(key);
            }
            _onChanged?.Invoke();
        }

        public void Listen(object owner, Action callback, bool toggle) => Listeners.Toggle(ref _onChanged, callback, toggle);
    }
}
