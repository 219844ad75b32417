/*
 * Makes a rigidbody follow another transform's position and rotation each physics step.
 */
using UnityEngine;

public class PoopdropSeats : MonoBehaviour 
{
	public Transform trackedObject;
	public Rigidbody rigidobdyRef;

	void FixedUpdate () 
	{
		rigidobdyRef.MovePosition(trackedObject.position);
		rigidobdyRef.MoveRotation(trackedObject.rotation);
	}
}
