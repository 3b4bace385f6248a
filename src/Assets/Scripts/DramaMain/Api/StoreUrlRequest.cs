/*
 * Packs a single "011003"-free store entry: one "010003" entry holding the package name that
 * DeviceUtil.GetPackageName returns when packed is read. No properties are involved, so that call
 * is the only source of variation.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    /// <summary>
    /// 作品ストアURL取得リクエスト
    /// </summary>
    public class StoreUrlRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                IList<MessagePackObject> requestList = new List<MessagePackObject>();
                MessagePackObjectDictionary storeUrlDic = new MessagePackObjectDictionary();
                storeUrlDic.Add(new MessagePackObject("id"), new MessagePackObject("010003"));
                storeUrlDic.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPackageName()));
                requestList.Add(new MessagePackObject(storeUrlDic));
                return requestList;
            }
        }
    }
}
