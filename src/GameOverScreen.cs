/*
 * Drives the end-of-match screen. Challenge games skip the normal display: a clone of the current
 * GameInfo carrying the result goes to Game.FinishChallengeMatchupGame. Unless that result is
 * already persisted offline, a coroutine waits for it to leave the Started state, then persists it
 * and loads the Main scene. Other games reset the reward widgets and pay out secondary incentives
 * through CalculateIncentivesResults. They then branch on win or loss and on playoff mode to
 * credit and display rewards, send analytics and save the user. The shared animStart field gives
 * each later RewardIn clip a start time 0.1 seconds further in.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class GameOverScreen : MonoBehaviour {

    public Text _title;
	public Text _subTitle;
	public Image _lockerImage;	

	
	public UIChestOpenScreen _chestOpenScreen;

	/// <summary>
	/// Non-null while a challenge result is pending; OnDismiss does nothing until it is cleared.
	/// </summary>
	Coroutine _processMatchupResultCoroutine;

	#region GameOver
	[SerializeField]
	private UITopStrip topStrip;
	public UITopStrip TopStrip
	{
		get
		{
			// Falls back to searching the scene when no strip was assigned in the inspector.
			if(topStrip == null)
			{
				topStrip = FindObjectOfType<UITopStrip>();
			}
			return topStrip;
		}
		private set
		{
			topStrip = value;
		}
	}

	[HideInInspector]
	public bool didCompleteAllIncentives = true;

	public IncentivesRewardVisualizer incentivesRewardVisualizer;

	//Reward Movement Animations
	public RewardMovement rewardMovement;
	//Rewards
	public Animation instanceObjectivesReward;
	public GameObject instanceCoinsReward;
	public Image coinsRewardImage;
	public TextMeshProUGUI coinsAmount;
	public GameObject instanceGemsReward;
	public Image gemsRewardImage;
	public TextMeshProUGUI gemsAmount;
	public GameObject instanceXpReward;
	public Image xpRewardImage;
	public TextMeshProUGUI xpAmount;
	public GameObject lockerReward;
	public Image lockerRewardImage;
	public TextMeshProUGUI lockerMessage;
	public GameObject lockerLock;
	public Animation _winLose;

	[Header("BoxScore")]
	public ResultScreen _resultsScreen;

	public Text playerName;
	public Text opponentName;

	/// <summary>
	/// Built only when CashAnimations starts, which looks up an image here for every CashType
	/// value.
	/// </summary>
	public Dictionary<CashType, Image> rewardImages;		
	void InitRewardDictionary()
	{
		rewardImages = new Dictionary<CashType, Image>
		{
			{ CashType.Coins, coinsRewardImage.GetComponent<Image>() },
			{ CashType.Gems, gemsRewardImage.GetComponent<Image>() },
			{ CashType.XP, xpRewardImage.GetComponent<Image>() }
		};
	}
	#endregion

	private void FinishChallengeMatchupGameOver(MatchupGameResult result)
	{
		Game.userInfo.PersistMatchupGameResult(result);
		// Cleared before OnDismiss, which would otherwise return without loading the scene.
		_processMatchupResultCoroutine = null;
		OnDismiss();
	}

	private void StartChallengeMatchupGameOver(GameInfo.eResult result)
	{ 
		// The result is set on the object returned by Clone rather than on Game.currentGameInfo.
		GameInfo gameinfo = Game.currentGameInfo.Clone(); 
		gameinfo.result = result;
		
		MatchupGameResult matchupResult = Game.FinishChallengeMatchupGame(gameinfo);
		// An OfflinePersist result is finished at once; any other state is polled by
		// ProcessMatchupGameResult.
		if(matchupResult.State != MatchupGameResult.MatchupGameResultState.OfflinePersist)
		{
			IEnumerator co = ProcessMatchupGameResult(matchupResult);
			_processMatchupResultCoroutine = StartCoroutine(co);
		}
		else
		{
			FinishChallengeMatchupGameOver(matchupResult);
		}		
	}	
	
	public void Show(int homeScore, int awayScore, GameInfo.eResult result)
	{
		// Recorded before the challenge check, so challenge games store the score too.
		Game.userInfo.updateResultOfLastGame(homeScore, awayScore);
		if(Game.currentGameInfo.IsChallengeGame())
		{ 
			_resultsScreen.gameObject.SetActive(false);
			gameObject.SetActive(true);
			StartChallengeMatchupGameOver(result);
			return;
		}
		gameObject.SetActive(true);
		TopStrip.gameObject.SetActive(true);
		Debug.Log("CURRENT GAME:::" + Game.currentGameInfo._id);
	
		Game.currentGameInfo.result = result;
		_processMatchupResultCoroutine = null;
		// Every reward widget starts hidden; the branches below show only those with something to
		// display.
		instanceObjectivesReward.gameObject.SetActive(false);
		instanceCoinsReward.SetActive(false);
		instanceGemsReward.SetActive(false);
		instanceXpReward.SetActive(false);
		lockerReward.SetActive(false);
		lockerMessage.text = string.Empty;

		TopStrip.UpdateDisplay();
		
		//Calculate secondary incentives results
		bool extraRewardsLeft = CalculateIncentivesResults();
		// True when at least one incentive was completed; it decides whether the top strip and
		// results screen show extra rewards.
		TopStrip.ShowTopStrip(extraRewardsLeft);

		_resultsScreen.Init(result, extraRewardsLeft);
		_resultsScreen.gameObject.SetActive(true);

		if (result == GameInfo.eResult.WIN) 
		{			
			_winLose.gameObject.SetActive(true);
			_winLose.Play("Win");

			_title.text = LocalizationUtil.GetString("GAMEOVER_WIN");

			if (!Game.instance._isPlayoffMode)
			{				
				_subTitle.gameObject.SetActive(true);
				_lockerImage.gameObject.SetActive(true);
				RM_Reward reward = Game.rewardManager.GetRewardOfRegularGame(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id,
					Game.userInfo.GetPlayersOwned(), Game.userInfo.numberOfLockersWon, 0);				
				int coinsEarned = 0;
				int gemsEarned = 0; 
				if (reward != null && reward.instanceReward != null)
				{
					int pendingChestAvailable = Game.chestManager.pendingChests.FindIndex(ch => ch == null);
					// The reward is passed to analytics only when the chest list has a free (null)
					// slot.
					if (pendingChestAvailable >= 0)
					{
						Game.analyticsManager.AM_RegularGameEnded(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id, 
							Game.userInfo.amLineup, homeScore, awayScore, reward);
					}
					else
					{
						Game.analyticsManager.AM_RegularGameEnded(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id, 
							Game.userInfo.amLineup, homeScore, awayScore);
					}
					if (reward.instanceReward.coins > 0)
					{
						instanceCoinsReward.SetActive(true);
						coinsAmount.text = "+ " + reward.instanceReward.coins.ToString();
						// Coins are credited here and then zeroed on the reward, so the reward
						// later handed to _chestOpenScreen.Show no longer carries them.
						Game.userInfo.coins += reward.instanceReward.coins;						
						coinsEarned = reward.instanceReward.coins;
						reward.instanceReward.coins = 0;
						Animation clip1 = instanceCoinsReward.GetComponent<Animation>();
						clip1["RewardIn"].time = animStart;
						clip1.Play("RewardIn");
						animStart += 0.1f;
					}
					else
					{
						instanceCoinsReward.SetActive(false);
					}


					if (reward.instanceReward.gems > 0)
					{
						instanceGemsReward.SetActive(true);
						gemsAmount.text = "+ " + reward.instanceReward.gems.ToString();
						Game.userInfo.gems += reward.instanceReward.gems;						
						gemsEarned = reward.instanceReward.gems;

						// The transaction id joins "RS", the highest unlocked map index and the
						// game id with colons, for example "RS:4:12".
						string transactionId = "RS:" +  Game.userInfo.hiUnlockedMapIdx.ToString() + ":" + Game.currentGameInfo._id.ToString();
						GameService.SubmitDiamondsEarnedEvent(reward.instanceReward.gems, transactionId);
						
						reward.instanceReward.gems = 0;
						Animation clip1 = instanceGemsReward.GetComponent<Animation>();
						clip1["RewardIn"].time = animStart;
						clip1.Play("RewardIn");
						animStart += 0.1f;
					}
					else
					{
						instanceGemsReward.SetActive(false);
					}
				}
					
				if (reward != null && reward.lockerPromise != null)
				{
					lockerReward.SetActive(true);
					Image lockerImg = lockerRewardImage.GetComponent<Image>();
					lockerImg.sprite = getLockerSprite(reward.lockerPromise.lockerId);
					int pendingChestAvailable = Game.chestManager.pendingChests.FindIndex(ch => ch == null);
					// With a free chest slot the locker is shown in full colour and counted as
					// won. Otherwise it is greyed to (73,73,73), its lock is hidden and a no-slot
					// message is shown.
					if (pendingChestAvailable >= 0)
					{
						// reactivate, since it was set to not active in animation earlier
						lockerImg.color = new Color32(255, 255, 255, 255);
						lockerMessage.text = string.Empty;
						Game.userInfo.numberOfLockersWon++;
					}
					else
					{
						lockerImg.color = new Color32(73, 73, 73, 255);	
						lockerLock.SetActive(false);	
						lockerMessage.text = LocalizationUtil.GetString("NO_EMPTY_SLOT");
					}

					Animation clip2 = lockerReward.GetComponent<Animation>();
					clip2["RewardIn"].time = animStart;
					clip2.Play("RewardIn");
				}				

				// Both flags are true here, since this branch runs only outside playoff mode.
				_chestOpenScreen.Show(reward, !Game.instance._isPlayoffMode, !Game.instance._isPlayoffMode, null, UIChestOpenScreen.GachaVisualMode.LockerMode);

				//Cash animations
				StartCoroutine(CashAnimations(coinsEarned, gemsEarned));
			}
			else
			{
				_subTitle.gameObject.SetActive(false);
				_lockerImage.gameObject.SetActive(false);
				_chestOpenScreen.gameObject.SetActive(true);
				RM_Reward reward = Game.rewardManager.GetRewardOfPlayoffGame(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id, 
					Game.userInfo.GetPlayersOwned());
				if (reward != null && reward.instanceReward != null)
				{					
					// Playoff rewards are only displayed in this method; nothing is added to
					// userInfo here.
					if (reward.instanceReward.coins > 0)
					{
						instanceCoinsReward.SetActive(true);
						coinsAmount.text = "+" + reward.instanceReward.coins.ToString();
						
						Animation clip1 = instanceCoinsReward.GetComponent<Animation>();
						clip1["RewardIn"].time = animStart;
						clip1.Play("RewardIn");
						animStart += 0.1f;
					}
					else
					{
						instanceCoinsReward.SetActive(false);
					}

					if (reward.instanceReward.gems > 0)
					{
						instanceGemsReward.SetActive(true);
						gemsAmount.text = "+" + reward.instanceReward.gems.ToString();
						
						Animation clip1 = instanceGemsReward.GetComponent<Animation>();
						clip1["RewardIn"].time = animStart;
						clip1.Play("RewardIn");
						animStart += 0.1f;
					}
					else
					{
						instanceGemsReward.SetActive(false);
					}

					// XP is shown only for playoff wins, and no animStart step follows it.
					if (reward.instanceReward.xps > 0)
					{
						instanceXpReward.SetActive(true);
						xpAmount.text = "+" + reward.instanceReward.xps.ToString();
						
						Animation clip1 = instanceXpReward.GetComponent<Animation>();
						clip1["RewardIn"].time = animStart;
						clip1.Play("RewardIn");
					}
					else
					{
						instanceXpReward.SetActive(false);
					}
				}

				//Cash animations
				incentivesRewardVisualizer.PlayRewardAnimations(2f);

				Game.analyticsManager.AM_PlayoffGameEnded(Game.userInfo.hiUnlockedMapIdx, 
					Game.currentGameInfo._id, Game.userInfo.amLineup, homeScore, awayScore, null);
			}
			
		} 
		else 
		{			
			_winLose.gameObject.SetActive(true);
			_winLose.Play("Lose");
			// With no completed incentives the top strip goes to sort order -1; otherwise it goes
			// to 3 and the incentive results play after 2 seconds.
			if (!extraRewardsLeft)
				TopStrip.SetUISortOrder(-1);
			else
			{
				TopStrip.SetUISortOrder(3);
				incentivesRewardVisualizer.PlayRewardAnimations(2f);
			}

			_title.text = LocalizationUtil.GetString("GAMEOVER_LOSS");
			_subTitle.gameObject.SetActive(false);
			_lockerImage.gameObject.SetActive(false);
			

			// Counted for every loss, playoff or not.
			Game.userInfo.losses++;

			if (!Game.instance._isPlayoffMode)
			{
				Game.analyticsManager.AM_RegularGameEnded(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id,
					Game.userInfo.amLineup, homeScore, awayScore);
			}
			else
			{
				Game.analyticsManager.AM_PlayoffGameEnded(Game.userInfo.hiUnlockedMapIdx, Game.currentGameInfo._id,
					Game.userInfo.amLineup, homeScore, awayScore, null);
			}
		}

		// The strip stays for 3 + CashMovingTime × (1 + 2 × incentive count) seconds; with
		// CashMovingTime 0.5 and two incentives that is 3 + 0.5 + 2 = 5.5.
		TopStrip.ShowTopStrip(false, 3 + rewardMovement.CashMovingTime + rewardMovement.CashMovingTime * Game.currentGameInfo.secondaryIncentives.incentives.Count * 2);
		// Saves after all the counters above (coins, gems, losses, lockers won) have been changed.
		Game.userInfo.SaveUserInfo();
	}

	private bool CalculateIncentivesResults()
	{
		bool hasObjectives = false;
		List<Incentive> secondaryIncentives = Game.currentGameInfo.secondaryIncentives.secondaryIncentives;
		// A null or empty list leaves the visualizer untouched and returns false.
		if (secondaryIncentives != null && secondaryIncentives.Count > 0)
		{
			int coinsReward = 0;
			int gemsReward = 0;

			didCompleteAllIncentives = true;
			foreach (var incentive in secondaryIncentives)
			{
				incentivesRewardVisualizer.AddIncentiveResult(incentive);

				// An incentive counts as completed when xValue reaches xThreshold, so equality
				// passes.
				if (incentive.xValue >= incentive.xThreshold)
				{
					coinsReward += incentive.coinsReward;
					gemsReward += incentive.gemsReward;
					hasObjectives = true;
				}
				else
				{
					didCompleteAllIncentives = false;
				}
			}
			if (didCompleteAllIncentives)
			{
				// The multiplier applies only when every incentive passed. Math.Round rounds
				// halves to even, so 15 coins at 1.5 gives 22.5, stored as 22.
				coinsReward = (int)System.Math.Round(coinsReward * Game.currentGameInfo.secondaryIncentives.bonusMultiplier);
				gemsReward = (int)System.Math.Round(gemsReward * Game.currentGameInfo.secondaryIncentives.bonusMultiplier);
			}

			incentivesRewardVisualizer.SetUpIncentivesRewards(didCompleteAllIncentives);

			if (gemsReward > 0)
			{
				// Incentive rewards are credited at once, before the win or loss branch in Show
				// runs.
				Game.userInfo.gems += gemsReward;

				string transactionId = "RS:" + Game.userInfo.hiUnlockedMapIdx.ToString() + ":" + Game.currentGameInfo._id.ToString();
				GameService.SubmitDiamondsEarnedEvent(gemsReward, transactionId);
			}						
			
			if (coinsReward > 0)
			{
				Game.userInfo.coins += coinsReward;
			}

			if (gemsReward > 0 || coinsReward > 0)
			{
				Game.analyticsManager.AM_Reward("secondary_incentive_reward", Game.userInfo.hiUnlockedMapIdx, coinsReward, gemsReward);
			}

			instanceObjectivesReward.gameObject.SetActive(true);
			instanceObjectivesReward.Play("RewardIn");
			// Shifts the start time of every RewardIn clip that Show plays afterwards.
			animStart += 0.1f;
		}
		return hasObjectives;
	}	

	private float animStart = 0f;

	/// <summary>
	/// Raises the top strip, waits 2 seconds, then flies each visible reward type to the strip one
	/// at a time. It waits for each flight to end before the next, and the strip's count changes by
	/// the earned amount as each one lands. Incentive animations play last.
	/// </summary>
	private IEnumerator CashAnimations(int coinsEarned = 0, int gemsEarned = 0, int xpEarned = 0)
	{
		InitRewardDictionary();
		TopStrip.SetUISortOrder(3);
		TopStrip.ShowTopStrip(true);		
		yield return new WaitForSeconds(2f);
		foreach (CashType type in System.Enum.GetValues(typeof(CashType)))
		{
			// Only types whose reward widget is active in the hierarchy fly; XP never changes here
			// because Show passes no xpEarned.
			if (rewardImages[type].gameObject.activeInHierarchy)
			{
				rewardMovement.MoveCashTo(type, () =>
				{
					if (type == CashType.Coins)
						TopStrip.ChangeCash(CashType.Coins, coinsEarned);
					else if (type == CashType.Gems)
						TopStrip.ChangeCash(CashType.Gems, gemsEarned);
					else if(type == CashType.XP)
						TopStrip.ChangeCash(CashType.XP, xpEarned);
				}, rewardImages[type].rectTransform.localPosition);
				while (!rewardMovement.MovingFinished)
				{
					yield return new WaitForEndOfFrame();
				}
			}
			
		}
		incentivesRewardVisualizer.PlayRewardAnimations();
	}

    /// <summary>
    /// Maps locker ids 0 to 3 to sprite names and any other id to bronze. It returns the sprite
    /// with that name, or the first sprite if none matches.
    /// </summary>
    private Sprite getLockerSprite(int lockerId)
    {
        Sprite[] tempSprites = SpriteUtils.GetLockers();
        string tempName;
    
        switch(lockerId)
        {
            case 0:
                tempName = "bronze";
                break;
            case 1:
                tempName = "silver";
                break;
            case 2:
                tempName = "gold";
                break;
            case 3:
                tempName = "platinum";
                break;
            default:
                tempName = "bronze";
                break;
        }
        int x = 0; 
        
        for(int i=0; i < tempSprites.Length; i++)
        {
            if(tempSprites[i].name == tempName)
            {
                x = i;
                break;
            }
        }
        
        return tempSprites[x];
    }

	#region Private Methods
	IEnumerator ProcessMatchupGameResult(MatchupGameResult result)
	{		
		// WaitUntil checks the state once per frame.
		yield return new WaitUntil(() => result.State != MatchupGameResult.MatchupGameResultState.Started);

		FinishChallengeMatchupGameOver(result);
	}
	#endregion

	public void OnDismiss()
	{
		// Ignored while a challenge result is still pending.
		if (_processMatchupResultCoroutine != null)
		{
			return;
		}

		Game.LoadScene("Main");
	}
}
