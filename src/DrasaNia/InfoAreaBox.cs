/*
 * Shows an area's id as "#id" along with its energy and coin values.
 */
using UnityEngine;

namespace DrasaNia
{
    public class InfoAreaBox : GameBehaviour
    {
        public UILabel areaId;
        public UILabel CurrentValueEnergy;
        public UILabel CurrentValueCoin;

        public void Init(Area areaData)
        {
            areaId.text = string.Format("#{0}", areaData.id);
            CurrentValueEnergy.text = areaData.energy.ToString();
            CurrentValueCoin.text = areaData.coins.ToString();
        }
    }    
}
