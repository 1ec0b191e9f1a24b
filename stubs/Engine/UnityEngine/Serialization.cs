// Engine stand-in: Unity's serialisation rules, for the defaults of new components and for the
// copies that Instantiate makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class Serialization
    {
        static readonly Assembly engine = typeof(Object).Assembly;
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        // The fields that a copy carries: every stored field of the engine's own types, and the
        // fields Unity serialises in the scripts' types.
        static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly)
                        continue;
                    if (t.Assembly == engine || IsSerialized(f))
                        yield return f;
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType);
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsValueType)
                return t.Assembly == engine || t.IsDefined(typeof(SerializableAttribute), false) && !IsSystem(t);
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
            // Unity does not serialise nested containers, such as a list of lists or an array of
            // arrays; this check accepts them because it only tests the element type again.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializable(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !IsSystem(t) && t.IsDefined(typeof(SerializableAttribute), false)
                && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        static bool IsSystem(Type t)
        {
            return t.Namespace != null && t.Namespace.StartsWith("System");
        }

        // What a field holds after Unity deserialises a component the scene did not set.
        internal static void ApplyDefaults(object target, int depth = 0)
        {
            if (depth > 7)
                return;
            for (Type t = target.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsNotSerialized || f.IsInitOnly || !IsSerialized(f) || f.GetValue(target) != null)
                        continue;
                    Type type = f.FieldType;
                    if (type == typeof(string))
                        f.SetValue(target, "");
                    else if (type.IsArray)
                        f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                    else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(target, Activator.CreateInstance(type));
                    else if (IsSerializableClass(type))
                    {
                        object value = Activator.CreateInstance(type, true);
                        ApplyDefaults(value, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        internal static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(source.GetType()))
                f.SetValue(target, Copy(f.GetValue(source), map));
        }

        static object Copy(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
                case Array array:
                    Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                        copy.SetValue(Copy(array.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    IList copied = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                        copied.Add(Copy(item, map));
                    return copied;
            }
            Type type = value.GetType();
            // Unity copies a serialised struct field by field and remaps object references inside
            // it to their clones; here a struct is copied as a whole, so such references still
            // point at the original.
            if (type.IsValueType || !IsSerializableClass(type))
                return value;
            object clone = Activator.CreateInstance(type, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }

    static class Cloner
    {
        internal static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            // Unity also clones other objects, such as a ScriptableObject, and throws
            // ArgumentException for null; here anything but a GameObject or Component fails on
            // this cast, and null fails with NullReferenceException.
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToList())
            {
                if (pair.Key is Component)
                    Serialization.CopyFields(pair.Key, pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            if (parent != null)
            {
                copy.transform.parentValue = parent;
                parent.children.Add(copy.transform);
            }
            else
            {
                Host.AddRoot(copy);
            }
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.rotation = rotation;
            }
            if (copy.activeInHierarchy && !Host.building)
                Host.ActivationChanged(copy, true);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            Host.RemoveRoot(copy);
            map[source] = copy;
            copy.tag = source.tag;
            if (!source.activeSelf)
                copy.SetActive(false);
            foreach (Component c in source.components)
            {
                Component clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject inner = CloneTree(child.gameObject, map);
                inner.transform.parentValue = copy.transform;
                copy.transform.children.Add(inner.transform);
            }
            return copy;
        }
    }
}
