/*
 * Closes the shared pop-up. It sets the time scale back to normal, hides the pop-up held by
 * Gameplay.instance.mb, and plays a tap sound at this object's position.
 */
using UnityEngine;
using UnityEngine.UI;

public class Button_PopUpClose : MonoBehaviour
{
    [Header("Audio UI Tap Sound")]
    [FMODUnity.EventRef]
    [SerializeField]
    internal string m_soundUI_Tap = null;
    [SerializeField]
    internal FMOD.Studio.EventInstance m_eventUI_Tap;

    // Use this for initialization
    void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	public void ClosePopUp ()
	{
		// Setting the time scale back to 1 makes gameplay run at normal speed even if it was
		// slowed or stopped while the pop-up was open.
		Time.timeScale = 1.0f;

		Gameplay.instance.mb.popUp.SetActive (false);

        AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
    }

    private void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = FMODUnity.RuntimeManager.CreateInstance(audioName);
            audioEvent.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.gameObject));
            audioEvent.start();
            audioEvent.release();
        }
        else
        {
            Debug.LogWarning("AUDIO: Missing audio event!", this);
        }
    }
}
