/*
 * Fills the back face of a player card from a PlayerInfo: names, level, stats, boost badges,
 * portrait, rarity art, special-ability text and level cap. Init is the entry point and must run
 * before OpenBoostInfoPanel, because Init stores the boost value and attribute name that the popup
 * reads. For goalies, Init hands the ability text to SetBoostUIText, which builds a parameterized
 * debuff message with the help of GetBoostedType. Other positions get a text looked up from their
 * powerup type. When the card is upgradeable, Init also shows the per-stat gains and moves the
 * stat columns from x 741 to x 639.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardBackController : MonoBehaviour
{
    public Text _firstName;
    public Text _lastName;
    public Text _position;

    public Image _photo;

    //Stats
    [Header("Stats")]
    public Text _level;
    public Text _offenceValue;
    public Text _defenceValue;
    public Text _healthValue;

    
    //For rearranging
    public RectTransform _offencePos;
    public RectTransform _defencePos;
    public RectTransform _healthPos;

    public Text _specialAbilityTitle; //unused
    public Text _specialAbiltiy;
    public Text _cardType;

    public Image _cardBG;
    public Image _gemAbility;
    public Image _gem;
    public TMPro.TextMeshProUGUI _boostValue;

    //card background
    public Image _topBG;
    public Image _bottomBG;

    public Text _levelCap;

    [Header("Upgrade Values")]
    public GameObject _upgradeWrapper;
    public TMPro.TextMeshProUGUI _attackUpgradeValue;
    public TMPro.TextMeshProUGUI _defenceUpgradeValue;
    public TMPro.TextMeshProUGUI _healthUpgradeValue;
    public TMPro.TextMeshProUGUI _levelUpgrade;

    [Header("Boost values")]
    public string _healthBoostText;
    public string _defenseBoostText;
    public string _attackBoostText;

    public GameObject _healthBoostIndicator;
    public GameObject _attackBoostIndicator;
    public GameObject _defenseBoostIndicator;

    [Header("Rarity Images")]
    [SerializeField] private GameObject common;
    [SerializeField] private GameObject rare;
    [SerializeField] private GameObject epic;
    [SerializeField] private GameObject legendary;

    [SerializeField] private GameObject commonBackground;
    [SerializeField] private GameObject rareBackground;
    [SerializeField] private GameObject epicBackground;
    [SerializeField] private GameObject legendaryBackground;

    /// <summary>
    /// Localization keys for the rarity label, indexed by _cardRarity, so rarity 2 shows the text
    /// for "EPIC"; Init needs _cardRarity within 0–3 to index this array.
    /// </summary>
    public string[] _cardTypes = new string[]{ "COMMON", "RARE", "EPIC", "LEGENDARY" };

    /// <summary>
    /// Value and localized attribute name read by OpenBoostInfoPanel. Init sets them only for a
    /// positive boost, checking health, then defense, then attack, so when several boosts are
    /// positive the attack one wins.
    /// </summary>
    private string playerBoostValue;
    private string playerBoostAttr;

    private Dictionary<int, Color> rarityColors = new Dictionary<int, Color>{
                    { 0, new Color(0.77f, 0.52f, 0.25f) },
                    { 1, new Color(1f, 1f, 1f) },
                    { 2, new Color(1f, 0.87f, 0f) },
                    { 3, new Color(0.67f, 0.92f, 1f) }
                };

    /// <summary>
    /// Every step writes straight into the assigned UI elements, so calling Init for another player
    /// repaints the same card. References checked for null here are optional. The rest, such as
    /// _cardType, _topBG and the position transforms, are used without a check.
    /// </summary>
    public void Init(PlayerInfo playerInfo, bool isUpgradeable = false)
    {
        // The upgrade panel starts hidden and is shown again only in the isUpgradeable branch, so
        // reusing the card for a non-upgradeable player hides it.
        _upgradeWrapper.SetActive(false);
        _cardBG.color = Game.GetColorForGem(playerInfo._gemType); //gettin card bg color

        // _level is zero-based; a stored 4 displays as 5.
        _level.text = (playerInfo._level + 1).ToString();
        _firstName.text = playerInfo._firstName;
        _lastName.text = playerInfo._lastName;
        _offenceValue.text = playerInfo.attack.ToString();
        _defenceValue.text = playerInfo.defense.ToString();
        _healthValue.text = playerInfo.health.ToString();

        // These public strings are rebuilt on every Init, so any text set in the Inspector is
        // replaced; for example, healthBoost 3 gives "+3".
        _healthBoostText = "+" + playerInfo.healthBoost.ToString();
        _attackBoostText = "+" + playerInfo.attackBoost.ToString();
        _defenseBoostText = "+" + playerInfo.defenseBoost.ToString();

        if(_healthBoostIndicator != null)
        {
            // Passing true includes inactive children, so the label is found and written even
            // while the indicator is still hidden from an earlier card.
            _healthBoostIndicator.GetComponentInChildren<Text>(true).text = _healthBoostText;
            // Shown only for a strictly positive boost; zero or negative hides it.
            _healthBoostIndicator.SetActive(playerInfo.healthBoost > 0);
            if(playerInfo.healthBoost > 0)
            {
                playerBoostValue = playerInfo.healthBoost.ToString();
                playerBoostAttr =  LocalizationUtil.GetString("ABILITY_HEALTH");
            }
        }
        if (_defenseBoostIndicator != null)
        {
            _defenseBoostIndicator.GetComponentInChildren<Text>(true).text = _defenseBoostText;
            _defenseBoostIndicator.SetActive(playerInfo.defenseBoost > 0);
            if (playerInfo.defenseBoost > 0)
            {
                playerBoostValue = playerInfo.defenseBoost.ToString();
                playerBoostAttr = LocalizationUtil.GetString("ABILITY_DEFENSE");
            }
        }
        if (_attackBoostIndicator != null)
        {
            _attackBoostIndicator.GetComponentInChildren<Text>(true).text = _attackBoostText;
            _attackBoostIndicator.SetActive(playerInfo.attackBoost > 0);
            if (playerInfo.attackBoost > 0)
            {
                playerBoostValue = playerInfo.attackBoost.ToString();
                playerBoostAttr = LocalizationUtil.GetString("ABILITY_ATTACK");
            }
        }

        if(_photo != null)
        {
            // The portrait is looked up by the player's _idx as a string; when no sprite is found,
            // the image keeps whatever sprite it already had.
            Sprite portierSprite = SpriteUtils.GetPortrait(playerInfo._idx.ToString());
            if (portierSprite != null)
            {
                _photo.sprite = portierSprite;
            }
        }
        

        _cardType.text = LocalizationUtil.GetString(_cardTypes[playerInfo._cardRarity]);

        _position.text = playerInfo._posType.ToString();

        // The top and bottom bands share the body colour; all three come from the gem type.
        _topBG.color = Game.GetColorForGem(playerInfo._gemType); //gettin card top bg
        _bottomBG.color = Game.GetColorForGem(playerInfo._gemType); //gettin card bottom bg

        if (isUpgradeable)
        {
            _upgradeWrapper.SetActive(true);

            // Expects the keys "defence", "attack" and "health"; a missing key throws
            // KeyNotFoundException.
            Dictionary<string, float> upgrades = playerInfo.GetUpgradeValues();

            float defUpgrade = upgrades["defence"] - playerInfo._defense;
            // Each gain is the upgraded value minus the stored base field. For example, an
            // upgraded attack of 57.8 truncates to 57, and with _attack 50 the label reads "+7".
            float attUpgrade = (int)upgrades["attack"] - playerInfo._attack;
            float hpUpgrade = (int)upgrades["health"] - playerInfo._health;

            //altering displayed values positions
            _offencePos.localPosition = new Vector3(639f, _offencePos.localPosition.y, _offencePos.localPosition.z);
            _defencePos.localPosition = new Vector3(639f, _defencePos.localPosition.y, _defencePos.localPosition.z);
            _healthPos.localPosition = new Vector3(639f, _healthPos.localPosition.y, _healthPos.localPosition.z);

            _attackUpgradeValue.text = "+" + attUpgrade.ToString();
            _defenceUpgradeValue.text = "+" + defUpgrade.ToString();
            _healthUpgradeValue.text = "+" + hpUpgrade.ToString();

            _levelUpgrade.text = "+1";
        }
        else // moving values where they were originally
        {
            _offencePos.localPosition = new Vector3(741f, _offencePos.localPosition.y, _offencePos.localPosition.z);
            _defencePos.localPosition = new Vector3(741f, _defencePos.localPosition.y, _defencePos.localPosition.z);
            _healthPos.localPosition = new Vector3(741f, _healthPos.localPosition.y, _healthPos.localPosition.z);
        }

        // Goalies show a boost/debuff sentence built by SetBoostUIText; every other position shows
        // its powerup description with the boost number hidden.
        if (playerInfo._posType == PlayerInfo.ePosType.G)
        {
            SetBoostUIText(playerInfo);
        }
        else
        {
            if (playerInfo._powerupType == PlayerInfo.ePowerupType.AddColor)
            {
                _boostValue.gameObject.SetActive(false);
                // _minPowerupValue is read as a gem type and combined into a localization key of
                // the form "ADDCOLOR_" plus the gem name.
                eGemType gem = (eGemType)playerInfo._minPowerupValue;
                string glocID = playerInfo._powerupType.ToString().ToUpper() + "_" + gem.ToString().ToUpper();
                _specialAbiltiy.text = LocalizationUtil.GetString(glocID);
            }
            else
            {
                _boostValue.gameObject.SetActive(false);
                // The key is the upper-cased enum name after a fixed prefix; for example,
                // ExplodeRow gives "POWERUPCARD_EXPLODEROW".
                string glocID = "POWERUPCARD_" + playerInfo._powerupType.ToString().ToUpper();
                _specialAbiltiy.text = LocalizationUtil.GetString(glocID);
            }
        }

        if (_gemAbility != null)
        {
            _gemAbility.sprite = SpriteUtils.GetPowerupSprite(playerInfo);
        }

        // Rarity art is touched only when all eight objects are assigned. All are hidden first,
        // and then the pair matching _cardRarity 0–3 is shown, so any other rarity leaves none
        // visible.
        if(common != null && rare != null && epic != null && legendary != null && commonBackground != null && rareBackground != null && epicBackground != null && legendaryBackground != null)
        {
            commonBackground.gameObject.SetActive(false);
            rareBackground.gameObject.SetActive(false);
            epicBackground.gameObject.SetActive(false);
            legendaryBackground.gameObject.SetActive(false);

            common.gameObject.SetActive(false);
            rare.gameObject.SetActive(false);
            epic.gameObject.SetActive(false);
            legendary.gameObject.SetActive(false);

            if (playerInfo._cardRarity == 0)
            {
                common.gameObject.SetActive(true);
                commonBackground.gameObject.SetActive(true);
            }

            if (playerInfo._cardRarity == 1)
            {
                rare.gameObject.SetActive(true);
                rareBackground.gameObject.SetActive(true);
            }

            if (playerInfo._cardRarity == 2)
            {
                epic.gameObject.SetActive(true);
                epicBackground.gameObject.SetActive(true);
            }

            if (playerInfo._cardRarity == 3)
            {
                legendary.gameObject.SetActive(true);
                legendaryBackground.gameObject.SetActive(true);
            }
        }

        if(_levelCap != null)
        {
            // The cap depends on both the user's highest unlocked map index and the card's rarity,
            // so the same card can show a different cap as that index changes.
            _levelCap.text = ( Game.mapScheduleManager.GetLevelCap(Game.userInfo.hiUnlockedMapIdx, playerInfo._cardRarity) ).ToString();
        }
    }

    /// <summary>
    /// Builds the goalie ability text from boostedAttribute and boostedStrength. An attribute other
    /// than Attack, Defense or Health leaves both the attribute name and the value empty, so the
    /// message gets empty parameters and the badge shows a bare "+".
    /// </summary>
    public void SetBoostUIText(PlayerInfo playerInfo)
    {
        PlayerInfo.eBoostType boostedAttribute = playerInfo.boostedAttribute;
        int boostedStrength = playerInfo.boostedStrength;
        string boostedKeyAttr = string.Empty;
        string boostedValue = string.Empty;
        if (boostedAttribute == PlayerInfo.eBoostType.Attack)
        {
            boostedKeyAttr = LocalizationUtil.GetString("ABILITY_ATTACK");
            boostedValue = boostedStrength.ToString();
        }
        else if (boostedAttribute == PlayerInfo.eBoostType.Defense)
        {
            boostedKeyAttr = LocalizationUtil.GetString("ABILITY_DEFENSE");
            boostedValue = boostedStrength.ToString();
        }
        else if(boostedAttribute == PlayerInfo.eBoostType.Health)
        {
            boostedKeyAttr = LocalizationUtil.GetString("ABILITY_HEALTH");
            boostedValue = boostedStrength.ToString();
        }

        // The boost number is shown only when both the gem ability image and the label are
        // assigned.
        if (_gemAbility != null && _boostValue != null)
        {
            _boostValue.gameObject.SetActive(true);
            _boostValue.text = "+" + boostedValue;
        }

        // _minPowerupValue is read here as the gem type being debuffed; for example, 3 gives the
        // key "CARDTYPE_GT_SNIPER".
        string debuffgemKeyAttr = LocalizationUtil.GetString("CARDTYPE_GT_" + GetBoostedType(playerInfo._minPowerupValue));
        var keymsg = "POWERUPCARD_DEBUFF";
        // Parameters are passed in this order: strength, boosted attribute name, then the debuffed
        // gem type name.
        string[] paramargs = new string[] { boostedValue, boostedKeyAttr, debuffgemKeyAttr };

        this._specialAbiltiy.text = LocalizationUtil.GetStringWithParams(keymsg, paramargs);
    }

    /// <summary>
    /// Maps a debuff gem number 1–5 to the suffix of a CARDTYPE_GT_ localization key; any other
    /// number returns an empty suffix.
    /// </summary>
    string GetBoostedType(int gemType)
    {
        switch(gemType)
        {
            case 1:
                return "DEFENSE";
               
            case 2:
                return "PUCKHANDLING";
                

            case 3:
                return "SNIPER";
               
            case 4:
                return "PASSING";
                
            case 5:
                return "TOUGHNESS";
                
            default:
                return string.Empty;
               
        }
    }

    eGemType GetPowerupGem(PlayerInfo.ePowerupType PowerupGem) {
        if (PowerupGem == PlayerInfo.ePowerupType.Debuff) {
            return eGemType.GoalieMask;
        } else if (PowerupGem == PlayerInfo.ePowerupType.BoardDefense) {
            return eGemType.Defense;
        } else if (PowerupGem == PlayerInfo.ePowerupType.AddAttackCounter) {
            return eGemType.Defense;
        } else if (PowerupGem == PlayerInfo.ePowerupType.KillOpponent) {
            return eGemType.Toughness;
        } else if (PowerupGem == PlayerInfo.ePowerupType.AttackNow) {
            return eGemType.Toughness;
        } else if (PowerupGem == PlayerInfo.ePowerupType.AddPucks) {
            return eGemType.Puck;
        } else if (PowerupGem == PlayerInfo.ePowerupType.AddEnergy) {
            return eGemType.Heart;
        } else if (PowerupGem == PlayerInfo.ePowerupType.BoardShuffle) {
            return eGemType.Defense;
        } else if (PowerupGem == PlayerInfo.ePowerupType.ExplodeGems) {
            return eGemType.Sniper;
        } else if (PowerupGem == PlayerInfo.ePowerupType.ExplodeRow) {
            return eGemType.PuckHandling;
        } else if (PowerupGem == PlayerInfo.ePowerupType.ExplodeColumn) {
            return eGemType.Passing;
        }

        return eGemType.Defense;
    }

    /// <summary>
    /// Shows a popup built from the boost attribute and value stored by Init. If Init found no
    /// positive boost, it did not assign them, and the message uses whatever those fields hold.
    /// </summary>
    public void OpenBoostInfoPanel()
    {
        // The attribute name comes first here, then the value, which is the reverse of the debuff
        // message order in SetBoostUIText.
        string[] paramargs = new string[] { playerBoostAttr, playerBoostValue };
        string message = LocalizationUtil.GetStringWithParams("GOALIE_BOOST_MESSAGE", paramargs);

        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GOALIE_BOOST_LABEL"), message);
    }

    
}
