// Stand-in for Unity's Instantiate: own code for the headless run, not Unity's.
// Copies a hierarchy with its components' serialized fields; references inside the copied hierarchy point at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
            if (sourceGo == null)
            {
                // An object outside any hierarchy, such as a ScriptableObject, has every writable
                // field copied, private ones included, unless it is marked [NonSerialized]. Unity
                // copies only its serialized fields.
                Object copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
                copy.NewInstanceID();
                CopyFields(original, copy, new Dictionary<Object, Object>(), true, 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceComparer.Instance);
            Engine.deferAwake++;
            GameObject root;
            try
            {
                root = CopyHierarchy(sourceGo, map);
                foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, IsEngineType(pair.Key.GetType()), 0);
                }
                root.name = sourceGo.name + "(Clone)";
                if (sourceGo.isPrefab) root.SetActive(true);
                if (parent != null) root.transform.SetParent(parent, false);
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    root.transform.rotation = rotation.Value;
                }
                else if (parent != null && worldSpace)
                {
                    root.transform.position = sourceGo.transform.position;
                    root.transform.rotation = sourceGo.transform.rotation;
                }
            }
            finally
            {
                Engine.deferAwake--;
            }
            Engine.FlushDeferred();
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = source.transform is RectTransform ? new GameObject(source.name, typeof(RectTransform)) : new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            if (source.transform is RectTransform) CopyFields(source.transform, copy.transform, map, true, 0);
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObjectInternal = copy;
                copy.components.Add(cc);
                map[c] = cc;
                if (c is Behaviour) ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
                Engine.ComponentAdded(cc);
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CopyHierarchy(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            if (!source.activeSelf) copy.SetActive(false);
            return copy;
        }

        private static bool IsEngineType(Type type)
        {
            return type.Assembly == typeof(Object).Assembly;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, bool allFields, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(Transform); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0) continue;
                    bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
                    if (!allFields && !serialized) continue;
                    object value = f.GetValue(from);
                    if (!allFields && value != null && !Serializable(value.GetType())) continue;
                    f.SetValue(to, CopyValue(value, map, allFields, depth));
                }
            }
        }

        private static bool Serializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)) return true;
            if (type.IsArray) return Serializable(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(type.GetGenericArguments()[0]);
            if (typeof(Delegate).IsAssignableFrom(type)) return false;
            // Any struct passes here, while Unity serializes a user struct only when it carries
            // [Serializable].
            return type.IsValueType || (type.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, bool allFields, int depth)
        {
            if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (value is Delegate || depth > 8) return null;
            Type type = value.GetType();
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++) copy.SetValue(CopyValue(source.GetValue(i), map, allFields, depth + 1), i);
                return copy;
            }
            if (value is IList && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) copy.Add(CopyValue(item, map, allFields, depth + 1));
                return copy;
            }
            // Other generic collections marked [Serializable], such as Dictionary, pass
            // Serializable and get a shallow copy through the type's copy constructor. Their
            // entries are not remapped to the copies. Unity does not serialize Dictionary fields,
            // so its clone would not carry them over.
            if (value is IEnumerable && type.IsGenericType)
            {
                return Activator.CreateInstance(type, value);
            }
            object result = type.IsValueType ? value : RuntimeHelpers.GetUninitializedObject(type);
            if (!type.IsValueType && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                result = Activator.CreateInstance(type, true);
            }
            CopyFields(value, result, map, allFields, depth + 1);
            return result;
        }

        private sealed class ReferenceComparer : IEqualityComparer<Object>
        {
            public static readonly ReferenceComparer Instance = new ReferenceComparer();

            public bool Equals(Object a, Object b)
            {
                return ReferenceEquals(a, b);
            }

            public int GetHashCode(Object o)
            {
                return RuntimeHelpers.GetHashCode(o);
            }
        }
    }
}
