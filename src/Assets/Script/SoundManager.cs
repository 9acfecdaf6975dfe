/*
 * Plays short sound effects and one looping music track through a singleton. Effects go from the
 * static play overloads into _playSoundEffect, which adds the "_sound" suffix, loads the clip from
 * Resources/Sounds and passes it to PlayAudioClip; that method spawns a throwaway GameObject with
 * its own AudioSource and destroys it after the chosen duration. When bShouldCheck is set, the
 * effect's name sits in playingSoundDic for a while, and repeats during that window are dropped.
 * Music uses one AudioSource, created on demand by init, and currBgmName both stops the same track
 * from reloading and gates resumeBGM. bMute blocks new effects and music but leaves whatever is
 * already playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
public class SoundManager : Singleton<SoundManager>
{
    #region variables

    public AudioSource musicSource;
    public bool bMute = false;
    string currBgmName;

    /// <summary>
    /// Keys are effect names that already carry the "_sound" suffix. Only whether a key is present
    /// matters; the bool value is never read.
    /// </summary>
    Dictionary<string, bool> playingSoundDic = new Dictionary<string, bool>();
    #endregion

    #region init
    protected SoundManager() { }

    /// <summary>
    /// Runs from _playBGM when musicSource is null, so the music source is added to this
    /// singleton's own GameObject on first use.
    /// </summary>
    void init()
    {
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
    }
    #endregion

    #region messages
    #endregion

    #region querying
    #endregion

    #region customization
    public static void playError()
    {
        play("error");
    }

    public static void playClickButton()
    {
        play("beep");
    }

    /// <summary>
    /// bShouldCheck is on with a factor of 0.02, so repeats are blocked for only 2% of the clip
    /// length; a 0.5 s clip gives a 0.01 s window.
    /// </summary>
    public static void playPickUp()
    {
        var camPos = Camera.main.transform.position;
        play("pickup", camPos, 0f, -1f, true, 0.02f);
    }

    public static void playJump()
    {
        var camPos = Camera.main.transform.position;
        play("jump", camPos, 0f, -1f, true, 0.02f);
    }

    public static void play(string soundEffectName, float pitchOffset = 0f, bool bShouldCheck = false)
    {
        var camPos = Camera.main.transform.position;
        play(soundEffectName, camPos, pitchOffset, -1f, bShouldCheck);
    }

    /// <summary>
    /// An empty or null name only logs a warning and plays nothing.
    /// </summary>
    public static void play(string soundEffectName, Vector3 pos, float pitchOffset = 0f,
                            float duration = -1f, bool bShouldCheck = false, float playingDurFactor = 0.5f)
    {
        if (!string.IsNullOrEmpty(soundEffectName))
            Instance._playSoundEffect(soundEffectName, pos, pitchOffset, duration, bShouldCheck, playingDurFactor);
        else
            MyUtils.logWarning("soundEffectName is null!");
    }

    void _playSoundEffect(string soundEffectName, Vector3 pos, float pitchOffset = 0f, 
                            float duration = -1f, bool bShouldCheck = false, float playingDurFactor = 0.5f)
    {
        if (!Instance.bMute)
        {
            // The suffix is added before the duplicate check, so the check uses the same key that
            // addPlayingSound stores.
            if (!soundEffectName.EndsWith("_sound"))
                soundEffectName += "_sound";

            if (!bShouldCheck || (bShouldCheck && !isAlreadyPlaying(soundEffectName)))
            {
                var soundEffect = Resources.Load("Sounds/" + soundEffectName) as AudioClip;
                if (soundEffect != null)
                {
                    // Only the caller's x and y are kept; the sound object is placed at the
                    // camera's depth.
                    pos.z = Camera.main.transform.position.z;

                    var vol = UserPref.getSFXVolume();
                    // A negative duration means the clip's full length, and that same value also
                    // sets the throttle window below.
                    if (duration < 0f)
                        duration = soundEffect.length;

                    PlayAudioClip(soundEffect, pos, vol, pitchOffset, duration);

                    if (bShouldCheck)
                    {
                        addPlayingSound(soundEffectName);
                        // Worked example: with duration 2 s and factor 0.5, the same effect is
                        // ignored for 1 s after it starts.
                        StartCoroutine(removePlayingSound(soundEffectName, duration * playingDurFactor));
                    }
                }
                else
                    MyUtils.logWarning("cannot get the clip data! soundEffectName: "+ soundEffectName);
            }
        }
    }

    bool isAlreadyPlaying(string soundEffectName)
    {
        return playingSoundDic.ContainsKey(soundEffectName);
    }

    void addPlayingSound(string soundEffectName)
    {
        if (!playingSoundDic.ContainsKey(soundEffectName))
            playingSoundDic.Add(soundEffectName, true);
    }

    /// <summary>
    /// If the key has already been removed, the coroutine does nothing.
    /// </summary>
    IEnumerator removePlayingSound(string soundEffectName, float delay)
    {
        yield return new WaitForSeconds(delay);
        if (playingSoundDic.ContainsKey(soundEffectName))
            playingSoundDic.Remove(soundEffectName);
    }

    /// <summary>
    /// Each call creates its own GameObject, so effects that overlap do not cut each other off.
    /// </summary>
    public static AudioSource PlayAudioClip(AudioClip clip, Vector3 position, float volume, 
                                            float pitchOffset = 0f, float duration = -1f)
    {
        //play audioclip
        if (clip != null)
        {
            GameObject audioObject = new GameObject("One shot audio");
            audioObject.transform.position = position;

            AudioSource audioSource = audioObject.AddComponent<AudioSource>();
            audioSource.clip = clip;
            audioSource.volume = volume;

            //set pitch offset
            if (pitchOffset > 0f)
            {
                // With a pitchOffset of 0.1, the pitch is picked between 0.9 and 1.1. An offset of
                // zero or less leaves the pitch at its default.
                float minPitch = 1 - pitchOffset;
                float maxPitch = 1 + pitchOffset;
                audioSource.pitch = MyUtils.randomWithin(minPitch, maxPitch);
            }

            audioSource.Play();

            if (duration < 0f)
                duration = clip.length;
            // A duration shorter than the clip cuts the sound off early.
            Destroy(audioObject, duration);
            return audioSource;
        }

        MyUtils.logWarning("clip is null!");
        return null;
    }

    /// <summary>
    /// Calls Play again on the existing music source. It only warns if no track has been started or
    /// if clearCurrBgmName has run.
    /// </summary>
    public static void resumeBGM()
    {
        var currBgmName = Instance.currBgmName;

        if (currBgmName != null)
        {
            var audioSource = Instance.musicSource;
            if (audioSource != null)
                audioSource.Play();
        }
        else
            MyUtils.logWarning("currBgmName is null!");
    }

    public static void playBGM_Main()
    {
        // The stored index picks the track; for example, index 2 plays "BGM_game2".
        int index = UserPref.getBGMMainIndex();
        var bgmName = "BGM_game" + index;
        Instance._playBGM(bgmName);
    }

    public static void playBGM(string bgmName)
    {
        Instance._playBGM(bgmName);
    }

    public static void stopBGM()
    {
        Instance._stopBGM();
    }

    void _playBGM(string bgmName)
    {
        if (!Instance.bMute)
        {
            // If the requested track is already current, nothing is reloaded or restarted;
            // clearCurrBgmName removes this guard.
            if (bgmName != currBgmName)
            {
                var audioSource = Instance.musicSource;
                if (audioSource == null)
                {
                    init();
                    audioSource = Instance.musicSource;
                }

                if (audioSource != null)
                {
                    var vol = UserPref.getBGMVolume();
                    audioSource.clip = Resources.Load("BGMs/" + bgmName) as AudioClip;
                    audioSource.volume = vol;
                    audioSource.Play();

                    // The name is recorded only after Play, so a call made while muted leaves
                    // currBgmName unchanged.
                    currBgmName = bgmName;
                }
                else
                    MyUtils.logWarning("there is no music source...");
            }
        }
    }

    void _stopBGM()
    {
        var audioSource = Instance.musicSource;
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Sets the volume straight on the source without reading UserPref, so the change is immediate
    /// and lasts until the next _playBGM.
    /// </summary>
    public static void setBGMVolume(float val)
    {
        var audioSource = Instance.musicSource;
        if (audioSource != null)
        {
            audioSource.volume = val;
        }
    }

    public void clearCurrBgmName() { currBgmName = null; }
    #endregion
}
