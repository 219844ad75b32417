/*
 * Eat copies a food object onto the hand and parents it there.
 */
using UnityEngine;

public class Player : MonoBehaviour
{
    public Transform hand;

    public void Eat(GameObject food)
    {
        GameObject meal = Instantiate(food, hand.position, hand.rotation);
        meal.transform.parent = hand;
    }
}
