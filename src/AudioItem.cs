/*
 * Serializable per-sound settings: clip, volume, repeat interval, and pitch range.
 */
using System;
using UnityEngine;

[Serializable]
public class AudioItem
{
	public AudioClip clip;
	public float volume = 1.0f;
	public float minInterval = 0.1f;
	public Vector2 pitchRandom = Vector2.one;
}
