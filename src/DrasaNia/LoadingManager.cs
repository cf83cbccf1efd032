using UnityEngine;

namespace DrasaNia
{
    /// <summary>
    /// Tracks six independent kinds of loading work as boolean flags and drives one shared loading
    /// screen from them: each Start method sets its flag and shows the screen, and each Stop method
    /// clears its flag and asks to hide it.
    /// </summary>
    public class LoadingManager
    {

        #region Public fields

        #endregion

        #region Private fields

        /// <summary>
        /// These are flags, not counters, so two overlapping Start calls of the same kind are both
        /// cleared by a single matching Stop.
        /// </summary>
        private bool isWWWLoading;
        private bool isMapScaling;
        private bool isMapPositioning;
        private bool isBuildingsLoading;
        private bool isChatLoading;
        private bool isBetweenMenus;

        private GUIManager GUIManager;

        /// <summary>
        /// Set once in the constructor; if it is null, the first Show or Hide call throws.
        /// </summary>
        private readonly GameObject loadingScreen;

        #endregion

        #region Public methods

        public LoadingManager(GameObject loadingScreen)
        {
            this.loadingScreen = loadingScreen;
            isWWWLoading = false;
            isMapScaling = false;
            isMapPositioning = false;
            isBetweenMenus = false;
            isChatLoading = false;
            isBuildingsLoading = false;
        }

        public void StartWWW()
        {
            isWWWLoading = true;
            ShowLoadingScreen();
        }

        public void StartBuildingsLoading()
        {
            isBuildingsLoading = true;
            ShowLoadingScreen();
        }

        public void StopBuildingsLoading()
        {
            isBuildingsLoading = false;
            HideLoadingScreen();
        }

        public void StartChatLoading()
        {
            isChatLoading = true;
            ShowLoadingScreen();
        }

        public void StopChatLoading()
        {
            isChatLoading = false;
            HideLoadingScreen();
        }

        public void StartMapScaling()
        {
            isMapScaling = true;
            ShowLoadingScreen();
        }

        public void StartBetweenMenus()
        {
            isBetweenMenus = true;
            ShowLoadingScreen();
        }

        public void StartMapPositioning()
        {
            isMapPositioning = true;
            ShowLoadingScreen();
        }

        public void StopWWW()
        {
            isWWWLoading = false;
            HideLoadingScreen();
        }

        public void StopBetweenMenus()
        {
            isBetweenMenus = false;
            HideLoadingScreen();
        }

        public void StopMapScaling()
        {
            isMapScaling = false;
            HideLoadingScreen();
        }

        public void StopMapPositioning()
        {
            isMapPositioning = false;
            HideLoadingScreen();
        }
        #endregion

        #region Private methods

        private void HideLoadingScreen()
        {
            // The screen stays up while any flag is set. For example, if chat and buildings
            // loading have both started, StopChatLoading leaves the screen visible because
            // isBuildingsLoading is still true, and StopBuildingsLoading then hides it.
            if (!(isWWWLoading || isMapPositioning || isMapScaling || isBetweenMenus || isChatLoading || isBuildingsLoading))
            {
                Console.Log(ConsoleMessageType.GUI, "Hiding Loading Screen", null);
                loadingScreen.SetActive(false);
            }
        }

        private void ShowLoadingScreen()
        {
            // activeInHierarchy is also false when a parent object is inactive, so SetActive(true)
            // and the log can run again even though the screen's own active state is already true.
            if (!loadingScreen.activeInHierarchy)
            {
                Console.Log(ConsoleMessageType.GUI, "Showing Loading Screen", null);
                loadingScreen.SetActive(true);
            }
        }

        /// <summary>
        /// Hides the screen without clearing any flag, so stale flags can keep a later Stop call
        /// from hiding it again.
        /// </summary>
        public void HideUnconditionally()
        {
            Console.Log(ConsoleMessageType.GUI, "Hiding Loading Screen", null);
            loadingScreen.SetActive(false);
        }
        #endregion
    }
}
