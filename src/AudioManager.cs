using UnityEngine;

using System.Collections;
using System.Collections.Generic;

/// <summary> Central piece of code for managing audio in the game. </summary>
public class AudioManager : MonoBehaviour
{
	public static AudioManager instance;
	public UnityEngine.Audio.AudioMixerGroup audioMixedGroup;
	public Transform audioListener;
	private Transform audioListenerTarget;
	[Header ( "Sourcer" )]
	public AudioSource musicSource;
	public AudioSource ambientSource;

	[Header ( "Music" )]
	public AudioClip menuMusic;
	public AudioClip battleMusic;

	[Header ( "Sound clips" )]
	public AudioClip explosionSound;
	public AudioClip reloadSound;
	public AudioClip victorySound;
	public AudioClip defeatSound;
	public AudioClip levelupSound;
	public AudioClip gainXPSound;
	public AudioClip gainXPSlowSound;
	public AudioClip unitAppearSound;
	public AudioClip goldCollectSound;

	[SerializeField]
	internal Stack<AudioSource> audioSourcePool = new Stack<AudioSource> ( 4 * 8 );

	/// <summary>
	/// Not serialized, so the Inspector cannot change it and Awake always pre-fills 64 sources.
	/// </summary>
	[System.NonSerialized]
	public int MAX_AUDIOSOURCES = 64;

	public int MAX_SIM_SOUNDS = 2;

	private struct SourceAndSound
	{
		public AudioSource source;
		public AudioClip clip;
	}

	private List<SourceAndSound> playingSources = new List<SourceAndSound> ();
	private Dictionary<AudioSource, Transform> follow = new Dictionary<AudioSource, Transform> ();

	/// <summary>
	/// Sets the audio listener target.
	/// </summary>
	/// <param name="target">Target.</param>
	public void SetAudioListenerTarget ( Transform target )
	{
		audioListenerTarget = target;
	}

	void OnLevelWasLoaded ( int level )
	{
		// Scenes with index above 1 count as battle scenes and get battle music and ambience; any
		// other index gets menu music.
		if ( level > 1 )
		{
			PlayMusic ( battleMusic );
			PlayAmbient ( true );
		}
		else
		{
			// The result sound plays on the way back to a menu scene, chosen by the panel that is
			// showing.
			if ( GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen )
				instance.PlayOneShot ( instance.victorySound );
			else if ( GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen )
				instance.PlayOneShot ( instance.defeatSound );

			PlayMusic ( menuMusic );
			PlayAmbient ( false );
		}
	}

	public void PlayMusic ( AudioClip clip )
	{
		if ( musicSource == null )
			return;

		// Keeps the same track going across scene loads instead of restarting it.
		if ( musicSource.clip == clip && musicSource.isPlaying )
			return;

		musicSource.clip = clip;
		musicSource.Play ();
	}

	public void PlayAmbient ( bool status )
	{
		if ( ambientSource == null )
			return;

		if ( status && !ambientSource.isPlaying )
			ambientSource.Play ();
		else if ( !status && ambientSource.isPlaying )
			ambientSource.Stop ();
	}

	void Update ()
	{
		// Update audio listener position.
		if ( audioListener )
		{
			// Hack to make sure we use the audioListenerTarget transform if it as assigned.
			Transform trans = ( audioListenerTarget ) ? audioListenerTarget : ( Camera.main ) ? Camera.main.transform : null;
			if ( trans )
			{
				audioListener.position = trans.position;
				audioListener.rotation = trans.rotation;
			}
		}

		// Goes backwards because finished entries are removed from the list inside the loop.
		for ( int i = playingSources.Count - 1; i >= 0; i-- )
		{
			AudioSource src = playingSources [ i ].source;

			if ( src == null )
				continue;

			// Only remove non looping sounds that have finnished naturally: a finished one-shot goes
			// back to the pool here; looping sources leave the list only through StopLooping, and
			// still follow their transform below.
			if ( !src.loop && !src.isPlaying )
			{
				ReturnAudioSourceToPool ( src );
				playingSources.RemoveAt ( i );
				follow.Remove ( src );
			}

			Transform sourceFollow;
			if ( follow.TryGetValue ( src, out sourceFollow ) && sourceFollow != null )
				src.transform.position = sourceFollow.position;
		}
	}

	void Awake ()
	{
		// A later manager destroys itself, so the first one keeps its pool and follow targets.
		if ( instance )
		{
			Destroy ( gameObject );
			return;
		}

		instance = this;

		if ( !audioListener )
		{
			AudioListener al = FindObjectOfType<AudioListener> ();
			if ( al )
				audioListener = al.transform;
		}

		// Names run from PooledAudioSource_000 to PooledAudioSource_063 with the default of 64.
		for ( int i = 0; i < MAX_AUDIOSOURCES; i++ )
		{
			AudioSource asrc = CreatePooledAudioSource ( i );
			audioSourcePool.Push ( asrc );
		}
	}

	private AudioSource CreatePooledAudioSource ( int idx )
	{
		GameObject go = new GameObject ( "PooledAudioSource_" + idx.ToString ( "000" ) );
		AudioSource asrc = go.AddComponent<AudioSource> ();
		asrc.transform.parent = transform;
		asrc.transform.ResetLocal ();

		asrc.playOnAwake = false;
		// Fully 3D sound with linear fade to silence at 200 units and almost no Doppler shift.
		asrc.maxDistance = 200;
		asrc.rolloffMode = AudioRolloffMode.Linear;
		asrc.spatialBlend = 1.0f;
		asrc.dopplerLevel = 0.05f;
		asrc.spread = 0.0f;
		asrc.outputAudioMixerGroup = audioMixedGroup;

		return asrc;
	}

