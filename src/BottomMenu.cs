/*
 * Runs a five-screen bottom navigation bar. A swipe or a direct call picks a screen index from 0
 * to 4, tweens a shared parent sideways to bring that screen into view, and then hands off to
 * ChangeScreen. ChangeScreen restyles the bar's buttons, activates only the chosen screen, shows
 * the top strip on screens 0 to 2, and drives the store animation and new-item badge. It stores
 * the index last, raising OnCurrentIndexDidChange when the index changed. The store badge and a
 * looping tooltip coroutine share the _showStoreTooltip flag, and clearing the badge turns that
 * flag off. Screen 3 can start a tutorial story until a stored preference says otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class BottomMenu : MonoBehaviour
{
	/// <summary>
	/// Subscribers receive the new screen index after each real change of the current screen.
	/// </summary>
	public delegate void OnCurrentIndexDidChangeDelegate(int currentIndex);
	
	public event OnCurrentIndexDidChangeDelegate OnCurrentIndexDidChange;
	
    public GameObject _screensParent;
    public GameObject _shopScreen, _cardsScreen, _nextGameScreen, _socialScreen, _tropiesScreen ;
    public GameObject _cardsCover;
    public StoreManager _storeManager;
    /// <summary>
    /// Horizontal distance between neighbouring screens in the parent's local space; the parent's x
    /// becomes (index - _defaultScreenIdx) * -_screenWidth.
    /// </summary>
    public float _screenWidth = 1600;
    /// <summary>
    /// The screen that sits at parent x = 0, and the one shown on every enable.
    /// </summary>
    public int _defaultScreenIdx = 2;
    public float _moveTime = 0.5f;
    public Color _selectedColor, _notSelectedColor;
    public float _bigButtonWidth = 450;
    public float _smallButtonWidth = 230;
    /// <summary>
    /// _buttons, _names and _active are parallel lists indexed by screen number, so element i
    /// belongs to screen i.
    /// </summary>
    public List<RectTransform> _buttons = new List<RectTransform>();
    public List<Text> _names = new List<Text>();
    public List<GameObject> _active = new List<GameObject>();

    public GameObject _shopNewItemIndicator;
    public Text _shopNewItemCount;

    public int _cardsScreenIdx = 1;
    public int _storeScreenIdx = 0;
    /// <summary>
    /// Set on the first visit to the store screen so that later visits play a different store
    /// animation.
    /// </summary>
    private bool _isShopVisited = false;
    protected int _formerScreenIdx = 0;
    protected Coroutine _moveRoutine = null;
    
    public ToolTip _shopTooltip;

    public GameObject _logoContainer;
    /// <summary>
    /// Keeps the ShowTooltip coroutine looping; it is cleared whenever the badge is cleared.
    /// </summary>
    protected bool _showStoreTooltip;
    /// <summary>
    /// Starts at 2, matching the default screen, so the first MoveToScreen on enable does not count
    /// as a change.
    /// </summary>
    protected int _currentScreenIdx = 2;

    public void Start()
    {
        // Both swipe events go to SwipeToScreen, which picks the direction from its bool argument.
        SwipeController controller = Game.mainScreen.GetComponent<SwipeController>();
        controller._swipeLeftEvent += SwipeToScreen;
        controller._swipeRightEvent += SwipeToScreen;
    }

    private int CurrentScreenIdx {
        get {
            return _currentScreenIdx;
        }
        set {
            // Assigning the same index is ignored, so listeners only hear real changes.
            if (_currentScreenIdx == value) return;
            
            _currentScreenIdx = value;
            
            if (OnCurrentIndexDidChange != null) {
                OnCurrentIndexDidChange(_currentScreenIdx);
            }
        }
    }
    
    public void UpdateNewStoreItemIndicator()
    {
        // The badge and tooltip are reset before the asynchronous check and are shown again only
        // if the callback reports at least one new item.
        ClearNewStoreItemIndicator();
        Game.storeInventoryManager.CallMeIfThereIsNewStoreItem((int numOfNewStoreItem) => {
			Debug.Log("BottomMenu - UpdateNewStoreItemIndicator - CallMeIfThereIsNewStoreItem - return " + numOfNewStoreItem);

            if (numOfNewStoreItem > 0)
            {
                SetNewStoreItemIndicator(numOfNewStoreItem);
            }

        });
    }

    private void ClearNewStoreItemIndicator()
    {
		Debug.Log("BottomMenu - ClearNewStoreItemIndicator ");
		_shopNewItemIndicator.SetActive(false);
        _showStoreTooltip = false;
        _shopTooltip.Close();
    }

    private void SetNewStoreItemIndicator(int count)
    {
		Debug.Log("BottomMenu - SetNewStoreItemIndicator - # of new items: " + count);

        if (count > 0)
        {
            _shopNewItemIndicator.SetActive(true);
            _shopNewItemCount.text = count.ToString();

            // These two checks decide which tooltip messages the coroutine cycles through.
            bool hasNewDailyDeal = Game.storeInventoryManager.CallMeIfThereIsNewDailyDeal();
            bool hasNewOffers = Game.storeInventoryManager.CallMeIfThereIsNewOffers();

            _showStoreTooltip = true;
            // A new coroutine starts on each call; it ends itself once _showStoreTooltip turns
            // false.
            StartCoroutine(ShowTooltip(hasNewDailyDeal, hasNewOffers));
        }
        else
        {
            ClearNewStoreItemIndicator();
        }
    }

    IEnumerator ShowTooltip(bool freeAgents = true, bool offers = true)
    {
        // With both flags set, one cycle lasts 13 seconds: 4 for each message plus a 5-second
        // pause. The flag is only checked between cycles, so a cleared flag takes effect after the
        // current cycle.
        while (_showStoreTooltip)
        {
            if (freeAgents)
            {
                _shopTooltip.Open(LocalizationUtil.GetString("STORE_NEW_AGENTS"));
                yield return new WaitForSeconds(4.0f);
            }

            if (offers)
            {
                _shopTooltip.Open(LocalizationUtil.GetString("STORE_NEW_OFFER"));
                yield return new WaitForSeconds(4.0f);
            }

            yield return new WaitForSeconds(5.0f);
        }
    }

    private void CheckFirstTimeOnScreen(int index)
    {
        // Only screen 3 has a first-visit story; any FTLS value other than 1, including a missing
        // key that reads as 0, starts it.
        if (index == 3)
        {
            if (PlayerPrefs.GetInt("FTLS") != 1)
            {
                Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.stories.FTLS, "FTLS");
            }
        }
    }

    public void SwipeToScreen(bool swipeLeft = true)
    {
        int newPosition;
        // The index stops at the ends instead of wrapping: swiping left from 4 stays on 4, and
        // swiping right from 0 stays on 0.
        if (swipeLeft) {
            newPosition = (CurrentScreenIdx == 4) ? 4 : CurrentScreenIdx + 1;
        } else {
            newPosition = (CurrentScreenIdx == 0) ? 0 : CurrentScreenIdx - 1;
        }


        CheckFirstTimeOnScreen(newPosition);
        // Example with defaults: screen 0 gives offset -2 and x = 3200, while screen 4 gives
        // offset 2 and x = -3200. Only x changes; y and z keep their current values.
        int __ScreenOffset = newPosition - _defaultScreenIdx;
        float __X = __ScreenOffset * (-_screenWidth);
        Vector3 __Position = _screensParent.transform.localPosition;
        __Position.x = __X;
        Hashtable __TweenArgs = new Hashtable();
        __TweenArgs.Add("position", __Position);
        __TweenArgs.Add("islocal", true);
        __TweenArgs.Add("time", _moveTime);
        __TweenArgs.Add("easetype", iTween.EaseType.easeOutSine);
        __TweenArgs.Add("oncompletetarget", this.gameObject);
        iTween.MoveTo(_screensParent, __TweenArgs);
        // ChangeScreen runs right away while the tween is still moving, so activation and button
        // styling happen at the start of the slide.
        this.ChangeScreen(newPosition);
    }

    public void MoveToScreen(int screenIdx, System.Action callback)
    {
        // The callback runs as soon as the tween has been started, not when the slide finishes.
        this.MoveToScreen(screenIdx);

        callback();
    }

    public void MoveToScreen(int screenIdx)
    {
        // Same tween as SwipeToScreen but to any index; nothing clamps it here, and SavePower
        // leaves objects untouched for values outside 0 to 4.
        int __ScreenOffset = screenIdx - _defaultScreenIdx;
        float __X = __ScreenOffset * (-_screenWidth);
        CheckFirstTimeOnScreen(screenIdx);
        Vector3 __Position = _screensParent.transform.localPosition;
        __Position.x = __X;
        Hashtable __TweenArgs = new Hashtable();
        __TweenArgs.Add("position", __Position);
        __TweenArgs.Add("islocal", true);
        __TweenArgs.Add("time", _moveTime);
        __TweenArgs.Add("easetype", iTween.EaseType.easeOutSine);
        __TweenArgs.Add("oncompletetarget", this.gameObject);
        iTween.MoveTo(_screensParent, __TweenArgs);
        this.ChangeScreen(screenIdx);
    }

    public void ChangeScreen(int screenIdx)
    {
        // CurrentScreenIdx still holds the screen being left, so this closes the card context
        // menus when leaving the cards screen or reselecting it.
        if (CurrentScreenIdx == 1)
        {
            FePlayerCard[] __Cards = _cardsCover.GetComponentsInChildren<FePlayerCard>();

            if (__Cards != null)
            {
                foreach (FePlayerCard __Card in __Cards)
                {
                    __Card.ShowContextualMenu(false);
                }
            }
        }
        
        // These steps run before CurrentScreenIdx is updated; UpdateButtons relies on that to tell
        // whether the screen changes.
        this.UpdateButtons(screenIdx);
        this.SavePower(screenIdx);

        // The top strip is visible on screens 0, 1 and 2 and hidden on 3 and 4.
        if (screenIdx <= 2)
        {
            Game.mainScreen.TopStrip.ShowTopStrip(true);
        }
        else
        {
            Game.mainScreen.TopStrip.ShowTopStrip(false);
        }

        // Entering the store tracks presented offers and clears the badge. Animation 2 plays on
        // the first visit and 1 on later ones, and every other screen plays 0.
        if (screenIdx == 0)
        {
            // NEW STORE METRICS
            Game.storeInventoryManager.TrackPresentedOffers();
            ClearNewStoreItemIndicator();

            if (_isShopVisited)
            {
                _storeManager.PlayAnim(1);
            }
            else
            {
                _storeManager.PlayAnim(2);  
            }
            _isShopVisited = true;
        }
        else
        {
            _storeManager.PlayAnim(0);
        }
        
        // Set last so that the event fires only after all of the screen's state has been applied.
        CurrentScreenIdx = screenIdx;
    }

    private void SavePower(int nextScreenIndex)
    {
        // Only the target screen stays active, and the logo shows only on screen 2; an index
        // outside 0 to 4 leaves every object as it is.
        switch (nextScreenIndex) {
            case 0:
                _shopScreen.SetActive(true);
                _cardsScreen.SetActive(false);
                _nextGameScreen.SetActive(false);
                _socialScreen.SetActive(false);
                _tropiesScreen.SetActive(false);
                _logoContainer.SetActive(false);
                break;
            case 1:
                _shopScreen.SetActive(false);
                _cardsScreen.SetActive(true);
                _nextGameScreen.SetActive(false);
                _socialScreen.SetActive(false);
                _tropiesScreen.SetActive(false);
                _logoContainer.SetActive(false);
                break;
            case 2:
                _shopScreen.SetActive(false);
                _cardsScreen.SetActive(false);
                _nextGameScreen.SetActive(true);
                _socialScreen.SetActive(false);
                _tropiesScreen.SetActive(false);
                _logoContainer.SetActive(true);
                break;
            case 3:
                _shopScreen.SetActive(false);
                _cardsScreen.SetActive(false);
                _nextGameScreen.SetActive(false);
                _socialScreen.SetActive(true);
                _tropiesScreen.SetActive(false);
                _logoContainer.SetActive(false);
                break;
            case 4:
                _shopScreen.SetActive(false);
                _cardsScreen.SetActive(false);
                _nextGameScreen.SetActive(false);
                _socialScreen.SetActive(false);
                _tropiesScreen.SetActive(true);
                _logoContainer.SetActive(false);
                break;
            default:
                break;
        }
    }

    protected void OnEnable()
    {
        this.MoveToScreen(_defaultScreenIdx);
    }

    protected void UpdateButtons(int screenIndex)
    {
        int __Index = 0;

        foreach (RectTransform __Rect in _buttons)
        {
            // Each button needs a child named Icon, whose scale grows to 1.3 on the selected
            // button.
            RectTransform __RectTransform = __Rect.Find("Icon").gameObject.GetComponent<RectTransform>();

            // Widths and icon scales change only when the target differs from the current screen.
            // On the first enable both are 2, so the buttons keep whatever sizes they already
            // have.
            if (screenIndex != CurrentScreenIdx)
            {
                if (__Index == screenIndex)
                {
                    __RectTransform.localScale = new Vector3(1.3f, 1.3f, 0.0f);
                    __Rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _bigButtonWidth);
                }
                else
                {
                    __RectTransform.localScale = new Vector3(1.0f, 1.0f, 0.0f);
                    __Rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _smallButtonWidth);
                }
            }

            __Index++;
        }

        __Index = 0;

        // Labels and active markers are updated on every call, even without a change; an index
        // past the list lengths leaves none selected.
        foreach (Text __Name in _names)
        {
            if (__Index == screenIndex)
            {
                __Name.fontStyle = FontStyle.Bold;
            }
            else
            {
                __Name.fontStyle = FontStyle.Normal;
            }

            __Index++;
        }

        __Index = 0;

        foreach (GameObject __Active in _active)
        {
            if (__Index == screenIndex)
            {
                __Active.SetActive(true);
            }
            else
            {
                __Active.SetActive(false);
            }

            __Index++;
        }
    }
}
