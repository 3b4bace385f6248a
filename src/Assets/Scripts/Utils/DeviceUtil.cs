using System;
using UnityEngine;
using System.Threading.Tasks;

#if UNITY_ANDROID
using SimpleDiskUtils;
#endif

namespace QuavoTo
{
	public class DeviceUtil
	{
		private static bool openingApp;
		private static float extAppOpenTimeoutSecs = 1f;
		public static async Task OpenAppOrUrl(string appUrl, Action onFail)
		{
			if (openingApp) return;
			openingApp = true;

			Application.OpenURL(appUrl);
			await new WaitForSeconds((float)SingletonMonoBehaviour<MasterDataManager>
				.Instance.GetDoubleConstant("app_open_timeout", extAppOpenTimeoutSecs));
			// openingApp のケアのため遅延実行は使わず。一瞬フリーズしても許容する
			if (AppManager.realPauseStatus == false)
			{
				try
				{
					onFail?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogError("OpenAppOrUrl:" + e.Message);
				}
			}
			openingApp = false;
		}

		public static async Task OpenAppOrUrl(string appUrl, string webUrl)
		{
			await OpenAppOrUrl(appUrl, () => Application.OpenURL(webUrl));
		}

		public static async void OpenFacebookApp()
		{
			var fbPageId = "0000000000000001";
			var dramaData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
			if (dramaData?.Sex == DefineCommon.DataCategorize.FEMALE)
			{
				fbPageId = "0000000000000002";
			}
			await OpenAppOrUrl($"fb://page/{fbPageId}", OpenFacebookUrl);
		}

		public static async void OpenInstagramApp()
		{
			await OpenAppOrUrl($"instagram://user?username=sample_studio_girls", OpenInstagramUrl);
		}

		public static async void OpenTwitterApp()
		{
			await OpenAppOrUrl($"twitter:///user?screen_name=sample_studio_girls", OpenTwitterUrl);
		}

        public static int GetAvailableSpace()
        {
#if UNITY_ANDROID
            return DiskUtils.CheckAvailableSpace(true);
#else
			return -1;
#endif
		}

		public static void OpenTwitterUrl()
		{
			var dramaData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
			if (dramaData?.Sex == DefineCommon.DataCategorize.FEMALE)
			{
				Application.OpenURL("https://twitter.com/sample_studio_girls");
			}
			else
			{
				Application.OpenURL("https://twitter.com/sample_studio_romance");
			}
		}
		public static void OpenInstagramUrl()
		{
			var dramaData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
			if (dramaData?.Sex == DefineCommon.DataCategorize.FEMALE)
			{
				Application.OpenURL("https://www.instagram.com/sample_studio_girls/");
			}
			else
			{
				Application.OpenURL("https://www.instagram.com/sample_studio_love/");
			}
		}
        public static void OpenFacebookUrl()
        {
            var dramaData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
            if (dramaData?.Sex == DefineCommon.DataCategorize.FEMALE)
            {
                Application.OpenURL("https://www.facebook.com/sample_studio_girls/");
            }
            else
            {
                Application.OpenURL("https://www.facebook.com/sample_studio_company/");
            }
        }

        public static void OpenVkUrl()
		{
			var dramaData = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData;
			if (dramaData?.Sex == DefineCommon.DataCategorize.FEMALE)
			{
				Application.OpenURL("https://vk.com/public000000000");
			}
			else
			{
				Application.OpenURL("https://vk.com/public000000000");
			}
		}

		public static void OpenRecommendUrl()
		{
			var sex = SingletonMonoBehaviour<GameManager>.Instance.LoadedDramaData?.Sex;

			if (sex == DefineCommon.DataCategorize.FEMALE)
			{
				Application.OpenURL(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("APP_LIST_MALE_URL")
									+ $"&appname={GetPackageName()}&userid={SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.identifier}&lang={SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId}");
			}
			else
			{
				Application.OpenURL(SingletonMonoBehaviour<MasterDataManager>.Instance.I18N("APP_LIST_FEMALE_URL")
									+ $"&appname={GetPackageName()}&userid={SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.identifier}&lang={SingletonMonoBehaviour<UserDataManager>.Instance.UserStatus.LanguageId}");
			}
		}

