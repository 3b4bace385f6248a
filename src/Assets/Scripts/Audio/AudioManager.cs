/*
 * Static entry point for playing, stopping and setting the volume of audio. Init loads the
 * AudioMixer and creates one child AudioGroup for each GroupType value. Play finds the group,
 * applies the play mode, starts a new channel and can fade it in. Volume is set per group through
 * exposed mixer parameters in decibels, or per channel on the AudioSource.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Video;
using System.Collections.Generic;
using System;

namespace QuavoTo
{
	/// <summary>
	/// オーディオ管理用クラス
	/// </summary>
	public class AudioManager : SingletonMonoBehaviour<AudioManager>
	{
		public enum PlayMode
		{
			ONCE,
			REPEAT,
			ADD
		}

		public List<AudioGroup> groups = new List<AudioGroup>();
		const string DEFAULT_MIXER = "Prefabs/AudioMixer/Default";

		public AudioMixer mixer;

		public void Awake()
		{
			if (this != SingletonMonoBehaviour<AudioManager>.Instance) {
				Destroy(this);
				return;
			}
			Init();
		}

		public void Init()
		{
            // The mixer must load before any channel is created, because createChannel reads its
            // groups.
            mixer = Resources.Load(DEFAULT_MIXER) as AudioMixer;

            Enum.GetNames(typeof(AudioGroup.GroupType)).ForEach(groupName => {

                GameObject go = new GameObject();
                go.name = groupName;
                go.transform.parent = transform;

                AudioGroup group = go.AddComponent<AudioGroup>();
                groups.Add(group.setType((AudioGroup.GroupType)Enum.Parse(typeof(AudioGroup.GroupType), groupName)));

            });

		}

		public static float LinearToDecibel(float linear)
		{
			float dB;	
			// Zero maps to a -144 dB floor, since Log10(0) is negative infinity. For example, 1
			// gives 0 dB and 0.5 gives about -6.02 dB.
			if (linear != 0)
				dB = 20f * Mathf.Log10(linear);
			else
				dB = -144.0f;
			return dB;
		}
		
		public static float DecibelToLinear(float dB)
		{
			// The inverse of LinearToDecibel: -6.02 dB gives about 0.5. The -144 floor gives about
			// 6.3e-8, not exactly 0.
			float linear = Mathf.Pow(10.0f, dB / 20.0f);	
			return linear;
		}

		public static AudioChannel getChannel(AudioGroup.GroupType groupType, string channelName)
		{
			AudioGroup group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find((AudioGroup g)=>{ return g.groupType == groupType; });

            if (group != null)
            {
                return group.getChannel(channelName);
            }

            return null;
		}

		public static void Play(AudioClip clip, string channelName, PlayMode mode = PlayMode.ONCE, AudioGroup.GroupType _group = AudioGroup.GroupType.Master, float fadeTime = 0)
		{    
            Debug.Log("AudioManager.Play " + channelName + " " + mode.ToString() + " " + _group.ToString() + " " + fadeTime);

			if (!SingletonMonoBehaviour<AudioManager>.Instance) return;

			AudioGroup group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find((AudioGroup g) => { return g.groupType == _group; });
			if (group == null)
			{
                Debug.LogError("Audio group " + _group.ToString() + " not found");
				return;
			}

			if (clip == null)
			{
				// A null clip in ONCE or REPEAT mode stops every channel in the group, not only
				// channelName. In ADD mode it does nothing.
				if (mode != PlayMode.ADD)
                {
					group.Stop();
				}
				return;
			}
			
			AudioChannel channel = null;
			
			switch(mode)
			{
			case PlayMode.ONCE:
				// ONCE and REPEAT replace any live channel with the same name. ADD layers a new
				// one beside it.
				Stop(_group, channelName);
				channel = group.createChannel(channelName, clip);
				break;
			case PlayMode.ADD:
				channel = group.createChannel(channelName, clip);
				break;
			case PlayMode.REPEAT:
				Stop(_group, channelName);
				channel = group.createChannel(channelName, clip);
				// Looping keeps isPlaying true, so LateUpdate never reaps a REPEAT channel.
				channel.source.loop = true;
				break;
			}
			
			if (channel != null)
			{
				channel.source.Play();
				if (fadeTime > 0.001f)
				{
					// The fade starts from 0 and goes up to volume 1. The tween name
					// "<channel>.fadeIn" is what AudioGroup.Stop cancels.
					channel.source.volume = 0;
					iTween.AudioTo(group.gameObject, iTween.Hash(
						"audiosource", channel.source,
						"time", fadeTime,
						"volume", 1,
						"name", (channelName + ".fadeIn")
					));
				}
			}
			else
			{
                Debug.LogError("Audio channel couldn't be open");
			}
		}

		public static void Stop(AudioGroup.GroupType groupType, float fadeTime = 0)
		{
			AudioGroup group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find((AudioGroup g) => { return g.groupType == groupType; });

			if (group != null)
            {
				group.Stop(fadeTime);
            }
		}

		public static void Stop(AudioGroup.GroupType groupType, string channelName, float fadeTime = 0)
		{
			AudioGroup group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find((AudioGroup g) => { return g.groupType == groupType; });
			
			if (group != null)
			{
                group.Stop(channelName, fadeTime);
			}
		}

        public static void StopAll(float fadeTime = 0)
		{
			SingletonMonoBehaviour<AudioManager>.Instance.groups.ForEach((AudioGroup ag) =>
			{
                ag.Stop(fadeTime);
			});
		}
		
		public static void SetVolume(AudioGroup.GroupType group, float volume)
		{
			// Writes the exposed mixer parameter "<Group>_V", such as "BGM_V", in decibels
			// converted from the linear volume.
			SingletonMonoBehaviour<AudioManager>.Instance.mixer.SetFloat(group.ToString()+"_V", AudioManager.LinearToDecibel(volume));
		}

		public static void SetVolume(string channelName, AudioGroup.GroupType group, float volume)
		{
			AudioChannel channel = getChannel(group, channelName);
			
			if (channel != null)
			{
				channel.source.volume = volume;
			}
		}
		
		public static float GetVolume(AudioGroup.GroupType group)
		{
			float result;
			SingletonMonoBehaviour<AudioManager>.Instance.mixer.GetFloat(group.ToString()+"_V", out result);
			return AudioManager.DecibelToLinear(result);
		}
		
		public static float GetVolume(string channelName, AudioGroup.GroupType group)
		{
			AudioChannel channel = getChannel(group, channelName);
			if (channel == null) return 0;
			return channel.source.volume;
		}

		public static void setVideoAudioSource(VideoPlayer player)
		{
			if (!player.clip) return;

			AudioGroup group = SingletonMonoBehaviour<AudioManager>.Instance.groups.Find((AudioGroup g) => { return g.groupType == AudioGroup.GroupType.MOVIE; });
			// A clipless MOVIE channel receives the video's audio track 0. It is stopped after the
			// clip's length in seconds, because LateUpdate skips sources with no clip.
			AudioChannel movieAudio = group.createChannel(player.clip.name, null);

			player.SetTargetAudioSource(0, movieAudio.source);
            group.StopDelay(movieAudio, (float)player.clip.length);
		}
	}
}
