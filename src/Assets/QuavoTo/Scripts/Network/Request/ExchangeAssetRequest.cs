/*
 * Builds two maps in order. The first has id "060004" with all four integer properties converted
 * to strings, for example asset_num 2 becomes "2". The second is a bare map with id "050001", the
 * same trailing map used by the purchase and debug grant requests.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class ExchangeAssetRequest : ApiRequest
	{
		public int exchange_asset_group_id { get; set; }
		public int exchange_asset_num { get; set; }
		public int asset_id { get; set; }
		public int asset_num { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("060004"));
				param.Add (new MessagePackObject("exchange_asset_group_id"), new MessagePackObject(this.exchange_asset_group_id.ToString()));
				param.Add (new MessagePackObject("exchange_asset_num"), new MessagePackObject(this.exchange_asset_num.ToString()));
				param.Add (new MessagePackObject("asset_id"), new MessagePackObject(this.asset_id.ToString()));
				param.Add (new MessagePackObject("asset_num"), new MessagePackObject(this.asset_num.ToString()));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050001"));
				request.Add (new MessagePackObject(param));

				return request;
			}
		}
	}
}
