// Stand-in for Unity's UnityEngine.Social and UnityEngine.SocialPlatforms (the parts the game calls): the active
// platform's local user signs in as the one local user whose id is UnityEngine.StandIn.UserId.
using System;

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
    }

    public interface ILocalUser : IUserProfile
    {
        void Authenticate(Action<bool> callback);
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
    }

    // The signed-in user of a platform here: sign-in always succeeds (on the next frame); the id is "" until then.
    public class LocalUser : ILocalUser
    {
        public bool authenticated { get; private set; }
        public string id { get { return authenticated ? StandIn.UserId : ""; } }
        public string userName { get { return authenticated ? StandIn.UserId : ""; } }

        public void Authenticate(Action<bool> callback)
        {
            StandIn.Later(() =>
            {
                authenticated = true;
                if (callback != null)
                {
                    callback(true);
                }
            });
        }
    }

    // Unity's default platform.
    public class Local : ISocialPlatform
    {
        private readonly LocalUser m_user = new LocalUser();

        public ILocalUser localUser { get { return m_user; } }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static SocialPlatforms.ISocialPlatform s_active;

        public static SocialPlatforms.ISocialPlatform Active
        {
            get { return s_active ?? (s_active = new SocialPlatforms.Local()); }
            set { s_active = value; }
        }

        public static SocialPlatforms.ILocalUser localUser { get { return Active.localUser; } }
    }
}
