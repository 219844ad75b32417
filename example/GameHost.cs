// The host: it plays the Unity engine's part for the game and no more. Scenes are not files here:
// when a scene loads, its objects are built in code and their serialized fields filled as the
// scene would fill them, with blank placeholders for art and sound. The tests start the game
// through it too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// Every member is static, so one process holds one game at a time; Program calls TearDown between
/// starts, which destroys every object, prefabs included, before Start builds new ones.
/// </summary>
public static class GameHost
{
    /// <summary>
    /// Real seconds per frame for Frames, Seconds and Until, so one second is 50 frames;
    /// Engine.Frame also steps physics by fixedDeltaTime, 0.02 after TearDown, which gives one
    /// fixed step per frame at time scale 1 and none in some frames when time runs slow.
    /// </summary>
    public const float FrameTime = 0.02f;
    // The layer of the level's walls, which the camera arm keeps out of.
    public const int WallLayer = 8;

    /// <summary>
    /// Set by the Application.quitting handler in the static constructor and cleared by Start, so
    /// it tells whether the game asked to quit since it was started.
    /// </summary>
    public static bool QuitRequested;

    /// <summary>
    /// Built by BuildPrefabs on each Start and handed out as scenes load, so they must exist before
    /// the first LoadScene.
    /// </summary>
    static GameObject splatPrefab;
    static GameObject floatingTextPrefab;
    static GameObject goalPrefab;
    static GameObject secretPrefab;
    static GameObject accumScorePrefab;
    static GameObject debrisPrefab;
    static GameObject poopPrefab;

    /// <summary>
    /// One food card per row: its name, which becomes both the card's object name and its
    /// upgradeName, then its description; the upgrade scene builds the cards in this order.
    /// </summary>
    static readonly string[][] foods =
    {
        new[] { "Burger", "Three more shots" },
        new[] { "Corn", "The combo drains slower" },
        new[] { "Burrito", "Integrity 150" },
        new[] { "Chili", "Explode at will" }
    };

    /// <summary>
    /// A static constructor runs once, before GameHost is first used, so the two handlers are
    /// attached a single time however many games are started; every scene load then builds that
    /// scene's objects.
    /// </summary>
    static GameHost()
    {
        SceneManager.sceneLoaded += (scene, mode) => Build(scene.name);
        Application.quitting += () => QuitRequested = true;
    }

    /// <summary>
    /// Looked up on each read rather than kept, so it follows whichever GameManager exists at the
    /// time.
    /// </summary>
    public static GameManager Game
    {
        get { return Object.FindObjectOfType<GameManager>(); }
    }

    public static string Scene
    {
        get { return SceneManager.GetActiveScene().name; }
    }

    /// <summary>
    /// Starts the game on its first scene with its save in saveFolder and runs the first frame.
    /// </summary>
    public static GameManager Start(string saveFolder)
    {
        // The save folder is set and the prefabs built before LoadScene, because loading the scene
        // runs Build, and the objects it builds take the prefabs.
        QuitRequested = false;
        Application.persistentDataPath = saveFolder;
        // Three offered sizes with the largest as the screen's own; the window starts at the
        // smallest, not full screen.
        Screen.resolutions = new[] { Size(1280, 720), Size(1600, 900), Size(1920, 1080) };
        Screen.currentResolution = Size(1920, 1080);
        Screen.SetResolution(1280, 720, false);
        BuildPrefabs();
        SceneManager.LoadScene("StartMenu");
        // One frame runs Start on each behaviour that has not started yet, so the menu is set up
        // before Game is returned.
        Frames(1);
        return Game;
    }

    public static void TearDown()
    {
        Engine.TearDown();
    }

    public static void Frames(int count, params KeyCode[] keysDown)
    {
        for (int i = 0; i < count; i++)
        {
            // Keys count as pressed in the first of the frames only, so GetKeyDown sees a key
            // once; with count 0 no frame runs and the keys are dropped.
            Engine.Frame(FrameTime, i == 0 ? keysDown : new KeyCode[0]);
        }
    }

