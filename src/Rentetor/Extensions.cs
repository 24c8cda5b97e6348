using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rentetor
{
    public static class GameObjectExtension
    {
        /// <summary>
        /// Null for a missing or destroyed object, so that ?. can follow.
        /// </summary>
        public static T Safe<T>(this T obj) where T : UnityEngine.Object => obj ? obj : null;

        public static void SafeSetGameobjectActive(this Component component, bool active)
        {
            if (component)
            {
                component.gameObject.SetActive(active);
            }
        }

        public static bool IsNull(this UnityEngine.Object obj) => !obj;

        public static bool IsNotNull(this UnityEngine.Object obj) => obj;
    }

    public static class CollectionExtension
    {
        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        /// <summary>
        /// The default value when the index is out of range.
        /// </summary>
        public static T SafeGet<T>(this IList<T> list, int index) =>
            list != null && index >= 0 && index < list.Count ? list[index] : default;

        /// <summary>
        /// A uniform pick; the default value for an empty list.
        /// </summary>
        public static T Random<T>(this IList<T> list) => list.SafeGet(UnityEngine.Random.Range(0, list?.Count ?? 0));

        /// <summary>
        /// A pick with a chance proportional to its weight; an entry of weight 0 or less is never
        /// picked, and the default value comes back when no entry weighs anything.
        /// </summary>
        public static T Random<T>(this IList<T> list, Func<T, float> weight)
        {
            float total = 0;
            foreach (T item in list)
            {
                total += Math.Max(0, weight(item));
            }
            if (total <= 0)
            {
                return default;
            }
            float pick = UnityEngine.Random.Range(0, total);
            T last = default;
            foreach (T item in list)
            {
                float w = weight(item);
                if (w <= 0)
                {
                    continue;
                }
                if (pick < w)
                {
                    return item;
                }
                pick -= w;
                last = item;
            }
            // The upper bound of the draw is inclusive: it falls on the last weighted entry.
            return last;
        }
    }

    static class Listeners
    {
        /// <summary>
        /// Adds or removes the callback; adding it twice keeps one registration.
        /// </summary>
        public static void Toggle<T>(ref T listeners, T callback, bool toggle) where T : Delegate
        {
            listeners = (T)Delegate.Remove(listeners, callback);
            if (toggle)
            {
                listeners = (T)Delegate.Combine(listeners, callback);
            }
        }
    }

    public abstract class RentetorScriptableObject : ScriptableObject { }
}
