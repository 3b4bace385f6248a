/*
 * Fades a full-screen image with iTween. Fade shows the image in the given colour, stops any
 * running tween named "screenFade", tweens alpha from 1 to 0 for IN or 0 to 1 for OUT, and when
 * done hides the image after an IN and runs the caller's callback. FadeTask wraps Fade as a
 * coroutine that waits for that callback, and Flash chains an OUT and an IN.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FadeScreenUI : GNUIGameWindow {
	public enum FADE_TYPE {
		IN,
		OUT,
	}
	public enum FADE_COLOR {
		WHITE,
		BLACK,
	}

	public Image fimage;
	
	public override void Init () {
		base.Init ();
		// The image stays hidden until a fade starts.
		fimage.gameObject.SetActive (false);
	}

	void OnDestroy(){
		// Stops this object's fade tween so no alpha update runs after it is destroyed.
		iTween.StopByName (gameObject, "screenFade");
	}

	void SetAlpha(float alpha) {
		var c = fimage.color;
		c.a = alpha;
		fimage.color = c;
	}

	public void Fade(FADE_TYPE ftype, float ftime = 0.5f, Action onFinish = null, FADE_COLOR fcolor = FADE_COLOR.BLACK) {
		// BLACK maps to (0,0,0), WHITE to (1,1,1).
		Fade(ftype, ftime, onFinish, fcolor == FADE_COLOR.BLACK ? Vector3.zero : Vector3.one);
	}
	public void Fade(FADE_TYPE ftype, float ftime, Action onFinish, Vector3 fcolor) {
		fimage.gameObject.SetActive (true);
		// new Color(r,g,b) has alpha 1; SetAlpha below resets it to the start value.
		fimage.color = new Color(fcolor.x, fcolor.y, fcolor.z);
		// A new fade replaces any running one, because all fades share the name "screenFade".
		iTween.StopByName ("screenFade");
		Action afterCapture = () => {
			if (ftype == FADE_TYPE.IN) {
				fimage.gameObject.SetActive (false);
			}

			if (onFinish != null)
				onFinish ();
		};
		float start = ftype == FADE_TYPE.IN ? 1 : 0, end = (ftype == FADE_TYPE.OUT) ? 1 : 0;
		SetAlpha(start);
		iTween.ValueTo(this.gameObject, start, end, (float newAlpha) => {
			SetAlpha(newAlpha);
		}, ftime, afterCapture, "screenFade", 0);				
	}

	/// <summary>
	/// Yields one frame at a time until Fade's completion callback clears the flag.
	/// </summary>
	public IEnumerator FadeTask(FADE_TYPE ftype, float ftime = 0.5f, FADE_COLOR fcolor = FADE_COLOR.BLACK) {
		bool fading = true;
		Fade(ftype, ftime, () => {
			fading = false;
		}, fcolor);
		while (fading) {
			yield return null;
		}		
	}

	public void Flash(Action onFinish = null) {
		Flash(Vector3.one, onFinish);
	}
	/// <summary>
	/// Fades to the colour in 0.15 and back out in 0.2, 0.35 in total, and hides the image at the
	/// end.
	/// </summary>
	public void Flash(Vector3 color, Action onFinish = null) {
		Debug.Log("flash " + color.x + " " + color.y + " " + color.z);
		Fade(FADE_TYPE.OUT, 0.15f, () => {
			Fade(FADE_TYPE.IN, 0.2f, () => {
				if (onFinish != null) onFinish();
			}, color);
		}, color);
	}
}
