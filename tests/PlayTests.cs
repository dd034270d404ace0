/*
 * Tests level play: level one's setup, hand-placed layouts, level-dependent bouncers, obstacles,
 * skulls and cherries, the level-three tutorial, the level-six pop-up, batch respawns, the pin,
 * and collecting through to completion. Tests start either from the menu with Game.Play or
 * directly with StartLevel, which runs Gameplay.StartNewLevel as a coroutine. Fixed seeds make the
 * random boards repeatable, so counts can be asserted exactly. Some tests build several Games in a
 * row, each disposed before the next, to compare levels from a fresh save.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayTests
{
    static string Text(string path) => Game.Get<Text>(path).text;

    static bool Active(string path) => Game.Find(path).activeInHierarchy;

    static string Sprite(string path) => Game.Get<SpriteRenderer>(path).sprite.name;

    /// <summary>Starts level n from the menu through Gameplay.StartNewLevel, with time running.</summary>
    static void StartLevel(int n)
    {
        // Launch leaves time frozen at 0 behind the menu, so it is set to 1 to let the level run
        // as it would after Play.
        Time.timeScale = 1f;
        Game.G.StartCoroutine(Game.G.StartNewLevel(n));
    }

    /// <summary>
    /// Counts direct children only, such as the hand-placed pieces under Board/StaticSpawned.
    /// </summary>
    static int Children(string path) => Game.Find(path).transform.childCount;

    [Fact]
    public void Play_SetsUpLevelOne()
    {
        using var game = new Game(seed: 5);
        // Level one shows one ball in play with 2 in reserve and 5 items. The first game sets both
        // GameStartedCount and HighestLevel to 1.
        string output = game.Play();
        Assert.Contains("FMOD: event:/BallSpawn/Spawn", output);
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal(5, Game.Count("Collectible"));
        Assert.Equal("5", Text("Canvas/HUD/Text_Items"));
        Assert.Equal("2", Text("Canvas/HUD/Text_Balls"));
        Assert.Equal("Stage 1", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.True(Active("Canvas/HUD/StageBar/Stage1"));
        Assert.False(Active("Canvas/HUD/StageBar/Stage2"));
        Assert.Equal("Background_Normal", Sprite("Board/Background"));
        Assert.False(Active("Canvas/MainMenu"));
        Assert.Equal(0, Game.Count("Cherry"));
        Assert.Equal(1, PlayerPrefs.GetInt("GameStartedCount"));
        Assert.Equal(1, PlayerPrefs.GetInt("HighestLevel"));
    }

    [Fact]
    public void HandPlacedLayouts_ReplaceTheRandomBoard()
    {
        using (var game = new Game())
        {
            // Level 5 places 5 unboxed items and 6 static pieces, among them a boss bouncer. Level
            // 20 places 10 boxed items and a skull. Level 35 places 12 items, one skull, no
            // obstacle and 14 static pieces.
            StartLevel(5);
            game.Run("wait 3");
            Assert.Equal(5, Game.Count("Collectible"));
            Assert.Equal("5", Text("Canvas/HUD/Text_Items"));
            Assert.All(GameObject.FindGameObjectsWithTag("Collectible"), i => Assert.False(i.transform.Find("Box").gameObject.activeSelf));
            Assert.Equal(6, Children("Board/StaticSpawned"));
            Assert.NotNull(Game.Find("Board/StaticSpawned/Bouncer_Boss(Clone)"));
        }
        using (var game = new Game())
        {
            StartLevel(20);
            game.Run("wait 3");
            Assert.Equal(10, Game.Count("Collectible"));
            Assert.All(GameObject.FindGameObjectsWithTag("Collectible"), i => Assert.True(i.transform.Find("Box").gameObject.activeSelf));
            Assert.Equal(1, Game.Count("Skull"));
        }
        using (var game = new Game())
        {
            StartLevel(35);
            game.Run("wait 3");
            Assert.Equal(12, Game.Count("Collectible"));
            Assert.Equal(1, Game.Count("Skull"));
            Assert.Equal(0, Game.Count("Obstacle"));
            Assert.Equal(14, Children("Board/StaticSpawned"));
        }
    }

    [Fact]
    public void BouncersObstaclesSkullsAndCherries_FollowTheLevel()
    {
        using (var game = new Game(seed: 4))
        {
            StartLevel(4);
            game.Run("wait 3");
            Assert.Equal(0, Game.Count("Cherry"));
            // On level 4 there are no cherries, and no bouncer in either list is active.
            Assert.Empty(Game.G.bouncerList1.Concat(Game.G.bouncerList2).Where(b => b.activeSelf));
        }
        using (var game = new Game(seed: 4))
        {
            StartLevel(23);
            game.Run("wait 3");
            // With seed 4, level 23 has 1 to 7 cherries, one obstacle and no skull; level 33 has
            // no obstacle but a red skull.
            Assert.InRange(Game.Count("Cherry"), 1, 7);
            Assert.Equal(1, Game.Count("Obstacle"));
            Assert.Equal(0, Game.Count("Skull"));
        }
        using (var game = new Game(seed: 4))
        {
            StartLevel(33);
            game.Run("wait 3");
            Assert.Equal(0, Game.Count("Obstacle"));
            Assert.NotNull(Game.Find("RedSkull(Clone)"));
        }
    }

    [Fact]
    public void Tutorial_ShowsOnceOnLevelThreeUntilATap()
    {
        using var game = new Game();
        StartLevel(3);
        // A second into level 3, after a tap, the tutorial is up, TutorialComplete is already 1
        // and no ball exists. The tutorial stays up through 3 more seconds.
        game.Run("wait 1", "tap");
        Assert.True(Active("Canvas/Tutorial"));
        Assert.Equal(1, PlayerPrefs.GetInt("TutorialComplete"));
        Assert.Equal(0, Game.Count("Ball"));
        game.Run("wait 3");
        Assert.True(Active("Canvas/Tutorial"));
        // A tap then closes it, and the ball appears within half a second.
        game.Run("tap", "wait 0.5");
        Assert.False(Active("Canvas/Tutorial"));
        Assert.Equal(1, Game.Count("Ball"));

        game.Run("hit Board/Drain Ball(Clone)");
        // Starting level 3 again with TutorialComplete set shows no tutorial.
        StartLevel(3);
        game.Run("wait 0.5");
        Assert.False(Active("Canvas/Tutorial"));
    }

    [Fact]
    public void LevelSixPopUp_ShowsOnceFromTheThirdGameAndClosesWithTheButton()
    {
        // With GameStartedCount seeded to 1 the level-six pop-up stays hidden; seeded to 3, it
        // shows.
        using (var game = new Game(prepare: () => PlayerPrefs.SetInt("GameStartedCount", 1)))
        {
            StartLevel(6);
            game.Run("wait 0.5");
            Assert.False(Active("Canvas/PopUp"));
        }
        using (var game = new Game(prepare: () => PlayerPrefs.SetInt("GameStartedCount", 3)))
        {
            StartLevel(6);
            game.Run("wait 0.5");
            Assert.True(Active("Canvas/PopUp"));
            // The pop-up freezes time and stores KingsSecret = 1. Its close button plays a sound,
            // restores time, and a ball follows within a second.
            Assert.Equal(0f, Time.timeScale);
            Assert.Equal(1, PlayerPrefs.GetInt("KingsSecret"));
            Assert.Contains("FMOD: event:/Button_PopUpClose/UI_Tap", game.Run("click Canvas/PopUp/Button_PopUpClose"));
            Assert.False(Active("Canvas/PopUp"));
            Assert.Equal(1f, Time.timeScale);
            game.Run("wait 1");
            Assert.Equal(1, Game.Count("Ball"));
        }
    }

    [Fact]
    public void Batches_SpawnAgainOnceTheBoardIsEmpty()
    {
        using var game = new Game(seed: 6);
        // With seed 6, level 11 starts with 8 items and the HUD shows 7 once they are gone. The
        // next 7 arrive within 2.1 seconds, and no more spawn while they remain.
        StartLevel(11);
        game.Run("wait 1.5");
        Assert.Equal(8, Game.Count("Collectible"));
        for (int i = 0; i < 8; i++) game.Run("hit Ball(Clone) Collectible(Clone)");
        Assert.Equal(0, Game.Count("Collectible"));
        Assert.Equal("7", Text("Canvas/HUD/Text_Items"));
        game.Run("wait 2.1");
        Assert.Equal(7, Game.Count("Collectible"));
        game.Run("wait 2.1");
        Assert.Equal(7, Game.Count("Collectible"));
    }

    [Fact]
    public void Pin_FlipsOnATapAndHarderWhileHeld()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("SelectedPin", 1));
        game.Play();
        var pin = Game.Get<Rigidbody2D>("SpritesFG/MainPin/Pin");
        // SelectedPin 1 gives the Pin_Cherry1 sprite.
        Assert.Equal("Pin_Cherry1", Sprite("SpritesFG/MainPin/Pin"));
        Assert.Contains("FMOD: event:/PinMovement/Flip", game.Run("tap"));
        Assert.Empty(FMODUnity.RuntimeManager.instances);   // each sound's instance is released once started
        Assert.True(pin.velocity.y > 0);
        // The pin is stopped so the held press is measured from rest.
        pin.velocity = Vector2.zero;
        // Holding for half a second prints Flip only once and leaves the vertical speed at twice
        // hitForce, to one decimal.
        string output = game.Run("press", "wait 0.5");
        Assert.Single(output.Split('\n').Where(l => l.Contains("PinMovement/Flip")));
        Assert.Equal(2 * pin.GetComponent<PinMovement>().hitForce, pin.velocity.y, 1);
        game.Run("release");
    }

    [Fact]
    public void Pin_IsStillWhilePausedAndTheMirrorPinSlidesIn()
    {
        using var game = new Game();
        game.Play();
        var pin = Game.Get<Rigidbody2D>("SpritesFG/MainPin/Pin");
        // With time at 0 a tap neither prints Flip nor moves the pin; time is set back to 1 for
        // the mirror check.
        Time.timeScale = 0f;
        Assert.DoesNotContain("Flip", game.Run("tap"));
        Assert.Equal(Vector2.zero, pin.velocity);
        Time.timeScale = 1f;

        var mirror = Game.Find("SpritesFG/MirrorPin").transform;
        var home = mirror.position;
        // Once activated, the mirror pin is more than 0.5 units left of its home after 0.1 seconds
        // and back home exactly by 0.6 seconds.
        Game.G.mirrorPin.SetActive(true);
        game.Run("wait 0.1");
        Assert.True(mirror.position.x < home.x - 0.5f);
        Assert.Equal("Pin_Default", Sprite("SpritesFG/MirrorPin/Pin"));
        game.Run("wait 0.5");
        Assert.Equal(home, mirror.position);
    }

    [Fact]
    public void Collecting_CountsDownShowsTheStreakAndCompletesTheLevel()
    {
        using var game = new Game(seed: 7);
        game.Play();
        for (int i = 0; i < 4; i++) game.Run("wait 1", "hit Ball(Clone) Collectible(Clone)");   // each within 1.5 s of the last
        // Four hits with 1 second between them leave 1 item and show the streak banner within 0.1
        // seconds.
        Assert.Equal("1", Text("Canvas/HUD/Text_Items"));
        game.Run("wait 0.1");
        Assert.True(Active("Canvas/Banner_Streak"));

        // The fifth item completes the level with its sound and banner, even with the ball still
        // in play.
        string output = game.Run("hit Ball(Clone) Collectible(Clone)", "wait 0.1");
        Assert.Equal("0", Text("Canvas/HUD/Text_Items"));
        Assert.Contains("FMOD: event:/BallSpawn/LevelComplete", output);
        Assert.True(Active("Canvas/Banner_LevelComplete"));
        output = game.Run("hit Board/Drain Ball(Clone)", "wait 2");
        // Everything printed before "Level Complete" is checked for a spawn sound, so no new ball
        // spawns before the level is done.
        Assert.DoesNotContain("BallSpawn/Spawn", output.Split("Level Complete")[0]);
        Assert.Contains("Level Complete", output);
        Assert.False(Active("Canvas/Banner_LevelComplete"));
        game.Run("wait 1");
        Assert.Equal("Stage 2", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.Equal(2, PlayerPrefs.GetInt("HighestLevel"));
        Assert.Equal(1, Game.Count("Ball"));
        // Stage 2 brings one ball and 6 items, and the best becomes 2.
        Assert.Equal(6, Game.Count("Collectible"));
    }

    [Fact]
    public void Completing_KeepsAHigherBestAndWaitsForTheLastBall()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 12));
        game.Play();
        for (int i = 0; i < 4; i++) game.Run("wait 2", "hit Ball(Clone) Collectible(Clone)");   // no streak: the window runs out
        game.Run("wait 0.1");
        Assert.False(Active("Canvas/Banner_Streak"));
        // Even 3 seconds after the last item the stage stays 1 while the ball is in play; only the
        // drain moves it to 2. The saved best of 12 stays.
        game.Run("hit Ball(Clone) Collectible(Clone)", "wait 3");
        Assert.Equal("Stage 1", Text("Canvas/HUD/LevelInfo/Text_Level"));
        game.Run("hit Board/Drain Ball(Clone)", "wait 1");
        Assert.Equal("Stage 2", Text("Canvas/HUD/LevelInfo/Text_Level"));
        Assert.Equal(12, PlayerPrefs.GetInt("HighestLevel"));
        Assert.Equal("12", Text("Canvas/HUD/Text_HighLevel"));
    }
}
