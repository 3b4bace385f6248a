/*
 * Holds a user's point, ticket, ruby and language counts, plus ticket and video bonus timestamps,
 * email and identifier, filled from a MessagePack map by Unpack. Write and Read form a versioned
 * binary pair that stores only the four counters. The timestamps, email and identifier are not
 * part of the binary form and keep their current values after Read.
 */
using System;
using System.IO;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// UserStatusData, UserPurchasedDataはサーバから送信されるユーザーの情報、所持品情報です。
    /// UserStatusDataはUserStatusManagerで保持しています。
    /// UserPurchasedDataはUserDataManagerで保持しています。
    /// </summary>
    public class UserStatusData
    {
        /// <summary>
        /// ユーザーが所持しているポイント
        /// </summary>
        public int Point;

        /// <summary>
        /// ユーザーが所持しているドラマチケットの数
        /// </summary>
        public int TicketNum;

        /// <summary>
        /// ユーザーが所持しているルビーの数
        /// </summary>
        public int Ruby;

        /// <summary>
        /// ユーザーが所持している言語ID
        /// PlayerPrefsから特に変更がなければ、取得して使用する
        /// </summary>
        public int LanguageId;

        /// <summary>
        /// Exposes the stored seconds as a TimeSpan; for example, 90 becomes 1 minute 30 seconds.
        /// </summary>
        internal TimeSpan nextTicketTimeStamp
        {
            get { return TimeSpan.FromSeconds(NextTicketTimeStamp); }
        }

        public int NextTicketTimeStamp;

        internal TimeSpan nextVideoBonusTimeStamp
        {
            get { return TimeSpan.FromSeconds(NextVideoBonusTimeStamp); }
        }

        public int NextVideoBonusTimeStamp;

        public string email;

        public string identifier;

        /// <summary>
        /// Read rejects any other value, so bumping this makes streams written with the old value
        /// unreadable.
        /// </summary>
        private const int Version = 1;

        /// <summary>
        /// MessagePackObjectからUserStatusDataに変更します。
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static UserStatusData Unpack(MessagePackObject obj)
        {
            // Keys are compared case-sensitively. Missing ones leave fields at 0 or null, and
            // unknown ones are skipped.
            var status = new UserStatusData();
            foreach (var d in obj.AsDictionary())
            {
                string key = d.Key.AsString();
                MessagePackObject value = d.Value;

                if (string.Equals("point", key))
                {
                    status.Point = value.AsInt32();
                }
                else if (string.Equals("ticket", key))
                {
                    status.TicketNum = value.AsInt32();
                }
                else if (string.Equals("ruby", key))
                {
                    status.Ruby = value.AsInt32();
                }
                else if (string.Equals("lang", key))
                {
                    status.LanguageId = value.AsInt32();
                }
                else if (string.Equals("free_ticket_time_stamp", key))
                {
                    // The free_ticket_time_stamp key maps to NextTicketTimeStamp, which is read as
                    // whole seconds by the TimeSpan property above.
                    status.NextTicketTimeStamp = value.AsInt32();
                }
                else if (string.Equals("video_bonus_time_stamp", key))
                {
                    status.NextVideoBonusTimeStamp = value.AsInt32();
                }
                else if (string.Equals("email", key))
                {
                    status.email = value.AsString();
                }
                else if (string.Equals("identifier", key))
                {
                    status.identifier = value.AsString();
                }
            }
            return status;
        }

        /// <summary>
        /// Writes the version first, then the counters in the order Read expects.
        /// </summary>
        internal void Write(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(Point);
            writer.Write(TicketNum);
            writer.Write(Ruby);
            writer.Write(LanguageId);
        }

        internal void Read(BinaryReader reader)
        {
            var ver = reader.ReadInt32();
            // A mismatch throws before any field is assigned, leaving the previous values intact.
            if (ver != Version) { throw new Exception("unkown version"); }
            Point = reader.ReadInt32();
            TicketNum = reader.ReadInt32();
            Ruby = reader.ReadInt32();
            LanguageId = reader.ReadInt32();
        }
    }
}
