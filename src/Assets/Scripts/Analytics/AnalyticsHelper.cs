using System;
using System.Collections.Generic;
using System.IO;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// The device's queue of analytics events, kept by UserDataManager (Analytics) at usr/analytics.
    /// Each event is one JSON object: {"type": kind, "at": unix seconds, "data": the record's fields}.
    /// </summary>
    [Serializable]
    public class AnalyticsData
    {
        /// <summary>
        /// Format version. Read rejects any other value, so change it with the layout.
        /// </summary>
        const int V = 1;

        // False once the server has said analytics are not wanted (X-analytics: 0).
        public bool Active = true;

        public List<string> Events = new List<string>();

        /// <summary>
        /// Layout: int version, bool Active, int count, then each event as a length-prefixed
        /// string.
        /// </summary>
        public void Write(BinaryWriter writer)
        {
            writer.Write(V);
            writer.Write(Active);
            writer.Write(Events.Count);
            foreach (var e in Events)
            {
                writer.Write(e);
            }
        }

        public void Read(BinaryReader reader)
        {
            if (reader.ReadInt32() != V)
            {
                throw new InvalidDataException("unknown analytics data version");
            }
            Active = reader.ReadBoolean();
            var count = reader.ReadInt32();
            Events = new List<string>(count);
            for (var i = 0; i < count; i++)
            {
                Events.Add(reader.ReadString());
            }
        }
    }

    /// <summary>
    /// Queues analytics events and hands them to ApiManager, which sends them with the next API call
    /// ({"id": "011002", "json": PickData()}) while analytics are active:
    /// IsPickable -> SyncStart -> PickData -> (response) Unpack -> SyncEnd. Events pushed meanwhile stay queued;
    /// a failed call keeps the picked ones for the next try.
    /// </summary>
    public static class AnalyticsHelper
    {
        // More events than this are not kept (the oldest go first).
        public const int MAX_EVENTS = 500;

        /// <summary>
        /// How many events at the head of the queue the current call carries. PushData lowers it
        /// when it drops the oldest event, so it still covers the same events.
        /// </summary>
        static int s_picked;

        static UserDataManager Manager
        {
            get { return SingletonMonoBehaviour<UserDataManager>.Instance; }
        }

        public static bool IsPickable()
        {
            var manager = Manager;
            return manager != null && manager.Analytics.Active && !manager.IsAnalyticsSyncing && manager.Analytics.Events.Count > 0;
        }

        public static void SyncStart()
        {
            Manager.IsAnalyticsSyncing = true;
        }

        public static void SyncEnd()
        {
            // Also reached after a failed call; the events stay queued and are picked again next
            // time.
            s_picked = 0;
            Manager.IsAnalyticsSyncing = false;
        }

        // The queued events as one JSON array.
        public static string PickData()
        {
            var events = Manager.Analytics.Events;
            s_picked = events.Count;
            // Each event is already a JSON object, so joining them gives a valid array: two events
            // -> "[{...},{...}]".
            return "[" + string.Join(",", events) + "]";
        }

        // The call carrying the picked events succeeded: they leave the queue.
        public static void Unpack(MessagePackObject response)
        {
            var manager = Manager;
            var events = manager.Analytics.Events;
            // Only the picked head is removed, so events pushed during the call stay. Min covers a
            // queue that shrank meanwhile.
            events.RemoveRange(0, Math.Min(s_picked, events.Count));
            s_picked = 0;
            manager.SaveAnalyticsData();
        }

        // The server does not want analytics: stop collecting and drop the queue.
        public static void Deactivate()
        {
            var manager = Manager;
            if (manager == null)
            {
                return;
            }
            manager.Analytics.Active = false;
            manager.Analytics.Events.Clear();
            manager.SaveAnalyticsData();
        }

        public static bool ValidateSize(AnalyticsData data)
        {
            // Exactly MAX_EVENTS still passes.
            return data != null && data.Events != null && data.Events.Count <= MAX_EVENTS;
        }

        // Queues an event (nothing while analytics are off); save: write the queue to the device at once.
        public static void PushData(AnalyticsRecord record, bool save = true)
        {
            var manager = Manager;
            if (manager == null || !manager.Analytics.Active)
            {
                return;
            }
            var events = manager.Analytics.Events;
            // With a full queue the oldest event is dropped first. E.g. 500 queued and all picked:
            // one push leaves 499 picked plus the new one.
            if (events.Count >= MAX_EVENTS)
            {
                events.RemoveAt(0);
                s_picked = Math.Max(0, s_picked - 1);
            }
            events.Add(record.ToEventJson());
            if (save)
            {
                manager.SaveAnalyticsData();
            }
        }
    }
}
