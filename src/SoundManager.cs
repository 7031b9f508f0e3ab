/*
 * Keeps one audio controller alive across scene loads and switches a music source and a
 * sound-effect source on or off from flags held in DataStorage. UpdateAudio must run before any
 * play, pause or toggle call, because it is what finds both AudioSource references. UpdateButtons
 * shows the same flags on tagged button sprites. Toggling a source writes its new state back to
 * DataStorage and refreshes both. Losing focus saves data and schedules a repeating notification.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour {

    public static SoundManager instance;

    [Header("One Shot")]
    public AudioClip ClickSound;
    public AudioClip Alarm;
    public AudioClip Telephone;

    [Header("Background")]
    public AudioClip HomeBg;
    public AudioClip cafe;
    public AudioClip airport;
    public AudioClip plane;
    public AudioClip hotel;
    public AudioClip party;
    public AudioClip venice;

    [Header ("Button Sprites")]
    public Sprite sound_On;
    public Sprite sound_Off;
    public Sprite music_On;
    public Sprite music_Off;

    GameObject soundButton;
    GameObject musicButton;

    AudioSource soundEnabler;
    AudioSource musicEnabler;

    /// <summary>
    /// The first instance to start becomes the shared one and survives scene loads. Any later copy
    /// destroys its whole GameObject, so each scene can carry one without doubling the audio.
    /// </summary>
    void Start()
    {
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this);
        }
        else
            DestroyImmediate(this.gameObject);
    }

    public void UpdateAudio()
    {
        musicEnabler = GetComponent<AudioSource>();
        // Effects play from the source on the object tagged "Manager", while music uses this
        // object's own source, so each can be silenced on its own.
        soundEnabler = GameObject.FindGameObjectWithTag("Manager").gameObject.GetComponent<AudioSource>();

        if (DataStorage.instance.music_Settings)
            musicEnabler.enabled = true;
        else
            musicEnabler.enabled = false;

        if (DataStorage.instance.sound_Settings)
            soundEnabler.enabled = true;
        else
            soundEnabler.enabled = false;
    }

    public void UpdateButtons()
    {
        soundButton = GameObject.FindGameObjectWithTag("Sound").gameObject;
        musicButton = GameObject.FindGameObjectWithTag("Music").gameObject;

        if (DataStorage.instance.music_Settings)
        {
            // Sprites are left alone in the game scene, but both tagged buttons are still looked
            // up above. The Sound and Music tags must therefore exist in every scene where this
            // runs.
            if (SceneManager.GetActiveScene().name != Constants.GAME_SCENE)
                musicButton.GetComponent<Image>().sprite = music_On;
        }
        else
        {
            if (SceneManager.GetActiveScene().name != Constants.GAME_SCENE)
                musicButton.GetComponent<Image>().sprite = music_Off;
        }

        if (DataStorage.instance.sound_Settings)
        {
            if (SceneManager.GetActiveScene().name != Constants.GAME_SCENE)
                soundButton.GetComponent<Image>().sprite = sound_On;
        }
        else
        {
            if (SceneManager.GetActiveScene().name != Constants.GAME_SCENE)
                soundButton.GetComponent<Image>().sprite = sound_Off;
        }
    }

    public void OnSoundButtonClicked()
    {
        // The source is flipped first and the stored flag is set from its new state, so
        // DataStorage and the source agree before both are refreshed.
        soundEnabler.enabled = !soundEnabler.enabled;
        if (soundEnabler.enabled)
            DataStorage.instance.sound_Settings = true;
        else
            DataStorage.instance.sound_Settings = false;

        UpdateAudio();
        UpdateButtons();
    }

    public void OnMusicButtonClicked()
    {
        musicEnabler.enabled = !musicEnabler.enabled; // switch on and off
        if (musicEnabler.enabled)
            DataStorage.instance.music_Settings = true;
        else
            DataStorage.instance.music_Settings = false;

        UpdateAudio();
        UpdateButtons();
    }

    public void PlaySound(AudioClip newClip)
    {
        // PlayOneShot lets effects overlap without replacing the source's clip.
        if(soundEnabler.enabled)
        soundEnabler.PlayOneShot(newClip);
    }

    public void PlayMusic(AudioClip newClip)
    {
        if (musicEnabler.enabled)
        {
            musicEnabler.clip = newClip;
            musicEnabler.Play();
        }
    }

    /// <summary>
    /// Several names share a clip; for example, BG_RECEPTION and BG_HOUSE both select hotel. A name
    /// that matches none of them keeps the current clip and plays it again.
    /// </summary>
    public void PlayMusic(string clipName)
    {
        if (musicEnabler.enabled)
        {
            if (clipName == Constants.BG_CAFE || clipName == Constants.BG_CAFE_ENTRANCE)
                musicEnabler.clip = cafe;
            else if (clipName == Constants.BG_ROOM || clipName == Constants.BG_HOTEL_ROOM || clipName == Constants.BG_RECEPTION || clipName == Constants.BG_HOUSE || clipName == Constants.BG_HOTEL)
                musicEnabler.clip = hotel;
            else if (clipName == Constants.BG_PARTY)
                musicEnabler.clip = party;
            else if (clipName == Constants.BG_AIRPORT)
                musicEnabler.clip = airport;
            else if (clipName == Constants.BG_INSIDE_PLANE)
                musicEnabler.clip = plane;
            else if (clipName == Constants.BG_VENICE || clipName == Constants.BG_BOUTIQUE || clipName == Constants.BG_GONDOLA)
                musicEnabler.clip = venice;

            musicEnabler.Play();
        }
    }

    public void PauseMusic()
    {
        musicEnabler.Pause();
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
        }
        else
        {
            // Data is saved before the notification is scheduled. A failure while scheduling is
            // only logged, so the save still stands.
            SaveLoadData.Save();
            try
            {
                LocalNotification.instance.SetNotificationWithRepeat();
            }
            catch(System.Exception ex)
            {
                Debug.Log(ex.Message);
            }
        }
    }
}
