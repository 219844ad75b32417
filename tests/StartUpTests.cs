/*
 * Checks what a game start shows with no savefile and with one, covering volumes, sensitivity,
 * cash and goals.
 */
using UnityEngine;
using Xunit;

public class StartUpTests : GameTest
{
    [Fact]
    public void FreshStartShowsTheDefaultsOnTheStartMenu()
    {
        GameManager game = Start();

        Assert.Equal("StartMenu", GameHost.Scene);
        // Without a savefile, sensitivity reads 2, master volume 100 and cash 0.
        Assert.Equal(2f, GameManager.GetSensitivity());
        Assert.Equal("Master: 100", game.masterVolText.text);
        Assert.Equal("0", game.cashText.text);
        Assert.True(game.deleteButton.activeSelf);
        // The pooled splats are hidden until one is placed.
        Assert.Empty(FindAll<Decal>());
        Assert.NotNull(GameManager.CreateDecal(Vector3.zero, Quaternion.identity, new Vector3(1, 1, 1)));
    }

    [Fact]
    public void ASavedFileGivesItsVolumesSensitivityAndGoals()
    {
        Save(s =>
        {
            s.masterVolume = 0.5f;
            s.musicVolume = 0.25f;
            s.cameraSensitivity = 20;
            s.achievementList.Add("lvl1-score");
        });

        GameManager game = Start();

        Assert.Equal("Master: 50", game.masterVolText.text);
        Assert.Equal("Music: 25", game.musicVolText.text);
        // The saved 20 reads as 4, and master 0.5 maps to about -12.04 dB, the same values the
        // sound and gameplay panels produce.
        Assert.Equal(4f, GameManager.GetSensitivity());
        game.audioMixer.GetFloat("masterVol", out float decibels);
        Assert.Equal(-12.04f, decibels, 0.01f);
        Assert.True(GameManager.CompletedObjective("lvl1-score", true));
    }
}
