/*
 * Plays one looping music track and named sounds, each name getting its own AudioSource on this
 * object the first time it is played, and makes 3D sources on other objects that it tracks only
 * for muting. Flags and volumes come from LocalDB in Awake and then change only through the
 * setters here, which do not write them back. Awake also sets the static instance, so callers must
 * come after it.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Music and sound player (prefab "GameAudio"). Clips are loaded by name from Resources.
/// </summary>
public class AudioPlayer : MonoBehaviour
{
    public static AudioPlayer instance;

    private AudioSource music;
    private Dictionary<string, AudioSource> sounds = new Dictionary<string, AudioSource>();
    /// <summary>
    /// Kept only so updateSoundState can mute them; destroyed sources compare equal to null and are
    /// pruned there.
    /// </summary>
    private List<AudioSource> createdSources = new List<AudioSource>();
    private bool musicOn;
    private bool soundOn;
    private float musicVolume;
    private float soundVolume;

    void Awake()
    {
        instance = this;
        musicOn = LocalDB.musicOn;
        soundOn = LocalDB.soundOn;
        musicVolume = LocalDB.musicVolume;
        soundVolume = LocalDB.soundVolume;

        music = gameObject.AddComponent<AudioSource>();
        music.playOnAwake = false;
        music.loop = true;
        music.volume = musicVolume;
    }

    /// <summary>
    /// Turning on resumes only a clip already set by playMusic.
    /// </summary>
    public void updateMusicState(bool on)
    {
        musicOn = on;
        if (!on)
        {
            music.Stop();
        }
        else if (music.clip != null && !music.isPlaying)
        {
            music.Play();
        }
    }

    /// <summary>
    /// Off stops the named sounds and mutes the sources made by createSoundSource.
    /// </summary>
    public void updateSoundState(bool on)
    {
        soundOn = on;
        if (!on)
        {
            foreach (AudioSource source in sounds.Values)
            {
                if (source != null)
                {
                    source.Stop();
                }
            }
        }
        // Pruning first keeps destroyed sources out of the loop below.
        createdSources.RemoveAll(s => s == null);
        for (int i = 0; i < createdSources.Count; i++)
        {
            // Runs for both states, so turning sound on unmutes these, while named sounds simply
            // play again on their next playSound.
            createdSources[i].mute = !on;
        }
    }

    public void setMusicVolume(float volume)
    {
        musicVolume = volume;
        music.volume = volume;
    }

    /// <summary>
    /// Only named sounds follow this; the 3D sources keep the volume given to createSoundSource.
    /// </summary>
    public void setSoundVolume(float volume)
    {
        soundVolume = volume;
        foreach (AudioSource source in sounds.Values)
        {
            if (source != null)
            {
                source.volume = volume;
            }
        }
    }

    public void playMusic(string name)
    {
        music.clip = Resources.Load<AudioClip>(name);
        music.volume = musicVolume;
        // With music off the clip is still kept, so updateMusicState(true) can start it later.
        if (musicOn)
        {
            music.Play();
        }
    }

    public void playSound(string name)
    {
        if (!soundOn)
        {
            return;
        }
        AudioSource source;
        // A destroyed source is made again; one source per name means replaying a name restarts it
        // rather than layering a second copy.
        if (!sounds.TryGetValue(name, out source) || source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.clip = Resources.Load<AudioClip>(name);
            sounds[name] = source;
        }
        source.volume = soundVolume;
        source.Play();
    }

    public void stopSound(string name)
    {
        AudioSource source;
        if (sounds.TryGetValue(name, out source) && source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// A 3D source on a new child of parent, heard up to maxDistance.
    /// </summary>
    public AudioSource createSoundSource(Transform parent, float maxDistance, float volume, AudioClip clip, bool loop, bool playOnAwake = true)
    {
        GameObject obj = new GameObject(clip != null ? clip.name : "Sound");
        obj.transform.SetParent(parent, false);
        AudioSource source = obj.AddComponent<AudioSource>();
        source.playOnAwake = playOnAwake;
        source.clip = clip;
        source.loop = loop;
        source.volume = volume;
        source.maxDistance = maxDistance;
        source.spatialBlend = 1f;
        // A source made while sound is off starts muted.
        source.mute = !soundOn;
        createdSources.Add(source);
        if (playOnAwake)
        {
            source.Play();
        }
        return source;
    }
}
