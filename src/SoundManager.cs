using UnityEngine;

/// <summary>
/// Lives on the persistent Sound object that the menu makes: one source for music, one for effects.
/// </summary>
public class SoundManager : MonoBehaviour {
	public AudioSource musicSource;
	public AudioSource efxSource;

	public static SoundManager instance = null;

	void Awake(){
		if (instance == null)
			instance = this;
		else if (instance != this)
			Destroy (gameObject);
		DontDestroyOnLoad (gameObject);
	}

	public void PlayMusic(AudioClip clip){
		musicSource.clip = clip;
		musicSource.Play ();
	}

	public void PlaySingle(AudioClip clip){
		efxSource.clip = clip;
		efxSource.Play ();
	}
}
