/*
 * Builds one map with id "020005" and the search keyword.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class DramaSearchRequest : ApiRequest
	{
		public string keyword { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("020005"));
				// ToString on a null keyword throws, so keyword must be set before packed is read.
				param.Add (new MessagePackObject("keyword"), new MessagePackObject(this.keyword.ToString()));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
