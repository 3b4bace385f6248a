using System.Globalization;

namespace QuavoTo
{
    /// <summary>
    /// An analytics event; its public fields are the event's data.
    /// </summary>
    public abstract class AnalyticsRecord
    {
        readonly string m_type;

        protected AnalyticsRecord(string type)
        {
            m_type = type;
        }

        internal string ToEventJson()
        {
            return "{\"type\":" + JsonHelper.ToJson(m_type)
                + ",\"at\":" + ((long)TimeUtil.SecondsSinceEpoch).ToString(CultureInfo.InvariantCulture)
                + ",\"data\":" + JsonHelper.ToJson(this) + "}";
        }
    }

    // The player's rating in the review prompt.
    public class ReviewAnalyticsData : AnalyticsRecord
    {
        public int star;

        public ReviewAnalyticsData() : base("review") { }
    }

    // A tap on a drama or episode banner: drama, episode, thumbnail type, group title, position in the group.
    public class UserClickBehavior : AnalyticsRecord
    {
        public int did;
        public int eid;
        public int thtype;
        public string group;
        public int order;

        public UserClickBehavior() : base("click_behavior") { }
    }

    // How long a chapter's asset download took.
    public class AssetDownloadAnalyticsData : AnalyticsRecord
    {
        public int drama_id;
        public int episode_id;
        public int chapter_id;
        public int asset_num;
        public float ms;

        public AssetDownloadAnalyticsData() : base("asset_download") { }
    }

    // A named metric from the game or a script ("click" + what, "ad" + "package;disp|jump;at", script metrics(name, value)).
    public class MetricsAnalyticsData : AnalyticsRecord
    {
        public string name;
        public string value;

        public MetricsAnalyticsData() : base("metrics") { }

        public static void PushData(string name, string value)
        {
            AnalyticsHelper.PushData(new MetricsAnalyticsData { name = name, value = value });
        }
    }
}
