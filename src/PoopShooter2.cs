/*
 * Launches one poop prefab from this object's position and facing, then points GameManager's
 * camera, poop and shooter references at the new objects. All input and setup are skipped while
 * the intro plays.
 */
using UnityEngine;

public class PoopShooter2 : MonoBehaviour 
{
	public GameObject poopPrefab;
	public float transitionSpeed = 0.25f;
	public float force = 10.0f;
    public bool wasFired = false;
    public Camera viewCamera;
    public Animator poopMeterAnimator;
    public bool canShoot;
    public float startingAngle = 20.0f;
    public float cameraYaw = 0;

    /// <summary>
    /// Set only in Start when no intro is playing and cleared on the first R press, so one instance
    /// calls Restart at most once.
    /// </summary>
    bool canRestart;

	void Start () 
	{
        if (!GameManager.IsPlayingIntro)
        {
            GameManager.MainCamera = viewCamera;
            GameManager.Shooter = this;
            canRestart = true;
            GameManager.SetJumpText("Fire");
        }
    }
	
	void Update () 
	{
        if (!GameManager.IsPlayingIntro)
        {
            if (Input.GetKeyDown(KeyCode.Space))
            {
                Fire();
            }

            if (!Application.isMobilePlatform && Input.GetKeyDown(KeyCode.R) && canRestart)
            {
                canRestart = false;
                GameManager.Restart();
            }
        }
	}

	public void Fire()
	{
        // wasFired turns true after a launch, so each shooter fires only once.
        if (!wasFired && canShoot)
        {
            GameManager.SetJumpText("Jump");
            Poop2 poop = Instantiate(
                poopPrefab,
                transform.position,
                transform.rotation
            ).GetComponent<Poop2>();

            GameManager.Poop = poop;
            // The camera switches to the poop's arm before PoopShot is called.
            GameManager.MainCamera = poop.cameraArm.viewCamera;
            GameManager.PoopShot();

            // VelocityChange ignores mass; for example, force 10 with PoopShootForce 50 gives 10 ×
            // 50 × 0.1 = 50 units per second along forward.
            poop.AddForce(transform.forward * force * GameManager.PoopShootForce * 0.1f, ForceMode.VelocityChange);
            poop.GetComponentInChildren<CameraArm>().pitch = startingAngle;
            poop.GetComponentInChildren<CameraArm>().yaw = cameraYaw;
            wasFired = true;
        }
	}
}
