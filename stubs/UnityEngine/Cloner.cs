// Stand-in for Unity's Object.Instantiate: copies an object tree with its components and serialized values (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Game types copy what Unity serializes (public or [SerializeField] fields; arrays, lists and [Serializable] classes
    // deep); the stand-in's own components copy all their fields. References into the copied tree point at the copies;
    // delegates and UnityEvent listeners are not copied (runtime listeners never are in Unity).
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.m_Name = original.name + "(Clone)";
                if (copy is ScriptableObject)
                {
                    CopyFields(original, copy, new Dictionary<object, object>(), 0);
                }
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            Player.s_Suspend++;
            try
            {
                root = CloneObject(src, map);
                root.m_Name = src.m_Name + "(Clone)";
                foreach (KeyValuePair<object, object> p in new List<KeyValuePair<object, object>>(map))
                {
                    if (p.Key is Component && !(p.Key is Transform))
                    {
                        CopyFields(p.Key, p.Value, map, 0);
                    }
                }
                if (parent != null)
                {
                    root.transform.SetParent(parent, worldPositionStays);
                }
                if (position.HasValue)
                {
                    root.transform.position = position.Value;
                    Quaternion r = rotation.Value;
                    root.transform.rotation = Quaternion.Dot(r, r) < 1e-6f ? Quaternion.identity : r;
                }
            }
            finally
            {
                Player.s_Suspend--;
            }
            foreach (Component c in root.GetComponentsInChildren<Component>(true))
            {
                Player.FillReferences(c);
            }
            Player.RefreshTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        private static GameObject CloneObject(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.m_Name, false);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component nc = Player.Attach(go, c.GetType());
                if (c is Behaviour)
                {
                    ((Behaviour)nc).m_Enabled = ((Behaviour)c).m_Enabled;
                }
                map[c] = nc;
            }
            foreach (Transform t in src.transform.m_Children)
            {
                if (t.m_Destroyed)
                {
                    continue;
                }
                GameObject child = CloneObject(t.m_GameObject, map);
                child.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(child.transform);
            }
            return go;
        }

        private static bool IsCore(Type t)
        {
            return t == typeof(object) || t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(Transform);
        }

        private static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth)
        {
            Assembly stubs = typeof(Object).Assembly;
            for (Type t = src.GetType(); t != null && !IsCore(t); t = t.BaseType)
            {
                bool stub = t.Assembly == stubs;
                foreach (FieldInfo f in t.GetFields(Declared))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || (!stub && !Player.IsSerialized(f)))
                    {
                        continue;
                    }
                    object v;
                    if (TryCopy(f.GetValue(src), map, stub, depth, out v))
                    {
                        f.SetValue(dst, v);
                    }
                }
            }
        }

        private static bool TryCopy(object value, Dictionary<object, object> map, bool stub, int depth, out object result)
        {
            result = value;
            if (value == null || value is string)
            {
                return true;
            }
            var uo = value as Object;
            if (uo != null)
            {
                object mapped;
                if (map.TryGetValue(uo, out mapped))
                {
                    result = mapped;
                }
                return true;
            }
            // The copy's event field keeps what the new component gave it, so persistent listeners
            // set in the Inspector are dropped as well. Unity's Instantiate copies those with the
            // rest of the serialized data.
            if (value is Delegate || value is Events.UnityEventBase)
            {
                return false;
            }
            Type vt = value.GetType();
            // Structs come back whole, so references inside them keep pointing at the originals
            // and their reference fields are shared. Unity's Instantiate copies serialized struct
            // fields and remaps their references into the copied tree.
            if (vt.IsValueType)
            {
                return true;
            }
            if (depth > 7)
            {
                return false;
            }
            var array = value as Array;
            if (array != null && array.Rank == 1)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    object e;
                    copy.SetValue(TryCopy(array.GetValue(i), map, stub, depth + 1, out e) ? e : null, i);
                }
                result = copy;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (object o in (IList)value)
                {
                    object e;
                    copy.Add(TryCopy(o, map, stub, depth + 1, out e) ? e : null);
                }
                result = copy;
                return true;
            }
            bool own = vt.Assembly != typeof(object).Assembly && !(vt.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);
            if (own && vt.IsDefined(typeof(SerializableAttribute), false) && !(value is IEnumerable))
            {
                object copy = vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(vt, true) : RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(value, copy, map, depth + 1);
                result = copy;
                return true;
            }
            return stub;
        }
    }
}
