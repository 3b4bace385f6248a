using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;

namespace QuavoTo
{
    /// <summary>Helpers the UI code calls on transforms, components and values.</summary>
    public static class UIExtensions
    {
        /// <summary>
        /// The child named name (a path a/b works too), or with recursive any descendant so named, breadth first;
        /// inactive objects included, as Transform.Find does. Null when none.
        /// </summary>
        public static Transform Child(this Transform parent, string name, bool recursive = false)
        {
            Transform found = parent.Find(name);
            if (found != null || !recursive)
            {
                return found;
            }
            // Find is tried first, so a direct match or path wins over a deeper descendant.
            return Descendant(parent, name, c => true);
        }

        // The first descendant named name, breadth first, that accept takes; null when none.
        static Transform Descendant(Transform parent, string name, Func<Transform, bool> accept)
        {
            // Breadth first, so the shallowest match wins: parent/A/X is found before
            // parent/B/C/X.
            var queue = new Queue<Transform>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                Transform t = queue.Dequeue();
                for (int i = 0; i < t.childCount; i++)
                {
                    Transform c = t.GetChild(i);
                    if (c.name == name && accept(c))
                    {
                        return c;
                    }
                    queue.Enqueue(c);
                }
            }
            return null;
        }

        /// <summary>The T on the child found as Child(name, recursive) finds it; null when none.</summary>
        public static T Child<T>(this Transform parent, string name, bool recursive = false) where T : Component
        {
            // A direct child that lacks a T falls through to the search, which skips same-named
            // objects without a T.
            T direct = parent.Find<T>(name);
            if (direct != null || !recursive)
            {
                return direct;
            }
            Transform found = Descendant(parent, name, c => c.GetComponent<T>() != null);
            return found != null ? found.GetComponent<T>() : null;
        }

        /// <summary>The T on the child at name (Transform.Find), null when none.</summary>
        public static T Find<T>(this Transform parent, string name) where T : Component
        {
            Transform t = parent.Find(name);
            return t != null ? t.GetComponent<T>() : null;
        }

        public static void AddChild(this Transform parent, GameObject child)
        {
            child.transform.SetParent(parent, false);
        }

        /// <summary>Creates a child object named name carrying a new T.</summary>
        public static T AddChildGameObjectComponent<T>(this Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>Takes every child out of the hierarchy at once and destroys it.</summary>
        public static void DestroyChildren(this Transform parent)
        {
            // Collected first, because detaching children changes childCount and the indices
            // mid-loop.
            var children = new List<Transform>();
            for (int i = 0; i < parent.childCount; i++)
            {
                children.Add(parent.GetChild(i));
            }
            foreach (Transform child in children)
            {
                // Deactivated and detached so the child is gone from the hierarchy now, although
                // Destroy only runs at the end of the frame.
                child.gameObject.SetActive(false);
                child.SetParent(null, false);
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }

        public static void SetText(this Text label, string text)
        {
            label.text = text;
        }

        /// <summary>cache, or the object's T stored into cache when cache is not set yet.</summary>
        public static T GetComponentCache<T>(this GameObject go, ref T cache) where T : Component
        {
            // The cast to UnityEngine.Object makes a destroyed component compare as null, so it is
            // fetched again.
            if ((UnityEngine.Object)cache == null)
            {
                cache = go.GetComponent<T>();
            }
            return cache;
        }

        /// <summary>The number with thousands separators: 12,345.</summary>
        public static string NumFormat(this int value)
        {
            // Invariant culture keeps the comma on every device: 1234567 gives "1,234,567" and
            // -12345 gives "-12,345".
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        public static void ForEachWithIndex<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int i = 0;
            foreach (T item in source)
            {
                action(item, i++);
            }
        }

        /// <summary>The toggle's background graphic (its target graphic).</summary>
        public static Graphic GetBackground(this Toggle toggle)
        {
            return toggle.targetGraphic;
        }

        /// <summary>The toggle's check mark graphic.</summary>
        public static Graphic GetCheckMark(this Toggle toggle)
        {
            return toggle.graphic;
        }

        /// <summary>The toggles that belong to the group.</summary>
        public static List<Toggle> GetToggles(this ToggleGroup group)
        {
            // Includes inactive toggles but leaves out child toggles that belong to another group.
            return new List<Toggle>(Array.FindAll(group.GetComponentsInChildren<Toggle>(true), t => t.group == group));
        }

        /// <summary>Adds value to the list kept under key, creating the list on first use.</summary>
        public static void TryAddValue<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
        {
            List<TValue> list;
            if (!dictionary.TryGetValue(key, out list))
            {
                list = new List<TValue>();
                dictionary.Add(key, list);
            }
            list.Add(value);
        }
    }

    public static class StringExtension
    {
        /// <summary>The first length characters (the whole string when shorter).</summary>
        public static string Left(this string s, int length)
        {
            // Null gives "". length must not be negative.
            if (s == null)
            {
                return "";
            }
            return s.Length <= length ? s : s.Substring(0, length);
        }

        public static string FirstCharToUpper(this string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return s;
            }
            return char.ToUpperInvariant(s[0]) + s.Substring(1);
        }
    }
}
