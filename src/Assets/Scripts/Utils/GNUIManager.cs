/*
 * Instantiates GNUIBase screens from a prefab name, a GameObject template or an existing instance,
 * parents them under a given transform and can then run a fixed startup sequence on them. Every
 * path converges on InitialiseUI, which ensures an I18nComponent is present, calls Initialize,
 * Open and Init in that order, and then schedules ExecuteAfterOneFrame. That last call runs on a
 * coroutine hosted by the GNUIManager singleton, so the singleton must exist before any UI is
 * initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// Customized version of UIManager that supports custom GNUIBase classes
    /// </summary>
    public class GNUIManager : SingletonMonoBehaviour<GNUIManager>
    {
        public static GNUIBase LoadUIBase(string name, Transform _parent, IDictionary<string, object> param = null, bool initialize = true)
        {
            GNUIBase ui = null;
            // ui is assigned inside the callback, so a non-null result is returned only if
            // LoadPrefab invokes the callback before it returns; otherwise the caller receives
            // null.
            PrefabManager.LoadPrefab(name, _parent, instance =>
            {
                ui = instance.GetComponent<GNUIBase>();
                if (initialize)
                {
                    InitialiseUI(ui, param);
                }
                
            });
            return ui;
        }

        public static GNUIBase LoadUIBase<T>(string name, Transform _parent, IDictionary<string, object> param = null, bool initialize = true) where T : GNUIBase
        {
            GNUIBase ui = null;
            if (_parent != null)
            {
                PrefabManager.LoadPrefab(name, _parent, instance =>
                {
                    var result = instance.GetComponent<T>();
                    if (result == null)
                    {
                        // A prefab that lacks a T component gets one added, so the value stored in
                        // ui is a T whenever the callback runs.
                        result = instance.AddComponent<T>();
                    }
                    ui = result;

                    if (initialize)
                    {
                        InitialiseUI(ui, param);
                    }
                });
            }
            else
            {
                Debug.LogError("Error: GNUIBase.LoadUIBase - parent cant be null");
            }
            return ui;

        }

        public static GNUIBase LoadUIBase(GameObject obj, Transform _parent, IDictionary<string, object> param = null, bool initialize = true)
        {
            GameObject child = Instantiate(obj);
            // Passing false keeps the template's local position, rotation and scale relative to
            // the new parent rather than its world placement.
            child.transform.SetParent(_parent, false);
            GNUIBase ui = child.GetComponent<GNUIBase>();

            if (initialize)
            {
                InitialiseUI(ui, param);
            }
            return ui;
        }

        public static GNUIBase LoadUIBase(GNUIBase instance, Transform _parent, IDictionary<string, object> param = null, bool initialize = true)
        {
            // Unlike SetParent(_parent, false) in the overload above, the parent setter preserves
            // world position, so the instance's local values may change.
            instance.transform.parent = _parent;
            GNUIBase ui = instance.GetComponent<GNUIBase>();

            if (initialize)
            {
                InitialiseUI(ui, param);
            }
            return ui;
        }

        public static void InitialiseUI(GNUIBase ui, IDictionary<string, object> param = null, Action<IDictionary<string, object>> cb = null)
        {
            if (ui.gameObject.GetComponent<I18nComponent>() == null)
            {
                ui.gameObject.AddComponent<I18nComponent>();
            }

            ui.Initialize(param, cb);
            ui.Open();
            ui.Init();
            InitBaseCoroutine(ui);
        }

        public static void InitBaseCoroutine(GNUIBase ui)
        {
            SingletonMonoBehaviour<GNUIManager>.Instance.StartCoroutine(InitGNUIBase(ui));
        }

        /// <summary>
        /// Runs on the GNUIManager singleton, so the call is lost if that object is disabled or
        /// destroyed before the next frame.
        /// </summary>
        static IEnumerator InitGNUIBase(GNUIBase ui)
        {
            // Wait for one frame
            yield return null;
            ui.ExecuteAfterOneFrame();
        }
    }
}
