/*
 * Unpacks one downloadable resource entry from a positional MessagePack array rather than a map.
 * The order is url, path, hash, encryption key, then size in kilobytes, which differs from the
 * order of the properties. The array needs at least five items.
 */
using System.IO;

using UnityEngine;
using MsgPack;

namespace QuavoTo {
  public class DramaResourceMasterData {
    public string Url { get; set; }
    public string Path { get; set; }
    public string Hash { get; set; }
    public int Kb { get; set; }
    public string EncryptionKey { get; set; }

    public static DramaResourceMasterData Unpack(MessagePackObject obj) {
      DramaResourceMasterData res = new DramaResourceMasterData();
      var items = obj.AsList();
      int index = 0;
        
      res.Url = items[index++].AsString();
      res.Path = items[index++].AsString();
      res.Hash = items[index++].AsString();
      res.EncryptionKey = items[index++].AsString();
      res.Kb = items[index++].AsInt32();

      return res;
    }
  }
}
