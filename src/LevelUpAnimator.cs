/*
 * Animates a card's level-up using only its UI texts: LevelUp adds one to the level label, StatsUp
 * moves the attack, defence and health bonuses into their stat values over ten 0.1-second steps,
 * BoostUp refreshes boost text for goalies only, and Hide closes the popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LevelUpAnimator : MonoBehaviour
{

    public CardBackController Card; 
    public GameObject CardPopUp;

    public void LevelUp()
    {
        // The level exists only as label text, which must parse as an integer or int.Parse throws;
        // "7" becomes "8".
        int level = int.Parse(Card._level.text); 
        level = level +1;
        Card._level.text = level.ToString();
    }

    public void StatsUp()
    {
        float statUpgrade1 = float.Parse(Card._attackUpgradeValue.text);
        float realOffenceValue = float.Parse(Card._offenceValue.text);
        // A tenth of the bonus moves per step, so ten steps move all of it: a bonus of 25 on a
        // value of 100 gives steps of 2.5.
        float upgradeSpeed1 = statUpgrade1 / 10;

        StartCoroutine(InitPlussing(Card._offenceValue, Card._attackUpgradeValue, upgradeSpeed1, statUpgrade1, realOffenceValue));

        float statUpgrade2 = float.Parse(Card._defenceUpgradeValue.text);
        float realDefenceValue = float.Parse(Card._defenceValue.text);
        float upgradeSpeed2 = statUpgrade2 / 10;

        StartCoroutine(InitPlussing(Card._defenceValue, Card._defenceUpgradeValue, upgradeSpeed2, statUpgrade2, realDefenceValue));

        float statUpgrade3 = float.Parse(Card._healthUpgradeValue.text);
        float realHealthValue = float.Parse(Card._healthValue.text);
        float upgradeSpeed3 = statUpgrade3 / 10;

        StartCoroutine(InitPlussing(Card._healthValue, Card._healthUpgradeValue, upgradeSpeed3, statUpgrade3, realHealthValue));
    }

    public void BoostUp()
    {
        PlayerInfo playerInfo = CardPopUp.GetComponent<UIPlayerInfo>()._fePlayerCard._playerInfo;
        if (playerInfo.IsGoalie())
        {
            Card.SetBoostUIText(playerInfo);
        }
    }

    private IEnumerator InitPlussing(Text value, TextMeshProUGUI plus, float speed, float realPlus, float realValue, int i = 10)
    {
        yield return new WaitForSeconds(0.1f);
        realPlus -= speed;
        // Rounding affects only the text; the floats keep their exact totals, so the last step
        // shows +0 and 125.
        float plusBuffer = Mathf.RoundToInt(realPlus);
        plus.text = "+" + plusBuffer.ToString();

        realValue += speed;
        float valueBuffer = Mathf.RoundToInt(realValue);
        value.text = valueBuffer.ToString();
        
        i -= 1;

        if (i > 0)
        {
            StartCoroutine(InitPlussing(value, plus, speed, realPlus, realValue, i));
        }
    }


    public void Hide()
    {
        CardPopUp.SetActive(false);
    }
}
