/*
 * Debug scene buttons that load the "Main" scene, optionally after deleting all PlayerPrefs, or
 * switch on SceneLoadLock's debug flag.
 */
using UnityEngine;


public class DebugScreen : MonoBehaviour
{
    public void OnGo()
    {
        Application.LoadLevel("Main");
    }

    public void OnClearSavedDataAndGo()
    {
        PlayerPrefs.DeleteAll();
        Application.LoadLevel("Main");
    }

    public void EnableDebugGUI()
    {
        FindObjectOfType<SceneLoadLock>().EnableDebug = true;
    }
}
