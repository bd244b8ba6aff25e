/*
 * A pooled UI gem on a match-3 board that handles its own placement, motion, input and effects.
 * SetUpNewGem takes an instance from the pool and registers it in Match3Board.board.boardData and
 * knownGems. OnDisable undoes that registration and resets the gem's fields, so a disabled gem can
 * be reused. Movement runs through chained iTween callbacks. A fall goes DoLandingBounceUp →
 * DoLandingBounceDown → IsDoneTweening, and _isBusy stays true until the last step. Dragging fills
 * the board's currentMove, and an adjacent gem then calls MakeMove. The board calls OnMoveComplete
 * after each move, which counts countdowns down and flips chameleon gems.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using TMPro;

public class Match3Gem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler {

    /// <summary>
    /// Passed to iTween as a speed rather than a time, so a fall lasts longer the farther the gem
    /// has to drop.
    /// </summary>
    public const float FALL_SPEED = 1000f;
    /// <summary>
    /// Fixed length of a swap tween. MoveToPosAndBack also uses it for both legs and as the return
    /// leg's delay, so that round trip takes twice this.
    /// </summary>
    public const float SWAP_TIME = 0.2f;
    /// <summary>
    /// Length of each of the two landing-bounce legs.
    /// </summary>
    public const float BOUNCE_TIME = 0.05f;

    /// <summary>
    /// For chameleon gems this value is swapped with _chameleonSwitchType on each ChameleonSwitch,
    /// so matching always uses the current side.
    /// </summary>
    public eGemType _gemType;
    public eGemBonusType _bonusType;

    public Image   _icon;
    public Image _overlay;
    public TextMeshProUGUI _coundownText;
    public float _hintScale = 1.2f;
    public float _hintSpeed = 5f;
    [Tooltip("How often should a chameleon gem hint it's other type, in seconds. Will get +- 1 sec for randomization.")]
    public float _chameleonHintFrequency = 3f;
    /// <summary>
    /// Length of one ChameleonHint run: the _Progress value rises for a third of this, holds for a
    /// third, then falls for about a third.
    /// </summary>
    public float _chameleonHintDuration = 2f;

    /// <summary>
    /// Non-null while DoHinting runs. StartHintFlash checks it so repeated calls don't stack
    /// coroutines, and StopHintFlash clears it.
    /// </summary>
    protected Coroutine _hintCoroutine = null;
    protected Coroutine _warningCoroutine = null; //!< Used to track if the gem is doing the 'shake prior to going away' animation
    /// <summary>
    /// Non-null while ChameleonHint runs. The coroutine clears it itself when it ends, or
    /// ChameleonSwitchAroundGemType clears it when it stops the hint early.
    /// </summary>
    protected Coroutine _chameleonHintCourotine = null;

    /// <summary>
    /// (-1,-1) means the gem is not on the board. SetDesiredBoardPos only clears an old cell when
    /// both coordinates are non-negative.
    /// </summary>
    protected Vector2 _boardPos = new Vector2(-1f, -1f);
    /// <summary>
    /// True while a tween chain or Deactivate_Internal is running. IsDoneTweening and
    /// ResetFieldValues set it back to false.
    /// </summary>
    protected bool _isBusy;
    protected Color _gemColor = new Color();
    protected RectTransform _rectTransform;
    /// <summary>
    /// -1 means the gem has no countdown. While it is above 0 the number shows and the gem shakes,
    /// and OnMoveComplete fires the gem's effect when it reaches 0.
    /// </summary>
    protected int _countdown = -1;
    protected bool _wasUserMove;
    protected bool _destroyNow;
    protected bool _destroyedByCountdown;
    /// <summary>
    /// The other type a chameleon gem flips to. It only takes effect for gems whose bonus type is
    /// Chameleon (see chameleonSwitchType).
    /// </summary>
    protected eGemType _chameleonSwitchType = eGemType.Passing;

    /// <summary>
    /// Tint used for shatter particles, looked up by gem type. SetUpNewGem indexes this directly,
    /// so a type with no entry throws KeyNotFoundException. The zero-alpha entries make
    /// TintParticles receive true as its second argument.
    /// </summary>
    public static Dictionary<eGemType, Color> _gemColors = new Dictionary<eGemType, Color> {
        { eGemType.Puck, new Color(0.5f, 0.5f, 0.5f, 1f) },
        { eGemType.Defense, new Color(0.2f, 0.3f, 1f, 1f) },
        { eGemType.PuckHandling, new Color(0.2f, 1f, 0.3f, 1f) },
        { eGemType.Sniper, new Color(1f, 0.1f, 0f, 1f) },
        { eGemType.Passing, new Color(1f, 0.5f, 0.05f, 1f) },
        { eGemType.Toughness, new Color(0.75f, 0.2f, 0.75f, 1f) },
        { eGemType.Heart, new Color(1f, 0.85f, 0.1f, 1f) },
        { eGemType.CPU_Sniper, new Color(1f, 0.1f, 0f, 1f) },
        { eGemType.CPU_Injury, new Color(0.5f, 0.5f, 0.5f) },
        { eGemType.Ref, new Color(0f, 0f, 0f, 0f) },
        { eGemType.GoalieMask, new Color(0f, 0f, 0f, 0f) }, //!< No special color for goalie mask
        { eGemType.CPU_Double, new Color(1f, 0.1f, 0f, 1f) }
    };

    public Color GemColor { get { return _gemColor; } }

    /// <summary>
    /// Takes a gem from the pool, keyed by bonus type, and sets it up. SetDesiredBoardPos has to
    /// run before SnapToBoardPos because the snap reads boardPos. UpdateAppearance has to run after
    /// the type and bonus fields are assigned. The default countdown of -1 means no countdown.
    /// Registration in knownGems pairs with the removal in OnDisable.
    /// </summary>
    public static Match3Gem SetUpNewGem(int x, int y, eGemType gemType, eGemBonusType bonusType = eGemBonusType.None, int countdown = -1) {
        Match3Gem gem = Match3GemPooler.Instance.GetGemFromPool(bonusType);
        gem.gameObject.SetActive(true);
        gem.SetDesiredBoardPos(x, y);

        gem._gemType = gemType;
        gem._bonusType = bonusType;
        gem._countdown = countdown;
        gem._gemColor = _gemColors[gemType];

        gem.SnapToBoardPos();
        gem.UpdateAppearance();
        gem.gameObject.name = "Gem_" + gemType.ToString() + "_" + bonusType.ToString();

        Match3Board.board.knownGems.Add(gem);
        return gem;
    }

    public void UpdateAppearance() {
        // Chameleon gems need to be hinting during main game, for FTUE
        if (_bonusType == eGemBonusType.Chameleon) {
            // Needs to be a copy of material otherwise it will apply the changes directly to the material for ALL the other chameleon all
            if (_icon.material.shader == Match3Board.board.ChameleonGemMaterial.shader == false) {
                _icon.material = Instantiate(Match3Board.board.ChameleonGemMaterial);
                _icon.sprite = null;
                StartCoroutine(ChamelionConstantHinting());
            }
            // The shown sprite comes from _gemType and the shader's next texture from
            // _chameleonSwitchType. Resetting _Progress to 0 shows the current type fully. This is
            // how ChameleonSwitch's 0→1 animation ends up matching the swapped sprites.
            SetUpChameleonSprites(
                SpriteUtils.GetGem(GetSpriteName(_gemType, _bonusType) + "_Chameleon"),
                SpriteUtils.GetGem(GetSpriteName(_chameleonSwitchType, _bonusType) + "_Chameleon"));
            _icon.material.SetFloat("_Progress", 0);
        }
        else {
            _icon.sprite = SpriteUtils.GetGem(GetSpriteName(_gemType, _bonusType));
        }
        
        // Both ice kinds show an overlay named after the bonus, e.g. "Overlay_CPU_Ice". Every
        // other bonus hides it, which clears an overlay left over from a pooled gem's previous
        // use.
        if (_overlay != null) {
            if (_bonusType == eGemBonusType.CPU_Ice) {
                _overlay.gameObject.SetActive(true);
                _overlay.sprite = SpriteUtils.GetOverlay("Overlay_" + _bonusType.ToString());
            }
            else if (_bonusType == eGemBonusType.Permanent_Ice) {
                _overlay.gameObject.SetActive(true);
                _overlay.sprite = SpriteUtils.GetOverlay("Overlay_" + _bonusType.ToString());
            }
            else {
                _overlay.gameObject.SetActive(false);
            }
        }

        UpdateCountdownText();
    }

    /// <summary>
    /// Also drives the shake. For example, a countdown of 3 shows "3" and starts DoWarning, while 0
    /// or -1 hides the text and stops the shake.
    /// </summary>
    public void UpdateCountdownText() {
        if (_coundownText != null) {
            _coundownText.gameObject.SetActive(_countdown > 0);
            _coundownText.text = _countdown.ToString();
        }

        if (_countdown > 0) {
            StartWarning();
        }
        else {
            StopWarning();
        }
    }

    /// <summary>
    /// Bomb_L ignores the gem type and gives "Gem_Bomb_L". None, both ices and Chameleon give
    /// "Gem_&lt;type&gt;", e.g. "Gem_Sniper". Any other bonus gives
    /// "Gem_&lt;type&gt;_&lt;bonus&gt;".
    /// </summary>
    public static string GetSpriteName(eGemType gemType, eGemBonusType bonusType) {
        if (bonusType == eGemBonusType.Bomb_L) {
            return "Gem_" + bonusType.ToString();
        }
        else if (bonusType == eGemBonusType.None ||
                bonusType == eGemBonusType.CPU_Ice ||
                bonusType == eGemBonusType.Permanent_Ice ||
                bonusType == eGemBonusType.Chameleon) {
            return "Gem_" + gemType.ToString();
        }
        else {
            // Skating bonusTypes change the initial gem
            return "Gem_" + gemType.ToString() + "_" + bonusType.ToString();
        }
    }

    /// <summary>
    /// Only CPU_Ice gets a name ("Overlay_CPU_Ice"); every other bonus type returns an empty
    /// string.
    /// </summary>
    public static string GetOverlayName(eGemType gemType, eGemBonusType bonusType) {
        if (bonusType == eGemBonusType.CPU_Ice) {
            return "Overlay_" + bonusType.ToString();
        }
        return string.Empty;
    }

    /// <summary>
    /// Integer Random.Range excludes its max, so this picks an index from 0 to count-1 and casts
    /// it. That maps onto the enum's members only if their values run from 0 to count-1, and it can
    /// return any member, including the CPU types.
    /// </summary>
    public static eGemType GetRandomGemType() {
        int count = System.Enum.GetNames(typeof(eGemType)).Length;
        return (eGemType)(Random.Range(0, (count)));
    }

    /// <summary>
    /// The +1 makes end inclusive; for example, (2, 4) can return 2, 3 or 4.
    /// </summary>
    public static eGemType GetRandomGemTypeFromRange(int start, int end) {
        return (eGemType)(Random.Range(start, end + 1));
    }

    /// <summary>
    /// Cleanup for pooling. When the GameObject is deactivated Unity stops its coroutines, so the
    /// warning handle is just cleared so StartWarning can start a fresh one. Scale and rotation are
    /// reset because the hint pulse and warning shake leave them changed.
    /// </summary>
    protected void OnDisable() {
        StopHintFlash();
        rectTransform.localScale = Vector3.one;
        _warningCoroutine = null;
        rectTransform.localEulerAngles = Vector3.zero;

        // Drops the board's reference only if it points at this gem.
        if (_gemType == eGemType.Ref && Match3Board.board.refGem == this) {
            Match3Board.board.refGem = null;
        }

        Match3Board.board.knownGems.Remove(this);
        
        // Reset field values
        ResetFieldValues();
    }

    /// <summary>
    /// Gem Pooler might not use SetUpNewGem everytime, so it is necessary to reset the fields manually
    /// </summary>
    private void ResetFieldValues() {
        _wasUserMove = false;
        _destroyNow = false;
        _destroyedByCountdown = false;
        // Resetting to (-1,-1) stops the next SetDesiredBoardPos from clearing a cell that
        // belonged to this gem's previous use.
        _boardPos = new Vector2(-1, -1);
        _isBusy = false;
        // Without a chameleon-shader material, the next UpdateAppearance makes a fresh copy and
        // restarts the hinting loop.
        _icon.material = null;
    }

    #region Position Methods
    public void SetDesiredBoardPos(Vector2 pos) {
        SetDesiredBoardPos(Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y));
    }

    /// <summary>
    /// Clears the old cell only if this gem still owns it. For example, when A at (2,3) and B at
    /// (3,3) swap, A.Set(3,3) clears (2,3) and takes (3,3). B.Set(2,3) then leaves (3,3) alone
    /// because A now holds it, and takes (2,3). A negative x or y takes the gem off the board
    /// without placing it. Nothing moves on screen until SnapToBoardPos or MoveToBoardPos runs.
    /// </summary>
    public void SetDesiredBoardPos(int x, int y) {
        if (_boardPos.x >= 0 && _boardPos.y >= 0 && Match3Board.board.boardData[Mathf.RoundToInt(_boardPos.x)][Mathf.RoundToInt(_boardPos.y)] == this) {
            Match3Board.board.boardData[Mathf.RoundToInt(_boardPos.x)][Mathf.RoundToInt(_boardPos.y)] = null;
        }
        if (x >= 0 && y >= 0) {
            Match3Board.board.boardData[x][y] = this;
        }

        _boardPos.x = x;
        _boardPos.y = y;
    }

    public void SnapToBoardPos() {
        rectTransform.localPosition = Match3Board.board.GetPositionFromBoardPos(boardPos);
    }

    /// <summary>
    /// A swap uses a fixed time and ends at IsDoneTweening. A fall uses FALL_SPEED and chains into
    /// the landing bounce. iTween finds the oncomplete methods by name on oncompletetarget, so
    /// renaming them breaks the chain. _isBusy stays true until IsDoneTweening runs.
    /// </summary>
    public void MoveToBoardPos(bool isSwap) {
        Hashtable ht = new Hashtable();
        ht.Add("position", Match3Board.board.GetPositionFromBoardPos(boardPos));
        ht.Add("islocal", true);

        if (isSwap) {
            ht.Add("time", SWAP_TIME);
            ht.Add("oncomplete", "IsDoneTweening");
            SoundManager.PlaySFX(SFX.SWAP_START);
        }
        else {
            ht.Add("speed", FALL_SPEED);
            ht.Add("oncomplete", "DoLandingBounceUp");
        }

        ht.Add("easetype", iTween.EaseType.easeInSine);
        ht.Add("oncompletetarget", this.gameObject);

        iTween.MoveTo(this.gameObject, ht);

        _isBusy = true;
    }
    #endregion

    /// <summary>
    /// Each call lowers a positive countdown by one. When it reaches 0, the call marks the gem as
    /// destroyed by countdown and returns the gem type's minigame. For example, a CPU_Injury gem at
    /// 1 goes to 0 and returns Injury. Any other type returns RandomBomb only when its bonus is
    /// CPU_RandomBomb. A triggering return skips the chameleon flip below.
    /// </summary>
    public eCpuPowerupMinigame OnMoveComplete() {
        if (_countdown > 0) {
            _countdown -= 1;
            UpdateCountdownText();

            if (_countdown == 0) {
                _destroyedByCountdown = true;

                switch(_gemType) {
                case eGemType.CPU_Sniper:
                    Debug.Log("eGemType.CPU_Sniper triggering shot");
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.CHERRY_TRIGGERED);
                    return eCpuPowerupMinigame.Shoot;
                case eGemType.CPU_Injury:
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.INJURY_TRIGGERED);
                    return eCpuPowerupMinigame.Injury;
                case eGemType.Ref:
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.REF_TRIGGERED);
                    return eCpuPowerupMinigame.Penalty;
                case eGemType.GoalieMask:
                    Debug.Log("eGemType.GoalieMask triggering shot");
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.MASK_TRIGGERED);
                    return eCpuPowerupMinigame.Shoot;
                case eGemType.CPU_Double:
                    Debug.Log("eGemType.CPU_Double boosting CPU attacks");
                    Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.DOUBLE_TRIGGERED);
                    return eCpuPowerupMinigame.Double;
                default:

                    if (_bonusType == eGemBonusType.CPU_RandomBomb) {
                        Debug.Log("eGemBonusType.CPU_RandomBomb spawning new gems");
                        Game.analyticsManager.AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent.BOMB_TRIGGERED);
                        return eCpuPowerupMinigame.RandomBomb;
                    }

                    break;
                }
            }
        }

        // Reached whenever no countdown effect fired, so a chameleon gem changes type on each such
        // call.
        if (_bonusType == eGemBonusType.Chameleon) {
            ChameleonSwitchAroundGemType();
        }

        return eCpuPowerupMinigame.None;
    }

    /// <summary>
    /// Tweens the gem 10% of the gem height lower than where it is now. For example, with a gem
    /// height of 100 it moves 10 units. It then hands off to DoLandingBounceDown, which returns the
    /// gem to its exact cell.
    /// </summary>
    public void DoLandingBounceUp() {
        Hashtable ht = new Hashtable();
        ht.Add("position", rectTransform.localPosition - Vector3.up * Match3Board.board._gemSize.y * 0.1f);
        ht.Add("time", BOUNCE_TIME);
        ht.Add("islocal", true);
        ht.Add("easetype", iTween.EaseType.easeOutQuad);
        ht.Add("oncomplete", "DoLandingBounceDown");
        ht.Add("oncompletetarget", this.gameObject);

        iTween.MoveTo(this.gameObject, ht);
        SoundManager.PlaySFX(SFX.DROP_COMPLETE);

        _isBusy = true;
    }

    /// <summary>
    /// Ends the fall chain on the gem's exact board position and then calls IsDoneTweening.
    /// </summary>
    public void DoLandingBounceDown() {
        Hashtable ht = new Hashtable();
        ht.Add("position", Match3Board.board.GetPositionFromBoardPos(boardPos));
        ht.Add("time", BOUNCE_TIME);
        ht.Add("islocal", true);
        ht.Add("easetype", iTween.EaseType.easeInQuad);
        ht.Add("oncomplete", "IsDoneTweening");
        ht.Add("oncompletetarget", this.gameObject);

        iTween.MoveTo(this.gameObject, ht);

        _isBusy = true;
    }

    /// <summary>
    /// Queues both tweens at once; the return leg's delay of SWAP_TIME starts it as the outgoing
    /// leg ends. Only the return leg calls IsDoneTweening. The original position is captured now,
    /// so the gem comes back to wherever it was at call time.
    /// </summary>
    public void MoveToPosAndBack(Vector3 pos) {
        Vector3 originalPos = rectTransform.localPosition;

        Hashtable goHt = new Hashtable();
        goHt.Add("position", pos);
        goHt.Add("islocal", true);
        goHt.Add("time", SWAP_TIME);
        goHt.Add("easetype", iTween.EaseType.easeInQuad);
        iTween.MoveTo(this.gameObject, goHt);


        Hashtable returnHt = new Hashtable();
        returnHt.Add("position", originalPos);
        returnHt.Add("islocal", true);
        returnHt.Add("delay", SWAP_TIME);
        returnHt.Add("time", SWAP_TIME);
        returnHt.Add("easetype", iTween.EaseType.easeInQuad);
        returnHt.Add("oncomplete", "IsDoneTweening");
        returnHt.Add("oncompletetarget", this.gameObject);
        iTween.MoveTo(this.gameObject, returnHt);

        _isBusy = true;
    }

    /// <summary>
    /// Final callback of every tween chain; clears the busy flag and any hint pulse left running.
    /// </summary>
    public void IsDoneTweening() {
        _isBusy = false;
        StopHintFlash();
    }

    /// <summary>
    /// Both gems must share the current type, and neither may be Bomb_L or either kind of ice. A
    /// chameleon gem therefore matches by whichever side it currently shows.
    /// </summary>
    public bool CanMatchWith(Match3Gem gem) {
        return this._gemType == gem._gemType
            && this._bonusType != eGemBonusType.Bomb_L
            && gem._bonusType != eGemBonusType.Bomb_L
            && this._bonusType != eGemBonusType.CPU_Ice
            && gem._bonusType != eGemBonusType.CPU_Ice
            && this._bonusType != eGemBonusType.Permanent_Ice
            && gem._bonusType != eGemBonusType.Permanent_Ice;
    }

    public bool IsDestroyable() {
        if (_bonusType == eGemBonusType.Bomb_L) {
            return false;
        }

        if (_gemType == eGemType.GoalieMask) {
            return false;
        }

        if (_bonusType == eGemBonusType.Permanent_Ice) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Plays the shatter and notifies the board through OnGemDestroyed. DeactivateForReplace
    /// instead disables the gem at once, without that notification.
    /// </summary>
    public void Deactivate() {
        StartCoroutine(Deactivate_Internal());
    }

    public void DeactivateForReplace(bool useWhiteColor = false) {
        ParticleColorChanger particles = VFXObjectPooler.Instance.GetParticleFromPool(BoardVFX.Shatter);
        particles.gameObject.SetActive(true);
        particles.transform.position = this.rectTransform.position - Vector3.forward;
        particles.gameObject.layer = LayerMask.NameToLayer("UI");
        particles.transform.SetAsFirstSibling();
        // Alpha-zero colours (Ref, GoalieMask) pass true to TintParticles.
        particles.TintParticles(useWhiteColor ? Color.white : _gemColor, _gemColor.a == 0f ? true : false);

        // Clears the cell only if this gem still owns it, so a gem that has already taken the spot
        // is not removed.
        if (Match3Board.board.boardData[(int)_boardPos.x][(int)_boardPos.y] == this) {
            Match3Board.board.boardData[(int)_boardPos.x][(int)_boardPos.y] = null;
        }

        this.gameObject.SetActive(false);
    }

    /// <summary>
    /// The cell is cleared before OnGemDestroyed so the board sees it as empty. The 0.15 s wait
    /// keeps the gem visible while the shatter starts. SetActive(false) then triggers OnDisable,
    /// which removes the gem from knownGems and resets its fields.
    /// </summary>
    public IEnumerator Deactivate_Internal() {
        _isBusy = true;

        ParticleColorChanger particles = VFXObjectPooler.Instance.GetParticleFromPool(BoardVFX.Shatter);
        particles.gameObject.SetActive(true);
        particles.transform.position = this.rectTransform.position - Vector3.forward;
        particles.gameObject.layer = LayerMask.NameToLayer("UI");
        particles.transform.SetAsFirstSibling();
        particles.TintParticles(_gemColor, _gemColor.a == 0f ? true : false);

        if (Match3Board.board.boardData[(int)_boardPos.x][(int)_boardPos.y] == this) {
            Match3Board.board.boardData[(int)_boardPos.x][(int)_boardPos.y] = null;
        }

        Match3Board.board.OnGemDestroyed(this);
        
        yield return new WaitForSeconds(0.15f);

        this.gameObject.SetActive(false);

        _isBusy = false;
        yield break;
    }

    #region Properties
    public Vector2 boardPos { get { return _boardPos; } }

    public bool isBusy { get { return _isBusy; } }

    public bool isAtDesiredPos { 
        get { return Mathf.Approximately(rectTransform.position.x, _boardPos.x) && Mathf.Approximately(rectTransform.position.y, _boardPos.y); } 
    }

    public bool wasUserMove { get { return _wasUserMove; } set { _wasUserMove = value;  } }

    /// <summary>
    /// Cached on first use because GetComponent is called on every access otherwise.
    /// </summary>
    public RectTransform rectTransform { get {
            if (_rectTransform == null) {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
    } }

    /// <summary>
    /// Ice gems can't start a drag or be swapped into.
    /// </summary>
    public bool canMove { get { return _bonusType != eGemBonusType.CPU_Ice && _bonusType != eGemBonusType.Permanent_Ice; } }

    public int countdown { get { return _countdown; } }
    public bool destroyNow { get { return _destroyNow; } set { _destroyNow = value;  } }
    public bool destroyedByCountdown { get { return _destroyedByCountdown; } }

    /// <summary>
    /// The getter gives a non-chameleon gem's own type. The setter ignores the value for
    /// non-chameleon gems and stores _gemType, so the bonus type must be set before this is
    /// assigned.
    /// </summary>
    public eGemType chameleonSwitchType {
        get {
            return _bonusType == eGemBonusType.Chameleon ? _chameleonSwitchType : _gemType;
        }
        set {
            _chameleonSwitchType = _bonusType == eGemBonusType.Chameleon ? value : _gemType;
        }
    }
    #endregion

    #region Input
    /// <summary>
    /// Only Bomb_L gems react to a tap: the tap starts the breakaway and counts toward the
    /// goal-light incentive. It is ignored while the board is busy.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        if (Match3Board.board.isBusy) {
            return;
        }

        if (this._bonusType == eGemBonusType.Bomb_L) {
            StartCoroutine(DoInstantBreakaway());

            Game.currentGameInfo.secondaryIncentives.IncrementCountAndCheckThreshold(IncentiveType.TRIGGER_X_GOAL_LIGHT_ICONS);
        }
    }

    /// <summary>
    /// Pressing selects this gem only if no gem is already selected. Releasing clears the current
    /// move whichever gem holds it and restarts board hints. Bomb_L gems are left out because they
    /// act on tap instead.
    /// </summary>
    public void OnPress(bool isDown) {
        //need to check if the game is in input mode
        if (Match3Board.board.isBusy || !Match3Board.board.allowInput) { return; }

        if (this._bonusType != eGemBonusType.Bomb_L) {
            if (isDown) {
                if (Match3Board.board.currentMove._gem == null) {
                    Match3Board.board.currentMove._gem = this;
                    Match3Board.board.currentMove._dir = Vector2.zero;
                    // signal the game that we've got something happning
                    Match3Board.board.StopHints();
                } 
            } else {
                Match3Board.board.currentMove._gem = null;
                Match3Board.board.currentMove._dir = Vector2.zero;
                // signal the game that we can goback to hints
                Match3Board.board.StartHints();
            }
        }
    }
    #endregion

    #region Effects
    /// <summary>
    /// The first hint comes after the frequency ±1 s (e.g. 3 gives 2 to 4 s), and later hints come
    /// every frequency seconds. DoChameleonHint skips a hint that would overlap a running one. The
    /// loop ends once the component is disabled or the gem stops being a chameleon.
    /// </summary>
    protected IEnumerator ChamelionConstantHinting() {
        float time = Time.time +  Random.Range(_chameleonHintFrequency - 1, _chameleonHintFrequency + 1);
        while (enabled && _bonusType == eGemBonusType.Chameleon) {
            if (Time.time >= time) {
                DoChameleonHint();
                time = Time.time + _chameleonHintFrequency;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Waits until the shooting minigame is no longer active, then flags the gem for destruction
    /// and ends the move.
    /// </summary>
    protected IEnumerator DoInstantBreakaway() {
        Hockey.game._effectPopup.PlayPopupEffect(LocalizationUtil.GetString("INSTANT_BREAKAWAY"));
        Hockey.game.PlayBreakawayGame(Hockey.game._userPlayerCards[0]);

        while (Hockey.game._shootingGame.isActiveAndEnabled) {
            yield return null;
        }

        destroyNow = true;
        Match3Board.board.DoMoveEnd(false);
    }

    public void StartHintFlash() {
        // This could in theory be called every frame by a gem
        if (_hintCoroutine == null) {
            _hintCoroutine = StartCoroutine(DoHinting());
        }
    }

    public void DoChameleonHint() {
        if (this._chameleonHintCourotine == null) {
            _chameleonHintCourotine = StartCoroutine(ChameleonHint());
        }
    }

    /// <summary>
    /// _Progress rises to 0.6 over a third of the duration, holds for a third, then falls back over
    /// the time the rise took. For example, a duration of 2 gives a third of about 0.66 s. Peaking
    /// at 0.6 rather than 1 only previews the other type.
    /// </summary>
    protected IEnumerator ChameleonHint() {
        float time = 0;
        float thirdDuration = _chameleonHintDuration * .33f;
        float progressAmount = 0.6f;

        while (time < thirdDuration) {
            _icon.material.SetFloat("_Progress", time * progressAmount / thirdDuration);
            time += Time.deltaTime;
            yield return null;
        }

        yield return new WaitForSeconds(thirdDuration);

        while (time > 0) {
            _icon.material.SetFloat("_Progress", time * progressAmount / thirdDuration);
            time -= Time.deltaTime;
            yield return null;
        }

        _icon.material.SetFloat("_Progress", 0);

        _chameleonHintCourotine = null;    
    }

    /// <summary>
    /// Scale pulses between 1 and _hintScale with |sin(5t)|, a period of about 0.63 s. It uses
    /// unscaled time so it keeps running at timeScale 0. It runs until StopHintFlash stops it or
    /// the component is disabled.
    /// </summary>
    protected IEnumerator DoHinting() {
        float scale = 1f;
        float time = 0f;
        while (enabled) {
            scale = Mathf.Lerp(1f, _hintScale, Mathf.Abs(Mathf.Sin(time * 5f)));

            rectTransform.localScale = Vector3.one * scale;

            time += Time.unscaledDeltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// The null check keeps repeated UpdateCountdownText calls from starting a second shake.
    /// </summary>
    protected void StartWarning() {
        if (_warningCoroutine == null) {
            _warningCoroutine = StartCoroutine(DoWarning());
        }
    }

    protected void StopWarning() {
        if (_warningCoroutine != null) {
            StopCoroutine(_warningCoroutine);
            _warningCoroutine = null;
        }
    }

    /// <summary>
    /// Stopped first so ChameleonHint and ChameleonSwitch don't both write _Progress.
    /// </summary>
    protected void ChameleonSwitchAroundGemType() {
        // The ChameleonHint may still be going on, so it has to be stopped.
        if (_chameleonHintCourotine != null) {
            StopCoroutine(_chameleonHintCourotine);
            _chameleonHintCourotine = null;
        }
        StartCoroutine(ChameleonSwitch());
    }

    /// <summary>
    /// The types swap at the start, so matching sees the new type before the 0.4 s animation ends.
    /// For example, Sniper with switch Passing becomes Passing with switch Sniper. UpdateAppearance
    /// then rebuilds the sprites for the swapped pair and resets _Progress to 0.
    /// </summary>
    protected IEnumerator ChameleonSwitch() {
        eGemType cachedType = _gemType;
        _gemType = chameleonSwitchType;
        chameleonSwitchType = cachedType;

        float time = 0;
        float duration = 0.4f;

        while (time < duration) {
            _icon.material.SetFloat("_Progress", time / duration);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }
        UpdateAppearance();
    }
    
    /// <summary>
    /// _NextTex is set on materialForRendering, the material the Image actually draws with.
    /// </summary>
    protected void SetUpChameleonSprites(Sprite current, Sprite next) {
        if (_bonusType == eGemBonusType.Chameleon) {
            _icon.sprite = current;
            _icon.materialForRendering.SetTexture("_NextTex", next.texture);
        }
    }

    /// <summary>
    /// Speed is recomputed from _countdown every frame, so the wobble changes as the countdown
    /// drops. It runs on unscaled time and rotates the gem about its z axis.
    /// </summary>
    protected IEnumerator DoWarning() {
        float angle = -10 ;
        float time = 0f;

        while (enabled) {
            float speed = MathUtil.LerpBetween(6, 0.8f, 1, 5, _countdown);

            // lerp between max and min angle (-15 and 15) where -1 and 1 are the limits of the Sin function to know where we're doing the countdown
            angle = MathUtil.LerpBetween(-15, 15, -1, 1, Mathf.Sin(time * speed));
            rectTransform.localEulerAngles = Vector3.forward * angle;
            time += Time.unscaledDeltaTime;
            yield return null;
        }
    }
 
    /// <summary>
    /// Resets the scale even when no pulse was running.
    /// </summary>
    public void StopHintFlash() {
        if (_hintCoroutine != null) {
            StopCoroutine(_hintCoroutine);
            _hintCoroutine = null;
        }
        rectTransform.localScale = Vector3.one;
    }
    #endregion

    #region Dragging methods
    /// <summary>
    /// A drag that starts on an ice gem never selects anything.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData) {
        if (canMove) {
            OnPress(true);
        }
    }

    /// <summary>
    /// GetComponentInParent is used because the raycast may hit a child such as the icon. The gem
    /// under the pointer is then told that this gem was dragged over it.
    /// </summary>
    public void OnDrag(PointerEventData eventData) {
        if (eventData.pointerCurrentRaycast.isValid) {
            if (eventData.pointerCurrentRaycast.gameObject != this.gameObject) {
                Match3Gem over = eventData.pointerCurrentRaycast.gameObject.GetComponentInParent<Match3Gem>();
                if (over != null && over.canMove) {
                    over.OnDragOver(this.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Always releases, even for gems that never started a move, so currentMove is cleared.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData) {
        OnPress(false);
    }
    #endregion

    #region Swapping methods
    // this method is triggered by the gems message system (i.e. other gems "telling" this gem something happened over it)

    public void OnDragOver(GameObject draggedObject) {
        // check if we're on a input state and not busy moving gems
        if (Match3Board.board.isBusy || !Match3Board.board.allowInput) { return;}

        // Runs on the gem under the pointer and compares its cell with the selected gem's cell.
        if (Match3Board.board.currentMove._gem != null) {
            if (Match3Board.board.currentMove._gem == this) {
                // gem is over the already initial piece, set the move dir to zero
                Match3Board.board.currentMove._dir = Vector2.zero;
            } else {
                // check if we can swap with this gem
                if (!canMove) {
                    Match3Board.board.currentMove._dir = Vector2.zero;
                    return;
                }

                Vector2 gemDiff = this._boardPos - Match3Board.board.currentMove._gem._boardPos;
                gemDiff.x = Mathf.RoundToInt(gemDiff.x);
                gemDiff.y = Mathf.RoundToInt(gemDiff.y);

                // Only a direct orthogonal neighbour counts. (1,0) passes, (1,1) fails because |x|
                // equals |y|, and (0,0) and (2,0) also fail.
                if (Mathf.Abs(gemDiff.x) <= 1 && 
                    Mathf.Abs(gemDiff.y) <= 1 && 
                    Mathf.Abs(gemDiff.x) != Mathf.Abs(gemDiff.y) &&
                    gemDiff != Vector2.zero) {
                    // Move diff is a valid move. 
                    Match3Board.board.currentMove._dir = gemDiff;
                    // When MakeMove accepts, the selection is cleared so continued dragging can't
                    // trigger a second swap. When it rejects, the gem stays selected with this
                    // direction.
                    if (Match3Board.board.MakeMove(Match3Board.board.currentMove)) {
                        //need to return this is a swipe
                        Match3Board.board.currentMove._gem = null;
                        Match3Board.board.currentMove._dir = Vector2.zero;
                    }
                }
            }
        }
    }
    #endregion

    #region Shake
    /// <summary>
    /// Method to shake gems, by default it's called with no parameters to do a shake towards the right
    /// </summary>
    /// <param name="relativePosition">Relative position from which the gem should shake, using gems position if not set</param>
    /// <param name="duration">Duration of the shake</param>
    /// <param name="magnitude">How much should the gem shake (in pixels), using default magnitude if not set</param>
    /// <param name="shakeSpeed">How quickly should the gem shake</param>
    public void Shake(Vector2 relativePosition = default(Vector2), float duration = 0.5f, float magnitude = 10, float shakeSpeed = 15) {
        // With no relative position the gem shakes along both axes, (1,1).
        Vector2 direction = Vector2.one;
        
        // A relative position of exactly (0,0) counts as unset. A point at the gem's own position
        // gives no direction, so there is no shake.
        if(relativePosition != default(Vector2)) {
            Vector2 direcionVector = (Vector2)rectTransform.position - relativePosition;
            
            if(direcionVector.magnitude != 0) {
                direction = direcionVector / direcionVector.magnitude;
            }
            else {
                return;
            }
        }
        StartCoroutine(ShakeGem(direction, duration, magnitude, shakeSpeed));
    }
    
    /// <summary>
    /// Each axis samples Perlin noise from its own coordinate line and maps it roughly to ±1. The
    /// random seed makes different gems shake differently. For example, magnitude 10 with direction
    /// (1,1) offsets each axis by up to about ±10. After shaking, the gem eases back for 0.1 s and
    /// then snaps to its board cell rather than to the starting point.
    /// </summary>
    private IEnumerator ShakeGem(Vector2 direction, float duration, float magnitude, float shakeSpeed) {
        if(direction == Vector2.zero) {
            yield break;
        }
        int seed = Random.Range( 0, 1000);
        float time = 0;
        Vector2 initialPosition = rectTransform.localPosition;
        Vector2 shakeMagnitude = Vector2.Scale(new Vector2(magnitude, magnitude), direction);

        while(time < duration) {
            float scaledTime = time*shakeSpeed;
            Vector2 noise = new Vector2((1 - Mathf.PerlinNoise(scaledTime + seed, 0)*2), (1 - Mathf.PerlinNoise(0.2f, scaledTime + seed)*2));

            rectTransform.localPosition = initialPosition + Vector2.Scale(shakeMagnitude, noise);
            
            time += Time.deltaTime;
            yield return null;
        }
        time = 0;
        duration = 0.1f;
        
        while(time < duration) {
            rectTransform.localPosition = Vector2.Lerp(rectTransform.localPosition, initialPosition, time/duration);
            time += Time.deltaTime;
            yield return null;
        }
        SnapToBoardPos();
    }
    #endregion

    /// <summary>
    /// Skips particles and the board-cell clearing; OnDisable's cleanup still runs.
    /// </summary>
    public void DeactivateImmediate() {
        gameObject.SetActive(false);
    }
}
