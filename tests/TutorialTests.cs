/*
 * Tests that drive the tutorial through a Session, reading game state from the static
 * DrasaNia.Managers singletons. StartTutorial takes a session from launch to the first tutorial
 * step. PlayToSignup then works through each step the same way: Ok closes the instruction, a tap
 * or popup button performs the step's action, and Expect checks the step that follows. Because of
 * this order, a map tap only lands once the instruction is closed and its popup has finished
 * animating. Each test disposes its session, which resets the engine for the next test.
 */
using System.Globalization;
using DrasaNia;
using Gamelogic;
using UnityEngine;
using Xunit;

/// <summary>
/// J4 and J6: choosing a faction starts the tutorial, whose steps run in order, each allowing
/// only its own action, to the sign-up form.
/// </summary>
public class TutorialTests
{
    /// <summary>
    /// These properties are evaluated on each access rather than stored, so they always read
    /// whatever managers are current.
    /// </summary>
    static TutorialManager Tutorial => DrasaNia.Managers.TutorialManager;
    static Game Game => DrasaNia.Managers.Game;

    /// <summary>
    /// From a first start to the tutorial's first step: the intro video, faction selection, Human.
    /// </summary>
    static Session StartTutorial(Session session = null)
    {
        var s = (session ?? new Session()).StartMain();
        // Contains matches any screen tag that begins with "[video".
        s.UntilScreenShows("[video");
        s.Run("call StopVideo OnClick");
        s.UntilScreenShows("[factionSelection]");
        s.Run("call GameManager ChooseFaction Human");
        // Until ticks frames and gives up after 20 real seconds, naming the tutorial map in the
        // timeout message.
        s.Until(() => Game.GameStarted, what: "the tutorial map");
        return s;
    }

    /// <summary>
    /// InvariantCulture keeps "." as the decimal separator in any locale, and longitude comes
    /// before latitude.
    /// </summary>
    static string At(GeoLocation g) => string.Format(CultureInfo.InvariantCulture, "{0} {1}", g.Longitude, g.Lattitude);

    /// <summary>
    /// A point inside the area, near the corner farthest from the player, so no icon takes the tap.
    /// </summary>
    static string InArea(Area area)
    {
        // The player's Unity position is converted to a geo location so it can be compared with
        // the area's vertices.
        var player = Game.Map[Tutorial.playerRoot.transform.position].ToVector2();
        var corner = area.cellGeoVertices.OrderByDescending(v => (v.ToVector2() - player).magnitude).First();
        // Moves 20% of the way from the farthest corner toward the area's geoLocation; a corner at
        // (0,0) and a centre at (10,10) give (2,2).
        return At(new GeoLocation(corner.ToVector2() + (area.geoLocation.ToVector2() - corner.ToVector2()) * 0.2f));
    }

    static Area PlayerArea() => Game.GetAreaOfGeoLocation(Game.Map[Tutorial.playerRoot.transform.position]);

    /// <summary>
    /// Checks both the current step and that the step's instruction message box is visible.
    /// </summary>
    static void Expect(Session s, TutorialStep step)
    {
        Assert.Equal(step, Tutorial.CurrentStep);
        Assert.True(DrasaNia.Managers.GUIManager.messageBox.gameObject.activeInHierarchy, "instruction of " + step + " shown\n" + s.Screen());
    }

    /// <summary>
    /// Closes the instruction and lets a closing popup finish its animation, so the map takes taps.
    /// </summary>
    static void Ok(Session s)
    {
        s.Run("call MessageBox OnOK");
        // 1.5 seconds is 30 frames of 0.05 each.
        s.Wait(1.5f);
    }

    [Fact]
    public void ChoosingAFactionStartsTheTutorialAtTheTutorialLocation()
    {
        using var s = StartTutorial();

        Assert.Equal(GameMode.Tutorial, DrasaNia.Managers.GameManager.GameMode);
        var here = Tutorial.TutorialGeoLocation;
        Assert.StartsWith(string.Format(CultureInfo.InvariantCulture, "player at {0:F5} {1:F5} mode Tutorial", here.Longitude, here.Lattitude), s.Map());
        Assert.True(Game.IsInArea(Game.GetAreaOfGeoLocation(here), here), "the grid is loaded around the tutorial location");
        Assert.True((Game.localPlayerIcon.transform.position - Game.GetUnityPosition(here)).To2DXZ().magnitude < 0.01f, "player icon at the tutorial location");
        Expect(s, TutorialStep.Step1_1);
        Assert.Contains("Human faction", s.Screen());
    }

