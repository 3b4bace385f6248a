/*
 * Builds a single map with id "020007" plus drama_id and serial, both converted to strings.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class ArchivedManifestRequest : ApiRequest
	{
		public int drama_id { get; set; }
		public int serial { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("020007"));
				// Integers go over as decimal strings, for example drama_id 12 becomes "12".
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.drama_id.ToString()));
				param.Add (new MessagePackObject("serial"), new MessagePackObject(this.serial.ToString()));
				request.Add (new MessagePackObject(param));
				return request;
			}
		}
	}
}
