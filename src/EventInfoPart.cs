/*
 * Fills one row of the event panel either as a gameplay change or as an objective, and each init
 * method ends by activating the row's GameObject. InitChange maps a numeric change type to a
 * localization key, an icon and sometimes an overlay arrow, then puts the value as a percentage
 * before the localized text. InitObjective fills the icon, threshold counter, description and any
 * coin or gem rewards from an Incentive.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EventInfoPart : MonoBehaviour
{
	// the texts
	[SerializeField] private Text ChangeText;                    // link to the ChangeText
	// icons
	[SerializeField] private Image ChangeIcon;                   // link to the ChangeIcon
	[SerializeField] private Image ChangeOverlayIcon;            // link to the ChangeOverlayIcon
	[SerializeField] private Image ObjectiveIcon;                // link to the ObjectiveIcon
	[SerializeField] private TextMeshProUGUI ObjectiveAmountText;// link to the icon's counter amount text
	[SerializeField] private TextMeshProUGUI ObjectiveAmountOutline;// link to the icon's counter amount outline
	[SerializeField] private GameObject ObjectiveCounter;        // link to the objective counter
	/// <summary>
	/// Indexed by fixed numbers in InitChange, so it needs at least 13 entries (0 to 12). Types 1
	/// and 3 share index 1, and types 9 and 10 share index 8.
	/// </summary>
	[SerializeField] private List<Sprite> ChangesSprites = new List<Sprite>();        // a list of sprites for the change object icons
	/// <summary>
	/// Index 0 is used by types 1 and 10, index 1 when a multiplier is above 1, and index 2 when it
	/// is at or below 1.
	/// </summary>
	[SerializeField] private List<Sprite> ChangesOverlaySprites = new List<Sprite>(); // a list of the overlay sprites (up / down arrows)
	// texts
	[SerializeField] private Text ObjectiveDescription;          // link to the ObjectiveDescription
	// rewards
	[SerializeField] private GameObject ObjectiveCoinsReward;    // link to the ObjectiveCoinsReward icon
	[SerializeField] private TextMeshProUGUI ObjectiveCoinsValue;// link to the ObjectiveCoinsValue text
	[SerializeField] private GameObject ObjectiveGemsReward;     // link to the ObjectiveGemsReward icon
	[SerializeField] private TextMeshProUGUI ObjectiveGemsValue; // link to the ObjectiveGemsValue text

	/*
	 *	Initialize a change object
	 */
	public void InitChange(int type, float value = 0)
	{
		// Stays the key when type is outside 0 to 14, and then no sprite is changed.
		var change = "SPECIAL_GAME_EVENT_NONE";
		switch (type)
		{
			case 0:
				change = "EVENT_CHANGES_MYSTERY";
				ChangeIcon.sprite = ChangesSprites[0];
				break;
			// The value is not transformed here, so a start value of 0.5 prints as "50% " next to
			// the plain overlay from index 0.
			case 1:
                change = "EVENT_CHANGES_PUCKMETER";
				ChangeIcon.sprite = ChangesSprites[1];
				ChangeOverlayIcon.sprite = ChangesOverlaySprites[0];
				break;
			case 2:
                ChangeIcon.sprite = ChangesSprites[2];
				// Multiplier cases turn a factor into its distance from 1. For example, 1.25
				// becomes 0.25 with the up overlay and the MORE key, while 0.75 becomes 1 - 0.75 =
				// 0.25 with the down overlay and the LESS key, and both print "25% ". A factor of
				// exactly 1 takes the LESS branch and gives 0, which drops the percentage.
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_ORANGE_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_ORANGE_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 3:
                change = "EVENT_CHANGES_PUCK";
				ChangeIcon.sprite = ChangesSprites[1];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_PUCK_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_PUCK_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 4:
                ChangeIcon.sprite = ChangesSprites[3];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_GREEN_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_GREEN_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 5:
                ChangeIcon.sprite = ChangesSprites[4];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_RED_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_RED_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 6:
                ChangeIcon.sprite = ChangesSprites[5];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_PURPLE_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_PURPLE_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 7:
                ChangeIcon.sprite = ChangesSprites[6];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_BLUE_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_BLUE_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 8:
                ChangeIcon.sprite = ChangesSprites[7];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_YELLOW_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_YELLOW_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			// Types 9, 12 and 13 print the given value times 100 and set no overlay sprite.
			case 9:
                change = "EVENT_CHANGES_BREAKAWAY";
				ChangeIcon.sprite = ChangesSprites[8];
				break;
			case 10:
                change = "EVENT_CHANGES_SPEC";
				ChangeIcon.sprite = ChangesSprites[8];
				ChangeOverlayIcon.sprite = ChangesOverlaySprites[0];
				break;
			case 11:
                ChangeIcon.sprite = ChangesSprites[9];
				if (value > 1)
				{
					value--;
                    change = "EVENT_CHANGES_ATTACK_MORE";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[1];
				}
				else
				{
					value = 1 - value;
                    change = "EVENT_CHANGES_ATTACK_LESS";
					ChangeOverlayIcon.sprite = ChangesOverlaySprites[2];
				}
				break;
			case 12:
                change = "EVENT_CHANGES_ENERGY";
				ChangeIcon.sprite = ChangesSprites[10];
				break;
			case 13:
                change = "EVENT_CHANGES_CHAMELEON";
				ChangeIcon.sprite = ChangesSprites[11];
				break;
			case 14:
				change = "EVENT_CHANGES_ICE";
				ChangeIcon.sprite = ChangesSprites[12];
				break;
		}

		// The overlay is switched on here only when the image holds a sprite, as the multiplier
		// cases and types 1 and 10 assign. It is never switched off here.
		if (ChangeOverlayIcon.sprite != null)
		{
			ChangeOverlayIcon.gameObject.SetActive(true);
		}
        // For example, a value of 0.25 gives "25% " followed by the localized text, and zero
        // leaves only the text.
        if (value != 0)
            ChangeText.text = (value * 100) + "% " + LocalizationUtil.GetString(change);
        else
            ChangeText.text = LocalizationUtil.GetString(change);

        gameObject.SetActive(true);
	}

    /*
	 *	Initialize an objective object
	 */
	public void InitObjective(Incentive incentive)
	{
		// The incentive type picks the icon, and the same type's ToString name is the localization
		// key for the description. goal is passed into that description as its parameter.
		var objectiveIcon = SpriteUtils.GetObjectiveSprite(incentive.type);

		var goal = incentive.xThreshold;

		ObjectiveIcon.sprite = objectiveIcon;

		// A zero threshold leaves the counter untouched. Otherwise the text and its outline get
		// the same label, so a threshold of 5 gives "x5".
		if (goal != 0)
		{
			ObjectiveAmountText.text = "x" + goal;
			ObjectiveAmountOutline.text = "x" + goal;
			ObjectiveCounter.SetActive(true);
		}

		ObjectiveDescription.text = LocalizationUtil.GetStringWithParams(incentive.type.ToString(), goal);

		// A reward's icon and value are turned on only for a positive amount, so zero leaves them
		// in whatever state they already had.
		if (incentive.coinsReward > 0)
		{
			ObjectiveCoinsReward.SetActive(true);
			ObjectiveCoinsValue.gameObject.SetActive(true);
			ObjectiveCoinsValue.text = incentive.coinsReward.ToString();
		}

		if (incentive.gemsReward > 0)
		{
			ObjectiveGemsReward.SetActive(true);
			ObjectiveGemsValue.gameObject.SetActive(true);
			ObjectiveGemsValue.text = incentive.gemsReward.ToString();
		}

		gameObject.SetActive(true);
	}
}