    public static void Seconds(float seconds)
    {
        // Rounded to whole frames: 1 s gives 50 and 0.5 s gives 25; anything under 0.01 s gives
        // none.
        Frames((int)Math.Round(seconds / FrameTime));
    }

    /// <summary>
    /// Runs frames until done holds, for at most maxSeconds; returns the real seconds it took.
    /// </summary>
    public static float Until(Func<bool> done, float maxSeconds = 30)
    {
        int frames = 0;
        // done is checked before each frame, so if it holds already no frame runs and 0 comes
        // back; if it never holds, the loop stops once the frames reach maxSeconds, about 1500 at
        // the default, and the return looks like a late success.
        while (!done() && frames * FrameTime < maxSeconds)
        {
            Frames(1);
            frames++;
        }
        return frames * FrameTime;
    }

    static Resolution Size(int width, int height)
    {
        return new Resolution { width = width, height = height };
    }

    /// <summary>
    /// Chosen by name: StartMenu also gets the GameManager, the only scene that builds one; names
    /// starting with Upgrade or Level get their own objects, and any other name builds nothing.
    /// </summary>
    static void Build(string scene)
    {
        if (scene == "StartMenu")
        {
            BuildGameManager();
            BuildStartMenu();
        }
        else if (scene.StartsWith("Upgrade"))
        {
            BuildUpgrade();
        }
        else if (scene.StartsWith("Level"))
        {
            BuildLevel();
        }
    }

    // Prefabs are kept inactive and out of the scenes; Instantiate gives active copies.
    static void BuildPrefabs()
    {
        splatPrefab = Prefab("Splat");
        splatPrefab.AddComponent<Decal>();
        splatPrefab.AddComponent<BoxCollider>();
        splatPrefab.AddComponent<MeshFilter>();
        splatPrefab.AddComponent<PoopSplat>();

        floatingTextPrefab = Prefab("FloatingText");
        // The text's anchor is a blank child, while the text component sits on the prefab itself.
        floatingTextPrefab.AddComponent<FloatingText>().anchor = Child(floatingTextPrefab, "Anchor");
        floatingTextPrefab.AddComponent<TextMeshProUGUI>();

        goalPrefab = PopupPrefab("Goal");
        secretPrefab = PopupPrefab("Secret");

        accumScorePrefab = Prefab("AccumScore");
        accumScorePrefab.AddComponent<RectTransform>();
        accumScorePrefab.AddComponent<TextMeshProUGUI>();

        debrisPrefab = Prefab("Debris");
        debrisPrefab.AddComponent<PoopDebris>();

        poopPrefab = Prefab("Poop");
        // The poop prefab is wired as a level would have it: a Rigidbody, the debris to leave on
        // exploding, and a camera arm child that follows the poop's transform and body.
        Poop2 poop = poopPrefab.AddComponent<Poop2>();
        poop.mainBody = poopPrefab.AddComponent<Rigidbody>();
        poop.debrisPrefab = debrisPrefab;
        poop.cameraArm = Child(poopPrefab, "CameraArm").AddComponent<CameraArm>();
        poop.cameraArm.target = poopPrefab.transform;
        poop.cameraArm.trackBody = poop;
        // 1 << 8 is 256, the mask bit of the wall layer, so the arm collides with walls only.
        poop.cameraArm.collisionMask = 1 << WallLayer;
        // The camera and its listener sit on a child of the arm and move with it.
        GameObject view = Child(poop.cameraArm.gameObject, "Camera");
        poop.cameraArm.viewCamera = view.AddComponent<Camera>();
        view.AddComponent<AudioListener>();
    }

