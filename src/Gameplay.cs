/*
 * Runs the level loop of a flipper-and-ball game: it sets up numbered stages, boss stages,
 * hand-placed static stages, cherry bonus rounds and challenges, spawns collectibles, cherries,
 * bouncers, skulls and obstacles, and swaps theme sprites. Start loads saved state through the ES2
 * auto save manager, freezes time and starts a collectible respawn repeater, an x2 power-up
 * countdown and a gift counter. StartNewLevel and StartChallenge fill the per-level counters from
 * the levels or challenges tables, wait for the BallSpawn coroutine, then spawn the first wave.
 * GameOver and the pause and quit handlers stamp the time and save, and the next launch or resume
 * adds the elapsed seconds to the gift and x2 timers, capped at their maximums.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Linq;

public class Gameplay : MonoBehaviour
{
    /// <summary>
    /// One-based level number; every lookup uses levels[currLevel - 1], so a value of 0 or above
    /// levels.Count throws.
    /// </summary>
    public int currLevel = 1;
    /// <summary>
    /// Level table. For each level, spawnCollectiblesPerTurn says how many collectibles each
    /// SpawnCollectible call places, indexed by currSpawnCollectibleTurn.
    /// </summary>
    public List<Levels> levels;
    /// <summary>
    /// Challenge table, indexed by currChallengeLevel - 1 in the same one-based way as levels.
    /// </summary>
    public List<Challenges> challenges;
    public GameObject panelRestart;
    public UnityAds ua;
    public IAPs iaps;
    /// <summary>
    /// Index into the current level's spawnCollectiblesPerTurn. StartNewLevel resets it to 0. It
    /// goes up by one after every SpawnCollectible call, even a call that spawns nothing, and
    /// static layouts also advance it.
    /// </summary>
    public int currSpawnCollectibleTurn = 0;
    public Text highLevelText, highLevelTextMainMenu, cherryMenuText, cherryShopText, cherryInGameText;
    public TextMesh ballCountSpawnText;
    public GameObject mainPin, mirrorPin, floorPowerObject;

    [NotReorderable]
    public List<string> s_ballsUnlocked;
    [NotReorderable]
    public List<string> s_flippersUnlocked;

    public Text ballCountText, itemCountText;
    /// <summary>
    /// maxItemCount is the number of collectibles still allowed to spawn on a normal level;
    /// SpawnCollectible decrements it per spawn and stops placing normal waves at 0. On static
    /// levels it is set to the number of Collectible-tagged objects found.
    /// </summary>
    public int ballCount, maxItemCount, currItemCount;
    /// <summary>
    /// Update hides the mirror pin once currMirrorPinLife equals this value, or whenever
    /// king.currentLife is 0 or more.
    /// </summary>
    public int maxMirrorPinLifetime = 2;
    public int currMirrorPinLife = -1;
    public int s_currCherryCount = 0;

    //XP System for Powerups
    public float maxXP = 100, s_currentXP;
    /// <summary>
    /// Update sets the widths of xpBar and xpBarPowerupMenu from s_currentXP each frame, using the
    /// range 0..maxXP against 0..470.
    /// </summary>
    public RectTransform xpBar, xpBarPowerupMenu, xpBarInGame;
    public GameObject tutorialObject;

    //Bouncers and Boss Level
    public bool bossLevel, cherryLevel;
    /// <summary>
    /// Fixed bouncer slots. SpawnBouncers activates at most one slot from these lists, and
    /// SpawnCollectible keeps new collectibles 0.4 units away from every entry, whether active or
    /// not.
    /// </summary>
    public List<GameObject> bouncerList1, bouncerList2;
    /// <summary>
    /// Five stage markers; StartNewLevel shows the one at index (level - 1) % 5, so the fifth
    /// marker goes with boss stages.
    /// </summary>
    public List<GameObject> stageBar;
    public Text mainMenuStageText;
    public int s_bossFightsWon = 0;
    public GameObject levelNoText, levelCompleteText, challengeLevelCompleteText, bossLevelCompleteText, lastBallText, bossLevelText;


    public KING king;
    /// <summary>
    /// Colliders used only for their bounds when picking random spawn points. The Easy areas serve
    /// levels 1 to 5 for collectibles, obstacleSpawnArea serves skulls, and obstacleSpawnAreaEasy
    /// serves boss obstacles.
    /// </summary>
    public Collider spawnArea, spawnAreaEasy, splitBallSpawnArea, obstacleSpawnArea, obstacleSpawnAreaEasy;
    public Image collectibleCountImage;
    public Sprite collectibleCountNormal, collectibleCountBoss, collectibleCountChallenge;
    /// <summary>
    /// collectibleInstance always refers to the most recently created collectible; SpawnCollectible
    /// and the static layouts overwrite it on every spawn.
    /// </summary>
    public GameObject collectiblePrefab, collectiblePrefabBoss, collectiblePrefabBossObstacle, collectiblePrefabChallenge, collectiblePrefabBossChallenge, collectibleInstance;
    public Sprite splitBallSprite, extraBallSprite;

    public BallSpawn bs;
    
    public GameObject background;
    public Sprite normalBackground, bossBackground, bossObstacleBackground, challengeBackground;

    public List<Sprite> pinSpriteList;
    public List<Sprite> ballSpriteList;
    public int s_selectedPinSprite, s_selectedBallSprite;
    public Image shopPinSprite, shopBallSprite, menuPinSprite;

    public GameObject lava;
    public Sprite lavaNormal, lavaBoss, lavaBossObstacle, lavaChallenge;

    public GameObject ballHolder;
    public Sprite ballHolderNormal, ballHolderChallenge, ballHolderBoss;


    public Sprite flipperPartNormal, flipperPartBoss, flipperPartBossObstacle, flipperPartChallenge;

    /// <summary>
    /// Streak state: Update starts the banner when 4 or more pickups land while the timer is still
    /// within 1.5 seconds.
    /// </summary>
    public int currDiamondsInARow = 0, thresholdDiamondsInARow = 4;
    public float currTimeDiamondsInARow = 0, maxTimeDiamondsInARow = 1.5f;
    public GameObject diamondsInARowText;

    public GameObject bossBouncer, bossObstacleBouncer;
    /// <summary>
    /// Set in Awake. Revive and StartNewLevel reach shared fields through it.
    /// </summary>
    public static Gameplay instance;

     
    /// <summary>
    /// Boss bouncer copies made by SpawnBouncers for Boxes and Obstacles boss types;
    /// DestroyBouncers removes them. bossObstacle is the prefab SpawnObstacles places.
    /// </summary>
    public GameObject bossBouncerInstance1, bossBouncerInstance2, bossObstacle;

    /// <summary>
    /// Gift timer in seconds. It starts full at 3600 and is capped at maxGiftTime whenever offline
    /// time is added.
    /// </summary>
    public int maxGiftTime = 60 * 60, s_currGiftTime = 60 * 60;


    public GameObject cherryPrefab;
    public Button_Gift bGift;


    public DateTime s_appCloseTime;
    public int s_gamesPlayed = 0;
    public int s_challengesPlayed = 0;

    //Challenge Mode
    public bool challengeLevel = false;
    /// <summary>
    /// Flipper sprite renderers that SetTheme and StartChallenge reskin together.
    /// </summary>
    public List<GameObject> flipperPart, flipperPartMirror;
    public int currChallengeLevel;
    public int s_highChallengeCompleted = 0;
    public int maxChallengePowerUps = 2;

    public int currPowerUps = 0;
    public MenuButtons mb;

    //x2PowerUps
    public int maxx2powerupsTime = 600;
    /// <summary>
    /// Counts up toward maxx2powerupsTime (600 seconds); the countdown label shows the remainder,
    /// and Update switches off bs.s_x2Powerups when the count reaches the maximum.
    /// </summary>
    public int s_currX2powerupsTime;
    public Text x2PowerupsTimeText;
    /// <summary>
    /// Timestamp taken on pause and on quit. Start and resume add the seconds since it to
    /// s_currX2powerupsTime, so the x2 time also runs out while the app is closed.
    /// </summary>
    public DateTime s_x2powerupsTime;
    public bool s_removeAds;


    public GameObject skullPrefab, redSkullPrefab;
    public GameObject flipperUnlocked, powerupUnlocked;

    public GameObject gameWinText;
    public GameObject panelRevive;
    /// <summary>
    /// When set, StartNewLevel can skip ahead to 60% of the stored highest level.
    /// </summary>
    public bool s_fastStart = false;
    public int s_fastStartHighLevel = 0;
    public GameObject fastStartButton;
    public bool revived;

    /// <summary>
    /// Boss variant. It selects the collectible prefab, the bouncer prefab and the theme in
    /// SetTheme.
    /// </summary>
    public enum BossLevelType { Normal, Boxes, Obstacles };
    public bool cherryReward;

    public BossLevelType bossLevelType = BossLevelType.Normal;

    /// <summary>
    /// FMOD event path for the boss intro; when the string is empty, AUDIO_PlayOneShot logs a
    /// warning instead of playing.
    /// </summary>
    [FMODUnity.EventRef]
    [SerializeField]
    [Header("Audio Boss Intro Sound")]
    protected string m_soundBossIntro;
    [SerializeField]
    protected FMOD.Studio.EventInstance m_eventBossIntro;

    [FMODUnity.EventRef]
    [SerializeField]
    [Header("Audio Cherry Appear Sound")]
    protected string m_soundCherryAppear;
    [SerializeField]
    protected FMOD.Studio.EventInstance m_eventCherryAppear;

    /// <summary>
    /// staticLevel is true for levels 5, 10, 20 and 35. Those use the hand-placed layouts in
    /// staticLevelList at indices 0 to 3, and the spawned copies are parented under
    /// staticSpawnedParent so StartNewLevel can clear them on the next level.
    /// </summary>
    public bool staticLevel;
    public List<GameObject> staticLevelList;
    public Transform staticSpawnedParent;

    /// <summary>
    /// Serializable so that Unity can show and edit the level table in the inspector.
    /// </summary>
    [System.Serializable]
    public class Levels
    {
        public int items;
        public int balls;
        public List<int> spawnCollectiblesPerTurn;

        public Levels(int i, int b, List<int> s)
        {
            items = i;
            balls = b;
            // ToList copies the caller's list, so later changes to the source list do not alter
            // this level. A null list throws here.
            spawnCollectiblesPerTurn = s.ToList();
        }
    }

    /// <summary>
    /// Challenge entry: how many collectibles each challenge wave spawns, and the starting ball
    /// count.
    /// </summary>
    [System.Serializable]
    public class Challenges
    {
        public int items;
        public int balls;

        public Challenges(int i, int b)
        {
            items = i;
            balls = b;
        }
    }

    public void Awake()
    {
        // Awake runs before any Start in the loaded scene, so other components can use instance
        // from their Start methods.
        instance = this;
    }


    void Start()
    {
        // Loading must come first: the gift, x2 and timestamp fields used below come from the
        // save.
        GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Load();

        // Invoke calls run on scaled time. Because of the timeScale of 0 two lines down, neither
        // repeater fires until something raises timeScale again, as StartChallenge and Revive do.
        InvokeRepeating("SpawnCollectibleRepeater", 2, 2);
        InvokeRepeating("UpdateX2PowerupsTime", 1, 1);
        // Freezes gameplay physics and scaled timers while the main menu is shown.
        Time.timeScale = 0f;
        highLevelText.text = PlayerPrefs.GetInt("HighestLevel", 0).ToString();
        highLevelTextMainMenu.text = highLevelText.text;

        // Makes the warning text fully transparent before hiding it, so LastBallWarning can later
        // fade it in from zero.
        lastBallText.GetComponent<Text>().CrossFadeAlpha(0f, 0.001f, true);
        lastBallText.SetActive(false);

        mainMenuStageText.text = PlayerPrefs.GetInt("LastGameHighestLevel", 0).ToString() + "/50";

        cherryMenuText.text = s_currCherryCount.ToString();

       
        // Saved shop choices index pinSpriteList and ballSpriteList directly, so a stored index
        // past the end of either list throws below.
        s_selectedPinSprite = PlayerPrefs.GetInt("SelectedPin", 0);
        s_selectedBallSprite = PlayerPrefs.GetInt("SelectedBall", 0);


        menuPinSprite.sprite = pinSpriteList[s_selectedPinSprite];
        shopPinSprite.sprite = pinSpriteList[s_selectedPinSprite];
        shopBallSprite.sprite = ballSpriteList[s_selectedBallSprite];

        //gift
        s_currGiftTime += Mathf.Clamp((int)(DateTime.Now - s_appCloseTime).TotalSeconds, 0, maxGiftTime);
        // Example: the gift counter saved at 1000 seconds and the app closed for 50 minutes gives
        // 1000 + 3000 = 4000, which is capped to 3600. A clock set backwards clamps the added time
        // to 0, and a negative stored value is also reset to full.
        if (s_currGiftTime >= maxGiftTime || s_currGiftTime < 0)
        {
            s_currGiftTime = maxGiftTime;
        }
        print("Time : " + Mathf.Clamp((int)(DateTime.Now - s_appCloseTime).TotalSeconds, 0, maxGiftTime).ToString());
        print("App Close Time : " + s_appCloseTime.ToLongTimeString());

        // The same offline credit applies to the x2 counter. Example: 100 seconds used, closed for
        // 300 seconds, gives 400 of 600, leaving 200 seconds of x2.
        s_currX2powerupsTime += Mathf.Clamp((int)(DateTime.Now - s_x2powerupsTime).TotalSeconds, 0, maxx2powerupsTime);
        if (s_currX2powerupsTime >= maxx2powerupsTime || s_currX2powerupsTime < 0)
        {
            s_currX2powerupsTime = maxx2powerupsTime;
        }

        // Read after the ES2 load, so the PlayerPrefs copy written by GameOver decides this value.
        s_highChallengeCompleted = PlayerPrefs.GetInt("HighChallengeCompleted", 0);

        // One coroutine is started here; it restarts itself, so the gift counter advances by 1
        // each real second.
        StartCoroutine(UpdateGiftTime());
    }

    void Update()
    {
        // Scaled delta time, so the streak window does not advance while the game is paused.
        currTimeDiamondsInARow += Time.deltaTime;

        ballCountText.text = ballCount.ToString();
        ballCountSpawnText.text = ballCount.ToString();

        // Checked every frame, so the pin stays hidden even if something re-enables it while
        // either condition holds.
        if (currMirrorPinLife == maxMirrorPinLifetime || king.currentLife >= 0)
        {
            mirrorPin.SetActive(false);
        }

        cherryInGameText.text = s_currCherryCount.ToString();

        //xp bar
        xpBar.sizeDelta = new Vector2(MathHelper.Map(s_currentXP, 0, maxXP, 0, 470), xpBar.sizeDelta.y);
        // The in-game bar xpBarInGame is not set here; only these two bars follow s_currentXP each
        // frame.
        xpBarPowerupMenu.sizeDelta = new Vector2(MathHelper.Map(s_currentXP, 0, maxXP, 0, 470), xpBarPowerupMenu.sizeDelta.y);
        

        //checking consecutive diamonds collected
        if (currDiamondsInARow >= thresholdDiamondsInARow && currTimeDiamondsInARow <= maxTimeDiamondsInARow &&
             !diamondsInARowText.activeInHierarchy && !levelCompleteText.activeInHierarchy &&
            !bossLevelCompleteText.activeInHierarchy && !lastBallText.activeInHierarchy)
        {
            // The coroutine activates the banner before its first yield, so on the next frame the
            // activeInHierarchy check fails and no second copy starts. The other checks keep the
            // streak banner from overlapping level-complete and last-ball messages.
            StartCoroutine(DiamondsInARowAnim());
        }

        // The streak window runs from the last pickup (Collectible resets the timer); when it runs
        // out, the count starts again.
        if (currTimeDiamondsInARow > maxTimeDiamondsInARow)
        {
            currTimeDiamondsInARow = 0f;
            currDiamondsInARow = 0;
        }

        //x2 powerups time
        if (bs.s_x2Powerups && s_currX2powerupsTime >= maxx2powerupsTime)
        {
            // When the counter reaches 600 seconds, the x2 effect ends and its timer box is
            // hidden.
            bs.s_x2Powerups = false;
            x2PowerupsTimeText.transform.parent.gameObject.SetActive(false);
        }
        
        // The timer box is shown only while time runs and hidden whenever timeScale is 0, so it
        // disappears behind menus.
        if (bs.s_x2Powerups && !x2PowerupsTimeText.transform.parent.gameObject.activeInHierarchy && Time.timeScale > 0f)
        {
            x2PowerupsTimeText.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            if(Time.timeScale == 0f && x2PowerupsTimeText.transform.parent.gameObject.activeInHierarchy)
            {
                x2PowerupsTimeText.transform.parent.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs once per scaled second from the repeater started in Start, whether or not x2 is active.
    /// Example: a counter of 475 gives 600 - 475 = 125, shown as "02:05". Past the maximum, the
    /// remainder is held at 0, shown as "00:00".
    /// </summary>
    public void UpdateX2PowerupsTime()
    {
        s_currX2powerupsTime++;
        int diff = maxx2powerupsTime - s_currX2powerupsTime;
        if (diff < 0)
        {
            diff = 0;
        }

        // diff / 60 is already integer division, so FloorToInt does not change the minutes.
        x2PowerupsTimeText.text = (Mathf.FloorToInt(diff / 60)).ToString("00") + ":" + (diff % 60).ToString("00");
    }

    public void SpawnCollectibleRepeater()
    {
        // A new wave comes only after every Collectible-tagged object is gone and no boss banner
        // is on screen. Challenges are skipped here and get their single wave from StartChallenge.
        if ((GameObject.FindGameObjectsWithTag("Collectible").Length <= 0) && !bossLevelText.activeInHierarchy && !challengeLevel)
        {
            SpawnCollectible();
        }
    }

    /// <summary>
    /// Resumes time and gives exactly 3 balls, whatever the level table says, before BallSpawn
    /// spawns one.
    /// </summary>
    public void Revive()
    {
        revived = true;
        Time.timeScale = 1;
        instance.ballCount = 3;
        instance.bs.SpawnBallWrapper();
        instance.panelRevive.SetActive(false);
    }

    /// <summary>
    /// Timeline on scaled time: hidden instantly, faded in over 0.2 seconds, held, faded out over
    /// 0.4 seconds, and deactivated about 1 second after the start. The streak count is then
    /// cleared so the banner does not restart at once.
    /// </summary>
    public IEnumerator DiamondsInARowAnim()
    {
        diamondsInARowText.GetComponent<Text>().CrossFadeAlpha(0f, 0.0001f, false);
        diamondsInARowText.SetActive(true);

        diamondsInARowText.GetComponent<Text>().CrossFadeAlpha(1f, 0.2f, false);
        yield return new WaitForSeconds(0.6f);
        diamondsInARowText.GetComponent<Text>().CrossFadeAlpha(0f, 0.4f, false);
        yield return new WaitForSeconds(0.4f);
        diamondsInARowText.SetActive(false);

        currDiamondsInARow = 0;
    }



    /// <summary>
    /// On normal levels, one call places spawnCollectiblesPerTurn[turn] items, stopping early when
    /// maxItemCount reaches 0 or when the turn index runs past the list. Example: per-turn [3, 5]
    /// with 6 items: the first call places 3, and the second places 3 of its 5 before maxItemCount
    /// hits 0. In a challenge, every call places the full challenges[..].items, regardless of
    /// maxItemCount.
    /// </summary>
    public void SpawnCollectible()
    {
        for (int i = 0; (!challengeLevel && currSpawnCollectibleTurn < levels[currLevel - 1].spawnCollectiblesPerTurn.Count && 
                                     i < levels[currLevel - 1].spawnCollectiblesPerTurn[currSpawnCollectibleTurn] && maxItemCount > 0) || 
                                     (challengeLevel && i < challenges[currChallengeLevel - 1].items); i++)
        {
            // Random point inside the spawn collider's bounds on the z = 0 plane.
            Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                    UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                    0f);
            // Levels 1 to 5 draw from the easy area instead.
            if (currLevel <= 5 && !challengeLevel)
            {
                spawnPos = new Vector3(UnityEngine.Random.Range(spawnAreaEasy.bounds.min.x, spawnAreaEasy.bounds.max.x),
                                    UnityEngine.Random.Range(spawnAreaEasy.bounds.min.y, spawnAreaEasy.bounds.max.y),
                                    0f);
            }

            // Re-rolls the point until it is at least 0.4 units from each bouncer, so collectibles
            // do not appear on top of them.
            foreach (GameObject bouncer in bouncerList1)
            {
                while (Vector3.Distance(spawnPos, bouncer.transform.position) < 0.4f)
                {
                    spawnPos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                  UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                  0f);
                    if (currLevel <= 5 && !challengeLevel)
                    {
                        spawnPos = new Vector3(UnityEngine.Random.Range(spawnAreaEasy.bounds.min.x, spawnAreaEasy.bounds.max.x),
                                    UnityEngine.Random.Range(spawnAreaEasy.bounds.min.y, spawnAreaEasy.bounds.max.y),
                                    0f);
                    }
                }
            }
            foreach (GameObject bouncer in bouncerList2)
            {
                while (Vector3.Distance(spawnPos, bouncer.transform.position) < 0.4f)
                {
                    spawnPos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                  UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                  0f);
                    if (currLevel <= 5 && !challengeLevel)
                    {
                        spawnPos = new Vector3(UnityEngine.Random.Range(spawnAreaEasy.bounds.min.x, spawnAreaEasy.bounds.max.x),
                                    UnityEngine.Random.Range(spawnAreaEasy.bounds.min.y, spawnAreaEasy.bounds.max.y),
                                    0f);
                    }
                }
            }

            // Obstacles are looked up by tag on every spawn, so obstacles created by
            // SpawnObstacles are avoided too.
            foreach (GameObject ob in GameObject.FindGameObjectsWithTag("Obstacle"))
            {
                while (Vector3.Distance(spawnPos, ob.transform.position) < 0.4f)
                {
                    spawnPos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                  UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                  0f);
                    if (currLevel <= 5 && !challengeLevel)
                    {
                        spawnPos = new Vector3(UnityEngine.Random.Range(spawnAreaEasy.bounds.min.x, spawnAreaEasy.bounds.max.x),
                                    UnityEngine.Random.Range(spawnAreaEasy.bounds.min.y, spawnAreaEasy.bounds.max.y),
                                    0f);
                    }
                }
            }

            // Outside challenges, the prefab depends only on bossLevelType: Normal gives the plain
            // prefab, Boxes the boss prefab and Obstacles the obstacle prefab. The bossLevel and
            // non-boss branches choose the same prefabs.
            if (!challengeLevel)
            {
                if (bossLevel)
                {
                    if (bossLevelType == BossLevelType.Normal)
                    {
                        collectibleInstance = Instantiate(collectiblePrefab, spawnPos, Quaternion.identity);
                    }
                    else
                    if (bossLevelType == BossLevelType.Boxes)
                    {
                        collectibleInstance = Instantiate(collectiblePrefabBoss, spawnPos, Quaternion.identity);
                    }
                    else
                    if (bossLevelType == BossLevelType.Obstacles)
                    {
                        collectibleInstance = Instantiate(collectiblePrefabBossObstacle, spawnPos, Quaternion.identity);
                    }
                }
                else
                {
                    if (bossLevelType == BossLevelType.Normal)
                    {
                        collectibleInstance = Instantiate(collectiblePrefab, spawnPos, Quaternion.identity);
                    }
                    else
                    if (bossLevelType == BossLevelType.Boxes)
                    {
                        collectibleInstance = Instantiate(collectiblePrefabBoss, spawnPos, Quaternion.identity);
                    }
                    else
                    if (bossLevelType == BossLevelType.Obstacles)
                    {
                        collectibleInstance = Instantiate(collectiblePrefabBossObstacle, spawnPos, Quaternion.identity);
                    }
                }
            }
            else
            {
                // Challenge boss rounds (9, 18, 27) use their own prefab.
                if (bossLevel)
                {
                    collectibleInstance = Instantiate(collectiblePrefabBossChallenge, spawnPos, Quaternion.identity);
                }
                else
                {
                    collectibleInstance = Instantiate(collectiblePrefabChallenge, spawnPos, Quaternion.identity);
                }
            }


            if (!challengeLevel)
            {
                // Shrinks collectibles by 5% for each full ten items above the first. Example: 25
                // per turn gives (25 - 1) / 10 = 2 in integer division, so the collectible is 10%
                // smaller; 1 to 10 items give no shrink.
                collectibleInstance.transform.localScale -= collectibleInstance.transform.localScale * Mathf.FloorToInt((levels[currLevel - 1].spawnCollectiblesPerTurn[currSpawnCollectibleTurn] - 1) / 10) * 0.05f;
            }
            else
            {
                collectibleInstance.transform.localScale -= collectibleInstance.transform.localScale * Mathf.FloorToInt((challenges[currChallengeLevel - 1].items - 1) / 10) * 0.05f;
            }
            // iTween fades the new collectible in from alpha 0 over 0.2 seconds.
            iTween.FadeFrom(collectibleInstance, 0, 0.2f);

            // Decremented in challenges too, although the challenge loop condition does not read
            // it.
            maxItemCount--;

        }
        currSpawnCollectibleTurn++;

    }

    /// <summary>
    /// These wrappers let callers that cannot start coroutines, such as UI events, run them on this
    /// component. The coroutine then stops if this object is disabled.
    /// </summary>
    public void BSShowLevelCompleteWrapper(GameObject b)
    {
        StartCoroutine(bs.ShowLevelComplete(b));
    }

    public void ShowLevelCompleteWrapper(GameObject b)
    {
        StartCoroutine(ShowLevelComplete(b));
    }

    /// <summary>
    /// Bonus round with floor(currLevel / 5) * 10 + 10 cherries, using integer division. Example:
    /// level 4 gives 10, level 10 gives 30, and level 25 gives 60. Cherries appear one every 0.05
    /// seconds with a sound, then a single ball is served. StartNewLevel waits until cherryLevel is
    /// cleared again.
    /// </summary>
    public IEnumerator SpawnCherryLevel()
    {
        bossLevelType = BossLevelType.Normal;
        SetTheme();

        int cherryCount = Mathf.FloorToInt(currLevel / 5) * 10 + 10;

        cherryLevel = true;
        for (int i = 0; i < cherryCount; i++)
        {
            AUDIO_PlayOneShot(m_eventCherryAppear, m_soundCherryAppear);
            Vector3 pos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                    UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                    0f);
            Instantiate(cherryPrefab, pos, Quaternion.identity);
            yield return new WaitForSeconds(0.05f);
        }
        ballCount = 1;

        yield return StartCoroutine(bs.SpawnBall());
    }

    /// <summary>
    /// The lambda compares with Unity's overloaded ==, so a destroyed b counts as null and the wait
    /// ends when that object is destroyed.
    /// </summary>
    public IEnumerator ShowLevelComplete(GameObject b)
    {
        mirrorPin.SetActive(false);
        floorPowerObject.SetActive(false);

        yield return new WaitUntil(() => b == null);
    }

    /// <summary>
    /// Boss bouncers are separate copies and are destroyed; the pooled slot bouncers are only
    /// deactivated so they can be reused. Unity's bool test is false for already-destroyed
    /// instances.
    /// </summary>
    public void DestroyBouncers()
    {
        if (bossBouncerInstance1)
        {
            Destroy(bossBouncerInstance1);
        }

        if (bossBouncerInstance2)
        {
            Destroy(bossBouncerInstance2);
        }

        foreach (GameObject b in bouncerList1)
        {
            b.SetActive(false);
        }

        foreach (GameObject b in bouncerList2)
        {
            b.SetActive(false);
        }
    }

    /// <summary>
    /// Only from level 5 onward. On a boss stage outside challenges, bossBouncerSpawnId forces slot
    /// list 1 or 2. Otherwise each list gets a 1-in-5 roll, since Range(0, 5) returns 0 to 4 and
    /// only 4 passes. spawnedBouncer keeps it to one bouncer per level.
    /// </summary>
    public void SpawnBouncers()
    {
        if (currLevel >= 5)
        {
            int bossBouncerSpawnId = -1;//maanging boss bouncers
            bool spawnedBouncer = false;

            if (bossLevel && !challengeLevel)
            {
                bossBouncerSpawnId = UnityEngine.Random.Range(0, 2);
            }

            if ((UnityEngine.Random.Range(0, 5) >= 4 && !spawnedBouncer) || bossBouncerSpawnId == 0 && !spawnedBouncer)
            {
                spawnedBouncer = true;
                int i = UnityEngine.Random.Range(0, bouncerList1.Count);
                bouncerList1[i].SetActive(true);
                // The Normal type keeps the enabled pooled bouncer. The boss types replace it with
                // a boss bouncer copy at the same position and hide the slot.
                if (bossLevelType == BossLevelType.Normal)
                {
                }
                else
                if (bossLevelType == BossLevelType.Boxes)
                {
                    bossBouncerInstance1 = Instantiate(bossBouncer, bouncerList1[i].transform.position, Quaternion.identity);
                    bouncerList1[i].SetActive(false);
                }
                else
                if (bossLevelType == BossLevelType.Obstacles)
                {
                    bossBouncerInstance1 = Instantiate(bossObstacleBouncer, bouncerList1[i].transform.position, Quaternion.identity);
                    bouncerList1[i].SetActive(false);
                }

            }
            if ((UnityEngine.Random.Range(0, 5) >= 4 && !spawnedBouncer) || bossBouncerSpawnId == 1 && !spawnedBouncer)
            {
                spawnedBouncer = true;
                int i = UnityEngine.Random.Range(0, bouncerList2.Count);
                bouncerList2[i].SetActive(true);
                if (bossLevelType == BossLevelType.Normal)
                {
                }
                else
                if (bossLevelType == BossLevelType.Boxes)
                {
                    bossBouncerInstance2 = Instantiate(bossBouncer, bouncerList2[i].transform.position, Quaternion.identity);
                    bouncerList2[i].SetActive(false);
                }
                else
                if (bossLevelType == BossLevelType.Obstacles)
                {
                    bossBouncerInstance2 = Instantiate(bossObstacleBouncer, bouncerList2[i].transform.position, Quaternion.identity);
                    bouncerList2[i].SetActive(false);
                }
            }
        }
    }

    public void DestroyCherries()
    {
        // Destroy takes effect at the end of the frame, so tag searches later in the same frame
        // still find these objects.
        foreach (GameObject c in GameObject.FindGameObjectsWithTag("Cherry"))
        {
            Destroy(c);
        }
    }


    public void DestroyPowerups()
    {
        foreach (GameObject pu in GameObject.FindGameObjectsWithTag("PowerUp"))
        {
            Destroy(pu);
        }
    }

    public void DestroyObstacles()
    {
        foreach (GameObject o in GameObject.FindGameObjectsWithTag("Obstacle"))
        {
            Destroy(o);
        }
    }



    #region Challenge Code
    public void StartChallengeWrapper(int no)
    {
        StartCoroutine(StartChallenge(no));
    }

    /// <summary>
    /// Shows the HUD, hides the menus, resumes time and loads the one-based challenge entry's balls
    /// and items. It then reskins the board, waits for the ball spawn and places the single
    /// collectible wave. bossLevelType is left unchanged here.
    /// </summary>
    public IEnumerator StartChallenge(int no)
    {
        mb.hud.SetActive(true);
        mb.bottomRowMenu.SetActive(false);
        mb.spritesFG.SetActive(true);
        mb.mainMenu.SetActive(false);
        mb.challengePanel.SetActive(false);
        cherryInGameText.transform.parent.gameObject.SetActive(false);

        Time.timeScale = 1f;

        levelNoText.transform.parent.gameObject.SetActive(false);
        challengeLevel = true;
        currChallengeLevel = no;
        currItemCount = 0;
        currPowerUps = 0;
        ballCount = challenges[no - 1].balls;
        maxItemCount = challenges[no - 1].items;
        itemCountText.text = (challenges[no - 1].items - currItemCount).ToString();

        //stage bar
        foreach (GameObject o in stageBar)
        {
            o.SetActive(false);
        }

        // Challenges 9, 18 and 27 are the boss rounds; only they play the intro sound and banner.
        if(no == 9 || no == 18 || no == 27)
        {
            bossLevel = true;
        }
        else
        {
            bossLevel = false;
        }




        if(bossLevel)
        {
            AUDIO_PlayOneShot(m_eventBossIntro, m_soundBossIntro);
            background.GetComponent<SpriteRenderer>().sprite = challengeBackground;
            bs.spawnPoint.GetComponent<SpriteRenderer>().sprite = bs.ballChallenge;
            lava.GetComponent<SpriteRenderer>().sprite = lavaChallenge;
            collectibleCountImage.sprite = collectibleCountChallenge;
            ballHolder.GetComponent<SpriteRenderer>().sprite = ballHolderChallenge;

            foreach (GameObject g in flipperPart)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartChallenge;
            }
            foreach (GameObject g in flipperPartMirror)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartChallenge;
            }

            // Banner sequence on scaled time: a 0.5-second delay, a fade and 100-unit slide down
            // over 0.5 seconds, 1.5 seconds in view while it starts back, then hidden after 2.5
            // seconds in total.
            yield return new WaitForSeconds(.5f);

            bossLevelText.GetComponent<Image>().CrossFadeAlpha(0f, 0.0001f, false);
            bossLevelText.SetActive(true);

            bossLevelText.GetComponent<Image>().CrossFadeAlpha(1f, 0.5f, false);
            iTween.MoveTo(bossLevelText, bossLevelText.GetComponent<RectTransform>().position + new Vector3(0f, -100f, 0f), 0.5f);

            yield return new WaitForSeconds(1.5f);

            bossLevelText.GetComponent<Image>().CrossFadeAlpha(0f, 0.5f, false);
            iTween.MoveTo(bossLevelText, bossLevelText.GetComponent<RectTransform>().position + new Vector3(0f, 100f, 0f), 0.5f);

            yield return new WaitForSeconds(.5f);

            bossLevelText.SetActive(false);
        }
        else
        {

            background.GetComponent<SpriteRenderer>().sprite = challengeBackground;
            bs.spawnPoint.GetComponent<SpriteRenderer>().sprite = bs.ballChallenge;
            lava.GetComponent<SpriteRenderer>().sprite = lavaChallenge;
            collectibleCountImage.sprite = collectibleCountChallenge;
            ballHolder.GetComponent<SpriteRenderer>().sprite = ballHolderChallenge;

            foreach (GameObject g in flipperPart)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartChallenge;
            }
            foreach (GameObject g in flipperPartMirror)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartChallenge;
            }
        }




        yield return StartCoroutine(bs.SpawnBall());


        // Needed because SpawnCollectibleRepeater skips challenge levels.
        if ((GameObject.FindGameObjectsWithTag("Collectible").Length <= 0))
        {
            SpawnCollectible();
        }

    }
    #endregion

    #region Play Levels
    public IEnumerator StartNewLevel(int no)
    {
        // The record is stored before the fast-start check, so the jump below is based on the
        // updated highest level.
        if (no > PlayerPrefs.GetInt("HighestLevel", 0))
        {
            PlayerPrefs.SetInt("HighestLevel", no);
        }

        // Fast start jumps to 60% of the record. Example: a record of 23 gives floor(13.8) = 13. A
        // record of 25 gives 15, a boss stage, so unless the player is already on 14, the result
        // is lowered to 14 and play lands just before the boss.
        if (s_fastStart && currLevel < Mathf.FloorToInt(0.6f * PlayerPrefs.GetInt("HighestLevel", 0)))
        {
            no = Mathf.FloorToInt(0.6f * PlayerPrefs.GetInt("HighestLevel", 0));
            if ((no % 5 == 0) && (currLevel != no - 1))
            {
                no--;
            }
        }


        // All four static levels are multiples of 5, so they are also boss stages.
        if (no == 5 || no == 10 || no == 20 || no == 35)
        {
            staticLevel = true;
        }
        else
        {
            staticLevel = false;
        }



        // Clears the previous static layout; because Destroy is deferred, the yield further down
        // lets these objects disappear before collectibles are counted.
        foreach (Transform child in staticSpawnedParent)
        {
            Destroy(child.gameObject);
        }

        // A one-time pop-up on level 6 once the game has been started at least twice. It pauses
        // time, and the KingsSecret flag keeps it from showing again.
        if (PlayerPrefs.GetInt("GameStartedCount", 0) >= 2 && no == 6 && PlayerPrefs.GetInt("KingsSecret", 0) == 0)
        {
            Time.timeScale = 0f;
            //show pop up
            PlayerPrefs.SetInt("KingsSecret", 1);
            instance.mb.popUp.SetActive(true);
        }
        // XP within 5 of the maximum is reset. Example: with maxXP 100, 96 becomes 0, while 94
        // stays.
        if (instance.s_currentXP >= instance.maxXP - 5)
        {
            instance.s_currentXP = 0f;
        }

        bs.UpdateActivePrefabs();

        // Holds the new level until a running cherry bonus round ends.
        yield return new WaitUntil(() => !cherryLevel);

        {

            levelNoText.transform.parent.gameObject.SetActive(true);
            cherryInGameText.transform.parent.gameObject.SetActive(true);


            currLevel = no;
            currPowerUps = 0;
            currItemCount = 0;
            currSpawnCollectibleTurn = 0;
            // Per-level counters come from the table with a one-based index, so no larger than
            // levels.Count throws.
            ballCount = levels[no - 1].balls;
            maxItemCount = levels[no - 1].items;
            itemCountText.text = (levels[currLevel - 1].items - currItemCount).ToString();

            levelNoText.GetComponent<Text>().text = "Stage " + currLevel.ToString();

            foreach (GameObject o in stageBar)
            {
                o.SetActive(false);
            }
            stageBar[(no - 1) % 5].SetActive(true);


            // Every fifth level is a boss stage. Example: level 10 gives (10 - 1) % 5 = 4.
            if ((no - 1) % 5 == 4)
            {
                bossLevel = true;
            }
            else
            {
                bossLevel = false;
            }
            bossLevelType = BossLevelType.Normal;
            if (bossLevel)
            {
                // Boss stages started here use the Boxes type, which picks the box collectible,
                // the boss bouncer and the boss theme.
                bossLevelType = BossLevelType.Boxes;

                AUDIO_PlayOneShot(m_eventBossIntro, m_soundBossIntro);
                SetTheme();

                bossLevelText.GetComponent<Image>().CrossFadeAlpha(0f, 0.0001f, false);
                bossLevelText.SetActive(true);

                bossLevelText.GetComponent<Image>().CrossFadeAlpha(1f, 0.5f, false);
                iTween.MoveTo(bossLevelText, bossLevelText.GetComponent<RectTransform>().position + new Vector3(0f, -100f, 0f), 0.5f);

                yield return new WaitForSeconds(1.5f);

                bossLevelText.GetComponent<Image>().CrossFadeAlpha(0f, 0.5f, false);
                iTween.MoveTo(bossLevelText, bossLevelText.GetComponent<RectTransform>().position + new Vector3(0f, 100f, 0f), 0.5f);

                yield return new WaitForSeconds(.5f);

                bossLevelText.SetActive(false);



            }
            else
            {
                // From level 11 a random 1 to 7 cherries appear, drawn once. Levels 6 to 10 have a
                // 1-in-3 chance of 1 or 2 cherries.
                if (currLevel >= 11)
                {
                    int noOfCherries = UnityEngine.Random.Range(1, 8);
                    for (int i = 0; i < noOfCherries; i++)
                    {
                        Vector3 pos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                                             UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                                             0f);
                        Instantiate(cherryPrefab, pos, Quaternion.identity);

                    }
                }
                else
                    if (currLevel >= 6 && UnityEngine.Random.Range(0, 3) >= 2)
                {
                    // Range(0, 2) gives 0 or 1, and the loop runs from that value up to 2, so a
                    // start of 0 places 2 cherries and a start of 1 places 1.
                    int noOfCherries = UnityEngine.Random.Range(0, 2);
                    for (int i = noOfCherries; i < 2; i++)
                    {
                        Vector3 pos = new Vector3(UnityEngine.Random.Range(spawnArea.bounds.min.x, spawnArea.bounds.max.x),
                            UnityEngine.Random.Range(spawnArea.bounds.min.y, spawnArea.bounds.max.y),
                            0f);
                        Instantiate(cherryPrefab, pos, Quaternion.identity);

                    }
                }


                // Non-boss stages always go back to the Normal theme, undoing any boss or
                // challenge skin.
                bossLevelType = BossLevelType.Normal;
                SetTheme();
            }

            tutorialObject.SetActive(false);
            // The flag is saved before the waits, so leaving mid-tutorial still counts it as seen.
            // The 3-second wait runs on scaled time, and then a click is needed to close it.
            if (currLevel == 3 && PlayerPrefs.GetInt("TutorialComplete", 0) == 0)
            {
                tutorialObject.SetActive(true);
                PlayerPrefs.SetInt("TutorialComplete", 1);
                yield return new WaitForSeconds(3f);
                yield return new WaitUntil(() => Input.GetMouseButtonDown(0));
                tutorialObject.SetActive(false);
            }

            // Yields at least one frame, so the Destroy calls on the old static layout have
            // finished before the Collectible count below.
            yield return new WaitForSeconds(0.001f);

            if (staticLevel)
            {
                // Layout children tagged Collectible become boss collectibles with their Box child
                // hidden. Children whose names contain Bouncer_Boss become boss bouncers, and
                // children named exactly Skull become skulls. All copies go under
                // staticSpawnedParent.
                if (currLevel == 5)
                {
                    foreach (Transform child in staticLevelList[0].transform)
                    {
                        if (child.CompareTag("Collectible"))
                        {
                            collectibleInstance = Instantiate(collectiblePrefabBoss, child.position, Quaternion.identity);
                            collectibleInstance.transform.Find("Box").gameObject.SetActive(false);
                            collectibleInstance.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name.Contains("Bouncer_Boss"))
                        {
                            GameObject g = Instantiate(bossBouncer, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name == "Skull")
                        {
                            GameObject g = Instantiate(skullPrefab, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                    }

                    // Counts the placed layout as the first turn, so a later repeater call reads
                    // spawnCollectiblesPerTurn[1]. The item total comes from the Collectible
                    // objects now in the scene.
                    currSpawnCollectibleTurn++;
                    maxItemCount = GameObject.FindGameObjectsWithTag("Collectible").Length;
                    itemCountText.text = (maxItemCount - currItemCount).ToString();

                }
                else
                        if (currLevel == 10)
                {
                    // Level 10 follows the same steps with layout index 1.
                    foreach (Transform child in staticLevelList[1].transform)
                    {
                        if (child.CompareTag("Collectible"))
                        {
                            collectibleInstance = Instantiate(collectiblePrefabBoss, child.position, Quaternion.identity);
                            collectibleInstance.transform.Find("Box").gameObject.SetActive(false);
                            collectibleInstance.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name.Contains("Bouncer_Boss"))
                        {
                            GameObject g = Instantiate(bossBouncer, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name == "Skull")
                        {
                            GameObject g = Instantiate(skullPrefab, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                    }

                    currSpawnCollectibleTurn++;
                    maxItemCount = GameObject.FindGameObjectsWithTag("Collectible").Length;
                    itemCountText.text = (maxItemCount - currItemCount).ToString();
                }
                else
                       if (currLevel == 20)
                {
                    // Level 20 uses layout index 2 and, unlike the other static levels, leaves
                    // each collectible's Box child visible.
                    foreach (Transform child in staticLevelList[2].transform)
                    {
                        if (child.CompareTag("Collectible"))
                        {
                            collectibleInstance = Instantiate(collectiblePrefabBoss, child.position, Quaternion.identity);
                            collectibleInstance.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name.Contains("Bouncer_Boss"))
                        {
                            GameObject g = Instantiate(bossBouncer, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name == "Skull")
                        {
                            GameObject g = Instantiate(skullPrefab, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                    }
                    currSpawnCollectibleTurn++;
                    maxItemCount = GameObject.FindGameObjectsWithTag("Collectible").Length;
                    itemCountText.text = (maxItemCount - currItemCount).ToString();
                }
                else
                      if (currLevel == 35)
                {
                    // Level 35 uses layout index 3.
                    foreach (Transform child in staticLevelList[3].transform)
                    {
                        if (child.CompareTag("Collectible"))
                        {
                            collectibleInstance = Instantiate(collectiblePrefabBoss, child.position, Quaternion.identity);
                            collectibleInstance.transform.Find("Box").gameObject.SetActive(false);
                            collectibleInstance.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name.Contains("Bouncer_Boss"))
                        {
                            GameObject g = Instantiate(bossBouncer, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                        if (child.name == "Skull")
                        {
                            GameObject g = Instantiate(skullPrefab, child.position, Quaternion.identity);
                            g.transform.SetParent(staticSpawnedParent);
                        }
                    }
                    currSpawnCollectibleTurn++;
                    maxItemCount = GameObject.FindGameObjectsWithTag("Collectible").Length;
                    itemCountText.text = (maxItemCount - currItemCount).ToString();
                }
            }

            // Random bouncers, obstacles and skulls are added only on generated levels; static
            // layouts bring their own.
            if (!staticLevel)
            {
                SpawnBouncers();
            }

            // Besides Obstacles boss stages, the listed levels get one obstacle each; level 35 is
            // static, so it is skipped there.
            if (bossLevel && bossLevelType == BossLevelType.Obstacles)
            {
                if (!staticLevel)
                {
                    SpawnObstacles();
                }
            }
            else
    if (currLevel == 8 || currLevel == 15 || currLevel == 23 || currLevel == 27 || currLevel == 30 || currLevel == 32 || currLevel == 35)
            {
                if (!staticLevel)
                {
                    SpawnObstacles();
                }
            }

            // Skull levels get one skull each and red-skull levels one red skull; level 30 gets
            // both an obstacle and a red skull.
            if (currLevel == 13 || currLevel == 14 || currLevel == 17 || currLevel == 19 ||
                  currLevel == 20 || currLevel == 22 || currLevel == 24 || currLevel == 25)
            {
                if (!staticLevel)
                {
                    SpawnSkulls();
                }
            }

            if (currLevel == 29 || currLevel == 30 || currLevel == 33 || currLevel == 35 || currLevel == 37 || currLevel == 40)
            {
                if (!staticLevel)
                {
                    SpawnRedSkulls();
                }
            }

            king.RescaleKing();

            // The first wave is placed only after BallSpawn's spawn coroutine has finished.
            yield return StartCoroutine(bs.SpawnBall());
        }


        // Static levels already hold their placed collectibles, so only generated levels get a
        // wave here.
        if ((GameObject.FindGameObjectsWithTag("Collectible").Length <= 0) && !staticLevel)
        {
            SpawnCollectible();
        }

        if (currLevel > PlayerPrefs.GetInt("HighestLevel", 0))
        {
            PlayerPrefs.SetInt("HighestLevel", currLevel);
        }
        // The label always shows the stored record, not the level being played.
        highLevelText.text = PlayerPrefs.GetInt("HighestLevel", 0).ToString();

    }
    #endregion


    #region Challenge Level Repeat
    public void SpawnSkulls()
    {
        // One skull at a random point in the obstacle area, with no distance check against
        // collectibles or bouncers.
        Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(obstacleSpawnArea.bounds.min.x, obstacleSpawnArea.bounds.max.x),
                                    UnityEngine.Random.Range(obstacleSpawnArea.bounds.min.y, obstacleSpawnArea.bounds.max.y),
                                    0f);
        Instantiate(skullPrefab, spawnPos, Quaternion.identity);
    }

    public void SpawnRedSkulls()
    {
        Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(obstacleSpawnArea.bounds.min.x, obstacleSpawnArea.bounds.max.x),
                            UnityEngine.Random.Range(obstacleSpawnArea.bounds.min.y, obstacleSpawnArea.bounds.max.y),
                            0f);
        Instantiate(redSkullPrefab, spawnPos, Quaternion.identity);
    }

    public void DestroySkulls()
    {
        foreach (GameObject s in GameObject.FindGameObjectsWithTag("Skull"))
        {
            Destroy(s);
        }
    }
    /// <summary>
    /// Themes the board from bossLevelType; any type other than Normal or Boxes gets the obstacle
    /// theme. Each branch resets the spawn point to the player's selected ball sprite, which undoes
    /// the challenge ball that StartChallenge sets. The obstacle theme reuses the normal ball
    /// holder and counter image.
    /// </summary>
    public void SetTheme()
    {
        if (bossLevelType == BossLevelType.Normal)
        {
            background.GetComponent<SpriteRenderer>().sprite = normalBackground;
            bs.spawnPoint.GetComponent<SpriteRenderer>().sprite = ballSpriteList[s_selectedBallSprite];
            lava.GetComponent<SpriteRenderer>().sprite = lavaNormal;
            ballHolder.GetComponent<SpriteRenderer>().sprite = ballHolderNormal;
            collectibleCountImage.sprite = collectibleCountNormal;

            foreach (GameObject g in flipperPart)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartNormal;
            }
            foreach (GameObject g in flipperPartMirror)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartNormal;
            }
        }
        else
        if (bossLevelType == BossLevelType.Boxes)
        {
            background.GetComponent<SpriteRenderer>().sprite = bossBackground;
            bs.spawnPoint.GetComponent<SpriteRenderer>().sprite = ballSpriteList[s_selectedBallSprite];
            lava.GetComponent<SpriteRenderer>().sprite = lavaBoss;
            ballHolder.GetComponent<SpriteRenderer>().sprite = ballHolderBoss;
            collectibleCountImage.sprite = collectibleCountBoss;

            foreach (GameObject g in flipperPart)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartBoss;
            }
            foreach (GameObject g in flipperPartMirror)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartBoss;
            }
        }
        else
        {
            background.GetComponent<SpriteRenderer>().sprite = bossObstacleBackground;
            bs.spawnPoint.GetComponent<SpriteRenderer>().sprite = ballSpriteList[s_selectedBallSprite];
            lava.GetComponent<SpriteRenderer>().sprite = lavaBossObstacle;
            ballHolder.GetComponent<SpriteRenderer>().sprite = ballHolderNormal;
            collectibleCountImage.sprite = collectibleCountNormal;

            foreach (GameObject g in flipperPart)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartBossObstacle;
            }
            foreach (GameObject g in flipperPartMirror)
            {
                g.GetComponent<SpriteRenderer>().sprite = flipperPartBossObstacle;
            }
        }
    }

    /// <summary>
    /// Places exactly one boss obstacle, tilted 15 degrees around z, at a random point in the easy
    /// obstacle area.
    /// </summary>
    public void SpawnObstacles()
    {
        for (int i = 0; i < 1; i++)
        {
            Vector3 spawnPos = new Vector3(UnityEngine.Random.Range(obstacleSpawnAreaEasy.bounds.min.x, obstacleSpawnAreaEasy.bounds.max.x),
                                    UnityEngine.Random.Range(obstacleSpawnAreaEasy.bounds.min.y, obstacleSpawnAreaEasy.bounds.max.y),
                                    0f);
            GameObject o = Instantiate(bossObstacle, spawnPos, Quaternion.identity);
            o.transform.localEulerAngles = new Vector3(0f, 0f, 15f);
        }
    }
    #endregion

    #region Animations
    public void ShowLevelStartAnim()
    {
        // Fades the stage label out over 1 second while iTween slides it 400 units up.
        levelNoText.GetComponent<Text>().CrossFadeAlpha(0f, 1f, false);
        iTween.MoveTo(levelNoText, levelNoText.GetComponent<RectTransform>().position + new Vector3(0f, 400f, 0f), 1f);
    }

    public void GameOver()
    {
        // Records and a close timestamp are written and saved before the scene objects are
        // destroyed. The timestamp lets the next launch give offline gift time.
        if (currLevel > PlayerPrefs.GetInt("HighestLevel", 0))
        {
            PlayerPrefs.SetInt("HighestLevel", currLevel);
        }
        PlayerPrefs.SetInt("LastGameHighestLevel", currLevel);
        // Start reads this value back from PlayerPrefs after the ES2 load.
        PlayerPrefs.SetInt("HighChallengeCompleted", s_highChallengeCompleted);

        s_appCloseTime = System.DateTime.Now;
        GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Save();

        foreach (GameObject coll in GameObject.FindGameObjectsWithTag("Collectible"))
        {
            Destroy(coll);
        }

        Destroy(GameObject.FindWithTag("Explosion_Lava"));

        if (!challengeLevel)
        {
            s_gamesPlayed++;
            // Each counter wraps to 0 on reaching 4. With s_removeAds set, the counter is not
            // reset here and keeps growing.
            if (s_gamesPlayed == 4 && !s_removeAds)
            {
                s_gamesPlayed = 0;
            }
        }
        else
        {
            s_challengesPlayed++;
            if (s_challengesPlayed == 4 && !s_removeAds)
            {
                s_challengesPlayed = 0;
            }
        }

        // A challenge ends by reopening the challenge list and clearing challenge mode; a normal
        // game shows the restart panel. Both pause time.
        if (challengeLevel)
        {
            background.GetComponent<SpriteRenderer>().sprite = normalBackground;
            mb.OpenChallenges();
            challengeLevel = false;
            Time.timeScale = 0f;
        }
        else
        {
            panelRestart.SetActive(true);
            Time.timeScale = 0f;
        }
    }

    /// <summary>
    /// Skipped entirely while a level-complete banner is visible. Otherwise the warning shows for
    /// about 1.9 seconds on scaled time before the final ball is created.
    /// </summary>
    public IEnumerator LastBallWarning()
    {
        if (!levelCompleteText.activeInHierarchy && !bossLevelCompleteText.activeInHierarchy)
        {
            lastBallText.SetActive(true);
            lastBallText.GetComponent<Text>().CrossFadeAlpha(1f, 0.4f, false);
            yield return new WaitForSeconds(1.5f);
            lastBallText.GetComponent<Text>().CrossFadeAlpha(0f, 0.4f, false);
            yield return new WaitForSeconds(0.4f);
            lastBallText.SetActive(false);
            // The ball starts at the spawn point moved 1 unit along negative z, and iTween shakes
            // the spawn point sideways by 0.1 for 0.3 seconds.
            GameObject ballInstance = Instantiate(bs.ballPrefab, bs.spawnPoint.position - new Vector3(0f, 0f, 1f), Quaternion.identity);
            bs.SpawnBallHelper(ballInstance);
            iTween.ShakePosition(bs.spawnPoint.gameObject, new Vector3(0.1f, 0f, 0f), 0.3f);
            // A pending mega ball applies to this ball, at 1.75 times the prefab scale, and the
            // flag is then used up.
            if (bs.megaBall)
            {
                ballInstance.transform.localScale = bs.ballPrefab.transform.localScale * 1.75f;
                bs.megaBall = false;
            }
        }
    }
    #endregion

    public IEnumerator UpdateGiftTime()
    {
        // Realtime waiting keeps the gift counter running while timeScale is 0 in menus. The
        // counter is not capped in this loop; Start and OnApplicationPause apply the cap.
        yield return new WaitForSecondsRealtime(1f);
        s_currGiftTime += 1;
        StartCoroutine(UpdateGiftTime());
    }

    public void OnApplicationQuit()
    {
        // Both timestamps are taken just before saving, so the next launch can measure the time
        // spent away.
        s_appCloseTime = System.DateTime.Now;
        s_x2powerupsTime = System.DateTime.Now;
        GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Save();
    }

    public void OnApplicationPause(bool paused)
    {
        // Resume reloads the save first, so the offline credit below is added to the values stored
        // when the app was paused.
        if (!paused)
        {
            GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Load();

            //gift
            s_currGiftTime += Mathf.Clamp((int)(DateTime.Now - s_appCloseTime).TotalSeconds, 0, maxGiftTime);
            if (s_currGiftTime >= maxGiftTime || s_currGiftTime < 0)
            {
                s_currGiftTime = maxGiftTime;
            }
            print("Time : " + Mathf.Clamp((int)(DateTime.Now - s_appCloseTime).TotalSeconds, 0, maxGiftTime).ToString());
            print("App Close Time : " + s_appCloseTime.ToLongTimeString());

            s_currX2powerupsTime += Mathf.Clamp((int)(DateTime.Now - s_x2powerupsTime).TotalSeconds, 0, maxx2powerupsTime);
            if (s_currX2powerupsTime >= maxx2powerupsTime || s_currX2powerupsTime < 0)
            {
                s_currX2powerupsTime = maxx2powerupsTime;
            }
        }
        else
        {
            // Going to the background stamps both times and saves, matching the quit path.
            s_appCloseTime = System.DateTime.Now;
            s_x2powerupsTime = System.DateTime.Now;
            GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Save();
        }
    }

    /// <summary>
    /// Plays a fire-and-forget event at this object's position. The instance is created,
    /// positioned, started and then released, which lets FMOD free it once it stops. An empty event
    /// path logs a warning instead.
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
        {
            Debug.LogWarning("AUDIO: Missing audio event!", this);
        }
    }
}
