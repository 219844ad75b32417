// A plain stand-in for the Unity engine's scene loading (not the engine): a load destroys what is
// not kept, lets the host build the scene's objects (sceneLoaded), then tells the live behaviours.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode
    {
        Single
    }

    public static class SceneManager
    {
        static Scene active;

        // The host keeps no build list: a scene's index is the order in which it was first loaded.
        static List<string> buildOrder = new List<string>();

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene()
        {
            return active;
        }

        public static void LoadScene(string sceneName)
        {
            foreach (GameObject obj in GameObject.all.Where(o => o.transform.parent == null && !o.kept).ToArray())
            {
                Object.Destroy(obj);
            }
            if (!buildOrder.Contains(sceneName))
            {
                buildOrder.Add(sceneName);
            }
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
            Engine.Send("OnLevelWasLoaded", buildOrder.IndexOf(sceneName));
        }
    }
}
