/*
 * Static wrappers over Unity's SceneManager that load a scene by name and return the active
 * scene's name.
 */
using UnityEngine.SceneManagement;


public static class SceneController 
{
    public static void LoadSelectedScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }


    public static string GetLoadedScene()
    {
        return SceneManager.GetActiveScene().name;
    }
}
