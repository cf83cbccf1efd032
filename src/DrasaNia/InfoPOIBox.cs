/*
 * Shows a point of interest's coin and energy values under a fixed title, with the category icon
 * that GUIManager looks up from the data.
 */
using UnityEngine;

namespace DrasaNia
{
    public class InfoPOIBox : GameBehaviour
    {
        public UILabel nameLabel;
        public UI2DSprite icon;
        public UILabel CurrentValueEnergy;
        public UILabel CurrentValueCoin;

        public void Init(PointOfInterestData poiData)
        {
            var category = GUIManager.SearchPOICategoryData(poiData);
            nameLabel.text = "Place info:";
            icon.sprite2D = category.icon;
            CurrentValueCoin.text = poiData.coins.ToString();
            CurrentValueEnergy.text = poiData.energy.ToString();
        }
    }
}
