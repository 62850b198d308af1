/*
 * Plays one-shot, narrator and looping sounds through a pool of AudioSource children, reached via
 * static methods that forward to the most recently awakened instance. RequireFromPool activates a
 * pooled source and records an AudioState for it; Update then advances fades of looping sources
 * each frame and returns finished one-shots and faded-out loops to the pool. One-shots are
 * throttled per clip through AudioKey timestamps. A nesting counter pauses the AudioListener while
 * any mute request is outstanding.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SoundManager : MonoBehaviour
{
	/// <summary>
	/// Per-clip record of when DoPlayOnce last started that clip, compared against the item's
	/// minInterval.
	/// </summary>
	private struct AudioKey
	{
		public AudioClip key;
		public float lastTime;
	}

	/// <summary>
	/// One entry per source taken from the pool; stateTime marks the start of the current phase
	/// (playback or fade). It is a struct, so every change must be written back into audioList.
	/// </summary>
	private struct AudioState
	{
		public AudioSource audio;
		public float stateTime;
		public float length;
		public bool isFadingIn;
		public bool isFadingOut;
		public float fadeTime;
		public float fadeOutStartVolume;
		public AudioItem item;
	}

	private List<AudioKey> audioKeyList;
	private List<AudioSource> audioPool;
	private List<AudioState> audioList;
	/// <summary>
	/// Pauses audio while above zero; each Increment needs a matching Decrement.
	/// </summary>
	private int totalMuteCounter;
	private AudioSource audioNarrator;

	/// <summary>
	/// Set in Awake, so with several instances the last one awakened receives all static calls.
	/// </summary>
	private static SoundManager s_instance = null;

	void Awake()
	{
		this.audioKeyList = new List<AudioKey>();
		this.audioList = new List<AudioState>();
		this.audioPool = new List<AudioSource>();
		this.totalMuteCounter = 0;
		// Sixteen sources are created up front; RequireFromPool adds four more whenever the pool
		// runs dry.
		this.AddPool(16);

		s_instance = this;
	}

	void Update()
	{
		var i = 0;
		// The index advances only when an entry stays, because RemoveAt shifts later entries down
		// into the current slot.
		while (i < this.audioList.Count)
		{
			var audioState = this.audioList[i];
			if (audioState.audio.loop)
			{
				if (audioState.isFadingIn)
				{
					if (Time.realtimeSinceStartup - audioState.stateTime < audioState.fadeTime)
					{
						// Linear ramp: with fadeTime 2 and 0.5 s elapsed, d is 0.25 and volume is
						// a quarter of item.volume. A fadeTime of 0 fails the comparison and goes
						// straight to full volume.
						var d = (Time.realtimeSinceStartup - audioState.stateTime) / audioState.fadeTime;
						audioState.audio.volume = audioState.item.volume * d;
					}
					else
					{
						audioState.audio.volume = audioState.item.volume;
						audioState.isFadingIn = false;
					}

					// Write the modified struct copy back, otherwise the fade flag change is lost.
					this.audioList[i] = audioState;
					i++;
				}
				else if (audioState.isFadingOut)
				{
					if (Time.realtimeSinceStartup - audioState.stateTime < audioState.fadeTime)
					{
						// Ramps down from the volume captured at stop time rather than from
						// item.volume.
						var d = 1.0f - (Time.realtimeSinceStartup - audioState.stateTime) / audioState.fadeTime;
						audioState.audio.volume = audioState.fadeOutStartVolume * d;
						this.audioList[i] = audioState;
						i++;
					}
					else
					{
						// Fade complete: the source is silenced, deactivated and returned to the
						// pool.
						audioState.audio.volume = 0.0f;
						audioState.isFadingOut = false;
						audioState.audio.clip = null;
						audioState.audio.gameObject.SetActive(false);
						this.audioPool.Add(audioState.audio);
						this.audioList.RemoveAt(i);
					}
				}
				else
				{
					i++;
				}
			}
			else
			{
				// A one-shot is kept one second past its clip length; a 2 s clip started at time
				// 10 is pooled once more than 13 s have passed.
				if (Time.realtimeSinceStartup - audioState.stateTime > audioState.length + 1.0f)
				{
					// A narrator line that ended no longer owns its source once it is pooled.
					if (audioState.audio == this.audioNarrator)
						this.audioNarrator = null;
					audioState.audio.clip = null;
					audioState.audio.gameObject.SetActive(false);
					this.audioPool.Add(audioState.audio);
					this.audioList.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}
	}

	private void DoPlayNarrator(AudioItem item)
	{
		// Stopping the previous source keeps narrator lines from overlapping.
		if (this.audioNarrator != null)
		{
			this.audioNarrator.Stop();
		}

		// Null when the throttle skipped the play, which also clears the narrator reference.
		this.audioNarrator = this.DoPlayOnce(item);
	}

	private AudioSource DoPlayOnce(AudioItem item)
	{
		// Creates the per-clip key on first use, so the index is always valid.
		var index = this.FindKey(item);

		var audioKey = this.audioKeyList[index];

		// With minInterval 0.1 and a last play at 5.00, a call at 5.05 is skipped and returns
		// null, while one at 5.20 plays and records 5.20.
		if (Time.realtimeSinceStartup - audioKey.lastTime > item.minInterval)
		{
			audioKey.lastTime = Time.realtimeSinceStartup;
			this.audioKeyList[index] = audioKey;

			var audio = this.RequireFromPool(item, false, 0.0f);
			// Source volume stays at 1 because the item volume is passed to PlayOneShot as its
			// scale.
			audio.volume = 1.0f;
			// The default pitchRandom of (1,1) gives a pitch of exactly 1.
			audio.pitch = UnityEngine.Random.Range(item.pitchRandom.x, item.pitchRandom.y);
			audio.PlayOneShot(item.clip, item.volume);

			if (audio.pitch == 0)
			{
				Debug.LogWarning("Pitch is zero:" + item.clip.name);
			}

			return audio;
		}

		return null;
	}

	private void DoPlayLoop(AudioItem item, float fadeTime)
	{
		var audio = this.RequireFromPool(item, true, fadeTime);
		audio.clip = item.clip;
		// Starts silent; Update raises the volume over fadeTime because RequireFromPool set
		// isFadingIn for a looping source.
		audio.volume = 0.0f;
		audio.Play();
	}

	private void DoStopLoop(AudioItem item, float fadeTime)
	{
		// Matches by AudioItem reference and fades only the first match; further loops of the same
		// item keep playing.
		for (var i = 0; i < this.audioList.Count; i++)
		{
			if (this.audioList[i].item == item)
			{
				var audioState = this.audioList[i];
				audioState.isFadingIn = false;
				audioState.isFadingOut = true;
				audioState.stateTime = Time.realtimeSinceStartup;
				audioState.fadeTime = fadeTime;
				// Capturing the current volume lets a loop stopped mid fade-in fade out from its
				// partial level.
				audioState.fadeOutStartVolume = audioState.audio.volume;
				this.audioList[i] = audioState;
				break;
			}
		}
	}

	private void DoStopAllLoopButBGM(float fadeTime)
	{
		// Marks every tracked entry, looping or not; Update applies fades only to looping sources,
		// so one-shots still end on their length timer.
		for (var i = 0; i < this.audioList.Count; i++)
		{
			var audioState = this.audioList[i];
			audioState.isFadingIn = false;
			audioState.isFadingOut = true;
			audioState.stateTime = Time.realtimeSinceStartup;
			audioState.fadeTime = fadeTime;
			audioState.fadeOutStartVolume = audioState.audio.volume;
			this.audioList[i] = audioState;
		}
	}

	private int FindKey(AudioItem item)
	{
		var n = this.audioKeyList.Count;
		for (var i = 0; i < n; i++)
		{
			// Keys are compared by clip, so different AudioItems sharing a clip share one
			// throttle.
			if (this.audioKeyList[i].key == item.clip)
			{
				return i;
			}
		}

		var newKey = new AudioKey();
		newKey.key = item.clip;
		// A start time far in the past lets the first play of a clip pass the minInterval check.
		newKey.lastTime = -1000.0f;
		this.audioKeyList.Add(newKey);

		return this.audioKeyList.Count - 1;
	}

	private void AddPool(int num)
	{
		for (var i = 0; i < num; i++)
		{
			// Sources start inactive under this object; playOnAwake is off so activating one does
			// not start its clip.
			var obj = new GameObject("audio");
			obj.SetActive(false);
			obj.transform.parent = this.transform;
			var audio = obj.AddComponent<AudioSource>();
			audio.playOnAwake = false;
			this.audioPool.Add(audio);
		}
	}

	private AudioSource RequireFromPool(AudioItem item, bool loop, float fadeTime)
	{
		// Takes the front of the pool; the caller sets the clip or calls PlayOneShot.
		if (this.audioPool.Count > 0)
		{
			var audio = this.audioPool[0];
			this.audioPool.RemoveAt(0);

			audio.gameObject.SetActive(true);
			audio.loop = loop;

			var state = new AudioState();
			state.audio = audio;
			state.stateTime = Time.realtimeSinceStartup;
			state.length = item.clip.length;
			state.item = item;
			// Only looping sources fade in; one-shots play at full volume immediately.
			state.isFadingIn = loop;
			state.isFadingOut = false;
			state.fadeTime = fadeTime;
			this.audioList.Add(state);
			return audio;
		}

		// Grows by four and retries, and the retry succeeds because the pool is no longer empty.
		this.AddPool(4);
		return this.RequireFromPool(item, loop, fadeTime);
	}

	public static void PlayNarrator(AudioItem item)
	{
		// Each static entry point ignores calls when there is no instance, the component is
		// disabled, or the item or its clip is null.
		if (s_instance != null && s_instance.enabled && item != null && item.clip != null)
		{
			s_instance.DoPlayNarrator(item);
		}
	}

	public static void PlayOnce(AudioItem item)
	{
		if (s_instance != null && s_instance.enabled && item != null && item.clip != null)
		{
			s_instance.DoPlayOnce(item);
		}
	}

	public static void PlayLoop(AudioItem item, float fadeTime)
	{
		if (s_instance != null && s_instance.enabled && item != null && item.clip != null)
		{
			s_instance.DoPlayLoop(item, fadeTime);
		}
	}

	public static void StopLoop(AudioItem item, float fadeTime)
	{
		if (s_instance != null && s_instance.enabled && item != null && item.clip != null)
		{
			s_instance.DoStopLoop(item, fadeTime);
		}
	}

	public static void StopAllLoopButBGM(float fadeTime)
	{
		if (s_instance != null && s_instance.enabled)
		{
			s_instance.DoStopAllLoopButBGM(fadeTime);
		}
	}

	/// <summary>
	/// Disabling the component also stops Update, so fades and returns to the pool pause until it
	/// is enabled again.
	/// </summary>
	public static void Enable(bool b)
	{
		if(s_instance != null)
		{
			s_instance.enabled = b;
		}
	}

	public static void IncrementMuteCounter()
	{
		if(s_instance != null)
		{
			// Two Increments followed by one Decrement leave the counter at 1 and audio still
			// paused.
			if(++s_instance.totalMuteCounter > 0)
			{
				AudioListener.pause = true;
			}
		}
	}

	public static void DecrementMuteCounter()
	{
		if(s_instance != null)
		{
			// Extra Decrements can push the counter below zero; audio stays unpaused until
			// Increments bring it back above zero.
			if(--s_instance.totalMuteCounter <= 0)
			{
				AudioListener.pause = false;
			}
		}
	}
}
