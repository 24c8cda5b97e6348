// Stand-in for the Unity engine: what its serializer does for new objects and clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class Serializer
    {
        /// <summary>
        /// Public or [SerializeField] instance fields, not [NonSerialized] nor readonly.
        /// </summary>
        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsInitOnly)
                    {
                        yield return field;
                    }
                }
            }
        }

        static bool IsList(Type type) => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>
        /// A [Serializable] class of the project's that is not an engine object.
        /// </summary>
        static bool IsPlain(Type type) => type.IsClass && !type.IsAbstract && !typeof(Object).IsAssignableFrom(type)
            && type.Assembly != typeof(object).Assembly && type.IsDefined(typeof(SerializableAttribute), false);

        /// <summary>
        /// Runs the parameterless constructor, or makes the object without one, as the engine
        /// does; then its serialized lists and plain serializable objects are never null, nested
        /// ones too.
        /// </summary>
        internal static object New(Type type)
        {
            var target = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) is { } constructor
                ? constructor.Invoke(null)
                : RuntimeHelpers.GetUninitializedObject(type);
            foreach (var field in Fields(type))
            {
                if (field.GetValue(target) == null && (IsList(field.FieldType) || IsPlain(field.FieldType)))
                {
                    field.SetValue(target, New(field.FieldType));
                }
            }
            return target;
        }

        /// <summary>
        /// Builds the clone's objects and components, asleep, and maps each original to its clone.
        /// </summary>
        internal static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name) { awaiting = true };
            clone.SetActiveFlag(source.activeSelf);
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.components.Where(c => c is not Transform))
            {
                var copy = (Component)New(component.GetType());
                copy.gameObject = clone;
                clone.components.Add(copy);
                if (copy is MonoBehaviour behaviour)
                {
                    MonoBehaviour.all.Add(behaviour);
                }
                map[component] = copy;
            }
            foreach (var child in source.transform.children)
            {
                var childClone = CloneTree(child.gameObject, map);
                childClone.awaiting = false;
                childClone.transform.Attach(clone.transform);
            }
            return clone;
        }

        internal static void CopyFields(object source, object target, Dictionary<object, object> map)
        {
            foreach (var field in Fields(source.GetType()))
            {
                field.SetValue(target, Copy(field.GetValue(source), map));
            }
        }

        /// <summary>
        /// References into the cloned hierarchy point to the clones; lists and plain objects
        /// are copied.
        /// </summary>
        static object Copy(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out var clone) ? clone : obj;
                case IList list when IsList(list.GetType()):
                    var listCopy = (IList)New(list.GetType());
                    foreach (var item in list)
                    {
                        listCopy.Add(Copy(item, map));
                    }
                    return listCopy;
            }
            if (!IsPlain(value.GetType()))
            {
                return value;
            }
            var copy = New(value.GetType());
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
