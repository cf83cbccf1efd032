/*
 * Init tints one sprite with GUIManager's human colour for Human players and with its evolved
 * colour for any other faction.
 */
using UnityEngine;
using Gamelogic;

namespace DrasaNia
{
    public class FactionColorSwitch : GameBehaviour
    {
        public UI2DSprite spriteToChange;

        public void Init()
        {
            spriteToChange.color = GameManager.PlayerData.Faction == Faction.Human ? GUIManager.humanFactionColor : GUIManager.evolvedFactionColor;
        }
    }
}
