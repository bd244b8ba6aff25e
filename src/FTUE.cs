/*
 * Shows one hint at a time during non-tutorial games: a panel describing a gem when the board
 * reports a new gem, or a highlighter over a UI object when the hockey game raises a trigger.
 * OnEnable loads the seen-hint history from Game.userInfo and converts older per-type lists into
 * descriptors. A coroutine then subscribes both handlers once the board exists. Each trigger is
 * checked against the shared _isShowingGem and _isShowingFtueEvent flags, a 10-second
 * HasCrossedTimeThreshold check, and per-game and lifetime limits from EventPriorities. An
 * accepted hint is then recorded as seen. Gem panels set Time.timeScale to 0 until
 * DidTapOnOkftuePanel sets it back to 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FTUE : MonoBehaviour
{
    #region Inspector Members
    public FTUEPanel     FtuePanel;
    public UIHighlighter UiHighlighter;
    /// <summary>
    /// Only gem types listed here get a panel; ShouldShowGem checks this array with Contains.
    /// </summary>
    public eGemType[] EGemTypesToShow;
    /// <summary>
    /// Compared against BonusGemInfo.bonusType for bonus gem events, not against the descriptor's
    /// own BonusType field.
    /// </summary>
    public eGemBonusType[] EGemBonusTypeToShow;
    #endregion

    #region Non Inspector Members
    /// <summary>
    /// Set by ShowGem and cleared only by DidTapOnOkftuePanel; while true, both gem and hockey
    /// triggers are refused.
    /// </summary>
    private bool _isShowingGem;
    /// <summary>
    /// Set when a hockey event is accepted and cleared on every path that finishes or skips it, so
    /// no second hint starts meanwhile.
    /// </summary>
    private bool _isShowingFtueEvent;
    public  List<eGemType> GemTypesSeen = new List<eGemType>();
    public  List<eGemBonusType> EGemBonusTypesSeen = new List<eGemBonusType>();
    /// <summary>
    /// History used by every limit check; replaced in GetFtueEventsSeen with what Game.userInfo
    /// holds.
    /// </summary>
    public  List<FtueEventDescriptor> FtueEventsSeen = new List<FtueEventDescriptor>();
    [Header("For each FtueEventPriority select ONLY ONE check box,", order = 1)]
    [Space(-10.0f, order = 2)]
    [Header("and then select the corresponding event type in the applicable dropdown!!", order = 3)]
    [Space(10.0f, order = 4)]
    [Space(25.0f, order = 0)]
    public List<FtueEventPriority> EventPriorities = new List<FtueEventPriority>();
    private int _numberOfGemEventsShown;
    #endregion

    #region Constants
    /// <summary>
    /// None marks a descriptor that is not a hockey event; ShouldShowGem rejects any descriptor
    /// whose value is not None.
    /// </summary>
    public enum FtueEvent
    {
        None = 0,
        CpuCoolDown = 1,
        PlayerCardPowerUpReady = 2,
        LowEnergy = 3,
        ActionMeterFullDefense = 4,
        ActionMeterFullOffense = 5
    }
    #endregion
    #region Data Structures
    [Serializable]
    public class FtueEventDescriptor
    {
        public bool IsHockeyEvent;
        public bool IsGemEvent;
        public bool IsBonusGemEvent;
        public FtueEvent    HockeyEvent;
        public eGemType GemType;
        public eGemBonusType BonusType;
        public BonusGemInfo BonusGemInfo;
        public GameObject   GameObjectToHightlight;
        /// <summary>
        /// Polled by ProcessFtueEvent; set on every exit path so that coroutine ends.
        /// </summary>
        public bool         IsFinished;
        /// <summary>
        /// Ties a seen entry to a game for per-game limits; entries converted from the old lists
        /// use 0.
        /// </summary>
        public int          GameId;
    }

    [Serializable]
    public class FtueEventPriority
    {
        public bool IsHockeyEvent;
        public bool IsGemEvent;
        public bool IsBonusGemEvent;
        public FtueEvent HockeyEvent;
        public eGemType GemType;
        public eGemBonusType BonusType;
        public BonusGemInfo BonusGemInfo;
        /// <summary>
        /// Example: per game 1 and lifetime 3 means a hint shows while fewer than 3 are recorded
        /// overall and none has been recorded for the current game id.
        /// </summary>
        public int  MaxNumberOfTimesToShowPerGame;
        public int  MaxNumberOfTimesToShowLifeTime;
        /// <summary>
        /// The three kind flags must match first; bonus events then compare by BonusGemInfo.Equals,
        /// and all others by GemType and BonusType, so HockeyEvent takes no part here.
        /// </summary>
        public bool EqualsEvent(FtueEventDescriptor e)
        {
            if (e == null)
                return false;

            var equals = (e.IsHockeyEvent == this.IsHockeyEvent) && (e.IsBonusGemEvent == this.IsBonusGemEvent) && (e.IsGemEvent == this.IsGemEvent);
            if (!equals) return false;

            if (e.IsBonusGemEvent)
            {
                equals = e.BonusGemInfo.Equals((this.BonusGemInfo));
            }
            else
            {
                equals = ( e.GemType == this.GemType ) && ( e.BonusType == this.BonusType );
            }

            return equals;
        }
    }
    #endregion

    #region Methods
    private void OnEnable()
    {
        // With no game info, or in a tutorial game, the object deactivates itself and no handler
        // is subscribed.
        if(Game.currentGameInfo == null || Game.currentGameInfo._isTutorialGame)
        {
            gameObject.SetActive(false);
            return;
        }

        // Subscription waits inside the coroutine until Match3Board.board exists, while the
        // history below loads at once.
        StartCoroutine(SetupBoard());
        GetFtueEventsSeen();
    }

    /// <summary>
    /// Each entry in the older gem and bonus lists becomes a finished descriptor with GameId 0 and
    /// is added to userInfo and to the local history. Both old lists are then emptied, so a later
    /// enable finds nothing to convert.
    /// </summary>
    private void GetFtueEventsSeen()
    {
        this.GemTypesSeen = Game.userInfo.gemTypesSeen;
        this.EGemBonusTypesSeen = Game.userInfo.gemBonusTypesSeen;
        this.FtueEventsSeen = Game.userInfo.ftueEventsSeen;

        if (GemTypesSeen != null && GemTypesSeen.Count > 0)
        {
            foreach (var gem in GemTypesSeen)
            {
                var gemSeen = new FtueEventDescriptor()
                {
                    GameId = 0, IsFinished = true, GemType = gem, IsGemEvent = true
                };

                Game.userInfo.AddFtueEventSeen(gemSeen);
                FtueEventsSeen.Add(gemSeen);
            }

            // Cleared after the foreach, not inside it, because changing a List during enumeration
            // throws InvalidOperationException.
            GemTypesSeen.Clear();
            Game.userInfo.RemoveAllGemsSeen();
        }

        if (EGemBonusTypesSeen != null && EGemBonusTypesSeen.Count > 0)
        {
            foreach (var bonusGem in EGemBonusTypesSeen)
            {
                var bonGemSeen = new FtueEventDescriptor()
                {
                    GameId = 0, IsFinished = true, IsBonusGemEvent = true, BonusGemInfo = new BonusGemInfo(Vector2.zero, eGemType.Ref, bonusGem)
                };

                Game.userInfo.AddFtueEventSeen(bonGemSeen);
                FtueEventsSeen.Add(bonGemSeen);
            }


            EGemBonusTypesSeen.Clear();
            Game.userInfo.RemoveAllBonusGemsSeen();
        }
    }

    private System.Collections.IEnumerator SetupBoard()
    {
        // Hockey.game is dereferenced right after this wait and is not checked for null.
        yield return new WaitUntil(()=> Match3Board.board != null);
        Match3Board.board.DidAddNewGemToBoardListeners += DidAddNewGemToBoard;
        Hockey.game.FtueEventTriggerListeners += FtueEventDidTrigger;
    }

    private System.Collections.IEnumerator WaitForBoard(Action action)
    {
        // Polls once per frame until the flyaways, board and metagame all report idle, so the
        // panel never covers moves that are still running.
        while (Match3Board.flyaways.isBusy || Match3Board.board.isBusy || Match3Board.metagame.IsBusy())
        {
            Debug.LogWarning("BOARD IS BUSY BUT WE NEED TO EXAPLAIN A GEM !! EEHEHEH");
            yield return null;
        }
        // A real-time wait still elapses if timeScale is already 0; the pause is set only
        // afterwards, just before the panel is filled by action.
        yield return new WaitForSecondsRealtime(0.5f);
        Time.timeScale = 0.0f;
        action();
    }

    private void OnDisable()
    {
        // Returns early when the board is null, and in that case the hockey handler is not removed
        // either.
        if (Match3Board.board == null)
            return;

        Match3Board.board.DidAddNewGemToBoardListeners -= DidAddNewGemToBoard;

        if (Hockey.game == null)
            return;

        Hockey.game.FtueEventTriggerListeners -= FtueEventDidTrigger;
    }

    /// <summary>
    /// With no target, or while the shooting, goalie or passing mini-game is active, the event is
    /// marked finished without being recorded. Otherwise it is recorded, the highlighter is shown
    /// with an OK button, and a handler is registered that unsubscribes itself when tapped.
    /// </summary>
    private void HighlightFtueEvent(FtueEventDescriptor ftueEvent, string tutorialText)
    {
        if (ftueEvent.GameObjectToHightlight == null)
        {
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;
            return;
        }

        if (Hockey.game._shootingGame.isActiveAndEnabled)
        {
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;
            return;
        }

        if (Hockey.game._goalieGame.isActiveAndEnabled)
        {
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;
            return;
        }

        if (Hockey.game._passingGame.isActiveAndEnabled)
        {
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;
            return;
        }

        // Recorded before the player responds, so the limits count this showing even if it is
        // never dismissed.
        Game.userInfo.AddFtueEventSeen(ftueEvent);

        UiHighlighter.gameObject.SetActive(true);
        UiHighlighter.SetNextButtonText(LocalizationUtil.GetString("OK"));
        UiHighlighter.Show(ftueEvent.GameObjectToHightlight, 10, tutorialText, true, false, false);
        // Declared as null first so the lambda can refer to itself and unsubscribe.
        UIHighlighter.OnNextButtonTapped GenericNextButtonHandler = null;
        GenericNextButtonHandler = () =>
        {
            UiHighlighter.OnNextButtonTappedListeners -= GenericNextButtonHandler;
            UiHighlighter.gameObject.SetActive(false);
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;


            // For the defense action-meter hint, confirming also starts the passing game with the
            // puck cooldown card, then resets that card's cooldowns and meter effect.
            if(ftueEvent.IsHockeyEvent && ftueEvent.HockeyEvent == FtueEvent.ActionMeterFullDefense)
            {
                SoundManager.PlaySFX(SFX.PUCKMETER_USED);
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PUCK_METER_USED_AT_DEFENDING_ZONE, 1);
                Hockey.game.PlayPassingGame(Hockey.game._puckCooldownCard);
                Hockey.game._puckCooldownCard.ResetCoolDown();
                Hockey.game._puckCooldownCard.ResetPowerupCoolDown();
                Hockey.game._puckCooldownCard.GetComponent<PuckMeterVFX>().Activate(false);
                UiHighlighter.ViewPort.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
            }
        };
        UiHighlighter.OnNextButtonTappedListeners += GenericNextButtonHandler;

        // For this event the OK button is hidden and the viewport is made tappable, so tapping the
        // viewport is the way out. Its handler removes both handlers, which keeps the OK branch
        // from running as well, and shows the button again.
        if(ftueEvent.IsHockeyEvent && ftueEvent.HockeyEvent == FtueEvent.ActionMeterFullDefense)
        {
            UiHighlighter.NextButton.gameObject.SetActive(false);
            UIHighlighter.OnViewPortTapped StartPassingGameHandler = null;
            UiHighlighter.ViewPort.GetComponent<UnityEngine.UI.Image>().raycastTarget = true;
            StartPassingGameHandler = () =>
            {
                UiHighlighter.OnViewPortTappedListeners -= StartPassingGameHandler;
                UiHighlighter.OnNextButtonTappedListeners -= GenericNextButtonHandler;
                UiHighlighter.gameObject.SetActive(false);
                _isShowingFtueEvent = false;
                ftueEvent.IsFinished = true;
                Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.PUCK_METER_USED_AT_DEFENDING_ZONE, 1);
                Hockey.game.PlayPassingGame(Hockey.game._puckCooldownCard);
                Hockey.game._puckCooldownCard.ResetCoolDown();
                Hockey.game._puckCooldownCard.ResetPowerupCoolDown();
                Hockey.game._puckCooldownCard.GetComponent<PuckMeterVFX>().Activate(false);
                UiHighlighter.ViewPort.GetComponent<UnityEngine.UI.Image>().raycastTarget = false;
                UiHighlighter.NextButton.gameObject.SetActive(true);
            };
            UiHighlighter.OnViewPortTappedListeners += StartPassingGameHandler;
        }

    }

    /// <summary>
    /// After a 0.5 s real-time delay, each known hockey event is mapped to its localized text and
    /// highlighted, but only before the tutorial league is complete. Otherwise, or for an unknown
    /// value, the event is finished at once.
    /// </summary>
    private System.Collections.IEnumerator ProcessFtueEvent(FtueEventDescriptor ftueEvent)
    {
        yield return new WaitForSecondsRealtime(0.5f);
        //show the hightlighter
        if (!Game.userInfo.DidCompleteTutorialLeague())
        {
            switch (ftueEvent.HockeyEvent)
            {
                    case FtueEvent.CpuCoolDown:
                        HighlightFtueEvent(ftueEvent, LocalizationUtil.GetString("FTUE_EVENT_CPU_COOLDOWN"));
                        break;
                    case FtueEvent.PlayerCardPowerUpReady:
                        HighlightFtueEvent(ftueEvent, LocalizationUtil.GetString("FTUE_EVENT_PLAYER_CARD_POWERUP_READY"));
                        break;
                    case FtueEvent.LowEnergy:
                        HighlightFtueEvent(ftueEvent, LocalizationUtil.GetString("FTUE_EVENT_LOW_ENERGY"));
                        break;
                    case FtueEvent.ActionMeterFullDefense:
                        HighlightFtueEvent(ftueEvent, LocalizationUtil.GetString("FTUE_EVENT_ACTION_METER_FULL_DEFENSE"));
                        break;
                    case FtueEvent.ActionMeterFullOffense:
                        HighlightFtueEvent(ftueEvent, LocalizationUtil.GetString("FTUE_EVENT_ACTION_METER_FULL_OFFENSE"));
                        break;
                default:
                    Debug.LogError("Unknown FTUE event being processed");
                    _isShowingFtueEvent = false;
                    ftueEvent.IsFinished = true;
                    break;
            }
        }
        else
        {
            _isShowingFtueEvent = false;
            ftueEvent.IsFinished = true;
        }

        // Keeps the coroutine alive until whichever path handles the event sets IsFinished.
        yield return new WaitUntil(() => ftueEvent.IsFinished);
    }

    /// <summary>
    /// Returns true only when it starts showing the event. The checks run in order: tutorial game,
    /// a hint already showing, not a hockey event or None, the time threshold, and then the
    /// seen-history limits.
    /// </summary>
    private bool FtueEventDidTrigger(FtueEventDescriptor ftueEvent)
    {
        if (Game.currentGameInfo._isTutorialGame)
        {
            return false;
        }

        if (_isShowingGem || _isShowingFtueEvent)
        {
            return false;
        }

        if (!ftueEvent.IsHockeyEvent)
        {
            return false;
        }

        if (ftueEvent.HockeyEvent == FtueEvent.None)
        {
            return false;
        }

        // Once HasCrossedTimeThreshold reports true for 10 seconds, hockey hints are no longer
        // offered.
        if (Hockey.game.scoreInfo.HasCrossedTimeThreshold( new TimeSpan(0,0,10) ) == true)
        {
            return false;
        }

        var shouldShowFtueEvent = true;

        if (FtueEventsSeen != null && FtueEventsSeen.Count > 0)
        {
            if (EventPriorities != null && EventPriorities.Count > 0)
            {
                // Any compares HockeyEvent only; if every entry with this HockeyEvent has
                // IsHockeyEvent false, the loop below matches none and the event shows with no
                // limit.
                if (EventPriorities.Any(e => e.HockeyEvent == ftueEvent.HockeyEvent))
                {
                    foreach (var e in EventPriorities)
                    {
                        if (e.IsHockeyEvent && e.HockeyEvent == ftueEvent.HockeyEvent)
                        {
                            // Counting by HockeyEvent alone means gem descriptors, whose
                            // HockeyEvent is None, never count toward a hockey limit.
                            var events = FtueEventsSeen.FindAll(e1 => e1.HockeyEvent == ftueEvent.HockeyEvent);

                            // Example: lifetime 2 and per game 1, with one earlier entry from
                            // another game: 1 < 2 passes, then 0 entries for this game is below 1,
                            // so the event shows.
                            if (events.Count < e.MaxNumberOfTimesToShowLifeTime)
                            {
                                var gameId = Game.currentGameInfo._id;
                                var list = events.FindAll(e1 => e1.GameId == gameId);
                                if (list.Count >= e.MaxNumberOfTimesToShowPerGame)
                                {
                                    shouldShowFtueEvent = false;
                                }
                            }
                            else
                            {
                                shouldShowFtueEvent = false;
                            }

                            break;
                        }
                    }

                }
                else if(FtueEventsSeen != null)
                {
                    // Without a matching priority entry, the event shows only if it has never been
                    // recorded.
                    shouldShowFtueEvent = FtueEventsSeen.All(e => e.HockeyEvent != ftueEvent.HockeyEvent);
                }
            }
            else if(FtueEventsSeen != null)
            {
                shouldShowFtueEvent = FtueEventsSeen.All(e => e.HockeyEvent != ftueEvent.HockeyEvent);
            }
        }
        else if(FtueEventsSeen != null)
        {
            // Here the history is empty or null, so the event shows.
            shouldShowFtueEvent = FtueEventsSeen.All(e => e.HockeyEvent != ftueEvent.HockeyEvent);
        }

        if (!shouldShowFtueEvent)
        {
            return false;
        }

        // Set before the coroutine starts so any trigger arriving in the meantime is refused.
        _isShowingFtueEvent = true;
        var processingEvent = ProcessFtueEvent(ftueEvent);
        StartCoroutine(processingEvent);
        return true;
    }

    private void DidAddNewGemToBoard(FtueEventDescriptor  eventDescriptor)
    {
        if (Game.currentGameInfo._isTutorialGame)
        {
            return;
        }

        if (_isShowingGem || _isShowingFtueEvent)
        {
            return;
        }

        if (!ShouldShowGem(eventDescriptor))
        {
            return;
        }

        ShowGem(eventDescriptor);
    }

    /// <summary>
    /// Refuses hockey descriptors and any type missing from the inspector arrays, then applies time
    /// and history limits. The first priority entry matching by EqualsEvent sets the limits; with
    /// no matching entry, the gem shows only if no seen entry matches it.
    /// </summary>
    private bool ShouldShowGem(FtueEventDescriptor eventDescriptor  )
    {
        if (Game.currentGameInfo._isTutorialGame)
        {
            return false;
        }

        if (_isShowingGem || _isShowingFtueEvent)
        {
            return false;
        }

        if (eventDescriptor.IsHockeyEvent || eventDescriptor.HockeyEvent != FtueEvent.None)
        {
            return false;
        }

        if (eventDescriptor.IsBonusGemEvent && !EGemBonusTypeToShow.Contains(eventDescriptor.BonusGemInfo.bonusType))
        {
            return false;
        }

        if (eventDescriptor.IsGemEvent && !EGemTypesToShow.Contains(eventDescriptor.GemType))
        {
            return false;
        }

        if (Hockey.game.scoreInfo.HasCrossedTimeThreshold(new TimeSpan(0, 0, 10)) == true)
        {
            return false;
        }

        var shouldShowGem = true;

        if (FtueEventsSeen != null && FtueEventsSeen.Count > 0)
        {
            if (EventPriorities != null && EventPriorities.Count > 0)
            {
                var gotIt = false;
                foreach (var e in EventPriorities)
                {
                    if (e.EqualsEvent(eventDescriptor))
                    {
                        var events = new List<FtueEventDescriptor>();
                        if (e.IsBonusGemEvent)
                        {
                            // Bonus history matches by BonusGemInfo.Equals; plain gem history
                            // matches by GemType and BonusType.
                            events = FtueEventsSeen.FindAll(e1 => e1.IsBonusGemEvent == eventDescriptor.IsBonusGemEvent && (e1.BonusGemInfo.Equals(eventDescriptor.BonusGemInfo)));
                        }
                        else if(e.IsGemEvent)
                        {
                            events = FtueEventsSeen.FindAll(e1 => e1.IsGemEvent == eventDescriptor.IsGemEvent && e1.GemType == eventDescriptor.GemType && e1.BonusType == eventDescriptor.BonusType);
                        }

                        // If the matched entry is neither a gem nor a bonus entry, events stays
                        // empty and 0 is compared with the limits. Example: lifetime 1 with one
                        // recorded gives 1 < 1 false, so the gem is hidden.
                        if (events.Count < e.MaxNumberOfTimesToShowLifeTime)
                        {
                            var gameId = Game.currentGameInfo._id;
                            var list = events.FindAll(e1 => e1.GameId == gameId);
                            if (list.Count >= e.MaxNumberOfTimesToShowPerGame)
                            {
                                shouldShowGem = false;
                            }
                        }
                        else
                        {
                            shouldShowGem = false;
                        }
                        gotIt = true;
                        break;
                    }
                }

                // No priority entry matched, so the gem shows only if it has never been recorded.
                if (!gotIt && FtueEventsSeen != null)
                {
                    shouldShowGem = !FtueEventsSeen.Any(e =>
                    {
                        if (e.IsBonusGemEvent)
                        {
                            return e.IsBonusGemEvent == eventDescriptor.IsBonusGemEvent && (e.BonusGemInfo.Equals(eventDescriptor.BonusGemInfo));
                        }

                        return e.IsGemEvent == eventDescriptor.IsGemEvent && e.GemType == eventDescriptor.GemType && e.BonusType == eventDescriptor.BonusType;
                    });
                }
                
            }
            else if(FtueEventsSeen != null) 
            {
                shouldShowGem = !FtueEventsSeen.Any(e =>
                {
                    if (e.IsBonusGemEvent)
                    {
                        return e.IsBonusGemEvent == eventDescriptor.IsBonusGemEvent && (e.BonusGemInfo.Equals(eventDescriptor.BonusGemInfo));
                    }

                    return e.IsGemEvent == eventDescriptor.IsGemEvent && e.GemType == eventDescriptor.GemType && e.BonusType == eventDescriptor.BonusType;
                });
            }
        }
        else if(FtueEventsSeen != null)
        {
            shouldShowGem = !FtueEventsSeen.Any(e =>
            {
                if (e.IsBonusGemEvent)
                {
                    return e.IsBonusGemEvent == eventDescriptor.IsBonusGemEvent && (e.BonusGemInfo.Equals(eventDescriptor.BonusGemInfo));
                }

                return e.IsGemEvent == eventDescriptor.IsGemEvent && e.GemType == eventDescriptor.GemType && e.BonusType == eventDescriptor.BonusType;
            });
        }

        return shouldShowGem;
    }

    /// <summary>
    /// Builds a closure that fills the panel, marks the event finished and seen, and starts
    /// WaitForBoard. The closure runs only after at least the 0.5 s wait, so _isShowingGem is
    /// already true before the panel appears.
    /// </summary>
    private void ShowGem(FtueEventDescriptor gemEvent)
    {
       System.Collections.IEnumerator waitForBoard;
        if (gemEvent.IsBonusGemEvent)
        {
            waitForBoard = WaitForBoard(() =>
            {
                // Keys use the enum's numeric value; a bonusType of 3 gives
                // "BONUS_GEM_TYPE_3_TITLE" and "BONUS_GEM_TYPE_3".
                FtuePanel.TitleText.text = LocalizationUtil.GetString($"BONUS_GEM_TYPE_{(int) gemEvent.BonusGemInfo.bonusType}_TITLE");
                FtuePanel.DescriptionText.text = LocalizationUtil.GetString($"BONUS_GEM_TYPE_{(int) gemEvent.BonusGemInfo.bonusType}");
                string overlayName = Match3Gem.GetOverlayName(gemEvent.BonusGemInfo.gemType, gemEvent.BonusGemInfo.bonusType);
                // Uses the overlay sprite name when one exists, otherwise the base sprite name for
                // the gem and bonus type.
                Sprite gemSprite = SpriteUtils.GetGem(string.IsNullOrEmpty(overlayName) ? Match3Gem.GetSpriteName( gemEvent.BonusGemInfo.gemType, gemEvent.BonusGemInfo.bonusType) : overlayName);
                FtuePanel.IconImage.sprite = gemSprite;
                FtuePanel.gameObject.SetActive(true);
            });
        }
        else
        {
            waitForBoard = WaitForBoard(() =>
            {
                FtuePanel.TitleText.text = LocalizationUtil.GetString($"GEM_TYPE_{(int) gemEvent.GemType}_TITLE");
                FtuePanel.DescriptionText.text = LocalizationUtil.GetString($"GEM_TYPE_{(int) gemEvent.GemType}");
                string overlayName = Match3Gem.GetOverlayName(gemEvent.GemType, gemEvent.BonusType);
                Sprite gemSprite = SpriteUtils.GetGem(string.IsNullOrEmpty(overlayName) ? Match3Gem.GetSpriteName( gemEvent.GemType, gemEvent.BonusType) : overlayName);
                FtuePanel.IconImage.sprite = gemSprite;
                FtuePanel.gameObject.SetActive(true);
            });
        }

        // Recorded when scheduled, before the panel is visible, so limits count it even if it
        // never appears.
        gemEvent.IsFinished = true;
        Game.userInfo.AddFtueEventSeen(gemEvent);
        StartCoroutine(waitForBoard);
        _isShowingGem = true;
    }

    /// <summary>
    /// Ends a gem hint: clears the flag, hides the panel and sets timeScale back to 1, whatever it
    /// was before WaitForBoard paused it.
    /// </summary>
    public void DidTapOnOkftuePanel()
    {
        _isShowingGem = false;
        this.FtuePanel.gameObject.SetActive(false);
        Time.timeScale = 1.0f;
    }
    #endregion
}
