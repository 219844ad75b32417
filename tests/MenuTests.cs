/*
 * Drives the menu and utility side of GameManager. Each test starts a game with Start or NewRun
 * and changes state through GameManager calls or simulated keys. It then moves time on with
 * GameHost.Frames, Seconds or Until and checks the UI objects, the audio mixer, screen and cursor
 * state, and the savefile. Savefile.Load is read back after actions to tell what only changed in
 * memory apart from what was written to disk.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void EscapeOpensAndClosesTheOptionsFreeingAndRelockingTheCursor()
    {
        // Fire puts a poop in flight first, so Escape is tested during play, where the cursor
        // starts locked and hidden.
        GameManager game = NewRun();
        Fire(game);

        GameHost.Frames(1, KeyCode.Escape);
        Assert.True(game.optionsPanelObject.activeSelf);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        GameHost.Frames(1, KeyCode.Escape);
        Assert.False(game.optionsPanelObject.activeSelf);
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void TheSoundAndGameplayPanelsSetTheMixerAndSensitivityAndSaveThemOnClose()
    {
        GameManager game = Start();

        game.SetSoundPanelState(true);
        game.SetMasterLvl(0.5f);
        game.SetSfxLvl(0);
        Assert.Equal("Master: 50", game.masterVolText.text);
        Assert.Equal("Sfx: 0", game.sfxVolText.text);
        // Level 0.5 is expected as about -12.04 dB, which is 20·log10(0.25). Level 0 is expected
        // as -120 dB, a finite floor where the logarithm of zero would give minus infinity.
        game.audioMixer.GetFloat("masterVol", out float master);
        game.audioMixer.GetFloat("sfxVol", out float sfx);
        Assert.Equal(-12.04f, master, 0.01f);
        Assert.Equal(-120, sfx, 0.01f);
        // Until the sound panel closes, the file still holds the default master volume of 1, so
        // moving the slider alone writes nothing to disk.
        Assert.Equal(1, Savefile.Load().masterVolume);
        game.SetSoundPanelState(false);
        Assert.Equal(0.5f, Savefile.Load().masterVolume);
        Assert.Equal(0, Savefile.Load().sfxVolume);
        // Closing a sub-panel returns to the options panel rather than closing the menu.
        Assert.True(game.optionsPanelObject.activeSelf);

        game.SetGameplayPanelState(true);
        game.SetSensitivity(15);
        // A stored sensitivity of 15 reads back as 3, and 20 reads as 4 at start-up, so the getter
        // gives the stored value divided by five.
        Assert.Equal(3, GameManager.GetSensitivity());
        game.SetGameplayPanelState(false);
        Assert.Equal(15, Savefile.Load().cameraSensitivity);
    }

    [Fact]
    public void TheVideoPanelCyclesResolutionsFlipsFullscreenAndApplies()
    {
        GameManager game = Start();

        game.SetVideoPanelState(true);
        // The panel opens on the current window state, 1280x720 and windowed.
        Assert.Equal("1280x720", game.rezText.text);
        Assert.Equal("Windowed", game.fullscreenText.text);
        game.IncreaseResolution();
        Assert.Equal("1600x900", game.rezText.text);
        Assert.True(game.graphicsApplyButton.activeSelf);
        // Three steps return to 1280x720, so the cycle holds three sizes and wraps after the last.
        game.IncreaseResolution();
        game.IncreaseResolution();
        Assert.Equal("1280x720", game.rezText.text);

        game.IncreaseResolution();
        game.ApplyVideoChanges();
        Assert.Equal(1600, Screen.width);
        // Applying writes the new size both to Screen and to the PlayerPrefs keys Unity keeps for
        // the screen manager.
        Assert.Equal(900, PlayerPrefs.GetInt("Screenmanager Resolution Height"));
        // ShowGraphicsChanges compares the pending choice with what is applied; right after
        // applying nothing differs, so the button hides.
        game.ShowGraphicsChanges();
        Assert.False(game.graphicsApplyButton.activeSelf);

        game.FlipFullscreen();
        Assert.Equal("Fullscreen", game.fullscreenText.text);
        // In fullscreen the resolution button hides, and applying gives 1920 wide rather than the
        // cycled 1600.
        Assert.False(game.rezButton.activeSelf);
        // The button is hidden by hand first, so the next assert proves that ShowGraphicsChanges
        // itself shows it for the pending fullscreen change.
        game.graphicsApplyButton.SetActive(false);
        game.ShowGraphicsChanges();
        Assert.True(game.graphicsApplyButton.activeSelf);
        game.ApplyVideoChanges();
        Assert.True(Screen.fullScreen);
        Assert.Equal(1920, Screen.width);
        Assert.Equal(1, PlayerPrefs.GetInt("Screenmanager Is Fullscreen mode"));
    }

    [Fact]
    public void DeletingTheSaveClearsProgressKeepsSettingsAndRefreshesTheMenu()
    {
        Save(s =>
        {
            s.achievementList.AddRange(new[] { "lvl1-familydinner", "lvl1-score" });
            s.level01HighScore = 100;
            s.masterVolume = 0.5f;
        });
        GameManager game = Start();
        // The progress checkers are collected before the delete, so the same objects can be
        // checked for a refresh afterwards.
        ProgressChecker[] checkers = FindAll<ProgressChecker>();

        game.SetDeleteGamePanelState(true);
        game.ClearGameData();

        Savefile saved = Savefile.Load();
        Assert.Empty(saved.achievementList);
        Assert.Equal(0, saved.level01HighScore);
        // Settings such as master volume survive the delete; only the progress fields are reset.
        Assert.Equal(0.5f, saved.masterVolume);
        Assert.False(game.deleteGamePanel.activeSelf);
        // With the goals gone, the first level reads 0 of its 6 goals and the second level button
        // shows its lock again.
        Assert.Equal("0/6", checkers[0].progressText.text);
        Assert.True(checkers[1].lockObject.activeSelf);
    }

    [Fact]
    public void CreditsToggleAndQuitEndsTheGame()
    {
        GameManager game = Start();

        // The static Credits call toggles the panel, while SetCreditsPanelState sets it directly.
        GameManager.Credits();
        Assert.True(game.creditsPanelObject.activeSelf);
        GameManager.Credits();
        Assert.False(game.creditsPanelObject.activeSelf);
        game.SetCreditsPanelState(true);
        Assert.True(game.creditsPanelObject.activeSelf);

        game.Quit();
        // Quit goes through the host, which records the request instead of ending the process.
        Assert.True(GameHost.QuitRequested);
    }

    [Fact]
    public void MusicFadesIntoTheNextTrackOrPlaysItAfterADelay()
    {
        GameManager game = Start();
        // Five frames let the first track start at full volume.
        GameHost.Frames(5);
        Assert.Same(game.musicTracks[0], game.musicSource.clip);
        Assert.Equal(1, game.musicSource.volume);

        GameManager.FadeMusic(1);
        GameHost.Frames(1);
        // One frame into the fade, the volume lies between its ends and the old clip still plays,
        // so the fade lowers volume before it swaps the clip.
        Assert.InRange(game.musicSource.volume, 0.1f, 0.9f);
        Assert.Same(game.musicTracks[0], game.musicSource.clip);
        GameHost.Frames(5);
        Assert.Same(game.musicTracks[1], game.musicSource.clip);
        Assert.Equal(1, game.musicSource.volume);

        // The second argument is a delay in seconds: nothing plays at 0.9 s, and the new clip
        // plays at full volume by 1.1 s.
        GameManager.PlayMusic(2, 1);
        Assert.False(game.musicSource.isPlaying);
        GameHost.Seconds(0.9f);
        Assert.False(game.musicSource.isPlaying);
        GameHost.Seconds(0.2f);
        Assert.True(game.musicSource.isPlaying);
        Assert.Same(game.musicTracks[2], game.musicSource.clip);
        Assert.Equal(1, game.musicSource.volume);
    }

    [Fact]
    public void TheStartMenuShowsLevelButtonsInTurnAndEachLevelsProgress()
    {
        SaveGoals("lvl1-familydinner", "lvl1-score");
        Start();
        ProgressChecker[] checkers = FindAll<ProgressChecker>();
        // Two saved lvl1 goals show as 2/6 on the first checker, and only the third level shows
        // its lock.
        Assert.Equal(new[] { "2/6", "0/6", "0/6" }, checkers.Select(c => c.progressText.text));
        Assert.Equal(new[] { false, false, true }, checkers.Select(c => c.lockObject.activeSelf));

        TestMenu menu = Find<TestMenu>();
        Animator playMenu = menu.GetComponent<Animator>();
        Animator[] buttons = menu.levels.ToArray();
        menu.SetState(1);
        // GameHost.Until returns the time elapsed. The first button activates about one second
        // after SetState(1), and the third about 0.4 s after that. The second is still off at the
        // moment the first turns on.
        Assert.InRange(GameHost.Until(() => buttons[0].GetBool("Activate")), 0.98f, 1.02f);
        Assert.False(buttons[1].GetBool("Activate"));
        Assert.InRange(GameHost.Until(() => buttons[2].GetBool("Activate")), 0.38f, 0.46f);

        menu.SetState(0);
        // Going back to state 0 switches the buttons off in reverse order: the third after one
        // frame, the first only after a further second.
        GameHost.Frames(1);
        Assert.False(buttons[2].GetBool("Activate"));
        Assert.True(buttons[1].GetBool("Activate"));
        GameHost.Seconds(1);
        Assert.False(buttons[0].GetBool("Activate"));
        Assert.False(playMenu.GetBool("ShowPlayMenu"));
        // The play menu returns only once the last button reports the Invisible state, so
        // ShowPlayMenu stays false until nextState is set and 0.3 s pass.
        buttons[2].nextState = "Invisible";
        GameHost.Seconds(0.3f);
        Assert.True(playMenu.GetBool("ShowPlayMenu"));

        menu.SetState(1);
        GameHost.Seconds(1.5f);
        // GetID marks the second button as chosen, so state 2 leaves only it active and sets the
        // play menu's State parameter to 2.
        menu.GetID(buttons[1]);
        menu.SetState(2);
        GameHost.Seconds(1);
        Assert.Equal(2, playMenu.GetInteger("State"));
        Assert.Equal(new[] { false, true, false }, buttons.Select(b => b.GetBool("Activate")));
    }

    [Fact]
    public void LevelHelpersServeTheRegisteredLevelItsSeatsCamerasAndTimers()
    {
        GameManager game = NewRun();
        // GoPoop loads the level scene, and the frame lets its LevelControl, seats and shooter
        // start before they are looked up.
        game.GoPoop();
        GameHost.Frames(1);

        LevelControl level = Find<LevelControl>();
        Assert.Contains(GameManager.GetWayPoint(), level.wayPoints);
        Assert.Contains(GameManager.GetExitPoint(Vector3.zero), level.exitPoints);

        PoopdropSeats seats = Find<PoopdropSeats>();
        seats.trackedObject.position = new Vector3(1, 2, 3);
        GameHost.Frames(1);
        // The seats copy the tracked object's position each frame, so the move shows only after a
        // frame.
        Assert.Equal(new Vector3(1, 2, 3), seats.transform.position);

        Camera shooterCamera = Find<PoopShooter2>().viewCamera;
        Assert.Same(shooterCamera, GameManager.MainCamera);
        GameObject other = new GameObject("Other camera");
        Camera camera = other.AddComponent<Camera>();
        AudioListener listener = other.AddComponent<AudioListener>();
        listener.enabled = false;
        // Setting MainCamera enables the new camera's listener and disables the previous camera
        // and its listener, leaving one active AudioListener.
        GameManager.MainCamera = camera;
        Assert.True(listener.enabled);
        Assert.False(shooterCamera.enabled);
        Assert.False(shooterCamera.GetComponent<AudioListener>().enabled);
        // DisableCamera turns off both the camera and its listener.
        GameManager.DisableCamera(camera);
        Assert.False(camera.enabled);
        Assert.False(listener.enabled);

        // A timer of 0.5 s hangs on the given object and becomes ready between 0.4 and 0.6 s.
        Timer timer = GameManager.CreateTimer(other, 0.5f);
        GameHost.Seconds(0.4f);
        Assert.False(timer.IsReady);
        GameHost.Seconds(0.2f);
        Assert.True(timer.IsReady);
    }

    [Fact]
    public void ScreamsMatchThePersonTypeAndTheFpsTextAveragesTheLastTenFrames()
    {
        GameManager game = Start();
        AudioClip[][] screams = { game.maleScreams, game.femaleScreams, game.buffMaleScreams, game.buffFemaleScreams, game.kidScreams, game.nerdScreams };
        for (int i = 0; i < screams.Length; i++)
        {
            // The cast relies on PersonType values 0 to 5 following the array order above: male,
            // female, buff male, buff female, kid, nerd.
            Assert.Contains(GameManager.GetScream((PersonType)i), screams[i]);
        }

        GameHost.Frames(10);
        // Ten default frames of 0.02 s give 50 fps each.
        Assert.Equal("50.00", game.fpsText.text);
        for (int i = 0; i < 5; i++)
        {
            Engine.Frame(0.04f);
        }
        // After five 0.04 s frames, the last ten frames are five at 50 fps and five at 25 fps.
        // Their mean is (250 + 125) / 10 = 37.5, whereas averaging the frame times would give
        // 33.33.
        Assert.Equal("37.50", game.fpsText.text);
    }
}
