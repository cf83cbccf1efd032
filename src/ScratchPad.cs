/*
 * A GameBehaviour with an empty Start, so it adds no behaviour of its own beyond its base class.
 */
using UnityEngine;
using DrasaNia;

public class ScratchPad : GameBehaviour
{


  //====================================================================================================
  #region PUBLIC METHODS
    public void Start()
    {
  
    }
  #endregion
  //====================================================================================================
} //end class
