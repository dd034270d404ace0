/*
 * Tests the main menu and the app lifecycle. Pausing writes a tab-separated autosave, and resuming
 * credits the time away to the gift and double-powerup timers. It also covers panels replacing one
 * another, the blinking powerups button, the audio toggle, the gift and the share and rate links
 * chosen by platform. Saved and Save read and rewrite autosave lines of the form "Gameplay",
 * "Gameplay", field, value. The tests pause, edit the file, then resume so the game reads the
 * edited values back. Sounds are observed through the "FMOD:" lines the host prints.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    static string SaveFile => Path.Combine(Application.persistentDataPath, "autosave.txt");

    /// <summary>
    /// Single throws unless exactly one line has the field. The result is the fourth tab field as
    /// text; for example, "Gameplay\tGameplay\ts_currCherryCount\t42" gives "42".
    /// </summary>
    static string Saved(string field) =>
        File.ReadAllLines(SaveFile).Single(l => l.StartsWith("Gameplay\tGameplay\t" + field + "\t")).Split('\t')[3];

    /// <summary>Rewrites one saved Gameplay field, as if the save had been written that way.</summary>
    static void Save(string field, object value)
    {
        // DateTime values are written as DateTime.ToBinary longs, the form the pause test parses
        // back with FromBinary. Every other value is written with its string form. Lines for other
        // fields pass through unchanged, and a field that is absent is not added.
        var lines = File.ReadAllLines(SaveFile).Select(l => l.StartsWith("Gameplay\tGameplay\t" + field + "\t")
            ? "Gameplay\tGameplay\t" + field + "\t" + (value is DateTime d ? d.ToBinary() : value) : l);
        File.WriteAllLines(SaveFile, lines.ToArray());
    }

    static string Text(string path) => Game.Get<Text>(path).text;

    /// <summary>
    /// Uses activeInHierarchy, so a panel counts as shown only when its parents are active too.
    /// </summary>
    static bool Active(string path) => Game.Find(path).activeInHierarchy;

    /// <summary>Plays level 1 and loses its three balls.</summary>
    static void LoseLevelOne(Game game)
    {
        game.Play();
        // The 2.5 second waits let the next ball appear before each drain. After the third drain
        // the restart panel is up, which the share and rate tests click.
        for (int i = 0; i < 3; i++) game.Run("hit Board/Drain Ball(Clone)", "wait 2.5");
    }

    [Fact]
    public void Pause_SavesAndResumeCreditsTheTimeAway()
    {
        using var game = new Game();
        // These values are set straight on Gameplay, so pause must be what writes them to the
        // autosave.
        Game.G.s_currCherryCount = 42;
        Game.G.s_currGiftTime = 100;
        Game.G.s_currX2powerupsTime = 100;
        game.Run("pause");
        Assert.Equal("42", Saved("s_currCherryCount"));
        // The close time is stored as a ToBinary long, so the check only asks that it is within 5
        // seconds of now.
        Assert.True((DateTime.Now - DateTime.FromBinary(long.Parse(Saved("s_appCloseTime")))).TotalSeconds < 5);

        // Moving both stored times back 300 seconds simulates five minutes away. Zeroing the
        // cherry count in memory shows that resume reloads it from the file.
        Save("s_appCloseTime", DateTime.Now.AddSeconds(-300));
        Save("s_x2powerupsTime", DateTime.Now.AddSeconds(-300));
        Game.G.s_currCherryCount = 0;
        game.Run("resume");
        Assert.Equal(42, Game.G.s_currCherryCount);
        // Each timer counts elapsed seconds: 100 plus 300 away gives 400, with 2 seconds of leeway
        // for the run itself.
        Assert.InRange(Game.G.s_currGiftTime, 400, 402);
        Assert.InRange(Game.G.s_currX2powerupsTime, 400, 402);

        Game.G.s_currCherryCount = 7;
        // Quitting writes the save as well.
        game.Run("quit");
        Assert.Equal("7", Saved("s_currCherryCount"));
    }

    [Fact]
    public void Resume_CapsTheCreditAndIgnoresAClockGoneBack()
    {
        using var game = new Game();
        Game.G.s_currGiftTime = 3000;
        Game.G.s_currX2powerupsTime = 500;
        game.Run("pause");
        Save("s_appCloseTime", DateTime.Now.AddHours(-2));
        Save("s_x2powerupsTime", DateTime.Now.AddHours(-2));
        game.Run("resume");
        // Two hours away would give 3000 + 7200 and 500 + 7200. The credit is capped instead, at
        // 3600 for the gift and 600 for the double powerup.
        Assert.Equal(3600, Game.G.s_currGiftTime);
        Assert.Equal(600, Game.G.s_currX2powerupsTime);

        Game.G.s_currGiftTime = 100;
        Game.G.s_currX2powerupsTime = 100;
        game.Run("pause");
        // A close time an hour in the future acts like a clock set back, and both timers stay at
        // 100 instead of moving.
        Save("s_appCloseTime", DateTime.Now.AddHours(1));
        Save("s_x2powerupsTime", DateTime.Now.AddHours(1));
        game.Run("resume");
        Assert.Equal(100, Game.G.s_currGiftTime);
        Assert.Equal(100, Game.G.s_currX2powerupsTime);
    }

    [Fact]
    public void Menu_OpensOnePanelAtATimeAndReturns()
    {
        using var game = new Game();
        // A bottom-row button plays UI_Tap, and opening each panel closes the one before it.
        string output = game.Run("click Canvas/BottomRow/Button_Shop");
        Assert.Contains("FMOD: event:/MenuButtons/UI_Tap", output);
        Assert.True(Active("Canvas/Panel_Shop"));
        game.Run("click Canvas/BottomRow/Button_Settings");
        Assert.False(Active("Canvas/Panel_Shop"));
        Assert.True(Active("Canvas/Panel_Settings"));
        game.Run("click Canvas/BottomRow/Button_Powerups");
        Assert.False(Active("Canvas/Panel_Settings"));
        Assert.True(Active("Canvas/Panel_Powerups"));
        game.Run("click Canvas/MainMenu/Button_Challenges");
        Assert.False(Active("Canvas/Panel_Powerups"));
        Assert.True(Active("Canvas/Panel_Challenges"));
        output = game.Run("click Canvas/Panel_Challenges/Button_Close");
        Assert.Contains("FMOD: event:/MenuButtons/UI_Close", output);
        Assert.False(Active("Canvas/Panel_Challenges"));
        Assert.True(Active("Canvas/MainMenu"));

        var play = Game.Find("Canvas/MainMenu/Button_Play").transform;
        // The send command delivers OnTapDown or OnTapUp to Canvas with the button's path.
        // Pressing shrinks Play to 0.9 and releasing restores 1, compared to three decimals.
        game.Run("send Canvas OnTapDown Canvas/MainMenu/Button_Play");
        Assert.Equal(0.9f, play.localScale.x, 3);
        game.Run("send Canvas OnTapUp Canvas/MainMenu/Button_Play");
        Assert.Equal(1f, play.localScale.x, 3);

        game.Play();
        // During play, SetMainMenuActive brings back the menu, hides the HUD and freezes time.
        game.Run("send Canvas SetMainMenuActive", "wait 0.1");
        Assert.True(Active("Canvas/MainMenu"));
        Assert.False(Active("Canvas/HUD"));
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void PowerupsButton_BlinksAfterTwoBossWinsUntilOpened()
    {
        using var game = new Game();
        var button = Game.Get<Image>("Canvas/BottomRow/Button_Powerups");
        var active = Game.G.mb.activeColor;
        // With one boss win the button is off its active color 0.6 seconds later. With two wins it
        // is on it, so the blink begins only at two wins.
        Game.G.s_bossFightsWon = 1;
        game.Run("wait 0.6");
        Assert.NotEqual(active, button.color);

        Game.G.s_bossFightsWon = 2;
        game.Run("wait 0.6");
        Assert.Equal(active, button.color);
        Assert.Single(Engine.coroutines, c => c.owner == Game.G.mb);   // one blink at a time

        // Opening the powerups page stores PowerUpsPageOpened = 1. After it closes, six checks 0.2
        // seconds apart never find the active color, so the blink has stopped.
        game.Run("click Canvas/BottomRow/Button_Powerups", "click Canvas/Panel_Powerups/Button_Close", "wait 1.5");
        Assert.Equal(1, PlayerPrefs.GetInt("PowerUpsPageOpened"));
        for (int i = 0; i < 6; i++)
        {
            game.Run("wait 0.2");
            Assert.NotEqual(active, button.color);
        }
    }

    [Fact]
    public void AudioButton_MutesAndUnmutes()
    {
        using var game = new Game();
        var icon = Game.Get<Image>("Canvas/MainMenu/Button_Audio/Icon");
        // The toggle stores AudioOn = 0 and swaps the icon, and later clicks print no FMOD line.
        game.Run("click Canvas/MainMenu/Button_Audio", "wait 0.1");
        Assert.Equal(0, PlayerPrefs.GetInt("AudioOn", 1));
        Assert.Equal("AudioOff", icon.sprite.name);
        Assert.DoesNotContain("FMOD:", game.Run("click Canvas/BottomRow/Button_Shop"));

        game.Run("click Canvas/MainMenu/Button_Audio", "wait 0.1");
        Assert.Equal(1, PlayerPrefs.GetInt("AudioOn", 0));
        Assert.Equal("AudioOn", icon.sprite.name);
        Assert.Contains("FMOD: event:/MenuButtons/UI_Close", game.Run("click Canvas/Panel_Shop/Button_Close"));
    }

    [Fact]
    public void SavedSoundOff_IsAppliedFromLaunch()
    {
        // AudioOn = 0 set before launch already mutes everything, including the sounds of starting
        // play.
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("AudioOn", 0));
        game.Run("wait 0.1");
        Assert.Equal("AudioOff", Game.Get<Image>("Canvas/MainMenu/Button_Audio/Icon").sprite.name);
        Assert.DoesNotContain("FMOD:", game.Run("click Canvas/MainMenu/Button_Play", "wait 3"));
    }

    [Fact]
    public void Gift_GivesCherriesAndRestartsTheCountdown()
    {
        // Seed 3 fixes the random cherry amount, which is then checked against the range 53 to
        // 117.
        using var game = new Game(seed: 3);
        var gift = Game.Get<Image>("Canvas/MainMenu/Button_Gift");
        // On a fresh save the gift is ready: the button shows its active color and the countdown
        // text is hidden.
        game.Run("wait 0.6");
        Assert.Equal(Game.G.bGift.activeColor, gift.color);
        Assert.False(Active("Canvas/MainMenu/Button_Gift/Text_Time"));

        // Claiming adds the cherries and stores them in PlayerPrefs at once. The countdown
        // restarts at 60:00, which is 3600 seconds minus an elapsed timer of 0.
        Assert.Contains("FMOD: event:/Button_Gift/Gift", game.Run("click Canvas/MainMenu/Button_Gift", "wait 0.1"));
        int cherries = Game.G.s_currCherryCount;
        Assert.InRange(cherries, 53, 117);
        Assert.Equal(cherries, PlayerPrefs.GetInt("CurrCherryCount"));
        Assert.Equal("60:00", Text("Canvas/MainMenu/Button_Gift/Text_Time"));

        // After 3 seconds GiftEnd plays, the cherry total and a "+N" label show, and the countdown
        // reads 59:57. A second later the label is destroyed, the panel is closed and the autosave
        // holds the new count.
        Assert.Contains("FMOD: event:/Button_Gift/GiftEnd", game.Run("wait 3"));
        Assert.Equal(cherries.ToString(), Text("Canvas/MainMenu/Text_Cherries"));
        Assert.Equal("+" + cherries, Text("Canvas/GiftText(Clone)"));
        Assert.Equal("59:57", Text("Canvas/MainMenu/Button_Gift/Text_Time"));
        game.Run("wait 1");
        Assert.Null(Game.Find("Canvas/GiftText(Clone)"));
        Assert.False(Active("Canvas/Panel_Gift"));
        Assert.Equal(cherries.ToString(), Saved("s_currCherryCount"));
    }

    [Fact]
    public void Gift_NotReadyGivesNothing()
    {
        using var game = new Game();
        // With the timer at 100 the gift is not ready: the click plays and gives nothing. After
        // 3.1 seconds of waits the display shows 3600 − 103 = 3497 seconds, which is 58:17.
        Game.G.s_currGiftTime = 100;
        string output = game.Run("wait 0.1", "click Canvas/MainMenu/Button_Gift", "wait 3");
        Assert.DoesNotContain("FMOD: event:/Button_Gift", output);
        Assert.Equal(0, Game.G.s_currCherryCount);
        Assert.False(Active("Canvas/Panel_Gift"));
        Assert.Equal("58:17", Text("Canvas/MainMenu/Button_Gift/Text_Time"));
        Assert.Equal(Game.G.bGift.normalColor, Game.Get<Image>("Canvas/MainMenu/Button_Gift").color);
    }

    [Fact]
    public void ShareAndRate_OnAndroidUseTheStoreAddress()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 12));
        // The platform is changed after launch and reset in finally, so the next test starts on
        // LinuxPlayer.
        Application.platform = RuntimePlatform.Android;
        try
        {
            string nl = Environment.NewLine, url = Game.Get<Panel_Restart>("Canvas/Panel_Restart").rateURLAndroid;
            Assert.StartsWith("market://", url);
            string output = game.Run("click Canvas/BottomRow/Button_Settings", "click Canvas/Panel_Settings/Button_Share");
            Assert.Contains("Share: I just reached level 12! Can you beat it?" + nl + url, output);

            // After level one is lost, Rate opens the address and ShareScore reports level 1, the
            // level just played.
            LoseLevelOne(game);
            Assert.Contains("OpenURL: " + url, game.Run("click Canvas/Panel_Restart/Button_Rate"));
            Assert.Contains("Share: I just reached level 1! Can you beat it?" + nl + url,
                game.Run("click Canvas/Panel_Restart/Button_ShareScore"));
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
    }

    [Fact]
    public void ShareAndRate_IPhoneUsesItsAddressOtherPlatformsTheAndroidOne()
    {
        using var game = new Game();
        var panel = Game.Get<Panel_Restart>("Canvas/Panel_Restart");
        string nl = Environment.NewLine, ios = panel.rateURLIOS, android = panel.rateURLAndroid;
        Assert.StartsWith("itms-apps://", ios);
        Application.platform = RuntimePlatform.IPhonePlayer;
        try
        {
            Assert.Contains("Share: I just reached level 1! Can you beat it?" + nl + ios,
                game.Run("click Canvas/BottomRow/Button_Settings", "click Canvas/Panel_Settings/Button_Share"));
            game.Run("click Canvas/Panel_Settings/Button_Close");
            LoseLevelOne(game);
            string output = game.Run("click Canvas/Panel_Restart/Button_Rate", "click Canvas/Panel_Restart/Button_ShareScore");
            Assert.Contains("OpenURL: " + ios, output);
            Assert.Contains("Can you beat it?" + nl + ios, output);
        }
        finally { Application.platform = RuntimePlatform.LinuxPlayer; }
        // Back on LinuxPlayer, the same two buttons fall back to the Android address.
        string desktop = game.Run("click Canvas/Panel_Restart/Button_Rate", "click Canvas/Panel_Restart/Button_ShareScore");
        Assert.Contains("OpenURL: " + android, desktop);
        Assert.Contains("Can you beat it?" + nl + android, desktop);
    }
}
