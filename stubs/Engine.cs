// A plain stand-in for the Unity engine's loop (not the engine): the host drives it frame by frame
// through Engine, with the keys pressed in that frame; time, input and coroutines as the game reads
// them.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static float time;
        static float fixedTime;

        // One frame of realDeltaTime real seconds: Start where due, the fixed steps that scaled
        // time calls for, Update, the coroutines that are due, LateUpdate.
        public static void Frame(float realDeltaTime = 0.02f, params KeyCode[] keysDown)
        {
            Input.down = new HashSet<KeyCode>(keysDown);
            Time.unscaledDeltaTime = realDeltaTime;
            foreach (MonoBehaviour behaviour in Live())
            {
                if (!behaviour.started && behaviour.isActiveAndEnabled)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
            }
            fixedTime += realDeltaTime * Time.timeScale;
            while (fixedTime >= Time.fixedDeltaTime)
            {
                Time.deltaTime = Time.fixedDeltaTime;
                fixedTime -= Time.deltaTime;
                Send("FixedUpdate");
                foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                {
                    body.Step(Time.deltaTime);
                }
            }
            Time.deltaTime = realDeltaTime * Time.timeScale;
            time += Time.deltaTime;
            Send("Update");
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                if (!coroutine.owner.isActiveAndEnabled || time >= coroutine.resumeAt && !coroutine.Step())
                {
                    coroutines.Remove(coroutine);
                }
            }
            Send("LateUpdate");
            Input.down.Clear();
        }

        // Destroys every object and puts time and input back, so that the next game starts fresh.
        public static void TearDown()
        {
            foreach (GameObject obj in GameObject.all.ToArray())
            {
                Object.Destroy(obj);
            }
            coroutines.Clear();
            time = fixedTime = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            Input.axes.Clear();
            Input.touches = new Touch[0];
        }

        internal static MonoBehaviour[] Live()
        {
            return GameObject.all.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }

        internal static void Send(string message, params object[] args)
        {
            foreach (MonoBehaviour behaviour in Live())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.Call(message, args);
                }
            }
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;

        internal bool Step()
        {
            if (!routine.MoveNext())
            {
                return false;
            }
            resumeAt = Engine.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0);
            return true;
        }
    }

    // Waits in scaled time.
    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float timeScale = 1;
        public static float fixedDeltaTime = 0.02f;
    }

    public enum KeyCode
    {
        Space,
        R,
        Escape,
        L,
        P,
        H
    }

    public struct Touch
    {
        public Vector2 deltaPosition;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // Set by the host: the axes' values and the touches on the screen.
        public static Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Touch[] touches = new Touch[0];

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        public static float GetAxis(string axisName)
        {
            return axes.TryGetValue(axisName, out float value) ? value : 0;
        }

        public static int touchCount
        {
            get { return touches.Length; }
        }

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }
}
