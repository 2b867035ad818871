// The stand-in engine's side that faces the host program (stubs/Player) and the tests: what
// Unity's player itself would do - set the folders and screen, build scenes and assets, feed
// input and run frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        // Builds the named scene's objects; called by SceneManager.LoadScene
        public static Action<string> sceneBuilder = scene => { };
        // Prefabs that Resources.Load finds, by path
        public static readonly Dictionary<string, GameObject> resources = new Dictionary<string, GameObject>();
        public static string resourcesFolder = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static float frameSeconds = 0.02f;
        public static bool quitRequested;

        public static void Start(string persistentDataPath, int screenWidth, int screenHeight)
        {
            Directory.CreateDirectory(persistentDataPath);
            Application.persistentDataPath = persistentDataPath;
            PlayerPrefs.Reload();
            Screen.width = screenWidth;
            Screen.height = screenHeight;
            SynchronizationContext.SetSynchronizationContext(Engine.mainThread);
        }

        // Builds objects whose Awake waits for the end of the build; as assets (prefabs), they
        // stay out of the scene
        public static void Build(Action build, bool asAssets)
        {
            Engine.building++;
            Engine.buildingAsset = asAssets;
            try
            {
                build();
            }
            finally
            {
                Engine.building--;
                Engine.buildingAsset = false;
            }
        }

        public static List<GameObject> SceneObjects()
        {
            return Engine.SceneObjects();
        }

        public static void LoadScene(string scene)
        {
            Engine.pendingScene = scene;
            Engine.LoadPendingScene();
        }

        public static void RunFrame()
        {
            Time.frameCount++;
            Time.deltaTime = frameSeconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.BeginFrame();
            Engine.Frame();
        }

        public static void SetMouse(Vector3 position, bool held)
        {
            Input.nextMousePosition = position;
            Input.nextMouseHeld = held;
        }

        public static void PressKey(KeyCode key)
        {
            Input.nextKeys.Add(key);
        }

        public static void Quit()
        {
            foreach (Behaviour b in Engine.ActiveBehaviours())
            {
                Engine.SendMessage(b, "OnApplicationQuit");
            }
        }

        // Empties the engine, kept objects too, so that a test starts from nothing
        public static void Reset()
        {
            Engine.SceneObjects().FindAll(go => go.transform.parent == null).ForEach(Engine.DestroyNow);
            Engine.pendingDestroy.Clear();
            Engine.coroutines.Clear();
            Engine.invokes.Clear();
            Engine.pendingScene = null;
            Engine.activeScene = "";
            resources.Clear();
            quitRequested = false;
            Application.absoluteURL = "";
            Time.timeScale = 1f;
            Time.time = 0f;
            Input.Reset();
        }
    }
}
