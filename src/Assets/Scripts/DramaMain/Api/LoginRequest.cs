/*
 * Builds the login batch as twelve entries in a fixed order, starting with "010001" carrying the
 * platform account ID and ending with "010007". Most entries carry only an "id". The others add a
 * value read at pack time from LoginManager, DeviceUtil or MasterDataManager, so the payload
 * reflects device and master-data state at the moment packed is read. The "060001" and "060002"
 * entries appear back to back, the same pair ShopProductRequest sends on its own.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
    public class LoginRequest : ApiRequest
    {
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // ログインリクエスト
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("010001"));
                dic.Add(new MessagePackObject("account_id"), new MessagePackObject(LoginManager.GetPlatformAccountId()));
                requestList.Add(new MessagePackObject(dic));

                // 全作品リクエスト取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("020001"));
                // The package name is fetched here and again for the "010005" entry, so both
                // entries carry the value DeviceUtil.GetPackageName returns at pack time.
                dic.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPackageName()));
                requestList.Add(new MessagePackObject(dic));

                // ドラマリスト取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("020004"));
                requestList.Add(new MessagePackObject(dic));

                // 置き換え済み処理情報取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("010004"));
                requestList.Add(new MessagePackObject(dic));

                // 定数データのバージョン
                string constantsVersion = SingletonMonoBehaviour<MasterDataManager>.Instance.GetStringConstant("constants_version", "");
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("010006"));
                dic.Add(new MessagePackObject("version"), new MessagePackObject(constantsVersion));
                requestList.Add(new MessagePackObject(dic));

                // ユーザーステータスリクエスト
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(dic));

                // ミニゲームステータスリクエスト
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("013003"));
                requestList.Add(new MessagePackObject(dic));

                // アプリタイプ設定
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("070001"));
                // GetAppType's result is packed as returned, without the ToString conversion most
                // IDs in these requests get.
                dic.Add(new MessagePackObject("app_type_id"), new MessagePackObject(DeviceUtil.GetAppType()));
                requestList.Add(new MessagePackObject(dic));

                // 商品情報を取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("060001"));
                requestList.Add(new MessagePackObject(dic));

                // 商品情報を取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("060002"));
                requestList.Add(new MessagePackObject(dic));

                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("010005"));
                dic.Add(new MessagePackObject("package_name"), new MessagePackObject(DeviceUtil.GetPackageName()));
                requestList.Add(new MessagePackObject(dic));

                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("010007"));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
