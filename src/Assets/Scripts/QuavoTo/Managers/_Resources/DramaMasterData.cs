/*
 * Describes one drama from the master data: its metadata, episodes and manifests, filled from a
 * MessagePack map by Unpack. Helpers choose the prologue episode, find the manifest for a serial
 * and look up an episode's story. The binary Write and Read carry only the version number, and
 * Read rejects any version other than 1.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using MsgPack;

namespace QuavoTo {
#pragma warning disable 0162
  [System.Serializable]
  public class DramaMasterData {
    const int V = 1;

    public int DramaId { get; set; }
    public string Version { get; set; }
    public int Serial { get; set; }
    public string title { get; set; }
    public string PackageName { get; set; }
    public string comment { get; set; }
    public string description { get; set; }
    public int DramaTypeId { get; set; }
    public int Sex { get; set; }
    public List<EpisodeMasterData> EpisodeList { get; set; }

    /// <summary>
    /// With more than one episode, returns the first episode whose EpisodeTypeId is 2. With one
    /// episode, returns that episode whatever its type. Returns 0 when nothing matches or the list
    /// is empty.
    /// </summary>
    public int PrologueEpisodeId {
      get {
        EpisodeMasterData episode;
        if (EpisodeList.Count > 1) {
          episode = EpisodeList
            .Where(e => e.EpisodeTypeId == 2)
            .FirstOrDefault();
        }

        else {
          episode = EpisodeList.FirstOrDefault();
        }

        if (episode == null) {
          return 0;
        }
        return episode.EpisodeId;
      }
    }

    public List<ManifestData> ManifestList { get; set; }

    /// <summary>
    /// Returns the manifest whose serial matches exactly. A serial above every known serial falls
    /// back to the highest one. For example, with serials 1, 2 and 3, asking for 5 returns serial
    /// 3, while asking for 0 returns null. ManifestList must be non-empty, because Max throws on an
    /// empty sequence.
    /// </summary>
    public ManifestData GetManifestData (int serial){
      ManifestData md = ManifestList
        .Where (data => data.serial == serial)
        .FirstOrDefault ();
      int highestSerialNum = ManifestList.Max (data => data.serial);
      if (md == null && serial > highestSerialNum) {
        return ManifestList
          .Where (data => data.serial == highestSerialNum)
          .FirstOrDefault ();

      }
      return md;
    }

    /// <summary>
    /// Returns the StoryId of the first episode with a matching ID, or 0 when none matches.
    /// </summary>
    public int GetStoryId(int episodeId) {
      foreach (var episode in EpisodeList) {
        if (episode.EpisodeId == episodeId) {
          return episode.StoryId;
        }
      }
      return 0;
    }

    /// <summary>
    /// Matches known keys and ignores any others; note that the wire key "desc" fills description.
    /// EpisodeList and ManifestList stay null unless their keys are present.
    /// </summary>
    public static DramaMasterData Unpack(MessagePackObject obj) {
      DramaMasterData drama = new DramaMasterData();

      foreach (KeyValuePair<MessagePackObject, MessagePackObject> _kvp in obj.AsDictionary()) {
        var _key = _kvp.Key.AsString();
        var _val = _kvp.Value;

        if (string.Equals("drama_id", _key)) {
          drama.DramaId = _val.AsInt32();
        } else if (string.Equals("version", _key)) {
          drama.Version = _val.AsString();
        } else if (string.Equals("serial", _key)) {
          drama.Serial = _val.AsInt32();
        } else if (string.Equals("title", _key)) {
          drama.title = _val.AsString();
        } else if (string.Equals("package_name", _key)) {
          drama.PackageName = _val.AsString();
        } else if (string.Equals("comment", _key)) {
          drama.comment = _val.AsString();
        } else if (string.Equals("desc", _key)) {
          drama.description = _val.AsString();
        } else if (string.Equals("drama_type_id", _key)) {
          drama.DramaTypeId = _val.AsInt32();
        } else if (string.Equals("sex", _key)) {
          drama.Sex = _val.AsInt32();
        } else if (string.Equals("episode_list", _key)) {
          drama.EpisodeList = new List<EpisodeMasterData>();

          foreach (var item in _val.AsList()){
            var _episodeMasterData = EpisodeMasterData.Unpack(item);
            drama.EpisodeList.Add(_episodeMasterData);
          }
        } else if (string.Equals("manifest_list", _key)) {
          drama.ManifestList = ManifestData.Unpack(_val);
        }

      }

      return drama;
    }

    internal void Write(BinaryWriter writer) {
      writer.Write(V);
    }

    internal void Read(BinaryReader reader) {
      int version = reader.ReadInt32();
      if (version != V) {
        throw new System.Exception("unkown version");
      }
    }
  }
#pragma warning restore 0162
}
