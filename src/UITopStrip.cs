/*
 * Runs the top currency bar for coins, gems and XP, sliding it in and out with animator triggers.
 * ChangeCash shows the strip and animates the counter up or down. When the count finishes, it
 * slides the strip back out unless a screen in sreensWithTopStripRevealed is open or a game-over
 * reward animation is running. Static properties read the widgets from the Game.TopStrip instance.
 * OnPurchasePressed switches to the store screen and scrolls to a section, waiting longer the
 * first time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UITopStrip : MonoBehaviour
{
    [SerializeField]
    private UpdatableCashSlider xpCashObject;

    [SerializeField]
    private UpdatableCash coinCashObject;
    [SerializeField]
    private UpdatableCash gemCashObject;

[SerializeField]
private List<GameObject> addIconObjects;

[SerializeField]
private string slideInTriggerName = "slide_in";
[SerializeField]
private string slideOutTriggerName = "slide_out";

[SerializeField]
private Animator animator;

[SerializeField]
private Canvas canvas;

[Header("Scene variables")]
[SerializeField]
private List<GameObject> sreensWithTopStripRevealed;

/// <summary>
/// Static XP target for the current map; UpdateDisplay refreshes it and ChangeCash passes it for XP
/// gains. It stays 0 until UpdateDisplay runs with a main screen present.
/// </summary>
private static int cachedXpNeeded = 0;

public BottomMenu _bottomMenu;

[Header("Store")]
public RectTransform _storeScrollContent;
public List<RectTransform> _scrollSections = new List<RectTransform>();
public float _scrollDelay = .5f;
private bool scrollContentLoaded = false;
public int _storeIndex = 0;

/// <summary>
/// Built in Awake; ChangeCash and AnimateCashPop index it by cash type, so they need Awake to have
/// run.
/// </summary>
private Dictionary<CashType, UpdatableCash> cashObjects;
public static Dictionary<CashType, UpdatableCash> CashObjects
{
    get
    {
        return Game.TopStrip.cashObjects;
    }
}

public static UpdatableCashSlider XpCashObject
{
    get
    {
        return Game.TopStrip.xpCashObject;
    }
}

public static UpdatableCash CoinCashObject
{
    get
    {
        return Game.TopStrip.coinCashObject;
    }
}

public static UpdatableCash GemCashObject
{
    get
    {
        return Game.TopStrip.gemCashObject;
    }
}

bool isScrolling = false;

private void Awake()
{
    cashObjects = new Dictionary<CashType, UpdatableCash>()
    {
        {CashType.Coins, coinCashObject},
        {CashType.Gems, gemCashObject},
        {CashType.XP, xpCashObject}
    };
}

public void OnPurchasePressed(int scrollToIndex)
{
    // The first scroll waits _scrollDelay so store content can load; once a ScrollTo finishes,
    // later calls scroll at once.
    float scrollDelay = scrollContentLoaded ? 0f : _scrollDelay;
    RectTransform target = _scrollSections[scrollToIndex];

    // Falls back to a scene search when the field is not assigned in the inspector.
    BottomMenu bmRef = (_bottomMenu != null) ? _bottomMenu : GameObject.FindObjectOfType<BottomMenu>();
    if (bmRef != null)
    {
        bmRef.MoveToScreen(_storeIndex, () => {
            StartCoroutine(ScrollTo(target, scrollDelay));
        });
    }
    else
    {
        Debug.LogWarning("BottomMenu component not found! Unable to move to screen!");
    }
}

IEnumerator ScrollTo(RectTransform target, float waitToScroll)
{
    // While a scroll is pending, later requests return at once and their targets are dropped.
    if (isScrolling)
    {
        yield break;
    }
    isScrolling = true;
    if (waitToScroll > 0f)
    {
        yield return new WaitForSeconds(waitToScroll);
    }
    if (_storeScrollContent != null && target != null)
    {
        // Sets the content's y to the negated section y, e.g. a section at -800 moves the content
        // to 800.
        _storeScrollContent.anchoredPosition = new Vector2(0, -target.anchoredPosition.y);
    }
    isScrolling = false;
    scrollContentLoaded = true;
}

public void SetActiveShopButtons(bool setActive)
{
    addIconObjects.ForEach(r => { r.SetActive(setActive); });
}

public void SetUISortOrder(int sortOrder = 0)
{
    // Zero turns the override off so the canvas sorts with its parent; any other value forces that
    // order.
    canvas.overrideSorting = sortOrder == 0 ? false : true;
    canvas.sortingOrder = sortOrder;
}

public void ShowTopStrip(bool show, float delay = 0f)
{
    string trigger = show ? slideInTriggerName : slideOutTriggerName;

    // The delayed path waits in SlideDelayed, which calls back here with no delay.
    if (delay > 0f)
        StartCoroutine(SlideDelayed(delay, show));
    else
        animator.SetTrigger(trigger);
}

public void ChangeCash(CashType cashType, int amount, float hideDelay = 2)
{
    ShowTopStrip(true);

    // Runs when the counter animation finishes, then slides the strip out hideDelay seconds later
    // if no revealing screen is open.
    Action hideTopStripAction = delegate 
    {
        if (ShouldBeHidden())
        {
            ShowTopStrip(false, hideDelay);
        }
    };

    if (amount < 0)
    {
        cashObjects[cashType].DecreaseValue(amount, hideTopStripAction);
    }
    else if (amount > 0)
    {
        // XP gains get cachedXpNeeded as their target; other cash types pass -1.
        cashObjects[cashType].AddValue(amount, hideTopStripAction, (cashType == CashType.XP) ? cachedXpNeeded : -1);
    }
    else
    {
        // A zero change plays no counter animation and runs the hide check straight away.
        if (hideTopStripAction != null)
        {
            hideTopStripAction();
        }
    }
}

private Dictionary<RectTransform, Coroutine> cashPopRoutines = new Dictionary<RectTransform, Coroutine>();
private Dictionary<RectTransform, Vector3> cashPopOriginalScales = new Dictionary<RectTransform, Vector3>();

public void AnimateCashPop(CashType cashType)
{
    RectTransform popTransform = cashObjects[cashType].rectTransform;
    Coroutine runningPop;
    // A new pop stops any running one on the same widget; the stored original scale keeps the
    // restart from taking the already enlarged scale as its base.
    if (cashPopRoutines.TryGetValue(popTransform, out runningPop) && runningPop != null)
    {
        StopCoroutine(runningPop);
    }
    cashPopRoutines[popTransform] = StartCoroutine(CashPopAnimation(popTransform));
}

public bool ShouldBeHidden()
{
    if (Game.gameOverScreen != null && Game.gameOverScreen.incentivesRewardVisualizer.isAnimating)
    {
        return false;
    }

    // An empty list skips the check and returns false, so the strip never auto-hides.
    if (sreensWithTopStripRevealed.Count > 0)
    {
        GameObject opened = sreensWithTopStripRevealed.FirstOrDefault(o => o.activeInHierarchy);

        if (opened == null)
        {
            return true;
        }
    }

    return false;
}

IEnumerator SlideDelayed(float delay, bool show)
{
    yield return new WaitForSeconds(delay);
    ShowTopStrip(show);
}

IEnumerator CashPopAnimation(RectTransform rectTransform)
{
    Vector3 originalScale;
    if (!cashPopOriginalScales.TryGetValue(rectTransform, out originalScale))
    {
        originalScale = rectTransform.localScale;
        cashPopOriginalScales[rectTransform] = originalScale;
    }
    // Starts at 1.5 times the original scale and shrinks by 2.5 per second, returning to normal in
    // about 0.2 seconds.
    float scale = 1.5f;
    rectTransform.localScale *= scale;

    while (scale > 1f)
    {
        rectTransform.localScale = originalScale * scale;
        scale -= Time.deltaTime * 2.5f;
        yield return null;
    }

    rectTransform.localScale = originalScale;
    cashPopOriginalScales.Remove(rectTransform);
    cashPopRoutines.Remove(rectTransform);
}

public void UpdateDisplay()
{
    if (coinCashObject != null)
        coinCashObject.SetAmount(Game.userInfo.coins);
    if (gemCashObject != null)
        gemCashObject.SetAmount(Game.userInfo.gems);
    if (xpCashObject != null)
    {
        if (Game.mainScreen != null)
        {
            // Reads the level-up XP from the schedule at the player's highest unlocked map index.
            cachedXpNeeded = Game.mainScreen._mapSchedules[Game.userInfo.hiUnlockedMapIdx]._xpNeededToLevelUp;
        }

        // Clamps the shown XP to the target, e.g. 1200 level XP against 1000 needed shows 1000.
        int xp = (Game.userInfo.levelXp > cachedXpNeeded) ? cachedXpNeeded : Game.userInfo.levelXp;
        xpCashObject.UpdateSliderMaxValue(cachedXpNeeded);
        xpCashObject.SetAmount(xp);
        xpCashObject.UpdateSecondaryText(Game.userInfo.hiUnlockedMapIdx.ToString());
    }
}
}
