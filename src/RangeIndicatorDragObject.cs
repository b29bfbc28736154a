/*
 * Gives a cloned card a 3D range indicator. OnClone takes the source card's unit or command, looks
 * up its weapon range or command radius, and shows a team-coloured indicator of that size. The
 * indicator is destroyed together with this object.
 */
using UnityEngine;
using CommandModule;
using CharacterModule;
using WeaponModule;

public class RangeIndicatorDragObject : MonoBehaviour
{
    RangeIndicator3D rangeObj;

	internal void OnClone(GameObject source)
	{
		// Both the source and this clone need a CardSelectionButton; otherwise no indicator is
		// made.
		CardSelectionButton source_card = source.GetComponent<CardSelectionButton>();
		if(source_card == null) return;

		// Card is expected from cloning object
		CardSelectionButton card = GetComponent<CardSelectionButton>();
        if (card == null)
            return;

        Vector3 offset = new Vector3();
        Color color = MatchManager.GetTeamColor(Squad.playerInstance.team);
        // Alpha 100/255, about 0.39, keeps the team colour translucent.
        color.a = (100f / 255f);
        rangeObj = GUIManager.instance.AddRangeIndicator3D(card._widget, offset, color);

		if(card != null && rangeObj != null)
		{
            // A unit card takes precedence over a command card when both are set.
            if(source_card._unit)
            {
                UnitRangeIndicatorObj(card, source_card);
            }
            else if(source_card._command)
            {
                CommandRangeIndicatorObj(card, source_card);
            } 

		}
	}

    private void UnitRangeIndicatorObj(CardSelectionButton button, CardSelectionButton sourceButton)
    {
        // A unit's range comes from the weapon in its character stats; when either stat is
        // missing, the range is never set and ShowBar is never called.
        CharacterStat stat = CharacterManager.GetCharacterStats(sourceButton._unit.Type, sourceButton._unit.Rank, sourceButton._unit.Level);
        if (stat)
        {
            WeaponStat wStat = WeaponManager.instance.GetWeaponStats(stat.Weapon, stat.Rank, stat.Level);
            if(wStat)
            {
                rangeObj.SetRange(wStat.range);
                rangeObj.ShowBar();
            }
        }
    }

    private void CommandRangeIndicatorObj(CardSelectionButton button, CardSelectionButton sourceButton)
    {
        CommandStat stat = CommandManager.GetCommandStats(sourceButton._command.Type, sourceButton._command.Rank, sourceButton._command.Level);

        if (stat)
        {
            rangeObj.SetRange(stat.CommandRadius);
            rangeObj.ShowBar();
        }
    }

    private void OnDestroy()
    {
        if (rangeObj)
        {
            Destroy(rangeObj.gameObject);
        }
    }
}
