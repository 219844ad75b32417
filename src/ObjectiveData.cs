/*
 * Serializable record holding an objective's key, text, points and completion flag.
 */
using UnityEngine;
using System.Xml.Serialization;

[System.Serializable]
public class ObjectiveData
{
    public string keyName;
    public string text;
    public int points;
    public bool complete;
}
