using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using QuavoTo;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Base of every piece of UI the game loads from a view: screens, windows, headers, footers, modals and items.
/// GNUIManager.InitialiseUI calls Initialize, Open, Init and, a frame later, ExecuteAfterOneFrame.
/// </summary>
public class GNUIBase : MonoBehaviour
{
    public enum OVERLAY_TYPE
    {
        NONE,
        GRAY,
        BLUR,
        GRAY_BLUR,
    }

    public OVERLAY_TYPE OverlayType { get; set; }

    public int Order { get; set; }

    /// <summary>The parameters given to Initialize: a read-only live view of the caller's dictionary, null when none.</summary>
    public ReadOnlyDictionary<string, object> Data { get; private set; }

    private IDictionary<string, object> m_param;
    private Action<IDictionary<string, object>> m_callback;
    private readonly HashSet<Selectable> m_mapped = new HashSet<Selectable>();

    public void Initialize(IDictionary<string, object> param, Action<IDictionary<string, object>> callback)
    {
        m_param = param;
        Data = param == null ? null : new ReadOnlyDictionary<string, object>(param);
        m_callback = callback;
    }

    /// <summary>
    /// Shows this UI. A view's own button bindings are named: a child "Btn&lt;X&gt;" or "Tog&lt;X&gt;" whose X is a public
    /// handler of this UI (a method named On... or Hide) is bound to it here.
    /// </summary>
    public virtual void Open()
    {
        gameObject.SetActive(true);
        // On open only On... and Hide handlers are bound; GenericBtnsMap also binds non-public
        // methods and any other name.
        MapByName(true);
    }

    public virtual void Init()
    {
    }

    public virtual void ExecuteAfterOneFrame()
    {
    }

    public virtual void Resume()
    {
    }

    public virtual void Remap()
    {
    }

    public virtual void OnFinal()
    {
    }

    public void Hide()
    {
        Hide(null);
    }

    /// <summary>Hides this UI, then fires the Initialize callback (once), then onHidden, then OnFinal.</summary>
    public virtual void Hide(Action onHidden)
    {
        HideImmediately();
        FireCallback();
        onHidden?.Invoke();
        OnFinal();
    }

    /// <summary>Hides without callbacks (used while a manager clears everything).</summary>
    public virtual void HideImmediately()
    {
        gameObject.SetActive(false);
    }

    protected void FireCallback()
    {
        // Cleared before invoking so a second Hide, or one from inside the callback, cannot fire
        // it again.
        var callback = m_callback;
        m_callback = null;
        callback?.Invoke(m_param);
    }

    /// <summary>
    /// Wires each child Button named "Btn&lt;X&gt;" to this object's parameterless method X, and each Toggle named
    /// "Tog&lt;X&gt;" to its method X(bool); children that belong to a nested GNUIBase are left to it. Safe to call again.
    /// </summary>
    public void GenericBtnsMap()
    {
        MapByName(false);
    }

    // handlersOnly: only public methods named On... or Hide (the handlers a view binds its buttons to).
    private void MapByName(bool handlersOnly)
    {
        foreach (Selectable s in GetComponentsInChildren<Selectable>(true))
        {
            // m_mapped keeps a repeat call from adding a second listener; names of three
            // characters or fewer have no method part.
            if (m_mapped.Contains(s) || s.name.Length <= 3 || !Owns(s.transform))
            {
                continue;
            }
            // Drops the "Btn" or "Tog" prefix, so "BtnOnClose" binds OnClose.
            string method = s.name.Substring(3);
            // "On" matches case-insensitively; "Hide" must match exactly.
            if (handlersOnly && !method.StartsWith("On", StringComparison.OrdinalIgnoreCase) && method != "Hide")
            {
                continue;
            }
            Button button = s as Button;
            Toggle toggle = s as Toggle;
            if (button != null && s.name.StartsWith("Btn", StringComparison.Ordinal))
            {
                MethodInfo m = FindHandler(method, Type.EmptyTypes, handlersOnly);
                if (m != null)
                {
                    // Marked only when bound, so a later GenericBtnsMap with its wider search can
                    // still bind it.
                    m_mapped.Add(s);
                    var handler = (Action)Delegate.CreateDelegate(typeof(Action), this, m);
                    button.onClick.AddListener(() => handler());
                }
            }
            else if (toggle != null && s.name.StartsWith("Tog", StringComparison.Ordinal))
            {
                MethodInfo m = FindHandler(method, new[] { typeof(bool) }, handlersOnly);
                if (m != null)
                {
                    m_mapped.Add(s);
                    var handler = (Action<bool>)Delegate.CreateDelegate(typeof(Action<bool>), this, m);
                    toggle.onValueChanged.AddListener(on => handler(on));
                }
            }
        }
    }

