/*
 * Shows the user's lineup as cards in a front grid and a back grid, plus a grid of the remaining
 * roster cards used to swap players in. Awake builds the lineup once; later OnEnable and
 * OnShowCardsScreen call UpdateCards. UpdateCards rebuilds the lineup after a swap or when the
 * shared Game.instance.UICardScreenGridNeedsRelayout flag is set, raises the static OnTeamUpdate
 * event and starts LoadRoster, which adds one roster card per frame. SetSwapPlayerInfo or
 * SetSpecifiedSwapPlayers enter swap mode by dimming lineup cards that can't take the chosen
 * player, and SwapCardToLineup commits the swap and forces a relayout. A click during swap mode
 * can dismiss it after half a second unless a swap was handled first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UICardsScreen: MonoBehaviour
{
    [SerializeField] private GameObject _playerCardPrefab;
    [SerializeField] private Transform _swapCardsParent;
    [SerializeField] private GameObject _swapCardParent;
    [SerializeField] private FePlayerCard _swapCard;
    /// <summary>
    /// Lineup cards in creation order: forward and defense cards first, the goalie card last.
    /// InstantiateCards clones the first entry as the template for roster cards.
    /// </summary>
    private readonly List<FePlayerCard> _lineupCards = new List<FePlayerCard>();
    /// <summary>
    /// Copy of Game.userInfo.lineup. SetupLineUp returns early while this list is non-empty, so
    /// UpdateCards clears it before a rebuild.
    /// </summary>
    private readonly List<PlayerInfo> _lineup = new List<PlayerInfo>();
    /// <summary>
    /// Roster cards under _swapCardsParent, holding only players not in the lineup.
    /// </summary>
    private List<FePlayerCard> _swapCards = new List<FePlayerCard>();
    /// <summary>
    /// Player chosen to enter the lineup, kept until SwapCardToLineup passes it to
    /// Game.userInfo.SwapLineupPlayers.
    /// </summary>
    private PlayerInfo _swapPlayerInfo;
    /// <summary>
    /// Awake has already built the lineup before the first OnEnable, which only clears this flag;
    /// UpdateCards runs on later enables.
    /// </summary>
    private bool _isFirstEnable = true;

    private int collectionCount;
    private int totalCount;
    public Text _collectionCountText;
    public Text _totalCountText;

    /// <summary>
    /// True from the start of LoadRoster until it finishes, so it stays true if the coroutine is
    /// stopped partway.
    /// </summary>
    public bool IsGridLoading;
    private CardFilter _cardFilter;
    private CardSort _cardSort;

    private bool _isSwapMode = false;
    /// <summary>
    /// Set when a swap completes so a DismissSwapMode still waiting does not undo the new state.
    /// </summary>
    private bool _isSwapHandled = false;

    [SerializeField] private GridLayoutGroup _frontLineGrid;
    [SerializeField] private GridLayoutGroup _backLineGrid;

    public delegate void UpdateTeamHandler(List<PlayerInfo> lineup);
    /// <summary>
    /// Subscribers receive the screen's own _lineup list, not a copy made here.
    /// </summary>
    public static event UpdateTeamHandler OnTeamUpdate;

    private bool IsFirstEnable
    {
        get => _isFirstEnable;
        set => _isFirstEnable = value;
    }

    public static void UpdateTeamStats (List<PlayerInfo> lineup)
    {
        // Raising the event with no subscribers would throw, hence the null check.
        if (OnTeamUpdate != null)
        {
            OnTeamUpdate(lineup);
        }
    }

    protected void Awake()
    {

        SetupCardscreen();        
    }

    private void SetupCardscreen()
    {
        SetupLineUp();

        collectionCount = Game.userInfo.roster.Count;
        totalCount = Game.playerDB._database.players.Length;
        _collectionCountText.text = collectionCount.ToString();
        _totalCountText.text = totalCount.ToString();
    }

    /// <summary>
    /// Dismisses swap mode on a left click, but only once hiUnlockedMapIdx is above 0 and the
    /// tutorial's first swap is handled. Each qualifying click starts another DismissSwapMode
    /// coroutine.
    /// </summary>
    private void Update()
    {
        if (!_isSwapMode)
        {
            return;
        }

        if (!Input.GetMouseButtonDown(0))
        {
            return;
        }

        if (Game.userInfo.hiUnlockedMapIdx <= 0)
        {
            return;
        }

        if (!Game.Tutorial.HasHandledFirstSwap())
        {
            return;
        }

        StartCoroutine(DismissSwapMode());
    }

    protected void OnEnable()
    {
        // The lineup is reloaded on every enable, before any rebuild reads Game.userInfo.lineup.
        Game.userInfo.LoadLineup();
        if (!IsFirstEnable)
        {
            // A load stopped when the screen was hidden left IsGridLoading set; the grid is rebuilt.
            if (IsGridLoading)
            {
                Game.instance.UICardScreenGridNeedsRelayout = true;
            }
            UpdateCards(false);

            // The card screen tutorials launch only when hiUnlockedMapIdx is exactly 1 and the
            // tutorial league is incomplete.
            if (Game.userInfo.hiUnlockedMapIdx == 1 && !Game.userInfo.DidCompleteTutorialLeague())
            {
                Game.Tutorial.LaunchUnseenCardScreenTuts();
            }
        }
        else
        {
            IsFirstEnable = false;
        }
    }

    void OnDisable()
    {
        _isSwapMode = false;
    }

    /// <summary>
    /// Waits half a second of real time, which is unaffected by timeScale. It then checks both
    /// flags again, because a swap made during the wait sets _isSwapHandled and clears _isSwapMode.
    /// </summary>
    IEnumerator DismissSwapMode()
    {
        if (!_isSwapMode)
        {
            yield break;
        }

        yield return new WaitForSecondsRealtime(.5f);

        if (_isSwapMode && !_isSwapHandled)
        {
            _isSwapMode = false;
            _isSwapHandled = true;

            _swapCardParent.SetActive(false);
            SetCardsActive(_lineupCards);
        }
    }

    /// <summary>
    /// Forwards go to the front grid and defenders to the back grid. The goalie is skipped in the
    /// loop and added after it, so the goalie card is the back grid's last child, which
    /// ShowOnlyLineupCardsThatCanSwap relies on. A position matching none of the three checks
    /// leaves cardInfo null and gets no card.
    /// </summary>
    private void SetupLineUp()
    {
        if (_lineup.Count > 0)
        {
            return;
        }
        _lineup.AddRange(Game.userInfo.lineup);

        foreach (var player in _lineup)
        {
            FePlayerCard cardInfo = null;
            if (PlayerInfo.IsPosForward(player._posType))
            {
                var cardObj =Instantiate(_playerCardPrefab, _frontLineGrid.transform, false);
                cardInfo = cardObj.GetComponent<FePlayerCard>();
            }
            else if (PlayerInfo.IsPosDefense(player._posType))
            {
                var cardObj = Instantiate(_playerCardPrefab, _backLineGrid.transform, false);
                cardInfo = cardObj.GetComponent<FePlayerCard>();
            }
            else if (PlayerInfo.IsPosGoalie(player._posType))
            {
                continue;
            }
            
            if (cardInfo == null)
            {
                continue;
            }
            
            cardInfo.Init(player,true);
            cardInfo._isSwapCard = false;
            _lineupCards.Add(cardInfo);
        }  

        var goalie = _lineup.Find(p => p._posType == PlayerInfo.ePosType.G);
        var cardObj2 = Instantiate(_playerCardPrefab, _backLineGrid.transform, false);
        var cardInfo2 = cardObj2.GetComponent<FePlayerCard>();

        // The goalie's boost settings drive a percentage bonus for lineup players whose _gemType
        // equals the goalie's _minPowerupValue cast to eGemType.
        PlayerInfo.eBoostType tempBoostType = goalie.boostedAttribute;
        int tempBonus = goalie.boostedStrength;
        eGemType tempClan = (eGemType) goalie._minPowerupValue;

        foreach (PlayerInfo info in _lineup) {
            // Boosts are cleared on every lineup player, matched or not, so repeated rebuilds do
            // not stack bonuses.
            info.ClearBoosts();
            if (tempClan == info._gemType) {
                if (tempBoostType == PlayerInfo.eBoostType.Attack) {
                    // Example: tempBonus 20 and _attack 50 give 50 * 0.2 = 10. The int cast
                    // truncates, so _attack 47 with bonus 15 gives 7.05, stored as 7.
                    info.attackBoost = (int) (info._attack * (tempBonus / 100.0f));
                } else if (tempBoostType == PlayerInfo.eBoostType.Defense) {
                    info.defenseBoost = (int) (info._defense * (tempBonus / 100.0f));
                } else if (tempBoostType == PlayerInfo.eBoostType.Health) {
                    info.healthBoost = (int) (info._health * (tempBonus / 100.0f));
                }
            }
        }

        cardInfo2.Init(goalie, true);
        _lineupCards.Add(cardInfo2);
    }

    /// <summary>
    /// Rebuilds the lineup only when didSwapLineup or the relayout flag is set. Otherwise it just
    /// re-enables the existing cards, refreshes stats and may reload the roster grid.
    /// </summary>
    private void UpdateCards(bool didSwapLineup = false)
    {
        _collectionCountText.text = Game.userInfo.roster.Count.ToString();

        if (didSwapLineup || Game.instance.UICardScreenGridNeedsRelayout)
        {
            _lineup.Clear();

            foreach (var card in _lineupCards)
            {
                if (card != null)
                {
                    Destroy(card.gameObject);
                }
            }

            // The grids are read through Game.mainScreen._cardsScreen rather than this instance's
            // own fields.
            var frontGrid = Game.mainScreen._cardsScreen._frontLineGrid;
            var backGrid = Game.mainScreen._cardsScreen._backLineGrid;

            // Destroy is deferred to the end of the frame, so old children remain under the grids
            // while SetupLineUp adds new ones. The new goalie is still appended last.
            foreach (Transform child in frontGrid.transform)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in backGrid.transform)
            {
                Destroy(child.gameObject);
            }

            _lineupCards.Clear();

            SetupLineUp();
        }
        _swapCardParent.SetActive(false);
        SetCardsActive(_lineupCards);

        UpdateTeamStats(_lineup);
        // Skips reloading when the roster grid already has children and no relayout is requested.
        // SwapCardToLineup sets the flag before calling here, so a swap always reloads.
        if (_swapCardsParent.gameObject.GetComponent<RectTransform>().childCount> 0 && !Game.instance.UICardScreenGridNeedsRelayout)
        {
            return;
        }

        // Keeps the roster grid non-interactive until LoadRoster finishes and re-enables it.
        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().interactable = false;
        var loadRoster = LoadRoster(_lineup);
        StartCoroutine(loadRoster);
    }

    /// <summary>
    /// Records the sort and filter positions before sorting and restores them after the grid is
    /// filled.
    /// </summary>
    IEnumerator LoadRoster(List<PlayerInfo> lineup)
    {

        IsGridLoading = true;

        if (_cardSort == null)
        {
            _cardSort = gameObject.GetComponentInChildren<CardSort>();
        }

        _cardSort.SetLabelText(LocalizationUtil.GetString("CARD_GRID_LOADING", "LOADING CARDS..."));

        // Sleep a little bit for show :)
        if (Game.userInfo.hiUnlockedMapIdx > 0)
        {
            yield return new WaitForSecondsRealtime(0.5f);
        }

        // Go ahead and remove 'old' cards.
        foreach (var oldCard in _swapCards)
        {
            // Cards also held in _lineupCards are skipped here so lineup cards are not destroyed.
            if (_lineupCards.Contains(oldCard))
            {
                continue;
            }

            if (oldCard != null)
            {
                Destroy(oldCard.gameObject);
            }
        }

        _swapCards.Clear();

        if (_cardFilter == null)
        {
            _cardFilter = gameObject.GetComponentInChildren<CardFilter>();
        }

        int currentSortPos = _cardSort.GetCurrentPosition();
        int currentFilterPos = _cardFilter.GetCurrentPosition();

        //exclude _lineup from the dynamic card grid at the bottom
        List<PlayerInfo> sortedRosters = Game.userInfo.roster.Except(lineup, new PlayerInfoEqualityComparer()).ToList<PlayerInfo>();
        sortedRosters = _cardSort.SortList(sortedRosters);

      

        // Just a little faster rendering for player cards.
        WaitForEndOfFrame waitSmall = new WaitForEndOfFrame();

        // Waits for every roster card to be created before restoring positions and clearing the
        // loading state.
        yield return StartCoroutine(InstantiateCards(waitSmall, sortedRosters));

        _cardSort.SetCurrentPosition(currentSortPos);
        _cardFilter.SetCurrentPosition(currentFilterPos);
        IsGridLoading = false;

        // Cleared only after a complete load. An interrupted load leaves this flag and
        // IsGridLoading set, so OnEnable requests another rebuild.
        Game.instance.UICardScreenGridNeedsRelayout = false;

        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().interactable = true;
    }

    /// <summary>
    /// Clones _lineupCards[0], not the prefab, so at least one lineup card must exist. Yielding a
    /// WaitForEndOfFrame after each card spreads creation over frames, one card per frame.
    /// </summary>
    IEnumerator InstantiateCards(WaitForEndOfFrame delay, List<PlayerInfo> players)
    {
        foreach (var info in players)
        {
            var cardObj = Instantiate(_lineupCards[0].gameObject, _swapCardsParent);
            cardObj.name = string.Format("Player ID {0}", info._idx);;

            var newCard = cardObj.GetComponent<FePlayerCard>();
            newCard.Init(info, true);
            newCard._isSwapCard = true;

            _swapCards.Add(newCard);

            //Hide non-vis cards in swap.
            var state = _cardFilter.CheckCardVisibility(info);
            // The current filter decides whether each new card starts shown or hidden.
            newCard.gameObject.SetActive(state);

            yield return delay;
        }
    }

    public void SwapCardToLineup(PlayerInfo playerToRemove)
    {
        // Cancel the animation sequence.
        _isSwapHandled = true;
        _isSwapMode = false;

        // Stops every coroutine on this component, including a pending DismissSwapMode and a
        // running LoadRoster, before the lineup changes.
        StopAllCoroutines();

        // The swap is applied and saved before the leaderboard submissions, so they use the
        // updated lineup.
        Game.userInfo.SwapLineupPlayers(_swapPlayerInfo, playerToRemove);
        Game.userInfo.SaveLineup();
        Game.userInfo.SubmitXPWithLineUpToLeaderboard(null);
        Game.userInfo.SubmitTeamStrengthtoLeaderboard(null);
        Game.userInfo.SubmitStrengthMetricToLeaderboard(true);
        //set bool to create new roster grid in UpdateCards()
        Game.instance.UICardScreenGridNeedsRelayout = true;

        _swapCardParent.SetActive(false);
        UpdateCards(true);
    }

    /// <summary>
    /// A card's row is taken from the GridLayoutGroup on its parent. For a forward, front grid
    /// cards animate and all others, including the goalie, are dimmed. For a defender, back grid
    /// cards animate and then the goalie, the back grid's last child, is dimmed again. For a
    /// goalie, only the goalie card stays enabled.
    /// </summary>
    public void ShowOnlyLineupCardsThatCanSwap(PlayerInfo.ePosType pos)
    {
        //for mid & forward cards
        if (PlayerInfo.IsPosForward(pos))
        {
            foreach (var card in _lineupCards)
            {
                var cardParentGrid = card.gameObject.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
                if(cardParentGrid == _frontLineGrid)
                {
                    card.PlayAnimation();
                }
                else
                {
                    SetCardInactive(card);
                }
                    
            }
        }
        //for defense cards
        else if (PlayerInfo.IsPosDefense(pos))
        {
            foreach (var card in _lineupCards)
            {
                var cardParentGrid = card.gameObject.transform.parent.gameObject.GetComponent<GridLayoutGroup>();
                if (cardParentGrid == _backLineGrid)
                {
                    card.PlayAnimation();
                }
                else
                {
                    SetCardInactive(card);
                }
            }
            //disable goalie card, which is used to disabled active boosts.
            int lastChildIndex = _backLineGrid.transform.childCount - 1;
            var goalieInObj = _backLineGrid.transform.GetChild(lastChildIndex).gameObject;
            var goalieOutObj = goalieInObj.GetComponent<FePlayerCard>();
            SetCardInactive(goalieOutObj);
        }
        //for goalie cards
        else
        {
            foreach (var card in _lineupCards)
            {
                SetCardInactive(card);
            }
            //enable goalie card, the only one a goalie can swap with.
            int lastChildIndex = _backLineGrid.transform.childCount - 1;
            var goalieInObj = _backLineGrid.transform.GetChild(lastChildIndex).gameObject;
            var goalieOutObj = goalieInObj.GetComponent<FePlayerCard>();
            SetCardActive(goalieOutObj);
            goalieOutObj.PlayAnimation();
        }

        _isSwapMode = true;
        _isSwapHandled = false;
    }

    public void OnShowCardsScreen(bool didSwap = false)
    {
        //stop screen from loader on main anyway
        if (!gameObject.activeSelf)
            return;
        
        UpdateCards(didSwap);
    }

    public void OnLeaveCardsScreen()
    {
    }

    private enum CardState
    {
        Enabled,
        Disabled
    }

    /// <summary>
    /// A dimmed card shows its disabled mask, ignores clicks and stops animating; SetCardActive
    /// reverses all three.
    /// </summary>
    private void SetCardInactive(FePlayerCard Card)
    {
        Card._disabledMask.gameObject.SetActive(true);
        Card.gameObject.GetComponent<Button>().interactable = false;
        Card.StopAnimation();
    }

    private void SetCardActive(FePlayerCard card)
    {
        card.StopAnimation();
        card._disabledMask.gameObject.SetActive(false);
        card.gameObject.GetComponent<Button>().interactable = true;
    }

    /// <summary>
    /// Resets every given card to the enabled state, used to leave swap mode.
    /// </summary>
    private void SetCardsActive(List<FePlayerCard> Cards)
    {
        foreach (var card in Cards)
        {
            card.StopAnimation();
            card._disabledMask.gameObject.SetActive(false);
            card.gameObject.GetComponent<Button>().interactable = true;
        }
    }

    public IEnumerable<FePlayerCard> GetLineupCards()
    {
        return _lineupCards;
    }
    
    public void SetSwapPlayerInfo(PlayerInfo playerInfo)
    {
        _swapPlayerInfo = playerInfo;
        _swapCardParent.SetActive(true);
        _swapCard.Init(_swapPlayerInfo,true);
        ShowOnlyLineupCardsThatCanSwap(_swapPlayerInfo._posType);
    }

    public void CancelSwapPlayers()
    {
        _swapCardParent.SetActive(false);
        UpdateCards(false);
    }

    /// <summary>
    /// Reports swap mode from whether the swap card panel is visible in the hierarchy, not from
    /// _isSwapMode.
    /// </summary>
    public bool IsSwapMode() {
        return _swapCardParent.activeInHierarchy;
    }

    public void onAutoPlayerSelect() {
        // While swap mode is on, suggestions are blocked until the tutorial's first swap is
        // handled.
        if (_isSwapMode && !Game.Tutorial.HasHandledFirstSwap()) {
            return;
        }

        string debugMode = string.Empty;
        // In debug mode the prompt adds the current lineup's synergy details.
        if (Game.lineupManager.debugMode) {
            LineupSynergyInfo synergyInfo = Game.lineupManager.DetermineSynergyOfALineup(Game.userInfo.lineup);
            debugMode = "\n** DEBUG MODE - CURRENT LINEUP **\n" + synergyInfo.ToString();
        }

        string sDesc = LocalizationUtil.GetString("GET_LINEUP_SUGGESTION_CONTENT", null) + debugMode;
        string title = LocalizationUtil.GetString("GET_LINEUP_SUGGESTION_TITLE", null);
        string sConfirm = "Confirm";
        string sCancel = "Cancel";
        Game.mainScreen.PopupWindow.Show(title, sDesc, true, true, false, () => {
            LineupSwapSuggestion suggestion = Game.lineupManager.GetLineupSwapSuggestion();
            // A null suggestion means no better lineup was found and only a notice is shown. In
            // debug mode, a second popup shows the suggested lineup's synergy and must be
            // confirmed before the swap is staged.
            if (suggestion != null) {
                if (Game.lineupManager.debugMode) {
                    Game.mainScreen.PopupWindow.Show("DEBUG MODE - NEW LINEUP", suggestion.synergyAfter.ToString(), true, false, false, () => {
                        SetSpecifiedSwapPlayers(suggestion.swapOut, suggestion.swapIn);
                    });
                } else {
                    Game.mainScreen.PopupWindow.Hide();
                    SetSpecifiedSwapPlayers(suggestion.swapOut, suggestion.swapIn);
                }
            } else {
                Game.mainScreen.PopupWindow.Show(
                    LocalizationUtil.GetString("NO_BETTER_LINEUP_SUGGESTION_TITLE", null),
                    LocalizationUtil.GetString("NO_BETTER_LINEUP_SUGGESTION_CONTENT", null),
                    true, false, false
                );
            }
        }, null, null, sConfirm, sCancel, "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF", false);
    }

    /// <summary>
    /// Works like SetSwapPlayerInfo, but the incoming player comes from the suggestion and only the
    /// swapOut card stays selectable.
    /// </summary>
    public void SetSpecifiedSwapPlayers(PlayerInfo swapOut, PlayerInfo swapIn) {
        _swapPlayerInfo = swapIn;
        _swapCardParent.SetActive(true);
        _swapCard.Init(_swapPlayerInfo, true);
        ShowOnlySpecifiedLineupCards(swapOut);
    }

    public void ShowOnlySpecifiedLineupCards(PlayerInfo player) {
        foreach (FePlayerCard card in _lineupCards) {
            // Cards are matched by _idx, so only the card with the same _idx as player stays
            // enabled and animated.
            if (card._playerInfo._idx == player._idx) {
                SetCardActive(card);
                card.PlayAnimation();
            } else {
                SetCardInactive(card);
            }
        }

        _isSwapMode = true;
        _isSwapHandled = false;
    }

    public List<FePlayerCard> CardCollection {
        get {
            // Returns _lineupCards itself when there are no roster cards. Otherwise it returns a
            // new list with lineup cards first, then roster cards.
            if (_swapCards.Count == 0) return _lineupCards;

            IEnumerable<FePlayerCard> cardCollection = _lineupCards.Concat(_swapCards);
            return cardCollection.ToList();
        }
    }

    public void RemoveSwapDuplicates() {
        // Destroys only the first object found with this tag, if one exists.
        GameObject go = GameObject.FindGameObjectWithTag("FIRST_TIME_UPGRADE_CARD");
        if (go != null) {
            Destroy(go);
        }
    }
}
