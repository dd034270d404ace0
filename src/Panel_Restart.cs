/*
 * The restart panel shown when a run ends. On each enable it shows the current level, turns on all
 * of its optional reward buttons and hides one of them. Its button handlers restart play, request
 * rewarded ads, open a store page, share the score or reload the scene, all through the shared
 * Gameplay.instance object and its bs, mb, king, ua and iaps members. Each handler first plays the
 * tap sound. RestartButton clears the run state and waits for StartNewLevel to finish before it
 * hides the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using FMODUnity; // AUDIO

public class Panel_Restart : MonoBehaviour
{
    public Text stageTextNo;
    /// <summary>
    /// Optional reward buttons. ExtraCherry, X2Powerup and OnEnable find their buttons here by
    /// GameObject name, so the names "Button_ExtraCherry" and "Button_X2Powerups" must match
    /// exactly. If a name isn't found, FindIndex returns -1 and the indexer throws.
    /// </summary>
    public List<GameObject> randButtons;
    /// <summary>
    /// On any platform other than Android or iPhone, both Rate and ShareScore also use this link.
    /// </summary>
    public string rateURLAndroid;
    public string rateURLIOS;

    // AUDIO
    [Header("Audio UI Tap Sound")]
    [EventRef]
    [SerializeField] internal string m_soundUI_Tap;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventUI_Tap;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// UI button events can only call void methods, so this wrapper starts the RestartButton
    /// coroutine for them.
    /// </summary>
    public void RestartButtonWrapper()
    {
        StartCoroutine(RestartButton());
    }

    /// <summary>
    /// The old run is cleared first: spawned objects, the revive and cherry flags, and the king's
    /// state. Only then does the next level start.
    /// </summary>
    public IEnumerator RestartButton()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        Gameplay.instance.bs.ClearObjects();
        Gameplay.instance.revived = false;
        Gameplay.instance.cherryReward = false;
        // The new start count is saved to PlayerPrefs straight away, so it is kept even if the app
        // closes before the next save.
        Gameplay.instance.mb.gameStartedCount += 1;
        Gameplay.instance.king.ResetKing();
        PlayerPrefs.SetInt("GameStartedCount", Gameplay.instance.mb.gameStartedCount);
        // While timeScale is 0, scaled waits and physics stall, so it is set back to 1 before the
        // new level's coroutine runs.
        Time.timeScale = 1f;
        // s_fastStart chooses between resuming from part of the saved best level and starting
        // again at level 1.
        if (Gameplay.instance.s_fastStart)
        {
            // Fast start resumes at 60% of the best level, rounded down, and never below level 1.
            // For example, a best of 17 gives level 10, and a best of 1 or none gives level 1.
            int no = Mathf.Max(1, Mathf.FloorToInt(0.6f * PlayerPrefs.GetInt("HighestLevel", 0)));
            yield return StartCoroutine(Gameplay.instance.StartNewLevel(no));
        }
        else
        {
            yield return StartCoroutine(Gameplay.instance.StartNewLevel(1));
        }
        // The panel hides only after StartNewLevel's coroutine has finished. Deactivating this
        // GameObject earlier would stop the coroutines started on it.
        gameObject.SetActive(false);
        yield break;
    }

    /// <summary>
    /// The cherry flag is set and this button is hidden before the ad starts, so this panel offers
    /// the cherry reward only once. The reward kind is stored on ua before ShowRewardedAd is
    /// called.
    /// </summary>
    public void ExtraCherry()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        Gameplay.instance.cherryReward = true;
        randButtons[randButtons.FindIndex(x => x.name == "Button_ExtraCherry")].SetActive(false);
        Gameplay.instance.ua.adReward = UnityAds.AdReward.Cherry;
        Gameplay.instance.ua.ShowRewardedAd();
    }

    /// <summary>
    /// Unlike the cherry and X2 handlers, this one leaves its button visible.
    /// </summary>
    public void FastStart()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        Gameplay.instance.ua.adReward = UnityAds.AdReward.FastStart;
        Gameplay.instance.ua.ShowRewardedAd();
    }

    public void X2Powerup()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        Gameplay.instance.ua.adReward = UnityAds.AdReward.X2Powerup;
        randButtons[randButtons.FindIndex(x => x.name == "Button_X2Powerups")].SetActive(false);
        Gameplay.instance.ua.ShowRewardedAd();
    }

    /// <summary>
    /// iPhone opens rateURLIOS. Android and every other platform open rateURLAndroid.
    /// </summary>
    public void Rate()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL(rateURLAndroid);
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Application.OpenURL(rateURLIOS);
        }
        else
        {
            Application.OpenURL(rateURLAndroid); 
        }
    }

    /// <summary>
    /// The level text is refreshed on each show. The X2 button is hidden if the X2 powerup is
    /// already active, or if powerups are still locked, meaning fewer boss wins than
    /// powerUpUnlockInts[0] and no unlock purchase. For example, with a threshold of 3, one boss
    /// win and no purchase, X2 is hidden. Otherwise Random.Range picks an index from 0 to Count-1,
    /// because the integer upper bound is exclusive, and that button is hidden.
    /// </summary>
    public void OnEnable()
    {
        stageTextNo.text = Gameplay.instance.currLevel.ToString();

        foreach (GameObject button in randButtons)
        {
            button.SetActive(true);
        }
        if (Gameplay.instance.bs.s_x2Powerups == true || (Gameplay.instance.s_bossFightsWon < Gameplay.instance.bs.powerUpUnlockInts[0] && Gameplay.instance.iaps.s_unlockPowerups == false))
        {
            randButtons[randButtons.FindIndex(x => x.name == "Button_X2Powerups")].SetActive(false);
        }
        else
        {
            int randIndex = Random.Range(0, randButtons.Count);
            randButtons[randIndex].SetActive(false);
        }

    }

    public void HomeButton()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        // Reloading the active scene by name discards every object in it, along with the state
        // those objects held.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Each call creates a new FMOD instance for the event path, places it at this object, starts
    /// it and releases it. The release lets FMOD free the instance when playback ends, so taps that
    /// overlap each play in full. An empty path logs a warning and plays nothing.
    /// </summary>
    void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = FMODUnity.RuntimeManager.CreateInstance(audioName);
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(gameObject));
            audioEvent.start();
            audioEvent.release();
        }
        else
            Debug.LogWarning("AUDIO: Missing audio event!", this);
    }

    public void ShareScore()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        // The level in the message comes from the saved "LastGameHighestLevel" value, or 0 if none
        // is saved, not from currLevel. The store link follows it on a new line.
        var shareMessage = "I just reached level " + PlayerPrefs.GetInt("LastGameHighestLevel", 0).ToString() + "! Can you beat it?";
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            new NativeShare().SetText(shareMessage + System.Environment.NewLine + rateURLIOS).Share();
        }
        else if (Application.platform == RuntimePlatform.Android)
        {
            new NativeShare().SetText(shareMessage + System.Environment.NewLine + rateURLAndroid).Share();
        }
        else
        {
            new NativeShare().SetText(shareMessage + System.Environment.NewLine + rateURLAndroid).Share();
        }
    }

}
