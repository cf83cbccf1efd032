/*
 * Requests polygon data from WWWManager when the component starts; its Update does nothing.
 */
using UnityEngine;
using DrasaNia;

public class TestPolyData : GameBehaviour 
{
  
  //====================================================================================================
  #region PUBLIC METHODS
    public void Start() 
    { 
      // Called only from Start, so each instance makes the request once rather than every frame.
      WWWManager.GetPolygonData();
    } //end Start
    
    private void Update() 
    {
      
    } //end Update
  #endregion
  //====================================================================================================
} //end class
