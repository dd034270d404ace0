/*
 * Drives the game through host commands to check challenge mode: which challenges unlock from the
 * saved best, the challenge theme, completing, losing, the boss challenge and replaying a lower
 * one. Each test builds a fresh Game, opens the challenge list from the main menu, clicks a grid
 * cell and waits for the level to start. It then plays by sending hit and wait commands.
 * PlayerPrefs "HighChallengeCompleted" holds the best completed challenge number, and the prepare
 * callback can seed it before the scene is built.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChallengeTests
{
    /// <summary>
    /// The challenge number is appended directly, so challenge 1 is the object ".../Challenge1".
    /// </summary>
    const string Grid = "Canvas/Panel_Challenges/Grid/Challenge";

    /// <summary>
    /// In these tests, with a best of b the cells 1 to b+1 are interactable and b+2 is not; for
    /// example, a best of 8 opens 9 but not 10.
    /// </summary>
    static bool Playable(int n) => Game.Get<Button>(Grid + n).interactable;

    /// <summary>Takes every item of the challenge, drains the ball and lets the banner play out.</summary>
    static void Complete(Game game, int items, string item = "Collectible_Challenge(Clone)")
    {
        // Each hit command reports the ball touching one collectible of that name, so items should
        // equal what the challenge spawned: 6 for challenge 1 and 7 for challenge 2 here.
        for (int i = 0; i < items; i++) game.Run("hit Ball(Clone) " + item);
        // The one second wait comes before draining the ball, and the four seconds after it let
        // the completion play out so the list is showing when the caller asserts.
        game.Run("wait 1", "hit Board/Drain Ball(Clone)", "wait 4");
    }

    [Fact]
    public void Challenge_PlaysInItsThemeAndCompletingSavesTheBestAndReturnsToTheList()
    {
        using var game = new Game();
        game.Run("click Canvas/MainMenu/Button_Challenges");
        // With an empty save, only challenge 1 is open.
        Assert.True(Playable(1));
        Assert.False(Playable(2));

        // The three second wait gives the level time to spawn the ball and the items.
        game.Run("click " + Grid + "1", "wait 3");
        Assert.True(Game.G.challengeLevel);
        Assert.False(Game.Find("Canvas/Panel_Challenges").activeSelf);
        // While a challenge runs, the background and ball use challenge sprites, and the HUD item
        // count equals the spawned challenge collectibles.
        Assert.Equal("Background_Challenge", Game.Get<SpriteRenderer>("Board/Background").sprite.name);
        Assert.Equal("Ball_Challenge", Game.Get<SpriteRenderer>("Ball(Clone)").sprite.name);
        Assert.Equal("6", Game.Get<Text>("Canvas/HUD/Text_Items").text);
        Assert.Equal(6, Count("Collectible_Challenge(Clone)"));

        Complete(game, 6);
        // Completing returns to the list with the HUD hidden, the challenge flag cleared, time
        // frozen at 0 and the normal background back. The best becomes 1, which opens challenge 2.
        Assert.True(Game.Find("Canvas/Panel_Challenges").activeInHierarchy);
        Assert.False(Game.Find("Canvas/HUD").activeSelf);
        Assert.False(Game.G.challengeLevel);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("Background_Normal", Game.Get<SpriteRenderer>("Board/Background").sprite.name);
        Assert.Equal(1, PlayerPrefs.GetInt("HighChallengeCompleted", 0));
        Assert.True(Playable(2));
        Assert.False(Playable(3));
    }

    [Fact]
    public void Challenge_LosingEveryBallReturnsToTheListWithoutProgress()
    {
        using var game = new Game();
        game.Run("click Canvas/MainMenu/Button_Challenges", "click " + Grid + "1", "wait 3");
        // Three drains, with waits for the next ball to appear, spend every ball of the challenge.
        game.Run("hit Board/Drain Ball(Clone)", "wait 1", "hit Board/Drain Ball(Clone)", "wait 3",
                 "hit Board/Drain Ball(Clone)", "wait 1");
        Assert.True(Game.Find("Canvas/Panel_Challenges").activeInHierarchy);
        // A lost challenge shows no restart panel and leaves the best at 0, so challenge 2 stays
        // locked.
        Assert.False(Game.Find("Canvas/Panel_Restart").activeSelf);
        Assert.False(Game.G.challengeLevel);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(0, PlayerPrefs.GetInt("HighChallengeCompleted", 0));
        Assert.False(Playable(2));
    }

    [Fact]
    public void Challenge_BossChallengeShowsTheBossIntroAndItsBanner()
    {
        // A best of 8 opens challenge 9, the boss challenge.
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighChallengeCompleted", 8));
        game.Run("click Canvas/MainMenu/Button_Challenges");
        Assert.True(Playable(9));
        Assert.False(Playable(10));

        // By 0.6 seconds the boss intro sound has printed and its banner is up; three seconds
        // later the banner is gone.
        string intro = game.Run("click " + Grid + "9", "wait 0.6");
        Assert.Contains("FMOD: event:/Gameplay/BossIntro", intro);
        Assert.True(Game.G.bossLevel);
        Assert.True(Game.Find("Canvas/Banner_BossLevel").activeSelf);
        game.Run("wait 3");
        Assert.False(Game.Find("Canvas/Banner_BossLevel").activeSelf);
        Assert.Equal(14, Count("Collectible_BossChallenge(Clone)"));

        for (int i = 0; i < 14; i++) game.Run("hit Ball(Clone) Collectible_BossChallenge(Clone)");
        // Only half a second after the drain the boss-complete banner is up; four more seconds
        // bring back the list.
        game.Run("wait 1", "hit Board/Drain Ball(Clone)", "wait 0.5");
        Assert.True(Game.Find("Canvas/Banner_BossComplete").activeSelf);
        game.Run("wait 4");
        Assert.True(Game.Find("Canvas/Panel_Challenges").activeInHierarchy);
        Assert.Equal(9, PlayerPrefs.GetInt("HighChallengeCompleted", 0));
        // Winning the boss challenge raises the best to 9 but leaves s_bossFightsWon at 0.
        Assert.Equal(0, Game.G.s_bossFightsWon);
        Assert.True(Playable(10));
    }

    [Fact]
    public void Challenge_LockRule_ReplayingALowerChallengeKeepsTheBest()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighChallengeCompleted", 5));
        game.Run("click Canvas/MainMenu/Button_Challenges");
        Assert.True(Playable(6));
        // The open cell 6 has its Image at alpha 0, while the locked cell 7 hides its Text and
        // shows its Image at full alpha.
        Assert.Equal(0f, Game.Get<Image>(Grid + "6/Image").alpha);
        Assert.False(Playable(7));
        Assert.Equal(0f, Game.Get<Text>(Grid + "7/Text").alpha);
        Assert.Equal(1f, Game.Get<Image>(Grid + "7/Image").alpha);

        // Challenge 2 has 7 items, which is why Complete is called with 7.
        game.Run("click " + Grid + "2", "wait 3");
        Complete(game, 7);
        Assert.True(Game.Find("Canvas/Panel_Challenges").activeInHierarchy);
        // Completing a challenge below the best leaves both the saved and the in-memory best at 5,
        // so the lock line stays between 6 and 7.
        Assert.Equal(5, PlayerPrefs.GetInt("HighChallengeCompleted", 0));
        Assert.Equal(5, Game.G.s_highChallengeCompleted);
        Assert.True(Playable(6));
        Assert.False(Playable(7));
    }

    /// <summary>
    /// Matches on the exact object name, unlike Game.Count, so ordinary, challenge and boss
    /// collectibles that share the tag can be counted apart.
    /// </summary>
    static int Count(string name)
    {
        int n = 0;
        foreach (var go in GameObject.FindGameObjectsWithTag("Collectible")) if (go.name == name) n++;
        return n;
    }
}
