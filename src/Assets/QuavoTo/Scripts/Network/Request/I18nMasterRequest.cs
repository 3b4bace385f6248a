/*
 * Builds one map with id "070002" and the language id as a string, for example 3 becomes "3".
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class I18nMasterRequest : ApiRequest
	{
		public int LanguageId { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("070002"));
				param.Add (new MessagePackObject("language_id"), new MessagePackObject(this.LanguageId.ToString()));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
