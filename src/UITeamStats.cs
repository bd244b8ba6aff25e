/*
 * Shows a lineup's summed attack, defence and energy in three Text fields. Each field is coloured
 * by whether its new total rose, fell or stayed the same against the number shown before. Awake
 * subscribes either UpdateValues or UpdateValuesAlt to UICardsScreen.OnTeamUpdate depending on
 * _useAlt, and OnDestroy unsubscribes both. The two handlers carry out the same steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UITeamStats : MonoBehaviour
{
	public Text _attackValue;
	public Text _defenceValue;
	public Text _energyValue;

	public bool _useAlt;

	public Color _upColor;
	public Color _downColor;

	void Awake()
    {
		if (_useAlt)
        {
			UICardsScreen.OnTeamUpdate += UpdateValuesAlt;
		}
        else
        {
			UICardsScreen.OnTeamUpdate += UpdateValues;
		}
	}

	void OnDestroy()
	{
		// Removing the handler that was never added leaves the event unchanged, so unsubscribing
		// both is harmless.
		UICardsScreen.OnTeamUpdate -= UpdateValues;
		UICardsScreen.OnTeamUpdate -= UpdateValuesAlt;
	}

	//cache former values in case of leadership
	void UpdateValues(List<PlayerInfo> lineup)
	{
		int attack = 0;
		int defence = 0;
		int energy = 0;

        // The previous totals are read back from the displayed text. Text that is not an integer
        // parses as 0, so on the first update any positive total gets _upColor.
        int.TryParse(_attackValue.text, out int formerAttack);
        int.TryParse(_defenceValue.text, out int formerDefence);
        int.TryParse(_energyValue.text, out int formerEnergy);

        foreach (PlayerInfo lp in lineup)
        {
			// Each stat is cast to int before it is added, so if the stats are fractional, values
			// of 2.7 and 3.6 add up to 5 rather than 6.
			attack  += (int)lp.attack;
			defence += (int)lp.defense;
			energy  += (int)lp.health;
		}

        if (_attackValue != null)
        {
            _attackValue.text = attack.ToString();
            // A lower total gets _downColor and a higher one gets _upColor. Equal totals, such as
            // 12 shown and 12 computed, get the fixed Color built on the else line.
            if (formerAttack > attack) _attackValue.color = _downColor;
            else if (formerAttack < attack) _attackValue.color = _upColor;
            else _attackValue.color = new Color(255f, 255f, 255f, 255f);
        }

        if (_defenceValue != null)
        {
            _defenceValue.text = defence.ToString();
            if (formerDefence > defence) _defenceValue.color = _downColor;
            else if (formerDefence < defence) _defenceValue.color = _upColor;
            else _defenceValue.color = new Color(255f, 255f, 255f, 255f);
        }

        if (_energyValue != null)
        {
            _energyValue.text = energy.ToString();
            if (formerEnergy > energy) _energyValue.color = _downColor;
            else if (formerEnergy < energy) _energyValue.color = _upColor;
            else _energyValue.color = new Color(255f, 255f, 255f, 255f);
        }
	}

    //cache former values in case of leadership
    void UpdateValuesAlt(List<PlayerInfo> lineup)
    {
        int attack = 0;
        int defence = 0;
        int energy = 0;

        // Reads back the old totals exactly as UpdateValues does. Non-integer text counts as 0.
        int.TryParse(_attackValue.text, out int formerAttack);
        int.TryParse(_defenceValue.text, out int formerDefence);
        int.TryParse(_energyValue.text, out int formerEnergy);

        foreach (PlayerInfo lp in lineup)
        {
            // Sums the cast stats the same way as UpdateValues, so the totals match whichever
            // handler is subscribed.
            attack += (int)lp.attack;
            defence += (int)lp.defense;
            energy += (int)lp.health;
        }

        if (_attackValue != null)
        {
            _attackValue.text = attack.ToString();
            // The colouring rules are the same as in UpdateValues: falling totals get _downColor,
            // rising totals get _upColor, and equal totals get the fixed Color.
            if (formerAttack > attack) _attackValue.color = _downColor;
            else if (formerAttack < attack) _attackValue.color = _upColor;
            else _attackValue.color = new Color(255f, 255f, 255f, 255f);
        }

        if (_defenceValue != null)
        {
            _defenceValue.text = defence.ToString();
            if (formerDefence > defence) _defenceValue.color = _downColor;
            else if (formerDefence < defence) _defenceValue.color = _upColor;
            else _defenceValue.color = new Color(255f, 255f, 255f, 255f);
        }

        if (_energyValue != null)
        {
            _energyValue.text = energy.ToString();
            if (formerEnergy > energy) _energyValue.color = _downColor;
            else if (formerEnergy < energy) _energyValue.color = _upColor;
            else _energyValue.color = new Color(255f, 255f, 255f, 255f);
        }
    }
}
