using Gamelogic;
using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Class created to encapsulate references to all the main mangers in our gameplay and give easier access to them from all classes. This is a specific implementation of the 
    /// Singleton pattern that does not violate the SRP and does not couple the implementation of a manager with the classses that use the said manager
    /// </summary>
    public class GameBehaviour : GLMonoBehaviour
    {
        #region Properties

        /// <summary>
        /// Provides an easy reference to the GameManager. Inspired in the Singleton pattern
        /// </summary>
        public static GameManager GameManager
        {
            // Each accessor forwards to the shared Managers holder, so callers need no direct
            // reference to it.
            get { return DrasaNia.Managers.GameManager; }
        }

        /// <summary>
        /// Provides an easy reference to the GUIManager.
        /// </summary>
        public static GUIManager GUIManager
        {
            get { return DrasaNia.Managers.GUIManager; }
        }

        public static AudioManager AudioManager
        {
            get { return DrasaNia.Managers.AudioManager; }
        }

        public static WWWManager WWWManager
        {
            get { return DrasaNia.Managers.WWWManager; }
        }

        public static Game Game
        {
            get { return DrasaNia.Managers.Game; }
        }

        public static TutorialManager TutorialManager
        {
            get { return DrasaNia.Managers.TutorialManager; }
        }

        public static PubnubManager PubnubManager
        {
            get { return DrasaNia.Managers.PubnubManager; }
        }

        #endregion Properties

        #region do nothing
        /// <summary>
        /// do nothings
        /// </summary>
        public void DoNothing()
        {
            return;
        }

        public void DoNothing(bool ok)
        {
            return;
        }
        #endregion do nothing

    }
}
