/*
 * Shows one reward at a time on a card. Show takes an RM_Reward, displays its next unshown part
 * (coins, gems, XP, a chest promise or a player card), clears that part on the reward and returns
 * what is left, or null once nothing remains. PrepareRewardElement then picks the matching
 * RewardUIElement and colours it by CardRarity. Cards below RareCardMinRarity finish through
 * FinishRewardElement, while rarer cards go through StartFoilPackAnimation, with FoilRevealEvent,
 * TurnOnLabels and FinishAnimating public for the rest of that sequence. While the card is rare,
 * Update copies the public *Animated floats into the foil pack material.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIRewardCard : MonoBehaviour {
	#region Inspector Fields

	[SerializeField]
	Sprite cashBagSprite;
	[SerializeField]
	Sprite gemPileSprite;
	[SerializeField]
	Sprite xpStarSprite;

	[Header( "Foil pack animation parameters" )]
	[SerializeField]
	Material foilPackMaterial;

	[SerializeField]
	Animator rewardAnimator;

	[SerializeField]
	ParticleColorChanger foilPackExplosionColorChanger;

	[SerializeField]
	Image godRaysImage;

	public Text titleText;
	public Text amountText;
	public Text levelUpText;
	public Text newCardText;
	public Image lockerIcon;
	public Image cashImage;
	public FePlayerCard playerCard;

	/// <summary>
	/// Rarity at or above this value takes the foil pack path; anything below it, including the -1
	/// used for non-card rewards, takes the tail and particle path.
	/// </summary>
	public const int RareCardMinRarity = 2;

	/// <summary>
	/// Indexed by card rarity for the foil pack and common reward colours; it needs at least one
	/// entry, since GetColorByRarity falls back to index 0.
	/// </summary>
	[SerializeField]
	List<Color> rarityColors = new List<Color>();

	public ParticleColorChanger cashParticle;
	public ParticleColorChanger explosionParticle;

	public List<RewardUIElement> rewardUIElements;

	#endregion Inspector Fields

	#region Fields & Properties

	[HideInInspector]
	public bool isAnimatingFoilPack = false;

	Animation newTextAnimation;
	Animation amountTextAnimation;
	Animation titleTextAnimation;
	/// <summary>
	/// Stamped by SetLabelState(true) and measured from in AreLabelsAnimating.
	/// </summary>
	float animationStartTime;

	/// <summary>
	/// True while less than the amount text clip's length has passed since the labels were last
	/// turned on; e.g. a 0.5 s clip with labels on at 10.0 reads true until 10.5. The Animation is
	/// fetched lazily in case this runs before OnEnable.
	/// </summary>
	public bool AreLabelsAnimating {
		get {
			if ( amountTextAnimation == null )
				amountTextAnimation = amountText.GetComponent<Animation>();
			return Time.time < animationStartTime + amountTextAnimation.clip.length;
		}
	}

	RewardUIElement currentReward = null;

	RewardType currentRewardType;
	public RewardType CurrentRewardType {
		get {
			return currentRewardType;
		}
	}

	public int CardRarity {
		get;
		private set;
	}
	public bool IsNewCard {
		get;
		private set;
	}

	public int Coins {
		get;
		private set;
	}

	public int Gems {
		get;
		private set;
	}

	public int Xps {
		get;
		private set;
	}

	/// <summary>
	/// Public so it can be driven from outside; Update copies it into FoilPackCracksSpread only for
	/// rare cards and only when it changed.
	/// </summary>
	[Range( 0f, 1f )]
	public float foilPackCracksSpreadAnimated = 0f;
	float foilPackCracksSpread = 0f;

	/// <summary>
	/// The setter also writes to the material, while the getter only reads the cached field.
	/// </summary>
	public float FoilPackCracksSpread {
		get {
			return foilPackCracksSpread;
		}
		set {
			foilPackCracksSpread = value;
			foilPackMaterial.SetFloat( "_CracksEffect", foilPackCracksSpread );
		}
	}

	[Range( 0f, 1f )]
	public float foilPackDissolveAmountAnimated = 0f;
	float foilPackDissolveAmount = 0f;

	public float FoilPackDissolveAmount {
		get {
			return foilPackDissolveAmount;
		}
		set {
			foilPackDissolveAmount = value;
			foilPackMaterial.SetFloat( "_BurnEffect", foilPackDissolveAmount );
		}
	}

	[Range( -0.11f, 0.11f )]
	public float fishEyeIntensityAnimated = 0f;
	/// <summary>
	/// Starts at -0.04 while fishEyeIntensityAnimated starts at 0, so the first rare-card Update
	/// writes 0 to the material.
	/// </summary>
	float fishEyeIntensity = -0.04f;

	public float FishEyeIntensity {
		get {
			return fishEyeIntensity;
		}
		set {
			fishEyeIntensity = value;
			foilPackMaterial.SetFloat( "_FishEyeIntensity", fishEyeIntensity );
		}
	}

	#endregion Fields & Properties

	#region MonoBehaviour

	// Use this for initialization
	void OnEnable() {
		// Hides whatever a previous reward left visible before a new one is shown.
		lockerIcon.gameObject.SetActive( false );
		levelUpText.gameObject.SetActive( false );
		cashImage.gameObject.SetActive( false );
		titleText.gameObject.SetActive( false );
		amountText.gameObject.SetActive( false );
		playerCard.gameObject.SetActive( false );
		explosionParticle.gameObject.SetActive( false );
		cashParticle.gameObject.SetActive( false );
		godRaysImage.gameObject.SetActive( false );

		// Clears a trigger that may still be pending from an earlier foil pack run, so re-enabling
		// does not replay it.
		rewardAnimator.ResetTrigger( "FoilPackTrigger" );
		// Going through the setters resets the material as well as the fields.
		FoilPackCracksSpread = 0f;
		FoilPackDissolveAmount = 0f;

		// Cached once for InterruptAnimation and AreLabelsAnimating.
		if ( newTextAnimation == null )
			newTextAnimation = newCardText.GetComponent<Animation>();
		if ( amountTextAnimation == null )
			amountTextAnimation = amountText.GetComponent<Animation>();
		if ( titleTextAnimation == null )
			titleTextAnimation = titleText.GetComponent<Animation>();
	}

	// Update is called once per frame
	void Update() {
		// The material only matters for the foil pack, so common and non-card rewards skip the
		// copy; the inequality checks avoid a SetFloat every frame.
		if ( CardRarity >= RareCardMinRarity ) {
			if ( foilPackCracksSpreadAnimated != foilPackCracksSpread )
				FoilPackCracksSpread = foilPackCracksSpreadAnimated;
			if ( foilPackDissolveAmountAnimated != foilPackDissolveAmount )
				FoilPackDissolveAmount = foilPackDissolveAmountAnimated;
			if ( fishEyeIntensityAnimated != fishEyeIntensity )
				FishEyeIntensity = fishEyeIntensityAnimated;
		}
	}

	#endregion MonoBehaviour

	#region Utils

	/// <summary>
	/// Card and Null fall into default, which clears the sprite and hides the cash image.
	/// </summary>
	public void SetCurrentRewardType( RewardType type ) {
		currentRewardType = type;
		switch ( type ) {
		case RewardType.Coin:
			cashImage.sprite = cashBagSprite;
			cashImage.gameObject.SetActive( true );
			break;
		case RewardType.Gem:
			cashImage.sprite = gemPileSprite;
			cashImage.gameObject.SetActive( true );
			break;
		case RewardType.Xp:
			cashImage.sprite = xpStarSprite;
			cashImage.gameObject.SetActive( true );
			break;
		default:
			cashImage.sprite = null;
			cashImage.gameObject.SetActive( false );
			break;
		}
	}

	public void FinishAnimating() {
		isAnimatingFoilPack = false;
	}

	/// <summary>
	/// Shows the reward target that StartFoilPackAnimation hid, and enables the explosion particles
	/// only if they are not already active.
	/// </summary>
	public void FoilRevealEvent() {
		currentReward.target.SetActive( true );
		if ( !foilPackExplosionColorChanger.gameObject.activeSelf )
			foilPackExplosionColorChanger.gameObject.SetActive( true );
	}

	/// <summary>
	/// Does the same label reveal as FinishRewardElement, for rare cards, and adds a one-second god
	/// ray fade-in; the coroutine runs its first step before the image is switched on.
	/// </summary>
	public void TurnOnLabels() {
		SetLabelState( true );
		newCardText.gameObject.SetActive( IsNewCard );
		newCardText.text = LocalizationUtil.GetString( "REWARD_CARD_NEW", "New!" );

		StartCoroutine( GraduallyRevealGodRays( 1.0f ) );
		godRaysImage.gameObject.SetActive( true );
	}

	/// <summary>
	/// PrepareRewardElement must run first, since currentReward is dereferenced here, and
	/// CardRarity must index rarityColors. isAnimatingFoilPack stays true until FinishAnimating
	/// clears it.
	/// </summary>
	public void StartFoilPackAnimation() {
		godRaysImage.gameObject.SetActive( false );
		foilPackExplosionColorChanger.gameObject.SetActive( false );
		currentReward.target.SetActive( false );
		SetFoilPackColors();

		if ( rewardAnimator == null )
			rewardAnimator = GetComponent<Animator>();
		rewardAnimator.SetTrigger( "FoilPackTrigger" );

		isAnimatingFoilPack = true;
	}


	/// <summary>
	/// Turning labels on restarts the AreLabelsAnimating window; turning them off leaves
	/// animationStartTime alone.
	/// </summary>
	public void SetLabelState( bool state ) {
		amountText.gameObject.SetActive( state );
		titleText.gameObject.SetActive( state );

		if ( state == true )
			animationStartTime = Time.time;
	}

	/// <summary>
	/// Jumps all three label animations to their last frame.
	/// </summary>
	public void InterruptAnimation() {
		FinishAnimation( newCardText.gameObject, newTextAnimation );
		FinishAnimation( amountText.gameObject, amountTextAnimation );
		FinishAnimation( titleText.gameObject, titleTextAnimation );
	}

	/// <summary>
	/// Takes the first element whose rewardType matches the type Show set; if none matches, nothing
	/// else changes and null is returned. Rarity 0–1 uses rarityColors, 2 and above uses the card's
	/// gem colour and also tints the god rays, and -1 leaves the element colour as it is.
	/// </summary>
	public RewardUIElement PrepareRewardElement() {
		currentReward = rewardUIElements.FirstOrDefault( r => r.rewardType == currentRewardType );
		if ( currentReward != null ) {
			if ( CardRarity >= 0 && CardRarity < RareCardMinRarity ) {
				currentReward.color = GetColorByRarity( CardRarity );
			} else if ( CardRarity >= RareCardMinRarity ) {
				currentReward.color = Match3Gem._gemColors[playerCard._playerInfo._gemType];
				godRaysImage.color = currentReward.color;
			}
			// Common cards and non-card rewards fly in with the tail on and the target hidden,
			// until FinishRewardElement swaps them.
			if ( CardRarity < RareCardMinRarity ) {
				currentReward.tail.SetActive( true );
				currentReward.target.SetActive( false );
			}
			// The labels are hidden here and come back in FinishRewardElement or TurnOnLabels.
			SetLabelState( false );
			newCardText.gameObject.SetActive( false );
			if ( CardRarity < RareCardMinRarity ) {
				cashParticle.TintParticles( currentReward.color, false );
				RestartParticle( cashParticle.ParentParticle );
			}
		}
		return currentReward;
	}
	/// <summary>
	/// Rare cards return early because the foil pack path reveals them; otherwise the explosion
	/// plays in the element colour and the target replaces the tail.
	/// </summary>
	public void FinishRewardElement() {
		if ( currentReward != null ) {
			if ( CardRarity >= RareCardMinRarity )
				return;

			explosionParticle.TintParticles( currentReward.color, false );
			RestartParticle( explosionParticle.ParentParticle );
			currentReward.target.SetActive( true );
			currentReward.tail.SetActive( false );
			SetLabelState( true );
			newCardText.gameObject.SetActive( IsNewCard );
			newCardText.text = LocalizationUtil.GetString( "REWARD_CARD_NEW", "New!" );
		}
	}
	/// <summary>
	/// Returns rarityColors[rarity] when rarity is a valid index and rarityColors[0] otherwise;
	/// e.g. with three colours, rarity 1 gives entry 1, and rarity -1 or 5 gives entry 0.
	/// </summary>
	Color GetColorByRarity( int rarity ) {
		for ( int i = 0; i < rarityColors.Count; ++i ) {
			if ( i == rarity )
				return rarityColors[rarity];
		}
		return rarityColors[0];
	}
	#endregion Utils

	#region Score Reward Card

	/// <summary>
	/// Each call shows one part and clears it on reward, so calling again with the returned value
	/// shows the next part. E.g. an instanceReward with 100 coins and 5 gems and no lockerReward:
	/// the first call shows 100 coins, the second 5 gems, and the third sets type Null, nulls
	/// instanceReward and returns null.
	/// </summary>
	public RM_Reward Show( RM_Reward reward, bool isPromise = false ) {
		gameObject.SetActive( true );
		lockerIcon.gameObject.SetActive( false );
		levelUpText.gameObject.SetActive( false );
		cashImage.gameObject.SetActive( false );
		playerCard.gameObject.SetActive( false );
		godRaysImage.gameObject.SetActive( false );
		newCardText.gameObject.SetActive( false );
		SetLabelState( false );
		// Reset so the rarity and new-card state of the previous reward don't carry over; -1 marks
		// a non-card reward.
		currentReward = null;
		CardRarity = -1;
		IsNewCard = false;
		// Promise order is chest promise, then instance coins, gems and XP, then locker cards. A
		// promise call with neither lockerPromise nor instanceReward returns null at once.
		if ( isPromise ) {
			if ( reward.lockerPromise != null ) {
				lockerIcon.gameObject.SetActive( true );
				lockerIcon.sprite = Game.chestManager.GetIconForType( reward.lockerPromise.lockerId );
				titleText.text = LocalizationUtil.GetString( "REWARD_CHEST", null );
				reward.lockerPromise = null;
				titleText.gameObject.SetActive( true );
			} else if ( reward.instanceReward != null ) {
				if ( reward.instanceReward.coins > 0 ) {
					ShowRewardCoins( reward.instanceReward.coins );
					reward.instanceReward.coins = 0;
				} else if ( reward.instanceReward.gems > 0 ) {
					ShowRewardGems( reward.instanceReward.gems );
					reward.instanceReward.gems = 0;
				} else if ( reward.instanceReward.xps > 0 ) {
					ShowRewardXP( reward.instanceReward.xps );
					reward.instanceReward.xps = 0;
				} else if ( reward.lockerReward == null ) {
					SetCurrentRewardType( RewardType.Null );
					reward.instanceReward = null;
				} else {
					if ( reward.lockerReward.cards.Count > 0 ) {
						RM_Card card = reward.lockerReward.cards[0];
						ShowPlayerRewardCard( card );
						// The quantity is read before RemoveAt drops the card from the list.
						amountText.text = "+ " + reward.lockerReward.cards[0].quantity;
						reward.lockerReward.cards.RemoveAt( 0 );
					} else {
						reward.instanceReward = null;
						reward.lockerReward = null;
					}
				}
			} else
				reward = null;
		} else {
			// Non-promise order is instance coins, gems and XP, then locker cards; with no
			// instanceReward it is locker coins, gems, then cards.
			if ( reward.instanceReward != null ) {
				if ( reward.instanceReward.coins > 0 ) {
					ShowRewardCoins( reward.instanceReward.coins );
					reward.instanceReward.coins = 0;
				} else if ( reward.instanceReward.gems > 0 ) {
					ShowRewardGems( reward.instanceReward.gems );
					reward.instanceReward.gems = 0;
				} else if ( reward.instanceReward.xps > 0 ) {
					ShowRewardXP( reward.instanceReward.xps );
					reward.instanceReward.xps = 0;
				} else if ( reward.lockerReward != null ) {
					if ( reward.lockerReward.cards.Count > 0 ) {
						RM_Card card = reward.lockerReward.cards[0];
						ShowPlayerRewardCard( card );
						amountText.text = "+ " + reward.lockerReward.cards[0].quantity;
						reward.lockerReward.cards.RemoveAt( 0 );
					} else {
						reward.lockerReward = null;
						reward.instanceReward = null;
					}
				} else {
					SetCurrentRewardType( RewardType.Null );
					reward.instanceReward = null;
				}
			} else if ( reward.lockerReward != null ) {
				if ( reward.lockerReward.coins > 0 ) {
					ShowRewardCoins( reward.lockerReward.coins );
					reward.lockerReward.coins = 0;
				} else if ( reward.lockerReward.gems > 0 ) {
					ShowRewardGems( reward.lockerReward.gems );
					reward.lockerReward.gems = 0;
				} else if ( reward.lockerReward.cards.Count > 0 ) {
					RM_Card card = reward.lockerReward.cards[0];
					ShowPlayerRewardCard( card );
					amountText.text = "+ " + reward.lockerReward.cards[0].quantity;
					reward.lockerReward.cards.RemoveAt( 0 );
				} else {
					SetCurrentRewardType( RewardType.Null );
					reward.lockerReward = null;
				}
			}
		}
		// Outside the promise flow a pending chest promise is dropped, so it cannot keep the
		// reward alive.
		if ( !isPromise )
			if ( reward.lockerPromise != null )
				reward.lockerPromise = null;
		// Null once all three parts are gone, which ends the sequence.
		if ( reward != null && reward.lockerPromise == null && reward.lockerReward == null && reward.instanceReward == null )
			reward = null;
		return reward;
	}

	/// <summary>
	/// IsNewCard is taken before the card is added, because afterwards the roster check would
	/// always find it. Then quantity copies are added and the roster is saved.
	/// </summary>
	private void ShowPlayerRewardCard( RM_Card rmCard ) {
		PlayerInfo playerInfo = Game.playerDB.GetPlayerByIdx( rmCard.cardId );
		playerInfo._level = 0;
		// CardRarity decides between the foil pack and common paths in the later steps.
		CardRarity = playerInfo._cardRarity;
		IsNewCard = !Game.userInfo.IsPlayerInRoster( playerInfo._idx );

		playerCard.Init( playerInfo, true, false );
		playerCard.gameObject.SetActive( true );
		playerCard._levelupStatus.gameObject.SetActive( false );
		playerCard._posText.gameObject.SetActive( false );
		playerCard._levelText.transform.parent.gameObject.SetActive( false );

		titleText.text = playerCard._playerInfo._firstName + "\n" + playerCard._playerInfo._lastName;
		playerCard._posText.gameObject.SetActive( false );
		for( int i = 0; i < rmCard.quantity; ++i )
			Game.userInfo.AddPlayerToRoster( playerInfo );
		Game.userInfo.SaveRoster();
		SetCurrentRewardType( RewardType.Card );
		SetLabelState( true );
	}

	/// <summary>
	/// didLevelUp compares the current levelXp with the threshold of the highest unlocked map. The
	/// level-up label is set only when the top strip reports its max reached and the card still
	/// shows XP. At the last map it is hidden.
	/// </summary>
	private void ShowRewardXP( int amount ) {
		int xpNeeded = Game.mainScreen._mapSchedules[Game.userInfo.hiUnlockedMapIdx]._xpNeededToLevelUp;
		bool didLevelUp = Game.userInfo.levelXp >= xpNeeded;
		UITopStrip.XpCashObject.OnMaxValueReachedEvent = () => {
			if ( CurrentRewardType == RewardType.Xp )
				levelUpText.gameObject.SetActive( didLevelUp );
		};
		Xps = amount;
		if ( Game.userInfo.hiUnlockedMapIdx == Game.mainScreen._mapSchedules.Count - 1 )
			levelUpText.gameObject.SetActive( false );
		else {
			string replace = didLevelUp ? ( Game.userInfo.hiUnlockedMapIdx + 1 ).ToString() : Game.userInfo.hiUnlockedMapIdx.ToString();
		}
		titleText.text = LocalizationUtil.GetString( "XP_LABEL", null );
		amountText.text = "+" + amount.ToString();
		SetCurrentRewardType( RewardType.Xp );
		SetLabelState( true );
	}

	private void ShowRewardCoins( int amount ) {
		titleText.text = LocalizationUtil.GetString( "STORE_GOLD_LABEL", null );
		amountText.text = "+" + amount.ToString();
		Coins = amount;
		SetCurrentRewardType( RewardType.Coin );
		SetLabelState( true );
	}

	private void ShowRewardGems( int amount ) {
		titleText.text = LocalizationUtil.GetString( "STORE_GEMS_LABEL", null );
		amountText.text = "+" + amount.ToString();
		Gems = amount;
		SetCurrentRewardType( RewardType.Gem );
		SetLabelState( true );
	}

	#endregion Score Reward Card

	/// <summary>
	/// The foil body and the explosion use the rarity colour, and the cracks use the element
	/// colour.
	/// </summary>
	void SetFoilPackColors() {
		foilPackMaterial.SetColor( "_Color", rarityColors[CardRarity] );
		foilPackMaterial.SetColor( "_CracksColor", currentReward.color );
		foilPackExplosionColorChanger.TintParticles( rarityColors[CardRarity], false );
	}

	/// <summary>
	/// Alpha rises as time / timeToReveal each frame; e.g. 1 s at 60 fps adds about 0.017 per
	/// frame.
	/// </summary>
	IEnumerator GraduallyRevealGodRays( float timeToReveal ) {
		float time = 0;
		Color color = godRaysImage.color;
		while ( time < timeToReveal ) {
			time += Time.deltaTime;
			color.a = time / timeToReveal;
			godRaysImage.color = color;
			yield return new WaitForEndOfFrame();
		}
		color.a = 1f;
	}

	/// <summary>
	/// Stopping, then sampling at the clip's length, leaves the object in its final pose.
	/// </summary>
	void FinishAnimation( GameObject go, Animation animation ) {
		animation.Stop();
		animation.clip.SampleAnimation( go, animation.clip.length );
	}

	/// <summary>
	/// Stop and Clear before Play so particles from the previous reward don't linger. Setting the
	/// "UI" layer and restarting any UIParticleSystem keeps the effect drawn with the UI.
	/// </summary>
	void RestartParticle( ParticleSystem particleSystem ) {
		particleSystem.gameObject.SetActive( true );
		particleSystem.Stop();
		particleSystem.Clear();
		particleSystem.Play();
		particleSystem.gameObject.layer = LayerMask.NameToLayer( "UI" );
		UIParticleSystem uiParticleSystem = particleSystem.GetComponent<UIParticleSystem>();
		if ( uiParticleSystem != null )
			uiParticleSystem.Restart();
	}

	/// <summary>
	/// Puts the material back to no cracks and no dissolve, so these values don't stay on it.
	/// </summary>
	private void OnDestroy() {
		FoilPackCracksSpread = 0f;
		FoilPackDissolveAmount = 0f;
	}
}
