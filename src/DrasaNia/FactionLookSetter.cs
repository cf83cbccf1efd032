/*
 * Applies a faction's icon to one sprite and its colour to every sprite in the list; the team and
 * invite panels call UpdateFactionLook from their Init.
 */
using Gamelogic;
using System.Collections.Generic;
using UnityEngine;

namespace DrasaNia
{
    public class FactionLookSetter : GameBehaviour
    {
        public List<UI2DSprite> spritesToChangeColor;
        public UI2DSprite spriteToChangeIcon;

        public void UpdateFactionLook(Faction faction)
        {
            UpdateIcon(faction);
            UpdateColors(faction);
        }

        private void UpdateIcon(Faction faction)
        {
            spriteToChangeIcon.sprite2D = faction.FactionIcon();
        }

        private void UpdateColors(Faction faction)
        {
            // An empty list leaves only the icon changed.
            foreach (var sprite in spritesToChangeColor)
            {
                sprite.color = faction.FactionColor();
            }
        }
    }
}
