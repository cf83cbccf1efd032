/*
 * Each time the object is enabled, picks humanSprite for Human players and evolvedSprite
 * otherwise, so it follows faction changes between activations.
 */
using UnityEngine;
using Gamelogic;

namespace DrasaNia
{
    public class FactionTextureSwitch : GameBehaviour
    {
        public UI2DSprite spriteToChange;
        public Sprite humanSprite;
        public Sprite evolvedSprite;

        public void OnEnable()
        {
            spriteToChange.sprite2D = GameManager.PlayerData.Faction == Faction.Human ? humanSprite : evolvedSprite;
        }
    }
}
