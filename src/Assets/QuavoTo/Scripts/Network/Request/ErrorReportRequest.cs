/*
 * Builds one map with id "011004" that carries the request and response texts as strings under the
 * keys request and response.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class ErrorReportRequest : ApiRequest
	{
		public string ApiRequest { get; set; }
		public string ApiResponse { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("011004"));
				param.Add (new MessagePackObject("request"), new MessagePackObject(this.ApiRequest));
				param.Add (new MessagePackObject("response"), new MessagePackObject(this.ApiResponse));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
