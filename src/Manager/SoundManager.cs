/*
 * Keeps one persistent audio manager across scene loads that plays background music, one-shot
 * effects, a looping timer sound and an escalating merge sequence. Music volume follows the
 * "MusicOff" preference, which is read at startup and again whenever the "music_toggle" event
 * fires, and can be temporarily zeroed for ads. Effects go through PlaySingle, which checks the
 * sound setting, ad muting and how many scenes are loaded, then reuses or creates one AudioSource
 * per clip name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace Manager
{
    public class SoundManager : MonoBehaviour
    {
        public static SoundManager Instance;

        public AudioClip miniGameMusicSource;
        public AudioClip mainGameMusicSource;
        public AudioClip miniGameIntroMusicSource;

        public AudioClip clawMusicSource;

        public AudioSource efxSource;
        public AudioSource musicSource;
        public AudioSource TimerSource;

        public List<AudioClip> mergeSounds;

        private int mergeSoundIndex;
        /// <summary>
        /// Time of the last merge sound, used to restart the merge sequence after a pause.
        /// </summary>
        private DateTime mergeTime;
        /// <summary>
        /// Volume to restore when ad muting ends; the music toggle listener also updates it.
        /// </summary>
        private float musicVol;

        public float lowPitchRange = .95f;
        public float highPitchRange = 1.05f;
        /// <summary>
        /// Muting saves the current music volume before zeroing it, and muting again keeps it, so
        /// clearing the flag restores that level.
        /// </summary>
        public bool muteForAd
        {
            get => _muteForAd;
            set
            {
                if (value && !_muteForAd)
                    musicVol = musicSource.volume;
                _muteForAd = value;
                musicSource.volume = _muteForAd ? 0 : musicVol;
            }
        }

        private bool _muteForAd;

        Dictionary<string, AudioSource> efxSources = new Dictionary<string, AudioSource>();
        void Awake()
        {
            // The first instance becomes the singleton and survives scene loads; any later copy
            // destroys its own GameObject.
            if (Instance == null)
            {
                Instance = this;
                mergeTime = DateTime.Now;
                // The preference is treated as 0 or 1, so MusicOff=1 gives volume 0 and MusicOff=0
                // gives volume 1.
                musicSource.volume = 1 - PlayerPrefs.GetInt("MusicOff", 0);
                EventManager.RegisterListener("music_toggle", () =>
                {
                    musicSource.volume = 1 - PlayerPrefs.GetInt("MusicOff", 0);
                    musicVol = musicSource.volume;
                });
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public void LowMusicVolume()
        {
            // Ducking only applies while music is enabled, so it never turns music back on.
            if (PlayerPrefs.GetInt("MusicOff", 0) == 0)
            {
                musicSource.volume = 0.3f;
            }
        }

        public void HighMusicVolume()
        {
            if (PlayerPrefs.GetInt("MusicOff", 0) == 0)
            {
                // Inside this branch MusicOff is 0, so this always restores full volume 1.
                musicSource.volume = 1 - PlayerPrefs.GetInt("MusicOff", 0);
            }
        }

        public void PlayGameMusic()
        {
            // Skipping when the main clip is already assigned avoids restarting it; the other
            // music methods always restart their clip.
            if (musicSource.clip != mainGameMusicSource)
            {
                musicSource.clip = mainGameMusicSource;
                musicSource.Play();
            }
        }

        public void PlayMiniGameMusic()
        {
            musicSource.clip = miniGameMusicSource;
            musicSource.Play();
        }

        public void PlayMiniGameIntroMusic()
        {
            musicSource.clip = miniGameIntroMusicSource;
            musicSource.Play();
        }

        public void PlayClawMusic()
        {
            musicSource.clip = clawMusicSource;
            musicSource.Play();
        }

        public void PlaySingle(AudioClip clip, float volume = .4f, bool isGamePlaySound = true)
        {
            if (UI.SettingsPopup.IsSoundOff || muteForAd)
                return;

            // While more than one scene is loaded, only sounds marked as not gameplay sounds play.
            if (SceneManager.sceneCount > 1 && isGamePlaySound)
                return;

            // Sources are cached by clip name on the singleton's GameObject, so replaying a clip
            // restarts its existing source rather than layering a new one. A cached source keeps
            // the clip it was created with.
            if (efxSources.ContainsKey(clip.name))
            {
                efxSources[clip.name].Play();
                efxSources[clip.name].volume = volume;
            }
            else
            {
                var newSource = Instance.gameObject.AddComponent<AudioSource>();
                newSource.clip = clip;
                efxSources.Add(clip.name, newSource);
                newSource.volume = volume;
                newSource.Play();
            }
        }

        public void StopSound(AudioClip clip)
        {
            // Does nothing for a clip that was never played through PlaySingle.
            if (efxSources.ContainsKey(clip.name))
            {
                efxSources[clip.name].Stop();
            }
        }

        public void RandomizeSfx(params AudioClip[] clips)
        {
            // The integer overload excludes the upper bound, so the index stays within 0 to
            // Length-1.
            var randomIndex = UnityEngine.Random.Range(0, clips.Length);
            var randomPitch = UnityEngine.Random.Range(lowPitchRange, highPitchRange);

            efxSource.pitch = randomPitch;
            efxSource.clip = clips[randomIndex];
            efxSource.Play();
        }

        public void PlayMergeSound()
        {
            // Merges less than 5 seconds apart step through the list. With three clips, quick
            // merges play 0, 1, 2, 0…, and a 6-second pause starts the next merge at 0 again.
            if (DateTime.Now.Subtract(mergeTime).TotalSeconds > 5)
                mergeSoundIndex = 0;
            if (mergeSoundIndex >= mergeSounds.Count)
                mergeSoundIndex = 0;
            mergeTime = DateTime.Now;
            // Going through PlaySingle applies the same muting and scene checks as other effects.
            PlaySingle(mergeSounds[mergeSoundIndex++], 0.8f);
        }

        public void PlayTimerSoundLoop()
        {
            if (UI.SettingsPopup.IsSoundOff || muteForAd)
                return;
            // Calling this repeatedly does not restart a timer sound that is already playing.
            if (!TimerSource.isPlaying)
            {
                TimerSource.loop = true;
                TimerSource.Play();
            }
        }

        public void StopTimer()
        {
            // Clearing loop as well keeps a later plain Play on TimerSource from repeating.
            TimerSource.loop = false;
            TimerSource.Stop();
        }
    }
}
