using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the game through the host, with its save in a folder of its own, and tears
/// it down after.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());

    public void Dispose()
    {
        GameHost.TearDown();
        if (Directory.Exists(saveFolder))
        {
            Directory.Delete(saveFolder, true);
        }
    }

    protected GameManager Start()
    {
        return GameHost.Start(saveFolder);
    }

    // Writes a save before the game starts.
    protected void Save(Action<Savefile> change)
    {
        Application.persistentDataPath = saveFolder;
        Savefile saveFile = new Savefile();
        change(saveFile);
        Savefile.Save(saveFile);
    }

    protected void SaveGoals(params string[] keys)
    {
        Save(s => s.achievementList.AddRange(keys));
    }

    // A new run of the level through its intro and the skip button, up to its upgrade scene.
    protected GameManager NewRun(int level = 0)
    {
        GameManager game = Start();
        GameManager.NewLevel(level);
        game.PlayIntro();
        GameHost.Until(() => game.skipButton.activeSelf);
        game.Skip();
        GameHost.Until(() => GameHost.Scene == game.upgradeLevels[level]);
        return game;
    }

    protected static Poop2 Fire(GameManager game)
    {
        game.GoPoop();
        GameHost.Frames(1);
        Find<PowerBar>().SetPower(5);
        GameHost.Frames(1, KeyCode.Space);
        return Find<Poop2>();
    }

    protected static void Select(string food)
    {
        FindAll<FoodUpgrade>().First(f => f.upgradeName == food).gameObject.SendMessage("OnMouseDown", null);
    }

    // A splat where the person stands, and the person walking into it.
    protected static void Slip(Person2 person)
    {
        GameObject splat = GameManager.CreateDecal(person.transform.position, Quaternion.identity, new Vector3(2, 0.5f, 2));
        splat.SendMessage("OnTriggerEnter", person.GetComponentInChildren<BoxCollider>());
    }

    protected static T Find<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectOfType<T>();
    }

    protected static T[] FindAll<T>() where T : Component
    {
        return UnityEngine.Object.FindObjectsOfType<T>();
    }
}
