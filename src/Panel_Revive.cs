/*
 * The revive offer panel. Update keeps the level label in step with currLevel. MoreBalls either
 * requests a rewarded ad marked as Revive or, when s_removeAds is set, revives at once. NoThanks
 * ends the game and hides the panel. Each button plays the tap sound through a new FMOD instance
 * that is released once it starts.
 */
using UnityEngine;
using UnityEngine.UI;
using FMODUnity; // AUDIO

public class Panel_Revive : MonoBehaviour
{
    [Header("Audio UI Tap Sound")]
    [EventRef]
    [SerializeField] internal string m_soundUI_Tap;
    [SerializeField] internal FMOD.Studio.EventInstance m_eventUI_Tap;

    public Text stageNoText;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // The label is rewritten every frame, so it follows currLevel for as long as the panel is
        // active.
        stageNoText.text = Gameplay.instance.currLevel.ToString();
    }

    public void MoreBalls()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        // Players who have removed ads skip the ad and are revived directly.
        if (Gameplay.instance.s_removeAds == false)
        {
            Gameplay.instance.ua.adReward = UnityAds.AdReward.Revive;
            Gameplay.instance.ua.ShowRewardedAd();
        }
        else
        {
            Gameplay.instance.Revive();
        }
    }

    public void NoThanks()
    {
        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        Gameplay.instance.GameOver();
        // GameOver runs while this panel is still active; the panel hides itself afterwards.
        gameObject.SetActive(false);
    }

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

}
