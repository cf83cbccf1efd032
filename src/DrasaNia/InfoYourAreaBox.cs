/*
 * Same display as the area box, for the player's own area: "#id", energy and coins, with energy
 * and coins also written to the game console.
 */
using UnityEngine;

namespace DrasaNia
{
    public class InfoYourAreaBox : GameBehaviour
    {
        public UILabel areaId;
        public UILabel CurrentValueEnergy;
        public UILabel CurrentValueCoin;

        public void Init(Area areaData)
        {
            areaId.text = string.Format("#{0}", areaData.id);
            CurrentValueEnergy.text = areaData.energy.ToString();
            CurrentValueCoin.text = areaData.coins.ToString();
            Console.Log(ConsoleMessageType.Game, areaData.energy.ToString());
            Console.Log(ConsoleMessageType.Game, areaData.coins.ToString());
        }
    }
}
