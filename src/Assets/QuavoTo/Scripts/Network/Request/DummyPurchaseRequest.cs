/*
 * Builds two maps in order: id "060003" with the product id as a string under the key
 * shop_product_id, then a bare map with id "050001".
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class DummyPurchaseRequest : ApiRequest
	{
		public int ShopProductId { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("060003"));
				param.Add (new MessagePackObject("shop_product_id"), new MessagePackObject(this.ShopProductId.ToString()));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050001"));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
