/*
 * Plays a pop-up for a CPU blocker attack. ShowBlockerPopUp turns a gem type and bonus type pair
 * into a BlockerAttackType through blockerMapping and sets the sprite, localized name and glow
 * color. It then chains coroutines that grow the pop-up from fromPos to middleAnchor, sweep a
 * sheen across it, and drop it onto toPos; for ice it shrinks the pop-up and bursts particles
 * instead. While isAnimating is true, board input is off and animationParent is shown, and
 * FinishAnimation at the end of the chain turns both back. The onComplete callback fires once, at
 * the drop through TriggerOnComplete or early through StopImmediate. Stop abandons a run and
 * returns held flyaways to the pool, and Resume replays the run from the sheen step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BlockerPopUp : MonoBehaviour
{
    /// <summary>
    /// Member order is the index into blockerBigSprites and localizationKeys, so both lists must
    /// hold their entries in this order, CherryPicker at 0 through PurpleBomb at 8. Values 4 to 8
    /// are the bomb members that GetArrayOfRandomBombs picks from.
    /// </summary>
    private enum BlockerAttackType:int
    {
        CherryPicker,
        InjuryAttack,
        DoubleAttack,
        IceBlocker,
        BlueBomb,
        GreenBomb,
        RedBomb,
        OrangeBomb,
        PurpleBomb,
    }

    [HideInInspector]
    public List<FlyToPos> usedFlyaways = new List<FlyToPos>();

    public Image blockerImage;
    public TextMeshProUGUI blockerName;

    // position where the tiles will be spawned
    [SerializeField]
    private RectTransform animationParent;

    // hard coded middle where aray is at its biggest scale and is visible to player all time
    [SerializeField]
    private RectTransform middleAnchor;

    // sheen to be animated accross array image
    [SerializeField]
    private RectTransform sheenTransform;

    [SerializeField]
    private RectTransform sheenStartAnchor;

    [SerializeField]
    private RectTransform sheenEndAnchor;

    // particle system using for ice explosion when ice hits the board
    [SerializeField]
    private ParticleSystem iceExplosionEffect;

    [SerializeField]
    private Vector2Int randomBombFakeColorsMinMax;

#region TIMERS

    // time in which the array will grow in scale from 0 to 1
    [SerializeField]
    private float toMiddleTime = 0.5f;

    // time where first flavor animation will be playing (Color change)
    [SerializeField]
    private float flavorAnimationTime = 0.5f;

    // time that array will stay at is biggest scale
    [SerializeField]
    private float stayTime = 0.5f;

    // time for array to scale down from its biggest scale, drop on the board and play ice explosion if animating ice(these should only be done with ice if this time is 2 times stayTime)
    [SerializeField]
    private float dropTime = 0.5f;

#endregion

    public bool isAnimating
    {
        get => _isAnimating;
        // Each set pushes the opposite value to the board's input flag and shows or hides
        // animationParent, so board input is blocked for exactly as long as isAnimating is true.
        private set
        {
            _isAnimating = value;

            // stop input when playing this animation
            Match3Board.board._allowInput = !value;
            animationParent.gameObject.SetActive(value);
        }
    }

    [TooltipAttribute("The order in which these sprites are sorted in list matters. Please see script for correct order.")]
    [SerializeField]
    private List<Sprite> blockerBigSprites = new List<Sprite>();

    [TooltipAttribute("The order in which these keys are sorted in list matters. Please see script for correct order.")]
    [SerializeField]
    private List<string> localizationKeys = new List<string>();

    RectTransform _rectTransform;
    /// <summary>
    /// Looks up the RectTransform on first use and caches it in _rectTransform.
    /// </summary>
    public RectTransform RectTransform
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
    /// World position of the animated container, which the grow and drop coroutines move.
    /// </summary>
    public Vector2 AnimationPosition => animationParent.position;

    /// <summary>
    /// Caller's callback for the current run, fired at most once through TriggerOnComplete.
    /// </summary>
    Action onComplete;
    /// <summary>
    /// Coroutine chain built by SetUpModularAnimation or Resume and invoked right after it is
    /// assigned.
    /// </summary>
    Action animationStart;
    /// <summary>
    /// World position of the name text captured in Start; AnimateText slides toward it and Resume
    /// puts the text back on it.
    /// </summary>
    Vector2 nameTextPos;
    private Vector2 toPos, fromPos;
    private Tuple<eGemType, eGemBonusType> currentBlockerType;
    /// <summary>
    /// onComleteTriggered keeps onComplete from firing twice in one run; wasInterrupted is set only
    /// by Stop and is what lets Resume replay.
    /// </summary>
    private bool onComleteTriggered, wasInterrupted;
    /// <summary>
    /// time and step are shared by the lerp coroutines. Each one resets time when it starts, which
    /// works because the chain runs them one after another.
    /// </summary>
    private float time;
    private float step;
    private bool _isAnimating;
    
    private void Start()
    {
        // Hidden until the first run; the isAnimating setter shows it.
        animationParent.gameObject.SetActive(false);
        nameTextPos = blockerName.rectTransform.position;
        iceExplosionEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignored, without calling onComplete, while another run is active. The gem and bonus pair
    /// must be a key of blockerMapping, or the dictionary lookup below throws.
    /// </summary>
    public void ShowBlockerPopUp(eGemType gemType, eGemBonusType bonusType, Vector3 fromPos, Vector3 toPos, Action onComplete)
    {
        if(isAnimating)
            return;
        
        isAnimating = true;
        this.onComplete = onComplete;
        this.toPos = toPos;
        this.fromPos = fromPos;
        // Tuple compares by its items, so this fresh instance matches the key built in
        // blockerMapping.
        currentBlockerType = new Tuple<eGemType, eGemBonusType>(gemType, bonusType);
        onComleteTriggered = false;

        // setup animation based off of blocker type
        SetUpModularAnimation(blockerMapping[currentBlockerType]);

        // start animation
        this.animationStart();
    }
    
    /// <summary>
    /// Abandons a run without calling onComplete: coroutines stop where they are, input comes back,
    /// and held flyaways go back to the board's pool. Resume can pick the run up again because
    /// wasInterrupted stays set.
    /// </summary>
    public void Stop()
    {
        if (isAnimating)
        {
            StopAllCoroutines();
            isAnimating = false; 
            wasInterrupted = true;
            if (usedFlyaways.Count > 0)
            {
                foreach (FlyToPos item in usedFlyaways)
                {
                    Match3Board.flyaways.ReturnFlyToPos(item);
                }
                usedFlyaways.Clear();
            }
        }
    }

    /// <summary>
    /// Ends a run at once and fires onComplete right away, or forces held flyaways to arrive if
    /// there is no callback left to fire. It leaves wasInterrupted as it is.
    /// </summary>
    public void StopImmediate()
    {
        if (isAnimating)
        {
            StopAllCoroutines();
            isAnimating = false; 
            TriggerOnComplete();
        }
    }

    /// <summary>
    /// Only acts after Stop. It snaps the pop-up to middleAnchor at full scale and restores the
    /// name text, then replays from the sheen step and skips the grow-in. The bonus type picks the
    /// ice drop or the regular drop.
    /// </summary>
    public void Resume()
    {
        if (!isAnimating && wasInterrupted)
        {
            onComleteTriggered = false;
            wasInterrupted = false;
            isAnimating = true;
            animationParent.position = middleAnchor.position;
            animationParent.localScale = Vector2.one;
            blockerName.rectTransform.position = nameTextPos;

            // These drops end through their onDrop callback, so FinishAnimation runs and
            // isAnimating clears after a resumed animation.
            animationStart = () =>
            {
                StartCoroutine( AnimateSheen(() =>
                {
                    StartCoroutine(
                        currentBlockerType.Item2 == eGemBonusType.CPU_Ice ? 
                        DropIceOnBoard(FinishAnimation) :
                        DropRegularOnBoard(FinishAnimation)
                    );
                }));
            };
            animationStart();
        }
    }

    /// <summary>
    /// Shows one attack type's big sprite, upper-cased localized name and glow color. The color
    /// goes from attack type to gem type through gemMapping, so IceBlocker always glows with the
    /// Defense gem color, even when the attack came from a Passing gem.
    /// </summary>
    void SetUpAppearance(BlockerAttackType type)
    {
        blockerImage.sprite = blockerBigSprites[(int)type];
        blockerName.text = LocalizationUtil.GetString(localizationKeys[(int)type]).ToUpper();
        blockerName.font.material.SetColor("_GlowColor", Match3Gem._gemColors[gemMapping[type]]);
    }

    /// <summary>
    /// Fires onComplete once per run; onComleteTriggered is reset only by ShowBlockerPopUp and
    /// Resume.
    /// </summary>
    private void TriggerOnComplete()
    {
        if(onComplete != null && !onComleteTriggered)
        {
            onComplete();
            onComleteTriggered = true;
        }
        else if (usedFlyaways.Count > 0)
        {
            // This branch runs when onComplete is null or has already fired. Iterating a copy
            // keeps the loop valid if an arrival handler, such as the one DropIceOnBoard attaches,
            // clears usedFlyaways during it.
            foreach (FlyToPos item in new List<FlyToPos>(usedFlyaways))
            {
                item.OnArrive();
            }
            usedFlyaways.Clear();
        }
    }
    
    #region AnimationStuff - Use these to add unique animations per attack

    /// <summary>
    /// Maps each gem and bonus pair to the attack it shows. Both the Defense and Passing ice pairs
    /// land on IceBlocker, and each random bomb color has its own type, so it gets its own sprite
    /// and name.
    /// </summary>
    Dictionary<Tuple<eGemType, eGemBonusType>, BlockerAttackType> blockerMapping = new Dictionary<Tuple<eGemType, eGemBonusType>, BlockerPopUp.BlockerAttackType>()
    {
        // Append as necessary
        
        // Cherry picker
        { new Tuple<eGemType, eGemBonusType>( eGemType.CPU_Sniper, eGemBonusType.None), BlockerAttackType.CherryPicker},
        // Injury attack
        { new Tuple<eGemType, eGemBonusType>( eGemType.CPU_Injury, eGemBonusType.None), BlockerAttackType.InjuryAttack},
        // Double attack
        { new Tuple<eGemType, eGemBonusType>( eGemType.CPU_Double, eGemBonusType.None), BlockerAttackType.DoubleAttack},

        // Ice Blocker
        { new Tuple<eGemType, eGemBonusType>( eGemType.Defense, eGemBonusType.CPU_Ice), BlockerAttackType.IceBlocker},
        { new Tuple<eGemType, eGemBonusType>( eGemType.Passing, eGemBonusType.CPU_Ice), BlockerAttackType.IceBlocker},
        
        // Random bombs
        { new Tuple<eGemType, eGemBonusType>( eGemType.Defense, eGemBonusType.CPU_RandomBomb), BlockerAttackType.BlueBomb},
        { new Tuple<eGemType, eGemBonusType>( eGemType.PuckHandling, eGemBonusType.CPU_RandomBomb), BlockerAttackType.GreenBomb},
        { new Tuple<eGemType, eGemBonusType>( eGemType.Sniper, eGemBonusType.CPU_RandomBomb), BlockerAttackType.RedBomb},
        { new Tuple<eGemType, eGemBonusType>( eGemType.Passing, eGemBonusType.CPU_RandomBomb), BlockerAttackType.OrangeBomb},
        { new Tuple<eGemType, eGemBonusType>( eGemType.Toughness, eGemBonusType.CPU_RandomBomb),  BlockerAttackType.PurpleBomb}
    };

    /// <summary>
    /// Gem type whose color SetUpAppearance uses for each attack's name glow.
    /// </summary>
    Dictionary<BlockerAttackType, eGemType> gemMapping = new Dictionary<BlockerAttackType, eGemType>()
    {
        { BlockerAttackType.CherryPicker, eGemType.CPU_Sniper},
        { BlockerAttackType.InjuryAttack, eGemType.CPU_Injury},
        { BlockerAttackType.DoubleAttack, eGemType.CPU_Double},
        { BlockerAttackType.IceBlocker, eGemType.Defense},

        // Random bombs
        { BlockerAttackType.BlueBomb, eGemType.Defense},
        { BlockerAttackType.GreenBomb, eGemType.PuckHandling},
        { BlockerAttackType.RedBomb, eGemType.Sniper},
        { BlockerAttackType.OrangeBomb, eGemType.Passing},
        { BlockerAttackType.PurpleBomb, eGemType.Toughness}
    };

    /// <summary>
    /// Sets animationStart to the chain ScaleUpToMiddle, then AnimateSheen, then a drop. Every type
    /// but the bombs sets its appearance first. All non-ice types share the regular drop; only
    /// IceBlocker uses DropIceOnBoard.
    /// </summary>
    private void SetUpModularAnimation(BlockerAttackType type)
    {
        switch (type)
        {
            case BlockerAttackType.CherryPicker:
                SetUpAppearance(type);
                animationStart = () =>
                {
                    StartCoroutine(ScaleUpToMiddle(() =>
                    {
                        StartCoroutine( AnimateSheen(() =>
                        {
                            StartCoroutine(DropRegularOnBoard(() =>
                            {
                                FinishAnimation();
                            }));
                        }));
                    }));
                };
                break;
            case BlockerAttackType.InjuryAttack:
                SetUpAppearance(type);
                animationStart = () =>
                {
                    StartCoroutine(ScaleUpToMiddle(() =>
                    {
                        StartCoroutine( AnimateSheen(() =>
                        {
                            StartCoroutine(DropRegularOnBoard(() =>
                            {
                                FinishAnimation();
                            }));
                        }));
                    }));
                };
                break;
            case BlockerAttackType.DoubleAttack:
                SetUpAppearance(type);
                animationStart = () =>
                {
                    StartCoroutine(ScaleUpToMiddle(() =>
                    {
                        StartCoroutine( AnimateSheen(() =>
                        {
                            StartCoroutine(DropRegularOnBoard(() =>
                            {
                                FinishAnimation();
                            }));
                        }));
                    }));
                };
                break;

            case BlockerAttackType.IceBlocker:
                SetUpAppearance(type);
                animationStart = () =>
                {
                    StartCoroutine(ScaleUpToMiddle(() =>
                    {
                        StartCoroutine( AnimateSheen(() =>
                        {
                            StartCoroutine(DropIceOnBoard(() =>
                            {
                                FinishAnimation();
                            }));
                        }));
                    }));
                };
                break;

            case BlockerAttackType.BlueBomb:
            case BlockerAttackType.GreenBomb:
            case BlockerAttackType.RedBomb:
            case BlockerAttackType.OrangeBomb:
            case BlockerAttackType.PurpleBomb:
                // Bombs skip SetUpAppearance here because this coroutine runs alongside the chain,
                // flashing fake bomb looks before landing on the real one. With the default 0.5 s
                // timers it lasts 0.5 + 0.25 = 0.75 s, so the real bomb shows halfway through the
                // sheen.
                StartCoroutine(RandomBombColorGoRound(toMiddleTime + (stayTime * 0.5f)));
                animationStart = () =>
                {
                    StartCoroutine(ScaleUpToMiddle(() =>
                    {
                        StartCoroutine( AnimateSheen(() =>
                        {
                            StartCoroutine(DropRegularOnBoard(() =>
                            {
                                FinishAnimation();
                            }));
                        }));
                    }));
                };
                break;
        }
    }

    /// <summary>
    /// Builds length random BlockerAttackType values for the fake flashes; a length of 0 gives an
    /// empty array.
    /// </summary>
    int[] GetArrayOfRandomBombs(int length)
    {
        int[] array = new int[length];
        for (int i = 0; i < length; i++)
        {
            // Those are the enum values BlueBomb through PurpleBomb, so the fakes are always bomb
            // looks.
            array[i] = UnityEngine.Random.Range(4, 9); // 4 - 8
        }
        return array;
    }

    /// <summary>
    /// Moves the container from fromPos to middleAnchor while growing it from zero to full scale
    /// over toMiddleTime. step stays below 1 inside the loop, so the last frame falls just short of
    /// the end pose; the next steps start from middleAnchor and full scale anyway.
    /// </summary>
    IEnumerator ScaleUpToMiddle(Action nextAnimation = null)
    {
        time = 0f;
        // Shows the name, which the regular drop hides.
        blockerName.gameObject.SetActive(true);
        while (time < toMiddleTime)
        {
            step = time / toMiddleTime;
            animationParent.position = Vector2.Lerp(fromPos, middleAnchor.position, step);
            animationParent.localScale = Vector2.Lerp(Vector2.zero, Vector2.one, step);

            time += Time.deltaTime;
            yield return null;
        }

        if (nextAnimation != null)
        {
            nextAnimation();
        }
    }

    /// <summary>
    /// Slides the sheen from sheenStartAnchor to sheenEndAnchor over stayTime while the pop-up
    /// holds at the middle.
    /// </summary>
    IEnumerator AnimateSheen(Action nextAnimation = null)
    {
        time = step = 0f;
        while (time < stayTime)
        {
            step = time / stayTime;

            sheenTransform.position = Vector2.Lerp(sheenStartAnchor.position, sheenEndAnchor.position, step);
            
            time += Time.deltaTime;
            yield return null;
        }

        if (nextAnimation != null)
        {
            nextAnimation();
        }
    }

    /// <summary>
    /// Slides the name text up from 800 units below nameTextPos into place over textFlyInTime.
    /// </summary>
    IEnumerator AnimateText(float textFlyInTime, Action nextAnimation = null)
    {
        time = 0f;
        Vector2 startPos = new Vector2(nameTextPos.x, nameTextPos.y -800);
        blockerName.gameObject.SetActive(true);
        while (time < textFlyInTime)
        {
            step = time / textFlyInTime;
            blockerName.rectTransform.position = Vector2.Lerp(startPos, nameTextPos, step);
            
            time += Time.deltaTime;
            yield return null;
        }

        if (nextAnimation != null)
        {
            nextAnimation();
        }
    }

    /// <summary>
    /// Flashes fakeColorsAmount random bomb looks evenly over duration and ends on the real one.
    /// For example, a duration of 0.75 with 3 fakes waits 0.25 s per look. With 0 fakes the loop is
    /// skipped and the real look is set straight away. It never calls nextAnimation.
    /// </summary>
    IEnumerator RandomBombColorGoRound(float duration, Action nextAnimation = null)
    {
        int fakeColorsAmount = UnityEngine.Random.Range(randomBombFakeColorsMinMax.x, randomBombFakeColorsMinMax.y);
        int[] fakeIDs = GetArrayOfRandomBombs(fakeColorsAmount);

        float waitTime = duration/ fakeColorsAmount;
        for (int i = 0; i < fakeColorsAmount; i++)
        {
            SetUpAppearance((BlockerAttackType)fakeIDs[i]);
            yield return new WaitForSeconds(waitTime);
        }
        SetUpAppearance(blockerMapping[currentBlockerType]);
    }

    /// <summary>
    /// Hides the name and moves the container from middleAnchor to toPos while shrinking it to zero
    /// over dropTime. It then fires onComplete before onDrop, so the callback runs while
    /// isAnimating is still true.
    /// </summary>
    IEnumerator DropRegularOnBoard(Action onDrop = null)
    {
        blockerName.gameObject.SetActive(false);
        time = 0f;
        while (time < dropTime)
        {
            step = time / dropTime;
            animationParent.position = Vector2.Lerp(middleAnchor.position, toPos, step);
            blockerName.color.SetA(step);
            animationParent.localScale = Vector2.Lerp(Vector2.one, Vector2.zero, step);

            time += Time.deltaTime;
            yield return null;
        }
        
        TriggerOnComplete();
        
        if(onDrop != null)
        {
            onDrop();
        }
    }

    /// <summary>
    /// Both callers reach this only for CPU_Ice pairs. Instead of moving, the container shrinks to
    /// half scale over half of dropTime; then the ice burst plays and the run ends, with onComplete
    /// before onDrop.
    /// </summary>
    IEnumerator DropIceOnBoard(Action onDrop = null)
    {
        if(currentBlockerType.Item2 == eGemBonusType.CPU_Ice)
        {
            time = 0f;
            Vector2 half = new Vector2(0.5f, 0.5f);
            while (time < (dropTime * 0.5f))
            {
                step = time / (dropTime * 0.5f);
                animationParent.localScale = Vector2.Lerp(Vector2.one, half, step);
                
                time += Time.deltaTime;
                yield return null;
            }

            iceExplosionEffect.gameObject.SetActive(true);
            // Stop then Play restarts the burst from the beginning, even if an earlier one is
            // still playing.
            iceExplosionEffect.Stop();
            iceExplosionEffect.Play();

            TriggerOnComplete();
            
            if(onDrop != null)
            {
                onDrop();
            }
            
            // Keeps a copy of the board's active list, so clearing it here leaves the board's
            // list intact.
            usedFlyaways = new List<FlyToPos>(Match3Board.board._flyaways.activeFlyaways);
            if (usedFlyaways.Count > 0)
            {
                // Clears the held list once the first flyaway arrives.
                usedFlyaways[0].onArrive += () =>
                {
                    usedFlyaways.Clear();
                };
            }
        }
    }

    /// <summary>
    /// Ends the run through the isAnimating setter, which gives input back and hides
    /// animationParent.
    /// </summary>
    private void FinishAnimation()
    {
        isAnimating = false;
    }

    #endregion
}
