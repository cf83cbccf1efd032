/*
 * Experience bar showing the name, the player's faction icon, level and experience; its width
 * scales between minBarWidth and maxBarWidth with the share of experience earned.
 */
using Gamelogic;
using UnityEngine;

namespace DrasaNia
{
    public class ExperienceBar : GameBehaviour
    {
        public UI2DSprite backgroundBarSprite;
        public UILabel experienceLabel;
        public UILabel levelLabel;
        public UILabel nameLabel;
        public UI2DSprite factionIconSprite;

        public int minBarWidth;
        public int maxBarWidth;

        public void Init(string playerName, int currentExperience, int maxExperience, int level)
        {
            UpdateBarValue(playerName, currentExperience, maxExperience, level);
        }

        public void UpdateBarValue(string playerName, int currentExperience, int maxExperience, int level)
        {
            nameLabel.text = playerName;
            factionIconSprite.sprite2D = GameManager.PlayerData.Faction.FactionIcon();
            // Experience is clamped to 0..max first, so the fraction stays within 0..1. For
            // example, min 20, max 200 and 50 of 100 give 0.5, a width of 110.
            var currentValue = Mathf.Clamp(currentExperience, 0, maxExperience);
            backgroundBarSprite.width = Mathf.RoundToInt(Mathf.Lerp(minBarWidth, maxBarWidth, (float)currentValue / maxExperience));
            experienceLabel.text = currentValue.ToString();
            levelLabel.text = level.ToString();
        }
    }
}
