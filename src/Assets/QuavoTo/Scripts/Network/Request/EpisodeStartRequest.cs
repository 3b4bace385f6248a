/*
 * Builds five maps in a fixed order, each keyed by its own id.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class EpisodeStartRequest : ApiRequest
	{
		public int DramaId { get; set; }
		public int EpisodeId { get; set; }
		public int ChapterId { get; set; }
		public int SaveSlot { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				// The first map, "050008", carries all four properties as strings. Next comes a
				// bare "050001". Then "080001" gets drama_id and an episode_id that is always "0",
				// whatever EpisodeId holds. The list ends with "050005" and "050014", which carry
				// only drama_id. For example, with DramaId 7 and EpisodeId 3, the first map has
				// episode_id "3" and the third has "0".
				var request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050008"));
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.DramaId.ToString()));
				param.Add (new MessagePackObject("episode_id"), new MessagePackObject(this.EpisodeId.ToString()));
				param.Add (new MessagePackObject("chapter_id"), new MessagePackObject(this.ChapterId.ToString()));
				param.Add (new MessagePackObject("save_slot"), new MessagePackObject(this.SaveSlot.ToString()));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050001"));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("080001"));
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.DramaId.ToString()));
				param.Add (new MessagePackObject("episode_id"), new MessagePackObject("0"));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050005"));
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.DramaId.ToString()));
				request.Add (new MessagePackObject(param));

				param = new MessagePackObjectDictionary ();
				param.Add (new MessagePackObject("id"), new MessagePackObject("050014"));
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(this.DramaId.ToString()));
				request.Add (new MessagePackObject(param));

				return request;
			}
		}
	}
}
