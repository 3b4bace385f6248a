/*
 * Holds every drama master entry keyed by DramaId and writes or reads them as a versioned binary
 * block. The block is version 0, then a count, then one buffer per entry. Read adds to DramaList,
 * and a stream whose version is above 0 is left unread.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using MsgPack;

namespace QuavoTo {
#pragma warning disable 0162
  [System.Serializable]
  public class DramaMaster {
    private const int V = 0;

    Dictionary<int, DramaMasterData> dramaList { get; set; }
    public Dictionary<int, DramaMasterData> DramaList {
      get { return dramaList ?? (dramaList = new Dictionary<int, DramaMasterData>()); }
      set { dramaList = value; }
    }

    internal void Write(BinaryWriter writer) {
      writer.Write(DramaMaster.V);
      writer.Write(DramaList.Count);
      foreach (var item in DramaList) {
        writer.WriteBuffer(item.Value.Write);
      }
    }

    internal void Read(BinaryReader reader) {
      int version = reader.ReadInt32();
      if (version > 0) {
        return;
      }

      // Uses Dictionary.Add, so two entries with the same DramaId throw instead of overwriting
      // each other.
      int count = reader.ReadInt32();
      for (int c = 0; c < count; c++) {
        DramaMasterData drama = new DramaMasterData();
        reader.ReadBuffer(drama.Read);
        DramaList.Add(drama.DramaId, drama);
      }
    }
  }
#pragma warning restore 0162
}
