/*
 * Builds two maps in order. The first has id "020006" with drama_id and favorite_flg as strings,
 * for example flag 1 becomes "1". The second is a bare map with id "050003" and no other fields.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class DramaFavoriteRequest : ApiRequest
	{
		public int drama_id { get; set; }
		public int favorite_flg { get; set; }
		
		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();

				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("020006"));
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.drama_id.ToString()));
				param.Add (new MessagePackObject("favorite_flg"), new MessagePackObject(this.favorite_flg.ToString()));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050003"));
				request.Add (new MessagePackObject(param));

				return request;
			}
		}
	}
}