	void OnDestroy ()
	{
		if ( instance == this )
			instance = null;
	}

	/// <summary>
	/// Grab an audio source from the pool. Should never be empty.
	/// </summary>
	/// <returns>The audio source from pool.</returns>
	public AudioSource GetAudioSourceFromPool ()
	{
		if ( audioSourcePool.Count == 0 )
		{
			// When the pool is empty a new source is made and the counter goes up, e.g. 64 becomes
			// 65. The source joins the pool when it is returned, so the pool only grows.
			return CreatePooledAudioSource ( ++MAX_AUDIOSOURCES );
		}


		return audioSourcePool.Pop ();
	}

	/// <summary>
	/// Returns an audio source to pool
	/// </summary>
	/// <param name="source">Source pooled.</param>
	public void ReturnAudioSourceToPool ( AudioSource source )
	{
		if ( !source )
			return;

		// Puts the source back under the manager, so ResetLocal moves it to the manager's origin.
		if ( source.transform.parent != transform )
			source.transform.parent = transform;

		source.Stop ();
		// Clears looping and pitch so the next user starts from defaults. This does not touch
		// playingSources; callers remove their own entry.
		source.loop = false;
		source.pitch = 1.0f;
		source.transform.ResetLocal ();
		audioSourcePool.Push ( source );
		follow.Remove ( source );
	}

	/// <summary>
	/// Play a sound clip, non-spatialized.
	/// </summary>
	/// <param name="clip">Clip.</param>
	public AudioSource PlayOneShot ( AudioClip clip )
	{
		if ( !clip )
			return null;

		AudioSource src = instance.GetAudioSourceFromPool ();

		if ( src != null )
		{
			// AudioSource.PlayOneShot leaves clip unset; isPlaying stays true until the sound
			// ends, and then Update returns the source.
			src.PlayOneShot ( clip );

			SourceAndSound sas;
			sas.clip = clip;
			sas.source = src;
			playingSources.Add ( sas );
		}

		return src;
	}

	private bool IsAlreadyPlaying ( AudioClip clip )
	{
		int count = 0;

		foreach ( SourceAndSound sas in playingSources )
		{
			// Matches by clip name, and looping entries count too. With MAX_SIM_SOUNDS at 2, a
			// third copy is refused.
			if ( sas.clip.name == clip.name )
				count++;
		}

		if ( count >= MAX_SIM_SOUNDS )
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Play a sound clip at the transforms position and attached to the transform with a spatialized source.
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="t">Target.</param>
	public AudioSource PlayOneShot ( AudioClip clip, Transform t )
	{
		if ( !clip || IsAlreadyPlaying ( clip ) )
			return null;

		AudioSource src = PlayOneShot ( clip );

		if ( src )
		{
			// Pooled sources are reused, so a stale entry for this source may still be present.
			if ( follow.ContainsKey ( src ) )
				follow[ src ] = t;
			else
				follow.Add ( src, t );
		}

		return src;
	}

	/// <summary>
	/// Plays the one shot at the given position using a spatialized source.
	/// </summary>
	/// <returns>The one shot.</returns>
	/// <param name="clip">Clip.</param>
	/// <param name="position">Position.</param>
	public AudioSource PlayOneShot ( AudioClip clip, Vector3 position )
	{
		if ( !clip || IsAlreadyPlaying ( clip ) )
			return null;

		AudioSource src = PlayOneShot ( clip );
		if ( src )
			src.transform.position = position;

		return src;
	}

	/// <summary>
	/// Play a clip looping, non-spatialized.
	/// </summary>
	/// <param name="clip">Clip.</param>
	public AudioSource PlayLooping ( AudioClip clip )
	{
		if ( !clip )
			return null;

		AudioSource src = instance.GetAudioSourceFromPool ();

		if ( src != null )
		{
			src.clip = clip;
			src.loop = true;
			src.Play ();

			SourceAndSound sas;
			sas.clip = clip;
			sas.source = src;
			playingSources.Add ( sas );
		}

		return src;
	}

	/// <summary>
	/// Plays the clip looping at the transform's position with a spatialized source.
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="t">T.</param>
	public AudioSource PlayLooping ( AudioClip clip, Transform t )
	{
		AudioSource src = PlayLooping ( clip );

		if ( src )
		{
			if ( follow.ContainsKey ( src ) )
				follow[ src ] = t;
			else
				follow.Add ( src, t );
		}

		return src;
	}

	/// <summary>
	/// Plays the clip looping at the given position with a spatialized source.
	/// </summary>
	/// <param name="clip">Clip.</param>
	/// <param name="position">Position.</param>
	public AudioSource PlayLooping ( AudioClip clip, Vector3 position )
	{
		AudioSource src = PlayLooping ( clip );

		if ( src )
			src.transform.position = position;

		return src;
	}

	/// <summary>
	/// Stops a source that was playing with PlayLooping.
	/// </summary>
	/// <param name="source">Source.</param>
	public void StopLooping ( AudioSource source )
	{
		// Removes the entry first so Update cannot return the same source to the pool a second
		// time.
		playingSources.RemoveAll ( sas => sas.source == source );
		ReturnAudioSourceToPool ( source );
	}
}
