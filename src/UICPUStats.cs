/*
 * Shows the summed attack, defense and health of the CPU lineup whenever FeLineup raises
 * OnCPUUpdate. The handler is added in Awake and removed in OnDestroy so the static event stops
 * calling this object once it is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Grabs the CPU lineup and prints the attack, defence, and energy
/// </summary>
public class UICPUStats : MonoBehaviour {

    public Text _attackValue;
    public Text _defenceValue;
    public Text _energyValue;

    private void Awake()
    {
        FeLineup.OnCPUUpdate += UpdateValues;
    }

    private void OnDestroy()
    {
        FeLineup.OnCPUUpdate -= UpdateValues;
    }

    /// <summary>
    /// Each stat is cast to int before it is added; an empty lineup shows 0, and any label left
    /// unassigned is skipped.
    /// </summary>
    void UpdateValues(System.Collections.Generic.List<PlayerInfo> lineup)
    {
        int att = 0, defen = 0, heal = 0;
        foreach (var playerInfo in lineup)
        {
            att += (int)playerInfo._attack;
            defen += (int)playerInfo._defense;
            heal += (int)playerInfo._health;
        }
        if(_attackValue!=null) _attackValue.text = att.ToString();
        if (_defenceValue != null) _defenceValue.text = defen.ToString();
        if (_energyValue != null) _energyValue.text = heal.ToString();
    }

}
