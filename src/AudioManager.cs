/*
 * Plays background music and one-shot sound effects through the AudioSource components on its own
 * GameObject. Source 0 is kept for looping music, and the remaining sources take turns playing
 * effects. Clips are loaded from Resources on first use and cached by path. Effect volume is set
 * globally through AudioListener.volume, which source 0 ignores so that music follows MusicVolume
 * alone. Pausing fades the listener volume out in a coroutine before pausing it. Volumes are read
 * from remote prefs in Awake and saved there by ChangeVolume, and the music track is chosen by scene in Start.
 */
using PluginAgents;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Passed to GetFloat after a cast to int, so a fractional default would be truncated.
	/// </summary>
	private float defaultSoundVolume = 1f;

	/// <summary>
	/// Fade length in seconds of real time, so it is not affected by Time.timeScale.
	/// </summary>
	public float pauseFadeTime = 0.5f;

	/// <summary>
	/// isPausing is true while the fade coroutine runs; isPaused is set as soon as a pause is
	/// accepted.
	/// </summary>
	private bool isPausing;
	private bool isPaused;

	/// <summary>
	/// The value Pause reports; it becomes true only once the listener is actually paused.
	/// </summary>
	private bool pause;

	#region Sound/resource
	private void LoadAudioResource(string resourcePath)
	{
		// A path whose clip fails to load is cached as null and is not loaded again.
		if (!resources.ContainsKey(resourcePath))
			resources[resourcePath] = Resources.Load(resourcePath) as AudioClip;
	}
	#endregion

	#region Sound/resources
	private Dictionary<string, AudioClip> resources = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Play(Sound) silently skips any sound not listed here.
	/// </summary>
	private Dictionary<Sound, string> resourcePaths = new Dictionary<Sound, string>
	{
		{Sound.EngineStart, "Audio/Sound/Car/engine-start"},
		{Sound.EngineStop, "Audio/Sound/Car/engine-stop"},
		{Sound.Button, "Audio/Sound/GUI/button"},
		{Sound.Vroom, "Audio/Sound/GUI/vroom"},
		{Sound.Fail, "Audio/Sound/GUI/fail"},
		{Sound.Highscore, "Audio/Sound/GUI/highscore"},
		{Sound.Lowscore, "Audio/Sound/GUI/score"},
		{Sound.Star1, "Audio/Sound/GUI/star1"},
		{Sound.Star2, "Audio/Sound/GUI/star2"},
		{Sound.Star3, "Audio/Sound/GUI/star3"},
		{Sound.Star4, "Audio/Sound/GUI/star4"},
		{Sound.Unlock, "Audio/Sound/GUI/unlock"},
		{Sound.Bong, "Audio/Sound/GUI/bong"},
		{Sound.Proximity, "Audio/Sound/HUD/proximityBeep"},
		{Sound.MineExplode, "Audio/Sound/Mine/explosion"},
	};
	#endregion

	#region Sound/volumes
	private float soundVolume;
	private float musicVolume;

	public float SoundVolume
	{
		get { return soundVolume; }
		set
		{
			// Clamped to 0..1 before storing, so setting 1.5 gives 1.
			AudioListener.volume = Mathf.Clamp01(value);
			soundVolume = AudioListener.volume;
		}
	}

	public float MusicVolume
	{
		get { return musicVolume; }

		set
		{
			// Not clamped; the value is written straight to the music source.
			musicVolume = value;
			UpdateMusicVolume();
		}
	}
	#endregion

	#region Sound/music
	/// <summary>
	/// Index 0 is played in the menu scene and index 1 in every other scene.
	/// </summary>
	private string[] music = new string[]
	{
		"Audio/Music/menu",
		"Audio/Music/game",
	};
	#endregion

	private AudioSource[] sources;
	/// <summary>
	/// Next effect source to use; it starts at 1 because source 0 holds the music.
	/// </summary>
	private int last = 1;

	#region Properties/Pause
	public bool Pause
	{
		get
		{
			return pause;
		}

		set
		{
			// A pause request is ignored while a pause is already set or fading. With sound on,
			// the volume fades out; with sound at zero, the listener pauses at once.
			if (value && !isPaused && !isPausing)
			{
				isPaused = true;

				if (SoundVolume > 0)
				{
					isPausing = true;
					StartCoroutine("PauseAudio");
				}
				else
				{
					pause = true;
					AudioListener.pause = true;
				}
			}
			else if (!value)
			{
				// Unpausing stops any fade in progress and restores the listener volume that the
				// fade had lowered.
				if (isPausing)
				{
					StopCoroutine("PauseAudio");
					isPausing = false;
				}

				AudioListener.volume = SoundVolume;
				AudioListener.pause = value;

				isPaused = false;
				pause = false;
			}
		}
	}
	#endregion

	#region Singleton/instance
	private static AudioManager instance;

	public static AudioManager Instance
	{
		get
		{
			if (instance == null)
			{
				// Only searches the scene, never creates an instance, so this returns null when no
				// AudioManager exists.
				instance = FindObjectOfType(typeof(AudioManager)) as AudioManager;
			}
			return instance;
		}
	}
	#endregion

	private void Awake()
	{
		AudioListener.pause = false;

		LoadPrefs();

		sources = GetComponents<AudioSource>();

		// Placed at the camera's position; if the camera is not loaded yet, the move waits for
		// CameraLoaded.
		if (PlacementManager.Instance.Cam != null)
			transform.position = PlacementManager.Instance.Cam.transform.position;
		else
			PlacementManager.Instance.CameraLoaded += HandleCameraLoaded;

		// The music source ignores listener volume, so SoundVolume and pause fades do not change
		// music loudness.
		sources[0].ignoreListenerVolume = true;
	}

	private void Start()
	{
		StartMusic();
	}

	void OnDestroy()
	{
		PlacementManager.Instance.CameraLoaded -= HandleCameraLoaded;
	}

	private void HandleCameraLoaded()
	{
		PlacementManager.Instance.CameraLoaded -= HandleCameraLoaded;

		transform.position = PlacementManager.Instance.Cam.transform.position;
	}

	/// <summary>
	/// Each frame lerps from the current volume rather than the start volume, so the fade falls
	/// faster than linear. With a 0.5 s fade, the step at 0.25 s closes half of whatever volume
	/// remains. After the fade, the volume is forced to 0 and the listener paused. One frame later
	/// the volume is set back to SoundVolume while still paused, so unpausing resumes at full
	/// effect volume.
	/// </summary>
	IEnumerator PauseAudio()
	{
		//Fade out
		float startTime = Time.realtimeSinceStartup;

		float currentDuration;
		do
		{
			currentDuration = Time.realtimeSinceStartup - startTime;
			AudioListener.volume = Mathf.Lerp(AudioListener.volume, 0.0f, currentDuration / pauseFadeTime);
			yield return null;
		}
		while (currentDuration < pauseFadeTime);

		AudioListener.volume = 0;
		AudioListener.pause = true;

		yield return null;

		AudioListener.pause = true;
		AudioListener.volume = SoundVolume;

		pause = true;

		isPausing = false;
		isPaused = true;
	}

	/// <summary>
	/// Skips the fade: cancels any running fade, pauses the listener and puts the volume back right
	/// away.
	/// </summary>
	public void PauseImmediate()
	{
		if (isPausing)
		{
			StopCoroutine("PauseAudio");
			isPausing = false;
		}

		pause = true;

		AudioListener.pause = true;
		AudioListener.volume = SoundVolume;
	}

	public void ChangeVolume(PrefNames pref, float value)
	{
		switch (pref)
		{
			case PrefNames.Music:
				MusicVolume = value;
				break;
			case PrefNames.Sound:
				SoundVolume = value;
				break;
		}
		RemotePrefsAgent.SetFloat(pref.ToString(), value);
	}

	private void UpdateMusicVolume()
	{
		sources[0].volume = MusicVolume;
	}

	#region Sound/music
	private void StartMusic()
	{
		if (UnitySceneManager.CurrentSceneName == UnitySceneManager.MenuSceneName)
		{
			PlayMusic(music[0]);
		}
		else
		{
			PlayMusic(music[1]);
		}
	}
	#endregion

	#region Sound/prefs
	private void LoadPrefs()
	{
		SoundVolume = RemotePrefsAgent.GetFloat(PrefNames.Sound.ToString(), (int)defaultSoundVolume);
		musicVolume = RemotePrefsAgent.GetFloat(PrefNames.Music.ToString(), (int)defaultSoundVolume);
	}
	#endregion

	#region Sound/play
	public void PlayOneShot(Sound sound)
	{
		// At zero volume, effects are skipped entirely rather than played silently.
		if (SoundVolume == 0)
			return;

		LoadAudioResource(resourcePaths[sound]);
		sources[last].volume = 1f;
		sources[last].clip = resources[resourcePaths[sound]];
		Play(sources[last]);
		ChangeSourceIndex();
	}

	public void Play(Sound sound)
	{
		Play(sound, true);
	}

	public void Play(Sound sound, bool ignorePause)
	{
		string audioPath;
		if (resourcePaths.TryGetValue(sound, out audioPath))
		{
			Play(resourcePaths[sound], ignorePause);
		}
	}

	private void Play(string resourcePath, bool ignorePause)
	{
		if (!resources.ContainsKey(resourcePath))
			resources[resourcePath] = Resources.Load(resourcePath) as AudioClip;

		Play(resources[resourcePath], ignorePause);
	}

	public void Play(AudioClip clip)
	{
		Play(clip, true);
	}

	/// <summary>
	/// Reuses the next rotating source, replacing any clip it was still playing.
	/// </summary>
	public void Play(AudioClip clip, bool ignorePause)
	{
		if (SoundVolume == 0)
			return;

		sources[last].volume = 1f;
		sources[last].clip = clip;

		Play(sources[last], ignorePause);

		ChangeSourceIndex();
	}

	public void Play(AudioSource source)
	{
		Play(source, true);
	}

	public void Play(AudioSource source, bool ignorePause)
	{
		if (SoundVolume == 0)
			return;

		// ignorePause defaults to true in the overloads, so effects keep playing while the
		// listener is paused.
		source.ignoreListenerPause = ignorePause;
		source.Play();
	}
	#endregion

	#region Sound/sources
	private void ChangeSourceIndex()
	{
		// Cycles over sources 1..Length-1 and never uses 0. With 4 sources, the order is 1→2→3→1;
		// at least two sources are needed for the modulus.
		last = last % (sources.Length - 1) + 1;
	}
	#endregion

	#region Sound/music
	private void PlayMusic(string path)
	{
		// Music clips are loaded on every call and are not added to the effect cache.
		sources[0].clip = Resources.Load(path) as AudioClip;
		sources[0].volume = MusicVolume;
		sources[0].loop = true;
		sources[0].Play();
	}

	private void StopMusic()
	{
		sources[0].Stop();
	}
	#endregion
}
