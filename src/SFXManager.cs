using UnityEngine;
using System;

/// <summary>
/// Named sound effects that any object can play once at a place on it (e.g. the splash when a
/// floating body enters the water).
/// </summary>
public class SFXManager : MonoBehaviour
{
	[Serializable]
	public class SoundEffect
	{
		public string Name;
		public AudioClip[] Clips;		// one is picked at random
		public float Volume = 1f;
		public float MinPitch = 0.9f;
		public float MaxPitch = 1.1f;
		public float MinDistance = 5f;
		public float MaxDistance = 500f;
	}

	public SoundEffect[] Effects;


	private void Awake()
	{
		Useful.UseSFXManager = this;
	}


	private SoundEffect FindSoundEffect(string effectName)
	{
		return Array.Find(Effects, (SoundEffect e) => e.Name == effectName);
	}


	/// <summary>
	/// Plays the named effect once at localPos on the object; unknown names or effects without
	/// clips play nothing.
	/// </summary>
	public void PlaySoundEffect(string effectName, GameObject go, Vector3 localPos)
	{
		SoundEffect effect = FindSoundEffect(effectName);
		if (effect == null || effect.Clips == null || effect.Clips.Length == 0 || go == null)
		{
			return;
		}

		AudioClip clip = effect.Clips[UnityEngine.Random.Range(0, effect.Clips.Length)];
		float pitch = UnityEngine.Random.Range(effect.MinPitch, effect.MaxPitch);
		Useful.PlayOneSoundEffect(clip, go, localPos, effect.Volume, pitch, -99f, 0f, effect.MinDistance, effect.MaxDistance);
	}
}
