// Stand-in for the engine's audio objects and its old web request: they keep what is set on them and play nothing.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Audio;

namespace UnityEngine
{
	public enum AudioRolloffMode
	{
		Logarithmic = 0,
		Linear = 1
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public AudioMixerGroup outputAudioMixerGroup { get; set; }
		public bool isPlaying { get; private set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public float time { get; set; }
		public float spatialBlend { get; set; }
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public AudioRolloffMode rolloffMode { get; set; } = AudioRolloffMode.Logarithmic;

		public void Play()
		{
			isPlaying = true;
		}

		/// <summary>
		/// Empty in this stub, so nothing plays and isPlaying is left as it was; Unity plays the
		/// clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Stop()
		{
			isPlaying = false;
		}
	}

	public class WWW : IDisposable
	{
		byte[] bytes;

		public WWW(string url)
		{
			if (url.StartsWith("file://"))
			{
				try
				{
					bytes = File.ReadAllBytes(new Uri(url).LocalPath);
				}
				catch (IOException)
				{
				}
			}
			isDone = true;
		}

		public bool isDone { get; private set; }

		public AudioClip GetAudioClipCompressed()
		{
			return new AudioClip();
		}

		public void Dispose()
		{
			bytes = null;
		}
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
		readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

		public bool SetFloat(string name, float value)
		{
			parameters[name] = value;
			return true;
		}
	}

	public class AudioMixerGroup : Object
	{
	}
}
