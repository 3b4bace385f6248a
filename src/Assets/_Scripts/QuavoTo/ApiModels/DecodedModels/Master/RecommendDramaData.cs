/*
 * Builds a RecommendDramaData from a MessagePack map that holds a title and a nested drama record.
 */
using System;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class RecommendDramaData {
        public string Title { get; set; }
        public int DramaId { get; set; }

        public static RecommendDramaData Unpack(MessagePackObject obj) {
            var model = new RecommendDramaData();
            foreach (var pair in obj.AsDictionary()) {
                var key = pair.Key.AsString();
                var value = pair.Value;
                if (string.Equals("title", key)) {
                    model.Title = value.AsString();
                }
                else if (string.Equals("dmd", key)) {
                    // Unpacking has a side effect here: the nested record is handed to the
                    // MasterDataManager singleton, so that manager must exist before this runs.
                    // Only the record's DramaId is kept in this object.
                    var dramaMasterData = DramaMasterData.Unpack(value);
                    SingletonMonoBehaviour<MasterDataManager>.Instance.SetDramaMasterData(dramaMasterData);
                    model.DramaId = dramaMasterData.DramaId;
                }
            }
            return model;
        }
    }
}
#pragma warning restore 1591
