/*
 * Team creation form: Init colours it for a faction, and SubmitData sends the name, description
 * and selected avatar name once both text fields pass non-empty checks.
 */
using Gamelogic;
using UnityEngine;

namespace DrasaNia
{
    public class CreateTeamPanel : GameBehaviour
    {
        public AvatarSelectionWidget avatarSelectionWidget;
        public UIInput description;
        public UIInput teamName;

        public void Init(Faction faction)
        {
            GetComponent<FactionLookSetter>().UpdateFactionLook(faction);
        }

        public void SubmitData()
        {
            // The name is checked first; a failing check returns without checking the description
            // or sending anything.
            var teamNameValidator = new NonEmptyValidator("Team name");
            if (!teamNameValidator.Validate(teamName.value))
            {
                return;
            }
            var teamDescriptionValidator = new NonEmptyValidator("Team description");
            if (!teamDescriptionValidator.Validate(description.value))
            {
                return;
            }

            WWWManager.CreateTeam(teamName.value, description.value, avatarSelectionWidget.SelectedAvatarName);
        }
    }
}
