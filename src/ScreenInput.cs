using UnityEngine;

/// <summary>
/// Input axes that also work on touch screens: with mobile controls the look axes follow the
/// drag of the first touch.
/// </summary>
public static class ScreenInput
{
    // Scales a touch drag in pixels the way the mouse axes scale mouse movement.
    const float touchScale = 0.1f;

    public static float GetAxis(string axisName)
    {
        if ((Application.isMobilePlatform || GameManager.UseMobileControls) && (axisName == "Mouse X" || axisName == "Mouse Y"))
        {
            if (Input.touchCount == 0)
            {
                return 0;
            }

            Vector2 drag = Input.GetTouch(0).deltaPosition;
            return (axisName == "Mouse X" ? drag.x : drag.y) * touchScale;
        }

        return Input.GetAxis(axisName);
    }
}