		public static void OpenStoreUrl()
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + GetPackageName());
		}

		private static Rect GetSafeArea()
		{
			return Screen.safeArea;
		}

		private static bool IsNotSafeScreen()
		{
			var safeArea = GetSafeArea();
			return (safeArea.width != Screen.width || safeArea.height != Screen.height);
		}

		public static void ApplySafeArea(Transform obj)
		{
			if (obj == null)
			{
				return;
			}
			RectTransform r = obj.GetComponent<RectTransform>();
			if (r)
			{
				ApplySafeArea(r);
			}
		}
		public static void ApplySafeArea(RectTransform rect)
		{
			if (rect == null)
			{
				return;
			}
			if (IsNotSafeScreen())
			{
				var safeArea = GetSafeArea();
				rect.offsetMax = new Vector2(safeArea.x + safeArea.width - Screen.width, safeArea.y + safeArea.height - Screen.height);
				rect.offsetMin = new Vector2(safeArea.x, safeArea.y);
			}

		}

		public static string GetOrCreateUUID()
		{
			var uuid = PlayerPrefs.GetString("uuid", "");
			if (uuid == "")
			{
				uuid = Guid.NewGuid().ToString().Replace("-", "");
				PlayerPrefs.SetString("uuid", uuid);
				PlayerPrefs.Save();
			}
			return uuid;
		}

        public static string GetOrCreateGUID()
        {
			var guid = PlayerPrefs.GetString("guid", "");
			if(guid != "")
			{
				return guid;
			}
			guid = Guid.NewGuid().ToString().Replace("-", "");
			PlayerPrefs.SetString("guid", guid);
			PlayerPrefs.Save();
			return guid;
        }


        public static string GetAppType()
		{
			return "1";
		}

		/// <summary>
		/// パッケージ名を取得する
		/// </summary>
		/// <returns></returns>
		public static string GetPackageName()
		{
			return StandaloneConfigAsset.ApplicationIdentifier;
		}

		public static string GetOSType()
		{
			return "2";
		}

		public static string GetAppVersion()
		{
			using (var pInfo = GetPackageInfo())
			{
				return pInfo.Get<string>("versionName");
			}
		}

		public static string GetLocalCountryCode()
        {
			using (var dInfo = new AndroidJavaClass("com.genius.nativehelper.DeviceInfo"))
			{
				return dInfo.CallStatic<string>("getCountryCode");
			}
        }

		public static void SetReferrer(string referrer)
        {
			PlayerPrefs.SetString("referrer", referrer);
			PlayerPrefs.Save();
        }

		public static string GetReferrer()
        {
			var referrer = PlayerPrefs.GetString("referrer", "");
			if(referrer != "")
			{
				return referrer;
			}
			using (var cls = new AndroidJavaClass("com.genius.nativehelper.ReferrerReceiver"))
			{
				return cls.CallStatic<string>("getReferrer");
			}
		}

		public static string GetDeviceName()
		{
			using (var dInfo = new AndroidJavaClass("com.genius.nativehelper.DeviceInfo"))
			{
				return dInfo.CallStatic<string>("getDeviceName");
			}
		}

		public static string GetBuildNumber()
        {
			using (var pInfo = GetPackageInfo())
			{
				return (pInfo.Get<int>("versionCode")).ToString();
			}
		}

		private static AndroidJavaObject GetPackageInfo()
		{
			using (var uPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				using (var currentActivity = uPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					using (var context = currentActivity.Call<AndroidJavaObject>("getApplicationContext"))
					{
						using (var packageManager = context.Call<AndroidJavaObject>("getPackageManager"))
						{
							using (var javaClass = new AndroidJavaClass("android.content.pm.PackageManager"))
							{
								var packageName = context.Call<string>("getPackageName");
								var GET_ACTIVITIES = javaClass.GetStatic<int>("GET_ACTIVITIES");

								return packageManager.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_ACTIVITIES);
							}
						}
					}
				}
			}
		}

		private static AndroidJavaObject GetAppContext()
        {
			using (AndroidJavaClass uPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			{
				return uPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			}
        }

		public static void SetVolume(float volume)
        {
			using (AndroidJavaObject context = GetAppContext(), audioManager = context.Call<AndroidJavaObject>("getSystemService", "audio"))
			{
				audioManager.Call("setStreamVolume", 3, (int)volume, 0);
			}
		}

		public static float GetVolume()
        {
			int currentVolume;
			using (AndroidJavaObject context = GetAppContext(), audioManager = context.Call<AndroidJavaObject>("getSystemService", "audio"))
			{
				currentVolume = audioManager.Call<int>("getStreamVolume", 3);
			}
			return currentVolume;
		}

		public static float GetMaxVolume()
        {
			int maxVolume;
			using (AndroidJavaObject context = GetAppContext(), audioManager = context.Call<AndroidJavaObject>("getSystemService", "audio"))
			{
				maxVolume = audioManager.Call<int>("getStreamMaxVolume", 3);
			}
			return maxVolume;
		}
	}
}
