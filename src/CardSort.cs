/*
 * Orders a grid of player cards, highest first, by rarity or by level. AdvanceFilter flips between
 * the two modes, saves the choice in PlayerPrefs and re-sorts, unless the parent card screen or
 * lineup selector is still loading its grid. A player upgrade event also re-sorts the grid.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardSort : MonoBehaviour
{
    public RectTransform _gridToFilter;
    public Transform _filterLabel;
    private enum FilterStates
    {
        FilterByRarity,
        FilterByLevel
    }
    private int _currentPosition;

    [SerializeField] private bool _isSortingUiCardScreen = true;

    [SerializeField] private bool _isSortingChallengeCardSelector;

    private UICardsScreen _uiCardsScreen;
    private ChallengeSelectLineup _challengeSelectLineup;


    private void Start()
    {
        // The subscription lasts for the object's lifetime and is removed in OnDestroy, so the
        // static event keeps no reference to a destroyed sorter.
        UIPlayerInfo.OnPlayerUpgrade += PlayerDidUpgrade;
    }

    private void OnDestroy()
    {
        UIPlayerInfo.OnPlayerUpgrade -= PlayerDidUpgrade;
    }

    void PlayerDidUpgrade()
    {
        SortGrid();
    }

    public void AdvanceFilter(bool isForward = true)
    {
        if (_isSortingUiCardScreen)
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

        if (_isSortingChallengeCardSelector)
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

        // Flips 0 to 1; any other value, including one out of range, goes back to 0.
        if (_currentPosition == 0)
        {
            _currentPosition = 1;
        }
        else
        {
            _currentPosition = 0;
        }

        // Saves on every step, whichever screen this component sorts.
        SaveCurrentPosition();
        SetLabelText();
        SortGrid();
    }

    void SaveCurrentPosition()
    {
        PlayerPrefs.SetInt("__CardSort_CurrentPosition__", _currentPosition);
        PlayerPrefs.Save();
    }

    public int GetCurrentPosition()
    {
        _currentPosition = PlayerPrefs.GetInt("__CardSort_CurrentPosition__", 0);
        return _currentPosition;
    }

    /// <summary>
    /// A null or empty text falls back to the localized name of the current mode, such as the key
    /// CARD_SORT_TYPE_FilterByLevel.
    /// </summary>
    public void SetLabelText(string text = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            FilterStates filterKey = (FilterStates)_currentPosition;
            _filterLabel.GetComponent<Text>().text = LocalizationUtil.GetString("CARD_SORT_TYPE_" + filterKey);
        }
        else
        {
            _filterLabel.GetComponent<Text>().text = text;
        }
    }

    /// <summary>
    /// Doesn't save or re-sort; call SortGrid to apply the new mode.
    /// </summary>
    public void SetCurrentPosition(int currentPosition)
    {
        _currentPosition = currentPosition;
        SetLabelText();
    }

    /// <summary>
    /// Sorts the given list in place and returns the same list. Comparing r1 to r gives descending
    /// order, so rarity 3 comes before rarity 1. List.Sort isn't stable, so cards with equal values
    /// may swap.
    /// </summary>
    public List<PlayerInfo> SortList(List<PlayerInfo> playerInfos)
    {
        // Any value but 0 sorts by level, matching SortGrid.
        if (_currentPosition == 0)
        {
            playerInfos.Sort(delegate(PlayerInfo r, PlayerInfo r1)
            {
                return r1._cardRarity.CompareTo(r._cardRarity);
            });
        }
        else
        {
            playerInfos.Sort(delegate(PlayerInfo r, PlayerInfo r1)
            {
                return r1._level.CompareTo(r._level);
            });
        }

        return playerInfos;
    }

    public void SortGrid()
    {
        if (_gridToFilter.childCount <= 0)
        {
            return;
        }

        FilterStates currentFilterState = (FilterStates)_currentPosition;

        List<FePlayerCard> cards = new List<FePlayerCard>();

        // Children without an FePlayerCard are skipped.
        foreach (Transform card in _gridToFilter)
        {
            FePlayerCard player = card.GetComponent<FePlayerCard>();
            
            if (player != null)
            {
                cards.Add(player);
            }
        }

        if (currentFilterState == FilterStates.FilterByRarity)
        {
            cards.Sort(delegate(FePlayerCard r, FePlayerCard r1)
            {
                return r1._playerInfo._cardRarity.CompareTo(r._playerInfo._cardRarity);
            });
        }
        else
        {
            cards.Sort(delegate(FePlayerCard r, FePlayerCard r1)
            {
                return r1._playerInfo._level.CompareTo(r._playerInfo._level);
            });
        }

        // Moving each card to the end in sorted order leaves the cards last, in that order, with
        // any non-card children ahead of them.
        cards.ForEach(r => r.transform.SetAsLastSibling());
    }
}
