/*
 * Drives the main menu. It toggles the main menu, the HUD and the challenge, power-ups, shop and
 * settings panels, starts a game or reloads the scene, and plays FMOD UI sounds. Button scales
 * captured in Awake are restored in OnEnable. Update pulses the power-ups button colour after two
 * boss fights are won, until the power-ups page has been opened once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuButtons : MonoBehaviour
{
    public GameObject mainMenu, hud, spritesFG, challengePanel, powerupsPanel, shopPanel, settingsPanel, bottomRowMenu, popUp;

    public BallSpawn bs;
    public GameObject challengeButtonGrid;

    public Image powerUpsButton;

    public Color normalColor, activeColor;
    
	[HeaderAttribute ("Audio UI Tap Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundUI_Tap;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventUI_Tap;

	[HeaderAttribute ("Audio Login Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundLogin;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventLogin;

	[HeaderAttribute ("Audio UI Close Sound")]
	[SerializeField]
	[FMODUnity.EventRef]
	internal string m_soundUI_Close;
	
	[SerializeField]
	internal FMOD.Studio.EventInstance m_eventUI_Close;
	
    public Vector3 iniScalePlayButton, iniScaleChallengeButton;
    public GameObject playButton, challengeButton, buttonBuy, buttonUnlockWithVideo;

    public Color unlockedItemColor, lockedItemColor;
    
    /// <summary>
    /// Mirrors the GameStartedCount PlayerPrefs key; PlayButton increments both.
    /// </summary>
    public int gameStartedCount;

    public GameObject selectionBox, selectionBoxInstance;
    public GameObject selectionCircle;
    public float blinkTime = 0.5f;
    /// <summary>
    /// True while Blink runs, so Update never starts overlapping coroutines.
    /// </summary>
    bool blinking;

    void Awake()
    {
        // Awake runs before OnEnable, so these scales exist by the time OnEnable restores them.
        gameStartedCount = PlayerPrefs.GetInt("GameStartedCount", 0);

        iniScalePlayButton = playButton.transform.localScale;
        iniScaleChallengeButton = challengeButton.transform.localScale;
    }

    public void Start()
    {
		AUDIO_PlayOneShot(m_eventLogin, m_soundLogin);
    }
    
    /// <summary>
    /// One pulse takes two blinkTime waits, which is 1 second at the default 0.5. Realtime waits
    /// keep it running when Time.timeScale is 0.
    /// </summary>
    public IEnumerator Blink(Image input)
    {
        blinking = true;
        yield return new WaitForSecondsRealtime(blinkTime);
        input.color = activeColor;

        yield return new WaitForSecondsRealtime(blinkTime);
        input.color = normalColor;
        blinking = false;
    }
    
    /// <summary>
    /// Starts a new pulse each time the previous one ends, repeating until OpenPowerupsPanel stores
    /// PowerUpsPageOpened as 1.
    /// </summary>
    void Update()
    {
        // Blinking powerups selector
        if (Gameplay.instance.s_bossFightsWon >= 2 && powerUpsButton.color == normalColor && !blinking && PlayerPrefs.GetInt("PowerUpsPageOpened", 0) == 0)
            StartCoroutine(Blink(powerUpsButton));
    }

    public void OnEnable()
    {
        // Resets any shrink left by an OnTapDown that had no matching OnTapUp.
        playButton.transform.localScale = iniScalePlayButton;
        challengeButton.transform.localScale = iniScaleChallengeButton;
    }

    public void OnTapDown(Transform t)
    {
        t.localScale *= 0.9f;
    }

    public void OnTapUp(Transform t)
    {
        // 1.1111112 is about 1/0.9 and undoes OnTapDown: 0.9 × 1.1111112 ≈ 1.0, so a down/up pair
        // returns the original scale up to float rounding.
        t.localScale *= 1.1111112f;
    }

    public void PlayButton() {

        gameStartedCount++;
        PlayerPrefs.SetInt("GameStartedCount", gameStartedCount);

        hud.SetActive(true);
        // Game time is resumed before the first level coroutine starts.
        Time.timeScale = 1f;
        mainMenu.SetActive(false);
        bottomRowMenu.SetActive(false);
        spritesFG.SetActive(true);
        // The level coroutine runs on this component, so it stops if this component's GameObject
        // is deactivated.
        StartCoroutine(Gameplay.instance.StartNewLevel(1));
    }

    public void SetMainMenuActive()
    {
        // Reloads the active scene, discarding the runtime state of its objects instead of
        // switching panels back one by one.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Each Open method hides the other panels and the HUD, then shows its own panel plus
    /// bottomRowMenu. Each Close method hides its panel and spritesFG and shows mainMenu.
    /// </summary>
    public void OpenChallenges()
    {
		AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        powerupsPanel.SetActive(false);
        shopPanel.SetActive(false);
        settingsPanel.SetActive(false);
        hud.SetActive(false);

        challengePanel.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

    public void CloseChallenges()
    {
		AUDIO_PlayOneShot(m_eventUI_Close, m_soundUI_Close);
        challengePanel.SetActive(false);
        spritesFG.SetActive(false);
       
        settingsPanel.SetActive(false);
        mainMenu.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

    public void OpenPowerupsPanel()
    {
        if (Gameplay.instance.s_bossFightsWon >= 2 && PlayerPrefs.GetInt("PowerUpsPageOpened", 0) == 0)
        {
            // The flag is only written once two boss fights are won, and it ends the blinking in
            // Update.
            PlayerPrefs.SetInt("PowerUpsPageOpened", 1);
        }
        
		AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        challengePanel.SetActive(false);
        shopPanel.SetActive(false);
        hud.SetActive(false);
        settingsPanel.SetActive(false);

        powerupsPanel.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

    public void ClosePowerupsPanel()
    {
		AUDIO_PlayOneShot(m_eventUI_Close, m_soundUI_Close);
        powerupsPanel.SetActive(false);
        spritesFG.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenu.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

    public void OpenShopPanel()
    {
		AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        // Refreshes the cherry count label before the shop becomes visible.
        Gameplay.instance.cherryShopText.text = Gameplay.instance.s_currCherryCount.ToString();
        challengePanel.SetActive(false);
        powerupsPanel.SetActive(false);
        hud.SetActive(false);
        settingsPanel.SetActive(false);

        bottomRowMenu.SetActive(true);
        shopPanel.SetActive(true);
        // buttonBuy starts hidden each time the shop opens.
        buttonBuy.SetActive(false);
    }

    public void CloseShopPanel()
    {
		AUDIO_PlayOneShot(m_eventUI_Close, m_soundUI_Close);
        shopPanel.SetActive(false);
        spritesFG.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenu.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

    public void OpenSettingsPanel()
    {
		AUDIO_PlayOneShot(m_eventUI_Tap, m_soundUI_Tap);
        challengePanel.SetActive(false);
        powerupsPanel.SetActive(false);
        hud.SetActive(false);
        shopPanel.SetActive(false);

        bottomRowMenu.SetActive(true);
        settingsPanel.SetActive(true);
    }

    public void CloseSettingsPanel()
    {
		AUDIO_PlayOneShot(m_eventUI_Close, m_soundUI_Close);
        shopPanel.SetActive(false);
        spritesFG.SetActive(false);
        settingsPanel.SetActive(false);
        mainMenu.SetActive(true);
        bottomRowMenu.SetActive(true);
    }

	/// <summary>
	/// Creates a new FMOD instance per call, positions it at this GameObject, starts it and
	/// releases it, so sounds may overlap; an empty event path logs a warning.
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
