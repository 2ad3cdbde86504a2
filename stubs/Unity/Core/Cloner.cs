// Stand-in for Unity's Instantiate copy (its serializer): public and [SerializeField] fields are copied,
// references into the copied hierarchy are pointed at the copies. Internal to the stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

        private sealed class SameReference : IEqualityComparer<Object>
        {
            public bool Equals(Object a, Object b) => ReferenceEquals(a, b);

            public int GetHashCode(Object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, string name, bool asPrefab, Transform parent, bool worldPositionStays,
            Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null or destroyed.");
            }
            var sourceRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceRoot == null)
            {
                var copy = (Object)Lifecycle.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(new SameReference()), 0);
                copy.name = name ?? original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>(new SameReference());
            var root = CopyTree(sourceRoot, map);
            root.name = name ?? sourceRoot.name + "(Clone)";
            root._prefabRoot = asPrefab;
            foreach (var pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopyFields(pair.Key, pair.Value, map, 0);
                }
            }

            var source = sourceRoot.transform;
            var target = root.transform;
            if (parent != null)
            {
                target.SetParentQuietly(parent, false);
                if (worldPositionStays)
                {
                    target.position = source.position;
                    target.rotation = source.rotation;
                }
            }
            else if (source._parent != null)
            {
                target.position = source.position;
                target.rotation = source.rotation;
            }
            if (position.HasValue)
            {
                target.position = position.Value;
            }
            if (rotation.HasValue)
            {
                target.rotation = rotation.Value;
            }
            Lifecycle.Refresh(root);
            return map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = source.transform is RectTransform ? new RectTransform() : new Transform();
            transform.CopyValuesFrom(source.transform);
            var copy = GameObject.CreateBare(source.name, transform);
            copy._activeSelf = source._activeSelf;
            copy.layer = source.layer;
            map[source] = copy;
            map[source.transform] = transform;
            foreach (var component in source._components)
            {
                if (component is Transform)
                {
                    continue;
                }
                var clone = (Component)Lifecycle.CreateInstance(component.GetType());
                copy.Attach(clone);
                map[component] = clone;
            }
            foreach (var child in source.transform._children)
            {
                var childCopy = CopyTree(child._gameObject, map);
                childCopy.transform._parent = transform;
                transform._children.Add(childCopy.transform);
            }
            return copy;
        }

        private static FieldInfo[] SerializedFields(Type type)
        {
            if (!_fields.TryGetValue(type, out var fields))
            {
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                _fields[type] = fields;
            }
            return fields;
        }

        // Copies the serialized fields of source onto target (target may be a boxed struct).
        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in SerializedFields(source.GetType()))
            {
                if (TryCopy(f.FieldType, f.GetValue(source), map, depth, out var value))
                {
                    f.SetValue(target, value);
                }
            }
        }

        // The copy of a value of the declared type, or false when such a field is not serialized.
        private static bool TryCopy(Type declared, object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (typeof(Object).IsAssignableFrom(declared))
            {
                if (value is Object obj && map.TryGetValue(obj, out var mapped))
                {
                    result = mapped;
                }
                return true;
            }
            if (declared.IsPrimitive || declared.IsEnum || declared == typeof(string) || declared == typeof(decimal))
            {
                return true;
            }
            if (depth > 10 || value == null && declared.IsValueType)
            {
                return false;
            }
            if (declared.IsArray)
            {
                if (declared.GetArrayRank() != 1)
                {
                    return false;
                }
                var elementType = declared.GetElementType();
                // A null array or list stays null in this stub. Unity's serializer gives an empty
                // one instead.
                if (value == null)
                {
                    return true;
                }
                var source = (Array)value;
                var array = Array.CreateInstance(elementType, source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    if (!TryCopy(elementType, source.GetValue(i), map, depth + 1, out var element))
                    {
                        return false;
                    }
                    array.SetValue(element, i);
                }
                result = array;
                return true;
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                var elementType = declared.GetGenericArguments()[0];
                if (value == null)
                {
                    return true;
                }
                var list = (IList)Activator.CreateInstance(declared);
                foreach (var item in (IList)value)
                {
                    if (!TryCopy(elementType, item, map, depth + 1, out var element))
                    {
                        return false;
                    }
                    list.Add(element);
                }
                result = list;
                return true;
            }
            var underlying = Nullable.GetUnderlyingType(declared);
            if (underlying != null)
            {
                return value == null || TryCopy(underlying, value, map, depth, out result);
            }
            if (declared.IsValueType)
            {
                // value is a fresh box (FieldInfo.GetValue / Array.GetValue box a copy): remap inside it
                CopyFields(value, value, map, depth + 1);
                return true;
            }
            if (IsSerializableClass(declared))
            {
                // A null field of a serializable class stays null here. Unity's serializer puts a
                // default instance in its place.
                if (value == null)
                {
                    return true;
                }
                object copy;
                try
                {
                    // The copy keeps the value's runtime type. Unity serializes such fields by
                    // their declared type, so a derived instance comes back as the base class
                    // there.
                    copy = Activator.CreateInstance(value.GetType(), true);
                }
                catch (MissingMethodException)
                {
                    copy = FormatterServices.GetUninitializedObject(value.GetType());
                }
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return false;
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && (type.Attributes & TypeAttributes.Serializable) != 0
                && !typeof(Delegate).IsAssignableFrom(type) && type != typeof(Type)
                && !(type.Namespace ?? "").StartsWith("System");
        }
    }
}
