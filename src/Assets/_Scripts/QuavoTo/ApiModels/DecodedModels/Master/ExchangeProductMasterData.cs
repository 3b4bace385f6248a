/*
 * Builds one ExchangeProductMasterData from a MessagePack map. The map supplies an asset id, its
 * group and count, a second group and count from the ex_ keys, and a title and description. Each
 * entry is matched by exact key name and copied into its property. Unknown keys are skipped, and
 * absent ones leave 0 or null.
 */
using System;
using MsgPack;

#pragma warning disable 1591
namespace QuavoTo {
    public class ExchangeProductMasterData {
        public int AssetId { get; set; }
        public int AssetGroupId { get; set; }
        public int AssetNum { get; set; }
        /// <summary>
        /// Comes from the wire key "ex_asset_group_id"; ExchangeAssetNum likewise comes from
        /// "ex_asset_num".
        /// </summary>
        public int ExchangeAssetGroupId { get; set; }
        public int ExchangeAssetNum { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// Filled from the wire key "desc".
        /// </summary>
        public string Description { get; set; }

        public static ExchangeProductMasterData Unpack(MessagePackObject obj) {
            var model = new ExchangeProductMasterData();
            foreach (var pair in obj.AsDictionary()) {
                var key = pair.Key.AsString();
                var value = pair.Value;
                if (string.Equals("asset_id", key)) {
                    model.AssetId = value.AsInt32();
                }
                else if (string.Equals("asset_group_id", key)) {
                    model.AssetGroupId = value.AsInt32();
                }
                else if (string.Equals("asset_num", key)) {
                    model.AssetNum = value.AsInt32();
                }
                else if (string.Equals("ex_asset_group_id", key)) {
                    model.ExchangeAssetGroupId = value.AsInt32();
                }
                else if (string.Equals("ex_asset_num", key)) {
                    model.ExchangeAssetNum = value.AsInt32();
                }
                else if (string.Equals("title", key)) {
                    model.Title = value.AsString();
                }
                else if (string.Equals("desc", key)) {
                    model.Description = value.AsString();
                }
            }
            return model;
        }
    }
}
#pragma warning restore 1591
