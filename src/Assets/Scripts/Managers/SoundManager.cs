using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// Singleton kept alive across scene loads. Awake keeps the first instance and destroys the
/// GameObject of any later one, so settings on a duplicate in a new scene are discarded.
/// </summary>
public class SoundManager : MonoBehaviour
{

    //Sound Manager instance
    public static SoundManager Instance;

    /* LIST OF SOUNDS */
    public enum Music
    {
        dungeon1,
        dungeon2,
        boss
    }
    [System.Serializable]
    public class MusicAudioClip
    {
        public Music music;
        public AudioClip clip;
        public float indVolume;
    }

    /* LIST OF SOUNDS */
    public enum Sound
    {
        laser,
        enemyLaser,
        doorClose,
        doorOpen,
        door,
        hold,
        blink,
        hit, // ENEMY HIT
        dying, // ENEMY DIE
        playerHit,
        step1,
        step2,
        metalStep1,
        buttonHover,
        buttonClick,
        batonSwing,
        heal,
        explosion,
        newGun,
        defaultBreak,
        glassBreak,
        defaultBreak2,
        smallBreak,
        metalBreak,
        revive,
        alarm,
        activateAlarm
    }
    [System.Serializable]
    public class SoundAudioClip
    {
        public Sound sound;
        public AudioClip clip;
        //individual volume for this sound. This is so that laser can have a separate volume than the steps
        public float indVolume;
    }
    //clips
    public SoundManager.SoundAudioClip[] soundArray;

    public SoundManager.MusicAudioClip[] musicArray;
    [field: SerializeField]
    public float DefaultVolume { get; private set; } // default volume for sound effects
    [field: SerializeField]
    public float MenuVolume { get; private set; } // default volume for menu sound effects

    public float volume;
    //pitch variable for potential upgrades
    private float pitch;

    /// <summary>
    /// Only the music source follows pitch changes live. Sound effects copy pitch when they are
    /// created, so sounds already playing keep their old pitch.
    /// </summary>
    public float Pitch { get { return pitch; } set { pitch = value; if (musicSource != null) {musicSource.pitch = value; } } }


    //timer will make sure that sounds like hold will not play too often. This is a dictionary of sounds currently on cooldown
    private Dictionary<Sound, float> timerDict;

    //music
    private GameObject musicPlayer;
    private AudioSource musicSource;
    MusicAudioClip musicSAC;
    public void playMusic(Music music)
    {
        // Unity treats a destroyed object as null, so a lost music object is rebuilt here. This
        // rebuilt one is not marked DontDestroyOnLoad, unlike the one made in Awake.
        if (musicPlayer == null)
        {
            musicPlayer = new GameObject("Music");
            musicSource = musicPlayer.AddComponent<AudioSource>();
        }
        // getSAC returns null for a track missing from musicArray, so every track passed here
        // needs an entry.
        musicSAC = getSAC(music);
        musicSource.clip = musicSAC.clip;
        // Final volume is the global volume times the clip's own volume, e.g. 0.8 * 0.5 = 0.4.
        musicSource.volume = volume * musicSAC.indVolume;
        musicSource.loop = true;
        musicSource.Play();
    }
    //change the volume of the sounds
    public void setVolume(float newVolume)
    {
        volume = newVolume;
        DefaultVolume = newVolume;
        // Menu sounds run at a quarter of the new volume, e.g. 0.8 gives 0.2.
        MenuVolume = newVolume / 4;
        Debug.Log(volume.ToString() + " " + DefaultVolume.ToString());
        // musicSAC stays null until playMusic has run once, so before that only the stored values
        // change.
        if (musicSAC != null) {
            musicSource.volume = newVolume * musicSAC.indVolume;
        }
    }
    /// <summary>
    /// The new value is not stored, so the next playMusic or setVolume recomputes from volume and
    /// overrides it.
    /// </summary>
    public void setMusicVolume(float newVolume)
    {
        if (musicSAC != null) {
            musicSource.volume = newVolume * musicSAC.indVolume;
        }
    }
    public void pauseMusic()
    {
        musicSource.Pause();
    }
    public void unpauseMusic()
    {
        musicSource.UnPause();
    }
    public void stopMusic()
    {
        musicSource.Stop();
    }
    //play the sound passed in as an argument at a position
    public void playSound(Sound sound, Vector2 position)
    {
        //check if the sound can play. For example, hold will not play if it was played too recently
        if (!canPlaySound(sound))
        {
            return;
        }
        GameObject soundObj = new GameObject("Sound");
        soundObj.transform.position = position;
        AudioSource audioSource = soundObj.AddComponent<AudioSource>();
        //get the clip, set some values
        SoundAudioClip audioClip = getSAC(sound);
        audioSource.clip = audioClip.clip;
        // Fully 3D sound with linear falloff that reaches silence at 100 units. Doppler is off so
        // moving objects don't bend the pitch.
        audioSource.maxDistance = 100f;
        audioSource.spatialBlend = 1f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.dopplerLevel = 0f;
        audioSource.volume = volume * audioClip.indVolume;
        audioSource.pitch = pitch;

        //hold sound has a decrease in volume near the end
        if (sound == Sound.hold)
        {
            // The coroutine runs on this manager, not on soundObj, so it outlives the source and
            // must check for null itself.
            StartCoroutine(decreaseVolume(audioSource));
        }
        audioSource.Play();

        //destroy the resulting object after
        Destroy(soundObj, audioSource.clip.length);
    }

