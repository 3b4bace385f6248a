using Facebook.Unity;
using System.Collections.Generic;
using UnityEngine;

namespace QuavoTo
{
    /// <summary>
    /// FacebookのSDK管理クラス
    /// </summary>
    public class FacebookManager
    {
        /// <summary>
        /// Empty when the SDK is not initialized or no user is logged in.
        /// </summary>
        public static string clientID { get {
                if (FB.IsInitialized && FB.IsLoggedIn)
                {
                    return AccessToken.CurrentAccessToken.UserId;
                }

                return "";
            }
        }

        /// <summary>
        /// ログアウト
        /// </summary>
        public void LogOut()
        {
            FB.LogOut();
        }

        /// <summary>
        /// SDKの初期化
        /// </summary>
        /// <param name="onResult">結果を返してほしい時に使用。成功でtrue、失敗でfalse</param>
        public static void Init(System.Action<bool> onResult)
        {
            // onResult is invoked exactly once on every path and must not be null. ActivateApp is
            // signalled whether or not this call initialized the SDK.
            if (!FB.IsInitialized)
            {
                // Init FB SDK
                FB.Init(() => {
                    // Checked again inside the callback because initialization can complete
                    // without succeeding.
                    if (FB.IsInitialized)
                    {
                        FB.ActivateApp();
                        onResult(true);
                    }
                    else
                    {
                        onResult(false);
                        Debug.Log("Failed to Initialize the Facebook SDK");
                    }
                }, null);
            }
            else
            {
                // Already initialized, signal an app activation App Event
                FB.ActivateApp();
                onResult(true);
            }
        }

        /// <summary>
        /// 投稿
        /// </summary>
        /// <param name="OnFinish">終了後の処理</param>
        public void Share(System.Action<bool> OnFinish = null)
        {
            FB.ShareLink(
                new System.Uri("https://developers.facebook.com/"),
                "",
                "",
                null,
                result =>
                {
                    // Cancellation counts as failure. A share with or without a PostId counts as
                    // success. OnFinish may be null.
                    if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
                    {
                        Debug.Log("ShareLink Error: " + result.Error);
                        if (OnFinish != null)
                        {
                            OnFinish(false);
                        }
                    }
                    else if (!string.IsNullOrEmpty(result.PostId))
                    {
                        // Print post identifier of the shared content
                        Debug.Log(result.PostId);
                        if (OnFinish != null)
                        {
                            OnFinish(true);
                        }
                    }
                    else
                    {
                        // Share succeeded without postID
                        Debug.Log("ShareLink success!");
                        if (OnFinish != null)
                        {
                            OnFinish(true);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// ログイン
        /// </summary>
        /// <param name="onResult">結果を返してほしい時に使用。成功でtrue、失敗でfalse</param>
        public static void DoLogin(System.Action<bool> onResult)
        {
            // Requests public_profile and email. If the SDK is not yet initialized it is
            // initialized first, and an init failure reports false without attempting login.
            System.Action login = () => FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email" }, result =>
            {
                AuthCallback(result, onResult);
            });
            if (!FB.IsInitialized)
            {
                Init((success) =>
                {
                    if (success)
                    {
                        login();
                    }
                    else
                    {
                        onResult(false);
                    }
                });
            }
            else
            {
                login();
            }
        }

        /// <summary>
        /// 投稿(終了後に必要な処理を記述)
        /// </summary>
        private static void ShareCallback(IShareResult result)
        {
            if (result.Cancelled || !string.IsNullOrEmpty(result.Error))
            {
                Debug.Log("ShareLink Error: " + result.Error);
            }
            else if (!string.IsNullOrEmpty(result.PostId))
            {
                // Print post identifier of the shared content
                Debug.Log(result.PostId);
            }
            else
            {
                // Share succeeded without postID
                Debug.Log("ShareLink success!");
            }
        }

        /// <summary>
        /// ログイン失敗/成功処理
        /// </summary>
        private static void AuthCallback(ILoginResult result, System.Action<bool> success)
        {
            // Success is judged by FB.IsLoggedIn, not by the result, so any failure, including an
            // error, is logged as a cancellation.
            if (FB.IsLoggedIn)
            {
                // AccessToken class will have session details
                var aToken = AccessToken.CurrentAccessToken;
                // Print current access token's User ID
                Debug.Log("FB.User.ID: " + aToken.UserId);
                // Print current access token's granted permissions
                foreach (string perm in aToken.Permissions)
                {
                    Debug.Log(perm);
                }
                success(true);
            }
            else
            {
                Debug.Log("User cancelled login");
                success(false);
            }
        }
    }
}
