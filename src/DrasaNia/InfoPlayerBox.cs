/*
 * Shows a player's nickname and keeps a reference to that player's data.
 */
namespace DrasaNia
{
    public class InfoPlayerBox : GameBehaviour
    {
        public UILabel playerName;
        public SizeBarWidget coinBar;
        public SizeBarWidget energyBar;

        private PlayerData follow;

        public void Init(PlayerData playerData)
        {
            playerName.text = playerData.nickName;
            follow = playerData;
        }
    }
}
