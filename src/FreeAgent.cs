/*
 * Fills a free-agent card from a PlayerInfo in one Init call. It applies InitValues before reading
 * the player, then sets the portrait, gem color and icon, upgrade card progress, rarity badges and
 * special power. Each part is skipped unless the objects it needs are assigned; owned cards and
 * upgrade costs come from Game.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


//-----------------------------------------------------------------------------------------------------------------
public class FreeAgent : MonoBehaviour {

	public PlayerInfo _playerInfo;
	
	public Image _photo;
	public Image _gemIcon;
	public Image _playerBG;

	public GameObject _commonRarity;
	public GameObject _rareRarity;
	public GameObject _epicRarity;
	public GameObject _legendaryRarity;
	public Image _rarityOutline;
	public GameObject _rarityGlow;

    public Text _levelupText;
    public Slider _levelupSlider;
    public Image _levelupArrow;
	public Image _levelupFill;

	public Image _specPowerBackground;
	public Image _specPowerIcon;

	//=============================================================================================================
	// Data Init
	//=============================================================================================================
	public void Init (PlayerInfo playerInfo){
		_playerInfo = playerInfo;
		_playerInfo.InitValues(1f, 1f, 1f);	// apply tier bonus

	    
	    // The rarity outline reuses the portrait sprite, so both images must be assigned; if no
	    // portrait is found, both keep their old sprites.
	    if (_photo != null && _rarityOutline != null) {
            _photo.gameObject.SetActive(true);
			Sprite portrait = SpriteUtils.GetPortrait(this._playerInfo._idx.ToString());
			if (portrait != null) {
				_photo.sprite = portrait;
				_rarityOutline.sprite = portrait;
			}
		}

        if (_playerBG != null) {
            _playerBG.color = Game.GetColorForGem(_playerInfo._gemType);
        }

		// Players whose base position is G use a fixed gem type value instead of their own gem
		// type for the icon.
		if (_gemIcon != null) {
			_gemIcon.sprite = SpriteUtils.GetGem(Match3Gem.GetSpriteName(_playerInfo._posType == PlayerInfo.ePosType.G ? (eGemType)10 : _playerInfo._gemType, eGemBonusType.None));
		}

		// Requires _levelupFill as well, since it is colored here. With 12 owned of 10 needed, the
		// bar is full, the text reads "12/10" and the arrow and fill turn green; 3 of 10 gives 0.3
		// and blue.
		if (_levelupSlider != null && _levelupText != null && _levelupArrow != null) {
            int count = Game.userInfo.GetRosterCardCount(playerInfo._idx);
			int level = this._playerInfo._level;
            int needed = Game.playerDB.GetUpgradeCardInfo(playerInfo._cardRarity, Mathf.FloorToInt(level)).cards;
            _levelupSlider.value = Mathf.Min(count / (float)needed, 1.0f);
            _levelupText.text = count.ToString() + "/" + needed.ToString();

            if (count >= needed) {
            	_levelupArrow.color = new Color32(147, 217, 66, 255);
				_levelupFill.color = new Color32(147, 217, 66, 255);
            } else {
              	_levelupArrow.color = new Color32(64, 109, 255, 255);
				_levelupFill.color = new Color32(64, 109, 255, 255);
            }
        }

        // Everything is hidden first. Values 0 to 3 pick one badge, any value above 1 adds the
        // outline, and above 3 adds the glow, so rarity 4 shows the outline and glow but no badge.
        if (_commonRarity != null && _rareRarity != null && _epicRarity != null && _legendaryRarity != null && _rarityOutline != null && _rarityGlow != null) {
            _commonRarity.SetActive(false);
            _rareRarity.SetActive(false);
            _epicRarity.SetActive(false);
            _legendaryRarity.SetActive(false);
            _rarityOutline.gameObject.SetActive(false);
            _rarityGlow.SetActive(false);

            if (_playerInfo._cardRarity == 0) {
                _commonRarity.SetActive(true);
            }

            if (_playerInfo._cardRarity == 1) {
                _rareRarity.SetActive(true);
            }

            if (_playerInfo._cardRarity == 2) {
                _epicRarity.SetActive(true);
            }

            if (_playerInfo._cardRarity == 3) {
                _legendaryRarity.SetActive(true);
            }

            if (_playerInfo._cardRarity > 1) {
                _rarityOutline.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity > 3) {
                _rarityGlow.SetActive(true);
            }
        }

		// The background color and icon both come from the player's powerup, and both images must
		// be assigned.
		if (_specPowerBackground != null && _specPowerIcon != null) {
			_specPowerBackground.color = SpriteUtils.GetPowerupColor(_playerInfo);
            _specPowerIcon.sprite = SpriteUtils.GetPowerupSprite(_playerInfo);
        }
	}
}
