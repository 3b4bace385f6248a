/*
 * Builds one map with id "090001" holding key, token and the registration flag.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class EventSubscribeRequest : ApiRequest
	{
		public string key { get; set; }
		public string token { get; set; }
		public bool remoteRegist { get; set; }
		
		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("090001"));
				param.Add (new MessagePackObject("key"), new MessagePackObject(this.key));
				param.Add (new MessagePackObject("token"), new MessagePackObject(this.token));
				// The flag is packed as a MessagePack boolean under the key regist, while key and
				// token stay strings.
				param.Add (new MessagePackObject("regist"), new MessagePackObject(this.remoteRegist));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
