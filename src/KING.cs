/*
 * Tracks collected K, I, N and G letters. When all four are present, it enlarges
 * Gameplay.instance.mainPin by 1.5, plays a sound and starts a life counter at 0. A currentLife of
 * -1 means inactive. Update calls ResetKing once the counter reaches kingLifetimeInBalls, and
 * ResetKing restores the pin scale and letter images and empties the list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class KING : MonoBehaviour
{
	[HeaderAttribute ("Audio KING Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundKING;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventKING;
	
    public Color letterInactiveColor, letterActiveColor;

    public List<string> lettersCollected;

    public List<Sprite> inactiveSprites, activeSprites;
    public int kingLifetimeInBalls = 3, currentLife = -1;

    // Use this for initialization
    void Start () {
        // This replaces any list set in the Inspector, so collection always begins empty.
        lettersCollected = new List<string>();
    }
	
	// Update is called once per frame
	void Update () {
        if (currentLife >= kingLifetimeInBalls)
            ResetKing();

    }

    public void CheckLetters()
    {
        // Because Contains is used, order and duplicates do not matter: K, K, I, N, G still
        // matches.
        if (lettersCollected.Contains("K")
            && lettersCollected.Contains("I")
            && lettersCollected.Contains("N")
            && lettersCollected.Contains("G"))
        {
            Gameplay.instance.mainPin.transform.localScale = Vector3.one * 1.5f;
            AUDIO_PlayOneShot(m_eventKING, m_soundKING);
            currentLife = 0;

            // Clearing the list means the next activation needs all four letters again.
            lettersCollected = new List<string>();
        }
    }

    public void ResetKing()
    {
        Gameplay.instance.mainPin.transform.localScale = Vector3.one;

        // Setting -1 keeps Update from calling ResetKing again on the next frame.
        currentLife = -1;
        lettersCollected = new List<string>();
        transform.Find("Image_K").GetComponent<Image>().color = letterInactiveColor;
        transform.Find("Image_I").GetComponent<Image>().color = letterInactiveColor;
        transform.Find("Image_N").GetComponent<Image>().color = letterInactiveColor;
        transform.Find("Image_G").GetComponent<Image>().color = letterInactiveColor;

        // inactiveSprites must hold at least four entries, in K, I, N, G order.
        transform.Find("Image_K").GetComponent<Image>().sprite = inactiveSprites[0];
        transform.Find("Image_I").GetComponent<Image>().sprite = inactiveSprites[1];
        transform.Find("Image_N").GetComponent<Image>().sprite = inactiveSprites[2];
        transform.Find("Image_G").GetComponent<Image>().sprite = inactiveSprites[3];

        Gameplay.instance.bs.AddLettersToSpawnList();
    }

    public void RescaleKing()
    {
          
    }

	/// <summary>
	/// Creates a new FMOD instance per call, positions it at this GameObject, starts it and
	/// releases it so FMOD frees it once playback ends; an empty event path only logs a warning.
	/// </summary>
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
