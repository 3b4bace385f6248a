/*
 * Signs the player in to the backend through OAuth and to a platform game service selected by
 * LoginType, reporting each result through callbacks. Awake initializes and activates Google Play
 * Games with a default configuration before any login method is used.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace QuavoTo
{
    public class LoginManager : SingletonMonoBehaviour<LoginManager>
    {
        public enum LoginType
        {
            NONE,
            GGPS,
            IOSGC,
        }

        private void Awake()
        {
            // Initialize googleplaygames.
            InitializePlayGames();
        }

        public void OauthLogin(Action cbSuccess)
        {
            // On failure, OauthLogin calls itself again with the same callback, so requests repeat
            // until one succeeds, and cbSuccess then runs once.
            SingletonMonoBehaviour<NetworkManager>.Instance.OauthRequest(() =>
            {
                if (cbSuccess != null)
                {
                    cbSuccess();
                }
            }, () => {
                OauthLogin(cbSuccess);
            });
            
        }

        public void PlatformLogin(LoginType loginType, Action CBSuccess, Action CBFailed)
        {
            // Both callbacks are invoked without null checks, so callers must pass a non-null
            // CBSuccess and CBFailed.
            Action<bool> CBLogin =
            delegate (bool success)
            {
                Debug.LogFormat("<color=orange>DoLogin for {0} Result:{1} </color>", loginType.ToString(), success);
                if (success) CBSuccess();
                else CBFailed();
            };

            if (loginType == LoginType.GGPS)
            {
                GooglePlayGames.PlayGamesPlatform.Instance.Authenticate(CBLogin);
            }
            else if (loginType == LoginType.IOSGC)
            {
                Social.localUser.Authenticate(CBLogin);
            }
            else if (loginType == LoginType.NONE)
            {
                // NONE needs no platform account, so success is reported immediately and
                // synchronously.
                CBLogin(true);
            }
        }

        /// <summary>
        /// IOSで、FB_ID連携経由のログインを行う際に使用する
        /// </summary>
        public static void FacebookLogin(Action<bool> CB)
        {
            FacebookManager.DoLogin(CB);
        }

        public static string GetPlatformAccountId()
        {
            // Returns the id of the active Social platform's local user, which is meaningful only
            // after that user has authenticated.
            return Social.localUser.id;
        }

        void InitializePlayGames()
        {
            // initialization of google play games.
            GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder configBuilder = new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder();
            GooglePlayGames.PlayGamesPlatform.InitializeInstance(configBuilder.Build());
            GooglePlayGames.PlayGamesPlatform.Activate();
        }
    }
}
