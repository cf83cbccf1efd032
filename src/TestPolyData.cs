using UnityEngine;
using UnityEditor;
using DrasaNia;
using PathologicalGames;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class TestPolyData : GameBehaviour 
{
  
  //====================================================================================================
  #region PUBLIC METHODS
    public void Start() 
    { 
      // Sends one polygon data request when the object starts.
      WWWManager.GetPolygonData();
    } //end Start
    
    private void Update() 
    {
      
    } //end Update
  #endregion
  //====================================================================================================
} //end class
