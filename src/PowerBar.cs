/*
 * Passes an integer power setting to GameManager's shared shot force multiplier.
 */
using UnityEngine;

public class PowerBar : MonoBehaviour 
{
    public void SetPower(int value)
    {
        GameManager.PoopShootForce = value;
    }
}
