/*
 * Component whose presence marks a started session and carries the debug-panel flag.
 */
using UnityEngine;

public class SceneLoadLock : MonoBehaviour
{
  public bool EnableDebug
  {
    get;
    set;
  }


} //end class
