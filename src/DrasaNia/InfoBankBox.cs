/*
 * Bank popup showing the coin and energy held at a bank, read from GameManager's deposit check
 * only when the bank's area belongs to the player's faction.
 */
using UnityEngine;

namespace DrasaNia
{
    public class InfoBankBox : GameBehaviour
    {
        public UILabel bankName;
        public UILabel coinAmount;
        public GameObject largeBox;
        public UILabel energyAmount;

        public void Init(PointOfInterestData poiData, BankDetails bankDetails)
        {
            var category = GUIManager.SearchPOICategoryData(poiData);
            bankName.text = "Bank Account";
            // Both amounts default to zero and stay there when the area belongs to another faction
            // or no deposit is found.
            coinAmount.text = "0";
            energyAmount.text = "0";
            if (Game.IsOwnedByPlayerFaction(poiData.areaId))
            {
                var bankData = GameManager.CheckBankDeposit(bankDetails.id);
                if (bankData != null)
                {
                    coinAmount.text = bankData.coin.ToString();
                    energyAmount.text = bankData.energy.ToString();
                }  
            }
            else
            {
                Debug.LogWarning("BANK DETAILS ON OPPOSING FACTION TO DO");
            }
            // The large box is shown in every case.
            SetLargeBoxActive(true);
        }

        private void SetLargeBoxActive(bool active)
        {
            largeBox.SetActive(active);
        }
    }
}
