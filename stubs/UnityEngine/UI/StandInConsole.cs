// Stand-in for the device's screen and touch: the text console's screen, click, type and select on the uGUI controls (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class StandInConsole
    {
        // The active UI, depth first from the scene roots: `name [Component] "text"`, two spaces a level.
        public static string Screen()
        {
            var sb = new StringBuilder();
            var labels = new HashSet<Text>();
            foreach (KeyValuePair<GameObject, int> e in Walk())
            {
                string line = Describe(e.Key, labels);
                if (line != null)
                {
                    sb.Append(' ', e.Value * 2).Append(e.Key.name).Append(' ').Append(line).Append('\n');
                }
            }
            return sb.ToString();
        }

        // Presses and releases the first active, interactable Button or Toggle named (or at the path ending in) the name,
        // else the first whose label reads it; a last number N takes the Nth such match in screen order.
        public static bool Click(string nameOrPath)
        {
            Selectable target = Clickable(nameOrPath, 1);
            int sp = nameOrPath.LastIndexOf(' ');
            int n;
            if (target == null && sp > 0 && int.TryParse(nameOrPath.Substring(sp + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                target = Clickable(nameOrPath.Substring(0, sp).Trim(), n);
            }
            if (target == null)
            {
                return false;
            }
            GameObject go = target.gameObject;
            var data = new PointerEventData
            {
                position = go.transform.position,
                pressPosition = go.transform.position,
                button = PointerEventData.InputButton.Left,
                clickCount = 1
            };
            // A touch as Unity's input module sends it: enter (the object and its parents), down, up, click, exit.
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Send<IPointerEnterHandler>(t.gameObject, h => h.OnPointerEnter(data));
            }
            GameObject pressed = SendUp<IPointerDownHandler>(go, h => h.OnPointerDown(data));
            if (pressed != null)
            {
                Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            }
            // Unity clicks only when the object that took the down is also the nearest click
            // handler (and, if none took the down, sends up to that handler); here the click is
            // sought on its own.
            SendUp<IPointerClickHandler>(go, h => h.OnPointerClick(data));
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                Send<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(data));
            }
            return true;
        }

        // A finger drag over the named object: begin-drag, drag by dx pixels, end-drag, each to the object or its nearest handling parent.
        public static bool Swipe(string name, float dx)
        {
            foreach (GameObject go in ActiveObjects())
            {
                if (Named(go, name))
                {
                    var data = new PointerEventData { position = go.transform.position, pressPosition = go.transform.position, delta = new Vector2(dx, 0) };
                    // In Unity begin, drag and end all go to the nearest object with a drag
                    // handler, between a pointer down and up; here each event finds its own
                    // nearest handler and no down or up is sent.
                    SendUp<IBeginDragHandler>(go, h => h.OnBeginDrag(data));
                    SendUp<IDragHandler>(go, h => h.OnDrag(data));
                    SendUp<IEndDragHandler>(go, h => h.OnEndDrag(data));
                    return true;
                }
            }
            return false;
        }

        // Types text into the first active, interactable InputField so named: its change, then its end-edit event.
        public static bool Type(string name, string text)
        {
            InputField field = Find<InputField>(name, Reachable);
            if (field == null)
            {
                return false;
            }
            text = text ?? "";
            if (field.text == text)
            {
                field.onValueChanged.Invoke(text);
            }
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return true;
        }

        // Picks option index of the first active, interactable Dropdown so named.
        public static bool Select(string name, int index)
        {
            Dropdown dropdown = Find<Dropdown>(name, d => Reachable(d) && index >= 0 && index < d.options.Count);
            if (dropdown == null)
            {
                return false;
            }
            dropdown.value = index;
            return true;
        }

        private static IEnumerable<GameObject> ActiveObjects()
        {
            foreach (KeyValuePair<GameObject, int> e in Walk())
            {
                yield return e.Key;
            }
        }

        // Every active object under the scene roots, depth first, with its depth.
        private static IEnumerable<KeyValuePair<GameObject, int>> Walk()
        {
            var stack = new Stack<KeyValuePair<Transform, int>>();
            var roots = new List<GameObject>(StandIn.Roots);
            for (int i = roots.Count - 1; i >= 0; i--)
            {
                if (roots[i] != null)
                {
                    stack.Push(new KeyValuePair<Transform, int>(roots[i].transform, 0));
                }
            }
            while (stack.Count > 0)
            {
                KeyValuePair<Transform, int> e = stack.Pop();
                if (e.Key == null || !e.Key.gameObject.activeInHierarchy)
                {
                    continue;
                }
                yield return new KeyValuePair<GameObject, int>(e.Key.gameObject, e.Value);
                for (int i = e.Key.childCount - 1; i >= 0; i--)
                {
                    stack.Push(new KeyValuePair<Transform, int>(e.Key.GetChild(i), e.Value + 1));
                }
            }
        }

        private static string PathOf(Transform t)
        {
            string path = t.name;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                path = p.name + "/" + path;
            }
            return path;
        }

        private static bool Named(GameObject go, string nameOrPath)
        {
            return go.name == nameOrPath || ("/" + PathOf(go.transform)).EndsWith("/" + nameOrPath, StringComparison.Ordinal);
        }

        // The nth reachable Button or Toggle so named, or when none is, so labelled.
        private static Selectable Clickable(string name, int n)
        {
            var named = new List<Selectable>();
            var labelled = new List<Selectable>();
            foreach (GameObject go in ActiveObjects())
            {
                Selectable s = Find<Selectable>(go, c => (c is Button || c is Toggle) && Reachable(c));
                Text label = s != null ? FirstText(s, new HashSet<Text>()) : null;
                if (s != null && Named(go, name))
                {
                    named.Add(s);
                }
                else if (label != null && label.text == name)
                {
                    labelled.Add(s);
                }
            }
            List<Selectable> found = named.Count > 0 ? named : labelled;
            return n >= 1 && n <= found.Count ? found[n - 1] : null;
        }

        private static T Find<T>(string nameOrPath, Func<T, bool> usable) where T : Component
        {
            if (string.IsNullOrEmpty(nameOrPath))
            {
                return null;
            }
            foreach (GameObject go in ActiveObjects())
            {
                T c = Named(go, nameOrPath) ? Find(go, usable) : null;
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        private static T Find<T>(GameObject go, Func<T, bool> usable) where T : Component
        {
            foreach (T c in go.GetComponents<T>())
            {
                Behaviour b = c as Behaviour;
                if ((b == null || b.enabled) && usable(c))
                {
                    return c;
                }
            }
            return null;
        }

        // Interactable, and no CanvasGroup above lets touches through.
        private static bool Reachable(Selectable s)
        {
            // Unity's raycast also needs a graphic that is a raycast target, on screen and not
            // covered by another; none of that is checked here.
            if (!s.IsInteractable())
            {
                return false;
            }
            for (Transform t = s.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && g.enabled)
                {
                    if (!g.blocksRaycasts)
                    {
                        return false;
                    }
                    if (g.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        // Calls every active handler of type T on the object, as Unity's ExecuteEvents.Execute.
        private static bool Send<T>(GameObject go, Action<T> call) where T : class
        {
            bool sent = false;
            foreach (Component c in go.GetComponents<Component>())
            {
                T handler = c as T;
                Behaviour b = c as Behaviour;
                if (handler != null && c && (b == null || (b.enabled && go.activeInHierarchy)))
                {
                    // Unity's ExecuteEvents catches and logs an exception from one handler and
                    // goes on; here it propagates, skipping the remaining handlers and events.
                    call(handler);
                    sent = true;
                }
            }
            return sent;
        }

        // The object or its nearest ancestor with such a handler, as Unity's ExecuteEvents.ExecuteHierarchy.
        private static GameObject SendUp<T>(GameObject go, Action<T> call) where T : class
        {
            for (Transform t = go.transform; t != null; t = t.parent)
            {
                if (Send(t.gameObject, call))
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static string Quote(string s)
        {
            return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\r", "").Replace("\n", "\\n") + "\"";
        }

        private static Text FirstText(Component c, HashSet<Text> labels)
        {
            foreach (Text t in c.GetComponentsInChildren<Text>())
            {
                if (t.gameObject != c.gameObject)
                {
                    labels.Add(t);
                    return t;
                }
            }
            return null;
        }

        // What a line shows for an object's control; the Text that labels a control is shown with it, not again.
        private static string Describe(GameObject go, HashSet<Text> labels)
        {
            string state = "";
            Selectable s = go.GetComponent<Selectable>();
            if (s != null && !s.IsInteractable())
            {
                state = " (disabled)";
            }
            Button button = go.GetComponent<Button>();
            if (button != null)
            {
                Text label = FirstText(button, labels);
                return "[Button] " + Quote(label != null ? label.text : "") + state;
            }
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null)
            {
                Text label = FirstText(toggle, labels);
                return "[Toggle] " + (toggle.isOn ? "on " : "off ") + Quote(label != null ? label.text : "") + state;
            }
            InputField field = go.GetComponent<InputField>();
            if (field != null)
            {
                foreach (Text t in go.GetComponentsInChildren<Text>(true))
                {
                    labels.Add(t);
                }
                return "[InputField] " + Quote(field.text) + state;
            }
            Slider slider = go.GetComponent<Slider>();
            if (slider != null)
            {
                return "[Slider] " + slider.value.ToString("0.###", CultureInfo.InvariantCulture) + state;
            }
            Dropdown dropdown = go.GetComponent<Dropdown>();
            if (dropdown != null)
            {
                foreach (Text t in go.GetComponentsInChildren<Text>(true))
                {
                    labels.Add(t);
                }
                int v = dropdown.value;
                string option = v >= 0 && v < dropdown.options.Count ? dropdown.options[v].text : "";
                return "[Dropdown] " + v + " " + Quote(option) + " of " + dropdown.options.Count + state;
            }
            Text text = go.GetComponent<Text>();
            if (text != null && text.enabled && !labels.Contains(text))
            {
                return "[Text] " + Quote(text.text);
            }
            return null;
        }
    }
}
