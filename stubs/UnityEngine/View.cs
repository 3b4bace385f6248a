// Stand-in for Unity's prefabs: a view file (<path>.prefab, one GameObject a line) parsed into an inert template (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    // Format: two spaces of indent a level; `name: Component, Component  = initial text` (`!` before the name: starts
    // inactive); `field -> child/path` under an object sets that object's component's serialized field to a descendant.
    internal static class View
    {
        private const BindingFlags AllFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        private static Dictionary<string, Type> s_Types;
        private static int s_AssemblyCount;

        private sealed class Link
        {
            public GameObject Owner;
            public string Field;
            public string Target;
            public int Line;
        }

        internal static GameObject Parse(string file, string rootName)
        {
            var links = new List<Link>();
            var texts = new List<KeyValuePair<GameObject, string>>();
            var stack = new List<KeyValuePair<int, GameObject>>();
            var tops = new List<GameObject>();
            bool outer = Player.s_MakingAsset;
            Player.s_MakingAsset = true;
            try
            {
                string[] lines = File.ReadAllLines(file);
                for (int n = 0; n < lines.Length; n++)
                {
                    string raw = lines[n].TrimEnd();
                    string line = raw.TrimStart(' ');
                    if (line.Length == 0 || line.StartsWith("#") || line.StartsWith("//"))
                    {
                        continue;
                    }
                    int level = (raw.Length - line.Length) / 2;
                    while (stack.Count > 0 && stack[stack.Count - 1].Key >= level)
                    {
                        stack.RemoveAt(stack.Count - 1);
                    }
                    GameObject parent = stack.Count > 0 ? stack[stack.Count - 1].Value : null;
                    int arrow = line.IndexOf("->", StringComparison.Ordinal);
                    int colon = line.IndexOf(':'), equals = line.IndexOf('=');
                    if (arrow > 0 && (colon < 0 || colon > arrow) && (equals < 0 || equals > arrow))
                    {
                        if (parent == null)
                        {
                            Warn(file, n, "a link with no object above it");
                            continue;
                        }
                        links.Add(new Link { Owner = parent, Field = line.Substring(0, arrow).Trim(), Target = line.Substring(arrow + 2).Trim(), Line = n });
                        continue;
                    }
                    GameObject go = ParseObject(file, n, line, texts);
                    if (parent != null)
                    {
                        go.transform.m_Parent = parent.transform;
                        parent.transform.m_Children.Add(go.transform);
                    }
                    else
                    {
                        tops.Add(go);
                    }
                    stack.Add(new KeyValuePair<int, GameObject>(level, go));
                }
                GameObject root;
                if (tops.Count == 1)
                {
                    root = tops[0];
                }
                else
                {
                    root = new GameObject(rootName, true);
                    foreach (GameObject top in tops)
                    {
                        top.transform.m_Parent = root.transform;
                        root.transform.m_Children.Add(top.transform);
                    }
                }
                root.name = rootName;
                foreach (Link l in links)
                {
                    ApplyLink(file, l);
                }
                foreach (KeyValuePair<GameObject, string> t in texts)
                {
                    SetText(t.Key, t.Value);
                }
                foreach (Component c in root.GetComponentsInChildren<Component>(true))
                {
                    Player.FillReferences(c);
                }
                return root;
            }
            finally
            {
                Player.s_MakingAsset = outer;
            }
        }

        private static GameObject ParseObject(string file, int n, string line, List<KeyValuePair<GameObject, string>> texts)
        {
            string text = null;
            int eq = line.IndexOf('=');
            if (eq >= 0)
            {
                text = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
                line = line.Substring(0, eq);
            }
            int colon = line.IndexOf(':');
            string name = (colon >= 0 ? line.Substring(0, colon) : line).Trim();
            bool inactive = name.StartsWith("!");
            var go = new GameObject(inactive ? name.Substring(1).Trim() : name, true);
            go.m_ActiveSelf = !inactive;
            if (colon >= 0)
            {
                foreach (string part in line.Substring(colon + 1).Split(','))
                {
                    string typeName = part.Trim();
                    if (typeName.Length == 0)
                    {
                        continue;
                    }
                    Type type = ComponentType(typeName);
                    if (type == null)
                    {
                        Warn(file, n, "no component type '" + typeName + "'");
                    }
                    else
                    {
                        Player.AddComponent(go, type, false);
                    }
                }
            }
            if (text != null)
            {
                texts.Add(new KeyValuePair<GameObject, string>(go, text));
            }
            return go;
        }

        private static void Warn(string file, int n, string what)
        {
            Debug.LogWarning("View " + Path.GetFileName(file) + " line " + (n + 1) + ": " + what);
        }

        // A component type by simple or full name, from every loaded assembly (the game's own types first).
        internal static Type ComponentType(string name)
        {
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types == null || (!s_Types.ContainsKey(name) && assemblies.Length != s_AssemblyCount))
            {
                s_AssemblyCount = assemblies.Length;
                s_Types = new Dictionary<string, Type>();
                foreach (Assembly a in assemblies)
                {
                    string an = a.GetName().Name;
                    if (a.IsDynamic || an.StartsWith("System") || an.StartsWith("Microsoft") || an == "mscorlib" || an == "netstandard")
                    {
                        continue;
                    }
                    Type[] types;
                    try
                    {
                        types = a.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        types = e.Types;
                    }
                    bool stubs = a == typeof(Object).Assembly;
                    foreach (Type t in types)
                    {
                        if (t == null || t.IsAbstract || !typeof(Component).IsAssignableFrom(t) || t.IsGenericTypeDefinition)
                        {
                            continue;
                        }
                        s_Types[t.FullName] = t;
                        Type have;
                        if (!s_Types.TryGetValue(t.Name, out have) || (have.Assembly == typeof(Object).Assembly && !stubs))
                        {
                            s_Types[t.Name] = t;
                        }
                    }
                }
            }
            Type found;
            return s_Types.TryGetValue(name, out found) ? found : null;
        }

        private static Transform Resolve(Transform from, string path)
        {
            if (path == "." || path.Length == 0)
            {
                return from;
            }
            return from.Find(path) ?? FindDeep(from, path);
        }

        private static Transform FindDeep(Transform t, string name)
        {
            foreach (Transform c in t.m_Children)
            {
                if (c.name == name)
                {
                    return c;
                }
                Transform d = FindDeep(c, name);
                if (d != null)
                {
                    return d;
                }
            }
            return null;
        }

        private static FieldInfo FindField(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(Component); t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, AllFields | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    return f;
                }
            }
            return null;
        }

        // The value a descendant gives a field of this type: the object, its transform, or its component of that type.
        private static object ValueFor(Transform t, Type ft)
        {
            if (ft == typeof(GameObject))
            {
                return t.gameObject;
            }
            if (typeof(Transform).IsAssignableFrom(ft))
            {
                return t;
            }
            return t.gameObject.GetComponent(ft) ?? (ft.IsAbstract ? null : Player.AddComponent(t.gameObject, ft, false));
        }

        // `field -> a/b` (or `a/b, c/d` for an array or list field).
        private static void ApplyLink(string file, Link l)
        {
            foreach (Component c in l.Owner.m_Components)
            {
                FieldInfo f = FindField(c.GetType(), l.Field);
                if (f == null)
                {
                    continue;
                }
                Type ft = f.FieldType;
                Type element = ft.IsArray ? ft.GetElementType()
                    : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
                var values = new List<object>();
                foreach (string part in (element != null ? l.Target.Split(',') : new[] { l.Target }))
                {
                    Transform t = Resolve(l.Owner.transform, part.Trim());
                    if (t == null)
                    {
                        Warn(file, l.Line, "no descendant '" + part.Trim() + "' of " + l.Owner.name);
                        return;
                    }
                    values.Add(ValueFor(t, element ?? ft));
                }
                if (element == null)
                {
                    f.SetValue(c, values[0]);
                    return;
                }
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                object old = f.GetValue(c);
                if (old is IEnumerable)
                {
                    foreach (object o in (IEnumerable)old)
                    {
                        list.Add(o);
                    }
                }
                foreach (object v in values)
                {
                    list.Add(v);
                }
                if (ft.IsArray)
                {
                    Array a = Array.CreateInstance(element, list.Count);
                    list.CopyTo(a, 0);
                    f.SetValue(c, a);
                }
                else
                {
                    f.SetValue(c, list);
                }
                return;
            }
            Warn(file, l.Line, "no component of " + l.Owner.name + " has a field '" + l.Field + "'");
        }

        // `= text`: the first component with a string `text` property, on the object or below it; else a new child "Text".
        private static void SetText(GameObject go, string text)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType == typeof(string) && p.CanWrite)
                {
                    p.SetValue(c, text);
                    return;
                }
            }
            Type textType = ComponentType("Text");
            if (textType != null)
            {
                var child = new GameObject("Text", true);
                child.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(child.transform);
                Player.AddComponent(child, textType, false);
                SetText(child, text);
            }
        }
    }
}
