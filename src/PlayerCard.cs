/*
 * Drives one player card in the hockey match-3 battle. It holds the card's health, attack
 * strength, attack cooldown and powerup charge, mirrors each into its UI widgets and 3D model, and
 * reacts to gems, buffs and attacks arriving from the board. Init, InitForUserHealth or
 * InitForPuckMeter set up the stats before play; after that, board and flyaway events feed
 * OnGemArrived, OnBuffArrived and OnAttackArrived. Health moves in two steps: pendingHealth drops
 * as soon as AttackCard launches a hit, while currentHealth drops only when the hit lands, and the
 * currentHealth setter updates the sliders, the text and death. The powerupCoolDown setter gates
 * OnPowerupTapped, whose coroutine applies one powerup and then ends the board move.
 */
using GameSparks.Api.Responses;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerCard : MonoBehaviour
{
    /// <summary>
    /// Animator trigger names: PlayCheckAnim fires DO_CHECK and OnAttackArrived fires GET_HIT.
    /// </summary>
    public const string DO_CHECK = "DoCheck";
    public const string GET_HIT = "GetHit";

    /// <summary>
    /// Stats source for this card. Each init method calls InitValues on it before any health,
    /// attack or cooldown is read from it.
    /// </summary>
    public PlayerInfo _playerInfo;
    public Image _photo;
    /// <summary>
    /// Shown only while powerupCoolDown is zero. The powerupCoolDown setter toggles it, and for the
    /// puck meter it also forces it on.
    /// </summary>
    public Image _powerupHighlight;
    [SerializeField]
    private GameObject _backgroundGlow;
    [SerializeField]
    private GameObject _specialPowerPanel; 
    [SerializeField]
    private Image _specialPowerBG;
    [SerializeField]
    private Image _specialPowerGlow;
    [SerializeField]
    private Image _specialPowerBigIcon;
    [SerializeField]
    private Image _specialPowerSmallIcon;
    [SerializeField]
    private Image fillSlider;
    public Image _border;
    public Image _gemIconBorder;
    public Image _gemIcon;
    public Text _attackStrengthText;
    public TextMeshProUGUI _coolDownText;
    public Slider _powerupCoolDownSlider;
    public GameObject _modelObj;
    public Slider _healthSlider;
    public Slider _healthAnimatedSlider;
    /// <summary>
    /// Optional aim point for incoming attacks. AttackCard falls back to the card's own
    /// RectTransform when this is unset.
    /// </summary>
    public RectTransform _userHealthAttackTarget;
    public TextMeshProUGUI _healthText;
    public TextMeshProUGUI _posText;
    public TextMeshProUGUI _name;
    public Text _levelText;
    public TextMeshProUGUI _blockedCountdownText;
    public TextMeshProUGUI _blockedCountdownInjuryText;
    public GameObject _blockedObj;
    public GameObject _injuryBlockObj;
    public GameObject _penaltyBlockObj;
    public AudioClip _arriveSfx;
    public AudioClip _poweredupSfx;
    public List<AudioClip> _damageSfx;
    /// <summary>
    /// Only read in this class. It selects the user-side behaviour for the photo, the cooldown
    /// text, cooldown randomising, powerup charging and attack scaling.
    /// </summary>
    public bool _isHuman = false;
    /// <summary>
    /// True while AnimateRedHealthSlider is draining the trailing bar, so repeated health changes
    /// do not start a second drain.
    /// </summary>
    public bool animatedHealthSliderIsAnimating;
    public ParticleSystem _damageFx;
    public CanvasGroup _artParent;
    /// <summary>
    /// World-space offset added to the model's position before Update projects it, placing the card
    /// overlay 1.5 units above the model.
    /// </summary>
    public Vector3 _modelOverlayOffset = new Vector3(0, 1.5f, 0);

    #region RARITY

    /// <summary>
    /// Init switches on one of these four badges to match _playerInfo._cardRarity values 0 to 3.
    /// Init skips all of them unless every one is assigned.
    /// </summary>
    [SerializeField]
    private GameObject commonRarity;
    [SerializeField]
    private GameObject rareRarity;
    [SerializeField]
    private GameObject epicRarity;
    [SerializeField]
    private GameObject legendaryRarity;

    /// <summary>
    /// Tint per rarity index, keyed by the same 0 to 3 values as _cardRarity.
    /// </summary>
    Dictionary<int, Color> rarityColors = new Dictionary<int, Color>
    {
        { 0, new Color(0.77f,0.52f,0.25f) },
        { 1, new Color(1f,1f,1f) },
        { 2, new Color(1f,0.87f,0f) },
        { 3, new Color(0.67f,0.92f,1f) }
    };

    #endregion RARITY


    /// <summary>
    /// Denominator for every health ratio. CPU cards copy it from PlayerInfo in Init, the user
    /// health card sums it in InitForUserHealth, and other human cards keep the value already held.
    /// </summary>
    protected float _maxHealth = 100f;
    protected float _currentHealth = 100f;
    /// <summary>
    /// Health after all launched attacks land. It can run below zero, while _currentHealth is
    /// clamped to the range 0 to _maxHealth.
    /// </summary>
    protected float _pendingHealth = 100f;
    /// <summary>
    /// Gem value gathered this turn. attackStrength reads it through gemsCollectedThisTurn, which
    /// reports a fixed 3 for CPU cards.
    /// </summary>
    protected int _gemsCollectedThisTurn;
    protected int _coolDown = 5;
    protected int _maxPowerupCooldown = 5;
    /// <summary>
    /// Counts down from _maxPowerupCooldown to zero as gems and buffs arrive; zero means the
    /// powerup is ready.
    /// </summary>
    protected int _powerupCoolDown = 5;
    protected RectTransform _rectTransform;
    /// <summary>
    /// Value the attack-strength count-up starts from. It is set to the target only when a count-up
    /// runs to completion or is reset to zero.
    /// </summary>
    protected float _lastAttackStrength;
    protected Coroutine _updateAttackStrengthTextCoroutine;
    protected Coroutine _pulseHighlightCoroutine;
    /// <summary>
    /// Raised while the attack-strength number is counting up, and exposed through isBusy.
    /// </summary>
    protected bool _isBusy;
    protected bool _isAlive = true;
    /// <summary>
    /// Set to 0 by Revive and to -1 by Die. The reviveCounter property lets other code read and
    /// change it.
    /// </summary>
    protected int _reviveCounter = 0;
    [SerializeField]
    private Animator _animator = null;
    /// <summary>
    /// Temporary attack bonus. attackStrength adds its amt only while remaining is above zero.
    /// </summary>
    protected AttribBuff _attribBuff = new AttribBuff();
    /// <summary>
    /// Turns this card stays blocked. Any value above zero makes isBlocked true and isAlive false.
    /// </summary>
    protected int _blockedCountdown = 0;
    /// <summary>
    /// -1 means no health has been recorded yet, so the first currentHealth set only stores the
    /// value and leaves the fill colour alone.
    /// </summary>
    private float previousHealth = -1;
    [SerializeField]
    private Color healthSliderNormalColor;
    [SerializeField]
    private ParticleColorChanger damageVFXColorChanger;
    [SerializeField]
    private ParticleSystem crossCheckVFX;
    [SerializeField]
    private ParticleColorChanger onTapVFXColorChanger;
    [SerializeField]
    private ParticleSystem onTapVFX;
    [SerializeField]
    private PuckMeterVFX puckMeterVFX;
    [SerializeField]
    private AnimatorSaveUtil animatorSaveUtil;

    /// <summary>
    /// Sets up a card for a match, and the order of steps matters. InitValues must scale the
    /// PlayerInfo stats first, because _maxHealth, coolDown and _maxPowerupCooldown are read from
    /// them. The Reset calls then fill health, cooldown and powerup charge from those maxima. An
    /// overrideCoolDown above zero replaces both the PlayerInfo value and the card value; the
    /// default of -1 keeps the PlayerInfo value.
    /// </summary>
    public void Init(int overrideCoolDown = -1, float attackScale = 1, float healthScale = 1, float defenseScale = 1)
    {
        if (_photo != null)
        {
            // The portrait shows on human cards only. The sprite is looked up by the player's
            // index, and the current sprite is kept if none is found.
            _photo.gameObject.SetActive(isHuman);
            Sprite portraitSprite = SpriteUtils.GetPortrait(_playerInfo._idx.ToString());
            if (portraitSprite != null)
            {
                _photo.sprite = portraitSprite;
            }
        }
        if (_border != null)
        {
            _border.color = Game.GetColorForGem(_playerInfo._gemType);
        }
        if (_gemIconBorder != null)
        {
            _gemIconBorder.color = Game.GetColorForGem(_playerInfo._gemType);
        }
        if (_gemIcon != null)
        {
            _gemIcon.sprite = SpriteUtils.GetGem(Match3Gem.GetSpriteName(_playerInfo._gemType, eGemBonusType.None));
        }

        _playerInfo.InitValues(attackScale, healthScale, defenseScale);

        // Only CPU cards take max health from their own stats; human cards keep _maxHealth as it
        // is.
        if (!_isHuman)
        {
            _maxHealth = _playerInfo.health;
        }

        if (overrideCoolDown > 0)
        {
            _playerInfo.coolDown = overrideCoolDown;
            // Assigning coolDown goes through its setter, which refreshes the cooldown text and
            // starts its pulse.
            coolDown = overrideCoolDown;
        }
        else
        {
            coolDown = (int)_playerInfo.coolDown;
        }
        _maxPowerupCooldown = Mathf.RoundToInt(_playerInfo.powerupCoolDown);

        // These run after the maxima are known. Health goes to full, the cooldown comes from
        // PlayerInfo (randomised for CPU cards), and the powerup charge refills, which also hides
        // the ready panel.
        ResetHealth();
        ResetCoolDown();
        ResetPowerupCoolDown();

        blockedCountdown = 0;
        if (_posText != null && _isHuman)
        {
            _posText.text = _playerInfo._posType.ToString();
        }
        if (_name != null)
        {
            _name.text = _playerInfo._lastName;
        }
        if (_coolDownText != null)
        {
            // The turn countdown text is visible only on CPU cards.
            _coolDownText.gameObject.SetActive(!isHuman);
        }

        // Human cards tint the powerup slider fill and the special power background and glow with
        // their gem colour.
        if (isHuman)
        {
            if (_powerupCoolDownSlider != null)
            {
                _powerupCoolDownSlider.fillRect.GetComponent<Image>().color = Hockey.game.GetColorForGem(_playerInfo._gemType) ;
            }

            if(_specialPowerBG != null)
            {
                _specialPowerBG.color = Hockey.game.GetColorForGem(_playerInfo._gemType);
            }

            if (_specialPowerGlow != null)
            {
                _specialPowerGlow.color = Hockey.game.GetColorForGem(_playerInfo._gemType);
            }   
        }

        UpdateBoostIcon();

        // Falls back to the Animator under the model when none was assigned. It then dresses the
        // model and hooks ShowCrossCheckFx to its animation event before choosing the idle pose.
        if (_modelObj != null)
        {
            if (_animator == null)
            {
                _animator = _modelObj.GetComponentInChildren<Animator>();
            }

            PlayerModelCustomizer modelCustomizer = _modelObj.GetComponentInChildren<PlayerModelCustomizer>();
            if (modelCustomizer != null)
            {
                modelCustomizer.SetupPlayerModel(_playerInfo, true);
                modelCustomizer.SetAnimationEventAction(ShowCrossCheckFx);
            }

            SetAnimVariationForIdle();
        }

        // Only the matching badge is switched on; none is switched off here.
        if (commonRarity != null && rareRarity != null && epicRarity != null && legendaryRarity != null)
        {
            if (_playerInfo._cardRarity == 0)
            {
                commonRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 1)
            {
                rareRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 2)
            {
                epicRarity.gameObject.SetActive(true);
            }

            if (_playerInfo._cardRarity == 3)
            {
                legendaryRarity.gameObject.SetActive(true);
            }

        }

     

        if (_levelText != null)
        {
            // The level is shown one-based from its whole part, so a _level of 2.7 displays as 3.
            _levelText.text = (Mathf.FloorToInt(_playerInfo._level) + 1).ToString();
        }

        // Passing 0 hides the attack-strength text and resets its count-up start to 0.
        UpdateAttackStrengthText(0);
    }

    /// <summary>
    /// Chooses the idle animation from the current position: centre uses variation 1, both defence
    /// positions use 2, and every other position uses 0. The result is saved through
    /// animatorSaveUtil when one is assigned.
    /// </summary>
    public void SetAnimVariationForIdle()
    {
        if(_animator != null)
        {
            int idleVariationIndex = 0;

            switch (_playerInfo.currentPosType)
            {
                case PlayerInfo.ePosType.C:
                    idleVariationIndex = 1;
                    break;
                case PlayerInfo.ePosType.LD:
                    idleVariationIndex = 2;
                    break;
                case PlayerInfo.ePosType.RD:
                    idleVariationIndex = 2;
                    break;
                    
            }

            _animator.SetInteger("Variation", idleVariationIndex);
            SaveAnimatorState();
        }
    }

    private void SaveAnimatorState()
    {
        if(animatorSaveUtil != null)
        {
            animatorSaveUtil.SaveAnimatorState();
        }
    }

    /// <summary>
    /// Turns this card into the team health bar. Max health is the sum of every user player card's
    /// health plus the lineup goalie's health, and defense becomes the average defense of the user
    /// cards. For example, cards with 30, 40 and 50 health and a goalie with 60 give a max health
    /// of 180.
    /// </summary>
    public void InitForUserHealth()
    {
        _maxHealth = 0;
        float teamSumDefense = 0;
        foreach (PlayerCard pc in Hockey.game._userPlayerCards)
        {
            _maxHealth += pc._playerInfo.health;
            teamSumDefense += pc._playerInfo.defense;
        }

        // The goalie has no card here, so its stats are built at unit scale before its health is
        // added.
        PlayerInfo goalieInfo = Game.userInfo.lineup.Find((pi) => { return pi._posType == PlayerInfo.ePosType.G; });
        if (goalieInfo != null)
        {
            goalieInfo.InitValues(1, 1, 1);
            _maxHealth += goalieInfo.health;
        }

        _playerInfo.defense = teamSumDefense / Hockey.game._userPlayerCards.Count;

        ResetHealth();
        ResetCoolDown();
        ResetPowerupCoolDown();
        // Snaps the trailing red bar to the main bar so a fresh bar does not start with a drain.
        _healthAnimatedSlider.value = _healthSlider.value;
    }

    /// <summary>
    /// Setup for the puck meter card: stats at unit scale, the powerup maximum, then the resets. It
    /// skips the model, text and tinting work that Init does.
    /// </summary>
    public void InitForPuckMeter()
    {
        _playerInfo.InitValues(1, 1, 1);
        _maxPowerupCooldown = Mathf.RoundToInt(_playerInfo.powerupCoolDown);

        ResetHealth();
        ResetCoolDown();
        ResetPowerupCoolDown();
    }

    public float maxHealth
    {
        get { return _maxHealth; }
    }

    public float maxPowerupCoolDown
    {
        get { return _maxPowerupCooldown; }
    }

    /// <summary>
    /// These health setters write through currentHealth, so each one clamps the value, updates the
    /// bar and can trigger Die, then syncs pending health with the result. pct is a fraction of max
    /// health: 0.5 on a max of 180 gives 90.
    /// </summary>
    public void ResetHealth(float pct = 1)
    {
        currentHealth = _maxHealth * pct;
        _pendingHealth = currentHealth;
    }

    public void SetHealthAmt(float amt)
    {
        currentHealth = amt;
        _pendingHealth = currentHealth;
    }

    /// <summary>
    /// amt is absolute, while pct in AddHealthPct is a fraction of max health. The setter clamps
    /// both, so overhealing stops at max health.
    /// </summary>
    public void AddHealthAmt(float amt)
    {
        currentHealth += amt;
        _pendingHealth = currentHealth;
    }

    public void AddHealthPct(float pct)
    {
        currentHealth += _maxHealth * pct;
        _pendingHealth = currentHealth;
    }

    /// <summary>
    /// On human cards this only keeps or raises the cooldown, taking the larger of the PlayerInfo
    /// value and the current one. CPU cards return to exactly the rounded PlayerInfo value and are
    /// then shifted by a random amount from -delta to +delta inclusive, because integer
    /// Random.Range excludes its upper bound. With a base of 4 and a delta of 1 the result is 3, 4
    /// or 5. Any result of zero or less becomes 1.
    /// </summary>
    public void ResetCoolDown()
    {
        coolDown = Mathf.Max(Mathf.RoundToInt(_playerInfo.coolDown), coolDown);

        if (!isHuman)
        {
            coolDown = Mathf.Min(coolDown, Mathf.RoundToInt(_playerInfo.coolDown));
            coolDown += UnityEngine.Random.Range(-Game.currentGameInfo._randomCooldownDelta, Game.currentGameInfo._randomCooldownDelta + 1);
            if (coolDown <= 0)
            {
                coolDown = 1;
            }
        }
    }

    /// <summary>
    /// Refills the countdown to the maximum. Through the setter this moves the slider back and
    /// leaves the ready state.
    /// </summary>
    public void ResetPowerupCoolDown()
    {
        powerupCoolDown = Mathf.RoundToInt((float)_maxPowerupCooldown);
    }
    /// <summary>
    /// The idle variation is applied again each time the art is shown or hidden while a model
    /// exists.
    /// </summary>
    public void ShowArtParent(bool show)
    {
        _artParent.gameObject.SetActive(show);
        if (_modelObj != null)
        {
            SetAnimVariationForIdle();
        }
    }

    /// <summary>
    /// The no-argument overload keeps the model at its current local position and revives at full
    /// health.
    /// </summary>
    public void Revive() { Revive(_modelObj != null ? _modelObj.transform.localPosition : Vector3.zero); }
    /// <summary>
    /// Brings the card back. It reactivates the card and its model at pos, restores healthPct of
    /// max health, refills the cooldowns and clears the block count. reviveCounter returns to 0
    /// from the -1 set by Die.
    /// </summary>
    public void Revive(Vector3 pos, float healthPct = 1)
    {
        gameObject.SetActive(true);
        _isAlive = true;
        _reviveCounter = 0;
        if (_modelObj != null)
        {
            _modelObj.SetActive(true);
            _modelObj.transform.localPosition = pos;
        }
        ResetHealth(healthPct);
        ResetCoolDown();
        ResetPowerupCoolDown();
        if (_coolDownText != null)
        {
            _coolDownText.gameObject.SetActive(!isHuman);
        }

        blockedCountdown = 0;

    }

    /// <summary>
    /// Marks the card dead and hides its model. For a CPU card it also drops the user's target if
    /// that target is this card, and hides the art. The currentHealth setter calls this whenever
    /// health reaches zero.
    /// </summary>
    public void Die(int turnsToRevive = -1)
    {
        _isAlive = false;
        _reviveCounter = -1;
        if (_modelObj != null)
        {
            _modelObj.SetActive(false);
        }
        if (isHuman)
        {

        }
        else
        {
            //Currently targeted CPU player has died, clear target card
            if (Hockey.game.userTargetCard == this)
            {
                Hockey.game.SetTargetCardForUser(null);
            }

            _artParent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Tints the hit particles with the attacker's gem colour. It then stops, clears and plays
    /// them, so a new hit restarts the effect from the beginning instead of adding to one still
    /// running. The layer change and the UIParticleSystem restart let the effect draw in the UI.
    /// </summary>
    public void ShowDamageFx(eGemType gemType)
    {
        if (_damageFx != null)
        {
            if(damageVFXColorChanger != null)
            {
                Color col = Match3Gem._gemColors[gemType];
                damageVFXColorChanger.TintParticles(col);
            }
            _damageFx.gameObject.SetActive(true);
            _damageFx.Stop();
            _damageFx.Clear();
            _damageFx.Play();
            
            _damageFx.gameObject.layer = LayerMask.NameToLayer("UI");
            UIParticleSystem uiParticles = _damageFx.GetComponent<UIParticleSystem>();
            if(uiParticles != null)
            {
                uiParticles.Restart();
            }
        }
    }

    /// <summary>
    /// Uses the same restart sequence as ShowDamageFx. It runs after a user powerup fires and is
    /// tinted with this card's gem colour.
    /// </summary>
    private void OnTapVFX(eGemType gemType)
    {
        if (onTapVFXColorChanger != null)
        {
            Color col = Match3Gem._gemColors[gemType];
            onTapVFXColorChanger.TintParticles(col);
        }

        if (onTapVFX != null )
        {
            onTapVFX.gameObject.SetActive(true);
            onTapVFX.Stop();
            onTapVFX.Clear();
            onTapVFX.Play();

            onTapVFX.gameObject.layer = LayerMask.NameToLayer("UI");
            UIParticleSystem uiParticles = onTapVFX.GetComponent<UIParticleSystem>();
            if (uiParticles != null)
            {
                uiParticles.Restart();
            }
        }
    }

    /// <summary>
    /// Runs from the model's animation event registered in Init and restarts the cross-check
    /// particles.
    /// </summary>
    private void ShowCrossCheckFx()
    {
        if(crossCheckVFX != null)
        {
            crossCheckVFX.gameObject.SetActive(true);
            crossCheckVFX.Stop();
            crossCheckVFX.Clear();
            crossCheckVFX.Play();

            crossCheckVFX.gameObject.layer = LayerMask.NameToLayer("UI");
            UIParticleSystem uiParticles = crossCheckVFX.GetComponent<UIParticleSystem>();
            if (uiParticles != null)
            {
                uiParticles.Restart();
            }
        }
    }

    /// <summary>
    /// CPU special attack. It places blockers on the board according to this card's gem type, logs
    /// the matching analytics event, then stops hints and ends the move. The amounts passed to the
    /// board come from MathUtil.LerpBetween, fed with the player level over a range of 0 to 13. A
    /// gem type with no case still plays the sound and ends the move.
    /// </summary>
    public void DoCpuBoardAttack()
    {
        SoundManager.PlaySFX(SFX.CPU_POWERUP);
        switch (_playerInfo._gemType)
        {
            case eGemType.Defense: //Slapshot
                // Replaces gems of this card's own colour with iced copies of that colour.
                Match3Board.board.ReplaceRandomGems(_playerInfo._gemType, eGemBonusType.None, _playerInfo._gemType, eGemBonusType.CPU_Ice, Mathf.RoundToInt(MathUtil.LerpBetween(3, 8, 0, 13, _playerInfo._level)), -1, this);
                Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.ICE_ADDED, 1);
                break;

            case eGemType.Passing: // Poke Check
                // With the new blocker setting, Passing adds CPU_Double gems; otherwise it uses
                // the same ice replacement as Defense.
                if (Hockey.game._useNewCpuBlockerGems)
                {
                    Match3Board.board.AddRandomGems(eGemType.CPU_Double, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, _playerInfo._level)), this);
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.DOUBLE_ADDED, 1);
                }
                else
                {
                    Match3Board.board.ReplaceRandomGems(_playerInfo._gemType, eGemBonusType.None, _playerInfo._gemType, eGemBonusType.CPU_Ice, Mathf.RoundToInt(MathUtil.LerpBetween(3, 8, 0, 13, _playerInfo._level)), -1, this);
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.ICE_ADDED, 1);
                }
                break;

            case eGemType.PuckHandling: //Toe Drag
                if (Hockey.game._useNewCpuBlockerGems)
                {
                    // Random.Range with int bounds returns 1 to 5, so the bomb takes one of the
                    // gem types cast from those values.
                    Match3Board.board.AddRandomGems((eGemType)UnityEngine.Random.Range(1, 6), eGemBonusType.CPU_RandomBomb, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, _playerInfo._level)), this);
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.BOMB_ADDED, 1);
                }
                else
                {
                    Match3Board.board.AddRandomGems(eGemType.CPU_Sniper, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, _playerInfo._level)), this);
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.CHERRY_ADDED, 1);
                }
                break;

            case eGemType.Sniper:
                Match3Board.board.AddRandomGems(eGemType.CPU_Sniper, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(5, 2, 0, 13, _playerInfo._level)), this);
                Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.CHERRY_ADDED, 1);
                break;
            case eGemType.Toughness: //Wrist Shot
                Match3Board.board.AddRandomGems(eGemType.CPU_Injury, eGemBonusType.None, 1, Mathf.RoundToInt(MathUtil.LerpBetween(3, 2, 0, 13, _playerInfo._level)), this);
                Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.INJURY_ADDED, 1);
                break;
        }

        Match3Board.board.StopHints();
        Match3Board.board.DoMoveEnd();
    }

    /// <summary>
    /// Fires the check trigger, and does nothing when no Animator was found.
    /// </summary>
    public void PlayCheckAnim()
    {
        if (_animator != null)
        {
            _animator.SetTrigger(DO_CHECK);
        }
    }


    /// <summary>
    /// Launches a hit at otherCard and returns whether the hits already launched are enough to kill
    /// it. The strength is overrideAttackStrength when above zero, otherwise attackStrength,
    /// multiplied by this card's colour advantage over the target. A CPU card's strength doubles
    /// while the game's CPU double-attack count is above zero. The target's pendingHealth drops
    /// now; its currentHealth drops when the flyaway lands.
    /// </summary>
    public bool AttackCard(PlayerCard otherCard, float overrideAttackStrength = -1)
    {
        // Hides this card's attack number, since the strength is being spent.
        UpdateAttackStrengthText(0);

        // The target point is converted into the flyaways' space so the flyaway starts and ends in
        // the same coordinates.
        Vector3 pos = MathUtil.SwitchToRectTransform((otherCard._userHealthAttackTarget != null ? otherCard._userHealthAttackTarget : otherCard.rectTransform), Match3Board.flyaways.rectTransform);
        float strength = overrideAttackStrength > 0 ? overrideAttackStrength : attackStrength;
        // float.MaxValue marks a certain kill from KillOpponent. It skips the multiplier so the
        // value stays MaxValue.
        if (strength != float.MaxValue)
        {
            strength *= Game.playerDB.GetColorAdvantageMult(_playerInfo._gemType, otherCard._playerInfo._gemType);
        }
        if (!_isHuman)
        {
            if (Hockey.game.cpuAttackDoubleCooldown > 0)
            {
                Hockey.game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("CPU_DOUBLE_ATTACK"));
                strength *= 2;
            }
        }
        
        // The flyaway label shows attackStrength rounded, without the multiplier or the doubling.
        // Its callback clears targeting once the target's health is zero.
        Match3Board.flyaways.ShowFlyToPos(FlyToPos.eType.Attack, strength, rectTransform.position, pos, _playerInfo._gemType, Mathf.RoundToInt(attackStrength).ToString(), otherCard, () =>
        {
            if (otherCard.currentHealth <= 0)
            {
                //Finally killed the target, clear targeting system.
                Hockey.game.SetTargetCardForUser();
            }
        });

        // Example: a target with pending health 50 hit for 20 drops to 30 and this returns false.
        // A second launch of 30 before either lands drops it to 0 and returns true.
        otherCard.pendingHealth -= strength;
        return otherCard.pendingHealth <= 0;
    }

    /// <summary>
    /// Handles gems collected for this card. value is added to the turn total first, so
    /// attackStrength already counts it. Hearts heal by value in health points and pucks drain the
    /// powerup countdown. Other gems refresh the attack number, and on human cards they also drain
    /// the countdown. The powered-up sound plays only for the gem that takes the countdown from
    /// above zero to zero: a countdown of 2 hit by 3 pucks clamps to 0 and plays it.
    /// </summary>
    public void OnGemArrived(int value, eGemType gemType)
    {
        _gemsCollectedThisTurn += value;
        int oldCooldown = _powerupCoolDown;
        if (gemType == eGemType.Heart)
        {
            currentHealth += value;
        }
        else if (gemType == eGemType.Puck)
        {
            powerupCoolDown -= value;
        }
        else if (_gemsCollectedThisTurn >= 0)
        {
            UpdateAttackStrengthText(attackStrength);

            if (isHuman)
            {
                powerupCoolDown -= value;
            }
        }

        if (oldCooldown > 0 && powerupCoolDown <= 0)
        {
            SoundManager.PlayAudioClip(_poweredupSfx);
        }
        else
        {
            SoundManager.PlayAudioClip(_arriveSfx);
        }
    }

    /// <summary>
    /// Buff flyaways shorten the powerup countdown by strength rounded with Mathf.RoundToInt, which
    /// rounds halves to even, so 2.5 takes off 2 and 3.5 takes off 4.
    /// </summary>
    public void OnBuffArrived(float strength)
    {
        powerupCoolDown -= Mathf.RoundToInt(strength);
    }


    /// <summary>
    /// Stops any count-up still running so only one coroutine writes the text, then starts a new
    /// one from _lastAttackStrength. A stopped count-up never updates _lastAttackStrength, so the
    /// next one starts from the earlier target rather than from the number on screen.
    /// </summary>
    public void UpdateAttackStrengthText(float target = 0)
    {
        if (_updateAttackStrengthTextCoroutine != null)
        {
            StopCoroutine(_updateAttackStrengthTextCoroutine);
        }

        _updateAttackStrengthTextCoroutine = StartCoroutine(UpdateAttackStrengthText_Coroutine(target));
    }

    /// <summary>
    /// Human cards need both icon images and show the powerup sprite in both. CPU cards need only
    /// the small image and show their attack sprite. A missing sprite leaves the current override
    /// in place.
    /// </summary>
    private void UpdateBoostIcon()
    {
        if (isHuman)
        {
            if (_playerInfo == null || _specialPowerBigIcon == null || _specialPowerSmallIcon == null)
            {
                return;
            }

            Sprite icon = SpriteUtils.GetPowerupSprite(_playerInfo);
            if(icon != null)
            {
                _specialPowerSmallIcon.overrideSprite = icon;
                _specialPowerBigIcon.overrideSprite = icon;
            }
        }
        else if (_playerInfo != null && _specialPowerSmallIcon != null)
        {
            Sprite icon = SpriteUtils.GetCpuAttackSprite(_playerInfo);
            if (icon != null)
            {
                _specialPowerSmallIcon.overrideSprite = icon;
            }
        }
    }

    /// <summary>
    /// Tapping a CPU card makes it the user's target; taps on human cards do nothing here.
    /// </summary>
    public void OnTapped()
    {
        if (!_isHuman)
        {
            SoundManager.PlaySFX(SFX.DROP_COMPLETE);
            Hockey.game._lastTappedTargetCard = this;
            Hockey.game.SetTargetCardForUser(this);
        }
    }

    /// <summary>
    /// Ignored while the board, the flyaways or the game is busy, or while input is off. When the
    /// maximum is above zero, the countdown is refilled before the coroutine starts, so repeat taps
    /// fail the zero check until it runs down again.
    /// </summary>
    public void OnPowerupTapped()
    {
        if (Match3Board.board.isBusy || Match3Board.flyaways.isBusy || Hockey.game.isCardFxActive || Hockey.game.IsBusy() || !Match3Board.board.allowInput)
            return;
        if (!isBlocked && _powerupCoolDown == 0)
        {
            ResetPowerupCoolDown();

            StartCoroutine(DoPowerupTapped());
        }
    }

    /// <summary>
    /// Applies the card's powerup. The puck meter chooses a minigame by battle zone: 1 or higher
    /// plays shooting, 0 plays passing, and -1 or lower plays checking. Every other card shows the
    /// popup keyed POWERUP_ plus the upper-cased powerup name, runs its case, dims the board until
    /// the flyaways finish, and then ends the move.
    /// </summary>
    protected IEnumerator DoPowerupTapped()
    {
        if (_playerInfo._gemType == eGemType.Puck)
        {
            SoundManager.PlaySFX(SFX.PUCKMETER_USED);
            if(puckMeterVFX != null)
            {
                puckMeterVFX.Activate(false);
            }

            if (Hockey.game.currentBattleZoneIdx >= 1)
            {
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PUCK_METER_USED_AT_ATTACKING_ZONE);
                Hockey.game.PlayShootingGame(this);

            }
            else if (Hockey.game.currentBattleZoneIdx == 0)
            {
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PUCK_METER_USED_AT_NEUTRAL_ZONE);
                Hockey.game.PlayPassingGame(this);
            }
            else if (Hockey.game.currentBattleZoneIdx <= -1)
            {
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PUCK_METER_USED_AT_DEFENDING_ZONE);
                Hockey.game.PlayCheckingGame(this);
            }
        }
        else
        {
            SoundManager.PlaySFX(SFX.USER_POWERUP);

            Game.analyticsManager.AM_trackInGameStatsPowerUpUsed(_playerInfo._powerupType);
            Hockey.game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("POWERUP_" + _playerInfo._powerupType.ToString().ToUpper()));
            switch (_playerInfo._powerupType)
            {
                case PlayerInfo.ePowerupType.AddColor:
                    // A negative powerupValue means the card's own colour; otherwise it is cast to
                    // the gem type to add.
                    eGemType gemType = _playerInfo.powerupValue < 0 ? _playerInfo._gemType : (eGemType)_playerInfo.powerupValue;
                    List<Match3Gem> gemList = Match3Board.board.PickRandomGemsToReplace(gemType, eGemBonusType.None, _playerInfo.powerupAmt);
                    foreach (Match3Gem gem in gemList)
                    {
                        Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                        Match3Board.flyaways.ShowFlyToPosForGemReplace(rectTransform.position, endPos, gem, gemType, eGemBonusType.None);
                    }
                    Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(SecondaryIncentive.GetIncentiveTypeForAddColorPowerUp(gemType), 1);
                    Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(gemList);
                    break;
                case PlayerInfo.ePowerupType.Buff:
                    {
                        // Buffs fly to every active user card except this one. Each flyaway
                        // carries the value and the turn count.
                        foreach (PlayerCard pc in Hockey.game.activeUserCards)
                        {
                            if (pc != this)
                            {
                                Vector3 endPos = MathUtil.SwitchToRectTransform(pc.rectTransform, Match3Board.flyaways.rectTransform);
                                Match3Board.flyaways.ShowFlyToPosForBuff(_playerInfo.powerupValue, _playerInfo.powerupAmt, rectTransform.position, endPos, pc);
                            }
                        }
                        break;
                    }
                case PlayerInfo.ePowerupType.Debuff:
                    {
                        foreach (PlayerCard pc in Hockey.game.activeCpuCards)
                        {
                            if (pc != this)
                            {
                                Vector3 endPos = MathUtil.SwitchToRectTransform(pc.rectTransform, Match3Board.flyaways.rectTransform);
                                Match3Board.flyaways.ShowFlyToPosForBuff(_playerInfo.powerupValue, _playerInfo.powerupAmt, rectTransform.position, endPos, pc);
                                // Debuff sends the same buff flyaway but then applies a negated
                                // attribute buff to each CPU card.
                                pc.SetAttribBuff(-_playerInfo.powerupValue, _playerInfo.powerupAmt);
                            }
                        }
                        break;
                    }
                case PlayerInfo.ePowerupType.BoardDefense:
                    {
                        List<Match3Gem> gemsList= Match3Board.board.PickBlockersToReplace();
                        foreach (Match3Gem gem in gemsList)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPosForGemReplace(rectTransform.position, endPos, gem, _playerInfo._gemType, eGemBonusType.None);
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_BOARD_DEFENSE, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(gemsList);
                        break;
                    }
                // Delays each CPU attack by powerupAmt turns. The flyaway here is only visual,
                // with zero strength and no target or callback.
                case PlayerInfo.ePowerupType.AddAttackCounter:
                    {
                        foreach (PlayerCard pc in Hockey.game.activeCpuCards)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(pc.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPos(FlyToPos.eType.Other, 0, rectTransform.position, endPos, _playerInfo._gemType, string.Empty, null, null);
                            pc.coolDown += _playerInfo.powerupAmt;
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_ATTACK_COUNTER, 1);
                        break;
                    }
                case PlayerInfo.ePowerupType.KillOpponent:
                    {
                        // Needs a user target; with none, nothing happens and no incentive is
                        // counted. AttackCard with float.MaxValue drives pending health far below
                        // zero, so it returns true and the card is removed at once.
                        PlayerCard pc1 = Hockey.game.userTargetCard;
                        if (pc1 != null)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(pc1.rectTransform, Match3Board.flyaways.rectTransform);
                            float strength = float.MaxValue;
                            if (AttackCard(pc1, strength))
                            {
                                Hockey.game.activeCpuCards.Remove(pc1);
                                Hockey.game.SetTargetCardForUser();
                            }
                            Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_KILL_OPPONENT, 1);
                        }
                        break;
                    }
                case PlayerInfo.ePowerupType.AttackNow:
                    {
                        // Cards killed by this attack are gathered first and removed after the
                        // loop, because removing from activeCpuCards while the foreach runs over
                        // it would throw.
                        List<PlayerCard> playerCardList = new List<PlayerCard>();
                        foreach (PlayerCard pc1 in Hockey.game.activeCpuCards)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(pc1.rectTransform, Match3Board.flyaways.rectTransform);
                            float strength = _playerInfo.powerupAmt;
                            if (AttackCard(pc1, strength))
                            {
                                playerCardList.Add(pc1);
                                if(Hockey.game.userTargetCard == pc1)
                                {
                                    Hockey.game.SetTargetCardForUser();
                                }
                            }
                        }
                        foreach(PlayerCard pc in playerCardList)
                        {
                            Hockey.game.activeCpuCards.Remove(pc);
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_ATTACK_NOW, 1);
                        break;
                    }
                case PlayerInfo.ePowerupType.AddPucks:
                    {
                        List<Match3Gem> gemList1 = Match3Board.board.PickRandomGemsToReplace(eGemType.Puck, eGemBonusType.None, _playerInfo.powerupAmt);
                        foreach (Match3Gem gem in gemList1)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPosForGemReplace(rectTransform.position, endPos, gem, eGemType.Puck, eGemBonusType.None);
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_GREY_PUCK_COLORS, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(gemList1);
                        break;
                    }
                case PlayerInfo.ePowerupType.AddEnergy:
                    {
                        List<Match3Gem> gemList1 = Match3Board.board.PickRandomGemsToReplace(eGemType.Heart, eGemBonusType.None, _playerInfo.powerupAmt);
                        foreach (Match3Gem gem in gemList1)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPosForGemReplace(rectTransform.position, endPos, gem, eGemType.Heart, eGemBonusType.None);
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_ADD_YELLOW_HEART_COLORS, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(gemList1);
                        break;
                    }
                case PlayerInfo.ePowerupType.BoardShuffle:
                    {
                        Match3Board.board.InitBoard(Match3Board.board._width, Match3Board.board._height, true);
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_BOARD_SHUFFLE, 1);
                        break;
                    }
                case PlayerInfo.ePowerupType.ExplodeGems:
                    {
                        // powerupValue picks the gem type to destroy and powerupAmt sets how many.
                        // Each picked gem is flagged destroyNow after its flyaway starts.
                        List<Match3Gem> gemList1 = Match3Board.board.PickRandomGemsOfTypeToDestroy((eGemType)_playerInfo.powerupValue, eGemBonusType.None, _playerInfo.powerupAmt, true);
                        foreach (Match3Gem gem in gemList1)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPos(FlyToPos.eType.Other, 0, rectTransform.position, endPos, _playerInfo._gemType, string.Empty, null, null);
                            gem.destroyNow = true;
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_EXPLODE_GEMS, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(gemList1);
                        break;
                    }
                case PlayerInfo.ePowerupType.ExplodeRow:
                    {
                        List<Match3Gem> accumGemList = new List<Match3Gem>();
                        int found = 0;
                        // Collects max(1, powerupAmt) distinct rows; a row counts as new when its
                        // first gem is not already collected. The cap of 200 attempts ends the
                        // loop when fewer distinct rows turn up, and a powerupAmt of 0 still
                        // clears one row.
                        for (int attempts = 0; found < Mathf.Max(1, _playerInfo.powerupAmt) && attempts < 200; ++attempts)
                        {
                            List<Match3Gem> gemList1 = Match3Board.board.PickRandomRowOfGemsToDestroy();
                            if (!accumGemList.Contains(gemList1[0]))
                            {
                                ++found;
                                accumGemList.AddRange(gemList1);
                            }
                        }
                        foreach (Match3Gem gem in accumGemList)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPos(FlyToPos.eType.Other, 0, rectTransform.position, endPos, _playerInfo._gemType, string.Empty, null, null);
                            gem.destroyNow = true;
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_EXPLODE_ROW, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(accumGemList);
                        break;
                    }
                case PlayerInfo.ePowerupType.ExplodeColumn:
                    {
                        List<Match3Gem> accumGemList = new List<Match3Gem>();
                        int found = 0;
                        // Same distinct-pick loop as ExplodeRow, over columns.
                        for (int attempts = 0; found < Mathf.Max(1, _playerInfo.powerupAmt) && attempts < 200; ++attempts)
                        {
                            List<Match3Gem> gemList1 = Match3Board.board.PickRandomColumnOfGemsToDestroy();                 
                            if (!accumGemList.Contains(gemList1[0]))
                            {
                                ++found;
                                accumGemList.AddRange(gemList1);
                            }
                        }
                        foreach (Match3Gem gem in accumGemList)
                        {
                            Vector3 endPos = MathUtil.SwitchToRectTransform(gem.rectTransform, Match3Board.flyaways.rectTransform);
                            Match3Board.flyaways.ShowFlyToPos(FlyToPos.eType.Other, 0, rectTransform.position, endPos, _playerInfo._gemType, string.Empty, null, null);
                            gem.destroyNow = true;
                        }
                        Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.USE_X_NUMBER_OF_POWER_UP_EXPLODE_COLUMN, 1);
                        Match3Board.board.UpdateProgressOfSecondaryIncentivesFromAffectedGems(accumGemList);
                        break;
                    }

            }
            Match3Board.board.StopHints();
            OnTapVFX(_playerInfo._gemType);
            Match3Board.board.ShowBoardDimmer(true);
            // waitForFlyAway counts down from 0.5 by frame time while the flyaways are busy, and
            // any remainder is then waited in real time, so the dimmer stays up for at least about
            // half a second. Flyaways busy for 0.2 seconds add a further 0.3 seconds; flyaways
            // busy for 0.8 seconds add nothing.
            float waitForFlyAway = 0.5f;
            while (Match3Board.board._flyaways.isBusy)
            {
                waitForFlyAway -= Time.deltaTime;
                yield return null;
            }

            if(waitForFlyAway > 0)
            {
                yield return new WaitForSecondsRealtime(waitForFlyAway);
            }
            Match3Board.board.ShowBoardDimmer(false);
            // For the gem-adding powerups, DelayActionUtil defers the end of the move, with 1 as
            // its first argument. IsRunDelayAction stays true until that action runs.
            if (UseDelayAction(_playerInfo._powerupType))
            {
                Match3Board.board.IsRunDelayAction = true;
                Debug.Log("Match3Board.board.IsRunDelayAction = " + Match3Board.board.IsRunDelayAction);
                DelayActionUtil.Instance.DoAction(1, () =>
                {
                    Match3Board.board.DoMoveEnd();
                    Match3Board.board.IsRunDelayAction = false;
                    Debug.Log("Match3Board.board.IsRunDelayAction = " + Match3Board.board.IsRunDelayAction);
                });
            }
            else
            {
                Match3Board.board.DoMoveEnd();
            }
        }
    }
    /// <summary>
    /// True only for AddColor, AddEnergy and AddPucks.
    /// </summary>
    private bool UseDelayAction(PlayerInfo.ePowerupType ePowerupType)
    {
        return ePowerupType == PlayerInfo.ePowerupType.AddColor
             || ePowerupType == PlayerInfo.ePowerupType.AddEnergy
             || ePowerupType == PlayerInfo.ePowerupType.AddPucks;
    }
    /// <summary>
    /// A target of 0 hides the number at once. Any other target shows the number and steps it from
    /// _lastAttackStrength to the target over 0.5 seconds of unscaled time, rounded to whole
    /// numbers each frame, then sets it exactly to the target. _isBusy is raised only for the
    /// stepped case and lowered at the end of either case.
    /// </summary>
    protected IEnumerator UpdateAttackStrengthText_Coroutine(float target)
    {
        if (_attackStrengthText != null)
        {
            if (target == 0)
            {
                _attackStrengthText.gameObject.SetActive(false);
                _lastAttackStrength = target;
                _updateAttackStrengthTextCoroutine = null;
            }
            else
            {
                _isBusy = true;
                _attackStrengthText.gameObject.SetActive(true);
                float newValue = _lastAttackStrength;
                float timer = 0;
                while (timer < 0.5f)
                {
                    newValue = MathUtil.LerpBetween(_lastAttackStrength, target, 0, 0.5f, timer);
                    _attackStrengthText.text = Mathf.RoundToInt(newValue).ToString();
                    timer += Time.unscaledDeltaTime;
                    yield return null;
                }
                _lastAttackStrength = target;
                _attackStrengthText.text = Mathf.RoundToInt(target).ToString();
            }
        }

        _isBusy = false;
        _updateAttackStrengthTextCoroutine = null;
    }

    /// <summary>
    /// Applies a hit that has just landed on this card, then plays a damage sound, fires the hit
    /// trigger and shows tinted damage particles.
    /// </summary>
    public void OnAttackArrived(float strength, eGemType gemType)
    {
        SoundManager.PlayRandomAudioClip(_damageSfx);
        // If pendingHealth was changed since the attack was launched (for example by AttackCard
        // subtracting the full strength), move toward it by this hit only, never past it, and keep
        // the damage of hits still in flight pending. Only when the two already agree is the
        // incoming strength applied again with the colour multiplier.
        float pending = pendingHealth;
        // Example: health is 100 and two hits of 30 have been launched, so pending health is 40.
        // The first landing sets health to max(70, 40) = 70; the setter copies 70 into
        // pendingHealth, so the saved 40 is written back. The second landing sets max(40, 40) =
        // 40, and the two values agree again.
        if (currentHealth > pending || currentHealth < pending)
        {
            currentHealth = Mathf.Max(currentHealth - strength, pending);
            pendingHealth = pending;
        }
        else
        {
            currentHealth -= strength * Game.playerDB.GetColorAdvantageMult(gemType, _playerInfo._gemType); // if health is unexpectedly modified, set it back
        }
        if (_animator != null)
        {
            _animator.SetTrigger(GET_HIT);
        }
        ShowDamageFx(gemType);
    }

    /// <summary>
    /// Reports whether the damage particle object is active in the hierarchy; ShowDamageFx is what
    /// switches it on.
    /// </summary>
    public bool isParticleSystemActive
    {
        get
        {
            if(_damageFx != null)
            {
                return _damageFx.gameObject.activeInHierarchy;
            }

            return false;
        }
    }

    /// <summary>
    /// Setting the count shows the blocked overlay when the count is above zero and writes the
    /// count into both countdown texts. The texts update only when the overlay object is assigned.
    /// </summary>
    public int blockedCountdown
    {
        get { return _blockedCountdown; }
        set
        {
            _blockedCountdown = value;
            if (_blockedObj != null)
            {
                _blockedObj.SetActive(_blockedCountdown > 0);
                if(_blockedCountdownText != null)
                {
                    _blockedCountdownText.text = _blockedCountdown.ToString();
                }

                if (_blockedCountdownInjuryText != null)
                {
                    _blockedCountdownInjuryText.text = _blockedCountdown.ToString();
                }
            }
        }
    }

    public void ShowInjuryIcon(bool show)
    {
        _injuryBlockObj.SetActive(show);
    }

    public void ShowPenaltyIcon(bool show)
    {
        _penaltyBlockObj.SetActive(show);
    }

    public bool isBlocked
    {
        get { return _blockedCountdown > 0; }
    }

    /// <summary>
    /// Trails the red bar behind the main health bar. After 0.3 seconds it drains at half the full
    /// bar per second until it reaches the main bar, pausing while the blocker popup animates and
    /// for 0.3 seconds afterwards. It ends snapped to current health over max health. When health
    /// rose, the loop never runs and the bar just snaps after the first wait.
    /// </summary>
    protected IEnumerator AnimateRedHealthSlider()
    {
        if (!animatedHealthSliderIsAnimating)
        {
            animatedHealthSliderIsAnimating = true;
            yield return new WaitForSeconds(0.3f);
            while (_healthAnimatedSlider.value > _healthSlider.value)
            {
                if (Match3Board.board._blockerPopUp.isAnimating)
                {
                    while (Match3Board.board._blockerPopUp.isAnimating)
                    {
                        yield return null;
                    }
                    yield return new WaitForSeconds(0.3f);
                }
                _healthAnimatedSlider.value -= Time.deltaTime * .5f;
                yield return null;
            }
            _healthAnimatedSlider.value = _currentHealth / _maxHealth;
            animatedHealthSliderIsAnimating = false;
        }
    }

    /// <summary>
    /// Pulses the cooldown text. t moves exactly to duration by unscaled time while the angle runs
    /// from 0 to π, and its sine lifts the scale from 1 to 1.2 at the midpoint and back. The scale
    /// is reset to 1 at the end.
    /// </summary>
    protected IEnumerator DoCooldownPulse(float length)
    {
        float duration = length;
        float t = 0;
        float scale = 1;
        RectTransform textRectTransform = _coolDownText.gameObject.GetComponent<RectTransform>();
        while (t < duration)
        {
            t = Mathf.MoveTowards(t, duration, Time.unscaledDeltaTime);
            float rad = MathUtil.LerpBetween(0, Mathf.PI, 0, duration, t);

            scale = MathUtil.LerpBetween(1, 1.2f, 0, 1, Mathf.Sin(rad));
            textRectTransform.localScale = Vector3.one * scale;
            yield return null;
        }

        textRectTransform.localScale = Vector3.one;
    }

    /// <summary>
    /// Each frame, pins the card over its 3D model by projecting the model position plus the
    /// overlay offset into _cpuCardParent's space.
    /// </summary>
    protected void Update()
    {
        if (Hockey.game != null && _modelObj != null)
        {
            rectTransform.anchoredPosition = Hockey.game.WorldPosToRectTransformPos(_modelObj.transform.position + _modelOverlayOffset, Hockey.game._cpuCardParent);
        }
    }

    /// <summary>
    /// While this card is the user's target, moves the target pointer onto the card whenever their
    /// positions differ.
    /// </summary>
    private void FixedUpdate()
    {
        if (Hockey.game.userTargetCard == this && Hockey.game.TargetPointerPosition != rectTransform.position)
        {
            Hockey.game.SetTargetPointerPosition(rectTransform.position);
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }

            return _rectTransform;
        }
    }

    /// <summary>
    /// Every health change ends here. The value is clamped to the range 0 to max health before the
    /// bar, colour and text update. The fill colour blends toward the normal colour on heals, by
    /// the fill ratio, and toward red on damage, by one minus the ratio, so a hit to half health
    /// blends halfway to red. The text rounds both values up, so 12.1 of 100 reads 13/100. At zero
    /// the card dies and leaves activeCpuCards. The trailing bar coroutine starts on each set, and
    /// pendingHealth is finally synced to the clamped value.
    /// </summary>
    public float currentHealth
    {
        get { return _currentHealth; }
        set
        {
            _currentHealth = value;
            _currentHealth = Mathf.Clamp(_currentHealth, 0f, _maxHealth);
            if (_healthSlider != null)
            {
                _healthSlider.value = _currentHealth / _maxHealth;
                if (fillSlider != null)
                {
                    if (previousHealth == -1)
                    {
                        previousHealth = _currentHealth;
                    }
                    if (previousHealth != _currentHealth)
                    {
                        if (previousHealth < currentHealth)
                        {
                            fillSlider.color = Color.Lerp(fillSlider.color, healthSliderNormalColor, _healthSlider.value);
                        }
                        else
                        {
                            fillSlider.color = Color.Lerp(fillSlider.color, Color.red, 1 - _healthSlider.value);

                        }
                        previousHealth = _currentHealth;
                    }
                  
                }
            }

            if (_healthText != null)
            {
                _healthText.text = Mathf.CeilToInt(_currentHealth) + "/" + Mathf.CeilToInt(_maxHealth);
            }

            if (_currentHealth <= 0)
            {
                Die();
                if (Hockey.game.activeCpuCards.Contains(this))
                {
                    Hockey.game.activeCpuCards.Remove(this);
                }
            }

            if (_healthAnimatedSlider != null)
            {
                StartCoroutine(AnimateRedHealthSlider());
            }

            pendingHealth = currentHealth;
        }
    }

    public float pendingHealth
    {
        get { return _pendingHealth; }
        set { _pendingHealth = value; }
    }

    public bool isHuman
    {
        get { return _isHuman; }
    }

    public bool isCpu
    {
        get { return !isHuman; }
    }

    /// <summary>
    /// CPU cards always report 3, which makes their attackStrength exactly attack plus buff;
    /// setting the property still stores the value.
    /// </summary>
    public int gemsCollectedThisTurn
    {
        get { return isCpu ? 3 : _gemsCollectedThisTurn; }
        set { _gemsCollectedThisTurn = value; }
    }

    public void OnRoundEnd()
    {
    }

    public void SetAttribBuff(int value, int turns)
    {
        _attribBuff.Set(value, turns);
    }

    public AttribBuff attribBuff
    {
        get { return _attribBuff; }
    }

    /// <summary>
    /// Zero gem value gives zero. Up to 3 gems the base attack scales linearly, and above 3 each
    /// extra point adds a quarter. The buff is added after that, and on human cards only the result
    /// is scaled by the user attack scale. With attack 10, no buff and a scale of 1: 2 gems give
    /// 6.67, 3 give 10 and 5 give 15.
    /// </summary>
    public float attackStrength
    {
        get
        {
            if (gemsCollectedThisTurn == 0)
            {
                return 0f;
            }

            float attribAmt = 0;
            if (_attribBuff.remaining > 0)
            {
                attribAmt = _attribBuff.amt;
            }

            float gameAttackScale = 1;
            if(isHuman)
            {
                gameAttackScale = Game.currentGameInfo._userAttackScale;
            }
            if (gemsCollectedThisTurn >= 3)
            {
                return gameAttackScale * ((1 + (gemsCollectedThisTurn - 3) * .25f) * _playerInfo.attack + attribAmt);
            }
            else
            {
                return gameAttackScale * ((gemsCollectedThisTurn / 3f) * _playerInfo.attack + attribAmt);
            }
        }
    }

    public bool isBusy
    {
        get { return _isBusy; }
    }

    /// <summary>
    /// Setting the cooldown shows ! at zero and the number otherwise, and pulses the text for 0.25
    /// seconds.
    /// </summary>
    public int coolDown
    {
        get { return _coolDown; }
        set
        {
            _coolDown = value;
            if (_coolDownText != null)
            {
                _coolDownText.text = _coolDown == 0 ? "!" : _coolDown.ToString();
                StartCoroutine(DoCooldownPulse(0.25f));
            }
        }
    }

    /// <summary>
    /// Clamped to the range 0 to _maxPowerupCooldown. The slider shows charge gained rather than
    /// turns left: with a maximum of 5 and 2 left it moves to (5 - 2) / 5 = 0.6. Any earlier slider
    /// tween is stopped first so two never fight. At zero the highlight and the special power panel
    /// switch on. The puck meter also re-shows its highlight and its slider, which the panel just
    /// hid, and starts its effect.
    /// </summary>
    public int powerupCoolDown
    {
        get { return _powerupCoolDown; }
        set
        {
            _powerupCoolDown = Mathf.Clamp(value, 0, _maxPowerupCooldown);
            if (_powerupCoolDownSlider != null)
            {
                if (sliderMove != null)
                {
                    StopCoroutine(sliderMove);
                    sliderMove = null;
                }

                float toValue = (((float)_maxPowerupCooldown - (float)_powerupCoolDown) / (float)_maxPowerupCooldown);
                sliderMove = StartCoroutine(MoveSlider(_powerupCoolDownSlider, toValue));
            }
            if (_powerupHighlight != null)
            {
                _powerupHighlight.gameObject.SetActive(_powerupCoolDown == 0);
                if(powerupCoolDown == 0)
                {
                    SetPowerUpPanelActive(true);
                }
                else
                {
                    SetPowerUpPanelActive(false);
                }
            }

            if (puckMeterVFX != null && _playerInfo._gemType == eGemType.Puck && powerupCoolDown == 0)
            {
                _powerupHighlight.gameObject.SetActive(true);
                _powerupCoolDownSlider.gameObject.SetActive(true);
                puckMeterVFX.Activate(true);
            }
        }
    }
    /// <summary>
    /// The running slider tween, kept so the next powerupCoolDown change can stop it.
    /// </summary>
    private Coroutine sliderMove;

    /// <summary>
    /// Moves the slider toward newValue by a fraction of the remaining gap each frame, deltaTime
    /// times 5, then snaps once it is within 0.05.
    /// </summary>
    private IEnumerator MoveSlider(Slider slider, float newValue)
    {
        while (Mathf.Abs(slider.value - newValue) > 0.05)
        {
            slider.value = Mathf.Lerp(slider.value, newValue, Time.deltaTime * 5.0f);
            yield return null;
        }

        slider.value = newValue;
    }

    /// <summary>
    /// The ready state shows the special power panel and glow and hides the countdown slider, name
    /// and position; false reverses each of these.
    /// </summary>
    private void SetPowerUpPanelActive(bool state)
    {
        if(_specialPowerPanel != null)
        {
            _specialPowerPanel.SetActive(state);
        }

        if (_backgroundGlow != null)
        {
            _backgroundGlow.SetActive(state);
        }

        if(_powerupCoolDownSlider != null)
        {
            _powerupCoolDownSlider.gameObject.SetActive(!state);
        }

        if(_name != null)
        {
            _name.gameObject.SetActive(!state);
        }

        if (_posText != null)
        {
            _posText.gameObject.SetActive(!state);
        }

    }

    public bool canUsePowerup
    {
        get { return powerupCoolDown >= 0; }
    }

    /// <summary>
    /// A blocked card counts as not alive even though _isAlive stays true.
    /// </summary>
    public bool isAlive
    {
        get { return _isAlive && !isBlocked; }
    }

    public int reviveCounter
    {
        get { return _reviveCounter; }
        set { _reviveCounter = value; }
    }

    public Animator animator
    {
        get { return _animator; }
    }
}
