using System.Linq;
using TMPro;
using UnityEngine;

public class ProgressChecker : MonoBehaviour
{
    // The key prefix of the level's objectives, such as "lvl1-".
    public string levelPrefix;
    // The objective that unlocks the level; empty when it is open from the start.
    public string unlockObjective = "";
    public TextMeshProUGUI progressText;
    public GameObject lockObject;

    void Start()
    {
        UpdateProgress();
        UpdateLock();
    }

    public void UpdateProgress()
    {
        string[] objectives = GameManager.GetAchievementListForLevel(levelPrefix);
        int done = objectives.Count(key => GameManager.CompletedObjective(key));
        progressText.text = done + "/" + objectives.Length;
    }

    public void UpdateLock()
    {
        lockObject.SetActive(unlockObjective.Length > 0 && !GameManager.CompletedObjective(unlockObjective));
    }
}
