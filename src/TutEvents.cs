/*
 * Runs named tutorial steps against the live UI and the game: each step looks up scene objects,
 * retags them, rewires button listeners so taps call TutController.NextPanel, or loads a gameplay
 * scene. Awake caches the TutController on the same GameObject and registers every handler under
 * its event name; Handle dispatches by name and returns the shared _handlerFinished flag.
 * References to scene objects are filled lazily on first use and then reused. Some steps come in
 * pairs: HandleLineupSwap locks the card screen and HandleUpdateRoster unlocks it, and
 * HandleCardBackCleanup replaces the upgrade listener that HandleShowCardBackForUpgrade installed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutEvents : MonoBehaviour
{
    [Header("FTCS")]
    public BottomMenu _bottomMenu;
    public GameObject _cardCollection;
    public FePlayerCard _swapCard;
    public GameObject _swapCardContainer;
    public UIPlayerInfo _playerCard;
    
    [Header("ALERTS")]
    public UIChestOpenScreen _gacha;
    
    [Header("General")]
    public GameObject highlightWrapper;
    
    private TutController _tutController;
    /// <summary>
    /// Dictionary.Add throws on a duplicate key, so AddHandlers must run only once per instance,
    /// which Awake gives.
    /// </summary>
    private Dictionary<string, System.Action> _handlers = new Dictionary<string, System.Action>();
    /// <summary>
    /// Only HandleAddTags, HandleCardSelect, HandleCardSelectWithUse and HandleEnterTeamEdit write
    /// this flag; every other handler leaves it as it was, so after HandleCardSelect runs Handle
    /// keeps returning false until one of the setters makes it true again.
    /// </summary>
    private bool _handlerFinished = true;
    
    private void Awake()
    {
        // The handlers that advance the tutorial call NextPanel on this, so a TutController must
        // sit on the same GameObject.
        _tutController = gameObject.GetComponent<TutController>();

        AddHandlers();
    }

    void AddHandlers()
    {
        _handlers.Add("AddTags", HandleAddTags);
        _handlers.Add("CardSelect", HandleCardSelect);
        _handlers.Add("CardSelectWithUse", HandleCardSelectWithUse);
        _handlers.Add("LineupSwap", HandleLineupSwap);
        _handlers.Add("ShowCardBack", HandleShowCardBack);
        _handlers.Add("SetCardPosition", HandleSetCardPosition);
        _handlers.Add("OpenCardScreen", HandleOpenCardScreen);
        _handlers.Add("OpenHomeScreen", HandleOpenHomeScreen);
        _handlers.Add("StartFirstGame", HandleStartFirstGame);
        _handlers.Add("StartDefenceTutorial", HandleStartDefenceTutorial);
        _handlers.Add("EnterTeamEdit", HandleEnterTeamEdit);
        _handlers.Add("SelectTeamNameInput", HandleSelectTeamNameInput);
        _handlers.Add("ConfirmClick", HandleConfirmClick);
        _handlers.Add("DeliverFreeLocker", HandleDeliverFreeLocker);
        _handlers.Add("DispenseGemsForFirstLocker", HandleDispenseGemsForFirstLocker);
        _handlers.Add("AddTagToConfirmButton", HandleAddTagToConfirmButton);
        _handlers.Add("OpenLockerPopup", HandleOpenLockerPopup);
        _handlers.Add("UpdateRoster", HandleUpdateRoster);
        _handlers.Add("DestroyPopupWindow", HandleDestroyPopupWindow);
        _handlers.Add("AddUpgradeTag", HandleAddUpgradeTag);
        _handlers.Add("ShowCardBackForUpgrade", HandleShowCardBackForUpgrade);
        _handlers.Add("CardBackCleanup", HandleCardBackCleanup);
        _handlers.Add("RepeatShot", HandleRepeatShot);
        _handlers.Add("RepeatGoalie", HandleRepeatGoalie);
        _handlers.Add("RepeatPassing", HandleRepeatPassing);
    }

    /// <summary>
    /// An unknown name is logged rather than thrown, and the call still returns the current flag.
    /// </summary>
    public bool Handle(string eventName)
    {
        if(_handlers.ContainsKey(eventName))
        {
            _handlers[eventName]();
        }
        else
        {
            Debug.LogError("Event function not found!");
        }
        
        return _handlerFinished;
    }

    void HandleOpenCardScreen()
    {
        // The lookup runs only while the field is unset; the result is cached for later calls.
        if (_bottomMenu == null) 
        { 
            _bottomMenu = FindObjectOfType<BottomMenu>(); 
        }
        
        _bottomMenu.MoveToScreen(1); //1 is the index for the card screen
    }

    void HandleAddTags()
    {
        if (_cardCollection == null)
        {
            _cardCollection = GameObject.FindGameObjectWithTag("FIRST_TIME_CARD_SWAP_COLLECTION");
        }

        // GetComponentsInChildren skips inactive objects by default and walks the hierarchy in
        // order, so cards[0] is the first active card; an empty collection makes the index throw.
        FePlayerCard[] cards = _cardCollection.GetComponentsInChildren<FePlayerCard>();
        
        FePlayerCard playerCard = cards[0];
        playerCard.tag = "FTCS_PLAYER_SELECT"; //HACK: tag is set at run time because otherwise it would trigger Update page's TagCheck() prematurely

        Transform infoParentTransform = playerCard._infoBtnText.transform.parent;
        infoParentTransform.tag = "FTCS_USE"; //HACK: same as above
        
        _handlerFinished = true;
    }

    void HandleCardSelect()
    {        
        // Works on the card placed under highlightWrapper: its menu opens with the use button
        // hidden, so the info button is the only way forward.
        FePlayerCard playerCard = highlightWrapper.GetComponentInChildren<FePlayerCard>();
        playerCard._contextualMenuObj.SetActive(true);
        playerCard._useBtnObj.SetActive(false);

        _handlerFinished = false;

        // RemoveAllListeners drops only listeners added in code, so tapping the card no longer
        // runs its runtime click behaviour.
        playerCard.GetComponent<Button>().onClick.RemoveAllListeners();

        Transform infoParentTransform = playerCard._infoBtnText.transform.parent; //the info button is a child, so get its parent
        infoParentTransform.GetComponent<Button>().onClick.AddListener(() =>
        {
            _tutController.NextPanel();
        });
    }

    void HandleCardSelectWithUse()
    {          
        FePlayerCard playerCard = highlightWrapper.GetComponentInChildren<FePlayerCard>();
        playerCard._contextualMenuObj.SetActive(true);
        playerCard._useBtnObj.SetActive(true);

        //disable info button
        Transform infoParentTransform = playerCard._infoBtnText.transform.parent; //the info button is a child, so get its parent
        infoParentTransform.GetComponent<Button>().interactable = false;

        _handlerFinished = false;

        playerCard.GetComponent<Button>().onClick.RemoveAllListeners();
        // Only the use button advances here, since the info button was made non-interactable
        // above.
        playerCard._useBtnObj.GetComponentInChildren<Button>().onClick.AddListener(_tutController.NextPanel);
    }

    void HandleShowCardBack()
    {
        UIPlayerInfo playerInfoPopup = highlightWrapper.GetComponentInChildren<UIPlayerInfo>();
        playerInfoPopup._closeButtonObj.gameObject.SetActive(false);
        playerInfoPopup._useButtonObj.gameObject.SetActive(true);

        // The use button's listeners are replaced, so pressing it only advances the panel and does
        // not run its normal use action.
        playerInfoPopup._useButtonObj.GetComponent<Button>().onClick.RemoveAllListeners();
        
        playerInfoPopup._useButtonObj.GetComponent<Button>().onClick.AddListener(() => 
        {
            _tutController.NextPanel();
        });
    }

    void HandleLineupSwap()
    {
        if (_cardCollection == null)
        {
            _cardCollection = GameObject.FindGameObjectWithTag("FIRST_TIME_CARD_SWAP_COLLECTION");
        }

        FePlayerCard[] cards = _cardCollection.GetComponentsInChildren<FePlayerCard>();
        
        FePlayerCard playerCard = cards[0];

        if (_playerCard == null)
        {
            _playerCard = Game.mainScreen.Container.Find("PlayerInfoPopup").gameObject.GetComponent<UIPlayerInfo>();
        }
        // Show is called before OnUsePressed so the popup holds this card when the use action
        // runs; the popup is then hidden without the player ever touching it.
        _playerCard.Show(playerCard);
        _playerCard.OnUsePressed();

        _playerCard.Hide();

        ToggleCardscreenUIElements(false);

        // Unity destroys the object at the end of the frame, after the lineup has been changed
        // through the popup.
        Destroy(playerCard.gameObject);

        // Swiping is turned off alongside the buttons locked by ToggleCardscreenUIElements, so the
        // player cannot leave the card screen.
        Game.mainScreen.SwipeEnabled = false;
    }

    void HandleSetCardPosition()
    {
        UICardsScreen cardscreen = Game.mainScreen._cardsScreen;
        IEnumerable<FePlayerCard> lineupCards = cardscreen.GetLineupCards();
        
        foreach(FePlayerCard card in lineupCards)
        {
            // Any lineup card tapped now advances the tutorial; ToggleCardscreenUIElements(true)
            // removes this same method again.
            card.gameObject.GetComponent<Button>().onClick.AddListener(_tutController.NextPanel);
        }

        FePlayerCard[] cards = _cardCollection.GetComponentsInChildren<FePlayerCard>();
        
        FePlayerCard playerCard = cards[0];
    }

    void HandleOpenHomeScreen()
    {
        if (_bottomMenu == null) 
        { 
            _bottomMenu = FindObjectOfType<BottomMenu>(); 
        }
        
        _bottomMenu.MoveToScreen(2); //2 is the index for the home screen

        // The story list and its name are passed together, right after the menu switches to the
        // home screen.
        Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.stories.FTCS_2, "FTCS_2");
    }

    void HandleStartFirstGame()
    {
        // currentGameInfo is set before LoadScene so the gameplay scene starts with the first game
        // of the current map; the defence tutorial and ConfirmClick use the second game.
        Game.currentGameInfo = Game.mainScreen.currentMap._games[0]._gameInfo;
        Game.LoadScene(Game.mainScreen._gameplaySceneName);
    }

    void HandleStartDefenceTutorial()
    {
        // Stores FTCS as 1 in PlayerPrefs before the scene change, which HandleConfirmClick does
        // not do even though it loads the same game.
        PlayerPrefs.SetInt("FTCS", 1);
        Game.currentGameInfo = Game.mainScreen.currentMap._games[1]._gameInfo;
        Game.LoadScene(Game.mainScreen._gameplaySceneName);
    }

    void HandleEnterTeamEdit()
    {
        // Both assignments run synchronously, so Handle always sees true; when inputEvents is null
        // the team edit is skipped.
        _handlerFinished = false;

        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.HandleTeamEdit();
        }

        _handlerFinished = true;
    }

    void HandleSelectTeamNameInput()
    {
        // The tutorial stays paused on this frame until the player finishes editing the name.
        _tutController.PauseOnFrame = true;

        // FindObjectOfType returns the first active InputField it finds, so this assumes the team
        // name field is the only one active.
        InputField inputField = FindObjectOfType<InputField>();
        inputField.ActivateInputField();

        // The listener removes itself, so a later end edit on this field does not call NextPanel.
        UnityAction<string> onEndEdit = null;
        onEndEdit = delegate 
        {  
            inputField.onEndEdit.RemoveListener(onEndEdit);
            _tutController.PauseOnFrame = false;
            _tutController.NextPanel();
        };
        inputField.onEndEdit.AddListener(onEndEdit);
    }

    void HandleConfirmClick()
    {
        Game.currentGameInfo = Game.mainScreen.currentMap._games[1]._gameInfo;
        Game.LoadScene(Game.mainScreen._gameplaySceneName);
    }

    void HandleDeliverFreeLocker()
    {
        int idx = 3;
        // Asks the reward manager for the reward of locker id 3 at the highest unlocked map, given
        // the players owned, and shows it in LockerMode.
        RM_Reward reward = Game.rewardManager.GetRewardOfSpecifiedLockerId(Game.userInfo.hiUnlockedMapIdx, idx, Game.userInfo.GetPlayersOwned());
        Game.mainScreen._chestOpenScreen.Show(reward, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode, false);
    }

    void HandleAddTagToConfirmButton()
    {
        // Tags the second popup button, so the popup must have at least two buttons.
        Game.mainScreen.PopupWindow._buttons[1].tag = "FIRST_TIME_LOCKER_CONFIRM_UNLOCKING";
    }

    void HandleDestroyPopupWindow()
    {
        GameObject popupWindowObj = Game.mainScreen.PopupWindow.gameObject;
        
        // The whole popup GameObject is destroyed, not merely hidden.
        Destroy(popupWindowObj);
    }

    void HandleDispenseGemsForFirstLocker()
    {
        int reward = 18; //same speed up value as a card
        Game.userInfo.gems += reward;
        // The balance is saved and the analytics event logged before the top strip animates the
        // gain over 2 seconds.
        Game.userInfo.SaveUserInfo();
        Game.analyticsManager.AM_Reward("ftue_free_gems", Game.userInfo.hiUnlockedMapIdx, 0, reward);
        Game.mainScreen.TopStrip.ChangeCash(CashType.Gems, reward, 2f);
    }

    void HandleOpenLockerPopup()
    {
        // Presses the first locker slot found; the gem unlock menu is searched for afterwards, so
        // it is found only if OnPressed opened it at once.
        UILockerSlot locker = FindObjectOfType<UILockerSlot>();
        if (locker != null)
        {
            locker.OnPressed();
        }   
        
        UIOpenWithGems gemUnlockMenu = FindObjectOfType<UIOpenWithGems>();
        if (gemUnlockMenu != null)
        {
            gemUnlockMenu.closeButton.SetActive(false); //hide close button so people can't fake out the tutorial
        }
    }

    void HandleUpdateRoster()
    {
        ToggleCardscreenUIElements(true);
    }

    void ToggleCardscreenUIElements(bool isInteractable)
    {
        //change buttons back to default so people can't fake out the tutorial
        if (isInteractable)
        {
            foreach (FePlayerCard card in Game.mainScreen._cardsScreen.GetLineupCards())
            {
                // NextPanel as a method group makes a delegate equal to the one added below, so
                // RemoveListener finds and removes it.
                card.gameObject.GetComponent<Button>().onClick.RemoveListener(_tutController.NextPanel);
            }
        }
        else
        {
            //make it so the user can't use the cardscreen UI 
            foreach (FePlayerCard card in Game.mainScreen._cardsScreen.GetLineupCards())
            {
                card.gameObject.GetComponent<Button>().onClick.AddListener(_tutController.NextPanel);
            }
        }
        
        //make it so user can't swap cards
        if (_swapCardContainer == null)
        {
            _swapCardContainer = GameObject.FindGameObjectWithTag("FIRST_TIME_CARD_SWAP_CONTAINER");
        }
        // One flag drives every control: false locks the swap container, the bottom menu and the
        // top strip, and true restores them.
        _swapCardContainer.GetComponent<Button>().interactable = isInteractable;
        
        //make it so user can't switch screens
        Button[] bottomButtons = Game.mainScreen.GetComponentInChildren<BottomMenu>().GetComponentsInChildren<Button>();
        for (int i = 0; i < bottomButtons.Length; i++)
        {
            bottomButtons[i].interactable = isInteractable;
        }
        
        //make it so user can't open a locker from the top strip
        Button[] topStripButtons = Game.mainScreen.TopStrip.GetComponentsInChildren<Button>();
        for (int i = 0; i < topStripButtons.Length; i++)
        {
            topStripButtons[i].interactable = isInteractable;
        }
    }
    
    void HandleAddUpgradeTag()
    {
        // IsUpgradeAvailable yields a roster index, and that player's _idx picks out which cards
        // get the upgrade tag; every matching card in the collection is tagged.
        PlayerInfo upgradeThis = Game.userInfo.GetRosterPlayerByIdx(Game.userInfo.IsUpgradeAvailable()); //assuming your teams stats were empty in FTCS Part 1, this will be the player you just added
        
        List<FePlayerCard> cardList = Game.mainScreen._cardsScreen.CardCollection;
        foreach (FePlayerCard playerCard in cardList)
        {
            if (playerCard._playerInfo._idx == upgradeThis._idx)
            {
                playerCard.gameObject.tag = "FIRST_TIME_UPGRADE_CARD";
            }
        }

        _tutController.NextPanel(); //move to the next panel manually as HighlightTagTrigger gets stopped in the update function while active story frames are playing
    }

    void HandleShowCardBackForUpgrade()
    {
        UIPlayerInfo playerInfoPopup = highlightWrapper.GetComponentInChildren<UIPlayerInfo>();
        playerInfoPopup._closeButtonObj.gameObject.SetActive(false);
        playerInfoPopup._useButtonObj.gameObject.SetActive(false);
        // The popup copies its source from the main player info popup, so its upgrade button can
        // act on that popup.
        playerInfoPopup.SetSourceCard(Game.mainScreen._playerInfoPopup);
        
        playerInfoPopup._upgradeButtonObj.gameObject.SetActive(true);
        playerInfoPopup._upgradeButtonObj.GetComponent<Button>().onClick.RemoveAllListeners();
        playerInfoPopup._upgradeButtonObj.GetComponent<Button>().onClick.AddListener(() => 
        {
            // The upgrade runs first, then the panel advances, then swap duplicates are removed
            // from the cards screen.
            Game.mainScreen._playerInfoPopup.OnUpgradePressed();
            _tutController.NextPanel();
            Game.mainScreen._cardsScreen.RemoveSwapDuplicates();
        });
    }

    void HandleCardBackCleanup()
    {
        if (_playerCard == null)
        {
            // Falls back to the object tagged FTCS_CARD_BACK when no popup was cached by an
            // earlier step.
            _playerCard = GameObject.FindGameObjectWithTag("FTCS_CARD_BACK").GetComponent<UIPlayerInfo>();
        }
        
        _playerCard._closeButtonObj.SetActive(true);
        
        _playerCard._upgradeButtonObj.GetComponent<Button>().onClick.RemoveAllListeners();
        // Replaces the tutorial listener with one that only upgrades, so later upgrades no longer
        // advance the tutorial.
        _playerCard._upgradeButtonObj.GetComponent<Button>().onClick.AddListener(() => 
        {
            _playerCard.OnUpgradePressed();
        });
    }

    void HandleRepeatShot()
    {
        // Starts a shooting round with the first user card and advances at once, without waiting
        // for the round to end.
        Hockey.game.PlayShootingGame(Hockey.game._userPlayerCards[0]);
        _tutController.NextPanel();
    }
    
    void HandleRepeatGoalie()
    {
        // The goalie round uses the first CPU card instead of a user card.
        Hockey.game.PlayGoalieGame(Hockey.game._cpuPlayerCards[0]);
        _tutController.NextPanel();
    }
    
    void HandleRepeatPassing()
    {
        Hockey.game.PlayPassingGame(Hockey.game._userPlayerCards[0]);
        _tutController.NextPanel();
    }
}
