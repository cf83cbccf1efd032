using UnityEngine;

namespace DrasaNia
{
	public enum TutorialStep
	{
		Step1_1,
		Step2_1,
		Step2_2,
		Step3_1,
		Step4_1,
		Step5_1,
		Step6_1,
		Step7_1,
		Step7_2,
		Step8_1,
		Step8_2,
		Step9_1
	}

	// Placeholder with the members the callers use; issue 7 writes the tutorial.
	public class TutorialManager : GameBehaviour
	{
		public float tutorialLongitude;
		public float tutorialLattitude;
		public GameObject playerRoot;

		public GeoLocation TutorialGeoLocation { get { return new GeoLocation(tutorialLongitude, tutorialLattitude); } }
		public TutorialStep CurrentStep { get; private set; }
		public bool AllowMapClicks { get { return false; } }

		public void Init() { }
		public bool CanClickOnPlayer() { return false; }
		public bool CanClickOnPOI() { return false; }
		public bool CanClickOnTransferToBase() { return false; }
		public bool CanClaim() { return false; }
		public bool CanRaid() { return false; }
		public bool CanStopRaid() { return false; }
		public bool CanShowInfo() { return false; }
		public bool CanDimissMessage() { return true; }
		public bool CanDimissDialog() { return false; }
		public void NotifyClickedOnPlayer() { }
		public void NotifyDialogDismissed() { }
		public void NotifyMessageDismissed() { }
		public void NotifiyOnAreaClick() { }
		public void NotifyOnPOIClicked() { }
		public void NotifyAreaClaimed() { }
		public void NotifyPOIHarvested() { }
		public void NotifyResourcesTransferedToBase() { }
		public void NotifyRaidStopped() { }
		public void NotifyRaided() { }
	}
}
