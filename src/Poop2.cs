/*
 * The launched poop: on waking it reads the Burrito purchase, it pushes its own Rigidbody for
 * forces and jumps, and Explode marks it exploded, then leaves a splat decal and a debris copy
 * where it is.
 */
using UnityEngine;

public class Poop2 : MonoBehaviour
{
    public CameraArm cameraArm;
    public Rigidbody mainBody;
    public float health = 100;
    public bool exploded;

    public float jumpSpeed = 5.0f;
    public Vector3 splatSize = new Vector3(2.0f, 0.5f, 2.0f);
    public GameObject debrisPrefab;

    void Awake()
    {
        // The Burrito raises integrity to 150, the bar's maximum in GameManager.Update.
        if (GameManager.Purchased("Burrito"))
        {
            health = 150;
        }
    }

    public void AddForce(Vector3 force, ForceMode mode)
    {
        mainBody.AddForce(force, mode);
    }

    public void Jump()
    {
        // VelocityChange adds jumpSpeed to the velocity whatever the mass, so a body at rest rises
        // at 5.
        mainBody.AddForce(Vector3.up * jumpSpeed, ForceMode.VelocityChange);
    }

    public void UnJump()
    {
        // Letting go early halves a rise still under way.
        Vector3 velocity = mainBody.velocity;
        if (velocity.y > 0)
        {
            mainBody.velocity = new Vector3(velocity.x, velocity.y * 0.5f, velocity.z);
        }
    }

    public void Explode()
    {
        exploded = true;
        GameManager.CreateDecal(transform.position, Quaternion.identity, splatSize);
        Instantiate(debrisPrefab, transform.position, transform.rotation);
    }
}
