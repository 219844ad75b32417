using UnityEngine;

public class Timer : MonoBehaviour
{
    public string timerName;
    public float timeSpan;

    float elapsed;

    void Update()
    {
        // Real time, so a timer runs its span however slow time runs.
        elapsed += Time.unscaledDeltaTime;
    }

    public void SetDuration(float duration)
    {
        timeSpan = duration;
    }

    public void Reset()
    {
        elapsed = 0;
    }

    public bool IsReady
    {
        get
        {
            return elapsed >= timeSpan;
        }
    }
}
