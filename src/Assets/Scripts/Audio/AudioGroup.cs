/*
 * One mixer-routed audio category holding a list of named channels. Each channel is a separate
 * AudioSource component added to the group's GameObject. Stopping fades or halts the source,
 * destroys it shortly after and drops the channel from the list. LateUpdate removes channels whose
 * clip has finished.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

namespace QuavoTo
{
    [Serializable]
	public class AudioGroup : MonoBehaviour {
		public enum GroupType
		{
			Master,
			BGM,
			SFX,
			VOICE,
			MOVIE
		}

		public GroupType groupType;
		public List<AudioChannel> channels = new List<AudioChannel>();

		public AudioGroup setType(GroupType _groupType)
		{
			groupType = _groupType;
			return this;
		}

		public AudioChannel createChannel(string name, AudioClip clip)
		{
			AudioSource source = gameObject.AddComponent<AudioSource>();
			if (clip) {
				source.clip = clip;
			}
			// Routes output to the first mixer group whose name matches the enum name, such as
			// "BGM". First() throws if the mixer has none.
			source.outputAudioMixerGroup = SingletonMonoBehaviour<AudioManager>.Instance.mixer.FindMatchingGroups(groupType.ToString()).First();

			AudioChannel channel = new AudioChannel(name, source);
			channels.Add(channel);
            
			return channel;
		}

		public AudioChannel getChannel(string channelName)
		{
			return channels.Find((AudioChannel c) => { return c.name == channelName && !c.destroyed; });
		}

		public void Stop(AudioChannel channel, float fadeTime)
		{
            if(channel == null)
            {
                Debug.LogWarning("Stop failed - Channel not found");
                return;
            }

            // Running fades for this name are cancelled first so they cannot fight the stop or the
            // fade-out.
            iTween.StopByName(gameObject, channel.name + ".fadeIn");
            iTween.StopByName(gameObject, channel.name + ".fadeOut");

			if (!channel.destroyed)
			{
				// Marking destroyed hides the channel from getChannel and Stop(name) while the
				// fade-out is still playing.
				channel.destroyed = true;
				
                if (fadeTime > 0)
				{
					iTween.ValueTo(SingletonMonoBehaviour<AudioManager>.Instance.gameObject, channel.source.volume, 0, (volume) => {
						channel.source.volume = volume;
					}, fadeTime, () => {
						channel.source.Stop();
						// The source is stopped first and its component destroyed 0.1 s later,
						// after the fade ends or at once.
						Destroy(channel.source, 0.1f);
					}, (channel.name + ".fadeOut"));
				}
				else
				{
					channel.source.Stop();
					Destroy(channel.source, 0.1f);
				}
			}

			// The channel leaves the list at once, even while a fade-out is still running.
			channels.Remove(channel);
		}

		public void Stop(float fadeTime = 0)
		{
			// Iterates a copy, because Stop removes entries from channels.
			channels.ToArray().ForEach((AudioChannel c) => {
				Stop(c, fadeTime);
			});
		}

		public void Stop(string channelName, float fadeTime = 0)
		{
			channels.Where((AudioChannel c) => { return c.name == channelName && !c.destroyed; }).ToArray().ForEach((AudioChannel c) => {
				Stop(c, fadeTime);
			});
		}

		public IEnumerator _stopDelay(AudioChannel channel, float delay, float fadeOut = 0)
		{
            yield return new WaitForSeconds(delay);
            Stop(channel, fadeOut);
		}
		
		public void StopDelay(AudioChannel channel, float delay, float fadeOut = 0)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.StartCoroutine(_stopDelay(channel, delay, fadeOut));
		}

		void LateUpdate()
		{
			// Reaps channels whose source stopped playing. Channels with no clip, such as movie
			// audio, are skipped and rely on StopDelay.
			channels.Where((AudioChannel c) => { return !c.destroyed && !c.source.isPlaying && c.source.clip; }).ToArray().ForEach((AudioChannel c) => {
				Stop(c, 0);
			});
		}
	}
}
