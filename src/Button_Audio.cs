/*
 * Keeps the sound icon and the FMOD mute state in step with the "AudioOn" PlayerPrefs flag, which
 * defaults to 1 (on). RefreshIcon applies the saved flag, and ToggleAudio flips it and stores it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Button_Audio : MonoBehaviour
{
	public Sprite	audioOn;
	public Sprite	audioOff;
	public Image	audioIcon;
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{
		// Because the flag is reapplied every frame, any change to it shows up here by the next
		// frame.
		RefreshIcon ();
	}

    public void RefreshIcon()
    {
        if (PlayerPrefs.GetInt("AudioOn", 1) == 1)
        {
            FMODUnity.RuntimeManager.MuteAllEvents(false);

            audioIcon.sprite = audioOn;
        }
        else
        {
            FMODUnity.RuntimeManager.MuteAllEvents(true);

            audioIcon.sprite = audioOff;
        }
    }
	public void ToggleAudio ()
	{
        if (PlayerPrefs.GetInt("AudioOn", 1) == 1)
        {
            FMODUnity.RuntimeManager.MuteAllEvents(true);

            PlayerPrefs.SetInt ("AudioOn", 0);
            audioIcon.sprite = audioOff;
        }
        else
        {
            FMODUnity.RuntimeManager.MuteAllEvents(false);

            PlayerPrefs.SetInt ("AudioOn", 1);
            audioIcon.sprite = audioOn;
        }
	}
}
