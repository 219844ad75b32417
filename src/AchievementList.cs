using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every objective of the game, with its key and text.
/// </summary>
public class AchievementList : ScriptableObject
{
    public List<ObjectiveData> achievements;
}
