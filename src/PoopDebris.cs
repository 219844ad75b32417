using UnityEngine;

/// <summary>
/// Marks what an exploded poop leaves behind, so GameManager can clear it.
/// </summary>
public class PoopDebris : MonoBehaviour
{
}
