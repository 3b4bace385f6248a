/*
 * Builds screen logic from naming rules in Prefab's hierarchy. Remap walks every descendant:
 * direct children of the Portrait and Landscape containers become screens, and other elements are
 * sorted by a three-letter name prefix into buttons, labels and inputs. Each button click is
 * dispatched by the rest of its name: "Url:" opens a URL, "Go" changes screen, and anything else
 * is invoked as a method of this component. ScreenChange fades the current screen out and the
 * named screen in, updating LastScreen, ActualScreen and InputEnabled. ScreenFade needs the
 * CanvasGroup that Remap adds, so Remap must run before any screen change.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuavoTo
{
    public class DynamicUIBase : GNUIWindow
    {
        /// <summary>
        /// Button, label and input prefixes must stay three characters long because Remap switches
        /// on the first three letters of each name.
        /// </summary>
        const string ButtonPrefix = "Btn";
        const string UrlPrefix = "Url:";
        const string LabelPrefix = "Lbl";
        const string InputPrefix = "Inp";
        const string TransitionSufix = "Go";

        /// <summary>
        /// Cleared when a screen change starts and set again only after the new screen has finished
        /// fading in.
        /// </summary>
        bool InputEnabled = false;

        internal List<Transform> Elements = new List<Transform>();
        internal List<CanvasRenderer> Screens = new List<CanvasRenderer>();
        internal List<Button> Buttons = new List<Button>();
        internal List<InputField> TextInputs = new List<InputField>();
        internal List<Text> Labels = new List<Text>();

        public Transform Prefab;
        public Transform PortraitCont, LandscapeCont;

        public CanvasRenderer LastScreen, ActualScreen;

        /// <summary>
        /// Matches on the transform name and returns null when no screen has that name.
        /// </summary>
        CanvasRenderer GetScreen(string ScreenName)
        {
            return Screens.Find(s => s.transform.name == ScreenName);
        }

        internal void ScreenFade(string Name, bool FadeIn, Action onComplete = null)
        {
            var screen = GetScreen(Name);
            // The screen is activated first so that a fade-in can be seen.
            screen.gameObject.SetActive(true);

            var cg = screen.GetComponent<CanvasGroup>();
            // The start alpha is forced, so a fade always runs from fully hidden to shown or the
            // reverse, whatever the current alpha is.
            cg.alpha = FadeIn ? 0f : 1f;

            iTween.ValueTo(gameObject, cg.alpha, FadeIn ? 1f : 0f, v => { cg.alpha = v; }, .25f, onComplete);
        }

        public virtual void ScreenChange(string ScreenName)
        {
            Debug.Log("ScreenChange:" + ScreenName);
            InputEnabled = false;
            CanvasRenderer Next = GetScreen(ScreenName);
            // An unknown screen name returns here without any fade.
            if (Next == null) { return; }

            // Runs once the old screen is hidden. LastScreen takes the old screen, and
            // ActualScreen changes only after the fade-in completes.
            Action onFadeOut = () =>
            {
                LastScreen = ActualScreen;
                ScreenFade(ScreenName, true, () =>
                {
                    ActualScreen = Next;
                    InputEnabled = true;
                });
            };

            // With no current screen, the fade-out is skipped and the new screen fades in at once.
            if (ActualScreen)
                ScreenFade(ActualScreen.transform.name, false, () => { ActualScreen.gameObject.SetActive(false); onFadeOut(); });
            else
                onFadeOut();
        }

        void onButtonClick(Button btn)
        {
            iTween.PunchScale(btn.gameObject, new Vector3(.2f, .1f, 0), .4f);
            // Removes the "Btn" prefix. For example, "BtnGoMenu" becomes "GoMenu" and leads to
            // ScreenChange("Menu"), while "BtnSubmit" leads to Invoke("Submit", 0).
            string name = btn.transform.name.Substring(ButtonPrefix.Length);

            if (name.Left(UrlPrefix.Length) == UrlPrefix) { Application.OpenURL(name.Substring(UrlPrefix.Length)); }
            else if (name.Left(TransitionSufix.Length) == TransitionSufix) { ScreenChange(name.Substring(TransitionSufix.Length)); }
            else { Invoke(name, 0); }
        }
        /// <summary>
        /// Elements is not cleared here because Remap reassigns it.
        /// </summary>
        public void ClearMapping()
        {
            Screens.Clear();
            Buttons.Clear();
            TextInputs.Clear();
            Labels.Clear();
        }
        public override void Remap()
        {
            ClearMapping();
            PortraitCont = Prefab.Find("Portrait");
            LandscapeCont = Prefab.Find("Landscape");

            // Includes inactive children and leaves out Prefab itself.
            Elements = Prefab.GetComponentsInChildren<Transform>(true).Where(e => e != Prefab).ToList();
            Elements.ForEach(e =>
                {
                    // The screen test comes first, and its return skips the prefix switch, so a
                    // screen is never also listed as a button, label or input.
                    if (e.transform.parent == PortraitCont || e.transform.parent == LandscapeCont)
                    {
                        Screens.Add(e.GetComponent<CanvasRenderer>()); return;
                    }
                    switch (e.transform.name.Left(3))
                    {
                        case ButtonPrefix: Buttons.Add(e.GetComponent<Button>()); break;
                        case LabelPrefix: Labels.Add(e.GetComponent<Text>()); break;
                        case InputPrefix: TextInputs.Add(e.GetComponent<InputField>()); break;
                    }
                });

            Screens.ForEach(s => s.gameObject.AddComponent<CanvasGroup>());
            // Each listener captures its own button, so onButtonClick gets the button that was
            // clicked.
            Buttons.ForEach(b => b.onClick.AddListener(() => { onButtonClick(b); }));
        }

        /// <summary>
        /// A coroutine body: it does nothing until passed to StartCoroutine, and then it calls
        /// onFinish after the given seconds.
        /// </summary>
        internal System.Collections.IEnumerator Delay(Action onFinish, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            onFinish();
        }

    }
}
