using System;
using System.IO;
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
        Application.isMobilePlatform = false;
        if (Directory.Exists(saveFolder))
        {
            Directory.Delete(saveFolder, true);
        }
    }

    protected GameManager Start()
    {
        return GameHost.Start(saveFolder);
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
