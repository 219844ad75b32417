/*
 * Runs as one persistent controller that carries game state across scene loads. It holds the score
 * and combo multiplier, cash and bought food upgrades, achievements and high scores kept in a
 * Savefile, the audio, video and sensitivity options, music fading and time slowing. Awake keeps
 * the first instance alive with DontDestroyOnLoad and destroys any later copy, and most members
 * then work through the static instance, so other scripts use static methods and properties
 * directly. A run goes NewLevel, then an upgrade-scene load that pays cash for earned objectives,
 * then GoPoop loads the play scene while spending one poop; Return or Restart reset the shot and
 * reload the upgrade scene, and Finish goes to the main menu and its score screen. Update drives
 * the per-frame work: FPS averaging, the integrity display, time-scale easing, combo timeout and
 * banking, the music crossfade, editor keys and the achievement popup queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;
using TMPro;
using System;
using System.Linq;

public class GameManager : MonoBehaviour
{
    //singleton
    static GameManager instance;

    //list of ALL of the achievements the player has
    HashSet<string> completedAchievements = new HashSet<string>();

    //holds the key name and text of the achievements;
    Dictionary<string, string> achievementNameLookup = new Dictionary<string, string>();


    /// <summary>
    /// Canvas that achievement popups and floating score texts are parented to.
    /// </summary>
    [SerializeField]
    Canvas canvas;

    //save file 
    Savefile saveFile;

    //cinematic mode - when true, the game is displaying a scripted camera sequence
    bool cinematicMode;

    [SerializeField]
    Camera mainCamera;

    public bool useTrackingCamera;

    /// <summary>
    /// Size of the decal pool built in Awake; once every slot has been used, CreateDecal reuses the
    /// oldest.
    /// </summary>
    public int maxPoopSplats = 3;

    //splatter material
    public Material poopSplatterMaterial;

    Mesh poopSplatterMesh;
    GameObject poopSplatterObject;

    int poopSplatCount = 0;
    /// <summary>
    /// Next slot in poopSplatList that CreateDecal hands out; it wraps at maxPoopSplats and is set
    /// back to 0 by Return and LoadMainMenu.
    /// </summary>
    int currentSplat = 0;

    //All instantiated splat objects
    List<Decal> poopSplatList;

    public GameObject poopSplatPrefab;

    public TextMeshProUGUI scoreText;

    /// <summary>
    /// Holds the last 10 instantaneous frame rates; fpsCount counts the filled slots, up to 10.
    /// </summary>
    float[] averageFPS;
    int fpsCount;

    /// <summary>
    /// Time scale that Update eases between slowedTimeSpeed and 1, at a rate of
    /// 1/transitionDuration per second of Time.deltaTime.
    /// </summary>
    float currentTimeSpeed = 1.0f;
    public float slowedTimeSpeed = 0.1f;
    public float transitionDuration = 0.2f;
    /// <summary>
    /// True from SlowTime until slowTimer reports ready; while true the time scale eases down,
    /// otherwise back up.
    /// </summary>
    bool isSlowing = false;
    public float defaultSlowDuration = 0.75f;
    public Timer slowTimer;

    public float killZ = -10.0f;
    public List<string> levels;
    public List<string> upgradeLevels;
    /// <summary>
    /// Index into levels and upgradeLevels that also picks the save-file fields; the switches here
    /// handle only 0, 1 and 2.
    /// </summary>
    public int currentLevel;

    public GameObject playHUD;
    public GameObject upgradeHUD;    

    public Animator powerMeterAnimator;

    /// <summary>
    /// Launches left this run: GoPoop spends one, Burger adds three, NewLevel restores
    /// startingNumPoops.
    /// </summary>
    public int numPoops = 5;

    public Slider integritySlider;

    public float fadeTime = 0.8f;

    public GameObject goalPrefab;
    public GameObject secretPrefab;

    public Animator powerPanelAnimator;

    public GameObject floatingTextPrefab;

    public GameObject integrityObject;

    int poopForce = 0;
    /// <summary>
    /// Banked score; points earned in a combo wait in scoreAccum until the multiplier timer runs
    /// out.
    /// </summary>
    int score = 0;

    public GameObject returnButton;
    /// <summary>
    /// Set by PoopShot; Update shows the integrity display only while this is true.
    /// </summary>
    bool wasFired = false;

    /// <summary>
    /// Combo multiplier, raised by one on each AddScore and set back to 1 when the combo is banked.
    /// </summary>
    public int scoreMultiplier = 1;
    public float baseMultiplierRate = 0.5f;
    public float decMultiplierRate = 0.1f;
    /// <summary>
    /// Seconds left before the running combo is banked; each AddScore refills it.
    /// </summary>
    float currentMultiplierTime;

    LevelControl level;
    FoodUpgrade activeFood = null;

    public TextMeshProUGUI activeFoodText;
    public GameObject foodPanel;
    public TextMeshProUGUI foodDescriptionText;

    public TextMeshProUGUI fpsText;

    bool isPlayingIntro;

    public Animator fadeAnimator;
    public float fadeSpeed = 30.0f;
    public int startingNumPoops = 6;

    public TextMeshProUGUI numPoopsText;

    public GameObject skipButton;

    public TextMeshProUGUI integrityText;

    public TextMeshProUGUI multiplierText;
    public Image multiplerImage;
    /// <summary>
    /// Points in the current combo, each hit already multiplied by the multiplier in force at that
    /// hit.
    /// </summary>
    int scoreAccum = 0;
    public TextMeshProUGUI accumText;
    public Animator multiplierAnimator;

    public GameObject accumScorePrefab;
    public GameObject scoreAnchor;

    public bool useMobileControls;

    public GameObject mobileControls;
    public TextMeshProUGUI jumpText;

    public PoopShooter2 poopShooter;
    public GameObject explodeButton;

    public AchievementList achievementList;

    /// <summary>
    /// Set by Finish so that the next scene load, the main menu, asks StartMenu to show the score
    /// screen.
    /// </summary>
    bool loadingScoreScreen;
    /// <summary>
    /// Set by buying Corn; it makes the combo timer drain at 0.75 speed until NewLevel.
    /// </summary>
    bool boughtCorn = false;

    //To differentiate between when Quit/Credits/Settings is clicked. Settings is the only one that opens a UI
    bool optionsVisible = false;    

    /// <summary>
    /// Reports the slowing phase, not whether Time.timeScale has actually reached slowedTimeSpeed.
    /// </summary>
    public static bool IsTimeSlowed
    {
        get
        {
            return instance.isSlowing;
        }
    }

    //For mobile if the AI is loaded up
    public GameObject goPoopButton;
    //For mobile if there are no more dumps
    public GameObject finishButton;

    /// <summary>
    /// Raised by AddScore, forced to 100 once the multiplier reaches 6, and set back to 0 by Return
    /// and LoadMainMenu.
    /// </summary>
    float panic = 0.0f;

    public Animator panicAnimator;

    Player player;
    public GameObject buyButton;
    int cash = 0;
    public TextMeshProUGUI cashText;

    public AudioClip[] musicTracks;
    public AudioSource musicSource;

    /// <summary>
    /// While this is set, Update fades the music down when fadeDirection is false, switches to
    /// targetTrack at zero volume, then fades up while fadeDirection is true.
    /// </summary>
    bool startedFadingMusic = false;
    bool fadeDirection = false;
    public int targetTrack = 0;

    public string mainMenuName;

    //secrret
    public GameObject level1SecretObject;
    public GameObject level2SecretObject;
    public GameObject level3SecretObject;

    //goals
    public GameObject level1GoalObject;
    public GameObject level2GoalObject;
    public GameObject level3GoalObject;    

    public AudioMixer audioMixer;

    public TextMeshProUGUI masterVolText;
    public TextMeshProUGUI musicVolText;
    public TextMeshProUGUI sfxVolText;

    public Slider masterSlider;
    public Slider musicSlider;
    public Slider sfxSlider;

    public GameObject soundPanelObject;
    public GameObject videoPanelObject;
    public GameObject optionsPanelObject;
    public GameObject creditsPanelObject;

    public AudioClip[] maleScreams;
    public AudioClip[] femaleScreams;
    public AudioClip[] buffMaleScreams;
    public AudioClip[] buffFemaleScreams;
    public AudioClip[] kidScreams;
    public AudioClip[] nerdScreams;

    public GameObject optionsButton;

    public GameObject menuReturnButton;
    public GameObject menuReturnEmpty;
    public GameObject mainMenuButton;
    public GameObject gameplayButton;
    public GameObject deleteButton;
    public GameObject emptySpace;

    public TextMeshProUGUI sensitivityText;
    public GameObject gameplayPanel;
    public Slider sensitivitySlider;
    /// <summary>
    /// Stored as the slider value divided by 5; the default 2 matches a slider value of 10.
    /// </summary>
    float sensitivity = 2f;

    public GameObject deleteGamePanel;

    /// <summary>
    /// Screen.resolutions captured in Awake; rezIndex points into it and may equal its length when
    /// the window size isn't listed, which GetResolution wraps to 0.
    /// </summary>
    Resolution[] resolutions;
    int rezIndex;
    bool isFullscreen = false;
    /// <summary>
    /// True while video-panel edits wait to be applied; it drives the Apply button.
    /// </summary>
    bool graphicChanges = false;

    public TextMeshProUGUI fullscreenText;

    public GameObject graphicsApplyButton;
    public TextMeshProUGUI rezText;

    public GameObject rezButton;
    public GameObject videoOption;

    //Buttons to use
    public AudioSource buttonSource;
    public AudioSource backSource;
    public AudioSource cardSource;

    /// <summary>
    /// Stops Update from starting a second PlayAchievements coroutine while one is still draining
    /// the queue.
    /// </summary>
    bool playingAchievements = false;
    Queue<AchievementPair> achievementQueue = new Queue<AchievementPair>();

    /// <summary>
    /// Names of foods bought this run, checked for Burrito, Chili and the buy button; only
    /// LoadMainMenu clears it.
    /// </summary>
    HashSet<string> purchasedUpgrades = new HashSet<string>();

    /// <summary>
    /// Set by Restart and LoadMainMenu, and cleared right after the LoadScene call in each load
    /// coroutine.
    /// </summary>
    bool isLoading;
    public static bool IsLoading
    {
        get
        {
            return instance.isLoading;
        }
    }

    /// <summary>
    /// Set by NewLevel; the next LoadUpgradeLevel coroutine pays objective cash once and clears it,
    /// so later returns to the upgrade scene pay nothing more.
    /// </summary>
    bool loadUpgrades;

    /// <summary>
    /// The setter refreshes cashText, so every change made through this property shows at once.
    /// </summary>
    public int Cash
    {
        get
        {
            return instance.cash;
        }
        set
        {
            instance.cash = value;
            
            instance.cashText.text = instance.cash.ToString();
        }
    }

    public static int GetCurrentLevelIndex()
    {
        return instance.currentLevel;
    }

    int djMusicNumber = 0;

    public static int DJMusicNumber
    {
        get
        {
            return instance.djMusicNumber;
        }
        set
        {
            instance.djMusicNumber = value;
        }
    }

    [SerializeField]
    bool reducePersonColliders;

    /// <summary>
    /// Matches by substring, so a key holding the prefix anywhere is included; the order follows
    /// achievementList.
    /// </summary>
    public static string[] GetAchievementListForLevel(string levelPrefix)
    {
        List<string> list = new List<string>();

        foreach(var achievement in instance.achievementList.achievements)
        {
            if(achievement.keyName.Contains(levelPrefix))
            {
                list.Add(achievement.keyName);
            }
        }

        return list.ToArray();
    }

    /// <summary>
    /// Maps a 0..1 slider value to mixer decibels as 40·log10(v): 1 gives 0 dB and 0.5 about −12
    /// dB, while 0 is replaced by 0.001 to give −120 dB instead of negative infinity.
    /// </summary>
    float Decibels(float val)
    {
        return Mathf.Log10(val > 0f ? val : 0.001f) * 40.0f;
    }

    /// <summary>
    /// Keeps mixer, label and slider in step whether it is called from the slider or from
    /// LoadSavefileValues; the int cast truncates, so 0.756 shows as "Master: 75".
    /// </summary>
    public void SetMasterLvl(float vol)
    {
        instance.audioMixer.SetFloat("masterVol", Decibels(vol));
        instance.masterVolText.text = "Master: " + ((int)(vol * 100)).ToString();
        instance.masterSlider.value = vol;
    }

    /// <summary>
    /// Divides by 5 for the stored value, so slider 10 becomes 2; SetGameplayPanelState multiplies
    /// by 5 again before saving.
    /// </summary>
    public void SetSensitivity(float val)
    {
        instance.sensitivity = val / 5f;
        instance.sensitivitySlider.value = val;
        instance.sensitivityText.text = "Sensitivity: " + val.ToString();
    }

    public static float GetSensitivity()
    {
        return instance.sensitivity;
    }

    public void SetMusicLvl(float vol)
    {
        instance.audioMixer.SetFloat("musicVol", Decibels(vol));
        instance.musicVolText.text = "Music: " + ((int)(vol * 100)).ToString();
        instance.musicSlider.value = vol;
    }
    public void SetSfxLvl(float vol)
    {
        instance.audioMixer.SetFloat("sfxVol", Decibels(vol));
        instance.sfxVolText.text = "Sfx: " + ((int)(vol * 100)).ToString();
        instance.sfxSlider.value = vol;
    }

    /// <summary>
    /// ClearFloat returns the three exposed mixer parameters to the mixer asset's own values;
    /// sliders, labels and the save file are left untouched.
    /// </summary>
    public void ResetAudio()
    {
        instance.audioMixer.ClearFloat("sfxVol");
        instance.audioMixer.ClearFloat("musicVol");
        instance.audioMixer.ClearFloat("masterVol");
    }

    public static void PlayButtonSound()
    {
        instance.buttonSource.Play();
    }

    /// <summary>
    /// Waits 0.2 s of scaled time before the card click; PlayOneShot lets overlapping clicks layer
    /// instead of restarting the clip.
    /// </summary>
    public static void PlayCardClick()
    {
        instance.StartCoroutine(PlayDelayedClick(0.2f));
    }

    static IEnumerator PlayDelayedClick(float delay)
    {
        yield return new WaitForSeconds(delay);
        instance.cardSource.PlayOneShot(instance.cardSource.clip);
    }

    public static void PlayBackSound()
    {
        instance.backSource.Play();
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so every clip index in the matching
    /// array can come up; a person type with no case gets null.
    /// </summary>
    public static AudioClip GetScream(PersonType personType)
    {
        switch (personType)
        {
            case PersonType.MALE:
                return instance.maleScreams[UnityEngine.Random.Range(0, instance.maleScreams.Length)];
            case PersonType.FEMALE:
                return instance.femaleScreams[UnityEngine.Random.Range(0, instance.femaleScreams.Length)];
            case PersonType.BUFF_MALE:
                return instance.buffMaleScreams[UnityEngine.Random.Range(0, instance.buffMaleScreams.Length)];
            case PersonType.BUFF_FEMALE:
                return instance.buffFemaleScreams[UnityEngine.Random.Range(0, instance.buffFemaleScreams.Length)];
            case PersonType.KID:
                return instance.kidScreams[UnityEngine.Random.Range(0, instance.kidScreams.Length)];
            case PersonType.NERD:
                return instance.nerdScreams[UnityEngine.Random.Range(0, instance.nerdScreams.Length)];
        }

        return null;
    }

    public static float Panic
    {
        get
        {
            return instance.panic;
        }
        set
        {
            instance.panic = value;
        }
    }

    public static PoopShooter2 Shooter
    {
        get
        {
            return instance.poopShooter;
        }
        set
        {
            instance.poopShooter = value;
        }
    }

    public static bool UseMobileControls
    {
        get
        {
            return instance.useMobileControls;
        }
    }

    public static bool ReducePersonColliders
    {
        get
        {
            return instance.reducePersonColliders;
        }
    }

    public static bool IsPlayingIntro
    {
        get
        {
            return instance.isPlayingIntro;
        }
        set
        {
            instance.isPlayingIntro = value;
        }
    }

    void Awake()
    {
        // The first instance becomes the singleton and persists; any later GameManager destroys
        // itself, so state survives scene changes.
        if (instance == null)
        {
            instance = this;

            // On mobile the screen stays awake, rendering drops to half the native size (1920×1080
            // becomes 960×540), touch controls show and the video option is hidden.
            if(Application.isMobilePlatform)
            {
                //dont sleep the device
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                //adjust camera for half resolution

                int x = Screen.width;
                int y = Screen.height;

                Screen.SetResolution(x / 2, y / 2, true);

                mobileControls.SetActive(true);

                videoOption.SetActive(false);
            }

            //getting the screen resolutions available to user
            resolutions = Screen.resolutions;

            // useMobileControls also shows the touch controls on other platforms.
            if(useMobileControls)
            {
                mobileControls.SetActive(true);
            }

            AdjustOptionButtons();

            //create the mesh that is used for the poop splatters
            poopSplatterMesh = new Mesh();


            // Single object that renders poopSplatterMesh with the splatter material; MarkDynamic
            // marks the mesh as one that is updated often.
            poopSplatterObject = new GameObject("Poop Splatter");

            MeshFilter poopMeshFilter = poopSplatterObject.AddComponent<MeshFilter>();

            poopMeshFilter.mesh = poopSplatterMesh;

            MeshRenderer poopMeshRenderer = poopSplatterObject.AddComponent<MeshRenderer>();

            poopMeshRenderer.material = poopSplatterMaterial;

            poopSplatterMesh.MarkDynamic();

            // Keeps this object, and the pooled splats parented under it, alive across scene
            // loads.
            DontDestroyOnLoad(gameObject);

            //average out the fps over the last 10 frames, to make it more stable.
            averageFPS = new float[10];

            //turn the store panel off to start
            foodPanel.SetActive(false);

            // Dictionary.Add throws on a repeated key, so each keyName in the achievement list
            // must be unique.
            foreach(var achievement in achievementList.achievements)
            {
                achievementNameLookup.Add(achievement.keyName, achievement.text);
            }            

            // Loading the save and then copying known achievements into completedAchievements
            // means earlier sessions' achievements count as done this run until NewLevel clears
            // the set.
            saveFile = Savefile.Load();
            LoadCompletedAchievements();

            isFullscreen = Screen.fullScreen;
            
            FindResolutionIndex();

            // firstTime is cleared and written back only in desktop builds; in the editor and on
            // mobile it stays as loaded.
            if(saveFile.firstTime && !Application.isEditor && !Application.isMobilePlatform)
            {
                saveFile.firstTime = false;
                Savefile.Save(saveFile);
            }

            // Goals and secrets are set for currentLevel, which here still holds its serialized
            // starting value.
            instance.ChangeGoals();
            instance.ChangeSecrets();
            
            instance.CreatePoopSplats();
            instance.cashText.text = instance.Cash.ToString();

            // Music starts at volume 0 with a fade-down pending, so the first Update finds the
            // volume at zero, starts targetTrack and fades it up.
            instance.fadeDirection = false;
            instance.startedFadingMusic = true;

            instance.musicSource.volume = 0.0f;

        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The nested search keeps only saved keys that still exist in achievementList; a key with no
    /// match is ignored here but stays in the save file.
    /// </summary>
    private void LoadCompletedAchievements()
    {
        if (saveFile != null)
        {
            foreach(var key in saveFile.achievementList)
            {
                foreach(var achievement in achievementList.achievements)
                {
                    if(achievement.keyName == key)
                    {
                        this.completedAchievements.Add(key);
                        break;
                    }
                }
            }   
        }
    }

    /// <summary>
    /// The StartMenu scene gets the delete button and hides the main-menu and return buttons; any
    /// other scene shows the main-menu button and leaves the return buttons to
    /// SetMenuReturnButtonState.
    /// </summary>
    public void AdjustOptionButtons()
    {
        if (SceneManager.GetActiveScene().name == "StartMenu")
        {
            menuReturnButton.SetActive(false);
            menuReturnEmpty.SetActive(false);
            mainMenuButton.SetActive(false);
            deleteButton.SetActive(true);
            emptySpace.SetActive(true);
        }
        else
        {
            mainMenuButton.SetActive(true);
            deleteButton.SetActive(false);
            emptySpace.SetActive(false);
        }
    }

    public void SetMenuReturnButtonState(bool state)
    {
        menuReturnButton.SetActive(state); 
        menuReturnEmpty.SetActive(state);
        
    }

    /// <summary>
    /// Returns the text of the first achievement whose keyName matches, scanning the list on each
    /// call instead of using achievementNameLookup.
    /// </summary>
    public static string GetAchievementName(string keyName)
    {
        return instance.achievementList.achievements.FirstOrDefault(item => item.keyName == keyName).text;
    }

    /// <summary>
    /// Start runs after every Awake, and the instance == this check keeps a duplicate from applying
    /// the saved audio and sensitivity.
    /// </summary>
    void Start()
    {
        //on the first start, enable all the stuff that needs to be enabled...
        if(instance == this && saveFile != null)
        {
            LoadSavefileValues();
        }
    }

    private void LoadSavefileValues()
    {
        SetMasterLvl(saveFile.masterVolume);
        SetMusicLvl(saveFile.musicVolume);
        SetSfxLvl(saveFile.sfxVolume);
        SetSensitivity(saveFile.cameraSensitivity);
    }

    /// <summary>
    /// Only sets state; Update fades the current track out, switches to
    /// musicTracks[targetTrackIndex] at zero volume and fades it in.
    /// </summary>
    public static void FadeMusic(int targetTrackIndex)
    {
        instance.startedFadingMusic = true;
        instance.fadeDirection = false;
        instance.targetTrack = targetTrackIndex;
    }

    /// <summary>
    /// Cuts the music at once instead of fading, then plays the new track at full volume after
    /// delay seconds of scaled time.
    /// </summary>
    public static void PlayMusic(int targetTrackIndex, float delay)
    {
        instance.musicSource.Stop();
        instance.targetTrack = targetTrackIndex;
        instance.StartCoroutine("PlayDelayedMusic", delay);
    }

    private IEnumerator PlayDelayedMusic(float delay)
    {
        yield return new WaitForSeconds(delay);
        instance.musicSource.clip = instance.musicTracks[instance.targetTrack];
        instance.musicSource.volume = 1.0f;
        instance.musicSource.Play();
    }

    /// <summary>
    /// Pre-builds a fixed pool of inactive decals, hidden in the hierarchy and kept across scene
    /// loads, so placing a splat never instantiates during play.
    /// </summary>
    void CreatePoopSplats()
    {
        //Allocate all the splat objects and put them into a list, to reduce overhead and recycle
        instance.poopSplatList = new List<Decal>();

        for (int i = 0; i < instance.maxPoopSplats; i++)
        {
            GameObject obj = Instantiate(instance.poopSplatPrefab);

            //make sure the splatter objects dont get layers in the hierarchy
            obj.hideFlags = HideFlags.HideInHierarchy;

            obj.SetActive(false);

            obj.transform.parent = instance.transform;

            DontDestroyOnLoad(obj);

            instance.poopSplatList.Add(obj.GetComponent<Decal>());
        }
    }

    /// <summary>
    /// Called from Return and LoadMainMenu: it removes the live poop and its debris at once and
    /// puts every pooled decal back into an inactive, persistent state.
    /// </summary>
    void ResetPoopSplats()
    {

        PoopDebris[] debrisList = GameObject.FindObjectsOfType<PoopDebris>();

        //also destroy the poop itself if it exists
        Poop2 poop = GameObject.FindObjectOfType<Poop2>();

        if(poop != null)
        {
            DestroyImmediate(poop.gameObject);
        }

        //go through the debris list
        foreach (PoopDebris obj in debrisList)
        {
            DestroyImmediate(obj.gameObject);
        }


        // Unity's == null is true for a destroyed object, so a splat lost with its scene is
        // rebuilt in the same slot, which keeps the pool at maxPoopSplats entries.
        for (int i = 0; i < instance.poopSplatList.Count; i++)
        {
            if(instance.poopSplatList[i] == null)
            {
                Debug.Log("Null poop detected, recreating.");
                GameObject obj = Instantiate(instance.poopSplatPrefab);

                obj.hideFlags = HideFlags.HideInHierarchy;

                obj.SetActive(false);

                obj.transform.parent = instance.transform;

                DontDestroyOnLoad(obj);

                instance.poopSplatList[i] = obj.GetComponent<Decal>();
            }
            else
            {
                Decal splat = instance.poopSplatList[i];
                

                // DontDestroyOnLoad acts on root objects, so the splat is detached from whatever
                // it was placed under before it is marked persistent again.
                splat.gameObject.transform.parent = null;

                DontDestroyOnLoad(splat.gameObject);
                splat.gameObject.SetActive(false);
            }
        }
    }

    public static void ActivatePowerMeter()
    {
        instance.powerPanelAnimator.SetTrigger("FadeIn");        
    }

    /// <summary>
    /// Intro flags for each level live in the save file; a level index outside 0..2 counts as not
    /// completed.
    /// </summary>
    public static bool GetIntroCompleted()
    {
        switch(instance.currentLevel)
        {
            case 0:
                return instance.saveFile.level01Intro;
            case 1:
                return instance.saveFile.level02Intro;
            case 2:
                return instance.saveFile.level03Intro;
        }

        return false;
    }

    public static bool OptionsOpen
    {
        get
        {
            return instance.optionsVisible;
        }
    }

    /// <summary>
    /// Choosing the food already selected deselects it and closes the panel as Cancel does.
    /// Choosing another switches the selection, fills the panel and hides Buy if that food was
    /// already bought. The value must be non-null.
    /// </summary>
    public static FoodUpgrade ActiveFood
    {
        get
        {
            return instance.activeFood;
        }
        set
        {
            if (instance.activeFood != null)
            {
                instance.activeFood.SetSelected(false);

                if (instance.activeFood.upgradeName == value.upgradeName)
                {
                    PlayBackSound();
                    instance.Cancel();
                    return;
                }
            }

            PlayButtonSound();

            instance.activeFood = value;
            instance.activeFood.SetSelected(true);    
            instance.activeFoodText.text = value.upgradeName;


            instance.foodDescriptionText.text = value.description;

            instance.foodPanel.SetActive(true);

            if(Purchased(value.upgradeName))
            {
                instance.buyButton.SetActive(false);
            }
            else
            {
                instance.buyButton.SetActive(true);
            }
        }
    }
    /// <summary>
    /// Needs the food panel open, at least 1 cash and a selected food; each purchase costs exactly
    /// 1 cash and is recorded by name for Purchased.
    /// </summary>
    public void Buy()
    {
        if (instance.foodPanel.activeSelf && instance.Cash > 0 && instance.activeFood != null)
        {
            instance.activeFood.Buy();
            instance.Cash--;
            instance.cashText.text = instance.Cash.ToString();

            //test if it was a novelty upgrade, to keep track of which ones were already purchased
            instance.purchasedUpgrades.Add(instance.activeFood.upgradeName);

            // Burger adds three launches to numPoops; Corn slows the combo timer in Update.
            if (instance.activeFood.upgradeName == "Burger")
            {
                instance.numPoops += 3;
            }
            if(instance.activeFood.upgradeName == "Corn")
            {
                instance.boughtCorn = true;
            }

            // The Player is found by tag once and cached for later purchases.
            if (player == null)
            {
                player = GameObject.FindGameObjectWithTag("Player").GetComponent<Player>();
            }

            player.Eat(instance.activeFood.GetFood());

            // Cancel deselects the food and closes the panel, so each purchase needs a fresh
            // selection.
            Cancel();

        }
    }

    /// <summary>
    /// Shows only the current level's secret object; for an index outside 0..2 all three stay as
    /// they were.
    /// </summary>
    private void ChangeSecrets()
    {
        if (instance.currentLevel == 0)
        {
            instance.level1SecretObject.SetActive(true);
            instance.level2SecretObject.SetActive(false);
            instance.level3SecretObject.SetActive(false);
        }
        if (instance.currentLevel == 1)
        {
            instance.level1SecretObject.SetActive(false);
            instance.level2SecretObject.SetActive(true);
            instance.level3SecretObject.SetActive(false);
        }
        if (instance.currentLevel == 2)
        {
            instance.level1SecretObject.SetActive(false);
            instance.level2SecretObject.SetActive(false);
            instance.level3SecretObject.SetActive(true);
        }
    }

    /// <summary>
    /// Shows only the current level's goal object; for an index outside 0..2 all three stay as they
    /// were.
    /// </summary>
    private void ChangeGoals()
    {
        if (instance.currentLevel == 0)
        {
            instance.level1GoalObject.SetActive(true);
            instance.level2GoalObject.SetActive(false);
            instance.level3GoalObject.SetActive(false);
        }
        if (instance.currentLevel == 1)
        {
            instance.level1GoalObject.SetActive(false);
            instance.level2GoalObject.SetActive(true);
            instance.level3GoalObject.SetActive(false);
        }
        if (instance.currentLevel == 2)
        {
            instance.level1GoalObject.SetActive(false);
            instance.level2GoalObject.SetActive(false);
            instance.level3GoalObject.SetActive(true);
        }
    }

    /// <summary>
    /// Sets the fade, waits fadeTime, then loads levels[currentLevel]; the animator flag is flipped
    /// back right after the LoadScene call, which Unity completes in the next frame.
    /// </summary>
    public IEnumerator LoadLevel(bool fadingToBlack)
    {
        instance.fadeAnimator.SetBool("FadingToBlack", fadingToBlack);

        yield return new WaitForSeconds(instance.fadeTime);

        SceneManager.LoadScene(instance.levels[instance.currentLevel]);
        instance.isLoading = false;

        instance.fadeAnimator.SetBool("FadingToBlack", !fadingToBlack);
    }

    /// <summary>
    /// Same fade pattern for the upgrade scene, which also turns on the upgrade HUD and sets goals
    /// and secrets for the level.
    /// </summary>
    public IEnumerator LoadUpgradeLevel(bool fadingToBlack)
    {
        instance.isPlayingIntro = false;

        instance.fadeAnimator.SetBool("FadingToBlack", fadingToBlack);

        yield return new WaitForSeconds(instance.fadeTime);

        SceneManager.LoadScene(instance.upgradeLevels[instance.currentLevel]);
        instance.isLoading = false;
        SetUpgradeHudState(true);
        instance.ChangeSecrets();
        instance.ChangeGoals();

        // Pays one cash each for all three toilet papers, the score objective, the combo objective
        // and one level-specific objective. These are checked against the save file, so objectives
        // from earlier sessions also pay, up to 4 cash per NewLevel.
        if(instance.loadUpgrades)
        {
            switch(instance.currentLevel)
            {
                case 0:
                    if(CompletedToiletPaper(0))
                    {
                        AddCash(1);
                    }
                    if(CompletedObjective("lvl1-score", false))
                    {
                        AddCash(1);
                    }
                    if(CompletedObjective("lvl1-combo", false))
                    {
                        AddCash(1);
                    }
                    if(CompletedObjective("lvl1-familydinner", false))
                    {
                        AddCash(1);
                    }
                    break;
                case 1:
                    if (CompletedToiletPaper(1))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl2-score", false))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl2-combo", false))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl2-dj", false))
                    {
                        AddCash(1);
                    }
                    break;
                case 2:
                    if (CompletedToiletPaper(2))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl3-score", false))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl3-combo", false))
                    {
                        AddCash(1);
                    }
                    if (CompletedObjective("lvl3-derail", false))
                    {
                        AddCash(1);
                    }
                    break;
            }
            loadUpgrades = false;
        }

        instance.fadeAnimator.SetBool("FadingToBlack", !fadingToBlack);
    }

    /// <summary>
    /// All three keys are needed; for levelIndex 0 they run from "lvl1-collectedtoiletpaper1" to
    /// "lvl1-collectedtoiletpaper3" and are checked in the save file.
    /// </summary>
    public static bool CompletedToiletPaper(int levelIndex)
    {
        string prefix = GetLevelPrefix(levelIndex);
        prefix += "-collectedtoiletpaper";

        for(int i = 0; i < 3; ++i)
        {
            if(!CompletedObjective(prefix + (i + 1).ToString(), false))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Uses the same keys for currentLevel but counts them instead of requiring all three,
    /// returning 0 to 3.
    /// </summary>
    public static int GetNumCompletedToiletPapers()
    {
        string prefix = GetLevelPrefix(instance.currentLevel);
        prefix += "-collectedtoiletpaper";

        int count = 0;

        for (int i = 0; i < 3; ++i)
        {
            if (CompletedObjective(prefix + (i + 1).ToString(), false))
            {
                count += 1;
            }
        }

        return count;
    }


    /// <summary>
    /// Marks the intro as seen and saves at once, so on later plays OnLevelWasLoaded shows the skip
    /// button immediately.
    /// </summary>
    public static void SetIntroComplete(int index)
    {
        switch(index)
        {
            case 0:
                instance.saveFile.level01Intro = true;
                break;
            case 1:
                instance.saveFile.level02Intro = true;
                break;
            case 2:
                instance.saveFile.level03Intro = true;
                break;
        }

        SaveGame();
    }

    /// <summary>
    /// Main-menu version of the fade, which hides the upgrade HUD after the load call.
    /// </summary>
    public IEnumerator LoadMainLevel()
    {
        instance.isPlayingIntro = false;

        instance.fadeAnimator.SetBool("FadingToBlack", true);

        yield return new WaitForSeconds(instance.fadeTime);

        SceneManager.LoadScene(instance.mainMenuName);
        instance.isLoading = false;

        SetUpgradeHudState(false);

        instance.fadeAnimator.SetBool("FadingToBlack", false);
    }

    public static void AddCash(int cash)
    {
        instance.Cash += cash;
    }

    public static int GetScoreMultiplier()
    {
        return instance.scoreMultiplier;
    }

    public static int GetScore()
    {
        return instance.score;
    }

    /// <summary>
    /// -123 is returned for a level outside 0..2.
    /// </summary>
    public static int GetHighScore()
    {
        switch(instance.currentLevel)
        {
            case 0:
                return instance.saveFile.level01HighScore;
            case 1:
                return instance.saveFile.level02HighScore;
            case 2:
                return instance.saveFile.level03HighScore;
        }

        return -123;
    }

    /// <summary>
    /// Writes a new best only into the current level's field and saves; the result tells whether
    /// this run beat the stored best. For a level outside 0..2 nothing is written, yet the result
    /// still compares score with -123.
    /// </summary>
    public static bool SaveHighScore()
    {
        int highScore = GetHighScore();

        if(instance.score > highScore)
        {
            if(instance.currentLevel == 0)
            {
                instance.saveFile.level01HighScore = instance.score;
            }
            if (instance.currentLevel == 1)
            {
                instance.saveFile.level02HighScore = instance.score;
            }
            if (instance.currentLevel == 2)
            {
                instance.saveFile.level03HighScore = instance.score;
            }

            SaveGame();

        }


        return instance.score > highScore;                
    }

    /// <summary>
    /// Leaves the run entirely: it closes panels, banks any pending combo, wipes cash and
    /// purchases, resets the play HUD, splats and per-run flags, sets isLoading and fades the music
    /// back to track 0 while the menu scene loads.
    /// </summary>
    public void LoadMainMenu()
    {
        DisableOptionsPanel();
        DisableSoundPanel();
        DisableVideoPanel();

        instance.SetMenuReturnButtonState(false);

        instance.optionsButton.SetActive(true);

        // A positive scoreAccum always comes with a multiplier above 1, because AddScore raises it
        // on every hit, so this banks any combo the timer has not yet ended.
        if(instance.scoreMultiplier > 1)
        {
            instance.scoreMultiplier = 1;
            instance.score += instance.scoreAccum;
            instance.scoreAccum = 0;
        }

        instance.Cash = 0;

        instance.purchasedUpgrades.Clear();

        instance.returnButton.SetActive(false);

        instance.skipButton.SetActive(false);

        instance.powerPanelAnimator.SetBool("FadeOut", false);
        instance.powerMeterAnimator.enabled = true;
        instance.powerMeterAnimator.playbackTime = 0;

        instance.playHUD.SetActive(false);

        instance.ResetPoopSplats();

        instance.poopShooter = null;
        instance.wasFired = false;
        instance.currentMultiplierTime = 0;
        instance.currentSplat = 0;

        instance.panic = 0.0f;

        instance.isLoading = true;

        if (instance.poop != null)
        {
            Destroy(instance.poop.gameObject);
        }

        this.isPlayingIntro = false;

        FadeMusic(0);
        StartCoroutine(LoadMainLevel());
    }

    /// <summary>
    /// Escape in Update and the options button both toggle through here.
    /// </summary>
    public void FlipOptionsPanelState()
    {
        instance.optionsVisible = !instance.optionsVisible;
        SetOptionsPanelState(instance.optionsVisible);

    }

    /// <summary>
    /// Closing hides every sub-panel and, on desktop, locks the cursor again only if a poop is in
    /// flight; opening frees the cursor so the menu can be clicked.
    /// </summary>
    public void SetOptionsPanelState(bool visible)
    {
        instance.optionsVisible = visible;

        if(!visible) //close
        {
            PlayBackSound();
            soundPanelObject.SetActive(false);
            videoPanelObject.SetActive(false);
            gameplayPanel.SetActive(false);
            deleteGamePanel.SetActive(false);

            if(!Application.isMobilePlatform && instance.poop != null)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        else//open
        {
            PlayButtonSound();
            if(!Application.isMobilePlatform)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            
        }
        instance.optionsPanelObject.SetActive(visible);
    }

    public void DisableOptionsPanel()
    {
        instance.optionsVisible = false;
        soundPanelObject.SetActive(false);
        videoPanelObject.SetActive(false);
        instance.optionsPanelObject.SetActive(false);
    }

    public static void GameQuit()
    {
        instance.Quit();
    }

    public void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Starts the intro by loading the play scene with a fade; OnLevelWasLoaded then decides when
    /// the skip button appears.
    /// </summary>
    public void PlayIntro()
    {
        instance.isPlayingIntro = true;

        instance.foodPanel.SetActive(false);

        SetUpgradeHudState(false);

        StartCoroutine("LoadLevel", true);
    }

    public static bool Purchased(string upgradeName)
    {
        return instance.purchasedUpgrades.Contains(upgradeName);
    }

    public void Cancel()
    {
        PlayBackSound();
        //disable the upgardes panel
        if (instance.activeFood != null)
        {
            instance.activeFood.SetSelected(false);
            instance.activeFood = null;
        }

        instance.foodPanel.SetActive(false);


    }

    public void ShowGraphicsChanges()
    {
        graphicsApplyButton.SetActive(graphicChanges);
    }

    /// <summary>
    /// Finds the window size in resolutions. On a match rezIndex is its position; with no match the
    /// loop leaves it equal to resolutions.Length, which GetResolution wraps to 0. For example,
    /// three entries and no match give 3, shown as entry 0.
    /// </summary>
    public void FindResolutionIndex()
    {
        //find the index into the resolutions list for the current resolution
        int index = 0;

        foreach(var rez in resolutions)
        {
            if(rez.width == Screen.width && rez.height == Screen.height)
            {
                rezIndex = index;
                break;
            }

            index++;
        }

        rezIndex = index;

        //clamp it
        if(rezIndex < 0)
        {
            rezIndex = 0;
        }
    }

    /// <summary>
    /// Steps forward through resolutions, wrapping past the last back to 0, and only marks the
    /// change as pending until ApplyVideoChanges.
    /// </summary>
    public void IncreaseResolution()
    {
        instance.rezIndex++;
        
        if(instance.rezIndex > instance.resolutions.Length - 1)
        {
            instance.rezIndex = 0;
        }

        Vector2 res = GetResolution();

        rezText.text = res.x + "x" + res.y;

        graphicChanges = true;
        graphicsApplyButton.SetActive(true);
    }

    /// <summary>
    /// Fullscreen hides the resolution button because applying fullscreen uses the monitor's
    /// current resolution; going windowed reads the index again from the window size.
    /// </summary>
    public void FlipFullscreen()
    {
        instance.isFullscreen = !instance.isFullscreen;

        rezButton.SetActive(!instance.isFullscreen);

        if(!instance.isFullscreen)
        {
            FindResolutionIndex();
        }
        

        Vector2 res = GetResolution();
        rezText.text = res.x + "x" + res.y;
        
        fullscreenText.text = instance.isFullscreen ? "Fullscreen" : "Windowed";

        graphicChanges = true;
        graphicsApplyButton.SetActive(true);
    }

    /// <summary>
    /// Fullscreen uses Screen.currentResolution and windowed uses the chosen entry; the resulting
    /// size and mode are stored in PlayerPrefs and the pending flag is cleared.
    /// </summary>
    public void ApplyVideoChanges()
    {
        if(instance == this)
        {
            if(isFullscreen)
            {
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, isFullscreen);
            }
            else
            {
                Vector2 res = GetResolution();
                Screen.SetResolution((int)res.x, (int)res.y, isFullscreen);
            }

            PlayerPrefs.SetInt("Screenmanager Resolution Width", Screen.width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", Screen.height);
            PlayerPrefs.SetInt("Screenmanager Is Fullscreen mode", Screen.fullScreen ? 1 : 0);

            graphicChanges = false;
            graphicsApplyButton.SetActive(false);

        }  
    }

    /// <summary>
    /// An empty list falls back to the window size; an out-of-range index is set to 0 here as a
    /// side effect.
    /// </summary>
    Vector2 GetResolution()
    {
        if(resolutions.Length == 0)
        {
            return new Vector2(Screen.width, Screen.height);
        }
        
        if(rezIndex > resolutions.Length - 1)
        {
            rezIndex = 0;
        }

        return new Vector2(resolutions[rezIndex].width, resolutions[rezIndex].height);
    }

    /// <summary>
    /// Sub-panels replace the options panel while they are open; closing the sound panel writes the
    /// three slider values into the save file and saves.
    /// </summary>
    public void SetSoundPanelState(bool visible)
    {
        instance.soundPanelObject.SetActive(visible);

        if(!visible)
        {
            optionsPanelObject.SetActive(true);
            PlayBackSound();
            instance.saveFile.masterVolume = instance.masterSlider.value;
            instance.saveFile.musicVolume = instance.musicSlider.value;
            instance.saveFile.sfxVolume = instance.sfxSlider.value;

            SaveGame();
        }
        else
        {
            optionsPanelObject.SetActive(false);
            PlayButtonSound();
        }
    }

    /// <summary>
    /// Opening reads the resolution index again from the window size before showing it; closing
    /// only saves the file.
    /// </summary>
    public void SetVideoPanelState(bool visible)
    {
        instance.videoPanelObject.SetActive(visible);

        if (!visible)
        {
            optionsPanelObject.SetActive(true);
            PlayBackSound();

            SaveGame();
        }
        else
        {
            optionsPanelObject.SetActive(false);

            rezButton.SetActive(!instance.isFullscreen);

            FindResolutionIndex();
            
            fullscreenText.text = instance.isFullscreen ? "Fullscreen" : "Windowed";

            Vector2 res = GetResolution();
            rezText.text = res.x + "x" + res.y;

            PlayButtonSound();
        }
    }

    public void SetDeleteGamePanelState(bool visible)
    {
        instance.deleteGamePanel.SetActive(visible);

        if (!visible)
        {
            PlayBackSound();
            optionsPanelObject.SetActive(true);
        }
        else
        {
            optionsPanelObject.SetActive(false);

            PlayButtonSound();
        }
    }

    /// <summary>
    /// Wipes the save and writes it, then refreshes every ProgressChecker in the scene: all
    /// progress first, then all locks, so each lock update runs after every checker has refreshed
    /// its progress.
    /// </summary>
    public void ClearGameData()
    {
        SetDeleteGamePanelState(false);
        instance.saveFile.Clear();
        SaveGame();

        //reset the progression
        ProgressChecker[] progressCheckers = GameObject.FindObjectsOfType<ProgressChecker>();

        //update the visuals too
        foreach(var checker in progressCheckers)
        {
            checker.UpdateProgress();
        }

        //update the locks
        foreach (var checker in progressCheckers)
        {
            checker.UpdateLock();
        }
    }

    /// <summary>
    /// Closing saves the sensitivity in slider units by multiplying it by 5.
    /// </summary>
    public void SetGameplayPanelState(bool visible)
    {
        instance.gameplayPanel.SetActive(visible);

        if (!visible)
        {
            PlayBackSound();
            optionsPanelObject.SetActive(true);
            //save the sensitivity
            instance.saveFile.cameraSensitivity = instance.sensitivity * 5.0f;
            SaveGame();
        }
        else
        {
            optionsPanelObject.SetActive(false);
            PlayButtonSound();
        }
    }

    public void DisableSoundPanel()
    {
        instance.soundPanelObject.SetActive(false);
    }

    public void DisableVideoPanel()
    {
        instance.videoPanelObject.SetActive(false);
    }

    public void SetCreditsPanelState(bool visible)
    {
        if(visible)
        {
            PlayButtonSound();
        }
        else
        {
            PlayBackSound();
        }

        instance.creditsPanelObject.SetActive(visible);
    }

    /// <summary>
    /// Static toggle based on whether the credits panel is active right now.
    /// </summary>
    public static void Credits()
    {
        bool newValue = !instance.creditsPanelObject.activeSelf;
        
        if(newValue)
        {
            PlayButtonSound();
        }
        else
        {
            PlayBackSound();
        }

        instance.creditsPanelObject.SetActive(newValue);
    }

    /// <summary>
    /// Runs on every scene load for the persistent instance. During an intro the skip button shows
    /// at once if this level's intro was seen before, otherwise after 5 seconds; a pending
    /// score-screen request is handed to the scene's StartMenu.
    /// </summary>
    void OnLevelWasLoaded (int level)
    {
        instance.AdjustOptionButtons();

        if(isPlayingIntro && GetIntroCompleted())
        {
            instance.skipButton.SetActive(true);
        }
        else if (isPlayingIntro)
        {
            instance.StartCoroutine(instance.DisplaySkipButton());
        }

        if(loadingScoreScreen)
        {
            loadingScoreScreen = false;

            StartMenu menu = FindObjectOfType<StartMenu>();
            menu.LoadScoreScreen();
        }

        
    }

    IEnumerator DisplaySkipButton()
    {
        yield return new WaitForSeconds(5.0f);
        instance.skipButton.SetActive(true);
    }

    //get a random waypoint for the poop to target
    public static Waypoint GetWayPoint()
    {
        // Uniform pick from the level's waypoints, since Random.Range's int upper bound is
        // exclusive.
        int index = UnityEngine.Random.Range(0, Level.wayPoints.Count);

        return Level.wayPoints[index];
    }

    public static Waypoint GetExitPoint(Vector3 worldPos)
    {
        int index = UnityEngine.Random.Range(0, Level.exitPoints.Count);

        return Level.exitPoints[index];
    }

    /// <summary>
    /// One input does two jobs: with no poop it fires the shooter, and once a poop exists it jumps.
    /// </summary>
    public static void Jump()
    {
        if(instance.poop != null)
        {
            instance.poop.Jump();
        }
        else
        {
            instance.poopShooter.Fire();
        }
    }

    public static void SetJumpText(string text)
    {
        instance.jumpText.text = text;
    }

    public static void UnJump()
    {
        if(instance.poop != null)
        {
            instance.poop.UnJump();
        }
    }

    /// <summary>
    /// With mobile controls in use, the explode button appears only after Chili was bought this
    /// run.
    /// </summary>
    void ResetChiliButton()
    {
        //only show this on mobile
        if(Application.isMobilePlatform || UseMobileControls)
        {
            if(Purchased("Chili"))
            {
                instance.explodeButton.SetActive(true);
            }
            else
            {
                instance.explodeButton.SetActive(false);
            }
        }
    }

    public static float KillZ
    {
        get
        {
            return instance.killZ;
        }
    }

    /// <summary>
    /// The poop in flight, set through Poop; null when there is none.
    /// </summary>
    Poop2 poop;
    public static Poop2 Poop
    {
        get
        {
            return instance.poop;
        }
        set
        {
            instance.poop = value;
        }
    }

    public static LevelControl Level
    {
        get
        {
            return instance.level;
        }
        set
        {
            instance.level = value;
        }        
    }

    //used to check if the achievement is completed when the player attempts it
    public static bool CompletedObjective(string objectiveKey, bool thisRun = false)
    {
        // thisRun checks completedAchievements; otherwise the save file is checked, which holds
        // every objective ever completed, and a missing save file gives false.
        if(thisRun)
        {
            return instance.completedAchievements.Contains(objectiveKey);
        }
        else
        {
            if (instance.saveFile != null)
            {
                return instance.saveFile.achievementList.Contains(objectiveKey);
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Builds a popup under the canvas with the achievement text plus "!", and slows time for 2
    /// seconds.
    /// </summary>
    void SpawnObjective(string objectiveKey, bool isSecret = false)
    {
        //create it as a child of the canvas
        GameObject goalObj = Instantiate(isSecret ? instance.secretPrefab : instance.goalPrefab);

        goalObj.transform.SetParent(instance.canvas.transform, false);

        Objective objective = goalObj.GetComponent<Objective>();

        objective.description.text = instance.achievementNameLookup[objectiveKey] + "!";

        SlowTime(2.0f);
    }

    /// <summary>
    /// Only objectives missing from the save file are queued, recorded and saved, so each
    /// achievement pops up once across all sessions; unknown keys are logged and ignored.
    /// </summary>
    public static void CompleteObjective(string objectiveKey, bool isSecret = false)
    {
        if(!CompletedObjective(objectiveKey, false))
        {
            if(instance.achievementNameLookup.ContainsKey(objectiveKey))
            {
                instance.achievementQueue.Enqueue(new AchievementPair(objectiveKey, isSecret));
                instance.completedAchievements.Add(objectiveKey);

                //also add to the save file so it can be written out
                if(!instance.saveFile.achievementList.Contains(objectiveKey))
                {
                    instance.saveFile.achievementList.Add(objectiveKey);
                }

                SaveGame();
            }
            else
            {
                Debug.Log("Key not found!: " + objectiveKey);
            }           
        }
    }

    public static void SaveGame()
    {
        Savefile.Save(instance.saveFile);
    }

    /// <summary>
    /// Explodes only once; the explode button is hidden after the first explosion.
    /// </summary>
    public static void Explode()
    {
        Poop2 poop = Poop;

        if (poop != null)
        {
            if(!poop.exploded)
            {
                poop.Explode();

                instance.explodeButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each hit adds value times the current multiplier, then raises the multiplier and refills the
    /// timer. With defaults 0.5 and 0.1, a first hit of 100 at ×1 gives scoreAccum 100, ×2 and 0.3
    /// s; a second hit of 100 gives 300, ×3 and max(0.25, 0.2) = 0.25 s.
    /// </summary>
    public static void AddScore(int value, Vector3 worldPos, string name = "", float panic = 0)
    {
        instance.panic += panic;

        // The panic trigger fires only while panic stays below 100.
        if(instance.panic < 100.0f)
        {
            instance.panicAnimator.SetTrigger("Panic");
        }

        instance.scoreAccum += value * instance.scoreMultiplier;

        instance.accumText.text = "+" + instance.scoreAccum.ToString("n0");

        instance.multiplierAnimator.Play("Score Hit");

        instance.scoreMultiplier++;

        instance.currentMultiplierTime = Mathf.Max(0.25f, instance.baseMultiplierRate - instance.decMultiplierRate * instance.scoreMultiplier);

        //create a floating 3d text
        GameObject obj = Instantiate(instance.floatingTextPrefab, worldPos, Quaternion.identity);

        // The text is parented to the canvas while its anchor keeps the world position it follows.
        obj.transform.SetParent(instance.canvas.transform);

        obj.GetComponent<FloatingText>().anchor.transform.position = worldPos;

        TextMeshProUGUI scoreText = obj.GetComponent<TextMeshProUGUI>();

        // A given name prefixes the number, and "n0" adds group separators, so 1500 shows as 1,500
        // in an English culture.
        scoreText.text = (name.Length > 0 ? name + " " : string.Empty) + value.ToString("n0");
    }

    public static int PoopShootForce
    {
        get
        {
            return instance.poopForce;
        }
        set
        {
            instance.poopForce = value;
        }
    }

    /// <summary>
    /// Moving average of 1/deltaTime over the last 10 frames: the first 10 frames fill the array,
    /// then values shift left and the newest goes into slot 9. deltaTime is scaled, so slowed time
    /// raises the figure, tenfold at a time scale of 0.1.
    /// </summary>
    void CalculateFPS()
    {
        //store the current FPS in the fps array
        if (fpsCount < 10)
        {
            averageFPS[fpsCount] = 1.0f / Time.deltaTime;
            fpsCount++;
        }
        else
        {
            for (int i = 0; i < fpsCount - 1; i++)
            {
                averageFPS[i] = averageFPS[i + 1];
            }
            //set the last value, everything else shifted by one
            averageFPS[9] = 1.0f / Time.deltaTime;
        }

        //average FPS
        float avgFPS = 0.0f;

        for (int i = 0; i < fpsCount; ++i)
        {
            avgFPS += averageFPS[i];
        }

        if (fpsCount > 0)
        {
            avgFPS /= fpsCount;
        }

        fpsText.text = string.Format("{0:0.00}", avgFPS);
    }

    void Update()
    {
        if(instance == this)
        {
            CalculateFPS();

            if(instance.integritySlider != null)
            {
                Poop2 pooper = Poop;
                
                if (pooper != null)
                {
                    // Burrito lifts the integrity maximum to 150.
                    if (Purchased("Burrito"))
                    {
                        instance.integritySlider.maxValue = 150.0f;
                    }

                    instance.integritySlider.value = pooper.health;

                    instance.integrityText.text = Mathf.Ceil(pooper.health).ToString();
                    
                }
                else
                {
                    instance.integritySlider.value = 0.0f;
                }
            }

            instance.integrityObject.gameObject.SetActive(instance.wasFired);

            // Eases the time scale down at 1/transitionDuration per second, or back up; with 0.2
            // and a 0.1 floor the slide from 1 takes 0.18 s of scaled time.
            if (instance.isSlowing)
            {
                instance.currentTimeSpeed -= Time.deltaTime / instance.transitionDuration;

                if (instance.slowTimer.IsReady)
                {
                    instance.isSlowing = false;
                }
            }
            else
            {
                instance.currentTimeSpeed += Time.deltaTime / instance.transitionDuration;

            }
            instance.currentTimeSpeed = Mathf.Clamp(instance.currentTimeSpeed, instance.slowedTimeSpeed, 1.0f);

            instance.SetTimeScale(instance.currentTimeSpeed);

            // A multiplier of 6 or more forces full panic.
            if (instance.scoreMultiplier >= 6)
            {
                instance.panic = 100.0f;
            }

            numPoopsText.text = numPoops.ToString();

            // The timer runs down 25% slower with Corn. When it reaches 0, any pending combo is
            // added to score, shown as a "+N" popup at the score anchor, and the multiplier
            // returns to 1.
            if (instance.currentMultiplierTime > 0)
            {
                instance.currentMultiplierTime -= Time.deltaTime * (instance.boughtCorn ? 0.75f : 1.0f);
                instance.multiplerImage.gameObject.SetActive(true);
            }
            else
            {
                if(instance.scoreAccum > 0)
                {
                    instance.scoreMultiplier = 1;
                    instance.score += instance.scoreAccum;
                    GameObject obj = Instantiate(instance.accumScorePrefab);

                    obj.transform.SetParent(instance.scoreAnchor.transform);

                    obj.GetComponent<RectTransform>().anchoredPosition = new Vector2(110.0f, 0.0f);

                    obj.GetComponent<TextMeshProUGUI>().text = "+" + instance.scoreAccum.ToString("n0");

                    instance.scoreAccum = 0;
                }
                instance.multiplerImage.gameObject.SetActive(false);
            }

            instance.multiplierText.text = "X" + scoreMultiplier.ToString();
            // Fill is the time left over the full duration for the current multiplier, by the same
            // formula as AddScore; 0.15 s left at ×2 (0.3 s) fills half.
            instance.multiplerImage.fillAmount = currentMultiplierTime / Mathf.Max(0.25f, baseMultiplierRate - decMultiplierRate * scoreMultiplier);

            //fade the music
            if (startedFadingMusic)
            {
                // Fades out to zero, switches to targetTrack and starts it, then fades up to 1 and
                // stops; at fadeSpeed 30 each half takes about 1/30 s of scaled time.
                if (fadeDirection)
                {
                    musicSource.volume += instance.fadeSpeed * Time.deltaTime;

                    if (musicSource.volume >= 1.0f)
                    {
                        musicSource.volume = 1.0f;

                        startedFadingMusic = false;
                    }
                }
                else
                {
                    musicSource.volume -= instance.fadeSpeed * Time.deltaTime;

                    if (musicSource.volume <= 0.0f)
                    {
                        instance.musicSource.volume = 0.0f;
                        instance.fadeDirection = true;
                        instance.musicSource.clip = instance.musicTracks[targetTrack];
                        instance.musicSource.Play();
                    }
                }
            }

            if(!Application.isMobilePlatform)
            {
                if(Input.GetKeyDown(KeyCode.Escape))
                {
                    FlipOptionsPanelState();
                }

                // Editor-only keys: L sets the poop's health to 100, P sets full panic and H
                // toggles the canvas.
                if(Application.isEditor)
                {
                    if(Input.GetKeyDown(KeyCode.L))
                    {
                        if(instance.poop != null)
                        {
                            instance.poop.health = 100;
                        }
                    }

                    if(Input.GetKeyDown(KeyCode.P))
                    {
                        instance.panic = 100.0f;
                    }

                    if(Input.GetKeyDown(KeyCode.H))
                    {
                        instance.canvas.gameObject.SetActive(!instance.canvas.isActiveAndEnabled);
                    }
                }
            }

            // Starts one coroutine to show queued achievements; the flag keeps Update from
            // starting another until the queue is empty.
            if(achievementQueue.Count > 0 && !playingAchievements)
            {
                playingAchievements = true;

                StartCoroutine("PlayAchievements");

            }
            
            //keep the poop panel in sync
            if(instance.numPoops <= 0)
            {
                // With no poops left, the finish button replaces the go button.
                goPoopButton.SetActive(false);
                finishButton.SetActive(true);
            }
            else
            {
                goPoopButton.SetActive(true);
                finishButton.SetActive(false);
            }

        }
    }

    /// <summary>
    /// Gives up the current shot: it marks loading, destroys the poop, frees the cursor and goes
    /// through Return to the upgrade scene.
    /// </summary>
    public static void Restart()
    {
        instance.isLoading = true;

        if (instance.poop != null)
        {
            Destroy(instance.poop.gameObject);
        }

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        Return();
    }

    /// <summary>
    /// Shows queued achievements one every 1.5 s of scaled time, so during slowed time the popups
    /// are spaced further apart in real time.
    /// </summary>
    IEnumerator PlayAchievements()
    {
        while(achievementQueue.Count > 0)
        {
            AchievementPair key = achievementQueue.Dequeue();

            SpawnObjective(key.keyName, key.isSecret);

            yield return new WaitForSeconds(1.5f);
        }

        playingAchievements = false;
    }

    /// <summary>
    /// LateUpdate runs after Update, so the score shown already includes a combo banked this frame.
    /// </summary>
    void LateUpdate()
    {
        scoreText.text = instance.score.ToString("n0");        
    }

    /// <summary>
    /// Takes the next pool slot round-robin, so with maxPoopSplats 3 the fourth splat moves the
    /// first. It picks one of four images in a 2×2 grid and sizes both the decal and its box
    /// collider.
    /// </summary>
    public static GameObject CreateDecal(Vector3 worldPos, Quaternion rotation, Vector3 size)
    {
        //reuse the next pooled splat
        Decal decal = instance.poopSplatList[instance.currentSplat];
        
        if(decal != null)
        {
            decal.gameObject.SetActive(true);
            decal.numXCells = 2;
            decal.numYCells = 2;
            decal.numImages = 4;

            decal.imageIndex = UnityEngine.Random.Range(0, 4);

            instance.currentSplat++;

            if (instance.currentSplat >= instance.maxPoopSplats)
            {
                instance.currentSplat = 0;
            }

            decal.transform.position = worldPos;
            decal.transform.rotation = rotation;
            decal.size = size;
            BoxCollider col = decal.GetComponent<BoxCollider>();

            if(col != null)
            {
                col.size = size;
            }

            decal.Create();

            return decal.gameObject;
        }
        else
        {
            Debug.Log("Decal was NULL");
        }

        return null;
    }

    /// <summary>
    /// A duration of 0 picks defaultSlowDuration; calling again while slowing restarts the timer
    /// with the new duration.
    /// </summary>
    public static void SlowTime(float duration = 0.0f)
    {
        instance.slowTimer.SetDuration(duration == 0.0f ? instance.defaultSlowDuration : duration);
        instance.slowTimer.Reset();
        instance.isSlowing = true;        
    }

    /// <summary>
    /// fixedDeltaTime scales with timeScale, so physics keeps stepping about 50 times per real
    /// second and slowed motion stays smooth.
    /// </summary>
    void SetTimeScale(float val)
    {
        Time.timeScale = val;
        Time.fixedDeltaTime = 0.02f * Time.timeScale;

    }

    /// <summary>
    /// Adds a Timer to parent with the given name and span and returns it to the caller.
    /// </summary>
    public static Timer CreateTimer(GameObject parent, float timeSpan, string timerName = "Timer")
    {
        Timer timer = parent.AddComponent<Timer>();
        timer.timerName = timerName;
        timer.timeSpan = timeSpan;

        return timer;
    }

    public static void DisableCamera(Camera cam)
    {
        cam.enabled = false;
        cam.GetComponent<AudioListener>().enabled = false;
    }

    public static Camera MainCamera
    {
        get
        {
            return instance.mainCamera;
        }
        set
        {
            // Disables the previous camera and its AudioListener before enabling the new ones,
            // leaving a single active camera and listener.
            if(instance.mainCamera != null)
            {
                //disable the old camera
                instance.mainCamera.enabled = false;

                //get its audio listener and turn it off too.
                AudioListener listener = instance.mainCamera.gameObject.GetComponent<AudioListener>();

                if(listener != null)
                {
                    listener.enabled = false;
                }
            }

            instance.mainCamera = value;

            instance.mainCamera.enabled = true;
            AudioListener mainListener = instance.mainCamera.gameObject.GetComponent<AudioListener>();

            if(mainListener != null)
            {
                mainListener.enabled = true;
            }
        }
    }

    public static void GoPoopSkip()
    {
        instance.GoPoop();
    }
    /// <summary>
    /// Starts a shot from the upgrade scene: it closes options, shows the return button and
    /// refreshes the Chili button. If a poop remains it locks the cursor, swaps HUDs, spends one
    /// poop and loads the play scene directly, without the fade.
    /// </summary>
    public void GoPoop()
    {
        SetMenuReturnButtonState(true);

        SetOptionsPanelState(false);

        PlayButtonSound();

        ResetChiliButton();

        if(!Application.isMobilePlatform)
        {
            optionsButton.SetActive(false);
        }        

        if (numPoops > 0)
        {
            //lock the cursor to the game
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            instance.foodPanel.SetActive(false);
            
            upgradeHUD.SetActive(false);

            playHUD.SetActive(true);
            instance.numPoops--;
            SceneManager.LoadScene(levels[currentLevel]);            
        }
    }

    /// <summary>
    /// The flag makes OnLevelWasLoaded open the score screen once the main menu has loaded.
    /// </summary>
    public void Finish()
    {
        PlayButtonSound();
        instance.loadingScoreScreen = true;
        instance.LoadMainMenu();
    }

    /// <summary>
    /// Skipping marks the intro as seen so later plays offer the skip button at once, then fades
    /// into the upgrade scene.
    /// </summary>
    public void Skip()
    {
        PlayButtonSound();
        instance.isPlayingIntro = false;
        instance.skipButton.SetActive(false);
        SetIntroComplete(instance.currentLevel);
        StartCoroutine("LoadUpgradeLevel", true);
    }

    /// <summary>
    /// currentLevel is set first because the coroutine reads it to choose the scene.
    /// </summary>
    public static void LoadUpgradeLevel(int index)
    {
        instance.currentLevel = index;

        instance.StartLoadUpgradeLevel(index);

    }

    public static void LoadLevel(int index)
    {
        instance.currentLevel = index;

        instance.StartLoadLevel(index);
    }

    void StartLoadUpgradeLevel(int index)
    {
        instance.isPlayingIntro = false;

        instance.skipButton.SetActive(false);
        StartCoroutine(this.LoadUpgradeLevel(true));

    }

    void StartLoadLevel(int index)
    {
        instance.skipButton.SetActive(false);
        StartCoroutine("LoadLevel", true);
    }

    /// <summary>
    /// Resets the per-run values for a new attempt and sets loadUpgrades so the next upgrade load
    /// pays objective cash; it loads no scene itself.
    /// </summary>
    public static void NewLevel(int targetLevelIndex)
    {
        instance.currentLevel = targetLevelIndex;
        instance.numPoops = instance.startingNumPoops;
        instance.boughtCorn = false;
        instance.Cash = 0;
        instance.score = 0;
        instance.scoreAccum = 0;
        instance.completedAchievements.Clear();
        instance.loadUpgrades = true;

    }

    /// <summary>
    /// Level index 0 gives "lvl1", matching the achievement key prefixes.
    /// </summary>
    static string GetLevelPrefix(int targetLevel)
    {
        return "lvl" + (targetLevel + 1).ToString();        
    }

    public void GUIReturn()
    {
        //the 2d canvas return button
        if(instance == this)
        {
            SetOptionsPanelState(false);

            Return();
        }
    }

    /// <summary>
    /// Ends a shot: it banks any combo, drops queued achievement popups, resets the power meter,
    /// HUD, splats and per-shot values, then reloads the upgrade scene for currentLevel; numPoops,
    /// cash and purchases carry over.
    /// </summary>
    public static void Return()
    {
        instance.optionsButton.SetActive(true);

        instance.SetMenuReturnButtonState(false);

        if (instance.scoreMultiplier > 1)
        {
            instance.scoreMultiplier = 1;
            instance.score += instance.scoreAccum;
            instance.scoreAccum = 0;
        }

        instance.achievementQueue.Clear();

        instance.returnButton.SetActive(false);

        instance.powerPanelAnimator.SetBool("FadeOut", false);
        instance.powerMeterAnimator.enabled = true;
        instance.powerMeterAnimator.playbackTime = 0;

        instance.playHUD.SetActive(false);

        instance.ResetPoopSplats();

        instance.poopShooter = null;
        instance.wasFired = false;
        instance.currentMultiplierTime = 0;
        instance.currentSplat = 0;

        instance.panic = 0.0f;

        LoadUpgradeLevel(instance.currentLevel);
    }

    public static void SetReturnButtonState(bool value)
    {
        instance.returnButton.SetActive(value);
    }

    public static bool CinematicMode
    {
        get
        {
            return instance.cinematicMode;
        }
        set
        {
            instance.cinematicMode = value;
        }
    }

    public static bool UseTrackingCamera
    {
        get
        {
            return instance.useTrackingCamera;
        }
    }

    /// <summary>
    /// Marks the shot as fired so the integrity display shows, fades the power panel and stops the
    /// meter animation; Return reverses all three.
    /// </summary>
    public static void PoopShot()
    {
        instance.wasFired = true;
        instance.powerPanelAnimator.SetBool("FadeOut", true);
        instance.powerMeterAnimator.enabled = false;
    }

    public static void SetHudState(bool state)
    {
        instance.playHUD.SetActive(state);
    }

    public static void SetUpgradeHudState(bool state)
    {
        instance.upgradeHUD.SetActive(state);
    }

    /// <summary>
    /// Queue entry that pairs an achievement key with whether it uses the secret popup prefab.
    /// </summary>
    public struct AchievementPair
    {
        public string keyName;
        public bool isSecret;

        public AchievementPair(string keyName, bool isSecret)
        {
            this.keyName = keyName;
            this.isSecret = isSecret;
        }
    }

}
