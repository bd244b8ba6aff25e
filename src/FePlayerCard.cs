/*
 * Fills a player card UI from a PlayerInfo and handles presses on it. Init and DelegateInit set
 * the portrait, gem colors, names, level, rarity badges, upgrade progress and a power badge,
 * reading roster counts, coins and upgrade costs from Game. A static field tracks the one card
 * whose contextual menu is open, so opening a menu on one card closes it on the other. Presses are
 * routed by parent: a cards screen gets swapping or the menu, and a delegate gets them under a
 * challenge lineup. An optional level cap makes the upgrade checks use the roster copy's level
 * instead of this card's own.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


//-----------------------------------------------------------------------------------------------------------------
public class FePlayerCard : MonoBehaviour {

	/// <summary>
	/// Player shown on the card; set by Init and read by the press handlers, pos, power and the
	/// upgrade checks.
	/// </summary>
	public PlayerInfo _playerInfo;

	public Image _photo;
	public Image _border;
	public Image _gemIcon;
	public Image _playerBG;
	public Image _levelupImage;
	public GameObject _glowEffectObj;
	//
	// the next few attributes are for refactoring of the cards to make them the 
	// same size regardless of whether the card is showing a filled progress bar or not
	// (or previously not there)
	public bool _showLevelUpStatus = true;	// default true = same as before this change
	/// <summary>
	/// NameCard is moved and the two bottom frames swapped only when the level-up status is hidden
	/// (see Init).
	/// </summary>
	public Transform NameCard;
	public GameObject BottomFrame;
	public GameObject BottomFrameNoProgress;

	public Text _firstName;
	public Text _lastName;
	public Text _levelText;
	public Text _posText;
	public Text _PowerupType;

	public Image _disabledMask;
	
	/// <summary>
	/// One badge per rarity value 0 to 3; rarity and rarityNoProgress are extra frames shown for
	/// rarity above 1. All six must be assigned for Init to touch any of them.
	/// </summary>
	[SerializeField]  GameObject commonRarity;
	[SerializeField]  GameObject rareRarity;
	[SerializeField]  GameObject epicRarity;
	[SerializeField]  GameObject legendaryRarity;
	[SerializeField]  GameObject rarity;
	[SerializeField]  GameObject rarityNoProgress;


    /// <summary>
    /// When _levelupStatus is assigned, Init also needs _levelupSlider and _levelupText and fills
    /// them even if the block is hidden.
    /// </summary>
    public GameObject _levelupStatus;
    public Text _levelupText;
    public Slider _levelupSlider;

    /// <summary>
    /// Fallback position and power returned by pos and power when no player with a non-negative
    /// index is set.
    /// </summary>
    public PlayerInfo.ePosType _pos;
	public PlayerInfo.ePowerupType _power;

	public GameObject _contextualMenuObj;
	public Text _infoBtnText;
	public GameObject _useBtnObj;
	public Text _useBtnText;

	/// <summary>
	/// Pressing this card in swap mode cancels the swap instead of swapping it into the lineup.
	/// </summary>
	public bool _isSwapCard;
	public bool _openPostion;
	[SerializeField]  Material material;
	/// <summary>
	/// Images that get their own copy of material, and whose "_isEffectOn" float is set, while an
	/// upgrade is affordable.
	/// </summary>
	[SerializeField]  List<Image> sheenMaterial = new List<Image>();
	/// <summary>
	/// Makes sure the material copies are created only once per card, however often Init runs.
	/// </summary>
	bool materialAlreadySet;
	Coroutine UpgradeAnimation;
	/// <summary>
	/// Stops Init from starting a second UpgradeIndicator coroutine while one is tracked in
	/// UpgradeAnimation.
	/// </summary>
	bool isUpgradeAnimating;

	/// <summary>
	/// Free-agent cards open the info popup on any press and skip the other press handling.
	/// </summary>
	public bool _isFreeAgent;
    public Image _levelBarFill;

	public GameObject _specPower;
	public Image _specPowerIcon;
	/// <summary>
	/// Either flag shows the _specPower badge; when both are set, the CPU attack branch runs last
	/// and its look wins.
	/// </summary>
	public bool _isShowSpecPower;
	public bool _isShowCPUAttack;

	private Animation cacheAnimation;
	/// <summary>
	/// Finds the Animation component on first use and caches it; if the object has none, the play
	/// and stop methods do nothing.
	/// </summary>
	public Animation CacheAnimation {
		get {
			if (cacheAnimation == null){
				cacheAnimation = GetComponent<Animation>();
			}
			return cacheAnimation;
		}
	}
	
	/// <summary>
	/// Anchored positions of the child objects, keyed by child name, saved before the animation
	/// plays and restored when it stops.
	/// </summary>
	private Dictionary<string,Vector3> childPositions = new Dictionary<string, Vector3>();
	/// <summary>
	/// Saves a child's position only if its name is not stored yet, so playing again before a stop
	/// keeps the first saved layout, and children with the same name share one entry.
	/// </summary>
	public void PlayAnimation(){
		if (CacheAnimation != null){
			foreach (Transform child in this.transform){
				if (!childPositions.ContainsKey(child.name)){
					childPositions.Add(child.name,(child as RectTransform).anchoredPosition);
				}
			}
			CacheAnimation.Play();
		}
	}
	
	/// <summary>
	/// Puts every child whose name was saved back where it was, then clears the store so the next
	/// play records positions again.
	/// </summary>
	public void StopAnimation(){
		if (CacheAnimation != null){
			CacheAnimation.Stop();
			if(childPositions.Count >0){
				foreach (Transform child in this.transform){
					if (childPositions.ContainsKey(child.name)){
						(child as RectTransform).anchoredPosition = childPositions[child.name];
					}
				}
				childPositions.Clear();
			}
		}
	}


	//=============================================================================================================
	// Data Init
	//=============================================================================================================
	public void DelegateInit(PlayerInfo playerInfo, IFePlayerCard @delegate, bool showLevelUpStatus = true, bool isLevelCapped = false) {
		_delegate = @delegate;
		Init(playerInfo, showLevelUpStatus, isLevelCapped);
	}

	/// <summary>
	/// Can be called again on the same card to show another player; the flags set here also drive
	/// isUpgradeReady and hasCoinsForUpgrade.
	/// </summary>
	public void Init(PlayerInfo playerInfo, bool showLevelUpStatus = true, bool isLevelCapped = false){
		_playerInfo = playerInfo;
		_showLevelUpStatus = showLevelUpStatus;
		_isLevelCapped = isLevelCapped;

	    if (_photo != null) {
            _photo.gameObject.SetActive(true);
			// Portraits are looked up by the player's index as text; if none is found, the
			// previous sprite stays.
			Sprite portrait = SpriteUtils.GetPortrait(this._playerInfo._idx.ToString());
			if (portrait != null){
				_photo.sprite = portrait;
			}
		}

		if (_border != null) {
            _border.color = Game.GetColorForGem(_playerInfo._gemType);
        }

        if (_playerBG != null) {
            _playerBG.color = Game.GetColorForGem(_playerInfo._gemType);
        }

		if (_gemIcon != null) {
			// Players whose base position is G use a fixed gem type value instead of their own gem
			// type for the icon.
			_gemIcon.sprite = SpriteUtils.GetGem(Match3Gem.GetSpriteName(_playerInfo._posType == PlayerInfo.ePosType.G ? (eGemType)10 : _playerInfo._gemType, eGemBonusType.None));
		}

		if (_glowEffectObj != null) {
			_glowEffectObj.GetComponent<Image>().color = Game.GetColorForGem(_playerInfo._gemType);
		}
        if (_levelupStatus != null) {
            _levelupStatus.SetActive(_showLevelUpStatus);
            int count = Game.userInfo.GetRosterCardCount(playerInfo._idx);
			int level = this._playerInfo._level;
			// With a level cap, the roster copy's level sets the cost, which requires the player
			// to be in the roster.
			if (this._isLevelCapped){
				PlayerInfo playerLevelCapped = Game.userInfo.GetRosterPlayerByIdx(this._playerInfo._idx).Clone();
				level = playerLevelCapped._level;
			}
            int needed = Game.playerDB.GetUpgradeCardInfo(playerInfo._cardRarity, Mathf.FloorToInt(level)).cards;
            // The bar is clamped at full once enough cards are owned: 3 owned of 10 needed gives
            // 0.3 and "3/10", while 12 of 10 gives 1 and "12/10".
            _levelupSlider.value = Mathf.Min(count / (float)needed, 1.0f);
            _levelupText.text = count.ToString() + "/" + needed.ToString();


			// Swaps to the frame without a progress bar and moves NameCard to a fixed height so
			// the card keeps its size; BottomFrameNoProgress and NameCard must be assigned too.
			if(!_showLevelUpStatus && BottomFrame != null)
			{
				BottomFrame.SetActive(false);
				BottomFrameNoProgress.SetActive(true);
				
				//reposition the NameCard since there is no longer a progress bar there...
				Vector3 nameBarPos = NameCard.localPosition;
				nameBarPos.y = -154;
				NameCard.localPosition = nameBarPos;
			}

        }

        _firstName.text = _playerInfo._firstName;
        // Uses the first character of the first name as an initial, so "Sam" and "Reed" give "S.
        // Reed"; the first name must not be empty.
        _lastName.text = _playerInfo._firstName[0] + ". " + _playerInfo._lastName;

		if (_glowEffectObj != null) {
			_glowEffectObj.SetActive(false);
		}

		if (_levelText != null) {
		    // Stored levels start at 0, so level 0 is shown as "1".
		    _levelText.text = (Mathf.FloorToInt(_playerInfo._level) + 1).ToString();
        }

		// selection indicator
		ShowContextualMenu(false);

		if (_posText) {
			// Shows the current position, which can differ from the base position in _posType.
			_posText.text = _playerInfo.currentPosType.ToString();
			if (_playerInfo._posType != _playerInfo.currentPosType) {
			}
		}
		
		if (_PowerupType) {
			_PowerupType.text = _playerInfo._powerupType.ToString();
			if (_playerInfo._currentPowerupType != _playerInfo.currentPowerupType) {
			}
		}

        // Show animated indicator for a card if the necessary cards and coins are available.
		if (isUpgradeReady && _levelupImage != null)
        {
           // The arrow bobs, the sheen turns on and the colors turn green only when coins are
           // enough as well; with enough cards but too few coins the arrow is shown without these
           // changes.
           if (hasCoinsForUpgrade)
            {
				if (!isUpgradeAnimating){
					UpgradeAnimation = StartCoroutine(UpgradeIndicator());
					isUpgradeAnimating = true;
				}

				// Each image gets a new Material copied from material, so setting the effect float
				// changes only this card's images.
				if (!materialAlreadySet)
				{
					if (material!=null)
						sheenMaterial.ForEach(r=> r.material = new Material(material));

					materialAlreadySet = true;
				}

                _levelupImage.color = new Color32(147, 217, 66, 255);
				
				if (_levelBarFill!=null)
				_levelBarFill.color = new Color32(147, 217, 66, 255);
				
				if (material!=null)
				sheenMaterial.ForEach(r=> r.material.SetFloat("_isEffectOn",1));
            }
            // The arrow is shown whenever enough cards are owned, whether or not the coins are
            // enough.
            _levelupImage.gameObject.SetActive(true);
        }
        else if (_levelupImage != null)
        {
			// Not ready: stops any bobbing coroutine and goes back to blue with no sheen material.
			if (isUpgradeAnimating)
			{
				if (UpgradeAnimation != null)
					StopCoroutine(UpgradeAnimation);
				UpgradeAnimation = null;
				isUpgradeAnimating=false;
			}

            _levelupImage.color = new Color32(64, 109, 255, 255);

			if (_levelBarFill!=null)
				_levelBarFill.color = new Color32(64, 109, 255, 255);

			sheenMaterial.ForEach(r=> r.material = null);
    }

    // Every badge is hidden first, so a reused card never shows the previous player's rarity.
    // Rarity 2 shows the epic badge plus both frames; rarity 0 shows only the common badge.
    if (commonRarity != null && rareRarity != null && epicRarity != null && legendaryRarity != null && rarity != null && rarityNoProgress != null) {
            commonRarity.gameObject.SetActive(false);
            rareRarity.gameObject.SetActive(false);
            epicRarity.gameObject.SetActive(false);
            legendaryRarity.gameObject.SetActive(false);
            rarity.gameObject.SetActive(false);
            rarityNoProgress.gameObject.SetActive(false);

            if (_playerInfo._cardRarity == 0) {
                commonRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 1) {
                rareRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 2) {
                epicRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 3) {
                legendaryRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity > 1) {
                rarity.gameObject.SetActive(true);
                rarityNoProgress.gameObject.SetActive(true);
            }

        }

		if (_isShowSpecPower && _specPower != null && _specPowerIcon != null) {
            _specPower.SetActive(true);
            Image bg = _specPower.GetComponent<Image>();
			bg.color = SpriteUtils.GetPowerupColor(_playerInfo);
            _specPowerIcon.sprite = SpriteUtils.GetPowerupSprite(_playerInfo);
        }

		// Runs after the power branch, so with both flags set the red CPU look replaces it; if the
		// player has no CPU attack sprite, the badge is hidden again.
		if (_isShowCPUAttack && _specPower != null && _specPowerIcon != null) {
			_specPower.SetActive(true);
			Image bg = _specPower.GetComponent<Image>();
			bg.color = new Color32(249, 29, 29, 255);
			if (SpriteUtils.GetCpuAttackSprite(_playerInfo) != null) {
				_specPowerIcon.sprite = SpriteUtils.GetCpuAttackSprite(_playerInfo);
			} else {
				_specPower.SetActive(false);
			}
        }

        _playerInfo.InitValues(1f, 1f, 1f);	// apply tier bonus
	}

	//=============================================================================================================
	private void OnDisable() {
		// Closing the menu on disable also clears the shared selection.
		ShowContextualMenu(false);
	}

	//=============================================================================================================
	public PlayerInfo.ePosType pos {
		get {
			if (_playerInfo != null && _playerInfo._idx >= 0) {
				return _playerInfo.currentPosType;
			}
			return _pos;
		}
	}
	/// <summary>
	/// Same rule as pos, with _power as the fallback.
	/// </summary>
	public PlayerInfo.ePowerupType power {
		get {
			if (_playerInfo != null && _playerInfo._idx >= 0) {
				return _playerInfo.currentPowerupType;
			}
			return _power;
		}
	}

	//=============================================================================================================
	public bool isUpgradeReady {
		// True when the roster holds at least as many cards of this player as the next upgrade
		// needs for its rarity and level. UpgradeIndicator reads this every frame.
		get {
			if (this._isLevelCapped == false){
				return Game.userInfo.GetRosterCardCount(_playerInfo._idx) >= Game.playerDB.GetUpgradeCardInfo(_playerInfo._cardRarity, Mathf.FloorToInt(_playerInfo._level)).cards;	
			}else{
				PlayerInfo playerLevelCapped = Game.userInfo.GetRosterPlayerByIdx(this._playerInfo._idx).Clone();
				return Game.userInfo.GetRosterCardCount(_playerInfo._idx) >= Game.playerDB.GetUpgradeCardInfo(_playerInfo._cardRarity, Mathf.FloorToInt(playerLevelCapped._level)).cards;
			}
		}
	}

	public bool hasCoinsForUpgrade {
		// Same choice of level as isUpgradeReady, but it compares the user's coins with the
		// upgrade's coin cost.
		get {
			if (this._isLevelCapped == false){
				return Game.userInfo.coins >= Game.playerDB.GetUpgradeCardInfo(_playerInfo._cardRarity, Mathf.FloorToInt(_playerInfo._level)).coins;
			}else{
				PlayerInfo playerLevelCapped = Game.userInfo.GetRosterPlayerByIdx(this._playerInfo._idx).Clone();
				return Game.userInfo.coins >= Game.playerDB.GetUpgradeCardInfo(_playerInfo._cardRarity, Mathf.FloorToInt(playerLevelCapped._level)).coins;
			}
		}
	}
	
	//=============================================================================================================
	public void OnPressed() {

		// if the player card is a free agent, show the player info popup
		if (_isFreeAgent) {
			Game.mainScreen._playerInfoPopup.Show(this);
			return;
		}

		// lineup, do nothing
		if (GetComponentInParent<FeLineup>() != null) {

		} else if (GetComponentInParent<UICardsScreen>()) {
			// Inside the cards screen, swap mode swaps this player into the lineup, or cancels
			// when this is the card being swapped; otherwise a press toggles the menu.
			if (Game.mainScreen._cardsScreen.IsSwapMode()) {
		    	if (_isSwapCard) {
					Game.mainScreen._cardsScreen.CancelSwapPlayers();
				} else {
		        	Game.mainScreen._cardsScreen.SwapCardToLineup(_playerInfo);
	        	}
	    	} else {
				ShowContextualMenu(!isContextualMenuShowing);
			}
		} 
		else if (GetComponentInParent<ChallengeSelectLineup>() && _delegate != null)
		{
			// Reached only under a ChallengeSelectLineup with a delegate set.
			_delegate.DidSelectPlayer(this);
		}
	}

	//=============================================================================================================
	public void ShowContextualMenu(bool show, IEnumerable<PlayerInfo> selectedPlayers = null) {
		// Does nothing if the card has no menu object. Showing makes this card the shared
		// selection and closes the menu on any other selected card, so only one menu is open at a
		// time.
		if (_contextualMenuObj != null) {
			_contextualMenuObj.SetActive(show);
			
			if (show) {
				_glowEffectObj.SetActive(true);
				if (_infoBtnText != null) {
					// The info button reads UPGRADE only when both cards and coins are enough.
					if (isUpgradeReady == true && hasCoinsForUpgrade == true)
					{
						_infoBtnText.text = LocalizationUtil.GetString("UPGRADE");
					}else
					{							
						_infoBtnText.text = LocalizationUtil.GetString("INFO");
					}
				}
				if (_useBtnObj != null) {

					// Uses the given selection when one is passed, else the user's saved lineup; a
					// player already in it gets no Use button.
					IEnumerable<PlayerInfo> lineup = selectedPlayers ?? Game.userInfo.lineup;
					if (lineup.Any(x => x._idx == _playerInfo._idx)) {
						_useBtnObj.SetActive(false);	// hide Use button if currently on the line up
					} else {
						_useBtnObj.SetActive(true);

						if (_useBtnText != null) {
								_useBtnText.text = LocalizationUtil.GetString("USE");
						}
					}
				}
				if (_selectedPlayerCard != null && _selectedPlayerCard != this) {
					_selectedPlayerCard.ShowContextualMenu(false);
				}
				_selectedPlayerCard = this;

			} else {
				_glowEffectObj.SetActive(false);
				// Hiding clears the shared selection even if another card was the one selected.
				_selectedPlayerCard = null;
			}
		}
	}

	//=============================================================================================================
	protected static FePlayerCard _selectedPlayerCard = null;
	public static FePlayerCard selectedPlayerCard {
		get { return _selectedPlayerCard; }
		set { _selectedPlayerCard = value; }
	}
	//=============================================================================================================
	public void OnInfoPressed() {
		// Sets the top strip's sort order to 1 along with showing the popup, then closes the menu.
		Game.mainScreen._playerInfoPopup.Show(this);
		Game.mainScreen.TopStrip.SetUISortOrder(1);
		ShowContextualMenu(false);
	}

	//=============================================================================================================
	public void OnUsePressed() {
		// Closes the menu first, then hands the player to the cards screen as the swap choice, or
		// to the delegate under a challenge lineup.
		ShowContextualMenu(false);
		if (GetComponentInParent<UICardsScreen>()) {
			Game.mainScreen._cardsScreen.SetSwapPlayerInfo(_playerInfo);
		} 
		else if (GetComponentInParent<ChallengeSelectLineup>() && _delegate != null)
		{
			_delegate.DidSelectUse(this);
		}

	}


	//=============================================================================================================
	public bool isContextualMenuShowing {
		// False when the card or any parent is inactive, not only when the menu object itself is
		// off.
		get { return _contextualMenuObj != null && _contextualMenuObj.activeInHierarchy; }
	}

		
	//=============================================================================================================
	
	IEnumerator UpgradeIndicator()
	{
		// Each frame the arrow moves 0.35 units toward y 15 until it reaches 12 or more, then
		// toward y 1 until it reaches 4 or less, keeping its x. From y 0 it climbs to about 12,
		// falls to about 4, and repeats until isUpgradeReady turns false.
		RectTransform levelArrow = _levelupImage.rectTransform;
		Vector2 upperLimit = new Vector2(levelArrow.anchoredPosition.x,15);
        Vector2 lowerLimit = new Vector2(levelArrow.anchoredPosition.x,1);
		bool isUp = true;

		while (isUpgradeReady)
		{
			if (levelArrow.anchoredPosition.y < 15 && isUp == true)
			{
				levelArrow.anchoredPosition = Vector2.MoveTowards(levelArrow.anchoredPosition, upperLimit, 0.35f);
				if (levelArrow.anchoredPosition.y >= 12)
				{
					isUp = false;
				}
				else
				{
					isUp = true;
				}
				yield return null;
			}
			else if (levelArrow.anchoredPosition.y > 1 && isUp == false)
			{
				levelArrow.anchoredPosition = Vector2.MoveTowards(levelArrow.anchoredPosition, lowerLimit, 0.35f);
				if (levelArrow.anchoredPosition.y <= 4)
				{
					isUp = true;
				}
				else
				{
					isUp = false;
				}
				yield return null;
			}
		}
	}
	#region LevelCap

		/// <summary>
		/// Set by Init; when true, the upgrade checks use the level of the roster copy of this
		/// player.
		/// </summary>
		private bool _isLevelCapped;

		public bool IsLevelCapped{
			
			get { 
				return this._isLevelCapped;
			}
		}

	#endregion

	#region Delegates
		/// <summary>
		/// Set only by DelegateInit; stays unchanged after a plain Init.
		/// </summary>
		private IFePlayerCard _delegate;		
		/// <summary>
		/// Callbacks for a press on the card, or on its Use button, under a ChallengeSelectLineup.
		/// </summary>
		public interface IFePlayerCard
		{
			void DidSelectPlayer(FePlayerCard fePlayerCard );
			void DidSelectUse(FePlayerCard fePlayerCard );
		}
	#endregion
}
