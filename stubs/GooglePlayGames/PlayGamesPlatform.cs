// Stand-in for Google Play Games (GooglePlayGames): once activated it is Social's platform; sign-in succeeds as the one
// local user whose id is UnityEngine.StandIn.UserId.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform s_instance;
        private readonly LocalUser m_user = new LocalUser();

        public static PlayGamesPlatform Instance
        {
            get { return s_instance ?? (s_instance = new PlayGamesPlatform()); }
        }

        /// <summary>
        /// The configuration is ignored here, while Play Games sets up its client from it.
        /// </summary>
        public static void InitializeInstance(BasicApi.PlayGamesClientConfiguration configuration)
        {
            s_instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser { get { return m_user; } }

        public void Authenticate(Action<bool> callback)
        {
            m_user.Authenticate(callback);
        }
    }
}
