/*
 * Awards slip points and knocks down a person when this trigger touches a collider tagged Person
 * or Poop Detector.
 */
using UnityEngine;

public class PoopSplat : MonoBehaviour 
{
	void OnTriggerEnter(Collider collider)
	{
		if (collider.tag == "Person" || collider.tag == "Poop Detector")
		{
            Person2 person =  collider.GetComponentInParent<Person2>();
            // A person already in ragdoll still gets HitByPoop but earns no score.
            if (!person.isRagDoll)
            {
                GameManager.AddScore(100, collider.gameObject.transform.position, "Slip!", 10.0f);
            }

            collider.GetComponentInParent<Person2>().HitByPoop(true);
        }
	}
}
