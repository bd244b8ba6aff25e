/*
 * Filters a grid of player cards by a chosen category. Each step of AdvanceFilter moves the filter
 * index around FilterStates with wrap-around, updates the localized label, and shows only the
 * children whose PlayerInfo passes CheckCardVisibility. Steps are refused while the parent card
 * screen or lineup selector reports its grid as loading. The index is saved to PlayerPrefs only
 * when filtering the card screen, and GetCurrentPosition reads it back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

public class CardFilter : MonoBehaviour
{
    public RectTransform _gridToFilter;
    public int _startPosition;
    public Transform _filterLabel;
    /// <summary>
    /// Member order is the index stored in CurrentPosition, and the member name builds the label
    /// key, so GT_SNIPER gives CARDTYPE_GT_SNIPER.
    /// </summary>
    private enum FilterStates
    {
        ALL,
        FORWARDS,
        DEFENCE,
        GOALIE,
        ADD_COLOR,
        ADD_PUCKS,
        ADD_ENERGY,
        PU_EXPLODE,
        PU_DEFENSE,
        PU_ATTACK,
        GT_DEFENSE,
        GT_PUCKHANDLING,
        GT_SNIPER,
        GT_PASSING,
        GT_TOUGHNESS,
    }
    /// <summary>
    /// Index of the last member: 15 names minus 1 gives 14, which is GT_TOUGHNESS.
    /// </summary>
    private int FilterLen = Enum.GetNames(typeof(FilterStates)).Length - 1;
    /// <summary>
    /// Starts from _startPosition in Awake. Values outside 0 to FilterLen are never wrapped; they
    /// make AdvanceFilter a no-op and make CheckCardVisibility show every card.
    /// </summary>
    private int CurrentPosition;

    [SerializeField] private bool _isFilteringUiCardScreen = true;

    [SerializeField] private bool _isFilteringChallengeCardSelector;

    private UICardsScreen _uiCardsScreen;
    private ChallengeSelectLineup _challengeSelectLineup;

    void Awake()
    {
        CurrentPosition = _startPosition;
        SetLabelText();
        SetCardsVisibility();
    }

    /// <summary>
    /// Each flag check finds its parent component once and caches it; a missing parent doesn't
    /// block the step.
    /// </summary>
    public void AdvanceFilter(bool isForward = true)
    {
        if (_isFilteringUiCardScreen)
        {
            if (_uiCardsScreen == null)
            {
                _uiCardsScreen = GetComponentInParent<UICardsScreen>();
            }

            if (_uiCardsScreen != null && _uiCardsScreen.IsGridLoading)
            {
                return;
            }
        }

        if (_isFilteringChallengeCardSelector)
        {
            if (_challengeSelectLineup == null)
            {
                _challengeSelectLineup = GetComponentInParent<ChallengeSelectLineup>();
            }

            if (_challengeSelectLineup != null && _challengeSelectLineup.IsGridLoading)
            {
                return;
            }
        }

        if (isForward)
        {
            if (CurrentPosition > FilterLen || CurrentPosition < 0)
            {
                return;
            }
            else if (CurrentPosition == FilterLen)
            {
                CurrentPosition = 0;
            }
            else
            {
                CurrentPosition++;
            }
        }
        else
        {
            if (CurrentPosition > FilterLen || CurrentPosition < 0)
            {
                return;
            }
            else if (CurrentPosition == 0)
            {
                CurrentPosition = FilterLen;
            }
            else
            {
                CurrentPosition--;
            }
        }

        // Only the card screen persists the choice, so the challenge selector's filter doesn't
        // overwrite the saved value.
        if (_isFilteringUiCardScreen)
        {
            SaveCurrentPosition();
        }
        
        SetLabelText();
        SetCardsVisibility();
    }

    void SaveCurrentPosition()
    {
        PlayerPrefs.SetInt("__CardFilter_CurrentPosition__", CurrentPosition);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Replaces CurrentPosition with the saved value, or 0 if none is saved, without refreshing the
    /// label or the cards.
    /// </summary>
    public int GetCurrentPosition()
    {
        CurrentPosition = PlayerPrefs.GetInt("__CardFilter_CurrentPosition__", 0);
        return CurrentPosition;
    }

    void SetLabelText()
    {
        // An index outside the enum casts to a value with no name, so the key uses its number
        // instead, giving CARDTYPE_20 for 20.
        FilterStates filterKey = (FilterStates)CurrentPosition;
        _filterLabel.GetComponent<Text>().text = LocalizationUtil.GetString("CARDTYPE_" + filterKey);
    }

    /// <summary>
    /// Updates the label only; card visibility isn't recomputed here, and the same holds for
    /// ResetToAll.
    /// </summary>
    public void SetCurrentPosition(int currentPosition)
    {
        CurrentPosition = currentPosition;
        SetLabelText();
    }

    public void ResetToAll()
    {
        CurrentPosition = 0;
        SetLabelText();
    }

    /// <summary>
    /// Every child of _gridToFilter must carry an FePlayerCard, since its component is read without
    /// a null check.
    /// </summary>
    void SetCardsVisibility()
    {
        foreach(RectTransform card in _gridToFilter)
        {
            var playerInfo = card.gameObject.GetComponent<FePlayerCard>()._playerInfo;
            var visible = CheckCardVisibility(playerInfo);
            card.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Each filter reads only one of the three fields: position filters read _posType, the ADD_ and
    /// PU_ filters read _powerupType, and the GT_ filters read _gemType.
    /// </summary>
    public bool CheckCardVisibility(PlayerInfo info)
    {
        // Pos Type
        PlayerInfo.ePosType posType = info._posType;
        // Power-up Type
        PlayerInfo.ePowerupType powType = info._powerupType;
        // Gem Type
        eGemType gemType = info._gemType;

        switch(CurrentPosition)
        {
            case (int)FilterStates.ALL:
                return true;

            case (int)FilterStates.FORWARDS:
                return posType == PlayerInfo.ePosType.RW || posType == PlayerInfo.ePosType.LW || posType == PlayerInfo.ePosType.C;

            case (int)FilterStates.DEFENCE:
                return posType == PlayerInfo.ePosType.RD || posType == PlayerInfo.ePosType.LD;
                
            case (int)FilterStates.GOALIE:
                return posType == PlayerInfo.ePosType.G;

            case (int)FilterStates.ADD_COLOR:
                return powType == PlayerInfo.ePowerupType.AddColor;
                
            case (int)FilterStates.ADD_PUCKS:
                return powType == PlayerInfo.ePowerupType.AddPucks;
                
            case (int)FilterStates.ADD_ENERGY:
                return powType == PlayerInfo.ePowerupType.AddEnergy;

            case (int)FilterStates.PU_EXPLODE:
                return powType == PlayerInfo.ePowerupType.ExplodeColumn || powType == PlayerInfo.ePowerupType.ExplodeGems || powType == PlayerInfo.ePowerupType.ExplodeRow;

            case (int)FilterStates.PU_DEFENSE:
                return powType == PlayerInfo.ePowerupType.BoardDefense || powType == PlayerInfo.ePowerupType.BoardShuffle;

            case (int)FilterStates.PU_ATTACK:
                return powType == PlayerInfo.ePowerupType.AddAttackCounter || powType == PlayerInfo.ePowerupType.AttackNow || powType == PlayerInfo.ePowerupType.KillOpponent;

            case (int)FilterStates.GT_DEFENSE:
                return gemType == eGemType.Defense;
                
            case (int)FilterStates.GT_PUCKHANDLING:
                return gemType == eGemType.PuckHandling;
                
            case (int)FilterStates.GT_SNIPER:
                return gemType == eGemType.Sniper;
                
            case (int)FilterStates.GT_PASSING:
                return gemType == eGemType.Passing;
                
            case (int)FilterStates.GT_TOUGHNESS:
                return gemType == eGemType.Toughness;

            default:
                return true;
        }
    }
}
