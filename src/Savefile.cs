using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The player's progress and settings, kept as XML in the persistent data folder.
/// </summary>
[System.Serializable]
public class Savefile
{
    public bool firstTime = true;
    public List<string> achievementList = new List<string>();

    public bool level01Intro;
    public bool level02Intro;
    public bool level03Intro;

    public int level01HighScore;
    public int level02HighScore;
    public int level03HighScore;

    public float masterVolume = 1.0f;
    public float musicVolume = 1.0f;
    public float sfxVolume = 1.0f;
    // The slider value; GameManager divides it by 5, so 10 gives its default sensitivity of 2.
    public float cameraSensitivity = 10.0f;

    static string FilePath
    {
        get
        {
            return Path.Combine(Application.persistentDataPath, "savefile.xml");
        }
    }

    public static Savefile Load()
    {
        // A missing or unreadable save starts the game fresh.
        try
        {
            using (FileStream stream = File.OpenRead(FilePath))
            {
                return (Savefile)new XmlSerializer(typeof(Savefile)).Deserialize(stream);
            }
        }
        catch (IOException)
        {
            return new Savefile();
        }
        catch (System.InvalidOperationException)
        {
            return new Savefile();
        }
    }

    public static void Save(Savefile saveFile)
    {
        Directory.CreateDirectory(Application.persistentDataPath);

        using (FileStream stream = File.Create(FilePath))
        {
            new XmlSerializer(typeof(Savefile)).Serialize(stream, saveFile);
        }
    }

    /// <summary>
    /// Forgets the progress; the volumes and sensitivity are kept.
    /// </summary>
    public void Clear()
    {
        achievementList.Clear();
        level01Intro = false;
        level02Intro = false;
        level03Intro = false;
        level01HighScore = 0;
        level02HighScore = 0;
        level03HighScore = 0;
    }
}
