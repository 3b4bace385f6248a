/*
 * Pairs an achievement ID with its unlocked flag; both are set by the constructor and can be
 * changed afterwards.
 */
namespace QuavoTo
{
    public class UserSteamAchievementData
    {
        public string ID { get; set; }
        public bool Unlocked { get; set; }
        public UserSteamAchievementData(string _ID, bool _Unlocked)
        {
            ID = _ID;
            Unlocked = _Unlocked;
        }
    }
}
