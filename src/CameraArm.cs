/*
 * Keeps a camera rig following a target each physics step: the rig eases toward the target plus an
 * offset, a backward sphere cast shortens the arm so the camera stops in front of obstacles, and
 * the rig is then rotated. Rotation comes from mouse or screen input, with pitch clamped, unless
 * GameManager's tracking flag is set. In that case yaw turns toward the stick direction and pitch
 * follows the vertical velocity of trackBody's mainBody. Start must run before SetFastTrackRate so
 * the default speed is stored.
 */
using UnityEngine;

public class CameraArm : MonoBehaviour
{
    public float pitch;
    public float yaw;
    public Transform target;
    public Poop2 trackBody;
    public Vector3 targetOffset;

    public LayerMask collisionMask;
    public Camera viewCamera;

    Vector3 velocity;

    public float moveSpeed = 3;

    public float maxPitch = 85;

    private float mouseSensitivity = 4f;

    public float trackRate = 30;
    public float minSpeed = 1;
    public float maxTrackPitch = 30;
    public float groundPitchOffset = 10;
    public float yawRate = 10;
    public float pitchRate = 10;
    public float velocityDampen = 10;

    public float collisionOffset = 0.2f;
    public float armLength = 10;
    public float cameraRadius = 0.1f;

    void Start()
    {
        // Unparenting stops the rig from inheriting the parent's motion, so it follows only
        // through the Lerp below.
        transform.parent = null;
        GameManager.MainCamera = viewCamera;
        defaultMoveSpeed = moveSpeed;
    }

    float defaultMoveSpeed;

    public void SetFastTrackRate(bool state)
    {
        if (state)
        {
            // A value this large makes the Lerp factor exceed 1, so the rig snaps to the target.
            moveSpeed = 1000;
        }
        else
        {
            moveSpeed = defaultMoveSpeed;
        }
    }

    void FixedUpdate()
    {
        mouseSensitivity = GameManager.GetSensitivity();

        if (target != null)
        {
            // The factor is a fraction of the remaining gap per step; for example, 3 × 0.02 moves
            // the rig 6% of the way.
            transform.position = Vector3.Lerp(transform.position, target.position + targetOffset, moveSpeed * Time.deltaTime);

        }

        float zoom = 0;
        RaycastHit hit;
        // The hit distance along the camera's backward ray becomes the arm length; with no hit,
        // the full arm is used.
        if (Physics.SphereCast(transform.position, cameraRadius, -viewCamera.transform.forward, out hit, armLength, collisionMask))
        {
            zoom = hit.distance;
        }
        else
        {
            zoom = armLength;
        }
        viewCamera.transform.localPosition = new Vector3(0, 0, -zoom);

        if (GameManager.UseTrackingCamera)
        {
            Vector3 stickMove = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            if (trackBody != null && stickMove.magnitude > minSpeed)
            {
                Vector3 desiredDirection = GameManager.MainCamera.transform.TransformDirection(stickMove);
                desiredDirection.y = 0;

                velocity = Vector3.Lerp(velocity, desiredDirection, velocityDampen * Time.deltaTime);

                if (velocity.sqrMagnitude > 0)
                {

                    Vector3 direction = velocity.normalized;
                    // This turns the x-z direction into a Unity yaw where 0 faces +z: for example,
                    // (0,0,1) gives -90+90 = 0, and (1,0,0) gives 90.
                    float desiredAngle = -Mathf.Atan2(direction.z, direction.x) * 180 / Mathf.PI + 90;
                    yaw = Mathf.MoveTowardsAngle(yaw, desiredAngle, Time.deltaTime * yawRate);
                }

            }


            if (trackBody != null)
            {
                // For example, a vertical velocity of -3 clamps to 1, giving pitch 55; +3 gives
                // -35; 0 gives 10.
                float desiredPitch = Mathf.Clamp(trackBody.mainBody.velocity.y / 3 * -1, -1, 1) * 45 + 10;

                pitch = Mathf.MoveTowards(pitch, desiredPitch, Time.deltaTime * pitchRate);
            }



            transform.rotation = Quaternion.Euler(new Vector3(pitch, yaw, 0));


        }
        else
        {
            pitch -= ScreenInput.GetAxis("Mouse Y") * mouseSensitivity;
            yaw += ScreenInput.GetAxis("Mouse X") * mouseSensitivity;

            pitch = Mathf.Clamp(pitch, -maxPitch, maxPitch);

            transform.rotation = Quaternion.Euler(new Vector3(pitch, yaw, 0));

        }

    }

}
