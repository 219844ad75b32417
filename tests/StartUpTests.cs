using UnityEngine;
using Xunit;

public class StartUpTests : GameTest
{
    [Fact]
    public void FreshStartShowsTheDefaultsOnTheStartMenu()
    {
        GameManager game = Start();

        Assert.Equal("StartMenu", GameHost.Scene);
        Assert.Equal(2f, GameManager.GetSensitivity());
        Assert.Equal("Master: 100", game.masterVolText.text);
        Assert.True(game.deleteButton.activeSelf);
        // The pooled splats are hidden until one is placed.
        Assert.Empty(FindAll<Decal>());
        Assert.NotNull(GameManager.CreateDecal(Vector3.zero, Quaternion.identity, new Vector3(1, 1, 1)));
    }

    [Fact]
    public void SavedVolumesAndSensitivityAreApplied()
    {
        Application.persistentDataPath = saveFolder;
        Savefile.Save(new Savefile { masterVolume = 0.5f, musicVolume = 0.25f, cameraSensitivity = 20 });

        GameManager game = Start();

        Assert.Equal("Master: 50", game.masterVolText.text);
        Assert.Equal("Music: 25", game.musicVolText.text);
        Assert.Equal(4f, GameManager.GetSensitivity());
        game.audioMixer.GetFloat("masterVol", out float decibels);
        Assert.Equal(-12.04f, decibels, 0.01f);
    }
}
