/*
 * Plays the game through Game and checks what happens as balls drain: the HUD ball counter, the
 * last-ball banner, the revive offer and the restart panel with its rewarded-ad buttons. Each test
 * builds a fresh Game in a using block, sometimes with a prepare action that sets PlayerPrefs
 * before play begins, or with a seed. Run takes commands such as "hit", "click" and "wait" and
 * returns output that the tests search for ad and audio lines. Results are read back from UI
 * paths, from fields reached through Game.G, and from PlayerPrefs and the autosave file.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 10-12: losing balls, the revive offer, the restart panel.</summary>
public class BallTests
{
    /// <summary>
    /// Path prefixes that are joined to a child name. For example, Restart + "Button_Home" gives
    /// "Canvas/Panel_Restart/Button_Home".
    /// </summary>
    const string Restart = "Canvas/Panel_Restart/", Revive = "Canvas/Panel_Revive/";

    internal static string Text(string path) => Game.Get<Text>(path).text;

    /// <summary>
    /// Uses activeInHierarchy, so a button under a hidden panel counts as hidden even when its own
    /// flag is on.
    /// </summary>
    internal static bool Active(string path) => Game.Find(path).activeInHierarchy;

    /// <summary>The ball in play becomes the last one and drains.</summary>
    internal static void LoseLast(Game game)
    {
        // Zeroing ballCount skips the earlier drains that the first test walks through one by one,
        // so a single hit ends the run.
        Game.G.ballCount = 0;
        game.Run("hit Board/Drain Ball(Clone)", "wait 1");
    }

    [Fact]
    public void LosingBalls_WarnsBeforeTheLastOne_ThenGameOverSavesAndShowsTheRestartPanel()
    {
        // LastGameHighestLevel starts at 7 and is asserted to be 1 at the end. This shows that
        // game over overwrites it with this run's level even when the stored value is larger.
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("LastGameHighestLevel", 7));
        game.Play();
        // The counter excludes the ball in play. "2" with one ball on the board means three in
        // all, and one drain brings it to "1" with a new ball spawned.
        Assert.Equal("2", Text("Canvas/HUD/Text_Balls"));
        game.Run("hit Board/Drain Ball(Clone)", "wait 1");
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal("1", Text("Canvas/HUD/Text_Balls"));

        // A drain with the counter at 1 leaves no ball for a second while the banner shows. After
        // the next second the banner hides and the last ball appears.
        game.Run("hit Board/Drain Ball(Clone)", "wait 1");
        Assert.True(Active("Canvas/Banner_LastBall"));
        Assert.Equal(0, Game.Count("Ball"));
        game.Run("wait 1");
        Assert.False(Active("Canvas/Banner_LastBall"));
        Assert.Equal(1, Game.Count("Ball"));

        // With no best preset, level 1 is not one or two below it and is not a boss level, so only
        // the restart panel opens. The run pauses, HighestLevel becomes 1, collectibles are
        // cleared and autosave.txt is written.
        Assert.Contains("FMOD: event:/BallSpawn/Death", game.Run("hit Board/Drain Ball(Clone)", "wait 1"));
        Assert.False(Active("Canvas/Panel_Revive"));
        Assert.True(Active("Canvas/Panel_Restart"));
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(1, PlayerPrefs.GetInt("HighestLevel"));
        Assert.Equal(1, PlayerPrefs.GetInt("LastGameHighestLevel"));
        Assert.Equal(0, Game.Count("Collectible"));
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "autosave.txt")));
    }

    [Fact]
    public void Revive_IsOfferedOnBossLevelsOrOneToTwoBelowTheBest_OncePerRun()
    {
        // With best 4, level 1 is three below, so revive is not offered. With best 3, it is two
        // below, so revive is offered once. After a revive, the next loss goes straight to the
        // restart panel.
        using (var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 4)))
        {
            game.Play();
            LoseLast(game);   // three below the best
            Assert.False(Active("Canvas/Panel_Revive"));
            Assert.True(Active("Canvas/Panel_Restart"));
        }
        using (var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 3)))
        {
            game.Play();
            LoseLast(game);   // two below
            Assert.True(Active("Canvas/Panel_Revive"));
            game.Run("click " + Revive + "Button_MoreBalls", "wait 1");
            LoseLast(game);   // revived once already
            Assert.False(Active("Canvas/Panel_Revive"));
            Assert.True(Active("Canvas/Panel_Restart"));
        }
        using (var game = new Game())
        {
            game.Play();
            // After PowerUpTests.Finish(game, 14, 5), the stage reads 15. That is the new best,
            // yet revive is still offered because the test name counts it as a boss level.
            PowerUpTests.Finish(game, 14, 5);
            LoseLast(game);   // level 15 is the best, but a boss level
            Assert.True(Active("Canvas/Panel_Revive"));
            Assert.Equal("15", Text(Revive + "Text_Stage"));
            // Declining the revive opens the restart panel and stores 15 as this run's level.
            game.Run("click " + Revive + "Button_NoThanks");
            Assert.False(Active("Canvas/Panel_Revive"));
            Assert.True(Active("Canvas/Panel_Restart"));
            Assert.Equal(15, PlayerPrefs.GetInt("LastGameHighestLevel"));
        }
    }

    [Fact]
    public void MoreBalls_RevivesWithThreeBallsAfterTheRewardedAd()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 2));
        game.Play();
        LoseLast(game);
        // The revive panel leaves the game paused. The finished ad restores timeScale to 1.
        Assert.Equal(0f, Time.timeScale);
        var output = game.Run("click " + Revive + "Button_MoreBalls", "wait 1");
        Assert.Contains("Ads: video rewardedVideo shown, Finished", output);
        Assert.False(Active("Canvas/Panel_Revive"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal("2", Text("Canvas/HUD/Text_Balls"));   // three: the one in play and two more
    }

    [Fact]
    public void MoreBalls_WithAdsRemoved_RevivesAtOnce()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 2));
        game.Play();
        // With s_removeAds set, no "Ads:" line is printed. ballCount 2 is the same state that
        // shows "2" on the HUD after the ad revive.
        Game.G.s_removeAds = true;
        LoseLast(game);
        var output = game.Run("click " + Revive + "Button_MoreBalls", "wait 1");
        Assert.DoesNotContain("Ads:", output);
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal(2, Game.G.ballCount);
    }

    [Fact]
    public void SkippedOrFailedAds_GrantNoReward()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 2));
        game.Play();
        LoseLast(game);
        // nextResult chooses how the next ad ends. Skipped leaves the revive panel open with no
        // ball. Failed on ExtraCherry keeps the count at 0. Skipped on FastStart leaves the flag
        // false and the button shown, so it can be tried again.
        Advertisement.nextResult = ShowResult.Skipped;
        Assert.Contains("shown, Skipped", game.Run("click " + Revive + "Button_MoreBalls", "wait 1"));
        Assert.True(Active("Canvas/Panel_Revive"));
        Assert.Equal(0, Game.Count("Ball"));

        game.Run("click " + Revive + "Button_NoThanks");
        Advertisement.nextResult = ShowResult.Failed;
        game.Run("click " + Restart + "Button_ExtraCherry");
        Assert.Equal(0, Game.G.s_currCherryCount);
        Advertisement.nextResult = ShowResult.Skipped;
        game.Run("click " + Restart + "Button_FastStart");
        Assert.False(Game.G.s_fastStart);
        Assert.True(Active(Restart + "Button_FastStart"));
    }

    [Fact]
    public void RestartPanel_ShowsTheStage_AndHidesOneRewardButton()
    {
        using var game = new Game(seed: 2);
        game.Play();
        LoseLast(game);
        Assert.Equal("1", Text(Restart + "Text_Stage"));
        Assert.True(Active(Restart + "Button_ExtraCherry"));
        // Before any boss fight is won, only the cherry button is shown.
        Assert.False(Active(Restart + "Button_X2Powerups"));   // power-ups still locked

        game.Run("click " + Restart + "Button_Restart", "wait 1");
        Game.G.s_bossFightsWon = 1;
        // Bit 1 marks a loss where the cherry button was the one shown, and bit 2 one where the x2
        // button was. After eight losses, 3 means each appeared at least once and never both
        // together.
        int hidden = 0;
        for (int i = 0; i < 8; i++)
        {
            LoseLast(game);
            var shown = new[] { "Button_ExtraCherry", "Button_X2Powerups" }.Where(b => Active(Restart + b)).ToList();
            Assert.Single(shown);
            hidden |= shown[0] == "Button_ExtraCherry" ? 1 : 2;
            game.Run("click " + Restart + "Button_Restart", "wait 1");
        }
        Assert.Equal(3, hidden);   // either one
    }

    [Fact]
    public void RestartButton_StartsLevelOne_OrSixtyPercentOfTheBestAfterTheFastStartAd()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 20));
        game.Play();
        LoseLast(game);
        game.Run("click " + Restart + "Button_Restart", "wait 1");
        Assert.False(Active("Canvas/Panel_Restart"));
        Assert.Equal("Stage 1", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.Equal(1, Game.Count("Ball"));
        // The count is 2: the first game plus this restart.
        Assert.Equal(2, PlayerPrefs.GetInt("GameStartedCount"));

        // After the fast-start ad, the restart begins at 60 percent of the best, which with best
        // 20 gives 0.6 × 20 = Stage 12. The used button is then hidden.
        LoseLast(game);
        Assert.Contains("Ads: video rewardedVideo shown, Finished", game.Run("click " + Restart + "Button_FastStart"));
        Assert.False(Active(Restart + "Button_FastStart"));
        game.Run("click " + Restart + "Button_Restart", "wait 1");
        Assert.Equal("Stage 12", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.Equal(1, Game.Count("Ball"));
    }

    [Fact]
    public void FastStart_NeverGoesBelowLevelOne()
    {
        // With best 1, sixty percent is 0.6 of a level, and the restart still reads Stage 1.
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 1));
        game.Play();
        LoseLast(game);
        game.Run("click " + Restart + "Button_FastStart", "click " + Restart + "Button_Restart", "wait 1");
        Assert.Equal("Stage 1", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.Equal(1, Game.Count("Ball"));
    }

    [Fact]
    public void HomeButton_ReloadsTheSceneToTheMenu()
    {
        using var game = new Game();
        game.Play();
        // Holding the old Game.G lets NotSame prove that the Home click replaced it after the
        // reload. The menu then shows stage 1 of 50 and stays paused.
        var before = Game.G;
        LoseLast(game);
        game.Run("click " + Restart + "Button_Home", "wait 0.1");
        Assert.NotSame(before, Game.G);
        Assert.True(Active("Canvas/MainMenu"));
        Assert.False(Active("Canvas/HUD"));
        Assert.Equal("1/50", Text("Canvas/MainMenu/Text_Stage"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void ExtraCherry_Adds100CherriesByAd_AndSaves()
    {
        using var game = new Game();
        game.Play();
        LoseLast(game);
        // The reward adds 100 to an empty count, updates the menu text, hides the button and is
        // saved to autosave.txt as a tab-separated key and value.
        Assert.Contains("Ads: video rewardedVideo shown, Finished", game.Run("click " + Restart + "Button_ExtraCherry"));
        Assert.Equal(100, Game.G.s_currCherryCount);
        Assert.Equal("100", Text("Canvas/MainMenu/Text_Cherries"));
        Assert.False(Active(Restart + "Button_ExtraCherry"));
        var save = File.ReadAllText(Path.Combine(Application.persistentDataPath, "autosave.txt"));
        Assert.Contains("s_currCherryCount\t100", save);
    }

    [Fact]
    public void X2Powerups_ByAdLastSixHundredSeconds_WithACountdown()
    {
        using var game = new Game(seed: 4);   // the x2 button is the one shown
        game.Play();
        Game.G.s_bossFightsWon = 1;
        LoseLast(game);
        Assert.Contains("Finished", game.Run("click " + Restart + "Button_X2Powerups"));
        Assert.False(Active(Restart + "Button_X2Powerups"));
        // The waits bracket the 600 seconds. After 2.5 s the timer starts with "09:5". The waits
        // then total 2.5 + 1 + 585 = 588.5 s with x2 still on, and 15 s more brings the total to
        // 603.5 s, so it has ended.
        game.Run("click " + Restart + "Button_Restart", "wait 2.5");
        Assert.True(Game.G.bs.s_x2Powerups);
        Assert.True(Active("Canvas/HUD/X2Powerups"));
        Assert.StartsWith("09:5", Text("Canvas/HUD/X2Powerups/Text_Time"));
        LoseLast(game);   // while x2 runs the panel hides its button
        Assert.False(Active(Restart + "Button_X2Powerups"));
        Assert.True(Active(Restart + "Button_ExtraCherry"));
        game.Run("click " + Restart + "Button_Restart", "wait 585");
        Assert.True(Game.G.bs.s_x2Powerups);
        game.Run("wait 15");
        Assert.False(Game.G.bs.s_x2Powerups);
        Assert.False(Active("Canvas/HUD/X2Powerups"));
    }
}
