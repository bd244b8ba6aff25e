using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Builds the event panel from Game.currentGameInfo and toggles it open and closed. Changes and
/// objectives fill the prefab slots in order, from slot 0.
/// </summary>
public class EventInfoController : MonoBehaviour
{
	[SerializeField] private UnityEngine.Animation ButtonIcon;   // link to the button icon animation
	[SerializeField] private GameObject Clipboard;               // link to the clipboard icon
	[SerializeField] private GameObject Arrow;                   // link to the arrow icon
	[SerializeField] private TMPro.TextMeshProUGUI GuideInfo;    // the guidebook for the event
	[SerializeField] private GameObject Background;              // link to the object which holds the event panel's background
	[SerializeField] private GameObject Changes;                 // link to the object which holds the changes list
	[SerializeField] private GameObject Objectives;              // link to the object which holds the objectives list
	[SerializeField] private List<EventInfoPart> ChangesList = new List<EventInfoPart>();      // a list of the individual change objects
	[SerializeField] private List<EventInfoPart> ObjectivesList = new List<EventInfoPart>();   // a list of the individual objective objects
	public bool IsOpen = false;                                  // whether the event panel is open or not
	public bool Built = false;                                   // whether the event panel has been (at least partially) built

	/*
	 *	Initialize the event panel information
	 */
	public void Init()
	{
	    string text = string.Empty;

	    // A key of "SPECIAL_GAME_EVENT_NONE" counts the same as no key, so no text is looked up
	    // for it.
	    if (!string.IsNullOrEmpty(Game.currentGameInfo.scoutReportLocKey) && Game.currentGameInfo.scoutReportLocKey != "SPECIAL_GAME_EVENT_NONE")
        {
	        text += LocalizationUtil.GetString((Game.currentGameInfo.scoutReportLocKey));
	    }

	    if (!string.IsNullOrEmpty(Game.currentGameInfo.specialGameDescLocKey) && Game.currentGameInfo.specialGameDescLocKey != "SPECIAL_GAME_EVENT_NONE")
	    {
	        // The blank-line separator is added only when scout report text is already in front of
	        // the description.
	        if (!string.IsNullOrEmpty(Game.currentGameInfo.scoutReportLocKey) && Game.currentGameInfo.scoutReportLocKey != "SPECIAL_GAME_EVENT_NONE")
	        {
	            text += "\n\n";
	        }
	        text += LocalizationUtil.GetString((Game.currentGameInfo.specialGameDescLocKey));
	    }

	    GuideInfo.text = text;

        // Initialize the changes
        int counter = 0;
        // Each change that applies takes the next free slot, so shown rows never have gaps.
        // ChangesList needs a slot for every condition that can hold (up to 15), or the indexing
        // throws.
        if (Game.currentGameInfo._mysteryGemChance > 0)
        {
            ChangesList[counter].InitChange(0);
            counter++;
        }
        if (Game.currentGameInfo._puckMeterStartValue > 0)
        {
            ChangesList[counter].InitChange(1, Game.currentGameInfo._puckMeterStartValue);
            counter++;
        }
        // The gem chance fields are multipliers where 1 means no change. Passing and puck are
        // listed only when below 1. The other colours are listed for any value other than 1.
        if (Game.currentGameInfo._gemChancePassing < 1)
        {
            ChangesList[counter].InitChange(2, Game.currentGameInfo._gemChancePassing);
            counter++;
        }
        if (Game.currentGameInfo._gemChancePuck < 1)
        {
            ChangesList[counter].InitChange(3, Game.currentGameInfo._gemChancePuck);
            counter++;
        }
        if (Game.currentGameInfo._gemChancePuckHandling != 1)
        {
            ChangesList[counter].InitChange(4, Game.currentGameInfo._gemChancePuckHandling);
            counter++;
        }
        if (Game.currentGameInfo._gemChanceSniper != 1)
        {
            ChangesList[counter].InitChange(5, Game.currentGameInfo._gemChanceSniper);
            counter++;
        }
        if (Game.currentGameInfo._gemChanceToughness != 1)
        {
            ChangesList[counter].InitChange(6, Game.currentGameInfo._gemChanceToughness);
            counter++;
        }
        if (Game.currentGameInfo._gemChanceDefense != 1)
        {
            ChangesList[counter].InitChange(7, Game.currentGameInfo._gemChanceDefense);
            counter++;
        }
        if (Game.currentGameInfo._gemChanceHeart != 1)
        {
            ChangesList[counter].InitChange(8, Game.currentGameInfo._gemChanceHeart);
            counter++;
        }
        if (Game.currentGameInfo._breakawayBoostChance > 0)
        {
            ChangesList[counter].InitChange(9, Game.currentGameInfo._breakawayBoostChance);
            counter++;
        }
        if (Game.currentGameInfo._userPowerupStartValue > 0)
        {
            ChangesList[counter].InitChange(10, Game.currentGameInfo._userPowerupStartValue);
            counter++;
        }
        if (Game.currentGameInfo._userAttackScale != 1)
        {
            ChangesList[counter].InitChange(11, Game.currentGameInfo._userAttackScale);
            counter++;
        }
        // Starting health is listed only when it is below 1, for example 0.6 gives "60%".
        if (Game.currentGameInfo._userHealthStartValue < 1)
        {
            ChangesList[counter].InitChange(12, Game.currentGameInfo._userHealthStartValue);
            counter++;
        }
        if (Game.currentGameInfo._chameleonGemChance > 0)
        {
            ChangesList[counter].InitChange(13, Game.currentGameInfo._chameleonGemChance);
            counter++;
        }
        // A negative formation index means there is no permanent ice blocker. The index itself is
        // not shown.
        if (Game.currentGameInfo._permanentIceBlockerFormationIdx >= 0)
        {
            ChangesList[counter].InitChange(14);    
            counter++;
        }

        // Initialize the objectives
        int counter2 = 0;
        // ObjectivesList needs one slot per incentive, or the indexing throws.
        if (Game.currentGameInfo.secondaryIncentives != null && Game.currentGameInfo.secondaryIncentives.secondaryIncentives.Count() > 0)
        {
            foreach (var incentive in Game.currentGameInfo.secondaryIncentives.secondaryIncentives)
            {
                ObjectivesList[counter2].InitObjective(incentive);
                counter2++;
            }
        }

        // The containers are only ever switched on here. With no changes and no objectives, the
        // background stays as the prefab left it.
        if (counter > 0)
        {
            Changes.SetActive(true);
        }
        if (counter2 > 0)
        {
            Objectives.SetActive(true);
        }
        if (counter > 0 || counter2 > 0)
        {
            Background.SetActive(true);
        }

        // Tells callers that Init has already run, so later opens only toggle the panel.
        Built = true;
    }
	/*
	 *	Toggle the event panel
	 */
	public void ShowGamePlayInfo(bool isFirst = false)
	{
		// Stops any running clip so the new one starts from its beginning.
		ButtonIcon.Stop();                           // stop any unnecessary animation
		
		// The first call builds the panel instead of playing the icon change clip.
		if (!isFirst)
		{
			ButtonIcon.Play("Change");           // animate the icon changing
		}
		else
		{
			Init();
		}

		var ani = gameObject.GetComponent<UnityEngine.Animation>();

		// IsOpen still holds the state from before this toggle: open hides, closed reveals.
		if (IsOpen)
		{
			ani.Play("Hide");
		}
		else
		{
			ani.Play("Reveal");
		}

		IsOpen = !IsOpen;                            // toggle the panel's open state
	}
	/*
	 *	Swap the icon which is displayed over the button
	 */
	public void ChangeIcon()
	{
		// The arrow shows while the panel is open and the clipboard while it is closed. PlayQueued
		// waits for the clip already running on ButtonIcon to end.
		if (IsOpen)
		{
			Clipboard.SetActive(false);          // disable the clipboard
			Arrow.SetActive(true);               // enable the arrow
			ButtonIcon.PlayQueued("Down");   // animate the arrow going back
		}
		else
		{
			Clipboard.SetActive(true);           // enable the clipboard
			Arrow.SetActive(false);              // disable the arrow
			ButtonIcon.PlayQueued("Jump");   // animate the clipboard coming in
		}
	}
}
