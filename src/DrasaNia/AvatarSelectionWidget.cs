namespace DrasaNia
{
	/// <summary>
	/// Picks one of the team avatars in GUIManager.teamAvatars.
	/// </summary>
	public class AvatarSelectionWidget : GameBehaviour
	{
		public int selectedIndex;

		public void SelectAvatar(int index)
		{
			selectedIndex = index;
		}

		public string SelectedAvatarName
		{
			get { return selectedIndex < GUIManager.teamAvatars.Count ? GUIManager.teamAvatars[selectedIndex].name : string.Empty; }
		}
	}
}
