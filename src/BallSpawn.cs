/*
 * Runs the ball lifecycle at the spawn point: SpawnBall places a new ball and charges it against
 * Gameplay.instance.ballCount, while the collision handler on this object removes balls that reach
 * it, respawns while balls remain and otherwise starts the game-over check. Power-ups are drawn at
 * random from activePowerPrefabs, a list rebuilt from letter prefabs and from power-ups unlocked
 * by boss wins or the purchase flag. ShowLevelComplete stops any pending spawn, plays the matching
 * banner, advances boss-win XP and unlock popups, then moves on to the next level, the win screen
 * or the challenge menu. Nearly all state is shared through Gameplay.instance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

public class BallSpawn : MonoBehaviour
{
    // Prefabs
    public GameObject ballPrefab;

    // BallTypes
    public Sprite ballNormal;
    public Sprite ballBoss;
    public Sprite ballBossObstacle;
    public Sprite ballChallenge;

    /// <summary>
    /// Five power-up prefabs read by index 0 to 4; the prefab at index i unlocks at
    /// powerUpUnlockInts[i] boss wins, so both lists need at least five entries.
    /// </summary>
    public List<GameObject> powerPrefabs;
    /// <summary>
    /// Weighted pick list for SpawnPowerUps: each copy of a prefab is one slot, so duplicates raise
    /// its odds of being chosen.
    /// </summary>
    public List<GameObject> activePowerPrefabs;
    /// <summary>
    /// Appended to the pick list each time the list is built, one copy per letter.
    /// </summary>
    public List<GameObject> letterPrefabs;
    public Transform spawnPoint;
    public GameObject ballInstance;
    /// <summary>
    /// Handle of the latest SpawnBall coroutine, kept so ShowLevelComplete can stop a spawn that is
    /// still waiting.
    /// </summary>
    IEnumerator spawnBallRoutine;
    /// <summary>
    /// Chosen by SpawnExplosion: the plain, boss and purple prefabs by bossLevelType, the orange
    /// one on every challenge level.
    /// </summary>
    public GameObject explosionPrefab;
    public GameObject explosionPrefabBoss;
    public GameObject explosionPrefabPurple;
    public GameObject explosionPrefabOrange;

    /// <summary>
    /// Boss-win counts at which each power-up unlocks; the XP tiers in ShowLevelComplete read them
    /// as ascending. Example: {1,3,6,10,15} with 4 wins unlocks the first two.
    /// </summary>
    public List<int> powerUpUnlockInts;

    // x2 powerups
    public bool s_x2Powerups;

    /// <summary>
    /// Requests a ball at 1.75 times the prefab scale on a later spawn.
    /// </summary>
    public bool megaBall;

    /// <summary>
    /// Each sound pairs an FMOD event path with an EventInstance field; playback goes through
    /// AUDIO_PlayOneShot, which builds a fresh instance from the path every time.
    /// </summary>
    [Header("Audio Death Sound")]
    [EventRef] [SerializeField] internal string m_soundDeath;
    [SerializeField] internal EventInstance m_eventDeath;
    [Header("Audio Spawn Sound")]
    [EventRef] [SerializeField] internal string m_soundSpawn;
    [SerializeField] internal EventInstance m_eventSpawn;
    [Header("Audio Boss End Sound")]
    [EventRef] [SerializeField] internal string m_soundBossEnd;
    [SerializeField] internal EventInstance m_eventBossEnd;
    [Header("Audio Unlocked Sound")]
    [EventRef] [SerializeField] internal string m_soundUnlocked;
    [SerializeField] internal EventInstance m_eventUnlocked;
    [Header("Audio Level Complete Sound")]
    [EventRef] [SerializeField] internal string m_soundLevelComplete;
    [SerializeField] internal EventInstance m_eventLevelComplete;

    void Start()
    {
        // Letters are added once here; UpdateActivePrefabs later adds power-ups next to them
        // without removing anything.
        AddLettersToSpawnList();
    }

    /// <summary>
    /// Adds each of the five power-ups once the boss-win count reaches its threshold, or all five
    /// when the purchase flag s_unlockPowerups is set.
    /// </summary>
    public void UpdateActivePrefabs()
    {
        // can unlock power up at least 1 if not added to list yet
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[0] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            // The Contains check keeps one copy per power-up, so repeated calls never add a second
            // copy.
            if (!activePowerPrefabs.Contains(powerPrefabs[0]))
            {
                activePowerPrefabs.Add(powerPrefabs[0]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[1] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (!activePowerPrefabs.Contains(powerPrefabs[1]))
            {
                activePowerPrefabs.Add(powerPrefabs[1]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[2] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (!activePowerPrefabs.Contains(powerPrefabs[2]))
            {
                activePowerPrefabs.Add(powerPrefabs[2]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[3] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (!activePowerPrefabs.Contains(powerPrefabs[3]))
            {
                activePowerPrefabs.Add(powerPrefabs[3]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[4] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (!activePowerPrefabs.Contains(powerPrefabs[4]))
            {
                activePowerPrefabs.Add(powerPrefabs[4]);
            }
        }
    }

    /// <summary>
    /// Appends every letter prefab with no duplicate check; calling it twice without clearing the
    /// list doubles the letters' weight.
    /// </summary>
    public void AddLettersToSpawnList()
    {
        foreach (GameObject item in letterPrefabs)
        {
            activePowerPrefabs.Add(item);
        }
    }

    void Update()
    {
    }

    /// <summary>
    /// Coroutine that places one ball if the level allows it, applies a pending mega-ball request,
    /// and may roll for a power-up.
    /// </summary>
    public IEnumerator SpawnBall()
    {
        // Even a wait this short suspends the coroutine until a later frame.
        yield return new WaitForSeconds(0.00001f);

        // Cherry levels spawn regardless of ballCount; SpawnBallHelper charges a ball only when
        // ballCount is above zero.
        if (Gameplay.instance.cherryLevel)
        {
            iTween.ShakePosition(spawnPoint.gameObject, new Vector3(0.1f, 0f, 0f), 0.3f);
            // Placed one unit lower on z than the spawn point.
            ballInstance = Instantiate(ballPrefab, spawnPoint.position - new Vector3(0, 0, 1f), Quaternion.identity);
            SpawnBallHelper(ballInstance);
        }
        else if (Gameplay.instance.ballCount == 1 && !Gameplay.instance.cherryLevel)
        {
            // With exactly one ball left outside a cherry level, no ball is placed here; control
            // passes to Gameplay.LastBallWarning.
            StartCoroutine(Gameplay.instance.LastBallWarning());
        }
        else if (Gameplay.instance.ballCount > 1)
        {
            // spawn ball
            iTween.ShakePosition(spawnPoint.gameObject, new Vector3(0.1f, 0f, 0f), 0.3f);
            // Reached only with two or more balls in reserve: a count of 3 spawns and drops to 2;
            // a count of 0 matches no branch and spawns nothing.
            ballInstance = Instantiate(ballPrefab, spawnPoint.position - new Vector3(0, 0, 1f), Quaternion.identity);
            SpawnBallHelper(ballInstance);
        }

        // The mega ball flag is consumed by the next spawn that still has its ball; on the last
        // ball it stays set for Gameplay.LastBallWarning.
        if (megaBall && ballInstance != null)
        {
            ballInstance.transform.localScale = ballPrefab.transform.localScale * 1.75f;
            megaBall = false;
        }

        // A king life of -1 is the only state in which power-ups roll on a spawn; cherry levels
        // never roll.
        if (Gameplay.instance.king.currentLife == -1 && !Gameplay.instance.cherryLevel)
        {
            SpawnPowerUps();
        }
    }

    /// <summary>
    /// Skins the new ball and spends one reserve ball with its spawn sound; with ballCount at 0 the
    /// ball keeps the prefab sprite and nothing is charged.
    /// </summary>
    public void SpawnBallHelper(GameObject ballInstanceInput)
    {
        if (Gameplay.instance.ballCount > 0)
        {
            if (!Gameplay.instance.challengeLevel)
            {
                // Outside challenge levels the ball uses the player's chosen sprite, indexed by
                // s_selectedBallSprite into ballSpriteList.
                ballInstanceInput.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.ballSpriteList[Gameplay.instance.s_selectedBallSprite];
            }
            else
            {
                if (Gameplay.instance.bossLevel)
                {
                    ballInstanceInput.GetComponent<SpriteRenderer>().sprite = ballChallenge;
                }
                else
                {
                    ballInstanceInput.GetComponent<SpriteRenderer>().sprite = ballChallenge;
                }
            }
            Gameplay.instance.ballCount--;

            AUDIO_PlayOneShot(m_eventSpawn, m_soundSpawn);
        }
    }

    /// <summary>
    /// Adds another copy of each unlocked power-up while it has at most two copies, so the count
    /// caps at three; one that is absent goes from 0 to 1.
    /// </summary>
    public void DoublePowerupPrefabs()
    {
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[0] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (activePowerPrefabs.Count(x => x == powerPrefabs[0]) <= 2)
            {
                activePowerPrefabs.Add(powerPrefabs[0]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[1] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (activePowerPrefabs.Count(x => x == powerPrefabs[1]) <= 2)
            {
                activePowerPrefabs.Add(powerPrefabs[1]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[2] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (activePowerPrefabs.Count(x => x == powerPrefabs[2]) <= 2)
            {
                activePowerPrefabs.Add(powerPrefabs[2]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[3] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (activePowerPrefabs.Count(x => x == powerPrefabs[3]) <= 2)
            {
                activePowerPrefabs.Add(powerPrefabs[3]);
            }
        }
        if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[4] || Gameplay.instance.iaps.s_unlockPowerups)
        {
            if (activePowerPrefabs.Count(x => x == powerPrefabs[4]) <= 2)
            {
                activePowerPrefabs.Add(powerPrefabs[4]);
            }
        }
    }

    /// <summary>
    /// Rolls for one power-up and places it at a random point in the spawn area, after preparing
    /// the weighted pick list.
    /// </summary>
    public void SpawnPowerUps()
    {
        // range is the minimum roll: Random.Range(0, 20) returns 0 to 19, so 18 gives 2 chances in
        // 20 (10%) and 15 gives 5 in 20 (25%).
        int range = 18;
        if (s_x2Powerups)
        {
            range = 15;
            // Called twice without clearing the list, so a power-up holding one copy reaches three
            // while letters keep one, making power-ups more likely.
            DoublePowerupPrefabs();
            DoublePowerupPrefabs();
        }
        else
        {
            // Without x2 the list is rebuilt from scratch, which drops the extra copies left by an
            // earlier x2 spawn.
            activePowerPrefabs = new List<GameObject>();
            AddLettersToSpawnList();
            UpdateActivePrefabs();
        }

        // && binds tighter than ||: normal levels need the roll; a challenge boss level skips the
        // roll and spawns until currPowerUps reaches maxChallengePowerUps; other challenge levels
        // never spawn here.
        if (Random.Range(0, 20) >= range && !Gameplay.instance.challengeLevel ||
            (Gameplay.instance.challengeLevel && Gameplay.instance.bossLevel && Gameplay.instance.currPowerUps < Gameplay.instance.maxChallengePowerUps))
        {
            // One power-up effect at a time: any live power-up, active mirror pin or floor power,
            // or duplicate ball cancels this spawn without counting it.
            if (GameObject.FindWithTag("PowerUp") ||
                Gameplay.instance.mirrorPin.activeInHierarchy ||
                Gameplay.instance.floorPowerObject.activeInHierarchy ||
                GameObject.FindWithTag("BallDuplicate"))
            {
                return;
            }

            // A uniform index into the weighted list, so each duplicate copy is one more chance.
            int randomPowerIndex = Random.Range(0, activePowerPrefabs.Count);
            var area = Gameplay.instance.spawnArea;
            var area2 = Gameplay.instance.splitBallSpawnArea;
            // Random point inside the spawn area bounds, at z = 0.
            Vector3 location = new Vector3(Random.Range(area.bounds.min.x, area.bounds.max.x), Random.Range(area.bounds.min.y, area.bounds.max.y),
                                           0);
            GameObject obj = Instantiate(activePowerPrefabs[randomPowerIndex], location, Quaternion.identity);

            // Split-ball power-ups are moved into their own area after being created in the
            // general one.
            if (obj.GetComponent<PowerUps>().powerUp == PowerUps.PowerUp.SplitBall)
            {
                Vector3 location2 = new Vector3(Random.Range(area2.bounds.min.x, area2.bounds.max.x), Random.Range(area2.bounds.min.y, area2.bounds.max.y),
                                           0);
                obj.transform.position = location2;
            }

            // A power-up landing within 1 unit of any Collectible is destroyed and the whole
            // method runs again, including a new chance roll, so the retry may place nothing.
            GameObject[] allCollectibles = GameObject.FindGameObjectsWithTag("Collectible");
            foreach (GameObject collectible in allCollectibles)
            {
                if (Vector3.Distance(obj.transform.position, collectible.transform.position) < 1f)
                {
                    Destroy(obj);
                    SpawnPowerUps();
                    return;
                }
            }
            

            // Counted only once placed; this count is what caps spawns on challenge boss levels.
            Gameplay.instance.currPowerUps++;
        }

        return;
    }

    /// <summary>
    /// Starts SpawnBall from a plain method call and keeps the enumerator so ShowLevelComplete can
    /// stop it.
    /// </summary>
    public void SpawnBallWrapper()
    {
        StartCoroutine(spawnBallRoutine = SpawnBall());
    }

    /// <summary>
    /// This object is the drain: only colliders tagged Ball or BallDuplicate are handled, and any
    /// other contact is ignored.
    /// </summary>
    public void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Ball"))
        {
            // Losing a ball ends a cherry level: both level flags are cleared and every Cherry is
            // destroyed.
            if (Gameplay.instance.cherryLevel)
            {
                Gameplay.instance.cherryLevel = false;
                Gameplay.instance.bossLevel = false;
                GameObject[] cherries = GameObject.FindGameObjectsWithTag("Cherry");
                foreach (GameObject c in cherries)
                {
                    Destroy(c);
                }
            }

            GameObject[] allPowerups = GameObject.FindGameObjectsWithTag("PowerUp");
            foreach (GameObject power in allPowerups)
            {
                // currLifeTime on each live power-up counts the balls lost while it exists.
                power.GetComponent<PowerUps>().currLifeTime++;
            }

            // Mirror pin life climbs by one per lost ball up to maxMirrorPinLifetime; -1 means
            // inactive and is left alone.
            if (Gameplay.instance.currMirrorPinLife < Gameplay.instance.maxMirrorPinLifetime && Gameplay.instance.currMirrorPinLife != -1)
            {
                Gameplay.instance.currMirrorPinLife++;
            }

            // -1 marks the king inactive and is left alone; any other value counts up by one per
            // lost ball.
            if (Gameplay.instance.king.currentLife >= 0)
            {
                Gameplay.instance.king.currentLife++;
            }

            // Item goal reached: the ball is removed with no respawn. Level tables are 1-based, so
            // currLevel 3 reads levels[2].
            if ((!Gameplay.instance.challengeLevel && Gameplay.instance.currItemCount >= Gameplay.instance.levels[Gameplay.instance.currLevel - 1].items)
                || (Gameplay.instance.challengeLevel && Gameplay.instance.currItemCount >= Gameplay.instance.challenges[Gameplay.instance.currChallengeLevel - 1].items))
            {
                SpawnExplosion(collision);
                Destroy(collision.gameObject);

                AUDIO_PlayOneShot(m_eventDeath, m_soundDeath);
                return;
            }

            if (Gameplay.instance.ballCount > 0)
            {
                SpawnExplosion(collision);
                // Disabled now because Destroy only takes effect at the end of the frame, so this
                // ball cannot collide again in the meantime.
                collision.collider.enabled = false;
                AUDIO_PlayOneShot(m_eventDeath, m_soundDeath);

                // The dying ball is still found because Destroy is deferred, so a count of 1 means
                // it was the last ball; while others stay in play no replacement spawns.
                if (GameObject.FindGameObjectsWithTag("Ball").Length == 1)
                {
                    StartCoroutine(spawnBallRoutine = SpawnBall());
                }
                Destroy(collision.gameObject);
            }
            else
            {
                // No balls in reserve: the ball is removed and CheckGameOver decides after its
                // delay.
                SpawnExplosion(collision);

                AUDIO_PlayOneShot(m_eventDeath, m_soundDeath);

                Destroy(collision.gameObject);
                StartCoroutine(CheckGameOver());
            }
        }
        else if (collision.collider.CompareTag("BallDuplicate"))
        {
            // Duplicate balls never trigger a respawn; losing one only checks for game over.
            SpawnExplosion(collision);
            Destroy(collision.gameObject);

            AUDIO_PlayOneShot(m_eventDeath, m_soundDeath);

            StartCoroutine(CheckGameOver());
        }
    }

    /// <summary>
    /// Challenge levels always use orange; otherwise bossLevelType picks the prefab, and any type
    /// other than Normal, Boxes or Obstacles creates no explosion.
    /// </summary>
    public void SpawnExplosion(Collision2D c)
    {
        if (Gameplay.instance.challengeLevel)
        {
            if (Gameplay.instance.bossLevel)
            {
                Instantiate(explosionPrefabOrange, c.transform.position, Quaternion.identity);
            }
            else
            {
                Instantiate(explosionPrefabOrange, c.transform.position, Quaternion.identity);
            }
        }
        else
        {
            if (Gameplay.instance.bossLevelType == Gameplay.BossLevelType.Normal)
            {
                Instantiate(explosionPrefab, c.transform.position, Quaternion.identity);
            }
            else if (Gameplay.instance.bossLevelType == Gameplay.BossLevelType.Boxes)
            {
                Instantiate(explosionPrefabBoss, c.transform.position, Quaternion.identity);
            }
            else if (Gameplay.instance.bossLevelType == Gameplay.BossLevelType.Obstacles)
            {
                Instantiate(explosionPrefabPurple, c.transform.position, Quaternion.identity);
            }
        }
    }

    public void ClearObjects()
    {
        Gameplay.instance.DestroyBouncers();
        Gameplay.instance.DestroyCherries();
        Gameplay.instance.DestroyPowerups();
        Gameplay.instance.DestroyObstacles();
        Gameplay.instance.DestroySkulls();
    }

    /// <summary>
    /// End-of-level sequence; b is passed to Gameplay.ShowLevelComplete, and this coroutine waits
    /// until b is destroyed before advancing.
    /// </summary>
    public IEnumerator ShowLevelComplete(GameObject b)
    {
        ClearObjects();
        Gameplay.instance.tutorialObject.SetActive(false);
        // Stops a spawn that is still waiting so no ball appears during the banners.
        if (spawnBallRoutine != null) StopCoroutine(spawnBallRoutine);

        // Boss Completed
        if (Gameplay.instance.bossLevel && Gameplay.instance.challengeLevel)
        {
            AUDIO_PlayOneShot(m_eventBossEnd, m_soundBossEnd);

            // Hide Xp Bar,
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);

            // Alpha is first faded to 0 almost instantly so the banner fades in from transparent:
            // 0.4 s in, held until 1 s, 0.6 s out, 1.6 s in all.
            Gameplay.instance.bossLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.0001f, false);
            Gameplay.instance.bossLevelCompleteText.SetActive(true);
            Gameplay.instance.bossLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(1.0f, 0.4f, false);
            yield return new WaitForSeconds(1.0f);
            Gameplay.instance.bossLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.6f, false);
            yield return new WaitForSeconds(0.6f);
            Gameplay.instance.bossLevelCompleteText.SetActive(false);
        }
        // Challenge Level completed
        else if (!Gameplay.instance.bossLevel && Gameplay.instance.challengeLevel)
        {
            AUDIO_PlayOneShot(m_eventLevelComplete, m_soundLevelComplete);

            // Hide Xp Bar,
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);

            Gameplay.instance.challengeLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.0001f, false);
            Gameplay.instance.challengeLevelCompleteText.SetActive(true);
            Gameplay.instance.challengeLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(1.0f, 0.4f, false);
            yield return new WaitForSeconds(1.0f);
            Gameplay.instance.challengeLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.6f, false);
            yield return new WaitForSeconds(0.6f);
            Gameplay.instance.challengeLevelCompleteText.SetActive(false);
        }
        else if (!Gameplay.instance.bossLevel)
        {
            // Plain levels use the same timing with levelCompleteText; a regular boss level
            // matches none of these three branches and is handled below.
            AUDIO_PlayOneShot(m_eventLevelComplete, m_soundLevelComplete);

            // Hide Xp Bar,
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);

            Gameplay.instance.levelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.0001f, false);
            Gameplay.instance.levelCompleteText.SetActive(true);
            Gameplay.instance.levelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(1.0f, 0.4f, false);
            yield return new WaitForSeconds(1.0f);
            Gameplay.instance.levelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.6f, false);
            yield return new WaitForSeconds(0.6f);
            Gameplay.instance.levelCompleteText.SetActive(false);
        }

        // Boss fight complete - Add xp anim, powerup unlocks
        if (Gameplay.instance.bossLevel && !Gameplay.instance.challengeLevel)
        {
            // Regular boss levels get their own sequence: the banner fades in while sliding 100
            // units down over 0.5 s, and its start position is saved to restore later.
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);

            AUDIO_PlayOneShot(m_eventBossEnd, m_soundBossEnd);

            Gameplay.instance.bossLevelCompleteText.SetActive(true);
            Gameplay.instance.bossLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(0.0f, 0.000001f, false);
            Gameplay.instance.bossLevelCompleteText.GetComponent<UnityEngine.UI.Image>().CrossFadeAlpha(1.0f, 0.5f, false);

            Vector3 iniPosBossText = Gameplay.instance.bossLevelCompleteText.GetComponent<RectTransform>().position;
            iTween.MoveTo(Gameplay.instance.bossLevelCompleteText, Gameplay.instance.bossLevelCompleteText.GetComponent<RectTransform>().position + new Vector3(0, -100, 0), 0.5f);

            yield return new WaitForSeconds(0.5f);

            // xp boost if not powerups unlocked yet
            float xpBoost = 0.0f;
            // xpBoost spreads 100 XP over the wins of the current unlock tier, chosen by the count
            // before this win. Example: thresholds {2,5,...} with 3 wins gives 100/(5-2) = 33.33.
            // Past the last threshold it stays 0.
            if (!Gameplay.instance.iaps.s_unlockPowerups)
            {
                if (Gameplay.instance.s_bossFightsWon >= 0 && Gameplay.instance.s_bossFightsWon < powerUpUnlockInts[0])
                {
                    xpBoost = 100.0f / powerUpUnlockInts[0];
                }
                else if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[0] && Gameplay.instance.s_bossFightsWon < powerUpUnlockInts[1])
                {
                    xpBoost = 100.0f / (powerUpUnlockInts[1] - powerUpUnlockInts[0]);
                }
                else if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[1] && Gameplay.instance.s_bossFightsWon < powerUpUnlockInts[2])
                {
                    xpBoost = 100.0f / (powerUpUnlockInts[2] - powerUpUnlockInts[1]);
                }
                else if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[2] && Gameplay.instance.s_bossFightsWon < powerUpUnlockInts[3])
                {
                    xpBoost = 100.0f / (powerUpUnlockInts[3] - powerUpUnlockInts[2]);
                }
                else if (Gameplay.instance.s_bossFightsWon >= powerUpUnlockInts[3] && Gameplay.instance.s_bossFightsWon < powerUpUnlockInts[4])
                {
                    xpBoost = 100.0f / (powerUpUnlockInts[4] - powerUpUnlockInts[3]);
                }

                // The bar is shown only while an unlock threshold is still ahead.
                if (Gameplay.instance.s_bossFightsWon < Gameplay.instance.bs.powerUpUnlockInts[4])
                {
                    Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(true);
                }

                // The bar is drawn first where the tween will start: if the boost would pass
                // maxXP, that start is maxXP - xpBoost, matching the clamp below. Widths go
                // through MathHelper.Map with ranges 0..maxXP and 0..470.
                if (Gameplay.instance.s_currentXP + xpBoost > Gameplay.instance.maxXP)
                {
                    Gameplay.instance.xpBarInGame.sizeDelta = new Vector2(MathHelper.Map(Gameplay.instance.maxXP - xpBoost, 0, Gameplay.instance.maxXP, 0, 470), Gameplay.instance.xpBarInGame.sizeDelta.y);
                }
                else
                {
                    Gameplay.instance.xpBarInGame.sizeDelta = new Vector2(MathHelper.Map(Gameplay.instance.s_currentXP, 0, Gameplay.instance.maxXP, 0, 470), Gameplay.instance.xpBarInGame.sizeDelta.y);
                }
                yield return new WaitForSeconds(0.5f);
            }

            // Incremented after the tier was chosen, so the unlock checks below see the new count.
            Gameplay.instance.s_bossFightsWon++;

            if (!Gameplay.instance.iaps.s_unlockPowerups)
            {
                Gameplay.instance.s_currentXP += xpBoost;

                // CeilToInt lets float sums just short of full count as full: three boosts of
                // 33.33 give 99.99, which rounds to 100 and fills a maxXP of 100. Anything above
                // maxXP is clamped off.
                if (Mathf.CeilToInt(Gameplay.instance.s_currentXP) >= Gameplay.instance.maxXP)
                {
                    Gameplay.instance.s_currentXP = Gameplay.instance.maxXP;
                }
                // iTween calls TweenXPBar by its string name on every update, so renaming that
                // method stops the bar animating; the 1.3 s wait outlasts the 1 s tween.
                iTween.ValueTo(this.gameObject, iTween.Hash("from", Gameplay.instance.s_currentXP - xpBoost, "to", Gameplay.instance.s_currentXP, "time", 1.0f,
                                                               "onupdatetarget", this.gameObject, "onupdate", "TweenXPBar", "easetype", iTween.EaseType.easeInQuad));

                yield return new WaitForSeconds(1.3f);

                // A full bar restarts at 0 after its animation; XP beyond maxXP is not carried
                // over.
                if (Gameplay.instance.s_currentXP >= Gameplay.instance.maxXP)
                {
                    Gameplay.instance.s_currentXP = 0.0f;
                }
            }

            // The popup appears only when the new count equals a threshold, such as the 6th win
            // with a threshold of 6.
            if (powerUpUnlockInts.Contains(Gameplay.instance.s_bossFightsWon) && !Gameplay.instance.iaps.s_unlockPowerups)
            {
                Gameplay.instance.powerupUnlocked.SetActive(true);
                AUDIO_PlayOneShot(m_eventUnlocked, m_soundUnlocked);
            }
            // Every fifth win (5, 10, ...) shows the flipper unlock, the same step as
            // BossFlippersUnlock uses.
            if (Gameplay.instance.s_bossFightsWon % 5 == 0)
            {
                yield return new WaitForSeconds(0.5f);
                Gameplay.instance.flipperUnlocked.SetActive(true);
                AUDIO_PlayOneShot(m_eventUnlocked, m_soundUnlocked);
            }

            yield return new WaitForSeconds(2.5f);
            Gameplay.instance.powerupUnlocked.SetActive(false);
            Gameplay.instance.flipperUnlocked.SetActive(false);

            // Restores the position moved by iTween.MoveTo so the next boss banner starts from the
            // same place.
            Gameplay.instance.bossLevelCompleteText.GetComponent<RectTransform>().position = iniPosBossText;
            Gameplay.instance.bossLevelCompleteText.SetActive(false);
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);

            // start cherry level
            StartCoroutine(Gameplay.instance.SpawnCherryLevel());
        }
        else
        {
            // Hide Xp Bar,
            Gameplay.instance.xpBarInGame.parent.gameObject.SetActive(false);
        }

        // Runs Gameplay's own completion step to its end, then waits until b is gone; Unity's null
        // check turns true once the object is destroyed.
        yield return StartCoroutine(Gameplay.instance.ShowLevelComplete(b));
        yield return new WaitUntil(() => b == null);

        print("Level Complete");

        if (!Gameplay.instance.challengeLevel)
        {
            // Level 50 or higher finishes the game: the level goes to PlayerPrefs, ES2 saves, and
            // after 2 s the game pauses and the active scene reloads. The pause follows the wait
            // because WaitForSeconds uses scaled time and would never end at timeScale 0.
            if (Gameplay.instance.currLevel >= 50)
            {
                Gameplay.instance.gameWinText.SetActive(true);
                PlayerPrefs.SetInt("LastGameHighestLevel", Gameplay.instance.currLevel);
                GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Save();
                yield return new WaitForSeconds(2.0f);
                Time.timeScale = 0;
                UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
            }
            else
            {
                // Any level below 50 starts the next level number.
                StartCoroutine(Gameplay.instance.StartNewLevel(Gameplay.instance.currLevel + 1));
            }
        }
        // Challenge level completed, back to challenge menu
        else
        {
            // Update high challenge completed
            if (Gameplay.instance.currChallengeLevel > Gameplay.instance.s_highChallengeCompleted)
            {
                // Only a higher challenge number replaces the stored best, both in Gameplay and in
                // PlayerPrefs.
                Gameplay.instance.s_highChallengeCompleted = Gameplay.instance.currChallengeLevel;
                PlayerPrefs.SetInt("HighChallengeCompleted", Gameplay.instance.s_highChallengeCompleted);
            }

            // Wait for Challenge complete text to disappear
            yield return new WaitUntil(() => Gameplay.instance.challengeLevelCompleteText.activeInHierarchy == false);
            // Pauses only after the banner has hidden, since the wait above runs on frames that a
            // zero timeScale would not stop but the banner's own timing would.
            Time.timeScale = 0;

            Destroy(GameObject.FindWithTag("Explosion_Lava"));

            Gameplay.instance.background.GetComponent<SpriteRenderer>().sprite = Gameplay.instance.normalBackground;

            // hide hud, show menu, open challenges
            Gameplay.instance.mb.hud.SetActive(false);
            Gameplay.instance.mb.bottomRowMenu.SetActive(true);
            Gameplay.instance.mb.spritesFG.SetActive(false);
            Gameplay.instance.mb.OpenChallenges();
            Gameplay.instance.challengeLevel = false;
        }
    }

    /// <summary>
    /// iTween onupdate callback: each interpolated value is written back to s_currentXP, so the
    /// stored XP follows the animation, and the bar is resized on the same 0..470 scale.
    /// </summary>
    public void TweenXPBar(float newValue)
    {
        Gameplay.instance.s_currentXP = newValue;
        Gameplay.instance.xpBarInGame.sizeDelta = new Vector2(MathHelper.Map(Gameplay.instance.s_currentXP, 0, Gameplay.instance.maxXP, 0, 470), Gameplay.instance.xpBarInGame.sizeDelta.y);
    }

    public void CheckGameOverWrapper()
    {
        // Starts CheckGameOver from a plain method call.
        StartCoroutine(CheckGameOver());
    }

    public IEnumerator CheckGameOver()
    {
        // The 0.3 s delay lets deferred Destroy calls finish and any new ball appear before the
        // scene is searched.
        yield return new WaitForSeconds(0.3f);
        // Game over needs no reserve balls and no Ball or BallDuplicate left in the scene;
        // otherwise nothing happens.
        if (Gameplay.instance.ballCount == 0 && GameObject.FindWithTag("Ball") == null && GameObject.FindWithTag("BallDuplicate") == null)
        {
            int difference = PlayerPrefs.GetInt("HighestLevel", 0) - Gameplay.instance.currLevel;
            // A revive is offered only while revived is false, on boss levels or 1 or 2 levels
            // below HighestLevel: HighestLevel 12 at level 10 gives 2 and qualifies, while level
            // 12 gives 0 and does not.
            if (Gameplay.instance.bossLevel || (difference > 0 && difference < 3))
            {
                if (!Gameplay.instance.revived)
                {
                    // Pausing and leaving without GameOver hands the outcome to the revive panel.
                    Time.timeScale = 0;
                    Gameplay.instance.panelRevive.SetActive(true);

                    yield break;
                }
            }
            Gameplay.instance.GameOver();
        }
    }

    /// <summary>
    /// Creates a fresh instance from the event path, places it at this object, starts it and
    /// releases it so FMOD frees it when playback ends. An empty path only logs a warning.
    /// </summary>
    private void AUDIO_PlayOneShot(EventInstance audioEvent, string audioName)
    {
        if (audioName.Length > 0)
        {
            audioEvent = RuntimeManager.CreateInstance(audioName);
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
