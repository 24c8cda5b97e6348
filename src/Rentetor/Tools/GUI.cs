/*
 * Generic selection UI. Elements draw one instance and redraw when that instance signals an
 * update. A view pushes a reference's object to all its elements. A selector mirrors a list value
 * into pooled clickable items, and a clicked item writes its value into a reference, which
 * notifies the views. A popup trigger broadcasts open and close to its listeners.
 */
using System;
using System.Collections.Generic;
using Rentetor.Tools.References;
using UnityEngine;
using UnityEngine.EventSystems;
using Values;

namespace Rentetor.Tools.GUI
{
    public interface ISelectable { }

    public interface IUpdateable
    {
        void CallUpdate();
    }

    public interface IUpdateable<T>
    {
        void RegisterUpdateCallback(T callback, bool toggle);
    }

    /// <summary>
    /// One part of a view: draws the instance it is given, and again on each of its updates.
    /// </summary>
    public abstract class SelectableUiElement<T> : MonoBehaviour
    {
        T _instance;

        Action _onUpdate;

        /// <summary>
        /// Built once and reused, so the same delegate is passed when registering and when
        /// unregistering.
        /// </summary>
        Action OnUpdate => _onUpdate ??= ResetCurrent;

        void OnEnable() => AdditionalRegister(true);

        void OnDisable() => AdditionalRegister(false);

        /// <summary>
        /// Only destruction drops the instance's update registration. A disabled element still
        /// redraws when its instance updates.
        /// </summary>
        void OnDestroy() => (_instance as IUpdateable<Action>)?.RegisterUpdateCallback(OnUpdate, false);

        /// <summary>
        /// The old instance's updates are dropped before the swap and the new one's are joined
        /// after it. An instance that is not IUpdateable&lt;Action&gt; is drawn once and never
        /// redrawn.
        /// </summary>
        public void SetInstance(T instance)
        {
            (_instance as IUpdateable<Action>)?.RegisterUpdateCallback(OnUpdate, false);
            _instance = instance;
            (_instance as IUpdateable<Action>)?.RegisterUpdateCallback(OnUpdate, true);
            SetUp(instance);
        }

        public void ResetCurrent() => SetUp(_instance);

        protected abstract void SetUp(T instance);

        protected virtual void AdditionalRegister(bool register) { }
    }

    /// <summary>
    /// A view made of elements; with a reference set, it shows what the reference holds and
    /// follows it.
    /// </summary>
    public abstract class SelectableUI<T, TRef, TElement> : MonoBehaviour
        where TRef : Reference<T>
        where TElement : SelectableUiElement<T>
    {
        [SerializeField] TRef _reference;

        [SerializeField] List<TElement> _elements;

        Action _onReferenceChanged;

        /// <summary>
        /// Reads the reference's object at call time, so each call draws whatever the reference
        /// holds then.
        /// </summary>
        Action OnReferenceChanged => _onReferenceChanged ??= () => SetInstance(_reference.Object);

        void OnEnable()
        {
            if (_reference)
            {
                _reference.Register(this, OnReferenceChanged, true);
                // Draws the current object right away, because the registration only reports later
                // changes.
                OnReferenceChanged();
            }
        }

        void OnDisable()
        {
            // Without a reference, the elements change only through direct SetInstance calls.
            if (_reference)
            {
                _reference.Register(this, OnReferenceChanged, false);
            }
        }

        public void SetInstance(T instance)
        {
            foreach (TElement element in _elements)
            {
                element.SetInstance(instance);
            }
        }
    }

    /// <summary>
    /// Shows one pooled item per entry of its data source; a chosen item goes into its reference.
    /// </summary>
    public abstract class Selector<T, TItem> : MonoBehaviour where TItem : SelectorItem<T>
    {
        readonly List<TItem> _items = new List<TItem>();

        Action _onDataChanged;

        Action OnDataChanged => _onDataChanged ??= Refresh;

        protected abstract ListValue<T> DataSource { get; }

        protected abstract Reference<T> SelectedItem { get; }

        protected abstract Pooler<TItem> Pooler { get; }

        /// <summary>
        /// While shown, it follows the data source.
        /// </summary>
        public void Show(bool show)
        {
            // Toggle removes before it adds, so calling Show(true) twice still keeps a single
            // listener.
            DataSource.Listen(this, OnDataChanged, show);
            if (show)
            {
                Refresh();
            }
            else
            {
                // Hiding returns every item to the pool and empties _items.
                Pooler.Resize(_items, 0);
            }
        }

        void Refresh()
        {
            List<T> data = DataSource.GetValue;
            // Resizes first and then refills. For example, with 5 items and 3 entries, the last
            // two items are freed and the first three get new data, so reused items must redraw
            // fully in OnUpdated.
            Pooler.Resize(_items, data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                _items[i].SetItem(data[i], SelectedItem);
            }
        }
    }

    public abstract class SelectorItem<T> : MonoBehaviour, IPointerClickHandler
    {
        protected T _item;

        Reference<T> _selected;

        public T Item => _item;

        internal void SetItem(T item, Reference<T> selected)
        {
            _item = item;
            _selected = selected;
            OnUpdated();
        }

        protected virtual void OnUpdated() { }

        /// <summary>
        /// The default rule only refuses a null item; subclasses may add conditions.
        /// </summary>
        protected virtual bool CheckCanBeSelected() => _item != null;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (CheckCanBeSelected())
            {
                // SetObject notifies listeners only when the object differs. The event is marked
                // used only when a selection is made.
                _selected.SetObject(_item);
                eventData.Use();
            }
        }
    }
}

namespace Rentetor.Tools.GUI.Popups
{
    /// <summary>
    /// Opens and closes a popup and tells its listeners: true on open, false on close.
    /// </summary>
    public class PopupTrigger : MonoBehaviour
    {
        Action<bool> _listeners;

        public void Listen(Action<bool> callback, bool toggle) => Listeners.Toggle(ref _listeners, callback, toggle);

        /// <summary>
        /// With no listeners nothing happens; otherwise each listener receives the open flag.
        /// </summary>
        public void SetOpen(bool open) => _listeners?.Invoke(open);
    }
}
