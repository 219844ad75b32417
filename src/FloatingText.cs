using UnityEngine;

/// <summary>
/// A score text that floats over the point in the level where it was earned.
/// </summary>
public class FloatingText : MonoBehaviour
{
    public GameObject anchor;
}
