using System;
using System.Collections.Generic;
using UnityEngine;

namespace Values
{
    /// <summary>
    /// An asset holding a list; its listeners hear when it is set or said to have changed.
    /// </summary>
    public abstract class ListValue<T> : ScriptableObject
    {
        [SerializeField] protected List<T> _value;

        Action _onValueChanged;

        /// <summary>
        /// The list itself, not a copy.
        /// </summary>
        public List<T> GetValue => _value;

        public void Set(List<T> value)
        {
            _value = value;
            CallOnValueChanged();
        }

        public void CallOnValueChanged() => _onValueChanged?.Invoke();

        public void Listen(object owner, Action callback, bool toggle) => Rentetor.Listeners.Toggle(ref _onValueChanged, callback, toggle);

        public bool Contains(T item) => _value.Contains(item);
    }

    /// <summary>
    /// A serialized value that reads as the value itself.
    /// </summary>
    [Serializable]
    public class ValueRef<T>
    {
        [SerializeField] T _value;

        public ValueRef(T value) => _value = value;

        public T GetValue => _value;

        public static implicit operator T(ValueRef<T> valueRef) => valueRef._value;
    }

    [Serializable]
    public class IntValueRef : ValueRef<int>
    {
        public IntValueRef(int value) : base(value) { }
    }

    [Serializable]
    public class FloatValueRef : ValueRef<float>
    {
        public FloatValueRef(float value) : base(value) { }
    }

    [Serializable]
    public class Vector2IntValueRef : ValueRef<Vector2Int>
    {
        public Vector2IntValueRef(Vector2Int value) : base(value) { }
    }
}
