using UnityEngine;
using Gamelogic;

namespace DrasaNia{
	/// <summary>
	/// The one singleton that has references to the rest of the Managers in the game
	/// </summary>
	public class Managers : Singleton<Managers> {

		//public fields for editing in the inspector
		public AudioManager audioManager;
		/// <summary>
		/// Each field is assigned in the inspector; a field left unassigned makes its static
		/// accessor below return null rather than fail.
		/// </summary>
		public Game game;
		public GameManager gameManager;
		public GUIManager guiManager;
		public WWWManager wwwManager;
		public TutorialManager tutorialManager;
		public PubnubManager pubnubManager;

		//static convenience methods to access the individual managers
		public static GameManager GameManager{
			// Every accessor goes through Instance, so none can be used before the singleton
			// exists in the scene.
			get{ return Instance.gameManager; }
		}
		public static GUIManager GUIManager{
			get{ return Instance.guiManager; }
		}
		public static AudioManager AudioManager{
			get{ return Instance.audioManager; }
		}
		public static WWWManager WWWManager{
			get{ return Instance.wwwManager; }
		}
		public static Game Game{
			get{ return Instance.game; }
		}
		public static TutorialManager TutorialManager{
			get{ return Instance.tutorialManager; }
		}
		public static PubnubManager PubnubManager{
			get{ return Instance.pubnubManager; }
		}

	}

}