    //decrease the volume, used for hold ability
    private IEnumerator decreaseVolume(AudioSource source)
    {
        if (source == null)
        {
            yield break;
        }
        //fade in and then fade out, decreasing the total volume
        float length = source.clip.length;
        // Frame-based fade: 40 steps up per second of clip, then 20 down. For a 0.5s clip at
        // volume 0.6, that is 20 frames of +0.03 then 10 frames of -0.06, ending at 0.
        float increaseAmount = source.volume / (length * 40);
        float decreaseAmount = source.volume / (length * 20);
        source.volume = 0;
        for (int i = 0; i < length * 40; i++)
        {
            //if the object is destroyed immediately, break
            if (source == null)
            {
                break;
            }
            source.volume += increaseAmount;
            yield return null;
        }
        for (int i = 0; i < length * 20; i++)
        {
            //if the object is destroyed immediately (which would be sound 0.3 seconds after start), break
            if (source == null)
            {
                break;
            }
            source.volume -= decreaseAmount;
            yield return null;
        }
    }

    //play a sound, but without position - so it's direct rather than within the world
    public void playSound(Sound sound)
    {
        if (!canPlaySound(sound))
        {
            return;
        }
        GameObject soundObj = new GameObject("Sound");
        AudioSource audioSource = soundObj.AddComponent<AudioSource>();
        //rest is same
        SoundAudioClip audioClip = getSAC(sound);
        audioSource.clip = audioClip.clip;
        audioSource.maxDistance = 100f;
        // spatialBlend 0 makes the sound 2D, so position and maxDistance have no effect.
        audioSource.spatialBlend = 0f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        audioSource.dopplerLevel = 0f;
        audioSource.volume = volume * audioClip.indVolume;
        audioSource.pitch = pitch;
        if (sound == Sound.hold)
        {
            StartCoroutine(decreaseVolume(audioSource));
        }
        audioSource.Play();
        Destroy(soundObj, audioSource.clip.length);
    }

    //make sure the step sounds don't play too fast - the faster the player, the higher the cooldown before a new sound is played
    private bool canPlaySound(Sound sound)
    {
        bool canPlay = true;
        //check to make sure that the sound hasn't played for a specific amount of time
        switch (sound)
        {
            case Sound.hold:
                canPlay = checkDict(sound, 0.3f);
                break;
            case Sound.step1:
                // Cooldown is 1 / (speed * deltaTime). Speed 50 with deltaTime 0.02 gives 1s. A
                // speed of 0 gives an infinite cooldown, so the step never plays.
                canPlay = checkDict(sound, 1 / (LevelInfo.Instance.getPlayerSpeed() * Time.deltaTime));
                break;
            case Sound.step2:
                canPlay = checkDict(sound, 1 / (LevelInfo.Instance.getPlayerSpeed() * Time.deltaTime));
                break;
        }
        return canPlay;
    }

    //a helper function to see if the dictionary has a value stored for a specific sound. Can pass in a variable argument 
    //e.x. sound step will have a timeDelay calculated from the player speed, hold will always have a timeDelay of 0.3s
    private bool checkDict(Sound sound, float timeDelay)
    {
        // Only sounds seeded in Awake can pass. Entries start at 0, so hold first plays once
        // Time.time passes 0.3.
        if (timerDict.ContainsKey(sound))
        {
            if (timerDict[sound] + timeDelay < Time.time)
            {
                // The timestamp moves only on success, so calls made during the cooldown don't
                // extend it.
                timerDict[sound] = Time.time;
                return true;
            }
            return false;
        }
        return false;
    }

    //helper function to get the audio clip from the array of audio clips
    private SoundAudioClip getSAC(Sound sound)
    {
        // Linear search where the first matching entry wins if a sound is listed twice.
        foreach (SoundAudioClip sac in soundArray)
        {
            if (sac.sound == sound)
            {
                return sac;
            }
        }
        Debug.LogError("Sound " + sound + " was not found.");
        return null;
    }
    private MusicAudioClip getSAC(Music music)
    {
        foreach (MusicAudioClip sac in musicArray)
        {
            if (sac.music == music)
            {
                return sac;
            }
        }
        Debug.LogError("Music " + music + " was not found.");
        return null;
    }
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(this);
            timerDict = new Dictionary<Sound, float>();
            timerDict[Sound.hold] = 0f;
            timerDict[Sound.step1] = 0f;
            timerDict[Sound.step2] = 0f;
            timerDict[Sound.metalStep1] = 0f;
            // Set before any playSound, since effects copy pitch at creation.
            pitch = 1f;
            musicPlayer = new GameObject("Music");
            musicSource = musicPlayer.AddComponent<AudioSource>();
            DontDestroyOnLoad(musicPlayer);
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }
}
