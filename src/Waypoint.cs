using UnityEngine;

/// <summary>
/// A marker in the level; its transform is the point.
/// </summary>
public class Waypoint : MonoBehaviour
{
}
