// Stand-in for the Facebook SDK (Facebook.Unity): initialising succeeds; log-in succeeds as the one local user
// (UnityEngine.StandIn.UserId) with the permissions asked for; sharing posts nothing and answers a post id; log-out
// logs out. Callbacks come on the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        string RawResult { get; }
    }

    public interface IShareResult : IResult
    {
        string PostId { get; }
    }

    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }

    public class AccessToken
    {
        internal AccessToken(string userId, IEnumerable<string> permissions)
        {
            UserId = userId;
            Permissions = permissions.ToList();
            TokenString = "standin-" + Guid.NewGuid().ToString("N");
        }

        public static AccessToken CurrentAccessToken { get; internal set; }

        public string UserId { get; private set; }
        public IEnumerable<string> Permissions { get; private set; }
        public string TokenString { get; private set; }
    }

    public static class FB
    {
        private static int s_posts;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        /// <summary>
        /// onHideUnity and authResponse go unused here, whereas the SDK calls onHideUnity when its
        /// dialogs cover or uncover the app.
        /// </summary>
        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            StandIn.Later(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null)
                {
                    onInitComplete();
                }
            });
        }

        /// <summary>
        /// Empty here, whereas the SDK logs an app-activation event.
        /// </summary>
        public static void ActivateApp()
        {
        }

        /// <summary>
        /// Nothing checks that Init has run, while the SDK needs FB.Init first; no dialog appears,
        /// so Error and Cancelled stay unset.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            StandIn.Later(() =>
            {
                AccessToken.CurrentAccessToken = new AccessToken(StandIn.UserId, permissions ?? new string[0]);
                if (callback != null)
                {
                    callback(new Result { AccessToken = AccessToken.CurrentAccessToken, RawResult = "{\"user_id\":\"" + StandIn.UserId + "\"}" });
                }
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            string postId = StandIn.UserId + "_" + (++s_posts);
            Debug.Log("FB: shared " + contentURL + " as post " + postId);
            StandIn.Later(() =>
            {
                if (callback != null)
                {
                    callback(new Result { PostId = postId, RawResult = "{\"postId\":\"" + postId + "\"}" });
                }
            });
        }

        private class Result : IShareResult, ILoginResult
        {
            public string Error { get; set; }
            public bool Cancelled { get; set; }
            public string RawResult { get; set; }
            public string PostId { get; set; }
            public AccessToken AccessToken { get; set; }
        }
    }
}
