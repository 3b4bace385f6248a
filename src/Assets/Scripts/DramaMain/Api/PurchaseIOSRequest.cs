/*
 * Packs a "060005" entry holding the receipt, ISO currency code and localized price of a Unity IAP
 * Product, then a bare "050001" entry. product must be set before packed is read. The two entries
 * differ from PurchaseAndroidRequest's only in that first id.
 */
using System.Collections.Generic;
using MsgPack;
using UnityEngine.Purchasing;

namespace QuavoTo
{
    public class PurchaseIOSRequest : ApiRequest
    {
        // 購入情報
        public Product product { get; set; }
        public override IList<MessagePackObject> packed
        {
            get
            {
                List<MessagePackObject> requestList = new List<MessagePackObject>();

                // IOSでの課金
                MessagePackObjectDictionary dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("060005"));
                dic.Add(new MessagePackObject("receipt"), new MessagePackObject(product.receipt));
                dic.Add(new MessagePackObject("currency_code"), new MessagePackObject(product.metadata.isoCurrencyCode));
                // The price string follows the current culture, so the same 1.99 can become "1.99"
                // or "1,99" depending on the device's culture settings.
                dic.Add(new MessagePackObject("localized_price"), new MessagePackObject(product.metadata.localizedPrice.ToString()));
                requestList.Add(new MessagePackObject(dic));

                // ユーザーステータス取得
                dic = new MessagePackObjectDictionary();
                dic.Add(new MessagePackObject("id"), new MessagePackObject("050001"));
                requestList.Add(new MessagePackObject(dic));

                return requestList;
            }
        }
    }
}
