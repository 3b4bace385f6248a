/*
 * Builds one map with id "070001" and the app type from DeviceUtil, the same value the token
 * request sends as app_type_id.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class LanguageListRequest : ApiRequest
	{
		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("070001"));
				param.Add (new MessagePackObject("app_type_id"), new MessagePackObject(DeviceUtil.GetAppType()));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
