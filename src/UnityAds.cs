/*
 * Shows a rewarded video ad and, only when the ad plays to the end, grants the reward selected in
 * adReward. After granting it, it saves the game through the ES2 auto save manager. Skipped or
 * failed ads are only logged, so no reward is given and nothing is saved. adReward and
 * buttonUnlockWithVideo must be set before ShowRewardedAd is called.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAds : MonoBehaviour
{
    public enum AdReward { None, Cherry, X2Powerup, FastStart, Revive, UnlockShopItem }
    public AdReward adReward;

    public Button_UnlockWithVideo buttonUnlockWithVideo;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void ShowRewardedAd()
    {
        // If the "rewardedVideo" placement isn't ready, the call does nothing and HandleShowResult
        // is never called.
        if (Advertisement.IsReady("rewardedVideo"))
        {
            var options = new ShowOptions { resultCallback = HandleShowResult };
            Advertisement.Show("rewardedVideo", options);
        }
    }

    private void HandleShowResult(ShowResult result)
    {
        switch (result)
        {
            case ShowResult.Finished:
                Debug.Log("The ad was successfully shown.");

                if (adReward == AdReward.Cherry)
                {
                    // Adds 100 cherries and refreshes both the menu and the in-game counters.
                    Gameplay.instance.s_currCherryCount += 100;

                    Gameplay.instance.cherryMenuText.text = Gameplay.instance.s_currCherryCount.ToString();
                    Gameplay.instance.cherryInGameText.text = Gameplay.instance.s_currCherryCount.ToString();
                }
                else if (adReward == AdReward.X2Powerup)
                {
                    Gameplay.instance.bs.s_x2Powerups = true;
                    // Restarts the elapsed time and records now as the powerup's start time.
                    Gameplay.instance.s_currX2powerupsTime = 0;
                    Gameplay.instance.s_x2powerupsTime = System.DateTime.Now;
                }
                else if (adReward == AdReward.FastStart)
                {
                    Gameplay.instance.s_fastStart = true;
                    // Records the highest level reached, defaulting to 0, and hides the fast start
                    // button so it can't be claimed twice.
                    Gameplay.instance.s_fastStartHighLevel = PlayerPrefs.GetInt("HighestLevel", 0);
                    Gameplay.instance.fastStartButton.SetActive(false);
                }
                else if (adReward == AdReward.Revive)
                {
                    Gameplay.instance.Revive();
                }
                else if (adReward == AdReward.UnlockShopItem)
                {
                    buttonUnlockWithVideo.UnlockItemOnVideoComplete();
                }

                // The save manager is looked up by object name, so that object must exist in the
                // scene under this exact name.
                GameObject.Find("ES2 Auto Save Manager").GetComponent<ES2AutoSaveManager>().Save();
                break;
            case ShowResult.Skipped:
                Debug.Log("The ad was skipped before reaching the end.");
                break;
            case ShowResult.Failed:
                Debug.LogError("The ad failed to be shown.");
                break;
        }
    }
}
