/*
 * Tests the shop, power-up and menu panels: the selection frame, buying with cherries, video
 * unlocks, lock rules, page snapping, XP bars and a pair of animations. Most tests put unlock
 * lists and counters into Game.G, or into PlayerPrefs through `prepare`, before the shop button is
 * clicked, so the panel builds its tiles from that state. An owned tile is read from its
 * ShopItemUnlocked tag, an earned grid tile from its Button.interactable, and a locked tile from
 * its grey colour. The equipped choice is read from the PlayerPrefs indices SelectedPin and
 * SelectedBall. Saved reads autosave.txt from the PERSISTENT_DATA_PATH folder, where each entry is
 * a key, a tab and a comma list.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Shop is the panel's path prefix and Pages the prefix for every tile path below it.
    /// </summary>
    const string Shop = "Canvas/Panel_Shop/", Pages = Shop + "Pages/";
    /// <summary>
    /// Expected image colours: grey for a tile not owned, white for one owned.
    /// </summary>
    static readonly Color Locked = new Color(0.3f, 0.3f, 0.3f), Unlocked = new Color(1, 1, 1);
    /// <summary>
    /// Tab colours: the lit tab of the current page, and the others.
    /// </summary>
    static readonly Color TabOn = new Color(1, 0.8f, 0.2f), TabOff = new Color(1, 1, 1);

    /// <summary>
    /// The selection frame instance. Its parent is the selected tile, and its name tells the
    /// flipper box from the ball circle.
    /// </summary>
    static GameObject Frame => Game.G.mb.selectionBoxInstance;
    static bool Active(string path) => Game.Find(path).activeInHierarchy;
    static bool IsUnlocked(string tile) => Game.Find(Pages + tile).CompareTag("ShopItemUnlocked");
    static bool Interactable(string tile) => Game.Get<Button>(Pages + tile).interactable;
    static string Sprite(string path) => Game.Get<Image>(path).sprite.name;
    /// <summary>
    /// Reads the whole autosave file each time, so it reflects the latest save.
    /// </summary>
    static string Saved => File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH"), "autosave.txt"));

    static string OpenShop(Game game) => game.Run("click Canvas/BottomRow/Button_Shop", "wait 0.1");

    [Fact]
    public void Select_MovesTheFrameEquipsUnlockedAndOffersPriceOrVideoForLocked()
    {
        using var game = new Game();
        // Owned items are added before the shop opens so their tiles are built as unlocked.
        Game.G.s_flippersUnlocked.Add("Pin_Cherry2");
        Game.G.s_ballsUnlocked.Add("Ball_Cherry1");
        OpenShop(game);

        // Selecting a locked cherry flipper moves the frame onto it and shows the Buy button with
        // its price, 250. A cherry ball costs 500.
        game.Run("click " + Pages + "CherryFlippers/Pin_Cherry1");
        Assert.Equal("Pin_Cherry1", Frame.transform.parent.name);
        Assert.Equal("SelectionBox(Clone)", Frame.name);
        Assert.True(Active(Shop + "Button_Buy"));
        Assert.Equal("250", Game.Get<Text>(Shop + "Button_Buy/Text").text);
        Assert.False(Active(Shop + "Button_UnlockWithVideo"));

        game.Run("click " + Pages + "CherryBalls/Ball_Cherry2");
        Assert.Equal("Ball_Cherry2", Frame.transform.parent.name);
        Assert.Equal("SelectionCircle(Clone)", Frame.name);
        Assert.Equal("500", Game.Get<Text>(Shop + "Button_Buy/Text").text);

        // A video item offers the video button instead of a price.
        game.Run("click " + Pages + "VideoFlippers/Pin_Video1");
        Assert.False(Active(Shop + "Button_Buy"));
        Assert.True(Active(Shop + "Button_UnlockWithVideo"));

        // Selecting owned items equips them. Only one ball circle exists, the flipper tile loses
        // its frame child, both buttons hide, and the indices and sprites update in the shop and
        // the main menu.
        game.Run("click " + Pages + "CherryFlippers/Pin_Cherry2", "click " + Pages + "CherryBalls/Ball_Cherry1", "wait 0.1");
        Assert.Equal("Ball_Cherry1", Frame.transform.parent.name);
        Assert.Single(Game.Find(Pages + "CherryBalls/Ball_Cherry1").GetComponentsInChildren<Image>(), i => i.name == "SelectionCircle(Clone)");
        Assert.Equal(0, Game.Find(Pages + "CherryFlippers/Pin_Cherry2").transform.childCount);
        Assert.False(Active(Shop + "Button_Buy"));
        Assert.False(Active(Shop + "Button_UnlockWithVideo"));
        Assert.Equal(2, PlayerPrefs.GetInt("SelectedPin", 0));
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedBall", 0));
        Assert.Equal("Pin_Cherry2", Sprite(Shop + "Image_Pin"));
        Assert.Equal("Pin_Cherry2", Sprite("Canvas/MainMenu/Image_Pin"));
        Assert.Equal("Ball_Cherry1", Sprite(Shop + "Image_Ball"));
    }

    [Fact]
    public void Buy_SpendsTheCherriesUnlocksSavesAndEquips()
    {
        using var game = new Game();
        Game.G.s_currCherryCount = 750;
        OpenShop(game);
        Assert.Equal("750", Game.Get<Text>(Shop + "Text_Cherries").text);

        // Of 750 cherries, the 250 flipper leaves 500 and then the 500 ball leaves 0. Each
        // purchase updates both cherry labels, saves the unlock list and equips the item.
        game.Run("click " + Pages + "CherryFlippers/Pin_Cherry1", "click " + Shop + "Button_Buy");
        Assert.Equal(500, Game.G.s_currCherryCount);
        Assert.Equal("500", Game.Get<Text>(Shop + "Text_Cherries").text);
        Assert.Equal("500", Game.Get<Text>("Canvas/MainMenu/Text_Cherries").text);
        Assert.True(IsUnlocked("CherryFlippers/Pin_Cherry1"));
        Assert.Equal(Unlocked, Game.Get<Image>(Pages + "CherryFlippers/Pin_Cherry1").color);
        Assert.Contains("s_flippersUnlocked\tPin_Default,Pin_Cherry1", Saved);
        Assert.Equal(1, PlayerPrefs.GetInt("SelectedPin", 0));
        Assert.False(Active(Shop + "Button_Buy"));

        game.Run("click " + Pages + "CherryBalls/Ball_Cherry2", "click " + Shop + "Button_Buy");
        Assert.Equal(0, Game.G.s_currCherryCount);
        Assert.True(IsUnlocked("CherryBalls/Ball_Cherry2"));
        Assert.Contains("s_ballsUnlocked\tBall_Default,Ball_Cherry2", Saved);
        Assert.Contains("s_currCherryCount\t0", Saved);
        Assert.Equal(2, PlayerPrefs.GetInt("SelectedBall", 0));
        Assert.Equal("Ball_Cherry2", Sprite(Shop + "Image_Ball"));
    }

    [Fact]
    public void Buy_WithTooFewCherriesDoesNothing()
    {
        using var game = new Game();
        Game.G.s_currCherryCount = 499;
        OpenShop(game);
        // 499 is one short of the ball's 500, so nothing is spent, saved or equipped, and Buy
        // stays on offer.
        game.Run("click " + Pages + "CherryBalls/Ball_Cherry1", "click " + Shop + "Button_Buy");
        Assert.Equal(499, Game.G.s_currCherryCount);
        Assert.False(IsUnlocked("CherryBalls/Ball_Cherry1"));
        Assert.Equal(Locked, Game.Get<Image>(Pages + "CherryBalls/Ball_Cherry1").color);
        Assert.DoesNotContain("Ball_Cherry1", Game.G.s_ballsUnlocked);
        Assert.Equal(0, PlayerPrefs.GetInt("SelectedBall", 0));
        Assert.True(Active(Shop + "Button_Buy"));
    }

    [Fact]
    public void Video_AWatchedAdUnlocksSavesAndEquips()
    {
        using var game = new Game();
        OpenShop(game);
        // The ad's Finished result unlocks the flipper, saves it and equips it as index 3.
        string output = game.Run("click " + Pages + "VideoFlippers/Pin_Video1", "click " + Shop + "Button_UnlockWithVideo");
        Assert.Contains("Ads: video rewardedVideo shown, Finished", output);
        Assert.True(IsUnlocked("VideoFlippers/Pin_Video1"));
        Assert.Contains("Pin_Video1", Game.G.s_flippersUnlocked);
        Assert.Contains("s_flippersUnlocked\tPin_Default,Pin_Video1", Saved);
        Assert.Equal(3, PlayerPrefs.GetInt("SelectedPin", 0));
        Assert.Equal("Pin_Video1", Sprite(Shop + "Image_Pin"));
        Assert.False(Active(Shop + "Button_UnlockWithVideo"));
    }

    [Fact]
    public void Locks_FollowTheSaveTheBestLevelAndTheBossWins()
    {
        // `prepare` sets the best level before the game starts, so the shop reads 8 on first open.
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 8));
        Game.G.s_ballsUnlocked.Add("Ball_Cherry2");
        Game.G.s_flippersUnlocked.Add("Pin_Video2");
        Game.G.s_bossFightsWon = 9;
        OpenShop(game);

        Assert.True(IsUnlocked("CherryFlippers/Pin_Default"));
        Assert.False(IsUnlocked("CherryFlippers/Pin_Cherry1"));
        Assert.Equal(Locked, Game.Get<Image>(Pages + "CherryFlippers/Pin_Cherry1").color);
        Assert.True(IsUnlocked("CherryBalls/Ball_Cherry2"));
        Assert.False(IsUnlocked("CherryBalls/Ball_Cherry1"));
        Assert.True(IsUnlocked("VideoFlippers/Pin_Video2"));
        Assert.False(IsUnlocked("VideoFlippers/Pin_Video1"));
        Assert.False(IsUnlocked("VideoBalls/Ball_Video1"));
        // A best level of 8 opens Pin_Stage2 but not Pin_Stage3, and 9 boss wins open Pin_Boss1
        // but not Pin_Boss2.
        Assert.True(IsUnlocked("StageFlippers/Pin_Stage2") && Interactable("StageFlippers/Pin_Stage2"));
        Assert.False(Interactable("StageFlippers/Pin_Stage3"));
        Assert.True(IsUnlocked("BossFlippers/Pin_Boss1") && Interactable("BossFlippers/Pin_Boss1"));
        Assert.False(Interactable("BossFlippers/Pin_Boss2"));
        // The unbought pack's tiles stay closed and its buy button shows.
        Assert.False(Interactable("BallsA/Ball_PackA1"));
        Assert.True(Active(Pages + "BallsA_Buy/Button_BuyPack"));

        // Selecting the stage flipper equips it as index 6.
        game.Run("click " + Pages + "StageFlippers/Pin_Stage2");
        Assert.Equal(6, PlayerPrefs.GetInt("SelectedPin", 0));
        Assert.Equal("Pin_Stage2", Sprite("Canvas/MainMenu/Image_Pin"));
    }

    [Fact]
    public void Locks_GridsRecountWhenTheShopReopens()
    {
        using var game = new Game(prepare: () => PlayerPrefs.SetInt("HighestLevel", 5));
        Game.G.s_bossFightsWon = 4;
        OpenShop(game);
        Assert.True(Interactable("StageFlippers/Pin_Stage1"));
        // With best level 5 and 4 wins, only Pin_Stage1 of these is open.
        Assert.False(Interactable("StageFlippers/Pin_Stage2"));
        Assert.False(Interactable("BossFlippers/Pin_Boss1"));

        // Closing and reopening the shop rebuilds the grids from the changed values. Level 6 opens
        // Pin_Stage2 and 10 wins open Pin_Boss2. Removing ads unlocks the video items but not the
        // cherry ones.
        game.Run("click " + Shop + "Button_Close");
        PlayerPrefs.SetInt("HighestLevel", 6);
        Game.G.s_bossFightsWon = 10;
        Game.G.s_removeAds = true;
        OpenShop(game);
        Assert.True(Interactable("StageFlippers/Pin_Stage2"));
        Assert.False(Interactable("StageFlippers/Pin_Stage3"));
        Assert.True(Interactable("BossFlippers/Pin_Boss2"));
        Assert.True(IsUnlocked("VideoFlippers/Pin_Video1") && IsUnlocked("VideoBalls/Ball_Video2"));
        Assert.Equal(Unlocked, Game.Get<Image>(Pages + "VideoBalls/Ball_Video2").color);
        Assert.False(IsUnlocked("CherryFlippers/Pin_Cherry1"));
    }

    [Fact]
    public void Packs_UnlockOnOpenAndWhileOpen()
    {
        using var game = new Game();
        // A pack bought before opening shows its tiles owned and hides its buy button and panel.
        Game.G.iaps.s_ballPackA = true;
        OpenShop(game);
        Assert.True(Interactable("BallsA/Ball_PackA2") && IsUnlocked("BallsA/Ball_PackA2"));
        Assert.False(Game.Find(Pages + "BallsA_Buy/Button_BuyPack").activeSelf);
        Assert.False(Game.Find(Pages + "BallsA_Buy/Panel_Pack").activeSelf);
        Assert.False(Interactable("FlippersB/Pin_PackB1"));

        // A pack bought while the shop is open unlocks within 0.1 seconds without reopening. The
        // other packs stay closed.
        Game.G.iaps.s_flipperPackB = true;
        game.Run("wait 0.1");
        Assert.True(Interactable("FlippersB/Pin_PackB1") && IsUnlocked("FlippersB/Pin_PackB2"));
        Assert.False(Game.Find(Pages + "FlippersB_Buy/Button_BuyPack").activeSelf);
        Assert.False(Interactable("FlippersA/Pin_PackA1"));
        Assert.False(Interactable("BallsB/Ball_PackB1"));

        game.Run("click " + Pages + "FlippersB/Pin_PackB2");
        // Pin_PackB2 is equipped as index 13.
        Assert.Equal(13, PlayerPrefs.GetInt("SelectedPin", 0));
    }

    [Fact]
    public void Pages_SnapOnReleaseAndLightTheirTab()
    {
        using var game = new Game();
        OpenShop(game);
        // The first tab is lit when the shop opens.
        Assert.Equal(TabOn, Game.Get<Image>(Shop + "Tabs/Tab1").color);
        var bar = Game.Get<Scrollbar>(Shop + "Scrollbar");

        bar.value = 0.55f;
        // While held, the bar stays where it was dragged.
        game.Run("press", "wait 0.1");
        Assert.Equal(0.55f, bar.value);
        // On release, 0.55 settles at 0.75. That lights Tab4 and turns the other four off.
        game.Run("release", "wait 0.5");
        Assert.Equal(0.75f, bar.value, 3);
        Assert.Equal(TabOn, Game.Get<Image>(Shop + "Tabs/Tab4").color);
        foreach (var tab in new[] { "Tab1", "Tab2", "Tab3", "Tab5" })
            Assert.Equal(TabOff, Game.Get<Image>(Shop + "Tabs/" + tab).color);

        bar.value = 1f;   // released on a step: that step
        game.Run("press", "release", "wait 0.5");
        Assert.Equal(1f, bar.value, 3);
    }

    [Fact]
    public void Powerups_RowsUnlockAtTheirWinsAndTheBarsShowTheXP()
    {
        using var game = new Game();
        Game.G.s_bossFightsWon = 3;
        Game.G.s_currentXP = 50;
        // Three wins show the ExtraBall and SplitBall icons in place of the lock, and DuplicatePin
        // stays locked.
        game.Run("click Canvas/BottomRow/Button_Powerups", "wait 0.1");
        Assert.Equal("PowerUp_ExtraBall", Sprite("Canvas/Panel_Powerups/Row_ExtraBall/Lock"));
        Assert.Equal("PowerUp_SplitBall", Sprite("Canvas/Panel_Powerups/Row_SplitBall/Lock"));
        Assert.Equal("Lock", Sprite("Canvas/Panel_Powerups/Row_DuplicatePin/Lock"));
        Assert.True(Active("Canvas/Panel_Powerups/XPBar"));
        // An XP of 50 gives both the panel's bar and the main menu's bar a fill width of 235.
        Assert.Equal(235f, ((RectTransform)Game.Find("Canvas/Panel_Powerups/XPBar/Fill").transform).sizeDelta.x, 2);
        Assert.Equal(235f, ((RectTransform)Game.Find("Canvas/MainMenu/XPBar/Fill").transform).sizeDelta.x, 2);

        game.Run("click Canvas/Panel_Powerups/Button_Close");
        // With 10 wins, Floor is unlocked and the XP bar is hidden.
        Game.G.s_bossFightsWon = 10;
        game.Run("click Canvas/BottomRow/Button_Powerups", "wait 0.1");
        Assert.Equal("PowerUp_Floor", Sprite("Canvas/Panel_Powerups/Row_Floor/Lock"));
        Assert.False(Game.Find("Canvas/Panel_Powerups/XPBar").activeSelf);
    }

    [Fact]
    public void Powerups_BoughtUnlockShowsEveryRowAndHidesTheBar()
    {
        using var game = new Game();
        // The bought unlock shows every row's icon without any wins and hides the bar.
        Game.G.iaps.s_unlockPowerups = true;
        game.Run("click Canvas/BottomRow/Button_Powerups", "wait 0.1");
        Assert.Equal("PowerUp_Floor", Sprite("Canvas/Panel_Powerups/Row_Floor/Lock"));
        Assert.Equal("PowerUp_ExtraBall", Sprite("Canvas/Panel_Powerups/Row_ExtraBall/Lock"));
        Assert.False(Game.Find("Canvas/Panel_Powerups/XPBar").activeSelf);
    }

    [Fact]
    public void Animations_MenuFlipperAndLevelStart()
    {
        using var game = new Game();
        // The menu flipper plays a sound on its up animation but not on its down one, and both
        // clips are recorded in order.
        string up = game.Run("send Canvas/MainMenu/Flipper FlipperUpAnim");
        Assert.Contains("FMOD: event:/MainMenuFlipperAnim/Flipper", up);
        string down = game.Run("send Canvas/MainMenu/Flipper FlipperDownAnim");
        Assert.DoesNotContain("FMOD:", down);
        Assert.Equal(new[] { "FlipperUp", "FlipperDown" }, Game.Get<Animation>("Canvas/MainMenu/Flipper").played);

        game.Play();
        var level = Game.Find("Canvas/HUD/LevelInfo/Text_Level");
        float y = level.transform.position.y;
        Assert.Equal(1f, level.GetComponent<Text>().alpha);
        // In 1.5 seconds the level-start animation fades the level text from alpha 1 to 0 and
        // lifts it by 400.
        game.Run("send Gameplay ShowLevelStartAnim", "wait 1.5");
        Assert.Equal(0f, level.GetComponent<Text>().alpha);
        Assert.Equal(y + 400f, level.transform.position.y, 2);
    }
}
