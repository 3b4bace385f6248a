/*
 * Pairs a named channel with its AudioSource; destroyed marks it as stopping.
 */
using System;

namespace QuavoTo
{
	[Serializable]
	public class AudioChannel
	{
		public string name;
		public UnityEngine.AudioSource source;

		public bool destroyed;

		public AudioChannel(string _name, UnityEngine.AudioSource _source) {
			name = _name;
			source = _source;
		}
	}
}
