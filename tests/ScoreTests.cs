/*
 * Checks scoring, combos and effects. Slips and AddScore feed a combo whose multiplier grows with
 * each hit, and the combo is banked into the score when its timer runs out. Decals come from a
 * small pool of splats that is reused across scene loads. Completed objectives are saved and shown
 * as popups in turn, and SlowTime scales both Time.timeScale and the physics step.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ScoreTests : GameTest
{
    [Fact]
    public void APersonSlippingScoresTimesTheMultiplierAndTheComboIsBankedWhenItRunsOut()
    {
        GameManager game = NewRun();
        Fire(game);
        Person2 man = FindAll<Person2>().First(p => p.personType == PersonType.MALE);
        Person2 kid = FindAll<Person2>().First(p => p.personType == PersonType.KID);

        // A first slip scores 100 at multiplier 1, turns the person to a ragdoll, stops its
        // animator, plays a scream for its type and raises panic to 10.
        Slip(man);
        Assert.Equal("Slip! 100", Find<FloatingText>().GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.Equal("+100", game.accumText.text);
        Assert.True(man.isRagDoll);
        Assert.False(man.GetComponent<Animator>().enabled);
        Assert.Contains(man.GetComponent<AudioSource>().clip, game.maleScreams);
        Assert.Equal(10, GameManager.Panic);
        Assert.True(game.panicAnimator.GetBool("Panic"));

        // Someone already down scores nothing.
        Slip(man);
        Assert.Equal("+100", game.accumText.text);
        Slip(kid);
        // The kid's slip adds 200, that is 100 at multiplier 2, for a total of +300.
        Assert.Equal("+300", game.accumText.text);
        GameHost.Frames(1);
        Assert.Equal("X3", game.multiplierText.text);
        Assert.InRange(game.multiplerImage.fillAmount, 0.5f, 1);

        for (int i = 0; i < 3; i++)
        {
            // Each add is multiplied by the current multiplier, which then rises: 100 × 3, × 4 and
            // × 5 add 1,200 and leave X6.
            GameManager.AddScore(100, Vector3.zero);
        }
        GameHost.Frames(1);
        Assert.Equal("X6", game.multiplierText.text);
        Assert.Equal(100, GameManager.Panic);
        Assert.InRange(game.multiplerImage.fillAmount, 0.5f, 1);
        // Nothing reaches the score until the combo runs out.
        Assert.Equal("0", game.scoreText.text);

        GameHost.Seconds(0.3f);
        // After 0.3 s, the whole 300 + 1,200 is banked as 1,500, shown with a thousands separator,
        // and the multiplier resets to X1.
        Assert.Equal("1,500", game.scoreText.text);
        Assert.Equal("X1", game.multiplierText.text);
    }

    [Fact]
    public void CornSlowsTheComboDrain()
    {
        SaveGoals("lvl1-score");
        GameManager game = NewRun();
        Select("Corn");
        game.Buy();
        Fire(game);

        // Corn stretches the banking delay: 0.3 s at 0.75 speed takes 0.3 / 0.75 = 0.4 s, hence
        // the range 0.38 to 0.44.
        GameManager.AddScore(100, Vector3.zero);
        // The 0.3 s window drains at 0.75 speed.
        Assert.InRange(GameHost.Until(() => game.scoreText.text == "100"), 0.38f, 0.44f);
    }

    [Fact]
    public void CreateDecalUsesEachPooledSplatInTurnAndBuildsIt()
    {
        Start();
        Vector3 size = new Vector3(2, 0.5f, 4);
        // Four calls meet a pool of three splats, so the fourth wraps round to the first.
        GameObject[] splats = Enumerable.Range(0, 4).Select(i => GameManager.CreateDecal(new Vector3(i, 0, 0), Quaternion.identity, size)).ToArray();

        Assert.Equal(3, splats.Take(3).Distinct().Count());
        Assert.Same(splats[0], splats[3]);
        Assert.Equal(new Vector3(1, 0, 0), splats[1].transform.position);
        Decal decal = splats[1].GetComponent<Decal>();
        // The collider takes the full size. numXCells 2 means a 2 by 2 atlas, so imageIndex stays
        // within 0 to 3.
        Assert.Equal(size, splats[1].GetComponent<BoxCollider>().size);
        Assert.Equal(2, decal.numXCells);
        Assert.InRange(decal.imageIndex, 0, 3);
        Mesh mesh = splats[1].GetComponent<MeshFilter>().mesh;
        // The quad spans half the size on x and z around the centre, from (-1, 0, -2) to (1, 0,
        // 2); the y size of 0.5 plays no part in the vertices.
        Assert.Equal(new Vector3(-1, 0, -2), mesh.vertices[0]);
        Assert.Equal(new Vector3(1, 0, 2), mesh.vertices[2]);
        // Each cell is half the atlas wide. Index 3, for example, has column 3 % 2 = 1 and row 3 /
        // 2 = 1, so its UVs run from (0.5, 0.5) to (1, 1).
        Assert.Equal(new Vector2(decal.imageIndex % 2 * 0.5f, decal.imageIndex / 2 * 0.5f), mesh.uv[0]);
        Assert.Equal(new Vector2(decal.imageIndex % 2 * 0.5f + 0.5f, decal.imageIndex / 2 * 0.5f + 0.5f), mesh.uv[2]);
    }

    [Fact]
    public void ThePoolSurvivesSceneLoadsAndRefillsADestroyedSplat()
    {
        GameManager game = NewRun();
        Fire(game);
        GameObject kept = GameManager.CreateDecal(Vector3.zero, Quaternion.identity, Vector3.zero);
        // One splat is destroyed outright to check that the pool replaces it after the next scene
        // load.
        UnityEngine.Object.Destroy(GameManager.CreateDecal(Vector3.zero, Quaternion.identity, Vector3.zero));

        GameManager.Return();
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        game.GoPoop();

        Assert.True(kept != null);
        // The kept splat outlives the scene load but is hidden again.
        Assert.False(kept.activeSelf);
        GameObject[] splats = Enumerable.Range(0, 3).Select(i => GameManager.CreateDecal(Vector3.zero, Quaternion.identity, Vector3.zero)).ToArray();
        Assert.DoesNotContain(splats, s => s == null);
        // Three new splats, none null and all distinct, show that the destroyed one was replaced.
        Assert.Equal(3, splats.Distinct().Count());
    }

    [Fact]
    public void ACompletedObjectiveIsSavedAndItsPopupShownOneAtATime()
    {
        SaveGoals("lvl1-familydinner");
        GameManager game = NewRun();

        GameManager.CompleteObjective("lvl1-score");
        GameManager.CompleteObjective("lvl1-combo", true);
        GameManager.CompleteObjective("no-such-goal");
        GameManager.CompleteObjective("lvl1-familydinner");
        // The list keeps save order, skips the unknown id and does not add a goal twice.
        Assert.Equal(new[] { "lvl1-familydinner", "lvl1-score", "lvl1-combo" }, Savefile.Load().achievementList);

        GameHost.Frames(1);
        // Popups come one at a time, so after a frame only the first is shown.
        Assert.Equal("Big score!", Assert.Single(FindAll<Objective>()).description.text);
        GameHost.Seconds(0.5f);
        // Half a second in, time runs at 0.1 while the first popup is up.
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Single(FindAll<Objective>());

        // The second popup appears only later, and three seconds on both popup objects still
        // exist.
        GameHost.Until(() => FindAll<Objective>().Length == 2);
        Assert.Contains(FindAll<Objective>(), o => o.description.text == "Big combo!");
        GameHost.Seconds(3);
        Assert.Equal(2, FindAll<Objective>().Length);
    }

    [Fact]
    public void ObjectiveLookUps()
    {
        SaveGoals("lvl1-collectedtoiletpaper1", "lvl1-collectedtoiletpaper2", "lvl1-collectedtoiletpaper3", "lvl2-collectedtoiletpaper2");
        Start();

        // Each level has six goals, which matches the x/6 shown on the start menu.
        Assert.Equal(6, GameManager.GetAchievementListForLevel("lvl2-").Length);
        Assert.Contains("lvl2-dj", GameManager.GetAchievementListForLevel("lvl2-"));
        Assert.Equal("The DJ", GameManager.GetAchievementName("lvl2-dj"));
        // CompletedToiletPaper takes a level index: level 0 has all three saved, and level 1 has
        // only one.
        Assert.True(GameManager.CompletedToiletPaper(0));
        Assert.False(GameManager.CompletedToiletPaper(1));
        // GetNumCompletedToiletPapers counts for the current level, so it drops from 3 to 1 after
        // NewLevel(1).
        Assert.Equal(3, GameManager.GetNumCompletedToiletPapers());
        GameManager.NewLevel(1);
        Assert.Equal(1, GameManager.GetNumCompletedToiletPapers());
    }

    [Fact]
    public void SlowTimeRampsDownAndBackOnceItsTimerIsReady()
    {
        Start();
        GameManager.SlowTime(1);

        GameHost.Seconds(0.5f);
        Assert.True(GameManager.IsTimeSlowed);
        Assert.Equal(0.1f, Time.timeScale);
        // The physics step scales with time: 0.02 × 0.1 = 0.002.
        Assert.Equal(0.002f, Time.fixedDeltaTime, 5);

        GameHost.Seconds(0.6f);
        Assert.False(GameManager.IsTimeSlowed);
        // Once the timer is ready, the scale climbs back gradually rather than jumping to 1.
        Assert.InRange(Time.timeScale, 0.11f, 0.9f);

        GameHost.Seconds(1);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(0.02f, Time.fixedDeltaTime, 5);
    }
}
