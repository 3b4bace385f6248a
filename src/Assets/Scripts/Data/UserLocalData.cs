/*
 * Keeps local player settings and flags, such as volumes, dialog box alpha, auto dialog speed,
 * language code, review state and the last played drama and episode, as one serializable object.
 * It converts that object to and from JSON text with LitJson. ToJson registers exporters, then
 * maps the object; FromJson registers a float importer, then builds a new instance. Neither method
 * throws: a failure comes back as false, with an empty string or null in the out parameter.
 */
using System;
using LitJson;
using UnityEngine;

namespace QuavoTo
{
    [Serializable]
    public class UserLocalData
    {
        [SerializeField] double lastLoginAt; // アプリを起動時にPlayerPrefから読み込まれる
        public double LastLoginAt
        {
            get { return(lastLoginAt); }
            set { lastLoginAt = value; }
        }
        [SerializeField] double lastPopupReviewAt; // アプリ起動中のみ使用
        public double LastPopupReviewAt
        {
            get { return(lastPopupReviewAt); }
            set { lastPopupReviewAt = value; }
        }
        [SerializeField] bool isReviewed; // アプリを起動時にPlayerPrefから読み込まれる
        public bool IsReviewed
        {
            get { return(isReviewed); }
            set { isReviewed = value; }
        }
        [SerializeField] bool isPlayed; // アプリを起動時にPlayerPrefから読み込まれる
        public bool IsPlayed
        {
            get { return(isPlayed); }
            set { isPlayed = value; }
        }
        [SerializeField] string defaultName; // アプリを起動時にPlayerPrefから読み込まれる
        public string DefaultName
        {
            get { return(defaultName); }
            set { defaultName = value; }
        }
        [SerializeField] bool isChoiced;
        public bool IsChoiced
        {
            get { return(isChoiced); }
            set { isChoiced = value; }
        }
        /// <summary>
        /// リリース及び起動時にfalseに書き換えます。白画面防止などのために使用します。
        /// NOTE: 呼び出したのにfalseの場合はアプリ再起動
        /// </summary>
        [SerializeField] bool inGameFlg;
        public bool InGame
        {
            get { return(inGameFlg); }
            set { inGameFlg = value; }
        }

        /// <summary>
        /// The volume defaults of 1.0f come from the field initializers, which the constructor
        /// leaves alone, so a new instance starts at full volume.
        /// </summary>
        [SerializeField] float mainVolume = 1.0f;
        public float MainVolume
        {
            get { return(mainVolume); }
            set { mainVolume = value; }
        }

        [SerializeField] float bgmVolume = 1.0f;
        public float BGMVolume
        {
            get { return(bgmVolume); }
            set { bgmVolume = value; }
        }

        [SerializeField] float voiceVolume = 1.0f;
        public float VoiceVolume
        {
            get { return(voiceVolume); }
            set { voiceVolume = value; }
        }

        [SerializeField] float sfxVolume = 1.0f;
        public float SFXVolume
        {
            get { return(sfxVolume); }
            set { sfxVolume = value; }
        }

        /// <summary>
        /// Defaults to 0.7f; in ToJson the exporter widens it to the double 0.699999988079071.
        /// </summary>
        [SerializeField] float dialogBoxAlpha = 0.7f;
        public float DialogBoxAlpha
        {
            get { return dialogBoxAlpha; }
            set { dialogBoxAlpha = value; }
        }

        [SerializeField] float autoDialogSpeed = 0.5f;
        public float AutoDialogSpeed
        {
            get{ return autoDialogSpeed; }
            set{ autoDialogSpeed = value; }
        }
        /// <summary>
        /// 前回プレイした言語コードです。起動するたびに、PlayerPrefに書き込んでおきます。
        /// 起動ごとに、前回プレイした言語がデバイス言語と異なる場合は、ゲーム内容を最初か再ロードする
        /// </summary>
        [SerializeField] string langCode;
        public string LangCode
        {
            get { return(langCode); }
            set { langCode = value; }
        }

        [SerializeField] bool langCodeFirstSelection;
        public bool LangCodeFirstSelection
        {
            get { return(langCodeFirstSelection); }
            set { langCodeFirstSelection = value; }
        }

        [SerializeField] int lastPlayedEpisodeId;
        public int LastPlayedEpisodeId
        {
            get { return (lastPlayedEpisodeId); }
            set { lastPlayedEpisodeId = value; }
        }

        [SerializeField] int lastPlayedDramaId;
        public int LastPlayedDramaId
        {
            get { return (lastPlayedDramaId); }
            set { lastPlayedDramaId = value; }
        }

        /// <summary>
        /// LitJson's ToObject needs this parameterless constructor. It resets the in-game flag, the
        /// last played ids, the review popup time and the default name, while the volumes and other
        /// settings keep their field initializers.
        /// </summary>
        public UserLocalData()
        {
            inGameFlg = false;
            lastPlayedDramaId = 0;
            LastPlayedEpisodeId = 0;
            lastPopupReviewAt = 0;
            defaultName = "";
        }

        public bool ToJson(out string json)
        {
            try
            {
                // Registrations on JsonMapper are static, so these exporters apply to every later
                // LitJson serialization in the process, not only to this class.
                JsonMapper.RegisterExporter((float obj, JsonWriter writer) =>
                {
                    writer.Write(Convert.ToDouble(obj));
                });
                JsonMapper.RegisterExporter((decimal obj, JsonWriter writer) =>
                {
                    writer.Write(Convert.ToString(obj));
                });
                // JsonMapper maps public properties and fields, so the keys are property names
                // such as MainVolume rather than the private backing fields.
                json = JsonMapper.ToJson(this);
                return (true);
            }
            catch(Exception)
            {
                // Any exception is swallowed here, so callers must check the return value.
                json = "";
                return (false);
            }
        }

        public static bool FromJson(string json, out UserLocalData uld)
        {
            try
            {
                // LitJson reads JSON numbers that have a fraction as double, and this importer
                // converts them so they can be assigned to float properties like BGMVolume; it is
                // registered globally, like the exporters.
                JsonMapper.RegisterImporter((double input) => Convert.ToSingle(input));
                JsonMapper.RegisterImporter((double input) => Convert.ToSingle(input));
                // Keys absent from the JSON leave the values set by the constructor and field
                // initializers.
                uld = JsonMapper.ToObject<UserLocalData>(json);
                return (true);
            }
            catch(Exception)
            {
                // On failure uld is null, so check the return value before using it.
                uld = null;
                return (false);
            }
        }
    }
}
