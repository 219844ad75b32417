using TMPro;
using UnityEngine;

/// <summary>
/// The popup shown when an objective is completed.
/// </summary>
public class Objective : MonoBehaviour
{
    public TextMeshProUGUI description;
}
