/*
 * On waking, hands itself, with its waypoint and exit lists, to GameManager.Level.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelControl : MonoBehaviour
{
    public List<Waypoint> wayPoints;
    public List<Waypoint> exitPoints;

    void Awake()
    {
        GameManager.Level = this;
    }
}
