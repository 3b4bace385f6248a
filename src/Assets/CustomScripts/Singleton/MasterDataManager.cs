/*
 * Holds master data in memory on a singleton: constants, dramas and their episodes, top-screen
 * drama groups, languages, local products and per-language translation tables, and answers lookups
 * against them. Server responses arrive as MessagePack objects through the Response* methods,
 * which replace or merge into these collections. Constants and translation tables are also
 * mirrored to files under the temporary cache path, so they can be reloaded at startup or checked
 * before a download. The language list must hold an entry for a language before LoadLocalI18n
 * runs, because its version check reads that entry. Text lookups return the key itself when no
 * translation is loaded.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using MiniJSON;
using MsgPack;
using QuavoTo;

namespace QuavoTo
{
    public class MasterDataManager : SingletonMonoBehaviour<MasterDataManager>
    {
        const string MASTER_DATA_DIRECTORY = "ms";
        const string MASTER_LANGUAGE_DIRECTORY = "lang";
        const string CONSTANTS_DATA_KEY = "constants";

        /// <summary>
        /// Builds the cache path for one language's translation table by using the numeric language
        /// id as the file name; for example, id 3 gives a file named "3" in the language directory.
        /// Unlike ConstantsPath, it does not create the directory.
        /// </summary>
        public static string ToI18nMasterPath(int languageId)
        {
            return FileUtil.CombinePath(FileIOManager.TemporaryCachePath, MASTER_DATA_DIRECTORY, MASTER_LANGUAGE_DIRECTORY, languageId.ToString());
        }

        /// <summary>
        /// Each read makes sure the parent directory exists, so ResponseConstantList can write the
        /// file without creating folders first.
        /// </summary>
        public static string ConstantsPath
        {
            get
            {
                var path = FileUtil.CombinePath(FileIOManager.TemporaryCachePath, MASTER_DATA_DIRECTORY, CONSTANTS_DATA_KEY);
                string dir = Path.GetDirectoryName(path);
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return path;
            }
        }


        /// <summary>
        /// 定数マスタデータ
        /// </summary>
        Dictionary<string, string> constantList { get; set; }
        /// <summary>
        /// Like the other collection properties here, the getter creates an empty collection on
        /// first read, so callers never get null; assigning null only causes a fresh empty
        /// collection on the next read.
        /// </summary>
        public Dictionary<string, string> ConstantList { get { return constantList ?? (constantList = new Dictionary<string, string>()); } set { constantList = value; } }
        
        List<DramaGroupData> topDramaList { get; set; }
        /// <summary>
        /// Rebuilt as a whole by ResponseDramaList and reordered in place by PutTopToQuavoTo.
        /// </summary>
        public List<DramaGroupData> TopDramaList { get { return topDramaList ?? (topDramaList = new List<DramaGroupData>()); } set { topDramaList = value; } }

        public DramaResourceResponse DramaResourceResponseData { get; set; }
        public ShopProductResponse ShopProductResponseData { get; set; }
        public DramaSearchResponse DramaSearchResponseData { get; set; }

        /// <summary>
        /// ローカルアイテムマスタデータ
        /// </summary>
        IDictionary<int, LocalProductMasterData> localProducts { get; set; }
        /// <summary>
        /// GetLocalProduct scans the values by episode and key and does not use this dictionary's
        /// int key.
        /// </summary>
        public IDictionary<int, LocalProductMasterData> LocalProducts { get { return localProducts ?? (localProducts = new Dictionary<int, LocalProductMasterData>()); } set { localProducts = value; } }

        /// <summary>
        /// エピソードマスタデータ
        /// </summary>
        IDictionary<int, EpisodeMasterData> episodeList { get; set; }
        /// <summary>
        /// Private and filled only through SetEpisodeMasterData, which also runs for every episode
        /// embedded in a drama.
        /// </summary>
        IDictionary<int, EpisodeMasterData> EpisodeList { get { return episodeList ?? (episodeList = new Dictionary<int, EpisodeMasterData>()); } set { episodeList = value; } }

        /// <summary>
        /// ドラママスタデータ
        /// </summary>
        IDictionary<int, DramaMasterData> dramaList { get; set; }
        /// <summary>
        /// Keyed by DramaId; entries are merged in and never cleared here.
        /// </summary>
        IDictionary<int, DramaMasterData> DramaList { get { return dramaList ?? (dramaList = new Dictionary<int, DramaMasterData>()); } set { dramaList = value; } }

        List<LanguageMasterData> languageList { get; set; }
        public List<LanguageMasterData> LanguageList { get { return languageList ?? (languageList = new List<LanguageMasterData>()); } set { languageList = value; } }

        Dictionary<int, I18nMaster> i18nList { get; set; }
        /// <summary>
        /// Maps language id to its translation table, filled either from a server response
        /// (ResponseI18NList) or from the cache file (LoadI18nMaster).
        /// </summary>
        public Dictionary<int, I18nMaster> I18nList { get { return i18nList ?? (i18nList = new Dictionary<int, I18nMaster>()); } set { i18nList = value; } }

        /// <summary>
        /// Resolved on every read by a linear scan for the user's language id; null when no listed
        /// language has that id.
        /// </summary>
        public LanguageMasterData CurrentLanguage
        {
            get { return GetLanguageMasterData(UserDataManager.Instance.UserStatus.LanguageId); }
        }


        /// <summary>
        /// Destroy(this) removes only this duplicate component, not its GameObject. The surviving
        /// instance loads cached constants here, so constant lookups work before any server
        /// response arrives.
        /// </summary>
        public void Awake()
        {
            if (this != SingletonMonoBehaviour<MasterDataManager>.Instance)
            {
                Destroy(this);
                return;
            }
            ShopProductResponseData = null;
            DramaSearchResponseData = null;

            LoadConstants();
        }


        /// <summary>
        /// Resolution order: the user's current language if it is listed; otherwise, only when the
        /// user's language id is 0, the device language mapped to one of seven ISO codes; otherwise
        /// the first listed language, or null for an empty list. For example, with id 0 and a
        /// French device, "fr" is looked up, and if no entry has iso "fr" the first entry is
        /// returned.
        /// </summary>
        public LanguageMasterData GetDefaultLanguage()
        {
            if(CurrentLanguage != null)
            {
                return CurrentLanguage;
            }

            string isoName = "";
            if( UserDataManager.Instance.UserStatus.LanguageId == 0 )
            {
                switch( UnityEngine.Application.systemLanguage )
                {
                    case SystemLanguage.English: isoName = "en";break;
                    case SystemLanguage.French: isoName = "fr";break;
                    case SystemLanguage.German: isoName = "de";break;
                    case SystemLanguage.Japanese: isoName = "ja";break;
                    case SystemLanguage.Portuguese: isoName = "pt";break;
                    case SystemLanguage.Spanish: isoName = "es";break;
                    case SystemLanguage.Russian: isoName = "ru";break;
                    default: break;
                }
            }

            LanguageMasterData data = null;
            // An unmapped device language, or a non-zero id missing from the list, leaves isoName
            // empty, so this normally misses and the fallback below is used.
            if( LanguageList.Exists( ( l => l.isoName == isoName ) ) )
            {
                data = LanguageList.Where( ( l => l.isoName == isoName ) ).FirstOrDefault();
            }

            if( data == null )
            {
                return LanguageList.FirstOrDefault();
            }
            return data;
        }

        public LocalProductMasterData GetLocalProduct(int episodeId, string key)
        {
            // A linear scan that needs both the episode id and an exact, case-sensitive key to
            // match; returns null when nothing matches.
            return LocalProducts.Values.Where((product) => product.EpisodeId == episodeId && string.Equals(key, product.Key)).FirstOrDefault();
        }

        public bool IsPurchasedProduct(int episodeId, string key)
        {
            LocalProductMasterData localProduct = GetLocalProduct(episodeId, key);
            // Counts as purchased only when the product is defined and the user's stored count for
            // it is above zero.
            return localProduct != null && UserDataManager.Instance.GetLocalProductNum(localProduct) > 0;
        }

        public void SetEpisodeMasterData(EpisodeMasterData emd)
        {
            // Overwrites any earlier record with the same episode id.
            EpisodeList[emd.EpisodeId] = emd;
        }

        public EpisodeMasterData GetEpisodeMasterData(int episodeId)
        {
            if (EpisodeList.ContainsKey(episodeId))
            {
                return EpisodeList[episodeId];
            }
            return null;
        }

        public void SetDramaMasterData(DramaMasterData dmd)
        {
            // Storing the drama also registers each of its embedded episodes, so
            // GetEpisodeMasterData finds them without a separate load; an episode id seen again
            // replaces the earlier record.
            DramaList[dmd.DramaId] = dmd;
            foreach (var episode in dmd.EpisodeList)
            {
                SetEpisodeMasterData(episode);
            }
        }

        public DramaMasterData GetDramaMasterData(string packageName)
        {
            // Exact ordinal match on package name; if several dramas share it, the first in
            // dictionary enumeration order is returned.
            return DramaList.Values.FirstOrDefault(item => string.Equals(item.PackageName, packageName));
        }

        public DramaMasterData GetDramaMasterData(int dramaId)
        {
            if (DramaList.ContainsKey(dramaId))
            {
                return DramaList[dramaId];
            }
            return null;
        }

        public bool LoadLocalI18n(int languageId)
        {
            // Returns true only when the cache file reads successfully and its version equals the
            // listed language's version. False covers a missing file, an unreadable file and a
            // stale version. A stale table that read successfully stays registered in I18nList.
            if (LoadI18nMaster(languageId))
            {
                I18nMaster master = GetI18nMaster(languageId);
                if (string.Equals(GetLanguageMasterData(languageId).Version, master.Version))
                {
                    return true;
                }
            }
            return false;
        }

        LanguageMasterData GetLanguageMasterData(int languageId)
        {
            // A linear scan by id; null when the language is not listed.
            foreach (var language in LanguageList)
            {
                if (language.LanguageId == languageId)
                {
                    return language;
                }
            }
            return null;
        }

        /******
         * ドラマリスト
         ******/
        public void PutTopToQuavoTo(int dramaId)
        {
            // Moves the drama's banner to the front of every group named QUAVOTO_TITLE, or inserts
            // a new front banner for it with episode 0 and thumbnail type 4 when the group has
            // none. Other groups are left untouched.
            foreach (var group in TopDramaList)
            {
                if (string.Equals(group.Name, "QUAVOTO_TITLE"))
                {
                    // Every banner needs a drama_id entry, since the dictionary indexer throws for
                    // a missing key.
                    var index = group.BannerList.FindIndex((x) => { return x["drama_id"] == dramaId; });
                    if (index >= 0)
                    {
                        // Removing before inserting keeps the other banners in order: with [A, B,
                        // C] and C selected, the result is [C, A, B].
                        Dictionary<string, int> banner = group.BannerList[index];
                        group.BannerList.RemoveAt(index);
                        group.BannerList.Insert(0, banner);
                    }
                    else
                    {
                        Dictionary<string, int> banner = new Dictionary<string, int>();
                        banner["drama_id"] = dramaId;
                        banner["episode_id"] = 0;
                        banner["thumbnail_type_id"] = 4;   //ドラマTOP
                        group.BannerList.Insert(0, banner);
                    }
                }
            }
        }

        /// <summary>
        /// The top list is cleared first and rebuilt from the drama_group array, while dmd_list
        /// entries are merged into the drama and episode dictionaries without clearing them, so
        /// dramas from earlier responses remain. All other keys are ignored.
        /// </summary>
        public void ResponseDramaList(MessagePackObject obj)
        {
            // drama top
            SingletonMonoBehaviour<MasterDataManager>.Instance.TopDramaList.Clear();
            foreach (var item in obj.AsDictionary())
            {
                var name = item.Key.AsString();
                MessagePackObject val = item.Value;
                if (string.Equals("drama_group", name))
                {
                    foreach (var groupData in val.AsList())
                    {
                        var dramaGroup = DramaGroupData.Unpack(groupData);
                        SingletonMonoBehaviour<MasterDataManager>.Instance.TopDramaList.Add(dramaGroup);
                    }
                }
                else if (string.Equals("dmd_list", name))
                {
                    foreach (var dramaData in val.AsList())
                    {
                        var dramaMasterData = DramaMasterData.Unpack(dramaData);
                        SingletonMonoBehaviour<MasterDataManager>.Instance.SetDramaMasterData(dramaMasterData);
                    }
                }
            }
        }


        /******
          * 共通パラメータリスト
          ******/
        public void LoadConstants()
        {
            // Skipped in editor mode. Each JSON value is cast to string, so the file must contain
            // only string values; ResponseConstantList satisfies this because it serialises a
            // string-to-string dictionary. When the file exists, the loaded list replaces the
            // current one completely.
            if (!EditorInteractManager.IsInEditorMode())
            {
                if (FileIOManager.Instance.Exists(ConstantsPath))
                {
                    var constants = (Dictionary<string, object>)Json.Deserialize(System.IO.File.ReadAllText(ConstantsPath));
                    constantList = new Dictionary<string, string>();
                    foreach (var row in constants)
                    {
                        var value = (string)row.Value;
                        constantList.Add(row.Key, value);
                    }
                }
            }
        }

        public void ResponseConstantList(MessagePackObject value)
        {
            // A non-dictionary or empty response leaves the previous constants untouched.
            // Otherwise the list is replaced, and each value must be a MessagePack string for
            // AsString to succeed.
            if (value.IsDictionary && value.AsDictionary().Count() > 0)
            {
                ConstantList.Clear();
                foreach (var item in value.AsDictionary())
                {
                    var key = item.Key.AsString();
                    ConstantList.Add(key, item.Value.AsString());
                }

                string json = Json.Serialize(ConstantList);
                // MVPの時は定数リストはJsonで持つ
                if (ConstantList.ContainsKey("constants_version") && !EditorInteractManager.IsInEditorMode())
                {
                    System.IO.File.WriteAllText(ConstantsPath, json);
                }
            }
        }

        /// <summary>
        /// Returns def for a missing key or unparsable text; for example, "12" gives 12, while
        /// "1.5" gives def because int.TryParse with default styles rejects a decimal point.
        /// </summary>
        public int GetIntConstant(string key, int def = 0)
        {
            if( ConstantList.ContainsKey( key ) )
            {
                string data = ConstantList[key];
                int ret = def;
                return int.TryParse( data, out ret ) ? ret : def;
            }
            return def;
        }

        public double GetDoubleConstant(string key, double def = 0)
        {
            if( ConstantList.ContainsKey( key ) )
            {
                string data = ConstantList[key];
                double ret = def;
                // Invariant culture with float and thousands styles means "1,234.5" parses as
                // 1234.5 whatever the device locale is.
                return double.TryParse( data, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out ret ) ? ret : def;
            }
            return def;
        }

        public string GetStringConstant(string key, string def = "")
        {
            if( ConstantList.ContainsKey( key ) )
            {
                // A stored empty string is returned as is; def applies only when the key is
                // absent.
                return ConstantList[key];
            }
            return def;
        }

        public void ResponseLanguageList(MessagePackObject value)
        {
            // Replaces the whole list; unpacking of each element is done by
            // LanguageMasterData.Unpack.
            LanguageList.Clear();
            foreach (var langValue in value.AsList())
            {
                var language = LanguageMasterData.Unpack(langValue);
                LanguageList.Add(language);
            }
        }

        public void ResponseLanguageList(List<object> langList)
        {
            // Clearing through the property also guarantees that the backing field exists before
            // this.languageList.Add below. Each element must be a dictionary with id, title,
            // version and iso entries; id goes through ToString, so numeric and string ids both
            // parse.
            LanguageList.Clear();

            foreach (Dictionary<string, object> langValue in langList)
            {
                LanguageMasterData language = new LanguageMasterData();
                language.LanguageId = int.Parse(langValue["id"].ToString());
                language.Title = (string)langValue["title"];
                language.Version = (string)langValue["version"];
                language.isoName = (string)langValue["iso"];
                this.languageList.Add(language);
            }
        }

        public void ResponseI18NList(MessagePackObject value)
        {
            // A table is built only when language_id, version and i18n are all present; otherwise
            // nothing changes.
            MessagePackObjectDictionary dic = value.AsDictionary();

            if (dic.ContainsKey("language_id"))
            {
                var languageId = dic["language_id"].AsInt32();

                if (dic.ContainsKey("version"))
                {
                    var version = dic["version"].AsString();

                    I18nMaster master = new I18nMaster() { Version = version, LanguageId = languageId };

                    if (dic.ContainsKey("i18n"))
                    {
                        MessagePackObject i18nPack = dic["i18n"];

                        foreach (var i18nValue in i18nPack.AsList())
                        {
                            var i18nData = I18nMasterData.Unpack(i18nValue);
                            // If the array repeats a key, the later entry wins.
                            master.I18nDict[i18nData.I18nKey] = i18nData;
                        }

                        // The cache is written before registering, so a later LoadLocalI18n can
                        // find the same version on disk.
                        SaveI18nMaster(master);
                        I18nList[languageId] = master;
                    }
                }
            }
        }

        I18nMaster GetI18nMaster(int languageId)
        {
            // Null when the language's table has not been loaded from either source.
            if (I18nList.ContainsKey(languageId))
            {
                return I18nList[languageId];
            }
            return null;
        }

        public bool LoadI18nMaster(int languageId)
        {
            var path = ToI18nMasterPath(languageId);
            I18nMaster master = new I18nMaster();
            // The table is registered only after a successful read, replacing any in-memory table
            // for that language regardless of version.
            if(FileIOManager.Instance.Exists(path))
            {
                if (FileIOManager.Instance.ReadBinary(path, master.Read))
                {
                    I18nList[languageId] = master;
                    return true;
                }
            }
            
            return false;
        }

        void SaveI18nMaster(I18nMaster master)
        {
            // Writes to the same path that LoadI18nMaster reads, with I18nMaster.Write producing
            // the bytes that I18nMaster.Read parses.
            FileIOManager.Instance.WriteBinary(MasterDataManager.ToI18nMasterPath(master.LanguageId), master.Write);
        }

        public bool ExistI18NKey(string key)
        {
            // True only when user status exists and the loaded table for the user's language
            // contains the key.
            if(UserDataManager.Instance.UserStatus != null)
            {
                int languageId = UserDataManager.Instance.UserStatus.LanguageId;
                if (I18nList.ContainsKey(languageId) && I18nList[languageId].I18nDict.ContainsKey(key))
                {
                    return true;
                }
            }
            return false;
        }

        public string I18N(string key)
        {
            // Without user status there is no language to look in, so the key itself is returned.
            if(UserDataManager.Instance.UserStatus != null)
            {
                int languageId = UserDataManager.Instance.UserStatus.LanguageId;
                return I18N(key, languageId);
            }
            return key;
        }

        public string I18N(string key, int languageId)
        {
            // The key itself doubles as the fallback text, so a missing translation shows the raw
            // key instead of failing.
            if (I18nList.ContainsKey(languageId))
            {
                var master = I18nList[languageId];
                if (master.I18nDict.ContainsKey(key))
                {
                    var data = master.I18nDict[key];
                    return data.I18nValue;
                }
            }
            return key;
        }
    }
}
