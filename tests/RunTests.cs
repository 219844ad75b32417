/*
 * Follows a run from level choice through the upgrade shop to shots and back. NewLevel and
 * PlayIntro pick a level and play its intro, and the shop spends cash on foods that change the
 * next shot. GoPoop, Finish and the return calls move between the level, Upgrade and StartMenu
 * scenes, and the savefile is checked for intros seen and high scores. Cash, score and purchases
 * are kept in GameManager across scene loads, so they are checked after loads as well as before.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RunTests : GameTest
{
    [Fact]
    public void NewLevelResetsTheRunAndItsIntroLeadsToTheUpgrades()
    {
        GameManager game = Start();
        GameManager.AddCash(2);
        GameManager.AddScore(100, Vector3.zero);
        // Added score reaches the score text only after the combo window has run, hence the wait.
        GameHost.Seconds(0.5f);
        Assert.Equal("2", game.cashText.text);
        Assert.Equal("100", game.scoreText.text);

        // Level index 1 is the second level, whose scenes are Level2 and Upgrade2.
        GameManager.NewLevel(1);
        game.PlayIntro();
        // 0.7 s in, the scene is still StartMenu, yet cash and score already read 0 and shots read
        // 6.
        GameHost.Seconds(0.7f);
        Assert.Equal("StartMenu", GameHost.Scene);
        Assert.Equal("0", game.cashText.text);
        Assert.Equal("0", game.scoreText.text);
        Assert.Equal("6", game.numPoopsText.text);

        GameHost.Until(() => GameHost.Scene == "Level2");
        // On a first viewing, the skip button appears between 4.9 and 5.1 s after the intro scene
        // loads.
        GameHost.Seconds(4.9f);
        Assert.False(game.skipButton.activeSelf);
        GameHost.Seconds(0.2f);
        Assert.True(game.skipButton.activeSelf);

        game.Skip();
        GameHost.Until(() => GameHost.Scene == "Upgrade2");
        // Skipping saves the seen flag only for the intro that played.
        Assert.True(Savefile.Load().level02Intro);
        Assert.False(Savefile.Load().level01Intro);

        // Seen once, the intro offers skip as soon as it loads.
        GameManager.NewLevel(1);
        game.PlayIntro();
        GameHost.Until(() => GameHost.Scene == "Level2");
        Assert.True(game.skipButton.activeSelf);
    }

    [Theory]
    [InlineData("4", "lvl1-collectedtoiletpaper1 lvl1-collectedtoiletpaper2 lvl1-collectedtoiletpaper3 lvl1-score lvl1-combo lvl1-familydinner lvl2-dj")]
    [InlineData("1", "lvl1-collectedtoiletpaper1 lvl1-collectedtoiletpaper2 lvl1-familydinner")]
    public void SavedGoalsOfTheLevelBringOneCashEachOncePerRun(string cash, string goals)
    {
        // The expected cash shows how goals count. Six lvl1 goals give 4 and three give 1, so the
        // three toilet papers earn one cash only as a full set, and goals of other levels earn
        // nothing.
        SaveGoals(goals.Split(' '));
        GameManager game = NewRun();
        Assert.Equal(cash, game.cashText.text);

        Fire(game);
        GameHost.Frames(1, KeyCode.R);
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        // Restarting back to Upgrade1 leaves the cash unchanged, so goal cash is granted once per
        // run, not on every scene load.
        Assert.Equal(cash, game.cashText.text);

        GameManager.AddCash(2);
        Assert.Equal((int.Parse(cash) + 2).ToString(), game.cashText.text);
    }

    [Fact]
    public void TheShopSellsASelectedFoodForOneCash()
    {
        SaveGoals("lvl1-familydinner");
        GameManager game = NewRun();

        Select("Burger");
        Assert.True(game.foodPanel.activeSelf);
        // Selecting a food fills the panel from that food, and selecting it again closes the
        // panel.
        Assert.Equal("Burger", game.activeFoodText.text);
        Assert.Equal("Three more shots", game.foodDescriptionText.text);
        Assert.True(game.buyButton.activeSelf);
        Select("Burger");
        Assert.False(game.foodPanel.activeSelf);

        Select("Burger");
        game.Buy();
        GameHost.Seconds(0.3f);
        // The burger costs the single cash, adds three shots (6 to 9) and shows up on the player's
        // hand.
        Assert.Equal("0", game.cashText.text);
        Assert.Equal("9", game.numPoopsText.text);
        Assert.False(game.foodPanel.activeSelf);
        Assert.True(game.cardSource.isPlaying);
        Transform hand = Find<Player>().hand;
        Assert.Contains(FindAll<MeshRenderer>(), r => r.transform.parent == hand && r.gameObject.name == "Burger food");

        Select("Burger");
        // A food already bought cannot be bought again, so its buy button hides.
        Assert.False(game.buyButton.activeSelf);

        // With no cash left nothing is bought.
        Select("Corn");
        game.Buy();
        // The failed buy leaves the panel open, and Cancel closes it.
        Assert.True(game.foodPanel.activeSelf);
        Assert.False(GameManager.Purchased("Corn"));
        game.Cancel();
        Assert.False(game.foodPanel.activeSelf);
    }

    [Fact]
    public void BurritoRaisesIntegrityAndChiliGivesTheExplodeButton()
    {
        SaveGoals("lvl1-score", "lvl1-combo");
        GameManager game = NewRun();
        // Mobile controls are switched on before the shot, so the explode button can be checked on
        // the HUD.
        game.useMobileControls = true;
        Select("Burrito");
        game.Buy();
        Select("Chili");
        game.Buy();

        Poop2 poop = Fire(game);
        GameHost.Frames(1);

        // Two goals give two cash, enough for both foods. The burrito lifts integrity to 150, and
        // the slider maximum and the text follow it.
        Assert.Equal(150, poop.health);
        Assert.Equal(150, game.integritySlider.maxValue);
        Assert.Equal("150", game.integrityText.text);
        Assert.True(game.explodeButton.activeSelf);
    }

    [Fact]
    public void GoPoopSpendsAShotUntilNoneAreLeft()
    {
        GameManager game = NewRun();

        // Each GoPoop spends a shot (6 to 5), swaps the upgrade HUD for the play HUD and locks the
        // cursor.
        game.GoPoop();
        GameHost.Frames(1);
        Assert.Equal("Level1", GameHost.Scene);
        Assert.Equal("5", game.numPoopsText.text);
        Assert.False(game.upgradeHUD.activeSelf);
        Assert.True(game.playHUD.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        GameManager.SetHudState(false);
        Assert.False(game.playHUD.activeSelf);
        GameManager.SetHudState(true);
        Assert.True(game.playHUD.activeSelf);

        GameHost.Frames(1, KeyCode.R);
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        // With no shots left, the next frame swaps the go-poop button for the finish button, and
        // GoPoop no longer loads the level.
        game.numPoops = 0;
        GameHost.Frames(1);
        Assert.False(game.goPoopButton.activeSelf);
        Assert.True(game.finishButton.activeSelf);
        game.GoPoop();
        Assert.Equal("Upgrade1", GameHost.Scene);
    }

    [Theory]
    [InlineData(50, true)]
    [InlineData(100, false)]
    public void FinishShowsTheScoreAndSavesOnlyAHigherBest(int best, bool newBest)
    {
        // A saved best of 50 is beaten by 100, while a saved 100 is only matched, so the new-best
        // marker stays off but the file still reads 100.
        Save(s => s.level01HighScore = best);
        GameManager game = NewRun();
        GameManager.AddScore(100, Vector3.zero);
        GameHost.Seconds(0.5f);

        game.Finish();
        GameHost.Until(() => GameHost.Scene == "StartMenu");

        StartMenu menu = Find<StartMenu>();
        Assert.True(menu.scorePanel.activeSelf);
        Assert.Equal("100", menu.scoreText.text);
        Assert.Equal("100", menu.highScoreText.text);
        Assert.Equal(newBest, menu.newHighScoreObject.activeSelf);
        Assert.Equal(100, Savefile.Load().level01HighScore);
    }

    [Theory]
    [InlineData("Return")]
    [InlineData("GUIReturn")]
    [InlineData("Restart")]
    public void LeavingAShotBanksTheComboAndReloadsTheUpgrades(string leave)
    {
        GameManager game = NewRun();
        Fire(game);
        GameManager.AddScore(100, Vector3.zero);

        // All three ways of leaving a shot lead to the same checks below.
        if (leave == "Return")
        {
            GameManager.Return();
        }
        else if (leave == "GUIReturn")
        {
            game.GUIReturn();
        }
        else
        {
            GameManager.Restart();
        }
        GameHost.Frames(1);

        // The 100 added during the shot is in the score text one frame later, so leaving banks the
        // combo at once instead of waiting out its window.
        Assert.Equal("100", game.scoreText.text);
        Assert.Null(Find<Poop2>());
        Assert.False(game.playHUD.activeSelf);
        Assert.False(game.integrityObject.activeSelf);
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        Assert.Equal("Upgrade1", GameHost.Scene);
    }

    [Fact]
    public void TheMainMenuResetsCashAndPurchasesAndFadesBackToTheFirstTrack()
    {
        SaveGoals("lvl1-score", "lvl1-combo");
        GameManager game = NewRun();
        Select("Burger");
        game.Buy();
        // Fading to track 2 first lets the test show that the main menu fades back to track 0.
        GameManager.FadeMusic(2);
        GameHost.Seconds(0.2f);
        Assert.Same(game.musicTracks[2], game.musicSource.clip);

        game.LoadMainMenu();
        GameHost.Until(() => GameHost.Scene == "StartMenu");
        GameHost.Seconds(0.2f);

        // Going to the main menu clears cash and purchases, and the score panel stays closed
        // because no Finish came before it.
        Assert.Equal("0", game.cashText.text);
        Assert.False(GameManager.Purchased("Burger"));
        Assert.Same(game.musicTracks[0], game.musicSource.clip);
        Assert.False(Find<StartMenu>().scorePanel.activeSelf);
    }
}
