/*
 * Info popup container holding separate boxes for a player, an area, the player's own area, a
 * point of interest and a bank. Each Init method activates and fills its box without hiding the
 * others, so several boxes can be visible together. DismissIfPossible closes everything at once;
 * in tutorial mode it does so only when the tutorial allows it, and then reports the dismissal to
 * the tutorial.
 */
using UnityEngine;

namespace DrasaNia
{
    public class GameInfoPopupBoxes : GameBehaviour
    {
        [Header("Context Control")]
        public InfoPlayerBox playerBox;

        /// <summary>
        /// ID of the player whose box is shown; it is empty when none is shown, set by
        /// InitPlayerInformation and cleared by Dismiss.
        /// </summary>
        public string followPlayerId = string.Empty;
        public InfoAreaBox areaBox;
        public InfoYourAreaBox yourAreaBox;
        public InfoPOIBox poiBox;
        public InfoBankBox bankBox;

        public void InitPlayerInformation(PlayerData playerData)
        {
            playerBox.gameObject.SetActive(true);
            playerBox.Init(playerData);
            followPlayerId = playerData.ID;
        }

        public void InitAreaInformation(Area area)
        {
            areaBox.gameObject.SetActive(true);
            areaBox.Init(area);
        }

        public void InitYourAreaInformation(Area areaData)
        {
            yourAreaBox.gameObject.SetActive(true);
            yourAreaBox.Init(areaData);
        }

        public void InitPOIInformation(PointOfInterestData poiData)
        {
            poiBox.gameObject.SetActive(true);
            poiBox.Init(poiData);
        }

        public void InitBankInformation(PointOfInterestData poiData, BankDetails bankDetails)
        {
            bankBox.gameObject.SetActive(true);
            bankBox.Init(poiData, bankDetails);
        }

        public void DismissIfPossible()
        {
            if (GameManager.GameMode == GameMode.Tutorial)
            {
                if (TutorialManager.CanDismissDialog())
                {
                    TutorialManager.NotifyDialogDismissed();
                    Dismiss();
                }
            }
            else
            {
                Dismiss();
            }
        }

        /// <summary>
        /// Hides every box and also deactivates this container, so the container must be active
        /// again before any box can show.
        /// </summary>
        private void Dismiss()
        {
            playerBox.gameObject.SetActive(false);
            followPlayerId = string.Empty;
            areaBox.gameObject.SetActive(false);
            yourAreaBox.gameObject.SetActive(false);
            poiBox.gameObject.SetActive(false);
            bankBox.gameObject.SetActive(false);
            gameObject.SetActive(false);
        }
    }
}
