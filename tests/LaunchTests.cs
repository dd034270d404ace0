/*
 * Checks the state right after launch from a seeded save: time frozen behind the menu, the best
 * level, the last game's stage out of 50, the chosen pin sprite and hidden foreground sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class LaunchTests
{
    [Fact]
    public void Launch_ShowsTheMenuBehindFrozenTime()
    {
        using var game = new Game(prepare: () =>
        {
            PlayerPrefs.SetInt("HighestLevel", 12);
            PlayerPrefs.SetInt("LastGameHighestLevel", 9);
            PlayerPrefs.SetInt("SelectedPin", 2);
        });
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("12", Game.Get<Text>("Canvas/MainMenu/Text_HighLevel").text);
        Assert.Equal("9/50", Game.Get<Text>("Canvas/MainMenu/Text_Stage").text);
        Assert.Equal("Pin_Cherry2", Game.Get<Image>("Canvas/MainMenu/Image_Pin").sprite.name);
        Assert.False(Game.Find("SpritesFG").activeSelf);
    }
}
