/*
 * Builds one map with id "020002" that holds the hashes as a nested MessagePack array.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class DramaResourceRequest : ApiRequest
	{
		public List<string> hash_list { get; set; }
		public int drama_id { get; set; }
		public string package_name { get; set; }

		public override IList<MessagePackObject> packed {
			get {
				IList<MessagePackObject> request = new List<MessagePackObject> ();
				var param = new MessagePackObjectDictionary ();
				IList<MessagePackObject> pack_hash_list = new List<MessagePackObject>();
				// hash_list must not be null, because the foreach would throw. An empty list packs
				// as an empty array.
				foreach(var h in hash_list){
					pack_hash_list.Add (new MessagePackObject(h));
				}

				param.Add (new MessagePackObject("id"), new MessagePackObject("020002"));
				param.Add (new MessagePackObject("hash_list"), new MessagePackObject(pack_hash_list));
				// Unlike most request fields, drama_id is packed as an integer, not as a string.
				param.Add (new MessagePackObject("drama_id"), new MessagePackObject(drama_id));
				param.Add (new MessagePackObject("package_name"), new MessagePackObject(package_name));
				request.Add (new MessagePackObject(param));

				return request;
			}
		}
	}
}
