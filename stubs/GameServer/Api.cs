// Stand-in for the game server's API: answers each msgpack API id from the data folder, keeping users' balances and saves in memory.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuavoTo.GameServer
{
    internal sealed class ApiError : Exception
    {
        public ApiError(string message) : base(message)
        {
        }
    }

    internal sealed class User
    {
        public string Password, Identifier, Email = "", LoginBonusDay = "", MiniGameDay = "";
        public int LanguageId, Point, Ticket, Ruby, MiniGameTries, AdBonus;
        public long FreeTicketAt, VideoBonusAt;
        public readonly Dictionary<string, Dictionary<string, object>> Saves = new Dictionary<string, Dictionary<string, object>>();
        public readonly Dictionary<int, string> Nicknames = new Dictionary<int, string>();
        public readonly HashSet<string> ChaptersDone = new HashSet<string>();
        public readonly Dictionary<int, int> Owned = new Dictionary<int, int>();
    }

    internal sealed class Api
    {
        const int RUBY = 2, TICKET = 3, POINT = 4;   // asset group ids (the game's ASSET, Defines.cs)

        public string DataFolder { get; private set; }
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        readonly string baseAddress;
        readonly JObject game;
        readonly List<JObject> dramas;
        readonly Dictionary<int, JObject> texts = new Dictionary<int, JObject>();
        readonly Dictionary<int, string> textVersions = new Dictionary<int, string>();
        readonly Dictionary<string, User> users = new Dictionary<string, User>();
        readonly Dictionary<string, Tuple<User, long>> tokens = new Dictionary<string, Tuple<User, long>>();
        readonly Random random = new Random();

        public Api(string dataFolder, string baseAddress)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            this.baseAddress = baseAddress;
            game = JObject.Parse(File.ReadAllText(Path.Combine(DataFolder, "game.json")));
            dramas = JArray.Parse(File.ReadAllText(Path.Combine(DataFolder, "dramas.json"))).Cast<JObject>().ToList();
            foreach (var lang in game["languages"])
            {
                var bytes = File.ReadAllBytes(Path.Combine(DataFolder, (string)lang["file"]));
                texts[(int)lang["id"]] = JObject.Parse(Encoding.UTF8.GetString(bytes));
                textVersions[(int)lang["id"]] = Md5(bytes).Substring(0, 8);
            }
            string root = Path.Combine(DataFolder, "files");
            foreach (var file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                Files[Path.GetRelativePath(root, file).Replace('\\', '/')] = File.ReadAllBytes(file);
            }
            foreach (var d in dramas)
            {
                foreach (var m in d["manifests"])
                {
                    string key = d["package_name"] + "/" + m["path"];
                    Files[key] = FillHashes((string)d["package_name"], Files[key]);
                }
            }
        }

        // The manifest in the data folder names each asset by path; its hash (the MD5 of the file, as served) is filled in here.
        byte[] FillHashes(string package, byte[] xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Encoding.UTF8.GetString(xml).TrimStart('\uFEFF'));
            foreach (XmlElement e in doc.GetElementsByTagName("*"))
            {
                string path = Field(e, "Path", null);
                if (path != null && Field(e, "Hash", null) != null && Files.TryGetValue(package + "/" + path, out var file))
                {
                    Field(e, "Hash", Md5(file));
                }
            }
            var ms = new MemoryStream();
            using (var w = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true }))
            {
                doc.Save(w);
            }
            return ms.ToArray();
        }

        // Reads (value null) or writes an attribute or child element of that name, any case.
        static string Field(XmlElement e, string name, string value)
        {
            foreach (XmlAttribute a in e.Attributes)
            {
                if (string.Equals(a.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    return value == null ? a.Value : (a.Value = value);
                }
            }
            foreach (XmlNode c in e.ChildNodes)
            {
                if (c is XmlElement ce && string.Equals(ce.Name, name, StringComparison.OrdinalIgnoreCase) && (!ce.HasChildNodes || (ce.ChildNodes.Count == 1 && ce.FirstChild is XmlText)))
                {
                    return value == null ? ce.InnerText : (ce.InnerText = value);
                }
            }
            return null;
        }

        public static string Md5(byte[] data)
        {
            return Convert.ToHexString(MD5.HashData(data)).ToLowerInvariant();
        }

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        static string Today => DateTime.UtcNow.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        int Rule(string key) => (int)game["rules"][key];

        public static string Str(Dictionary<string, object> p, string key)
        {
            return p.TryGetValue(key, out var v) && v != null ? Convert.ToString(v, CultureInfo.InvariantCulture) : null;
        }

        static int Int(Dictionary<string, object> p, string key)
        {
            return int.TryParse(Str(p, key), out int i) ? i : 0;
        }

        // JSON data to plain msgpack-able values (maps, lists, int, string, bool).
        static object Plain(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Object: return ((JObject)t).Properties().ToDictionary(x => x.Name, x => Plain(x.Value));
                case JTokenType.Array: return t.Select(Plain).ToList();
                case JTokenType.Integer: return (int)t;
                case JTokenType.Boolean: return (bool)t;
                case JTokenType.Float: return (double)t;
                case JTokenType.Null: return null;
                default: return (string)t;
            }
        }

        public Dictionary<string, object> Authorize(string username, string password)
        {
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return null;
            }
            if (!users.TryGetValue(username, out var user))
            {
                user = new User { Password = password, Identifier = (10000001 + users.Count).ToString() };
                Reset(user, true);
                users[username] = user;
            }
            else if (user.Password != password)
            {
                return null;
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = Tuple.Create(user, Now + Rule("token_seconds"));
            return new Dictionary<string, object>
            {
                { "is_init", user.LanguageId > 0 ? 1 : 0 }, { "token_type", "Bearer" }, { "expires_in", Rule("token_seconds") },
                { "access_token", token }, { "refresh_token", Guid.NewGuid().ToString("N") }, { "lang", Languages() },
            };
        }

        public User UserByToken(string token)
        {
            return tokens.TryGetValue(token, out var t) && t.Item2 > Now ? t.Item1 : null;
        }

        void Reset(User u, bool everything)
        {
            u.Point = Rule("start_point");
            u.Ticket = Rule("start_ticket");
            u.Ruby = Rule("start_ruby");
            u.FreeTicketAt = u.VideoBonusAt = 0;
            if (everything)
            {
                u.Saves.Clear();
                u.Nicknames.Clear();
                u.ChaptersDone.Clear();
                u.Owned.Clear();
                u.LoginBonusDay = u.MiniGameDay = "";
                u.AdBonus = 0;
            }
        }

        ref int Wallet(User u, int assetGroup)
        {
            switch (assetGroup)
            {
                case RUBY: return ref u.Ruby;
                case TICKET: return ref u.Ticket;
                case POINT: return ref u.Point;
            }
            throw new ApiError("unknown asset group " + assetGroup);
        }

        // A ticket comes back every ticket_refill_seconds while the user has fewer than ticket_max.
        public void Settle(User u)
        {
            if (u.Ticket >= Rule("ticket_max"))
            {
                u.FreeTicketAt = 0;
            }
            else if (u.FreeTicketAt == 0)
            {
                u.FreeTicketAt = Now + Rule("ticket_refill_seconds");
            }
            if (u.MiniGameDay != Today)
            {
                u.MiniGameDay = Today;
                u.MiniGameTries = 0;
            }
        }

        JObject Drama(Dictionary<string, object> p)
        {
            string package = Str(p, "package_name");
            int id = Int(p, "drama_id");
            var d = dramas.FirstOrDefault(x => package != null ? (string)x["package_name"] == package : (int)x["drama_id"] == id);
            if (d == null)
            {
                throw new ApiError("no drama " + (package ?? id.ToString()));
            }
            return d;
        }

        string FileUrl(string key) => baseAddress + "/files/" + string.Join("/", key.Split('/').Select(Uri.EscapeDataString));

        List<object> Manifests(JObject d, Func<JToken, bool> which)
        {
            return d["manifests"].Where(which).Select(m =>
            {
                string key = d["package_name"] + "/" + m["path"];
                return (object)new Dictionary<string, object>
                {
                    { "url", FileUrl(key) }, { "hash", Md5(Files[key]) }, { "version", (string)m["version"] },
                    { "key", (string)m["key"] }, { "serial", (int)m["serial"] }, { "drama_id", (int)d["drama_id"] },
                };
            }).ToList();
        }

        Dictionary<string, object> DramaMaster(JObject d)
        {
            var dmd = (Dictionary<string, object>)Plain(d);
            dmd.Remove("manifests");
            dmd.Remove("asset_key");
            dmd.Remove("local_products");
            dmd["manifest_list"] = Manifests(d, m => true);
            return dmd;
        }

        List<object> Languages()
        {
            return game["languages"].Select(l => (object)new Dictionary<string, object>
            {
                { "id", (int)l["id"] }, { "title", (string)l["title"] }, { "version", textVersions[(int)l["id"]] }, { "iso", (string)l["iso"] },
            }).ToList();
        }

        Dictionary<string, object> Status(User u)
        {
            Settle(u);
            return new Dictionary<string, object>
            {
                { "point", u.Point }, { "ticket", u.Ticket }, { "ruby", u.Ruby }, { "lang", u.LanguageId },
                { "free_ticket_time_stamp", (int)u.FreeTicketAt }, { "video_bonus_time_stamp", (int)u.VideoBonusAt },
                { "email", u.Email }, { "identifier", u.Identifier },
            };
        }

        Dictionary<string, object> Bonus(User u, string rule)
        {
            int ruby = (int)game["rules"][rule]["ruby"], ticket = (int)game["rules"][rule]["ticket"];
            u.Ruby += ruby;
            u.Ticket += ticket;
            return new Dictionary<string, object> { { "bonus", new Dictionary<string, object> { { "ticket", ticket }, { "ruby", ruby } } } };
        }

        Dictionary<string, object> Save(User u, Dictionary<string, object> p, int chapter, int command)
        {
            var d = Drama(p);
            int episode = Int(p, "episode_id"), slot = Int(p, "save_slot");
            string key = d["drama_id"] + "/" + episode + "/" + slot;
            if (!u.Saves.TryGetValue(key, out var s))
            {
                var ep = d["episode_list"].FirstOrDefault(e => (int)e["episode_id"] == episode);
                if (ep == null)
                {
                    throw new ApiError("no episode " + episode);
                }
                u.Saves[key] = s = new Dictionary<string, object>
                {
                    { "drama_id", (int)d["drama_id"] }, { "episode_id", episode }, { "story_id", (int)ep["story_id"] }, { "save_slot", slot },
                };
            }
            if (chapter > 0)
            {
                s["chapter_id"] = chapter;
                s["point"] = chapter - 1;
                s["command_id"] = command;
            }
            s["language_id"] = u.LanguageId;
            s["last_played_at"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            s["serial"] = (int)d["serial"];
            s["version"] = (string)d["version"];
            return s;
        }

        public object Call(User u, string id, Dictionary<string, object> p, NameValueCollection headers)
        {
            switch (id)
            {
                case "010001":
                    if (u.LoginBonusDay == Today)
                    {
                        return new Dictionary<string, object> { { "bonus", new Dictionary<string, object> { { "ticket", 0 }, { "ruby", 0 } } } };
                    }
                    u.LoginBonusDay = Today;
                    return Bonus(u, "login_bonus");
                case "010003":
                    return new Dictionary<string, object> { { "url", "https://play.google.com/store/apps/details?id=" + Str(p, "package_name") } };
                case "010004":
                    var ads = (List<object>)Plain(game["ads"]);
                    foreach (Dictionary<string, object> ad in ads)
                    {
                        ad["image"] = FileUrl((string)ad["image"]);
                    }
                    return new Dictionary<string, object> { { "dramas", ads } };
                case "010005":
                    return Plain(game["invite"]);
                case "010006":
                    var constants = (Dictionary<string, object>)Plain(game["constants"]);
                    return Str(p, "version") == (string)constants["constants_version"] ? new Dictionary<string, object>() : constants;
                case "010007":
                    return new Dictionary<string, object> { { "bonus", Now >= u.VideoBonusAt ? Rule("video_bonus") : 0 }, { "deeplink", "unityads" } };
                case "011001":
                case "011002":
                case "011003":
                case "011004":
                case "011005":
                case "011006":
                    string logged = JsonConvert.SerializeObject(p);
                    Console.WriteLine("  " + (logged.Length > 300 ? logged.Substring(0, 300) + "..." : logged));
                    return true;
                case "012001":
                    Reset(u, true);
                    return true;
                case "012002":
                    Reset(u, false);
                    return true;
                case "012003":
                    Wallet(u, Int(p, "asset_id")) += Int(p, "asset_num");
                    return true;
                case "012004":
                    return dramas.Select(d => (object)(string)d["package_name"]).ToList();
                case "013001":
                    Settle(u);
                    if (u.MiniGameTries >= Rule("minigame_tries"))
                    {
                        return new Dictionary<string, object> { { "point", 0 }, { "prize", -1 }, { "ad", 0 }, { "adnetwork", "" } };
                    }
                    u.MiniGameTries++;
                    int prize = random.Next(100) < Rule("minigame_win_percent") ? random.Next(1, 4) : 0;
                    int won = prize > 0 ? (int)game["rules"]["minigame_points"][prize - 1] : 0;
                    u.Point += won;
                    u.AdBonus = won * Rule("minigame_ad");
                    return new Dictionary<string, object> { { "point", won }, { "prize", prize }, { "ad", prize > 0 ? Rule("minigame_ad") : 0 }, { "adnetwork", "unityads" } };
                case "013002":
                    int extra = u.AdBonus;
                    u.Point += extra;
                    u.AdBonus = 0;
                    return new Dictionary<string, object> { { "point", extra } };
                case "013003":
                    Settle(u);
                    return new Dictionary<string, object> { { "game", "slot" }, { "badge", u.MiniGameTries < Rule("minigame_tries") } };
                case "020001":
                    return DramaMaster(Drama(p));
                case "020002":
                    var drama = Drama(p);
                    string package = (string)drama["package_name"];
                    var byHash = Files.Where(f => f.Key.StartsWith(package + "/")).GroupBy(f => Md5(f.Value)).ToDictionary(g => g.Key, g => g.First().Key);
                    var hashes = p.TryGetValue("hash_list", out var list) && list is object[] array ? array.Select(h => h?.ToString()) : new string[0];
                    return hashes.Where(h => h != null && byHash.ContainsKey(h)).Select(h => (object)new List<object>
                    {
                        FileUrl(byHash[h]), byHash[h].Substring(package.Length + 1), h, (string)drama["asset_key"], (Files[byHash[h]].Length + 1023) / 1024,
                    }).ToList();
                case "020004":
                    var banners = dramas.Select(d => (object)new Dictionary<string, object> { { "dr", (int)d["drama_id"] }, { "ep", 0 }, { "thumb", 4 } }).ToList();
                    return new Dictionary<string, object>
                    {
                        { "drama_group", new List<object>
                        {
                            new Dictionary<string, object> { { "name", "QUAVOTO_TITLE" }, { "type", 1 }, { "banner_list", banners } },
                            new Dictionary<string, object> { { "name", "QUAVOTO_TITLE" }, { "type", 2 }, { "banner_list", banners } },
                        } },
                        { "dmd_list", dramas.Select(d => (object)DramaMaster(d)).ToList() },
                    };
                case "020005":
                    string word = (Str(p, "keyword") ?? "").Trim();
                    var found = dramas.Where(d => ((string)d["title"] + " " + d["comment"] + " " + d["package_name"]).IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
                    return new List<object> { found.Select(d => (object)new Dictionary<string, object>
                    {
                        { "drama_id", (int)d["drama_id"] }, { "title", (string)d["title"] }, { "comment", (string)d["comment"] }, { "new_flg", 0 }, { "package_name", (string)d["package_name"] },
                    }).ToList() };
                case "020007":
                    var dr = Drama(p);
                    int serial = Int(p, "serial");
                    var archived = Manifests(dr, m => (int)m["serial"] == serial);
                    return archived.Count > 0 ? archived : Manifests(dr, m => (int)m["serial"] == dr["manifests"].Max(x => (int)x["serial"]));
                case "050001":
                    return Status(u);
                case "050004":
                    var saved = Save(u, p, Math.Max(1, Int(p, "chapter_id")), Int(p, "command_id"));
                    if (Int(p, "story_id") > 0)
                    {
                        saved["story_id"] = Int(p, "story_id");
                    }
                    if (Str(p, "data") != null)
                    {
                        saved["data"] = Str(p, "data");
                    }
                    return true;
                case "050005":
                    string prefix = Int(p, "drama_id") + "/" + (p.ContainsKey("episode_id") ? Int(p, "episode_id") + "/" : "");
                    return u.Saves.Where(s => s.Key.StartsWith(prefix)).Select(s => (object)s.Value).ToList();
                case "050006":
                    return u.Saves.Remove(Int(p, "drama_id") + "/" + Int(p, "episode_id") + "/" + Int(p, "save_slot"));
                case "050007":
                    int language = Int(p, "language_id");
                    if (!texts.ContainsKey(language))
                    {
                        throw new ApiError("no language " + language);
                    }
                    u.LanguageId = language;
                    return true;
                case "050008":
                    var opened = Save(u, p, 0, 0);
                    if (!opened.ContainsKey("chapter_id"))
                    {
                        Save(u, p, Math.Max(1, Int(p, "chapter_id")), 1);
                    }
                    else if (Int(p, "chapter_id") > (int)opened["chapter_id"])
                    {
                        // the next chapter opens for a ticket
                        if (u.Ticket < 1)
                        {
                            throw new ApiError("not enough tickets");
                        }
                        u.Ticket--;
                        Save(u, p, Int(p, "chapter_id"), 1);
                    }
                    return true;
                case "050009":
                    Save(u, p, Math.Max(1, Int(p, "chapter_id")), 0);
                    return true;
                case "050010":
                case "090001":
                    return true;
                case "050011":
                    Settle(u);
                    if (u.FreeTicketAt == 0 || Now < u.FreeTicketAt)
                    {
                        return false;
                    }
                    u.Ticket++;
                    u.FreeTicketAt = 0;
                    return true;
                case "050012":
                    string email = Str(p, "email") ?? "";
                    if (email.IndexOf('@') < 1 || email.LastIndexOf('.') < email.IndexOf('@'))
                    {
                        return new List<object> { false, "invalid email address" };
                    }
                    u.Email = email;
                    return new List<object> { true, "" };
                case "050014":
                    var dm = Drama(p);
                    return u.Nicknames.TryGetValue((int)dm["drama_id"], out var nick)
                        ? new List<object> { new Dictionary<string, object> { { "drama_id", (int)dm["drama_id"] }, { "nickname", nick }, { "version", (string)dm["version"] } } }
                        : new List<object>();
                case "050015":
                    u.Nicknames[(int)Drama(p)["drama_id"]] = Str(p, "nickname") ?? "";
                    return true;
                case "050016":
                    Save(u, p, Math.Max(1, Int(p, "chapter_id")), 1);
                    return true;
                case "050017":
                    if (!u.ChaptersDone.Add(Int(p, "drama_id") + "/" + Int(p, "episode_id") + "/" + Int(p, "chapter_id")))
                    {
                        return new Dictionary<string, object> { { "bonus", new Dictionary<string, object> { { "ticket", 0 }, { "ruby", 0 } } } };
                    }
                    return Bonus(u, "chapter_bonus");
                case "050018":
                    if (Now < u.VideoBonusAt)
                    {
                        return false;
                    }
                    u.Point += Rule("video_bonus");
                    u.VideoBonusAt = Now + Rule("video_bonus_seconds");
                    return true;
                case "060001":
                    return Plain(game["shop"]);
                case "060002":
                    return Plain(game["exchange"]);
                case "060003":
                    throw new ApiError("purchases without a validated receipt are not accepted");
                case "060004":
                    var product = game["exchange"].FirstOrDefault(x => (int)x["asset_id"] == Int(p, "asset_id") && (int)x["asset_num"] == Int(p, "asset_num")
                        && (int)x["ex_asset_group_id"] == Int(p, "exchange_asset_group_id") && (int)x["ex_asset_num"] == Int(p, "exchange_asset_num"));
                    if (product == null)
                    {
                        throw new ApiError("no such exchange product");
                    }
                    ref int cost = ref Wallet(u, (int)product["ex_asset_group_id"]);
                    if (cost < (int)product["ex_asset_num"])
                    {
                        throw new ApiError("not enough to exchange");
                    }
                    cost -= (int)product["ex_asset_num"];
                    Wallet(u, (int)product["asset_group_id"]) += (int)product["asset_num"];
                    return true;
                case "060005":
                case "060006":
                    throw new ApiError("receipt not validated (" + (Str(p, "localized_price") ?? "") + " " + (Str(p, "currency_code") ?? "") + ")");
                case "070001":
                    return Languages();
                case "070002":
                    int lang = Int(p, "language_id");
                    if (!texts.ContainsKey(lang))
                    {
                        throw new ApiError("no language " + lang);
                    }
                    return new Dictionary<string, object>
                    {
                        { "language_id", lang }, { "version", textVersions[lang] },
                        { "i18n", texts[lang].Properties().Select(x => (object)new List<object> { x.Name, (string)x.Value }).ToList() },
                    };
                case "080001":
                    int episodeId = Int(p, "episode_id"), typeId = Int(p, "type_id");
                    return dramas.Where(d => (int)d["drama_id"] == Int(p, "drama_id")).SelectMany(d => d["local_products"])
                        .Where(x => (episodeId == 0 || (int)x[4] == episodeId) && (typeId == 0 || (int)x[2] == typeId))
                        .Select(x => (object)((List<object>)Plain(x)).Append(u.Owned.TryGetValue((int)x[0], out int n) ? n : 0).ToList()).ToList();
                case "080002":
                    var item = dramas.Where(d => (int)d["drama_id"] == Int(p, "drama_id")).SelectMany(d => d["local_products"])
                        .FirstOrDefault(x => (string)x[1] == Str(p, "product_key") && (int)x[4] == Int(p, "episode_id"));
                    int count = Math.Max(1, Int(p, "product_num"));
                    if (item == null)
                    {
                        throw new ApiError("no such product");
                    }
                    if (u.Ruby < (int)item[6] * count || u.Ticket < (int)item[7] * count)
                    {
                        throw new ApiError("not enough rubies or tickets");
                    }
                    u.Ruby -= (int)item[6] * count;
                    u.Ticket -= (int)item[7] * count;
                    u.Owned[(int)item[0]] = (u.Owned.TryGetValue((int)item[0], out int had) ? had : 0) + count;
                    return true;
            }
            throw new ApiError("unknown api id " + id);
        }
    }
}
