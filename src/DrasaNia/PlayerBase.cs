/*
 * Map marker for a player's base; it stores the area id it was spawned for.
 */
using UnityEngine;
namespace DrasaNia
{
    public class PlayerBase : GameBehaviour
    {
        private string areaID;

        public void Init(string areaID)
        {
            this.areaID = areaID;
        }

        public void OnClick()
        {

        }
    }
}
