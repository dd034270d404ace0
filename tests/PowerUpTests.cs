/*
 * Checks power-ups, KING letters, boss and cherry levels, bouncers, skulls and the level-50 win by
 * driving a played game with scripted commands such as "hit" and "wait" and reading the global
 * Game.G state and scene objects by path. The helpers at the top are shared steps. Finish forces
 * the level counters so that hitting the remaining collectibles and draining ends the level. Drop
 * places a pickup prefab and Take makes the ball hit it. X2 turns on the doubled power-up state,
 * and CollectKing repeats Drop and Take until the king pin has life. Each test disposes its Game
 * through `using`, and most pass a seed so random rolls repeat. Sounds are confirmed by searching
 * the returned output for "FMOD: event:" lines.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static BallTests;
using Kind = PowerUps.PowerUp;

/// <summary>Jobs 13-18: power-ups, KING letters, boss levels, cherries, bouncers and skulls, the win.</summary>
public class PowerUpTests
{
    /// <summary>
    /// The ball clone hitting the board's drain; tests use it to spend a ball or end a level.
    /// </summary>
    const string Drain = "hit Board/Drain Ball(Clone)";

    /// <summary>Completes the level in play as `level`: the ball takes the items left as its last and drains.</summary>
    internal static string Finish(Game game, int level, float wait)
    {
        // Collectibles still on the board are gathered first, so the counters can be set as if
        // every other item of the level were already taken.
        var items = GameObject.FindGameObjectsWithTag("Collectible");
        Game.G.currLevel = level;
        Game.G.maxItemCount = 0;
        // The items already counted are the level's total minus those left. For example, a level
        // of 20 items with 3 on the board gives 17, so hitting the 3 reaches 20.
        Game.G.currItemCount = Game.G.levels[level - 1].items - items.Length;
        var output = "";
        // Each remaining item is hit in turn, and the output is concatenated so callers can search
        // it for the sounds of the level change.
        foreach (var item in items) output += game.Run("hit Ball(Clone) " + Engine.PathOf(item));
        // The final drain ends the level, and `wait` gives banners and the next board time to
        // appear; callers pass longer waits when they assert on what follows.
        return output + game.Run(Drain, "wait " + wait);
    }

    /// <summary>
    /// Drains a specific ball by its own path, so duplicate balls can be removed without touching
    /// the main "Ball(Clone)".
    /// </summary>
    static void DrainOne(Game game, GameObject ball) => game.Run("hit Board/Drain " + Engine.PathOf(ball), "wait 0.5");

    /// <summary>
    /// The pool and spawn-rate tests rely on this state; one test clears the flag by hand
    /// afterwards.
    /// </summary>
    static void X2()   // as the ad's reward
    {
        Game.G.bs.s_x2Powerups = true;
        Game.G.s_currX2powerupsTime = 0;
    }

    /// <summary>A pickup of that kind on the board, as SpawnPowerUps places one.</summary>
    static void Drop(Kind kind) => Object.Instantiate(kind == Kind.KINGLETTER ? Game.G.bs.letterPrefabs[0] : Game.G.bs.powerPrefabs[(int)kind],
                                                      new Vector3(0, 1, 0), Quaternion.identity);

    /// <summary>
    /// The short waits let the dropped pickup settle before the hit and let its effect run after
    /// it; the log of all three steps is returned.
    /// </summary>
    static string Take(Game game, Kind kind) => game.Run("wait 0.05", "hit Ball(Clone) PowerUp_" + kind + "(Clone)", "wait 0.05");

    // Takes letters until the KING pin is up.
    static string CollectKing(Game game)
    {
        var output = "";
        // Each pass drops a letter and takes it, and the loop ends as soon as king.currentLife
        // leaves -1. The cap of 40 keeps a pin that never rises from hanging the test.
        for (int i = 0; i < 40 && Game.G.king.currentLife == -1; i++, output += Take(game, Kind.KINGLETTER)) Drop(Kind.KINGLETTER);
        return output;
    }

    [Fact]
    public void PowerUp_AppearsAsABallSpawns_AndVanishesAfterThreeDrains()
    {
        using var game = new Game(seed: 4);
        game.Play();
        // Forty balls keep the repeated drains from ending the game.
        Game.G.ballCount = 40;
        // Up to 30 drains are made, stopping at the first one after which a pickup is on the
        // board.
        for (int i = 0; i < 30 && Game.Count("PowerUp") == 0; i++) game.Run(Drain, "wait 0.1");
        var pickup = GameObject.FindWithTag("PowerUp");
        Assert.Equal("PowerUp_KINGLETTER(Clone)", pickup.name);   // nothing unlocked yet
        // A pickup never lands closer than one unit to any collectible.
        foreach (var item in GameObject.FindGameObjectsWithTag("Collectible"))
            Assert.True(Vector3.Distance(item.transform.position, pickup.transform.position) >= 1f);

        // After two more drains the pickup is still there with a lifetime of 2, and the third
        // drain removes it. Assert.False on a destroyed object holds because of Unity's null
        // comparison.
        game.Run(Drain, "wait 0.1", Drain, "wait 0.1");
        Assert.Equal(2, pickup.GetComponent<PowerUps>().currLifeTime);
        Assert.Equal(1, Game.Count("PowerUp"));
        game.Run(Drain, "wait 0.1");
        Assert.False(pickup);
    }

    [Fact]
    public void PowerUps_ExtraBallsSplitBallMegaBallAndFloor()
    {
        using var game = new Game();
        game.Play();
        Game.G.ballCount = 10;
        Drop(Kind.ExtraBall);
        Assert.Contains("FMOD: event:/PowerUps/ExtraBalls", Take(game, Kind.ExtraBall));
        // No sound instance stays alive once the event has played.
        Assert.Empty(FMODUnity.RuntimeManager.instances);
        game.Run("wait 1");
        Assert.Equal(3, Game.Count("BallDuplicate"));
        foreach (var extra in GameObject.FindGameObjectsWithTag("BallDuplicate")) DrainOne(game, extra);
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal(10, Game.G.ballCount);   // extra balls cost nothing

        // A known velocity lets the split copies be checked. (3, 5) yields copies at (-6, 5) and
        // (6, 5), so the y part is kept and x is doubled with each sign.
        Game.Get<Rigidbody2D>("Ball(Clone)").velocity = new Vector2(3, 5);
        Drop(Kind.SplitBall);
        Assert.Contains("FMOD: event:/PowerUps/SplitBall", Take(game, Kind.SplitBall));
        var copies = GameObject.FindGameObjectsWithTag("BallDuplicate");
        Assert.Equal(new[] { "(-6, 5)", "(6, 5)" }, copies.Select(c => c.GetComponent<Rigidbody2D>().velocity).OrderBy(v => v.x).Select(v => v.ToString()));
        // The main ball stays in play and changes to the split sprite.
        Assert.Equal("Ball_Split", Game.Get<SpriteRenderer>("Ball(Clone)").sprite.name);
        foreach (var copy in copies) DrainOne(game, copy);

        Drop(Kind.MegaBall);
        Assert.Contains("FMOD: event:/PowerUps/MegaBall", Take(game, Kind.MegaBall));
        // A mega ball is scaled to 0.7 against the usual 0.4, and it reverts only after the second
        // drain.
        Assert.Equal(0.7f, Game.Find("Ball(Clone)").transform.localScale.x, 3);
        game.Run(Drain, "wait 0.1");
        Assert.Equal(0.7f, Game.Find("Ball(Clone)").transform.localScale.x, 3);   // the next ball too
        game.Run(Drain, "wait 0.1");
        Assert.Equal(0.4f, Game.Find("Ball(Clone)").transform.localScale.x, 3);

        Drop(Kind.Floor);
        Assert.Contains("FMOD: event:/PowerUps/FloorBounce", Take(game, Kind.Floor));
        // Active comes from BallTests through the static using.
        Assert.True(Active("Board/FloorPower"));
    }

    [Fact]
    public void MegaBall_TakenBeforeTheLastBall_MakesTheLastBallMegaToo()
    {
        using var game = new Game();
        game.Play();
        // With a single ball, taking the mega ball and then draining leads straight into the
        // last-ball sequence.
        Game.G.ballCount = 1;
        Drop(Kind.MegaBall);
        Take(game, Kind.MegaBall);
        Assert.DoesNotContain("Exception", game.Run(Drain, "wait 3"));   // the last-ball warning, then the last ball
        Assert.Equal(0.7f, Game.Find("Ball(Clone)").transform.localScale.x, 3);
    }

    [Fact]
    public void MirrorPin_LastsTwoDrains_AndIsNotGivenWhileTheKingPinIsUp()
    {
        using var game = new Game();
        game.Play();
        Game.G.ballCount = 10;
        Drop(Kind.DuplicatePin);
        Assert.Contains("FMOD: event:/PowerUps/DoublePin", Take(game, Kind.DuplicatePin));
        // The mirror pin survives the first drain and is gone after the second.
        Assert.True(Active("SpritesFG/MirrorPin/Pin"));
        game.Run(Drain, "wait 0.1");
        Assert.True(Active("SpritesFG/MirrorPin/Pin"));
        game.Run(Drain, "wait 0.1");
        Assert.False(Active("SpritesFG/MirrorPin/Pin"));

        // With the king pin up and the board cleared, a mirror-pin pickup is consumed with no
        // sound and no mirror pin.
        CollectKing(game);
        Game.G.DestroyPowerups();
        Drop(Kind.DuplicatePin);
        Assert.DoesNotContain("DoublePin", Take(game, Kind.DuplicatePin));
        Assert.False(Active("SpritesFG/MirrorPin/Pin"));
        Assert.Equal(0, Game.Count("PowerUp"));
    }

    [Fact]
    public void PowerUpPool_IsTheUnlockedKindsPlusTheLetters_X2WeighsUnlockedKindsThreeTimes()
    {
        using var game = new Game();
        game.Play();
        Game.G.ballCount = 10;
        string Pool()
        {
            // Each call drains once so the pool is rebuilt. It then lists the prefab names without
            // their eight-character "PowerUp_" prefix, sorted.
            game.Run(Drain, "wait 0.1");
            return string.Join(" ", Game.G.bs.activePowerPrefabs.Select(p => p.name.Substring(8)).OrderBy(n => n));
        }
        Assert.Equal("KINGLETTER", Pool());
        // Two boss wins add ExtraBall and three add SplitBall. The X2 state lists each unlocked
        // kind three times but the letter once. The bought unlock gives all five kinds with no
        // wins.
        Game.G.s_bossFightsWon = 2;
        Assert.Equal("ExtraBall KINGLETTER", Pool());
        Game.G.s_bossFightsWon = 3;
        Assert.Equal("ExtraBall KINGLETTER SplitBall", Pool());
        X2();
        Assert.Equal("ExtraBall ExtraBall ExtraBall KINGLETTER SplitBall SplitBall SplitBall", Pool());
        Game.G.bs.s_x2Powerups = false;
        Game.G.s_bossFightsWon = 0;
        Game.G.iaps.s_unlockPowerups = true;
        Assert.Equal("DuplicatePin ExtraBall Floor KINGLETTER MegaBall SplitBall", Pool());
    }

    [Fact]
    public void SpawnPowerUps_RollsOneInTen_OrOneInFourWithX2()
    {
        using var game = new Game(seed: 5);
        game.Play();
        // The spawn rolls below run against an empty board.
        LoseLast(game);   // an empty board behind the restart panel
        int Spawned()
        {
            int n = 0;
            // There are 400 rolls. When a roll places a pickup it is counted and destroyed, and
            // the short wait clears it so the next roll sees an empty board. One in ten gives 40
            // and one in four gives 100; the ranges allow for chance.
            for (int i = 0; i < 400; i++)
            {
                Game.G.bs.SpawnPowerUps();
                if (Game.Count("PowerUp") == 0) continue;
                n++;
                Game.G.DestroyPowerups();
                game.Run("wait 0.02");
            }
            return n;
        }
        Assert.InRange(Spawned(), 25, 55);   // 40 expected
        X2();
        Assert.InRange(Spawned(), 80, 120);  // 100 expected
    }

    [Fact]
    public void SpawnPowerUps_OneEffectAtATime()
    {
        using var game = new Game(seed: 6);
        game.Play();
        Game.G.ballCount = 10;
        X2();
        int Tries()
        {
            // Forty rolls with the X2 rate would almost surely place something, so a count of 0
            // means spawning is blocked.
            for (int i = 0; i < 40; i++) Game.G.bs.SpawnPowerUps();
            return Game.Count("PowerUp");
        }
        int With(Kind kind)
        {
            Game.G.DestroyPowerups();
            Drop(kind);
            Take(game, kind);
            return Tries();
        }
        // An existing pickup on the board stops further ones.
        Assert.Equal(1, Tries());   // a pickup on the board
        // An active mirror pin, split ball or floor each block spawning while they last; the
        // drains in between end one effect before the next is tried.
        Assert.Equal(0, With(Kind.DuplicatePin));
        game.Run(Drain, "wait 0.1", Drain, "wait 0.1");   // the mirror pin goes
        Assert.Equal(0, With(Kind.SplitBall));
        foreach (var copy in GameObject.FindGameObjectsWithTag("BallDuplicate")) DrainOne(game, copy);
        Assert.Equal(0, With(Kind.Floor));
    }

    [Fact]
    public void KingLetters_LightUp_AllFourEnlargeThePinForThreeDrains()
    {
        using var game = new Game(seed: 3);
        game.Play();
        Game.G.ballCount = 10;
        Drop(Kind.KINGLETTER);
        game.Run("wait 0.05");
        // The letter is the sixth character of the pickup's sprite name, which is matched against
        // the HUD image named KING_<letter>-full.
        var letter = GameObject.FindWithTag("PowerUp").GetComponentInChildren<SpriteRenderer>().sprite.name.Substring(5, 1);
        Assert.Contains("FMOD: event:/PowerUps/Letter", Take(game, Kind.KINGLETTER));
        Assert.Equal("KING_" + letter + "-full", Game.Get<Image>("Canvas/HUD/Text_KING/Image_" + letter).sprite.name);
        // One letter lights its HUD image but leaves the main pin at normal size.
        Assert.Equal(Vector3.one, Game.G.mainPin.transform.localScale);

        Assert.Contains("FMOD: event:/KING/KING", CollectKing(game));
        // All four letters scale the pin to 1.5 and light every HUD letter.
        Assert.Equal(Vector3.one * 1.5f, Game.G.mainPin.transform.localScale);
        foreach (var l in "KING")
            Assert.Equal("KING_" + l + "-full", Game.Get<Image>("Canvas/HUD/Text_KING/Image_" + l).sprite.name);
        // The enlarged pin holds through two drains, and the third restores scale 1 and empties
        // all four letters.
        game.Run(Drain, "wait 0.1", Drain, "wait 0.1");
        Assert.Equal(Vector3.one * 1.5f, Game.G.mainPin.transform.localScale);
        game.Run(Drain, "wait 0.1");
        Assert.Equal(Vector3.one, Game.G.mainPin.transform.localScale);
        foreach (var l in "KING")
            Assert.Equal("KING_" + l, Game.Get<Image>("Canvas/HUD/Text_KING/Image_" + l).sprite.name);
    }

    [Fact]
    public void BossLevel_EveryFifth_BoxesAndObstacles_AWinGivesACherryLevel()
    {
        using var game = new Game(seed: 3);
        game.Play();
        // Ending level 14 starts level 15, a boss level, with its intro sound and banner. The
        // banner is gone two seconds later.
        var output = Finish(game, 14, 2.5f);
        Assert.Contains("FMOD: event:/Gameplay/BossIntro", output);
        Assert.True(Active("Canvas/Banner_BossLevel"));
        game.Run("wait 2");
        Assert.False(Active("Canvas/Banner_BossLevel"));
        Assert.Equal("Background_Boss", Game.Get<SpriteRenderer>("Board/Background").sprite.name);
        Assert.NotNull(Game.Find("Bouncer_Boss(Clone)"));
        Assert.True(Active("Collectible_Boss(Clone)/Box"));
        // Hitting the boss collectible's box plays its sound and deactivates the box.
        Assert.Contains("FMOD: event:/BossLevel_CollectibleBox/BossBox", game.Run("hit Ball(Clone) Collectible_Boss(Clone)/Box", "wait 0.3"));
        Assert.False(Game.Find("Collectible_Boss(Clone)/Box").activeSelf);
        Assert.Contains("FMOD: event:/Obstacle_BossLevel/ObstacleBox", game.Run("hit Ball(Clone) Obstacle(Clone)"));
        Assert.Empty(FMODUnity.RuntimeManager.instances);

        // Winning the boss level counts one boss win, plays the end and first-unlock sounds, and
        // starts a cherry level.
        output = Finish(game, 15, 8);
        Assert.Contains("FMOD: event:/BallSpawn/BossEnd", output);
        Assert.Contains("FMOD: event:/BallSpawn/Unlocked", output);   // the first power-up
        Assert.Equal(1, Game.G.s_bossFightsWon);
        Assert.True(Game.G.cherryLevel);
        // Level 15 gives 10 + 10 × 3 = 40 cherries.
        Assert.Equal(40, Game.Count("Cherry"));   // 10 + 10 per five levels
        // Draining ends the cherry level and moves on to stage 16.
        game.Run(Drain, "wait 3");
        Assert.False(Game.G.cherryLevel);
        Assert.Equal("Stage 16", Text("Canvas/HUD/LevelInfo/Text_Level"));
    }

    [Fact]
    public void BossWins_FillXPTowardTheNextUnlock_EveryFifthUnlocksAShopFlipper()
    {
        using var game = new Game(seed: 3);
        game.Play();
        Finish(game, 14, 5);
        Game.G.s_bossFightsWon = 3;   // unlocks at 1, 3, 5, 7, 10: two wins to the next
        Game.G.s_currentXP = 0;
        // The fourth win covers one of the two wins needed for the unlock at 5, so XP is half the
        // bar, 50, and no banner shows.
        Finish(game, 15, 3);
        Assert.Equal(4, Game.G.s_bossFightsWon);
        Assert.Equal(50f, Game.G.s_currentXP, 2);
        Assert.False(Active("Canvas/Banner_PowerupUnlocked"));
        Assert.False(Active("Canvas/Banner_FlipperUnlocked"));

        // The waits and the drain run the cherry level out before the next boss level is reached.
        game.Run("wait 5", Drain, "wait 3");   // the cherry level ends
        Finish(game, 19, 5);
        Assert.Equal("Stage 20", Text("Canvas/HUD/LevelInfo/Text_Level"));
        // The fifth win both unlocks a power-up and, being a fifth win, a shop flipper, so both
        // banners show.
        Finish(game, 20, 3);
        Assert.Equal(5, Game.G.s_bossFightsWon);
        Assert.True(Active("Canvas/Banner_PowerupUnlocked"));
        Assert.True(Active("Canvas/Banner_FlipperUnlocked"));
        game.Run("wait 3");
        Assert.Equal(0f, Game.G.s_currentXP);   // a full bar starts over
        Assert.False(Active("Canvas/Banner_FlipperUnlocked"));
    }

    [Fact]
    public void Cherry_CountsOne_ItsTextRisesAndFades()
    {
        using var game = new Game(seed: 1);
        game.Play();
        Finish(game, 10, 3);   // cherries from level 11
        var cherry = GameObject.FindWithTag("Cherry");
        var at = cherry.transform.position;
        Assert.Contains("FMOD: event:/Cherry/Cherry", game.Run("hit Ball(Clone) " + Engine.PathOf(cherry), "wait 0.05"));
        Assert.Empty(FMODUnity.RuntimeManager.instances);
        // The hit destroys the cherry and adds one to the count shown in the HUD.
        Assert.False(cherry);
        Assert.Equal(1, Game.G.s_currCherryCount);
        Assert.Equal("1", Text("Canvas/HUD/Cherries/Text_Cherries"));
        var text = Game.Find("CherryAnimText(Clone)");
        game.Run("wait 1");
        // Over one second the floating text rises one unit above the cherry's spot and fades
        // fully.
        Assert.Equal(at.y + 1, text.transform.position.y, 3);
        Assert.Equal(0f, text.GetComponent<SpriteRenderer>().color.a, 3);
    }

    [Fact]
    public void Bouncer_SendsTheBallOffAndGlows_SkullSwallowsItForTheNext()
    {
        using var game = new Game(seed: 1);
        game.Play();
        Finish(game, 34, 5);   // level 35: a boss bouncer and a skull
        var ball = Game.Find("Ball(Clone)");
        var bouncer = Game.Find("Board/StaticSpawned/Bouncer_Boss(Clone)");
        Assert.Contains("FMOD: event:/Bouncer/Bounce", game.Run("hit Ball(Clone) Board/StaticSpawned/Bouncer_Boss(Clone)"));
        Assert.Empty(FMODUnity.RuntimeManager.instances);
        // The ball is sent straight away from the bouncer's centre at speed 8. For example, a ball
        // at (0, 1) above a bouncer at (0, 0) ends with velocity (0, 8).
        var away = (Vector2)(ball.transform.position - bouncer.transform.position);
        Assert.Equal((away.normalized * 8).ToString(), ball.GetComponent<Rigidbody2D>().velocity.ToString());   // at bounceForce
        // The glow switches on with the hit and is off again within 0.2 seconds.
        Assert.True(Active("Board/StaticSpawned/Bouncer_Boss(Clone)/Glow"));
        game.Run("wait 0.2");
        Assert.False(Active("Board/StaticSpawned/Bouncer_Boss(Clone)/Glow"));

        // The skull removes the ball, a new one takes its place, one ball is spent from the count,
        // and the skull is gone a second later.
        int balls = Game.G.ballCount;
        var skull = Game.Find("Board/StaticSpawned/Skull(Clone)");
        Assert.Contains("FMOD: event:/Skull/Skull", game.Run("hit Ball(Clone) Board/StaticSpawned/Skull(Clone)", "wait 0.1"));
        Assert.False(ball);
        Assert.Equal(1, Game.Count("Ball"));
        Assert.Equal(balls - 1, Game.G.ballCount);
        game.Run("wait 1");
        Assert.False(skull);
    }

    [Fact]
    public void RedSkull_TakesTwoHits_TheLastBallLeadsToGameOver()
    {
        using var game = new Game(seed: 1);
        game.Play();
        Finish(game, 28, 3);   // level 29: a red skull
        var redSkull = Game.Find("RedSkull(Clone)");
        // The first hit leaves the red skull in place and the ball replaced.
        game.Run("hit Ball(Clone) RedSkull(Clone)", "wait 1.5");
        Assert.True(redSkull);
        Assert.Equal(1, Game.Count("Ball"));
        // With no balls in reserve, the second hit takes the last ball. It hides the skull's
        // sprite and leads to the restart panel.
        Game.G.ballCount = 0;
        game.Run("hit Ball(Clone) RedSkull(Clone)", "wait 1.5");
        Assert.False(redSkull.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(0, Game.Count("Ball"));
        Assert.True(Active("Canvas/Panel_Restart"));
    }

    [Fact]
    public void WinningLevel50_ShowsTheWinText_ThenReloadsTheScene()
    {
        using var game = new Game(seed: 1);
        game.Play();
        Finish(game, 49, 5);
        Assert.Equal("Stage 50", Text("Canvas/HUD/LevelInfo/Text_Level"));
        // Keeping the old Game.G shows the scene really reloaded. The cherry count is set so the
        // main menu can be checked for it.
        var before = Game.G;
        Game.G.s_currCherryCount = 321;
        Finish(game, 50, 6);
        Assert.True(Active("Canvas/Banner_GameWin"));
        game.Run("wait 2.5");
        Assert.NotSame(before, Game.G);
        Assert.True(Active("Canvas/MainMenu"));
        // After the reload the main menu is up with time stopped, showing level 50, 50/50 stages
        // and the 321 cherries.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("50", Text("Canvas/MainMenu/Text_HighLevel"));
        Assert.Equal("50/50", Text("Canvas/MainMenu/Text_Stage"));
        Assert.Equal("321", Text("Canvas/MainMenu/Text_Cherries"));
    }
}