    /// <summary>
    /// Goal and Secret share this shape: an Objective whose description text lives on a Description
    /// child.
    /// </summary>
    static GameObject PopupPrefab(string name)
    {
        GameObject prefab = Prefab(name);
        prefab.AddComponent<Objective>().description = Child(prefab, "Description").AddComponent<TextMeshProUGUI>();
        return prefab;
    }

    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        // Kept through scene loads, so a later scene's objects can still copy it.
        Object.DontDestroyOnLoad(prefab);
        return prefab;
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject child = new GameObject(name);
        // false keeps the child's local position, rotation and scale as made, so it sits at the
        // parent's origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    static T New<T>(string name) where T : Component, new()
    {
        return new GameObject(name).AddComponent<T>();
    }

    // Built inactive, filled, then woken, as a scene load does.
    static void BuildGameManager()
    {
        GameObject root = new GameObject("GameManager");
        root.SetActive(false);
        GameManager game = root.AddComponent<GameManager>();
        game.levels = new List<string> { "Level1", "Level2", "Level3" };
        game.upgradeLevels = new List<string> { "Upgrade1", "Upgrade2", "Upgrade3" };
        game.mainMenuName = "StartMenu";
        // Achievements.xml must lie beside the program; it holds a bare list of ObjectiveData,
        // wrapped here, and a missing file throws, which stops Start.
        using (FileStream data = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Achievements.xml")))
        {
            game.achievementList = new AchievementList { achievements = (List<ObjectiveData>)new XmlSerializer(typeof(List<ObjectiveData>)).Deserialize(data) };
        }
        game.poopSplatPrefab = splatPrefab;
        game.floatingTextPrefab = floatingTextPrefab;
        game.goalPrefab = goalPrefab;
        game.secretPrefab = secretPrefab;
        game.accumScorePrefab = accumScorePrefab;
        // The slow timer lives on the root itself, so it wakes with the manager.
        game.slowTimer = root.AddComponent<Timer>();
        game.audioMixer = new AudioMixer();
        // Each clip is empty but named, such as Track 1 to Track 3.
        game.musicTracks = Clips("Track", 3);
        game.maleScreams = Clips("Male scream", 2);
        game.femaleScreams = Clips("Female scream", 2);
        game.buffMaleScreams = Clips("Buff male scream", 2);
        game.buffFemaleScreams = Clips("Buff female scream", 2);
        game.kidScreams = Clips("Kid scream", 2);
        game.nerdScreams = Clips("Nerd scream", 2);
        // Fill runs while the root is still inactive and after the wiring above, so only fields
        // still empty get blanks before the manager wakes.
        Fill(game);
        root.SetActive(true);
    }

    static AudioClip[] Clips(string name, int count)
    {
        // Numbered from 1: Clips("Kid scream", 2) gives Kid scream 1 and Kid scream 2.
        return Enumerable.Range(1, count).Select(i => new AudioClip { name = name + " " + i }).ToArray();
    }

    static void BuildStartMenu()
    {
        Fill(New<StartMenu>("StartMenu"));
        // Unlock keys by level: the empty key leaves level 1 open, which
        // ProgressChecker.UpdateLock reads as never locked; level 2 waits on lvl1-familydinner and
        // level 3 on lvl2-dj.
        string[] unlocks = { "", "lvl1-familydinner", "lvl2-dj" };
        for (int i = 0; i < 3; i++)
        {
            ProgressChecker checker = New<ProgressChecker>("Progress " + (i + 1));
            // i from 0 to 2 gives the prefixes lvl1- to lvl3-.
            checker.levelPrefix = "lvl" + (i + 1) + "-";
            checker.unlockObjective = unlocks[i];
            Fill(checker);
        }
        TestMenu menu = New<TestMenu>("TestMenu");
        menu.gameObject.AddComponent<Animator>();
        // One Animator on a child per level button, three in level order, besides the menu's own.
        menu.levels = Enumerable.Range(1, 3).Select(i => Child(menu.gameObject, "Level " + i + " button").AddComponent<Animator>()).ToList();
    }

    static void BuildUpgrade()
    {
        Player player = New<Player>("Player");
        player.gameObject.tag = "Player";
        Fill(player);
        foreach (string[] food in foods)
        {
            FoodUpgrade card = New<FoodUpgrade>(food[0]);
            card.upgradeName = food[0];
            card.description = food[1];
            Fill(card);
            // Fill made food a hidden blank child; it is named and given a MeshRenderer so that an
            // eaten copy can be found under the player's hand by that renderer.
            card.food.name = food[0] + " food";
            card.food.AddComponent<MeshRenderer>();
        }
    }

    static void BuildLevel()
    {
        LevelControl level = New<LevelControl>("Level");
        // Two waypoints and one exit further along z, the direction in which the people stand from
        // the shooter.
        level.wayPoints = new List<Waypoint> { Place<Waypoint>("Waypoint 1", 5, 0, 5), Place<Waypoint>("Waypoint 2", -5, 0, 10) };
        level.exitPoints = new List<Waypoint> { Place<Waypoint>("Exit", 0, 0, 20) };

        PoopShooter2 shooter = Place<PoopShooter2>("Shooter", 0, 1, 0);
        shooter.poopPrefab = poopPrefab;
        shooter.canShoot = true;
        // The shooter has its own camera and listener child, apart from the poop's camera arm.
        GameObject view = Child(shooter.gameObject, "Camera");
        shooter.viewCamera = view.AddComponent<Camera>();
        view.AddComponent<AudioListener>();
        Fill(shooter);
        New<PowerBar>("PowerBar");

        Person(PersonType.MALE, 0, 0, 8);
        Person(PersonType.KID, 3, 0, 12);

        Rigidbody seats = New<Rigidbody>("Seats");
        seats.useGravity = false;
        PoopdropSeats follower = seats.gameObject.AddComponent<PoopdropSeats>();
        follower.rigidobdyRef = seats;
        // The tracked Train is a bare object, made only so that trackedObject is set.
        follower.trackedObject = new GameObject("Train").transform;
    }

    /// <summary>
    /// The Body child carries the Person tag and the collider; Program hands that collider to a
    /// splat's OnTriggerEnter as if the person had walked in.
    /// </summary>
    static void Person(PersonType type, float x, float y, float z)
    {
        // Named after its kind, such as MALE or KID.
        Person2 person = Place<Person2>(type.ToString(), x, y, z);
        person.personType = type;
        person.gameObject.AddComponent<AudioSource>();
        person.gameObject.AddComponent<Animator>();
        GameObject body = Child(person.gameObject, "Body");
        body.tag = "Person";
        body.AddComponent<BoxCollider>();
    }

    static T Place<T>(string name, float x, float y, float z) where T : Component, new()
    {
        T component = New<T>(name);
        component.transform.position = new Vector3(x, y, z);
        return component;
    }

    // Fills each unset serialized GameObject or engine component field with a blank child
    // object: hidden for a GameObject (a panel or button that the game shows), live for a component.
    static void Fill(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            Type type = field.FieldType;
            // Public fields and private ones marked SerializeField count, as the engine serializes
            // them; other private fields are left alone.
            bool serialized = field.IsPublic || field.IsDefined(typeof(SerializeField));
            // && binds before ||: the type must be GameObject, or a Component subclass from
            // Component's own assembly; components declared in other assemblies get no blank.
            bool engineType = type == typeof(GameObject) || type.IsSubclassOf(typeof(Component)) && type.Assembly == typeof(Component).Assembly;
            // A field already set, such as one wired just before Fill, is kept.
            if (!serialized || !engineType || field.GetValue(component) != null)
            {
                continue;
            }
            // The blank child is named after the field it fills.
            GameObject blank = Child(component.gameObject, field.Name);
            if (type == typeof(GameObject))
            {
                blank.SetActive(false);
                field.SetValue(component, blank);
            }
            else if (type == typeof(Transform))
            {
                field.SetValue(component, blank.transform);
            }
            else
            {
                // The type is known only at run time, so the generic AddComponent is made for it
                // and called by reflection.
                field.SetValue(component, typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(type).Invoke(blank, null));
            }
        }
    }
}
