/*
 * Draws one slot of a challenge's game track: the bonus prize tied to the slot and the state of
 * the game at its index. Init stores the delegate, indexes, challenge and matchup. SetupUI then
 * calls SetupPrize and SetupGameState, in that order, and picks icons, colours and animations from
 * their results. ClickEvent opens and closes the slot, or plays a collect animation for a won
 * prize that has not been claimed. Collect closes the slot and, once the user's winning game is
 * confirmed, asks the delegate to open the bonus reward.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeGameSlot : MonoBehaviour
{
    public interface IChallengeGameSlot
    {
        void DidClickOpenOpponentLineup(int gameIndex);
        void DidClickOpenBonusReward(ChallengeReward bonusReward);
    }
    
    public GameObject Tag;
    public Image Background;
    public GameObject Gold;
    public GameObject Gem;
    public GameObject Cards;
    public GameObject Locker;
    public GameObject Cross;
    public GameObject Check;
    public GameObject NextReaward;
    public GameObject CollectedReaward;
    public GameObject LostReaward;
    public GameObject CollectReaward;
    public TextMeshProUGUI AwardAmount;
    public GameObject LostLine;
    
    enum GameSlotGameState
    {
        NotPlayed,
        Played,
        UpNext,
        Won,
        Lost
    }

    GameSlotGameState _type;
    
    BonusRewardType _prize;
    /// <summary>
    /// Label shown for a locker prize; SetupPrize replaces it with the bonus text when the prize is
    /// a locker.
    /// </summary>
    string _lockerType = "COMMON LOCKER";
    int _prizeAmount;

    bool _isCollected;    
    bool _isOpened;
    
    Challenge _challenge;    
    MatchUp _matchUp;

    /// <summary>
    /// Matched against each game's Index in the matchup.
    /// </summary>
    int _gameIndex;
    /// <summary>
    /// Matched against a reward's ReleaseAtGameWin minus one.
    /// </summary>
    int _slotIndex;
    
    ChallengeReward _bonusReward;
    IChallengeGameSlot _delegate;

    public void Init(IChallengeGameSlot @delegate, int gameIndex, int slotIndex, Challenge challenge, MatchUp matchUp)
    {
        _delegate = @delegate;
        _challenge = challenge;
        _matchUp = matchUp;
        _gameIndex = gameIndex;        
        _slotIndex = slotIndex;
        
        SetupUI();
    }

    void SetupPrize()
    {
        _prize = BonusRewardType.NoPrize;

        // Rewards count wins from 1, while slots start at 0. For example, a reward with
        // ReleaseAtGameWin 3 belongs to slot 2. Only the first matching reward is used.
        var bonusReward = _challenge.GameMode.Rewards.FirstOrDefault(x => x.ReleaseAtGameWin - 1 == _slotIndex);

        // With no reward the slot keeps NoPrize, and _bonusReward and _isCollected are left unset.
        if (bonusReward == null) return;
        
        _prize = bonusReward.BonusRewardType;
        _prizeAmount = bonusReward.BonusRewardAmount;
        if (_prize == BonusRewardType.LockerPrize)
        {
            _lockerType = "BONUS LOCKER";
        }
        
        _bonusReward = bonusReward;
        // The collected state comes from the reward ids the user has already claimed.
        _isCollected = Game.userInfo.BonusChallengeRewardIdsClaimed.Any(x => x.Equals(_bonusReward.Id));
        
    }

    void SetupGameState()
    {
        var userId = AuthService.UserId;
        
        // Sorting by Index makes the next-game search below find the lowest unplayed index.
        var games = _matchUp.Games.OrderBy(x => x.Index).ToList();

        MatchUpGame currentGame;
        
        // When this index has a game the user lost, a game the user won at the same index is
        // preferred, then an unplayed one. If neither exists the lost game is used.
        if (games.Any(x => x.Index == _gameIndex && !string.IsNullOrEmpty(x.WinnerParticipantId) && !string.Equals(x.WinnerParticipantId, userId)))
        {
            var winGame = games.FirstOrDefault(x => x.Index == _gameIndex && string.Equals(x.WinnerParticipantId, userId));
            
            currentGame = winGame ??
                games.FirstOrDefault(x => x.Index == _gameIndex && string.IsNullOrEmpty(x.WinnerParticipantId)) ??
                games.First(x => x.Index == _gameIndex);
        }
        else
        {
            // First throws when no game has this index, so every slot index must exist in the
            // matchup.
            currentGame = games.First(x => x.Index == _gameIndex);
        }
        
        // The matchup needs at least one unplayed game, because First throws otherwise. Only this
        // earliest unplayed game is marked UpNext.
        var nextGame = games.First(x => string.IsNullOrEmpty(x.WinnerParticipantId));

        if (!string.IsNullOrEmpty(currentGame.WinnerParticipantId))
        {
            // A winner other than the user counts as a loss. The Played state is not assigned
            // here.
            _type = string.Equals(userId, currentGame.WinnerParticipantId) ? GameSlotGameState.Won : GameSlotGameState.Lost;
        }
        else
        {
            _type = string.Equals(currentGame.Id, nextGame.Id) ? GameSlotGameState.UpNext : GameSlotGameState.NotPlayed;
        }
    }
    
    public void OpenLineup()
    {
        if(_delegate == null)
            return;

        _delegate.DidClickOpenOpponentLineup(_gameIndex);
    }

    public void OpenPrize()
    {
        if(_delegate == null)
            return;
        
        _delegate.DidClickOpenBonusReward(_bonusReward);
    }

    /// <summary>
    /// True for a won slot whose reward has not been claimed; a won slot with no reward also
    /// returns true.
    /// </summary>
    public bool IsEligibleToCollectReward()
    {
        return !_isCollected && _type == GameSlotGameState.Won;
    }

    public void ClickEvent()
    {
        var anim = gameObject.GetComponent<Animation>();
        var tagCanvas = Tag.GetComponent<Canvas>();

        // An open slot with a collectable prize stays open and plays Collect instead of closing.
        if (_isOpened)
        {
            bool IsBonusRewardCollectable = !_isCollected && _type == GameSlotGameState.Won;
            if (IsBonusRewardCollectable)
            {
                anim.Play("Collect");
            }
            else
            {
                anim.Play("Close");
                _isOpened = false;
            }
        }
        else
        {
            anim.Play("Open");
            _isOpened = true;
        }
    }

    public void Collect()
    {
        var anim = gameObject.GetComponent<Animation>();
        anim.Play("Close");
        _isOpened = false;
        
        // The slot closes even when nothing is passed to the delegate.
        if (_bonusReward == null)
            return;

        // Only a game at this index that the current user won qualifies, and that winner must also
        // be the home participant.
        var currentGame = _matchUp.Games
            .FirstOrDefault(x => x.Index == _gameIndex && string.Equals(x.WinnerParticipantId, AuthService.UserId));
        
        if (currentGame == null)
            return;

        if (string.IsNullOrEmpty(currentGame.WinnerParticipantId))
        {
            return;
        }
        
        if (!string.Equals(currentGame.WinnerParticipantId, currentGame.HomeParticipantId)){
            return;
        }
        
        if (_delegate != null)
        {
            _delegate.DidClickOpenBonusReward(_bonusReward);
        }

                
    }
    
    void SetupUI()
    {
        SetupPrize();
        
        SetupGameState();

        // Only the icon for the prize type is switched on and the other icons are left as they
        // are; NoPrize hides the whole tag.
        switch(_prize)
        {
            case BonusRewardType.NoPrize:
            {
                Tag.SetActive(false);
                break;
            }
            case BonusRewardType.LockerPrize:
            {
                Locker.SetActive(true);                
                
                AwardAmount.text = _lockerType;
                break;
            }
            case BonusRewardType.CardsPrize:
            {
                Cards.SetActive(true);
                
                AwardAmount.text = $"{_prizeAmount} CARDS";
                break;
            }
            case BonusRewardType.GoldPrize:
            {
                Gold.SetActive(true);
                
                AwardAmount.text = $"{_prizeAmount} GOLD";
                break;
            }
            case BonusRewardType.GemsPrize:
            {
                Gem.SetActive(true);
                
                AwardAmount.text = $"{_prizeAmount} DIAMONDS";
                break;
            }
        }
        
        var bgImage = gameObject.GetComponent<Image>();
        // Shown by default and hidden for won and lost slots; NotPlayed and Played slots keep
        // their current colours.
        NextReaward.SetActive(true);
        switch (_type)
        {
            case GameSlotGameState.UpNext:
            {
                bgImage.color = new Color32(255, 255, 255, 255);
                AwardAmount.outlineColor = new Color32(0, 29, 126, 255);
                break;
            }
            case GameSlotGameState.Won:
            {
                bgImage.color = new Color32(26, 80, 255, 255);
                Background.color = new Color32(146, 229, 35, 255);
                AwardAmount.outlineColor = new Color32(51, 72, 17, 255);
                
                NextReaward.SetActive(false);

                if (!_isCollected)
                {
                    CollectReaward.SetActive(true);

                    // A won slot that has not been claimed opens itself after 1.5 seconds through
                    // ClickEvent, which then offers the collect animation.
                    Invoke(nameof(ClickEvent), 1.5f);
                }

                break;
            }
            case GameSlotGameState.Lost:
            {
                bgImage.color = new Color32(218, 2, 2, 255);
                Background.color = new Color32(218, 2, 2, 255);
                AwardAmount.outlineColor = new Color32(94, 22, 17, 255);
                
                NextReaward.SetActive(false);
                LostReaward.SetActive(true);
                Cross.SetActive(true);
                LostLine.SetActive(true);
                break;
            }
        }

        // A claimed reward replaces the next and lost markers with the collected check and the
        // green background.
        if (_isCollected)
        {
            Background.color = new Color32(146, 229, 35, 255);
            AwardAmount.outlineColor = new Color32(51, 72, 17, 255);
            NextReaward.SetActive(false);
            LostReaward.SetActive(false);
            Cross.SetActive(false);
            LostLine.SetActive(false);
            
            CollectedReaward.SetActive(true);
            Check.SetActive(true);
        }

        var anim = gameObject.GetComponent<Animation>();
        anim.Play("Appear");
    }
}
