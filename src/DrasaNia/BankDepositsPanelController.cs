using System.Linq;

namespace DrasaNia
{
	/// <summary>
	/// Lists the player's deposits, one bank a line.
	/// </summary>
	public class BankDepositsPanelController : GameBehaviour
	{
		public UILabel depositsLabel;

		public void UpdateData()
		{
			var banks = GameManager.BanksWithPlayerMoney;
			depositsLabel.text = banks == null || banks.Count == 0
				? "No deposits"
				: string.Join("\n", banks.Select(b => string.Format("{0}: {1} coins, {2} energy", b.id, b.coin, b.energy)));
		}
	}
}