    [Fact]
    public void StepsRunInOrderToTheSignupForm()
    {
        // The device location is set explicitly so the end of the tutorial can be checked against
        // it.
        using var s = PlayToSignup(new Session(configure: o => { o.Longitude = 13.40f; o.Lattitude = 52.52f; }));
        Assert.Contains("[signup]", s.Screen());
        var device = DrasaNia.Managers.GameManager.GetPlayerGeoLocation();
        Assert.True(Mathf.Abs(device.Longitude - 13.40f) < 1e-4f && Mathf.Abs(device.Lattitude - 52.52f) < 1e-4f, "the map is back at the device");
    }

    /// <summary>
    /// Plays a new session's tutorial from faction selection to the sign-up form that its end opens.
    /// </summary>
    public static Session PlayToSignup(Session session)
    {
        var s = StartTutorial(session);
        // The home area is captured now, because the player's area changes later in the tutorial.
        var home = PlayerArea();

        Ok(s);
        Expect(s, TutorialStep.Step2_1);
        s.Run("tap " + At(Tutorial.TutorialGeoLocation));
        Expect(s, TutorialStep.Step2_2);
        s.Run("call DisableGameInfoPopupBoxes OnClick");
        Expect(s, TutorialStep.Step3_1);

        Ok(s);
        s.Run("tap " + InArea(home));
        Expect(s, TutorialStep.Step4_1);
        s.Run("call PopupButton:Claim OnClick");
        Expect(s, TutorialStep.Step5_1);
        Assert.True(home.Claimed);

        Ok(s);
        // Takes the first point of interest that is not a bank; harvesting it is expected to give
        // 20 carried coins.
        var poi = home.PointsOfInterest.First(p => p.category != PointOfInterestCategory.Bank);
        s.Run("tap " + At(poi.geoLocation));
        s.Run("call PopupButton:Harvest OnClick");
        Expect(s, TutorialStep.Step6_1);
        Assert.Equal(20, DrasaNia.Managers.GameManager.PlayerData.carriedCoins);

        Ok(s);
        s.Run("tap " + InArea(home));
        s.Run("call PopupButton:Transfer_to_Base OnClick");
        Expect(s, TutorialStep.Step7_1);
        Assert.True(home.raidData.isBeingRaided);

        Ok(s);
        Expect(s, TutorialStep.Step7_2);
        Ok(s);
        s.Run("tap " + InArea(home));
        s.Run("call PopupButton:Block_Raid OnClick");
        Expect(s, TutorialStep.Step8_1);
        Assert.False(home.raidData.isBeingRaided);
        // After the raid is blocked, the player's area is an Evolved-owned area other than home.
        var enemy = PlayerArea();
        Assert.NotEqual(home.id, enemy.id);
        Assert.Equal(Faction.Evolved, enemy.ownerFaction);

        Ok(s);
        s.Run("tap " + InArea(enemy));
        s.Run("call PopupButton:Start_Raid OnClick");
        Expect(s, TutorialStep.Step8_2);
        Ok(s);
        Assert.True(DrasaNia.Managers.GUIManager.raidBarGameObject.activeInHierarchy, "the raid lasts");
        s.Run("tap " + InArea(enemy));
        s.Run("call PopupButton:Finish_Raid OnClick");
        Expect(s, TutorialStep.Step9_1);

        // The last instruction is closed without waiting, and the caller owns and disposes the
        // returned session.
        s.Run("call MessageBox OnOK");
        return s;
    }

    [Fact]
    public void ActionsOutOfTurnAreRefused()
    {
        using var s = StartTutorial();
        var home = PlayerArea();
        var poi = home.PointsOfInterest.First(p => p.category != PointOfInterestCategory.Bank);

        // This tap comes before the Step1_1 instruction is closed, so no info popup opens and the
        // step does not advance.
        s.Run("tap " + At(Tutorial.TutorialGeoLocation));
        Assert.DoesNotContain("[gameInfoPopupBoxes]", s.Screen());
        Expect(s, TutorialStep.Step1_1);

        // With the instruction closed, only the step's rules stop a tap on the map.
        Ok(s);
        // The first Ok moves to Step2_1 and the second closes that step's instruction, leaving
        // only the step's rules to refuse the actions below.
        Ok(s);
        s.Run("tap " + InArea(home));
        s.Run("tap " + At(poi.geoLocation));
        // Claiming directly through the command, without the popup, must still leave the area
        // unclaimed.
        s.Run("call WWWManager ClaimArea " + home.id);
        Assert.DoesNotContain("[popupMenu]", s.Screen());
        Assert.False(home.Claimed);
        Assert.Equal(TutorialStep.Step2_1, Tutorial.CurrentStep);
    }
}
