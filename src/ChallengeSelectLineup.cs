/*
 * Drives a hockey-challenge lineup picker: the user's roster is built into a grid of cards, and
 * six of them are placed into position slots, which need at least three forwards, two defensemen
 * and a goalie. Enabling the component starts LoadRoster, which fills the grid over several
 * frames, and LoadInitialLineup, which waits for that and then moves the user's saved lineup into
 * slots. Picking a card either drops it into a free fitting slot or, when its position group is
 * full, enters swap mode, where a click on a matching lineup card exchanges the two. Each change
 * re-runs IsCurrentLineupValid, which clamps card levels to the challenge's level cap and reports
 * the first failing rule to the delegate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeSelectLineup : MonoBehaviour, FePlayerCard.IFePlayerCard {

    [SerializeField]
    private GameObject _playerCardPrefab;
    [SerializeField]
    private Transform _swapCardsParent;
    /// <summary>
    /// The panel that shows the chosen grid card while swap mode is active; _swapCardsParent above
    /// is the grid itself.
    /// </summary>
    [SerializeField]
    private GameObject _swapCardParent;
    [SerializeField]
    private FePlayerCard _swapCard;
    /// <summary>
    /// The grid card waiting to enter the lineup during swap mode, set by SetSwapPlayerInfo and
    /// cleared once the swap completes.
    /// </summary>
    private FePlayerCard _swapPlayerCard;
    /// <summary>
    /// True while LoadRoster is still building the grid; LoadInitialLineup and ChallengesDidAppear
    /// wait for or skip on it.
    /// </summary>
    public bool IsGridLoading = false;
    private CardFilter _cardFilter;
    private CardSort _cardSort;

    private readonly List<FePlayerCard> _lineupCards = new List<FePlayerCard>();
    /// <summary>
    /// Slot index doubles as the position: GetCardSlot casts each index to PlayerInfo.ePosType, so
    /// this list must follow that enum's order.
    /// </summary>
    [SerializeField]
    private List<Transform> _cardSlots = new List<Transform>();

    private readonly List<FePlayerCard> _swapCards = new List<FePlayerCard>();
    /// <summary>
    /// _isSwapMode is on while lineup cards wait for a swap target; _isSwapHandled records that the
    /// current swap finished, so the delayed DismissSwapMode does not undo it.
    /// </summary>
    private bool _isSwapMode = false;
    private bool _isSwapHandled = false;
    /// <summary>
    /// Set at the end of LoadInitialLineup so the saved lineup is placed only once, even though
    /// OnEnable starts that coroutine on every enable.
    /// </summary>
    private bool _initialLineupSuggestionComplete = false;

    private Challenge _challenge;
    private IChallengeSelectLineup _delegate;

    private LevelLookup _levelLookup;

    public Text CollectionCountText;
    public Text TotalCountText;

    public Animation ConfirmPanel;

    public UITeamStats TeamStats;

    public bool IsLineUpFixed = false;
    public GameObject ContentCover;
    public GameObject FixedLineup;
    public GameObject ConfirmPopup;

    // Update is called once per frame
    private void Update () {
        // Any left click during swap mode schedules a dismissal; a click on a lineup card is
        // handled first by DidSelectPlayer, and the delay in DismissSwapMode lets that win.
        if (!_isSwapMode) {
            return;
        }
        if (!Input.GetMouseButtonDown(0)) {
            return;
        }
        StartCoroutine(DismissSwapMode());
    }

    public void Init(Challenge challenge, IChallengeSelectLineup @delegate) {

        _challenge = challenge;
        _delegate = @delegate;
        _isSwapMode = false;
        _isSwapHandled = false;
        gameObject.SetActive(true);

        // A fixed lineup hides every ContentCover child except the first, pushes the layout down
        // by 300 and shows the FixedLineup panel instead.
        if (IsLineUpFixed) {
            int ii = 0;
            while (ii < ContentCover.transform.childCount) {
                if (ii > 0) {
                    GameObject child = ContentCover.transform.GetChild(ii).gameObject;
                    if (child != null) {
                        child.SetActive(false);
                    }
                }
                ii += 1;
            }

            var layout = ContentCover.GetComponent(typeof(VerticalLayoutGroup)) as VerticalLayoutGroup;
            layout.padding.top = 300;

            FixedLineup.SetActive(true);
        }
    }

    protected void OnEnable() {
        CollectionCountText.text = Game.userInfo.roster.Count.ToString();
        TotalCountText.text = Game.playerDB._database.players.Length.ToString();

        // UpdateCards starts LoadRoster, which sets IsGridLoading before its first yield, so
        // LoadInitialLineup started after it sees the flag already set and waits for the grid.
        UpdateCards();
        StartCoroutine(LoadInitialLineup());
        // The handler is removed again in OnDisable, so upgrades only refresh this screen while it
        // is active.
        UIPlayerInfo.OnPlayerUpgrade += PlayerDidUpgrade;
    }

    private void OnDisable() {
        UIPlayerInfo.OnPlayerUpgrade -= PlayerDidUpgrade;
    }

    public void ChallengesDidAppear() {
        // While the grid is still loading, LoadInitialLineup will run the same check once it
        // finishes.
        if (IsGridLoading) {
            return;
        }
        RefreshCardLevels();
        Tuple<bool, string> lineupValidityCheck = IsCurrentLineupValid();
        if (lineupValidityCheck.Item1) {
            ConfirmPanel.Play("ButtonSlideIn");
        } else {
            _delegate.ErrorOccurred(lineupValidityCheck.Item2);
        }
    }

    public void Deinit() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Only opens and animates the confirmation popup; the lineup is handed over by ConfirmLineup
    /// or ConfirmLineupButtonClicked.
    /// </summary>
    public void ConfirmationCall() {
        ConfirmPopup.SetActive(true);
        Animation anim = ConfirmPopup.GetComponent<Animation>();

        anim.Play("Open");
    }

    public void ConfirmLineupButtonClicked() {
        if (_delegate == null) {
            return;
        }
        var lineupValidityCheck = IsCurrentLineupValid();
        if (lineupValidityCheck.Item1 == false) {
            _delegate.ErrorOccurred(lineupValidityCheck.Item2);
            return;
        }

        // A fixed lineup only plays the slide-out animation here; ConfirmLineup does the hand-off
        // without checking validity again.
        if (IsLineUpFixed) {
            Animation anim = gameObject.GetComponent<Animation>();
            anim.Play("LineupSlideOut");
        } else {
            gameObject.SetActive(false);
            // The delegate receives each lineup card's PlayerInfo in lineup order, including any
            // level clamping done by IsCurrentLineupValid.
            _delegate.LineupSelectFinished(_challenge, _lineupCards.Select(card => card._playerInfo).ToList());
        }
    }

    public void ConfirmLineup() {
        gameObject.SetActive(false);
        _delegate.LineupSelectFinished(_challenge, _lineupCards.Select(card => card._playerInfo).ToList());
    }

    /// <summary>
    /// Brings cards back in line with the roster after an upgrade: any card whose level differs
    /// from the roster entry is re-initialised with a fresh clone, uncapped.
    /// </summary>
    private void RefreshCardLevels() {
        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }

        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);

        // Cards moved into the lineup by LoadInitialLineup stay in _swapCards, which is why lineup
        // members are skipped here and handled by the second loop.
        foreach (FePlayerCard swapCard in _swapCards) {
            // Safety check - don't want to refresh a player that's already in the lineup
            if (_lineupCards.Any(lineUpCard => lineUpCard._playerInfo._idx == swapCard._playerInfo._idx)) {
                continue;
            }
            PlayerInfo playerInfoCopy = swapCard._playerInfo;
            PlayerInfo rosterPlayer = Game.userInfo.GetRosterPlayerByIdx(playerInfoCopy._idx).Clone();
            if (playerInfoCopy._level != rosterPlayer._level) {
                swapCard.Init(rosterPlayer, this, true);
            }
        }

        foreach (FePlayerCard card in _lineupCards) {
            PlayerInfo playerInfoCopy = card._playerInfo;
            PlayerInfo rosterPlayer = Game.userInfo.GetRosterPlayerByIdx(playerInfoCopy._idx).Clone();
            if (playerInfoCopy._level == rosterPlayer._level) {
                continue;
            }
            card.Init(rosterPlayer, this, true);
        }
    }

    /// <summary>
    /// True when any lineup player's roster level is above the cap for its rarity; a negative cap
    /// is skipped here, as IsCurrentLineupValid treats that as invalid instead.
    /// </summary>
    private bool ShouldWarnUserOfLevelCapping() {
        bool shouldWarn = false;
        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }

        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);
        foreach (FePlayerCard card in _lineupCards) {
            PlayerInfo rosterPlayer = Game.userInfo.GetRosterPlayerByIdx(card._playerInfo._idx);
            int cappedLevel = levelLookup.GetLevelForRarity(rosterPlayer._cardRarity, true);

            if (cappedLevel < 0 || rosterPlayer._level <= cappedLevel) {
                continue;
            }
            shouldWarn = true;
            break;
        }

        return shouldWarn;
    }

    /// <summary>
    /// Rules are checked in order and the first failure returns its localized message, so six cards
    /// with only two forwards reports the forward rule even if a goalie is also missing.
    /// </summary>
    private Tuple<bool, string> IsCurrentLineupValid() {
        if (_lineupCards.Count < 6) {
            return new Tuple<bool, string>(false, LocalizationUtil.GetString("CHALLENGE_LINEUP_AMOUNT_INVALID", "You need 6 players to continue!"));
        }
        if (_lineupCards.Count(card => card._playerInfo.IsForward()) < 3) {
            return new Tuple<bool, string>(false, LocalizationUtil.GetString("CHALLENGE_LINEUP_FORWARDS_INVALID", "You need 3 forwards to continue!"));
        }
        if (_lineupCards.Count(card => card._playerInfo.IsDefense()) < 2) {
            return new Tuple<bool, string>(false, LocalizationUtil.GetString("CHALLENGE_LINEUP_DEFENSEMEN_INVALID", "You need 2 defensemen to continue!"));
        }
        if (!_lineupCards.Any(card => card._playerInfo.IsGoalie())) {
            return new Tuple<bool, string>(false, LocalizationUtil.GetString("CHALLENGE_LINEUP_GOALIE_INVALID", "You need a goalie to continue!"));
        }

        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }

        bool valid = true;
        string firstPlayerNameOverCap = string.Empty;
        // The cap per rarity comes from the challenge difficulty's LevelCap; a negative result
        // means that rarity is not allowed at all.
        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);
        foreach (FePlayerCard card in _lineupCards) {
            PlayerInfo cardPlayerInfoCopy = card._playerInfo.Clone();
            int levelForRarity = levelLookup.GetLevelForRarity(cardPlayerInfoCopy._cardRarity, true);
            // Example: a cap of 10 and a card at level 12 gives a copy at level 10, redrawn with
            // the capped flag; a card exactly at the cap is also redrawn as capped.
            if (levelForRarity >= 0 && cardPlayerInfoCopy._level >= levelForRarity) {
                cardPlayerInfoCopy._level = levelForRarity;
                card.DelegateInit(cardPlayerInfoCopy, this, true, true);
            }
            
            // The loop does not stop here, so the name kept for the message is the last such card
            // in lineup order.
            if (levelForRarity < 0) {
                valid = false;
                firstPlayerNameOverCap = string.Format("{0} {1}", cardPlayerInfoCopy._firstName, cardPlayerInfoCopy._lastName);
            }
        }
        if (!valid) {
            return new Tuple<bool, string>(false, LocalizationUtil.GetStringWithParamsAndDefault(
                "CHALLENGE_LINEUP_LEVEL_INVALID",
                string.Format("{0}'s level or rarity is too high for this challenge. Please swap em' out to continue.", firstPlayerNameOverCap),
                firstPlayerNameOverCap
            ));
        }
        return new Tuple<bool, string>(true, null);
    }

    private void PlayerDidUpgrade() {
        RefreshCardLevels();
        Tuple<bool, string> lineupValidityCheck = IsCurrentLineupValid();
        if (lineupValidityCheck.Item1) {
            ConfirmPanel.Play("ButtonSlideIn");
        } else {
            _delegate.ErrorOccurred(lineupValidityCheck.Item2);
        }
    }

    /// <summary>
    /// Waits 0.15 seconds of real time so a swap started by the same click can set _isSwapHandled
    /// before this decides to leave swap mode.
    /// </summary>
    private IEnumerator DismissSwapMode() {
        if (!_isSwapMode) {
            yield break;
        }
        yield return new WaitForSecondsRealtime(0.15f);
        if (!_isSwapMode || _isSwapHandled) {
            //Not in swap mode or a swap already swapped the swap card
            yield break;
        }
        _isSwapMode = false;
        _isSwapHandled = true;
        _swapCardParent.SetActive(false);
        SetCardsActive(_lineupCards);
    }

    /// <summary>
    /// Places the user's current game lineup into slots once the grid exists, then reports validity
    /// and any level capping.
    /// </summary>
    private IEnumerator LoadInitialLineup() {
        yield return new WaitUntil(() => {
            return IsGridLoading == false;
        });
        if (_initialLineupSuggestionComplete) {
            yield break;
        }
        List<PlayerInfo> currentGameLineup = Game.userInfo.lineup;
        float currentTime = 0f;
        // Cards are taken in grid order, which is the sorted roster order, and each goes to the
        // first free slot that fits its position.
        foreach (var playerCard in _swapCards) {
            bool playerIsInCurrentLineup = currentGameLineup.Any(player => player._idx == playerCard._playerInfo._idx);
            if (!playerIsInCurrentLineup) {
                continue;
            }

            var slot = GetCardSlot(playerCard);
            // Moves the card toward its slot over about 0.1 seconds of frames; currentTime is
            // reset afterwards so each card gets its own move.
            while (currentTime <= 0.1f) {
                currentTime += Time.deltaTime;
                var normValue = currentTime / 0.1f;
                playerCard.transform.position = Vector3.Lerp(playerCard.transform.position, slot.Value.position, normValue);
                yield return null;
            }

            currentTime = 0f;
            playerCard._playerInfo.currentPosType = slot.Key;
            _lineupCards.Add(playerCard);
            playerCard.transform.SetParent(slot.Value, false);
        }

        Tuple<bool, string> isCurrentLineupValid = IsCurrentLineupValid();
        if (isCurrentLineupValid.Item1) {
            ConfirmPanel.Play("ButtonSlideIn");

            // A valid lineup can still carry players above the cap, so the user is warned
            // separately.
            if (ShouldWarnUserOfLevelCapping()) {
                _delegate.ErrorOccurred(LocalizationUtil.GetString(
                    "CHALLENGE_CARD_LEVEL_HAS_BEEN_CAPPED",
                    "Warning - One or more of your cards in your lineup are being level capped due to this challenge's max-level rules"
                ));
            }
        } else {
            _delegate.ErrorOccurred(isCurrentLineupValid.Item2);
        }

        _initialLineupSuggestionComplete = true;
    }

    /// <summary>
    /// Hides the swap preview, clears any swap masks on lineup cards, and keeps the grid invisible
    /// and non-interactive until LoadRoster fades it back in.
    /// </summary>
    private void UpdateCards() {
        _swapCardParent.SetActive(false);
        SetCardsActive(_lineupCards);

        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().alpha = 0.0f;
        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().interactable = false;

        var enumerator = LoadRoster();
        StartCoroutine(enumerator);
    }

    /// <summary>
    /// Destroys every card object under the grid and empties _swapCards, leaving the lineup list
    /// untouched.
    /// </summary>
    private void ClearSwapCards() {
        FePlayerCard[] cards = _swapCardsParent.gameObject.GetComponentsInChildren<FePlayerCard>();
        foreach (FePlayerCard card in cards) {
            Destroy(card.gameObject);
        }
        _swapCards.Clear();
    }

    private IEnumerator LoadRoster() {

        // Set before the first yield, so it is already true when StartCoroutine returns.
        IsGridLoading = true;
        if (_cardSort == null) {
            _cardSort = gameObject.GetComponentInChildren<CardSort>();
        }
        _cardSort.SetLabelText(LocalizationUtil.GetString("CARD_GRID_LOADING", "LOADING CARDS..."));

        if (_cardFilter == null) {
            _cardFilter = gameObject.GetComponentInChildren<CardFilter>();
        }
        // A copy of the roster is sorted so the sort does not reorder the user's roster itself.
        List<PlayerInfo> sortedRoster = _cardSort.SortList(new List<PlayerInfo>(Game.userInfo.roster));
        WaitForSeconds waitSmall = new WaitForSeconds(0.01f);

        foreach (PlayerInfo info in sortedRoster) {
            PlayerInfo infoCopy = info.Clone();

            // Players already in the lineup or already in the grid are skipped, so running this
            // again on re-enable adds only missing cards.
            if (_lineupCards.Select(card => card._playerInfo).Any(playerInfo => playerInfo._idx == infoCopy._idx)) {
                continue;
            }
            if (_swapCards.Select(card => card._playerInfo).Any(playerInfo => playerInfo._idx == infoCopy._idx)) {
                continue;
            }

            GameObject cardObj = Instantiate(_playerCardPrefab, _swapCardsParent);
            cardObj.name = string.Format("Player ID {0}", infoCopy._idx);

            FePlayerCard newCard = cardObj.GetComponent<FePlayerCard>();
            newCard.DelegateInit(infoCopy, this, true, false);
            newCard._isSwapCard = true;
            _swapCards.Add(newCard);

            // One card per 0.01 seconds spreads instantiation over many frames instead of one long
            // frame.
            yield return waitSmall;
        }

        IsGridLoading = false;
        _cardSort.SetLabelText(null);

        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().alpha = 1.0f;
        _swapCardsParent.gameObject.GetComponent<CanvasGroup>().interactable = true;
    }

    private void SetSwapPlayerInfo(FePlayerCard playerCard) {
        _swapPlayerCard = playerCard;
        _swapCardParent.SetActive(true);
        // The preview gets a clone, so changes to it do not touch the grid card's PlayerInfo.
        _swapCard.Init(playerCard._playerInfo.Clone(), false, false);

        ShowOnlyLineupCardsThatCanSwap(_swapCard._playerInfo._posType);
    }

    /// <summary>
    /// playerToRemove is a lineup card; it returns to the grid at its uncapped roster level, and
    /// the waiting _swapPlayerCard takes its slot.
    /// </summary>
    private void SwapCardToLineup(FePlayerCard playerToRemove) {
        SetCardsActive(_lineupCards);

        _isSwapHandled = true;
        _isSwapMode = false;

        PlayerInfo myCopy = Game.userInfo.GetRosterPlayerByIdx(playerToRemove._playerInfo._idx).Clone();
        playerToRemove.Init(myCopy, this, true);
        // The slot parent must be read before reparenting; afterwards the lookup would start from
        // the grid instead of the slot.
        GridLayoutGroup toRemoveParent = playerToRemove.gameObject.GetComponentInParent<GridLayoutGroup>();
        playerToRemove.transform.SetParent(_swapCardsParent, false);

        // Found by player idx rather than by reference, matching how the rest of this class
        // identifies players.
        int removedPlayerIdx = _lineupCards.FindIndex(card => { return card._playerInfo._idx == playerToRemove._playerInfo._idx; });
        _lineupCards.RemoveAt(removedPlayerIdx);

        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }
        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);
        int levelForRarity = levelLookup.GetLevelForRarity(_swapPlayerCard._playerInfo._cardRarity, true);
        PlayerInfo rosterPlayer = Game.userInfo.GetRosterPlayerByIdx(_swapPlayerCard._playerInfo._idx).Clone();
        bool cardIsCapped = false;

        // Example: a rarity cap of 4 and a roster level of 7 sets the incoming card to level 4,
        // and the message shows 5 because it adds one.
        if (levelForRarity < rosterPlayer._level) {
            _delegate.ErrorOccurred(LocalizationUtil.GetStringWithParamsAndDefault(
                "CHALLENGE_CARD_LEVEL_HAS_BEEN_CAPPED_SPECIFIC",
                string.Format("{0} {1}'s level has been capped to {2} due to this challenge's max level rules.", rosterPlayer._firstName, rosterPlayer._lastName, levelForRarity + 1),
                rosterPlayer._firstName, rosterPlayer._lastName, levelForRarity + 1
            ));
            rosterPlayer._level = levelForRarity;
            cardIsCapped = true;
        }

        _swapPlayerCard.DelegateInit(rosterPlayer, this, true, cardIsCapped);
        _swapPlayerCard.transform.SetParent(toRemoveParent.transform, false);
        _lineupCards.Add(_swapPlayerCard);
        _swapPlayerCard = null;
        _swapCardParent.SetActive(false);
        // Re-sorts the grid so the returned card falls into its sorted place.
        _cardSort.SortGrid();
        Tuple<bool, string> lineupValidityCheck = IsCurrentLineupValid();
        if (lineupValidityCheck.Item1) {
            ConfirmPanel.Play("ButtonSlideIn");
        }
    }

    /// <summary>
    /// Cards that fit the incoming position animate as targets; others are masked and made
    /// non-clickable until SetCardsActive restores them.
    /// </summary>
    private void ShowOnlyLineupCardsThatCanSwap(PlayerInfo.ePosType pos) {
        foreach (FePlayerCard card in _lineupCards) {
            if (card._playerInfo.FitsPosition(pos)) {
                card.PlayAnimation();
            } else {
                SetCardInactive(card);
            }
        }

        _isSwapMode = true;
        _isSwapHandled = false;
    }

    private static void SetCardInactive(FePlayerCard card) {
        card._disabledMask.gameObject.SetActive(true);
        card.gameObject.GetComponent<Button>().interactable = false;
        card.StopAnimation();
    }

    private void SetCardActive(FePlayerCard card) {
        card.StopAnimation();
        card._disabledMask.gameObject.SetActive(false);
        card.gameObject.GetComponent<Button>().interactable = true;
    }

    private static void SetCardsActive(IEnumerable<FePlayerCard> cards) {
        foreach (FePlayerCard card in cards) {
            card.StopAnimation();
            card._disabledMask.gameObject.SetActive(false);
            card.gameObject.GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// With no game mode, no difficulty, or a cap of zero or less, every card is usable; otherwise
    /// only a positive level for the card's rarity counts as usable.
    /// </summary>
    private bool IsCardUsable(FePlayerCard fePlayerCard) {
        if (_challenge.GameMode == null || _challenge.GameMode.ChallengeDifficulty == null || _challenge.GameMode.ChallengeDifficulty.LevelCap <= 0) {
            return true;
        }
        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }

        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);
        int levelForRarity = levelLookup.GetLevelForRarity(fePlayerCard._playerInfo._cardRarity, false);
        return levelForRarity > 0;
    }

    /// <summary>
    /// Outside swap mode a usable card opens its contextual menu with the current lineup; in swap
    /// mode only a lineup card completes the swap, and other clicks are left to the delayed
    /// dismissal.
    /// </summary>
    public void DidSelectPlayer(FePlayerCard fePlayerCard) {
        Debug.Log(string.Format("DID SELECT PLAYER {0}", fePlayerCard._playerInfo._firstName));
        if (!_isSwapMode) {
            if (IsCardUsable(fePlayerCard) == false) {
                _delegate.ErrorOccurred(LocalizationUtil.GetString("CHALLENGE_CARD_NOT_ELIGIBLE", "This card is not available for this challenge."));
                return;
            }
            fePlayerCard.ShowContextualMenu(true, _lineupCards.Select(card => card._playerInfo));
        } else if (_lineupCards.Contains(fePlayerCard)) {
            SwapCardToLineup(fePlayerCard);
        }
    }

    /// <summary>
    /// True when the card's position group is already at its required size, three forwards, two
    /// defensemen or one goalie, so adding it needs a swap; a fourth forward with three present
    /// enters swap mode.
    /// </summary>
    private bool ShouldSwap(FePlayerCard fePlayerCard) {
        if (fePlayerCard._playerInfo.IsForward()) {
            return _lineupCards.Select(card => card._playerInfo).Count(playerInfo => playerInfo.IsForward()) == 3;
        }
        if (fePlayerCard._playerInfo.IsDefense()) {
            return _lineupCards.Select(card => card._playerInfo).Count(playerInfo => playerInfo.IsDefense()) == 2;
        }
        if (fePlayerCard._playerInfo.IsGoalie()) {
            return _lineupCards.Select(card => card._playerInfo).Count(playerInfo => playerInfo.IsGoalie()) == 1;
        }
        return false;
    }

    /// <summary>
    /// Returns the first empty slot whose position the card fits; if none is found the pair stays
    /// at its default, with a null transform, and an error is logged.
    /// </summary>
    private KeyValuePair<PlayerInfo.ePosType, Transform> GetCardSlot(FePlayerCard fePlayerCard) {
        KeyValuePair<PlayerInfo.ePosType, Transform> kvp = new KeyValuePair<PlayerInfo.ePosType, Transform>();
        for (int i = 0; i < _cardSlots.Count; i++) {
            Transform cardSlotTransform = _cardSlots[i];
            PlayerInfo.ePosType posType = (PlayerInfo.ePosType)i;
            // A slot counts as taken whenever any FePlayerCard sits under it.
            if (cardSlotTransform.gameObject.GetComponentsInChildren<FePlayerCard>().Length > 0 || !fePlayerCard._playerInfo.FitsPosition(posType)) {
                continue;
            }

            kvp = new KeyValuePair<PlayerInfo.ePosType, Transform>(posType, cardSlotTransform);
            break;
        }
        if (kvp.Equals(default(KeyValuePair<PlayerInfo.ePosType, Transform>))) {
            Debug.LogError("No Slot found for playercard!!!");
        }
        return kvp;
    }

    /// <summary>
    /// Adds a card chosen from the grid: unusable cards are refused, full position groups go to
    /// swap mode, and otherwise the card is capped if needed and placed into a free slot.
    /// </summary>
    public void DidSelectUse(FePlayerCard fePlayerCard) {
        if (IsCardUsable(fePlayerCard) == false) {
            _delegate.ErrorOccurred(LocalizationUtil.GetString("CHALLENGE_CARD_NOT_ELIGIBLE", "This card is not available for this challenge."));
            return;
        }
        if (ShouldSwap(fePlayerCard)) {
            SetSwapPlayerInfo(fePlayerCard);
            return;
        }

        if (_levelLookup == null) {
            _levelLookup = new LevelLookup();
        }

        PlayerInfo rosterPlayer = Game.userInfo.GetRosterPlayerByIdx(fePlayerCard._playerInfo._idx).Clone();
        LevelLookup.Level levelLookup = _levelLookup.GetLevelLookUp(_challenge.GameMode.ChallengeDifficulty.LevelCap);
        int levelForRarity = levelLookup.GetLevelForRarity(rosterPlayer._cardRarity, true);
        bool cardIsCapped = false;

        // Same capping as in SwapCardToLineup: the roster clone is lowered to the rarity cap and
        // the card is drawn with the capped flag.
        if (levelForRarity < rosterPlayer._level) {
            _delegate.ErrorOccurred(LocalizationUtil.GetStringWithParamsAndDefault(
                "CHALLENGE_CARD_LEVEL_HAS_BEEN_CAPPED_SPECIFIC",
                string.Format("{0} {1}'s level has been capped to {2} due to this challenge's max level rules.", rosterPlayer._firstName, rosterPlayer._lastName, levelForRarity + 1),
                rosterPlayer._firstName, rosterPlayer._lastName, levelForRarity + 1
            ));
            rosterPlayer._level = levelForRarity;
            cardIsCapped = true;
        }

        fePlayerCard.DelegateInit(rosterPlayer, this, true, cardIsCapped);
        KeyValuePair<PlayerInfo.ePosType, Transform> slot = GetCardSlot(fePlayerCard);
        
        // The slot's position is stored on the card so it records which slot it occupies.
        fePlayerCard._playerInfo.currentPosType = slot.Key;
        _lineupCards.Add(fePlayerCard);
        fePlayerCard.transform.SetParent(slot.Value, false);
        Tuple<bool, string> lineupValidityCheck = IsCurrentLineupValid();
        if (lineupValidityCheck.Item1) {
            ConfirmPanel.Play("ButtonSlideIn");
        }
    }

    /// <summary>
    /// LineupSelectFinished receives the challenge and the chosen players once the lineup is
    /// confirmed.
    /// </summary>
    public interface IChallengeSelectLineup : ChallengesScreen.IChallenge {
        void LineupSelectFinished(Challenge challenge, List<PlayerInfo> lineup);
    }
}
