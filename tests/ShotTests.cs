/*
 * Covers a shot from firing to its end. Input read by the shooter launches one Poop2 and hands the
 * view to its CameraArm; Space then jumps instead of firing, and R restarts to the upgrade scene.
 * The arm's camera is checked for mouse and touch turning, wall collision and tracking. The poop
 * is checked for jump, unjump, its integrity display and a single explosion.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ShotTests : GameTest
{
    [Fact]
    public void SpaceFiresOnePoopAlongTheShootersForwardAndRRestartsOnce()
    {
        GameManager game = NewRun();
        game.GoPoop();
        GameHost.Frames(1);
        PoopShooter2 shooter = Find<PoopShooter2>();
        shooter.transform.rotation = Quaternion.Euler(new Vector3(0, 90, 0));
        // Rotating the shooter 90° about y points its forward along +X.
        Find<PowerBar>().SetPower(5);
        GameHost.Frames(1, KeyCode.Space);

        Poop2 poop = Find<Poop2>();
        // force 10 x power 5 x 0.1 along the shooter's forward, now +X.
        Assert.Equal(5, poop.mainBody.velocity.x, 3);
        Assert.Equal(0, poop.mainBody.velocity.z, 3);
        // Firing moves MainCamera to the poop's arm, disables the shooter's camera and listener,
        // fades the power panel and relabels the action as Jump.
        Assert.Same(poop.cameraArm.viewCamera, GameManager.MainCamera);
        Assert.False(shooter.viewCamera.enabled);
        Assert.False(shooter.viewCamera.GetComponent<AudioListener>().enabled);
        Assert.True(game.powerPanelAnimator.GetBool("FadeOut"));
        Assert.False(game.powerMeterAnimator.enabled);
        Assert.Equal("Jump", game.jumpText.text);
        GameHost.Frames(1, KeyCode.Space);
        // A second Space jumps rather than fires, so there is still one poop.
        Assert.Single(FindAll<Poop2>());

        // Counting sceneLoaded events shows that pressing R twice loads only one scene.
        int loads = 0;
        System.Action<Scene, LoadSceneMode> count = (scene, mode) => loads++;
        SceneManager.sceneLoaded += count;
        GameHost.Frames(1, KeyCode.R);
        GameHost.Frames(1, KeyCode.R);
        GameHost.Seconds(2);
        SceneManager.sceneLoaded -= count;
        Assert.Equal("Upgrade1", GameHost.Scene);
        Assert.Equal(1, loads);
    }

    [Fact]
    public void JumpFiresBeforeAPoopExistsButNothingFiresInTheIntroOrWhenTheShooterCannotShoot()
    {
        GameManager game = Start();
        GameManager.NewLevel(0);
        game.PlayIntro();
        GameHost.Until(() => GameHost.Scene == "Level1");
        // During the intro, Space fires nothing.
        GameHost.Frames(1, KeyCode.Space);
        Assert.Null(Find<Poop2>());

        game.Skip();
        GameHost.Until(() => GameHost.Scene == "Upgrade1");
        game.GoPoop();
        GameHost.Frames(1);
        Find<PoopShooter2>().canShoot = false;
        GameHost.Frames(1, KeyCode.Space);
        Assert.Null(Find<Poop2>());

        Find<PoopShooter2>().canShoot = true;
        // GameManager.Jump fires a poop when none exists yet, as long as the shooter can shoot.
        GameManager.Jump();
        Assert.NotNull(Find<Poop2>());
    }

    [Fact]
    public void TheMouseAndTouchTurnTheArmBySensitivityWithPitchClamped()
    {
        GameManager game = NewRun();
        CameraArm arm = Fire(game).cameraArm;
        GameHost.Frames(1);
        float yaw = arm.yaw;

        Input.axes["Mouse X"] = 1;
        Input.axes["Mouse Y"] = -100;
        GameHost.Frames(1);
        // With the default sensitivity of 2, a mouse axis of 1 adds 2° of yaw, and a pitch input
        // of -100 is clamped at 85.
        Assert.Equal(yaw + 2, arm.yaw, 3);
        Assert.Equal(85, arm.pitch);

        // With mobile controls the drag of the first touch turns it instead.
        game.useMobileControls = true;
        Input.touches = new[] { new Touch { deltaPosition = new Vector2(-10, 0) } };
        GameHost.Frames(1);
        // The drag of -10 undoes the 2°, so one touch pixel turns a tenth as far as one mouse
        // unit, and the mouse axis, still at 1, no longer counts.
        Assert.Equal(yaw, arm.yaw, 3);
    }

    [Fact]
    public void AWallBetweenArmAndCameraPullsTheCameraIn()
    {
        GameManager game = NewRun();
        CameraArm arm = Fire(game).cameraArm;
        GameHost.Frames(1);
        // With moveSpeed 0 the arm stays put, and pitch 0 keeps the camera straight behind at its
        // full distance of 10.
        arm.moveSpeed = 0;
        arm.pitch = 0;
        GameHost.Frames(1);
        Assert.Equal(-10, arm.viewCamera.transform.localPosition.z, 3);

        GameObject wall = new GameObject("Wall");
        wall.layer = GameHost.WallLayer;
        wall.AddComponent<BoxCollider>();
        // A default BoxCollider is one unit wide, so the wall's near face is 4.5 away, and the
        // expected -4.4 leaves 0.1 for the camera's radius.
        wall.transform.position = arm.transform.position - new Vector3(0, 0, 5);
        GameHost.Frames(1);
        // 5 to the wall's centre, less its half size and the camera's radius.
        Assert.Equal(-4.4f, arm.viewCamera.transform.localPosition.z, 3);
    }

    [Fact]
    public void TheTrackingCameraFollowsTheStickAndTheFallAndCanSnapToItsTarget()
    {
        GameManager game = NewRun();
        game.useTrackingCamera = true;
        Poop2 poop = Fire(game);
        CameraArm arm = poop.cameraArm;
        Input.axes["Horizontal"] = 1;
        Input.axes["Vertical"] = 1;
        GameHost.Seconds(1);
        // Steering with both axes turns the arm's yaw past 5° within a second.
        Assert.True(arm.yaw > 5);
        // Falling pitches the view down from 20, at no more than pitchRate degrees a second.
        Assert.InRange(arm.pitch, 25, 30);

        poop.mainBody.useGravity = false;
        poop.mainBody.velocity = Vector3.zero;
        // The fast track rate snaps the arm onto the poop within a frame; gravity and velocity are
        // zeroed first so the poop holds still meanwhile.
        arm.SetFastTrackRate(true);
        GameHost.Frames(1);
        Assert.Equal(0, (arm.transform.position - poop.transform.position).magnitude, 3);
        arm.SetFastTrackRate(false);
        // Turning the fast rate off restores the move speed of 3.
        Assert.Equal(3, arm.moveSpeed);

        // With no track body the arm keeps its pitch and still turns.
        arm.trackBody = null;
        arm.pitch = 15;
        arm.yaw = 40;
        GameHost.Frames(1);
        Assert.Equal(Quaternion.Euler(new Vector3(15, 40, 0)), arm.transform.rotation);
    }

    [Fact]
    public void ThePoopJumpsUnjumpsExplodesOnceAndShowsItsIntegrity()
    {
        GameManager game = NewRun();
        Poop2 poop = Fire(game);
        poop.mainBody.velocity = Vector3.zero;

        GameManager.Jump();
        // Jump sets the upward speed to 5, and UnJump halves it only while it is upward, leaving a
        // fall of -1 untouched.
        Assert.Equal(5, poop.mainBody.velocity.y);
        GameManager.UnJump();
        Assert.Equal(2.5f, poop.mainBody.velocity.y);
        poop.mainBody.velocity = new Vector3(0, -1, 0);
        GameManager.UnJump();
        Assert.Equal(-1, poop.mainBody.velocity.y);

        poop.health = 42.4f;
        GameHost.Frames(1);
        // The integrity text rounds up, 42.4 to 43, while the slider keeps the exact value.
        Assert.Equal("43", game.integrityText.text);
        Assert.Equal(42.4f, game.integritySlider.value);

        game.explodeButton.SetActive(true);
        GameManager.Explode();
        // The second Explode does nothing: there is one decal at the poop and one debris object,
        // and the button hides.
        GameManager.Explode();
        Assert.True(poop.exploded);
        Assert.False(game.explodeButton.activeSelf);
        Assert.Equal(poop.transform.position, Assert.Single(FindAll<Decal>()).transform.position);
        Assert.Single(FindAll<PoopDebris>());
    }
}
