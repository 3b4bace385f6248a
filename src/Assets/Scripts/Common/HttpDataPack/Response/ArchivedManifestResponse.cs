/*
 * Reads the "020007" manifest list from a reply and attaches each manifest to the DramaMasterData
 * that MasterDataManager holds for its drama_id. Manifests whose drama has no master data are
 * dropped. Nothing is cleared first, so unpacking the same reply twice appends each manifest
 * twice.
 */
using System;
using System.Collections.Generic;

using MsgPack;

namespace QuavoTo
{

    public class ArchivedManifestResponse : ApiResponse
    {

        public static void Unpack(MessagePackObject obj)
        {
            foreach (KeyValuePair<MessagePackObject, MessagePackObject> pair in obj.AsDictionary())
            {
                string key = pair.Key.AsString();
                MessagePackObject value = pair.Value;

                if (string.Equals("020007", key))
                {
                    // manifest list
                    IList<ManifestData> manifestList = ManifestData.Unpack(value);

                    foreach (ManifestData mData in manifestList)
                    {
                        DramaMasterData masterData = MasterDataManager.Instance.GetDramaMasterData(mData.drama_id);
                        if (masterData != null)
                        {
                            masterData.ManifestList.Add(mData);
                        }
                    }
                }
            }
        }
    }

}