    // Whether the nearest GNUIBase at or above t is this one.
    private bool Owns(Transform t)
    {
        for (; t != null; t = t.parent)
        {
            // An object may carry several GNUIBase components; any of them being this counts.
            GNUIBase[] owners = t.GetComponents<GNUIBase>();
            if (owners.Length > 0)
            {
                // The nearest object with any GNUIBase decides, so children of a nested UI belong
                // to that UI.
                return Array.IndexOf(owners, this) >= 0;
            }
        }
        return false;
    }

    private MethodInfo FindHandler(string name, Type[] parameters, bool publicOnly)
    {
        BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly;
        if (!publicOnly)
        {
            flags |= BindingFlags.NonPublic;
        }
        // DeclaredOnly per type lets private methods of base classes be found too; the walk stops
        // before MonoBehaviour.
        for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            MethodInfo m = t.GetMethod(name, flags, null, parameters, null);
            if (m != null)
            {
                // A matching method with a return value is rejected, and base classes are not
                // searched further.
                return m.ReturnType == typeof(void) ? m : null;
            }
        }
        return null;
    }

    /// <summary>The first descendant (inactive ones too) named name that carries T.</summary>
    public T GetElement<T>(string name) where T : Component
    {
        return transform.Child<T>(name, true);
    }

    /// <summary>Every T in this UI, inactive objects included.</summary>
    public List<T> GetElements<T>() where T : Component
    {
        return new List<T>(GetComponentsInChildren<T>(true));
    }
}

/// <summary>
/// A modal dialog. Shown through UIManager or GameUIManager (which set Order), or built by a scene on its own.
/// Hide unregisters it from the manager that holds it, fires the Initialize callback, then OnFinal destroys it.
/// </summary>
public class GNUIModal : GNUIBase
{
    public bool HideOtherModals { get; set; }

    internal bool HeldByGameUI;
    private bool m_closed;

    public override void Open()
    {
        m_closed = false;
        base.Open();
    }

    public override void Hide(Action onHidden)
    {
        // Makes unregistering, the callback and destruction happen once per Open.
        if (m_closed)
        {
            return;
        }
        m_closed = true;
        HideImmediately();
        // A modal held by GameUIManager unregisters there; otherwise only one with Order above 0
        // is removed from UIManager.
        if (HeldByGameUI)
        {
            if (SingletonMonoBehaviour<GameUIManager>.IsInstantiated())
            {
                SingletonMonoBehaviour<GameUIManager>.Instance.HideModal(this);
            }
        }
        else if (Order > 0 && SingletonMonoBehaviour<UIManager>.IsInstantiated())
        {
            UIManager.HideModal(Order);
        }
        FireCallback();
        onHidden?.Invoke();
        OnFinal();
    }

    public override void OnFinal()
    {
        base.OnFinal();
        // Destroyed on hide, so showing a modal again means loading a new one.
        Destroy(gameObject);
    }
}

public class GNUIWindow : GNUIBase
{
}

public class GNUIHeader : GNUIBase
{
}

public class GNUIFooter : GNUIBase
{
}

public class GNUIComponent : GNUIBase
{
}

public class GNUIGameComponent : GNUIBase
{
}

public class GNUIGameWindow : GNUIBase
{
}
