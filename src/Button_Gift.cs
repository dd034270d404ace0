/*
 * Drives a gift button from a timer kept on Gameplay. Each frame, Update caps the elapsed gift
 * time at its maximum, shows the time left as minutes and seconds, and blinks the button while the
 * gift is ready. Pressing the button calls GiveGiftWrapper. Its GiveGift coroutine checks that the
 * gift is ready, resets the timer, adds a random cherry reward and stores both values in
 * PlayerPrefs. It then runs GiveCherries and DestroyCherries in that order, and every wait uses
 * real time.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using FMODUnity;

public class Button_Gift : MonoBehaviour {
	[Header ("Audio Gift Sound")]
	[SerializeField, EventRef]
	internal string m_soundGift = null;
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventGift = new FMOD.Studio.EventInstance ();

	[Header ("Audio Gift End Sound")]
	[SerializeField, EventRef]
	internal string m_soundGiftEnd = null;
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventGiftEnd = new FMOD.Studio.EventInstance ();

	public GameObject panelGift;
	public GameObject cherryImage;
	public GameObject cherryText;

	public Color normalColor;
	public Color activeColor;
	public Image image;

	public float blinkTime = 0.5f;
	bool blinking;

	public Transform cherryMoveToTarget;

	public Text timeText;
	private int currentTimeLeft;

	public Collider giftSpawnArea;

	void Start () {
		image = GetComponent<Image>();
	}
	
	void Update () {
		if (Gameplay.instance.s_currGiftTime >= Gameplay.instance.maxGiftTime) {
			// Blink starts only from the normal colour when no blink is running, so one cycle ends
			// before the next begins. Update keeps restarting it while the gift stays ready.
			if (image.color == normalColor && !blinking) {
				StartCoroutine (Blink ());
			}
		} else {
			image.color = normalColor;
		}

		if (Gameplay.instance.s_currGiftTime >= Gameplay.instance.maxGiftTime) {
			Gameplay.instance.s_currGiftTime = Gameplay.instance.maxGiftTime;
		}

		currentTimeLeft = Gameplay.instance.maxGiftTime - Gameplay.instance.s_currGiftTime;
		
		if (currentTimeLeft <= 0) {
			currentTimeLeft = 0;
			timeText.gameObject.SetActive (false);
		} else {
			timeText.gameObject.SetActive (true);

		}

		// Integer division gives whole minutes and the remainder gives seconds, so 125 seconds
		// left shows as "02:05".
		timeText.text = Mathf.FloorToInt(currentTimeLeft / 60).ToString("00") + ":" +(currentTimeLeft % 60).ToString("00");
	}

	// A blink stopped by the menu's deactivation may start again once the menu is back.
	void OnDisable () {
		blinking = false;
	}

	/// <summary>
	/// One blink takes two blinkTime waits, so 0.5 gives a one-second cycle. The colour always ends
	/// back at normalColor, which lets Update start the next cycle.
	/// </summary>
	public IEnumerator Blink () {
		blinking = true;
		yield return new WaitForSecondsRealtime (blinkTime);
		image.color = activeColor;
		yield return new WaitForSecondsRealtime (blinkTime);
		image.color = normalColor;
		blinking = false;

	}

	public void GiveGiftWrapper () {

		StartCoroutine (GiveGift ());
	}

	public IEnumerator GiveGift () {
		if (Gameplay.instance.s_currGiftTime >= Gameplay.instance.maxGiftTime) {
			AUDIO_PlayOneShot (m_eventGift, m_soundGift);
			Gameplay.instance.s_currGiftTime = 0;

			panelGift.SetActive (true);

			// The integer overload excludes the upper bound, so the reward is between 53 and 117
			// cherries.
			int rand = UnityEngine.Random.Range (53, 118);
			Gameplay.instance.s_currCherryCount += rand;
			PlayerPrefs.SetInt ("CurrCherryCount", Gameplay.instance.s_currCherryCount);
			PlayerPrefs.SetInt ("currGiftTime", 0);


			// Yielding on each nested coroutine keeps the panel open until both spawning and
			// clean-up have finished.
			yield return StartCoroutine (GiveCherries (rand));

			yield return new WaitForSecondsRealtime (0.2f); 

			yield return StartCoroutine (DestroyCherries (rand));

			panelGift.SetActive (false);
		}	

		yield return new WaitForSecondsRealtime (0.01f);
	}

	public IEnumerator GiveCherries (int count) {


		for (int c = 0; c < count; c++) {

			// Picks a random point within the x and y extent of the collider's world-space bounds.
			// That point is then converted to screen coordinates to place the UI image.
			Vector2 pos = new Vector2 (UnityEngine.Random.Range (giftSpawnArea.bounds.min.x, giftSpawnArea.bounds.max.x), UnityEngine.Random.Range (giftSpawnArea.bounds.min.y, giftSpawnArea.bounds.max.y));

			GameObject cherry = Instantiate (cherryImage, UnityEngine.Camera.main.WorldToScreenPoint(pos) , Quaternion.identity);
			cherry.transform.SetParent (panelGift.transform);

			iTween.ScaleTo (cherry, (iTween.Hash ("scale", Vector3.one * 1.1f, "easetype", iTween.EaseType.easeOutExpo, "time", 1, "ignoretimescale", true)));

			// Spawns one cherry per 0.01 real seconds, so a reward of 100 takes at least one
			// second before the final half-second pause.
			yield return(new WaitForSecondsRealtime(0.01f));
		}

		yield return new WaitForSecondsRealtime (0.5f);

	}

	public IEnumerator DestroyCherries (int count) {
		// Acts on every object tagged Cherry in the scene, not only the ones made by GiveCherries.
		foreach (GameObject cherry in GameObject.FindGameObjectsWithTag("Cherry")) {
			cherry.GetComponent<Image> ().CrossFadeAlpha (0, 0.5f, true);
		}

		foreach (GameObject cherry in GameObject.FindGameObjectsWithTag("Cherry")) {
			Destroy (cherry);
		}

		Transform canvas = GameObject.Find ("Canvas").transform;

		Gameplay.instance.cherryMenuText.text = Gameplay.instance.s_currCherryCount.ToString();
		Gameplay.instance.cherryShopText.text = Gameplay.instance.s_currCherryCount.ToString();

		GameObject text = Instantiate (cherryText, Vector3.zero, Quaternion.identity);
		text.transform.SetParent (canvas);
		text.GetComponent<RectTransform> ().anchoredPosition = Vector2.zero;
		text.GetComponent<Text> ().text = "+" + count.ToString ();

		AUDIO_PlayOneShot (m_eventGiftEnd, m_soundGiftEnd);

		yield return new WaitForSecondsRealtime (1.5f);

		Destroy (text);
		GameObject.Find ("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager> ().Save ();

	}


	/// <summary>
	/// Creates a fresh instance from the event path on each call, and reassigning the parameter
	/// leaves the caller's field unchanged. Releasing the instance right after start lets FMOD free
	/// it once playback ends.
	/// </summary>
	private void AUDIO_PlayOneShot(FMOD.Studio.EventInstance audioEvent, string audioName)
	{
		if (audioName.Length > 0)
		{
			audioEvent = FMODUnity.RuntimeManager.CreateInstance(audioName);
			audioEvent.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
			audioEvent.start();
			audioEvent.release();
		}
		else
		{
			Debug.LogWarning("AUDIO: Missing audio event!", this);
		}
	}
}
