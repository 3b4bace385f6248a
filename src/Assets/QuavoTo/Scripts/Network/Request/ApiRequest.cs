/*
 * Base for request objects whose packed property builds a list of MessagePack maps.
 */
using System.Collections.Generic;
using MsgPack;

namespace QuavoTo
{
	public class ApiRequest
	{
		public virtual IList<MessagePackObject> packed { get; set; }
	}
}
