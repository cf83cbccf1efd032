/*
 * Join sends the referral code for checking, and does nothing while the field is null or empty.
 */
using Gamelogic;
using UnityEngine;

namespace DrasaNia
{
    public class FactionSelectionPanel : GameBehaviour
    {
        public UIInput referralCodeInput;

        public void Join()
        {
            if (string.IsNullOrEmpty(referralCodeInput.value))
            {
                return;
            }
            WWWManager.CheckReferralCode(referralCodeInput.value);
        }
    }
}
