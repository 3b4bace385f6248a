/*
 * Keeps the background, character, foreground and overall cameras and lets callers switch, shake
 * and post-process them by enum type. Every operation looks up its camera through GetCamera, so an
 * unassigned serialized camera makes CameraOn, CameraOff, the effect calls and RuleFade do
 * nothing. SwitchCameraMode moves between the three layered cameras and the single overall camera.
 * EffectOn enables one ImageEffectBase component on a camera. RuleFade turns its RuleFader off one
 * frame after the fade's completion callback. Awake keeps only the singleton instance and gives
 * the manager's own object a fallback black camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace QuavoTo
{
public class CameraManager : SingletonMonoBehaviour<CameraManager>
{
	//----------------------------------------------
	//  カメラ
	//----------------------------------------------
	[SerializeField] Camera CharacterCamera;
	[SerializeField] Camera BackgroundCamera;
	[SerializeField] Camera ForegroundCamera;
	[SerializeField] Camera OverallCamera;

	//----------------------------------------------
	//  クエイク列挙型
	//----------------------------------------------
	public enum QUAKE_TYPE
	{
		PORTRAIT,
		HORIZONTAL
	}

	//----------------------------------------------
	//  カメラタイプ列挙型
	//----------------------------------------------
	public enum CAMERA_TYPE
	{
		BACKGROUND,//背景カメラ
		CHARACTER,//キャラ用カメラ
		FOREGROUND,//前景カメラ
		OVERALL,//全体カメラ
	}

	//----------------------------------------------
	//  カメラモード列挙型
	//----------------------------------------------
	public enum CAMERA_MODE
	{
		INDIVIDUAL,//個別
		OVERALL//全体
	}

	//----------------------------------------------
	//  エフェクト列挙型
	//----------------------------------------------
	public enum EFFECT_TYPE
	{
		NORMAL,
		GRAY,
		SEPIA
	}

	public void Awake()
	{
		// A duplicate manager destroys only this component, not its GameObject, and returns before
		// ClearCam, so only the singleton adds the fallback camera.
		if (this != Instance)
		{
			Destroy(this);
			return;
		}

		ClearCam();
	}

	//----------------------------------------------
	//  カメラを揺らす(Default:一般的なビジュアルノベル想定)
	//  durationは時間(s)、typeは揺れる向き、strengthは揺れの強さ
	//----------------------------------------------
	public void Quake(float duration = 0.3f, QUAKE_TYPE type = QUAKE_TYPE.HORIZONTAL, float strength = 0.3f)
	{
		//揺れる向きを決める
		Vector3 v = new Vector3();
		// With the defaults the shake amount is (1,0,0) * 0.3 = (0.3,0,0) for 0.3 s. An enum value
		// outside both cases leaves v at zero, so the shake has no amplitude.
		switch (type)
		{
			case QUAKE_TYPE.PORTRAIT:
			{
				v.Set(0, 1, 0);
				break;
			}
			case QUAKE_TYPE.HORIZONTAL:
			{
				v.Set(1, 0, 0);
				break;
			}
		}

		// Only the background camera's object is shaken; the other cameras stay still.
		iTween.ShakePosition(BackgroundCamera.gameObject, v * strength, duration);
	}

	//----------------------------------------------
	// カメラオン
	//----------------------------------------------
	public void CameraOn(CAMERA_TYPE type)
	{
		Camera c = GetCamera(type);
		// Unity's bool conversion treats both an unassigned and a destroyed camera as absent.
		if (c)
		{
			c.enabled = true;
		}
	}

	//----------------------------------------------
	//  カメラオフ
	//----------------------------------------------
	public void CameraOff(CAMERA_TYPE type)
	{
		Camera c = GetCamera(type);
		if (c)
		{
			c.enabled = false;
		}
	}

	//----------------------------------------------
	//  カメラモードの切り替え
	//----------------------------------------------
	public void SwitchCameraMode(CAMERA_MODE mode)
	{
		// INDIVIDUAL is the exact inverse of OVERALL, so after either call only one set of cameras
		// is enabled.
		switch (mode)
		{
			case CAMERA_MODE.INDIVIDUAL:
				{
					CameraOn(CAMERA_TYPE.CHARACTER);
					CameraOn(CAMERA_TYPE.BACKGROUND);
					CameraOn(CAMERA_TYPE.FOREGROUND);
					CameraOff(CAMERA_TYPE.OVERALL);
					break;
				}
			case CAMERA_MODE.OVERALL:
				{
					CameraOff(CAMERA_TYPE.CHARACTER);
					CameraOff(CAMERA_TYPE.BACKGROUND);
					CameraOff(CAMERA_TYPE.FOREGROUND);
					CameraOn(CAMERA_TYPE.OVERALL);
					break;
				}
		}
	}

	//----------------------------------------------
	//  カメラを取得する
	//----------------------------------------------
	public Camera GetCamera(CAMERA_TYPE type)
	{
		// Stays null for an unassigned field or an enum value with no case, and callers check for
		// that before using it.
		Camera camera = null;

		switch (type)
		{
			case CAMERA_TYPE.CHARACTER:
				camera = CharacterCamera;
				break;

			case CAMERA_TYPE.BACKGROUND:
				camera = BackgroundCamera;
				break;

			case CAMERA_TYPE.FOREGROUND:
				camera = ForegroundCamera;
				break;

			case CAMERA_TYPE.OVERALL:
				camera = OverallCamera;
				break;
		}

		return camera;
	}

	//----------------------------------------------
	//  タイプからカメラのレイヤーを取得する　(Default:1)
	//----------------------------------------------
	public int GetCameraLayer(CAMERA_TYPE type)
	{
		Camera c = GetCamera(type);

		if (c != null)
		{
			return c.gameObject.layer;
		}

		// Falls back to layer 1 when the camera is missing; for example, an unassigned
		// ForegroundCamera yields 1 rather than an error.
		return 1;
	}

	//----------------------------------------------
	//  全エフェクトを無効にする
	//----------------------------------------------
	public void AllEffectOff(CAMERA_TYPE type)
	{
		Camera camera = GetCamera(type);
		if (camera)
		{
			// GetComponents<ImageEffectBase> also returns derived components such as Grayscale and
			// SepiaTone, so all of them are disabled together.
			ImageEffectBase[] effects = camera.gameObject.GetComponents<ImageEffectBase>();

			foreach (ImageEffectBase effect in effects)
			{
				effect.enabled = false;
			}
		}
	}

	//----------------------------------------------
	//  エフェクトをオンにする
	//----------------------------------------------
	public void EffectOn(CAMERA_TYPE cameraType, EFFECT_TYPE effectType, bool othersOff = true)
	{
		Camera camera = GetCamera(cameraType);
		System.Type type = null;

		if (camera)
		{
			switch (effectType)
			{
				// NORMAL disables every effect and returns at once, so othersOff has no effect for
				// it.
				case EFFECT_TYPE.NORMAL:
					AllEffectOff(cameraType);
					return;
				case EFFECT_TYPE.GRAY:
					type = typeof(Grayscale);
					break;
				case EFFECT_TYPE.SEPIA:
					type = typeof(SepiaTone);
					break;
			}
			if (type != null)
			{
				foreach (ImageEffectBase effect in camera.gameObject.GetComponents<ImageEffectBase>())
				{
					// The match is on the exact runtime type, so a subclass of Grayscale would not
					// count as Grayscale. When othersOff is false, other effects keep their
					// current state and the requested one is enabled alongside them.
					if (effect.GetType() == type)
					{
						effect.enabled = true;
					}
					else if (othersOff)
					{
						effect.enabled = false;
					}
				}
			}
		}
	}

	//----------------------------------------------
	//  ルールフェード
	//----------------------------------------------
	public void RuleFade(CAMERA_TYPE cameraType, Texture ruleTex, float time)
	{
		Camera cam = GetCamera(cameraType);

		if (cam)
		{
			// The camera must carry a RuleFader component for the fade to run.
			RuleFader fader = cam.GetComponent<RuleFader>();
			fader.enabled = true;
			fader.Fade(ruleTex, time, () =>
			{
				// The fader stays enabled for one more frame after Fade reports completion. The
				// delay coroutine runs on this manager, not on the fader.
				StartCoroutine(DelayMethod(1, () => { fader.enabled = false; }));
			});
		}
	}

	//----------------------------------------------
	//  フレーム分待つだけの関数
	//----------------------------------------------
	IEnumerator DelayMethod(int delayFrameCount, System.Action action)
	{
		// A count of zero or less runs the action in the same frame the coroutine starts.
		for (var i = 0; i < delayFrameCount; i++)
		{
			yield return null;
		}
		action();
	}

	public void ClearCam()
	{
		// カメラがついているかチェック
		var cameraComponent = gameObject.GetComponent<Camera>();
		if (!cameraComponent)
		{
			// カメラがついていないなら追加
			var camera = gameObject.AddComponent<Camera>();
			// The fallback camera draws nothing (culling mask 0) at depth -100, so it renders
			// before the other cameras and only clears the screen to black behind them.
			camera.depth = -100;
			camera.clearFlags = CameraClearFlags.SolidColor;
			camera.backgroundColor = Color.black;
			camera.cullingMask = 0;
		}
	}
}
}
