/*
 * Holds the local player's profile: currency, XP, win/loss records, roster, lineup, per-game
 * results, challenge state and special-offer state. Each piece is mirrored into PlayerPrefs under
 * the string keys declared at the top of the class. The Load methods rebuild in-memory fields from
 * PlayerPrefs, and the Save methods write them back, flush with PlayerPrefs.Save and ask
 * Game.syncManager to sync. For server backup, PrivateData and PublicData flatten the same state
 * into dictionaries keyed by those same PlayerPrefs keys, so ResetData can restore a backup by
 * writing each entry straight back into PlayerPrefs. The lineup holds references taken from the
 * roster, so LoadRoster has to run before LoadLineup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;


/// <summary>
/// Implements ISyncable through DataPath, PublicData, PrivateData and ResetData; the rest of the
/// class is in-memory state plus its PlayerPrefs persistence.
/// </summary>
public class UserInfo : ISyncable
{    
    /// <summary>
    /// Returned by DataPath as the name under which this object's data is synced.
    /// </summary>
    public const string USERINFO_DATAPATH = "USERINFO";
    public const string COINS_ID = "COINS";
    public const string GEMS_ID = "GEMS";
    public const string XP_ID = "XP";
    public const string LEVEL_XP_ID = "LEVEL_XP";
    /// <summary>
    /// Roster keys: RSTR_SZ holds the roster length, PLR plus a slot index holds the player idx in
    /// that slot, and LVL and LVL_NUM plus a player idx hold that player's level and card count.
    /// For player 12 in slot 0 the keys are PLR0, LVL12 and LVL_NUM12.
    /// </summary>
    public const string ROSTER_SIZE_ID = "RSTR_SZ";
    public const string ROSTER_IDX_ID = "PLR";
    public const string ROSTER_LEVEL_ID = "LVL";
    public const string ROSTER_CARDCOUNT_ID = "LVL_NUM";
    /// <summary>
    /// Suffixed with the position enum name, so the slot for position C is stored under LNUP_C.
    /// </summary>
    public const string LINEUP_ID = "LNUP_";
    public const string USERNAME = "USERNAME";
    public const string LOGO = "LOGO";
    public const string COLOR = "COLOR";
    /// <summary>
    /// Regular-season result keys are RSLT_ plus mapId, an underscore and gameId, for example
    /// RSLT_2_3 for map 2 game 3; RSLTM holds how many maps were saved, and LoadResults iterates up
    /// to it.
    /// </summary>
    public const string GAME_RESULT = "RSLT_";
    public const string GAME_RESULT_NUM_MAPS = "RSLTM";
    /// <summary>
    /// Playoff keys: PO_RSLT_ plus map, game and attempt index (PO_RSLT_2_3_1) holds one attempt's
    /// result, PO_RSLTGM plus map and game (PO_RSLTGM2_3) holds that game's attempt count, and
    /// PO_RSLTM holds the map count.
    /// </summary>
    public const string PLAYOFF_GAME_RESULT = "PO_RSLT_";
    public const string PLAYOFF_GAME_RESUKT_NUM_GAMES = "PO_RSLTGM";
    public const string PLAYOFF_GAME_RESULT_NUM_MAPS = "PO_RSLTM";
    public const string HI_UNLOCKED_MAP_IDX = "MAP_IDX";
    public const string WINS = "WINS";
    public const string LOSSES = "LOSSES";
    public const string LIFETIME_WINS = "LIFETIME_WINS";
    public const string LIFETIME_LOSES = "LIFETIME_LOSES";
    public const string NUMBER_OF_LOCKERS_WON = "NUMBER_OF_LOCKERS_WON";
    /// <summary>
    /// The five started-game keys are read and written directly by the started-game properties
    /// rather than through fields; -1 or a missing key means no game is recorded.
    /// </summary>
    public const string MAP_OF_STARTED_GAME = "MAP_OF_STARTED_GAME";
    public const string ID_OF_STARTED_GAME = "ID_OF_STARTED_GAME";
    public const string STARTED_PLAYOFF_GAME = "STARTED_PLAYOFF_GAME";
    public const string HS_OF_STARTED_GAME = "HS_OF_STARTED_GAME";
    public const string AS_OF_STARTED_GAME = "AS_OF_STARTED_GAME";
    public const string START_DATE = "START_DATE";
    /// <summary>
    /// These three keys hold JSON produced by JsonUtility. JsonUtility only serializes objects, so
    /// each list is wrapped in a collection type before being stored.
    /// </summary>
    public const string GEM_TYPES_SEEN = "GEM_TYPES_SEEN";
    public const string BONUS_GEM_TYPES_SEEN = "BONUS_GEM_TYPES_SEEN";
    public const string FTUE_EVENTS_SEEN = "FTUE_EVENTS_SEEN";
    public const string MUSIC_OFF = "MUSIC_OFF";
    public const string SOUNDS_OFF = "SOUNDS_OFF";
    /// <summary>
    /// Holds the accepted terms version as an int, read with 0 as the default when the key is
    /// absent.
    /// </summary>
    public const string TOS_VER_ACCEPTED = "TOS_VER_ACCEPTED";

    public const string TEAM_NAME_CHANGE_COUNT = "TEAM_NAME_CHANGE_COUNT";

    

    // ADD THIS FOR BACKUP/RESTORE USER STATUS    

    public const string PLAYOFF_REWARD_HAS_DISTRIBUTED = "PLAYOFF_REWARD_HAS_DISTRIBUTED";

    // Challenge Mode tracking
    public const string CHALLENGE_PARTICIPATION_HISTORY = "CHALLENGE_PARTICIPATION_HISTORY";
    /// <summary>
    /// Both IDs are stored as plain strings and are cleared by writing null through
    /// ClearChallengeParticipating and ClearChallengeMatchup.
    /// </summary>
    public const string CHALLENGE_CURRENT_ID = "CHALLENGE_CURRENT_ID";
    public const string CHALLENGE_MATCHUP_ID = "CHALLENGE_MATCHUP_ID";
    /// <summary>
    /// Holds one MatchupGameResult as JSON; each PersistMatchupGameResult call replaces the
    /// previous one.
    /// </summary>
    public const string MATCHUP_GAME_RESULT = "MATCHUP_GAME_RESULT";
    public const string CHALLENGE_BONUS_REWARD_IDS = "CHALLENGE_BONUS_REWARD_IDS";
    /// <summary>
    /// Used as prefixes: the opponent's user ID is appended after an underscore, giving one stored
    /// index per opponent.
    /// </summary>
    public const string CHALLENGE_OPPONENT_LOGO_IDX = "CHALLENGE_OPPONENT_LOGO_IDX";
    public const string CHALLENGE_OPPONENT_COLOUR_IDX = "CHALLENGE_OPPONENT_COLOUR_IDX";



    /// <summary>
    /// Placeholder values that LoadUserInfo overwrites for name, logo and colour. Logo and colour
    /// are kept as strings and parsed to int by their properties.
    /// </summary>
    protected string _userName = "UserName";
    protected string _userCityName = "CityName";
    protected string _userLogoName = "LogoName";
    protected string _userColorName = "ColorName";
    protected int _musicOff = 0;
    protected int _soundsOff = 0;

    protected int _hasUpdated = -1;

    /// <summary>
    /// Defaults to 1, and LoadUserInfo passes this value to PlayerPrefs as the fallback when
    /// nothing is stored.
    /// </summary>
    protected int _hiUnlockedMapIdx = 1;

    protected int _wins = 0;
    /// <summary>
    /// Lifetime totals are kept apart from wins and losses. They change only through
    /// SetLifetimeWinLoss and IncrementLifetimeWinLose, and SaveUserInfo writes them.
    /// </summary>
    protected int _lifetimeWins;
    protected int _losses = 0;
    protected int _lifetimeLoses;

    protected int _coins = 0;
    protected int _gems = 0;
    protected int _xp = 0;
    protected int _level_xp = 0;
    protected int _numberOfLockersWon;

    /// <summary>
    /// Used by points: each regular win adds this many points.
    /// </summary>
    public const int POINTS_PER_WIN = 2;

    protected string _startDate;

    protected int _tosVerAccepted = 0;

    protected int _teamNameChangeCount = 0;

    protected int _playoffRewardHasDistributed;
    
    private string _currentChallengeId = null;
    private string _matchupId = null;
    private string _currentMatchUpGameId;


    /// <summary>
    /// One entry per position. Values are references into _roster, and FillEmptyLineupSlots can
    /// leave a position mapped to null when the roster has no player for it.
    /// </summary>
    protected Dictionary<PlayerInfo.ePosType, PlayerInfo> _lineup = new Dictionary<PlayerInfo.ePosType, PlayerInfo>();

    /// <summary>
    /// _roster holds each distinct player once, and _rosterCardCount maps player idx to the number
    /// of copies collected. _rosterByPos buckets the same PlayerInfo objects by their natural
    /// position, and a bucket is re-sorted by level each time a player is added to it.
    /// </summary>
    protected List<PlayerInfo> _roster = new List<PlayerInfo>();
    protected Dictionary<int, int> _rosterCardCount = new Dictionary<int, int>();
    protected Dictionary<PlayerInfo.ePosType, List<PlayerInfo>> _rosterByPos = new Dictionary<PlayerInfo.ePosType, List<PlayerInfo>>();

    /// <summary>
    /// Indexed [mapId][gameId]; SetGameResult pads missing entries with PENDING.
    /// </summary>
    protected List<List<GameInfo.eResult>> _gameResults = new List<List<GameInfo.eResult>>();
    /// <summary>
    /// Indexed [mapId][gameId][attempt]; each replay of the same playoff game appends another
    /// attempt result instead of overwriting.
    /// </summary>
    protected List<List<List<GameInfo.eResult>>> _playoffGameResults = new List<List<List<GameInfo.eResult>>>();

    protected List<eGemType> _gemTypesSeen = new List<eGemType>();
    protected List<eGemBonusType> _eGemBonusTypesSeen = new List<eGemBonusType>();
    protected List<FTUE.FtueEventDescriptor> _ftueEventsSeen = new List<FTUE.FtueEventDescriptor>();

    private List<String> _challengeParticipationHistory = new List<string>();
    private List<String> _bonusChallengeRewardIdsClaimed = new List<string>();

    /// <summary>
    /// Reused between calls; the PublicData and PrivateData getters refill them on each access.
    /// </summary>
    Dictionary<string, object> _publicData;
    Dictionary<string, object> _privateData;

    public const string REWARD_TOKEN = "REWARD_TOKEN";
    /// <summary>
    /// Lazily loaded by rewaredToken; null means the value has not yet been read from PlayerPrefs.
    /// </summary>
    protected string _rewaredToken = null;

    public const string FRIEND_INVITATION_REWARD_GRANTED = "FRIEND_INVITATION_REWARD_GRANTED";
    public const string FRIEND_INVITATION_REWARD_COLLECTED = "FRIEND_INVITATION_REWARD_COLLECTED";
    public const string ACCEPTED_FRIEND_INVITATION = "ACCEPTED_FRIEND_INVITATION";

    /// <summary>
    /// -1 marks a count that has not been read yet. The matching property loads it from PlayerPrefs
    /// on the first get.
    /// </summary>
    protected int _friendInvitationRewardGrantedCount = -1;
    protected int _friendInvitationRewardCollectedCount = -1;
    protected int _acceptedFriendInvitationCount = -1;

    public List<string> newFriendsName;
    public string invitorName;

    public CustomUserTeam _customUserTeam;

    #region Special Offer / Gem Deal Cross Promotion Stuff
    /// <summary>
    /// Purchased offers are stored as PUR_SO_SIZE for the count plus PUR_SO_ITEM_0, PUR_SO_ITEM_1
    /// and so on for each SKU in list order.
    /// </summary>
    public const string NUM_OF_SPECIAL_OFFERS_PURCHASED = "PUR_SO_SIZE";
    public const string PURCHASED_SPECIAL_OFFER_ITEM = "PUR_SO_ITEM_";
    // the special offer SKU (ie, starter pack) will have the event end time appended
    public const string SPECIAL_OFFER_EVENT_END_TIME = "END_TIME_SO_ITEM_"; 
    /// <summary>
    /// Holds the viewed-offer SKUs as the JSON form of SkusOfSpecialOffer.
    /// </summary>
    public const string VIEWED_SPECIAL_OFFERS = "VIEWED_SPECIAL_OFFERS";

    /// <summary>
    /// Wrapper object so JsonUtility can serialize the SKU list, which it cannot do for a bare List
    /// at top level.
    /// </summary>
    [Serializable]
    public class SkusOfSpecialOffer
    {
        public List<string> skus;
    }

    protected List<string> _purchasedSpecialOffersList = new List<string>();    
    /// <summary>
    /// Lazily loaded by ViewedSpecialOfferSkus; null means the value has not been read yet.
    /// </summary>
    SkusOfSpecialOffer _viewedSpecialOfferSkus = null;
    #endregion

    public UserInfo()
    {

    }

    /// <summary>
    /// Reads every scalar field from PlayerPrefs with a default for missing keys, then the JSON
    /// lists, the results and the special offers. Several assignments go through properties with
    /// side effects. Setting hiUnlockedMapIdx writes the value back, flushes and triggers a sync.
    /// Setting xp submits to the leaderboard when the stored value differs from the current one and
    /// the lineup is not empty.
    /// </summary>
    public void LoadUserInfo()
    {
        Debug.Log("COINS LoadUserInfo:::!!!!::!:!:!:!:!: " + PlayerPrefs.GetInt(UserInfo.COINS_ID, 0));
        
        // The current field value (1 on a new object) is the default, so a first run starts with
        // map index 1 unlocked.
        hiUnlockedMapIdx = PlayerPrefs.GetInt(UserInfo.HI_UNLOCKED_MAP_IDX, _hiUnlockedMapIdx);

        coins = PlayerPrefs.GetInt(UserInfo.COINS_ID, 0);
        gems = PlayerPrefs.GetInt(UserInfo.GEMS_ID, 0);
        xp = PlayerPrefs.GetInt(UserInfo.XP_ID, 0);
		levelXp = PlayerPrefs.GetInt(UserInfo.LEVEL_XP_ID , 0);
		wins = PlayerPrefs.GetInt(UserInfo.WINS, 0);
		losses = PlayerPrefs.GetInt(UserInfo.LOSSES, 0);
		SetLifetimeWinLoss();
		numberOfLockersWon = PlayerPrefs.GetInt(UserInfo.NUMBER_OF_LOCKERS_WON, 0);
        _userName = PlayerPrefs.GetString(UserInfo.USERNAME, String.Empty);
        _userLogoName = PlayerPrefs.GetString(UserInfo.LOGO, "0");
        _userColorName = PlayerPrefs.GetString(UserInfo.COLOR, "0");
        _musicOff = PlayerPrefs.GetInt(UserInfo.MUSIC_OFF, 0);
        _soundsOff = PlayerPrefs.GetInt(UserInfo.SOUNDS_OFF, 0);
        _tosVerAccepted = PlayerPrefs.GetInt(UserInfo.TOS_VER_ACCEPTED, 0);
        _teamNameChangeCount = PlayerPrefs.GetInt(UserInfo.TEAM_NAME_CHANGE_COUNT, 0);
        _playoffRewardHasDistributed = PlayerPrefs.GetInt(UserInfo.PLAYOFF_REWARD_HAS_DISTRIBUTED, 0);
        // A null default leaves the ID null when nothing is stored, and CurrentChallengeId and
        // MatchUpId then return null.
        _currentChallengeId = PlayerPrefs.GetString(UserInfo.CHALLENGE_CURRENT_ID, null);
        _matchupId = PlayerPrefs.GetString(UserInfo.CHALLENGE_MATCHUP_ID, null);

        // The start date is fixed on first launch and saved immediately, so later loads read the
        // same value. DateTime.ToString uses the current culture's default format.
        if (!PlayerPrefs.HasKey(START_DATE))
        {
            _startDate = DateTime.UtcNow.ToString();            
            PlayerPrefs.SetString(START_DATE, _startDate);
            PlayerPrefs.Save();
        }
        else
        {
            _startDate = PlayerPrefs.GetString(START_DATE);
        }

        // A JSON list is replaced only when a non-empty string is stored. JSON that parses to null
        // yields an empty list, and a missing key keeps whatever list the field already holds.
        string gemTypesString = PlayerPrefs.GetString(GEM_TYPES_SEEN, null);
        if (!string.IsNullOrEmpty(gemTypesString))
        {
            var gemTypes = JsonUtility.FromJson<eGemTypeCollection>(gemTypesString);
            _gemTypesSeen = gemTypes != null ? gemTypes.EGemTypes : new List<eGemType>();
        }
        string bonusGemTypesString = PlayerPrefs.GetString(BONUS_GEM_TYPES_SEEN, null);
        if (!string.IsNullOrEmpty(bonusGemTypesString))
        {
            var bonusGemTypes = JsonUtility.FromJson<eGemBonusTypeCollection>(bonusGemTypesString);
            _eGemBonusTypesSeen = bonusGemTypes != null ? bonusGemTypes.EGemBonusTypes : new List<eGemBonusType>();
        }

        string ftueEvents = PlayerPrefs.GetString(FTUE_EVENTS_SEEN, null);
        if (!string.IsNullOrEmpty(ftueEvents))
        {
            var events = JsonUtility.FromJson<ftueEventCollection>(ftueEvents);
            _ftueEventsSeen = events != null ? events.FtueEvents : new List<FTUE.FtueEventDescriptor>();
        }

        string challengeParticipating = PlayerPrefs.GetString(CHALLENGE_PARTICIPATION_HISTORY, null);
        if (!string.IsNullOrEmpty(challengeParticipating))
        {
            var challenges = JsonUtility.FromJson<ChallengeCollection>(challengeParticipating);
            _challengeParticipationHistory = challenges != null
                ? challenges.ChallengeIds
                : new List<string>();
        }

        string gotChallengeReward = PlayerPrefs.GetString(CHALLENGE_BONUS_REWARD_IDS, null);
        if (!string.IsNullOrEmpty(gotChallengeReward))
        {
            var challengerewards = JsonUtility.FromJson<ChallengeRewardCollection>(gotChallengeReward);
            _bonusChallengeRewardIdsClaimed = challengerewards != null
                ? challengerewards.ChallengeRewardIds
                : new List<string>();

        }

        // LoadResults goes through SetGameResult and AddPlayoffGameResult, so each restored entry
        // is also written back to PlayerPrefs and triggers a sync.
        LoadResults();

        LoadPurchasedSpecialOffers();
    }

    /// <summary>
    /// Returns true once map 0 has at least one regular-season WIN in _gameResults.
    /// </summary>
    public bool DidCompleteTutorialLeague()
    {
        if (GetTotalRegularSeasonWinsForMap(0) == 0)
        {
            if (hiUnlockedMapIdx == 0)
            {
                return false;
            }
            else if (hiUnlockedMapIdx > 0)
            {
                return false;
            }
        }

        return true;
    }
    
    /// <summary>
    /// Loads the stored lifetime totals. When both are 0, which is also what missing keys give,
    /// they are recomputed from the per-map results by CalculateTotalLifetimeWinsLoses. Recomputed
    /// values are persisted only on the next SaveUserInfo.
    /// </summary>
    private void SetLifetimeWinLoss()
    {
	    lifetimeWins = PlayerPrefs.GetInt(LIFETIME_WINS , 0);
	    lifetimeLoses = PlayerPrefs.GetInt(LIFETIME_LOSES , 0);
	    if (lifetimeWins == 0 && lifetimeLoses == 0) // user may have never saved lifetime stats. force counting wins/loses and save the for the future
	    {
		    var counts = CalculateTotalLifetimeWinsLoses();
		    lifetimeWins = counts[0];
		    lifetimeLoses = counts[1];
	    }
    }

    /// <summary>
    /// Writes the scalar profile fields, including the lifetime totals, flushes PlayerPrefs, then
    /// asks the sync manager to upload. JSON lists, results, roster and lineup have their own save
    /// methods, and sound settings are written by their setters.
    /// </summary>
    public void SaveUserInfo()
    {
        Debug.Log("COINS SaveUserInfo:::!!!!::!:!:!:!:!: " + coins);

        PlayerPrefs.SetInt(UserInfo.HI_UNLOCKED_MAP_IDX, hiUnlockedMapIdx);

        PlayerPrefs.SetInt(UserInfo.COINS_ID, coins);
        PlayerPrefs.SetInt(UserInfo.GEMS_ID, gems);
        PlayerPrefs.SetInt(UserInfo.XP_ID, xp);
        PlayerPrefs.SetInt(UserInfo.LEVEL_XP_ID, levelXp);
        PlayerPrefs.SetInt(UserInfo.WINS, wins);
        PlayerPrefs.SetInt(UserInfo.LOSSES, losses);
        PlayerPrefs.SetInt(UserInfo.LIFETIME_WINS, lifetimeWins);
        PlayerPrefs.SetInt(UserInfo.LIFETIME_LOSES, lifetimeLoses);
        PlayerPrefs.SetInt(UserInfo.NUMBER_OF_LOCKERS_WON, numberOfLockersWon);
        PlayerPrefs.SetString(UserInfo.USERNAME, _userName);
        PlayerPrefs.SetString(UserInfo.LOGO, _userLogoName);
        PlayerPrefs.SetString(UserInfo.COLOR, _userColorName);
        PlayerPrefs.SetInt(UserInfo.TOS_VER_ACCEPTED, _tosVerAccepted);
        PlayerPrefs.SetInt(UserInfo.TEAM_NAME_CHANGE_COUNT, _teamNameChangeCount);
        PlayerPrefs.SetInt(UserInfo.PLAYOFF_REWARD_HAS_DISTRIBUTED, _playoffRewardHasDistributed);
        
        PlayerPrefs.Save();

        Game.syncManager.SaveData("UserInfo - SaveUserInfo");
    }

    /// <summary>
    /// Stores a single result as JSON, replacing any earlier one. GetPersistedMatchupGameResult
    /// returns null when the stored string is null or empty, and deserializes it otherwise.
    /// </summary>
    public void PersistMatchupGameResult(MatchupGameResult result)
    {
        var resultAsJson = JsonUtility.ToJson(result);
        PlayerPrefs.SetString(MATCHUP_GAME_RESULT, resultAsJson);
        PlayerPrefs.Save();
    }

    public MatchupGameResult GetPersistedMatchupGameResult()
    {
        var resultAsJson = PlayerPrefs.GetString(MATCHUP_GAME_RESULT);
        return string.IsNullOrEmpty(resultAsJson) ? null : JsonUtility.FromJson<MatchupGameResult>(resultAsJson);
    }

    public void ClearPersistedMatchupGameResult()
    {
        PlayerPrefs.SetString(MATCHUP_GAME_RESULT, null);
        PlayerPrefs.Save();
    }

    /* Context: A game that is an ongoing match-up game (ie, score is 0-0 at best-of-5, tracking results for each game)
     * needs to store and persist indication of game status (win, loss, pending) to ensure runs that are interrupted
     * by closing and re-opening the app contain complete data.
     * 
     * For regular season match-up games, store the result against the mapId and gameId for that match-up
     */
	public void SetGameResult(int mapId, int gameId, GameInfo.eResult result)
	{
	    // Grows the outer list until mapId is a valid index, then pads the map's list with
	    // PENDING. Example: with an empty list, SetGameResult(1, 2, WIN) adds two map lists, pads
	    // map 1 with three PENDING entries, then overwrites index 2, giving [PENDING, PENDING,
	    // WIN].
	    while (_gameResults.Count < mapId + 1)
	    {
	        _gameResults.Add(new List<GameInfo.eResult>());
	    }

	    while (_gameResults[mapId].Count < gameId + 1)
	    {
	        _gameResults[mapId].Add(GameInfo.eResult.PENDING);
	    }

	    _gameResults[mapId][gameId] = result;

		// Every call rewrites all regular-season results and triggers a sync, not just the changed
		// entry.
		SaveResults();		
	}

    /* Context: A game that is an ongoing match-up game (ie, score is 0-0 at best-of-5, tracking results for each game)
     * needs to store and persist indication of game status (win, loss, pending) to ensure runs that are interrupted
     * by closing and re-opening the app contain complete data.
     * 
     * For playoff regular season match-up games, store the result against the mapId, gameId for that match-up and nth attempt at SAME match-up. 
     * 
     * Second dimension so length of list is greater than 1. For example...
     * 
     * With multiple attempts in a playoff match-up, store eGame.eResult for each attempt
       [mapId][regularSeasonGameId][gameAtMatchUpAttemptNumberResult]
        
       map_id_0
           gameId_0
               attemptId_0 = eGame result ;
               attemptId_1 = eGame result; 
           gameId_1
               attemptId_0 = eGame result ; 
               attemptId_1 = eGame result;
               attemptId_2 = eGame result;
               ...
               attemptId_5 = eGame result;
           gameId_2
               attemptId_0 = eGame result ;
               ...
               attemptId_7 = eGame result;
       map_id_1
           gameId_0
               attemptId_0 = eGame result ;
               attemptId_1 = eGame result;
           gameId_1
               AttemptId_0 = eResult.WIN ;  
               AttemptId_1 = eResult.LOSS;  
               AttemptId_2 = eResult.WIN;  
           gameId_2
               AttemptId_0 = eGame result ;  
               ...
               AttemptId_7 = eGame result;  
     *
    */
    public void AddPlayoffGameResult(int mapId, int gameId, GameInfo.eResult result)
	{
		// Count(x => true) is the LINQ count over all items and equals the list's Count. The outer
		// lists grow as in SetGameResult, but new game slots start as empty attempt lists instead
		// of PENDING.
		while (_playoffGameResults.Count(x => true) < mapId + 1)
		{
			_playoffGameResults.Add(new List<List<GameInfo.eResult>>());
        }
        
		while (_playoffGameResults[mapId].Count(x => true) < gameId + 1)
	    {
			_playoffGameResults[mapId].Add(new List<GameInfo.eResult>());
	    }

        Debug.Log(string.Format("AddPlayoffGameResult ---- Adding result {0} in map: {1} in game: {2}", result
            .ToString(), mapId.ToString(), gameId.ToString()));
        // Attempts are appended, never overwritten. Example: two calls for map 1 game 0, with LOSS
        // then WIN, leave [LOSS, WIN] there, and IsPlayoffGameWon(1, 0) becomes true.
        _playoffGameResults[mapId][gameId].Add(result);
		
		// As with SetGameResult, each call rewrites every playoff result and triggers a sync.
		SavePlayoffResults();		
	}
    	
	/// <summary>
	/// Does nothing when no playoff results exist or mapId is beyond the stored maps. Otherwise it
	/// deletes PlayerPrefs keys for the map, replaces its in-memory list with an empty one and
	/// writes 0 to the playoff map count key. PlayerPrefs.Save is not called here.
	/// </summary>
	public void ClearPlayoffGameResultsForMap(int mapId)
	{		
		if (_playoffGameResults != null && _playoffGameResults.Count(x => true) > 0)
		{
			if (mapId + 1 > _playoffGameResults.Count)
			{
				return;
			}
			
			for (int gameAttempt = 0; gameAttempt < (_playoffGameResults[mapId].Count(x => true)); gameAttempt++)
			{
				var gamesAttemptList = _playoffGameResults[mapId];
				for (int result = 0; result < gamesAttemptList.Count(x => true); result++)
				{
					PlayerPrefs.DeleteKey(UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameAttempt.ToString()  +  "_" + result.ToString());
				}
				PlayerPrefs.DeleteKey(UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" + gameAttempt.ToString());
			}
			
			_playoffGameResults[mapId] = new List<List<GameInfo.eResult>>();
		    PlayerPrefs.SetInt(UserInfo.PLAYOFF_GAME_RESULT_NUM_MAPS, 0);
		}
	}

	/// <summary>
	/// Returns PENDING for any map or game index beyond the stored data, so callers can ask about
	/// games that have not been played.
	/// </summary>
	public GameInfo.eResult GetGameResult(int mapId, int gameId)
	{
	    if (mapId + 1 > _gameResults.Count)
	    {
	        return GameInfo.eResult.PENDING;
        }
        if (gameId + 1 > _gameResults[mapId].Count)
        {
            return GameInfo.eResult.PENDING;
        }

        return _gameResults[mapId][gameId];
    }

    /// <summary>
    /// Rebuilds both result structures from PlayerPrefs. For each saved map, regular results are
    /// read in gameId order until the first missing key. Playoff games are read until the first
    /// missing attempt-count key. Within a game, every attempt index up to the stored count is
    /// tried, and any index whose key is missing is skipped.
    /// </summary>
    public void LoadResults()
    {
        int numMaps = PlayerPrefs.GetInt(UserInfo.GAME_RESULT_NUM_MAPS, 0);
        int numPlayOffMaps = PlayerPrefs.GetInt(UserInfo.PLAYOFF_GAME_RESULT_NUM_MAPS, 0);

        for (int mapId = 0; mapId < numMaps; mapId++)
        {
            for (int gameId = 0; gameId < int.MaxValue; gameId++)
            {
                if (!PlayerPrefs.HasKey(UserInfo.GAME_RESULT + mapId.ToString() + "_" + gameId.ToString()))
                {
                    break;
                }

                int result = PlayerPrefs.GetInt(UserInfo.GAME_RESULT + mapId.ToString() + "_" + gameId.ToString(), -1);
                // A stored negative value, or the -1 default, is clamped to 0 before the cast to
                // eResult.
                GameInfo.eResult matchUpResult = (GameInfo.eResult) (result < 0 ? 0 : result);
                SetGameResult(mapId, gameId, matchUpResult);
            }
        }

        for (int mapId = 0; mapId < numPlayOffMaps; mapId++)
        {
            for (int gameId = 0; gameId < int.MaxValue; gameId++)
            {
                if (!PlayerPrefs.HasKey(UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" +
                                        gameId.ToString()))
                {
                    Debug.Log(string.Format("LoadResults ---- No more playoff games for map: {0} at game index: {1}",
                        mapId.ToString(), gameId.ToString()));
                    break;
                }

                var numMatchUpAttemptsForGame =
                    PlayerPrefs.GetInt(
                        UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" + gameId.ToString(),
                        0);
	            Debug.Log(string.Format("LoadResults ---- {0} Game attempts in Map: {1}, Game: {2}", numMatchUpAttemptsForGame.ToString(), mapId.ToString(), gameId.ToString()));

                for (int matchUpAttemptIndex = 0;
                    matchUpAttemptIndex < numMatchUpAttemptsForGame;
                    matchUpAttemptIndex++)

	            {	
		            Debug.Log(string.Format("LoadResults ---- Trying to get Game REsult for Game Attempt Index: {0}", matchUpAttemptIndex));
		            
		            
		            if (!PlayerPrefs.HasKey(UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() + "_" +
						matchUpAttemptIndex.ToString()))
            		{
		            Debug.Log(string.Format("LoadResults ---- No more game attempts  FOR KEY: {0}", UserInfo
			            .PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() + "_" + matchUpAttemptIndex
			            .ToString()));
                    Debug.Log(string.Format("LoadResults ---- No more game attempts in game: {0} for map: {1}. at index: {2}",
						gameId.ToString(), mapId.ToString(), matchUpAttemptIndex.ToString()));
		            // Skips only this attempt; later attempt indexes of the same game are still
		            // read.
		            continue;
            		}
                    int matchUpResultForSingleGameAttempt =
                        PlayerPrefs.GetInt(
                            UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() + "_" +
                            matchUpAttemptIndex.ToString(), -1);
	                Debug.Log(string.Format("LoadResults ---- RESULT: {3} for game attempt in game: {0} for map: {1}. at index: {2}", gameId.ToString(), mapId.ToString(), matchUpAttemptIndex.ToString(), matchUpResultForSingleGameAttempt.ToString()));
                    
	                GameInfo.eResult matchUpAttemptResult =
                        (GameInfo.eResult) (matchUpResultForSingleGameAttempt < 0 ? 0 : matchUpResultForSingleGameAttempt);
                    AddPlayoffGameResult(mapId, gameId, matchUpAttemptResult);
                }
            }
        }
    }

    /// <summary>
    /// Writes the map count and every [map][game] result under its RSLT_ key, then flushes and
    /// syncs. LoadResults reads back the same layout.
    /// </summary>
    public void SaveResults()
    {
		PlayerPrefs.SetInt(UserInfo.GAME_RESULT_NUM_MAPS, _gameResults.Count);

	    for (int mapId = 0; mapId < _gameResults.Count; mapId++)
	    {
	        for (int gameId = 0; gameId < _gameResults[mapId].Count; gameId++)
	        {
	            PlayerPrefs.SetInt(UserInfo.GAME_RESULT + mapId.ToString() + "_" + gameId.ToString(), (int)GetGameResult(mapId, gameId));
	        }
	    }

	    PlayerPrefs.Save();

		Game.syncManager.SaveData("UserInfo - SaveResults");
	}

    /* Save playoff and match-up game results against map ID and match-up attempt*/
    public void SavePlayoffResults()
    {
        // Writes the map count, then for each game its attempt count and each attempt result,
        // using the keys LoadResults expects. The Debug.Log calls only trace the keys and values
        // being written.
        Debug.Log(string.Format("SavePlayoffResults ---- settings count:{0} for key: {1}", _playoffGameResults.Count,
            UserInfo.PLAYOFF_GAME_RESULT_NUM_MAPS));
	    PlayerPrefs.SetInt(UserInfo.PLAYOFF_GAME_RESULT_NUM_MAPS, _playoffGameResults.Count(x => true));

	    for (int mapId = 0; mapId < _playoffGameResults.Count(x => true); mapId++)
	    {
            Debug.Log(string.Format("SavePlayoffResults ---- GAME COUNT : {0}", _playoffGameResults[mapId].Count));
		    for (int gameId = 0; gameId < _playoffGameResults[mapId].Count(x => true); gameId++)
	        {
		        Debug.Log(string.Format("SavePlayoffResults ---- SETTING GAME COUNT : {0} FOR KEY: {1}", _playoffGameResults[mapId][gameId].Count, UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" + gameId.ToString()));
		        PlayerPrefs.SetInt(UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" + gameId.ToString(), _playoffGameResults[mapId][gameId].Count(x => true));
                Debug.Log(string.Format("SavePlayoffResults ---- GAme Attempt count: {0}", _playoffGameResults[mapId][gameId].Count));
                for (int gameAttempt = 0; gameAttempt < _playoffGameResults[mapId][gameId].Count(x => true); gameAttempt++)
                {
                    GameInfo.eResult result = _playoffGameResults[mapId][gameId][gameAttempt];
                    Debug.Log(string.Format("SavePlayoffResults ---- SETTING GAME RESULT : {0} FOR KEY: {1}", (int)result, UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() + "_" + gameAttempt.ToString()));
                    PlayerPrefs.SetInt(UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() + "_" + gameAttempt.ToString(), (int)result);
                }
	        }
	    }

        Debug.Log("SavePlayoffResults ---- SAVING PLAYOFF RESULTS NOW");
        PlayerPrefs.Save();

		Game.syncManager.SaveData("UserInfo - SavePlayoffResults");
	}

    /// <summary>
    /// Counts WIN entries in the map's regular-season list. Returns 0 when there are no results at
    /// all or mapId is beyond them.
    /// </summary>
    public int GetTotalRegularSeasonWinsForMap(int mapId)
    {
		if (_gameResults != null && _gameResults.Count(x => true) > 0)
		{
			if (mapId + 1 > _gameResults.Count)
			{
				return 0;
			}
			return _gameResults[mapId].Sum(x => x == GameInfo.eResult.WIN ? 1 : 0);
		}

		return 0;
    }

	/// <summary>
	/// Returns a two-item list, with wins at index 0 and losses at index 1, summed over regular and
	/// playoff results for maps 1 through mapSchedules.Count - 1. Example: map 1 with regular [WIN,
	/// LOSS] and playoff attempts [[WIN]] gives {2, 1}.
	/// </summary>
	public List<int> CalculateTotalLifetimeWinsLoses()
	{
		List<int> winsLoses = new List<int>() {0, 0};
		for (int i = 1; i < Game.mapScheduleManager.mapSchedules.Count; i++) // game map indexes start at 1
		{
			winsLoses[0] += GetTotalRegularSeasonWinsForMap(i);
			winsLoses[0] += GetTotalPlayoffWinsForMap(i);

			winsLoses[1] += GetTotalRegularSeasonLossesForMap(i);
			winsLoses[1] += GetTotalPlayoffLossesForMap(i);
		}

		return winsLoses;
	}

	public int GetTotalRegularSeasonLossesForMap(int mapId)
	{
		if (_gameResults != null && _gameResults.Count(x => true) > 0)
		{
			if (mapId + 1 > _gameResults.Count)
			{
				return 0;
			}
			return _gameResults[mapId].Sum(x => x == GameInfo.eResult.LOSS ? 1 : 0);
		}

		return 0;
	}

	/// <summary>
	/// Only WIN and LOSS change the totals; any other result, such as PENDING, is ignored. The
	/// change stays in memory until SaveUserInfo writes it.
	/// </summary>
	public void IncrementLifetimeWinLose (GameInfo.eResult gameResult)
	{
		if (gameResult == GameInfo.eResult.WIN)
		{
			lifetimeWins++;
		}
		else if (gameResult == GameInfo.eResult.LOSS)
		{
			lifetimeLoses++;
		}
	}

	/// <summary>
	/// True when any recorded attempt of that playoff game is a WIN, however many losses came
	/// before it. False when the map or game has no entry; the foreach returns on the first WIN it
	/// meets.
	/// </summary>
	public bool IsPlayoffGameWon(int mapId, int gameId)
	{
		if (_playoffGameResults != null && _playoffGameResults.Count(x => true) > 0)
		{
			if (mapId + 1 > _playoffGameResults.Count)
			{
				return false;
			}
			if (gameId + 1 > _playoffGameResults[mapId].Count(x => true))
			{
				return false;
			}
			foreach (var gameResult in _playoffGameResults[mapId][gameId].Where(gameResult => gameResult == GameInfo.eResult.WIN))
			{
				return true;
			}
			return false;
		}

		return false;
	}

    /// <summary>
    /// Counts WIN results across every attempt of every playoff game on the map, so a game lost and
    /// then won contributes one win and one loss. Example: attempts [[WIN, LOSS], [WIN]] give 2.
    /// </summary>
    public int GetTotalPlayoffWinsForMap(int mapId)
    {
        if (_playoffGameResults != null && _playoffGameResults.Count(x => true) > 0)
        {
			if (mapId + 1 > _playoffGameResults.Count)
			{
				return 0;
			}
			var playoffGameAttemptResultsForMap =
                _playoffGameResults[mapId];
        	
			int numGameAttemptWinsForMap = 0;

            foreach (var playoffGameAttemptResult in playoffGameAttemptResultsForMap)
            {
                foreach (var result in playoffGameAttemptResult)
                {
                    if (result == GameInfo.eResult.WIN)
                    {
                        numGameAttemptWinsForMap++;
                    }
                }
            }

            return numGameAttemptWinsForMap;
        }

        return 0;
    }

    /// <summary>
    /// Mirror of GetTotalPlayoffWinsForMap that counts LOSS results instead; for attempts [[WIN,
    /// LOSS], [WIN]] it gives 1.
    /// </summary>
    public int GetTotalPlayoffLossesForMap(int mapId)
    {
	    if (_playoffGameResults != null && _playoffGameResults.Count(x => true) > 0)
	    {
		    if (mapId + 1 > _playoffGameResults.Count)
		    {
			    return 0;
		    }
		    var playoffGameAttemptResultsForMap =
			    _playoffGameResults[mapId];
        	
		    int numGameAttemptLossesForMap = 0;

		    foreach (var playoffGameAttemptResult in playoffGameAttemptResultsForMap)
		    {
			    foreach (var result in playoffGameAttemptResult)
			    {
				    if (result == GameInfo.eResult.LOSS)
				    {
					    numGameAttemptLossesForMap++;
				    }
			    }
		    }

		    return numGameAttemptLossesForMap;
	    }

	    return 0;
    }

    /// <summary>
    /// Builds a new roster with one rarity-0 player for each value of ePosType. The goalie is drawn
    /// with the Puck gem type, and each skater is drawn from the gem types still left in gemTypes.
    /// All players start at level 0 with InitValues(1, 1, 1), and the roster is saved once at the
    /// end.
    /// </summary>
    public void CreateStartingLineup()
    {
	    var gemTypes = new List<eGemType>
	    {
		    eGemType.PuckHandling,
		    eGemType.Sniper,
		    eGemType.Passing,
		    eGemType.Defense,
		    eGemType.Toughness
	    };

        foreach (var pos in (PlayerInfo.ePosType[])Enum.GetValues(typeof(PlayerInfo.ePosType)))
	    {
		    PlayerInfo rosterInfo;
		    if (pos == PlayerInfo.ePosType.G)
		    {
			    rosterInfo = Game.playerDB.GetRandomPlayerOfPosRarityAndGemtype(pos, 0, eGemType.Puck).Clone();
		    }
		    else
		    {
			    rosterInfo = Game.playerDB.GetRandomPlayerOfPosRarityAndAvailableGemtypes(pos, 0, gemTypes).Clone();
			    // Removing the drawn player's gem type shrinks the pool, so the next skater is
			    // drawn without it.
			    gemTypes.Remove(rosterInfo._gemType);
		    }

            Debug.Log("CreateStartingLineup - signup pos : " + rosterInfo._posType + " and gem type: " + rosterInfo._gemType + " with player: [" + rosterInfo._idx + "] " + rosterInfo._lastName);

            rosterInfo._level = 0;
            rosterInfo.InitValues(1, 1, 1);
            AddPlayerToRoster(rosterInfo);
        }
        SaveRoster();
    }

    /// <summary>
    /// A stored roster size of 0, as on a fresh install, creates the starting lineup instead of
    /// reading slots. Otherwise each slot's player idx is looked up in Game.playerDB and cloned. A
    /// slot is skipped when it has no idx, the idx is unknown to the database, or the player has no
    /// stored level.
    /// </summary>
    public void LoadRoster()
    {
        int rosterSize = PlayerPrefs.GetInt(ROSTER_SIZE_ID, 0);
        if (rosterSize == 0)
        {
            CreateStartingLineup();
        }
        else
        {
            for (int r = 0; r < rosterSize; r++)
            {
                int idx = PlayerPrefs.GetInt(UserInfo.ROSTER_IDX_ID + r.ToString(), -1);
                if (idx >= 0)
                {
                    if (Game.playerDB.HasPlayerIdx(idx))
                    {
                        PlayerInfo info = Game.playerDB.GetPlayerByIdx(idx).Clone();
                        if (info != null)
                        {
                            int level = PlayerPrefs.GetInt(UserInfo.ROSTER_LEVEL_ID + info._idx.ToString(), -1);
                            if (level >= 0)
                            {
                                info._level = level;
                                info.currentPosType = info._posType;
                                info.InitValues(1, 1, 1);
                                AddPlayerToRoster(info);
                            }
                        }
                    }
                }
            }
        }

        // Any position still missing from _rosterByPos gets a default rarity-0 player picked by a
        // fixed gem type per position, so a position absent from the loaded data still receives a
        // player.
        foreach (var pos in (PlayerInfo.ePosType[])Enum.GetValues(typeof(PlayerInfo.ePosType)))
        {
            if (!_rosterByPos.ContainsKey(pos))
            {
                var gemType = eGemType.PuckHandling;
                switch (pos)
                {
                    case PlayerInfo.ePosType.C:
                        gemType = eGemType.PuckHandling;
                        break;
                    case PlayerInfo.ePosType.LW:
                        gemType = eGemType.Sniper;
                        break;
                    case PlayerInfo.ePosType.RW:
                        gemType = eGemType.Passing;
                        break;
                    case PlayerInfo.ePosType.LD:
                        gemType = eGemType.Defense;
                        break;
                    case PlayerInfo.ePosType.RD:
                        gemType = eGemType.Toughness;
                        break;
                    case PlayerInfo.ePosType.G:
                        gemType = eGemType.Puck;
                        break;
                }
                PlayerInfo info = Game.playerDB.GetPlayerOfPosRarityAndGemtype(pos, 0, gemType).Clone();
                AddPlayerToRoster(info);
                info._level = 0;
                info.InitValues(1, 1, 1);
            }
        }

        // Card counts come from LVL_NUM plus the player idx and default to 1 when nothing is
        // stored. Counts already set by AddPlayerToRoster are overwritten with the stored value.
        foreach (var info in _roster)
        {
            if (!_rosterCardCount.ContainsKey(info._idx))
            {
                _rosterCardCount.Add(info._idx, PlayerPrefs.GetInt(UserInfo.ROSTER_CARDCOUNT_ID + info._idx.ToString(), 1));
            }
            else
            {
                _rosterCardCount[info._idx] = PlayerPrefs.GetInt(UserInfo.ROSTER_CARDCOUNT_ID + info._idx.ToString(), 1);
            }
        }
    }

    /// <summary>
    /// Writes the slot-ordered player ids, one level per player and every card count, then flushes
    /// and syncs. Slot keys beyond the current size keep older values, but LoadRoster reads only up
    /// to RSTR_SZ.
    /// </summary>
    public void SaveRoster()
    {
        int rosterSize = _roster.Count;
        PlayerPrefs.SetInt(UserInfo.ROSTER_SIZE_ID, rosterSize);
        for (int r = 0; r < rosterSize; r++)
        {
            PlayerPrefs.SetInt(UserInfo.ROSTER_IDX_ID + r.ToString(), _roster[r]._idx);
            PlayerPrefs.SetInt(UserInfo.ROSTER_LEVEL_ID + _roster[r]._idx.ToString(), _roster[r]._level);
        }

        foreach (var card in _rosterCardCount)
        {
            PlayerPrefs.SetInt(UserInfo.ROSTER_CARDCOUNT_ID + card.Key.ToString(), card.Value);
        }

        PlayerPrefs.Save();
		Game.syncManager.SaveData("UserInfo - SaveRoster");
	}

	public bool IsPlayerInRoster(int idx)
	{
        return GetRosterPlayerByIdx(idx) != null;
	}

    /// <summary>
    /// Returns an array indexed by player idx across the whole database, with true where that idx
    /// is in the roster. It calls through Game.userInfo rather than this instance, and each entry
    /// is a linear roster search.
    /// </summary>
    public bool[] GetPlayersOwned()
    {
        bool[] playersOwned = new bool[Game.playerDB._database.players.Length];
        for(int i = 0; i < playersOwned.Length; i++)
        {
            playersOwned[i] = Game.userInfo.IsPlayerInRoster(i);
        }
        return playersOwned;
    }

    /// <summary>
    /// True when the roster has more players than there are lineup entries and fewer than 9 players
    /// in total.
    /// </summary>
    public bool isSubstitutePlayerAvailable()
    {
        if (_roster != null && _lineup != null && _roster.Count > _lineup.Count && _roster.Count < 9) //Max win size = 9
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the idx of the first roster player, in roster order, whose card count reaches the
    /// cards GetUpgradeCardInfo requires for its rarity and current level. Returns -1 when none
    /// qualifies or the roster holds 9 or more players.
    /// </summary>
    public int IsUpgradeAvailable()
    {
        if (_roster != null && _lineup != null  && _roster.Count < 9) //Max win size = 9
        {
            foreach (var roseterPlayer in _roster)
            {
                bool isEnough = Game.userInfo.GetRosterCardCount(roseterPlayer._idx) >= Game.playerDB.GetUpgradeCardInfo(roseterPlayer._cardRarity, Mathf.FloorToInt(roseterPlayer._level)).cards;
                if (isEnough)
                {
                    return roseterPlayer._idx;
                }
                    
            }
        }
        return -1;
    }

    /// <summary>
    /// Linear search by player idx; returns null when the player is not in the roster.
    /// </summary>
    public PlayerInfo GetRosterPlayerByIdx(int idx)
	{
        PlayerInfo result = _roster.Find(r => r._idx == idx);
        if (result != null)
		{
			return result;
		}
		return null;
	}

	/// <summary>
	/// Adding a player already in the roster only raises its card count: adding the same player
	/// three times leaves one roster entry with a count of 3. A new player is appended to _roster
	/// and to its position bucket, which is then re-sorted by ascending level, and it starts with a
	/// count of 1. In both cases the card screen is flagged for relayout.
	/// </summary>
	public void AddPlayerToRoster(PlayerInfo playerInfo)
	{      
        playerInfo.currentPosType = playerInfo._posType;
        if (IsPlayerInRoster(playerInfo._idx))
		{
            if (!_rosterCardCount.ContainsKey(playerInfo._idx))
            {
                _rosterCardCount.Add(playerInfo._idx, 1);
            }
            else
            {
                _rosterCardCount[playerInfo._idx]++;
            }
        }
		else
		{
			_roster.Add(playerInfo);

			if (!_rosterByPos.ContainsKey(playerInfo._posType))
			{
				_rosterByPos.Add(playerInfo._posType, new List<PlayerInfo>());
			}

			_rosterByPos[playerInfo._posType].Add(playerInfo);
			_rosterByPos[playerInfo._posType].Sort(delegate (PlayerInfo p1, PlayerInfo p2)
			{
				return p1._level.CompareTo(p2._level);
			});

            if (!_rosterCardCount.ContainsKey(playerInfo._idx))
            {
                _rosterCardCount.Add(playerInfo._idx, 1);
            }
        }
        Game.instance.UICardScreenGridNeedsRelayout = true;
	}

    /// <summary>
    /// Returns 0 for a player that was never added.
    /// </summary>
    public int GetRosterCardCount(int cardIdx)
    {
        if (_rosterCardCount.ContainsKey(cardIdx))
        {
            return _rosterCardCount[cardIdx];
        }
        return 0;
    }

    /// <summary>
    /// Sets the count without checking roster membership and without persisting it; SaveRoster
    /// writes it later.
    /// </summary>
    public void SetRosterCardCount(int cardIdx, int count)
    {
        if (!_rosterCardCount.ContainsKey(cardIdx))
        {
            _rosterCardCount.Add(cardIdx, count);
        }
        else
        {
            _rosterCardCount[cardIdx] = count;
        }
        Game.instance.UICardScreenGridNeedsRelayout = true;
    }

    /// <summary>
    /// Raises the roster player's level by one and returns the new level, or -1 when the idx is not
    /// in the roster. The change stays in memory until SaveRoster, and the position bucket is not
    /// re-sorted.
    /// </summary>
    public int IncrementRosterPlayerLevel(int playerIdx)
    {
        var player = _roster.FirstOrDefault(x => x._idx == playerIdx);
        if (player == null)
        {
            return -1;
        }

        player._level++;
        return player._level;
    }
        
	/// <summary>
	/// Creates an empty bucket for a position that has none. The list returned is the live bucket,
	/// not a copy.
	/// </summary>
	public List<PlayerInfo> GetRosterPlayersByPos(PlayerInfo.ePosType pos)
	{
        if (!_rosterByPos.ContainsKey(pos))
		{
            _rosterByPos.Add(pos, new List<PlayerInfo>());
		}
        return _rosterByPos[pos];
    }

    /// <summary>
    /// Concatenates the buckets of every forward position and creates empty ones where missing. The
    /// result is a new list, but its items are the live roster objects.
    /// </summary>
    public List<PlayerInfo> GetForwardRosterPlayers()
    {
        var forwardRosterPlayers = new List<PlayerInfo>();
        var forwardPositions = PlayerInfo.GetForwardPositions();

        foreach (var forwardPosition in forwardPositions)
        {
            if (!_rosterByPos.ContainsKey(forwardPosition))
            {
                _rosterByPos.Add(forwardPosition, new List<PlayerInfo>());
            }
            forwardRosterPlayers.AddRange(_rosterByPos[forwardPosition]);
        }

        return forwardRosterPlayers;
    }

    /// <summary>
    /// Same as GetForwardRosterPlayers over the defensive positions, with the same side effect of
    /// creating missing buckets.
    /// </summary>
    public List<PlayerInfo> GetDefensivePlayers()
    {
        var defensivePlayers = new List<PlayerInfo>();
        var defensivePositions = PlayerInfo.GetDefensePositions();
        foreach (var defensivePosition in defensivePositions)
        {
            if (!_rosterByPos.ContainsKey(defensivePosition))
            {
                _rosterByPos.Add(defensivePosition, new List<PlayerInfo>());
            }
            defensivePlayers.AddRange(_rosterByPos[defensivePosition]);
        }

        return defensivePlayers;
    }

    /// <summary>
    /// Same pattern over the goalie positions.
    /// </summary>
    public List<PlayerInfo> GetGoaliePlayers()
    {
        var goalies = new List<PlayerInfo>();
        var goaliePositions = PlayerInfo.GetGoaliePositions();

        foreach (var goaliePosition in goaliePositions)
        {
            if (!_rosterByPos.ContainsKey(goaliePosition))
            {
                _rosterByPos.Add(goaliePosition, new List<PlayerInfo>());
            }
            goalies.AddRange(_rosterByPos[goaliePosition]);
        }

        return goalies;
    }

    /// <summary>
    /// Rebuilds the lineup from the LNUP_ keys, taking each player from the roster by idx and
    /// setting its currentPosType to the slot. The roster must already be loaded, because players
    /// are looked up there.
    /// </summary>
    public void LoadLineup()
    {
        _lineup.Clear();
        foreach (var pos in (PlayerInfo.ePosType[])Enum.GetValues(typeof(PlayerInfo.ePosType)))
        {
            if (!_lineup.ContainsKey(pos))
            {
                // A missing key gives -1, which matches no roster player, so that slot is left for
                // FillEmptyLineupSlots.
                PlayerInfo rosterInfo = GetRosterPlayerByIdx(PlayerPrefs.GetInt(UserInfo.LINEUP_ID + pos.ToString(), -1));
                if (rosterInfo != null)
                {
                    rosterInfo.currentPosType = pos;
                    _lineup.Add(pos, rosterInfo);
                }
            }
        }
        FillEmptyLineupSlots();
    }

    /// <summary>
    /// Puts intoLineup into outOfLineup's slot. outOfLineup keeps its currentPosType, and nothing
    /// is saved here.
    /// </summary>
    public void SwapLineupPlayers(PlayerInfo intoLineup, PlayerInfo outOfLineup)
    {
        intoLineup.currentPosType = outOfLineup.currentPosType;
        _lineup[intoLineup.currentPosType] = intoLineup;
    }

    /// <summary>
    /// Makes sure every position has a key, then fills each empty slot with the first player in
    /// that position's bucket, which the sort makes the lowest level. The lineup is saved only when
    /// at least one slot was filled; a slot stays null when its bucket is empty.
    /// </summary>
    public void FillEmptyLineupSlots()
    {
        bool isSaveLineup = false;
        foreach (var pos in (PlayerInfo.ePosType[])Enum.GetValues(typeof(PlayerInfo.ePosType)))
        {
            if (!_lineup.ContainsKey(pos))
            {
                _lineup.Add(pos, null); // just to make sure all positions have a slot
            }
            // GetRosterPlayersByPos also creates an empty bucket when one is missing, so the
            // lookup does not fail on an absent position.
            if (_lineup.ContainsKey(pos) && _lineup[pos] == null && GetRosterPlayersByPos(pos).Count > 0)
            {
                _lineup[pos] = GetRosterPlayersByPos(pos)[0];
                isSaveLineup = true;
            }
        }

        if (isSaveLineup)
        {
            SaveLineup();
        }
    }

    /// <summary>
    /// Writes each slot's player idx under LNUP_ plus the position name, then flushes and syncs.
    /// </summary>
    public void SaveLineup()
    {
        foreach (var kvp in _lineup)
        {
            PlayerPrefs.SetInt(UserInfo.LINEUP_ID + kvp.Key.ToString(), kvp.Value._idx);
        }
        PlayerPrefs.Save();
		
		Game.syncManager.SaveData("UserInfo - SaveLineUp");
	}

    /// <summary>
    /// coins and gems are plain in-memory values; SaveUserInfo persists them.
    /// </summary>
    public int coins
    {
        get
        {
            return _coins;
        }
        set
        {
            _coins = value;
        }
    }

    public int gems
    {
        get
        {
            return _gems;
        }
        set
        {
            _gems = value;
        }
    }

    public int xp
    {
        get
        {
            return _xp;
        }
        // Only a changed value is stored and submitted to the leaderboard, with no callback. The
        // submission is skipped while the lineup is empty.
        set
        {
            if (value != _xp)
            {
                _xp = value;
                SubmitXPWithLineUpToLeaderboard(null);
            }
        }
    }

    public int levelXp
    {
        get
        {
            return _level_xp;
        }
        set
        {
            _level_xp = value;
        }
    }

    public int wins
    {
        get
        {
            return _wins;
        }
        set
        {
            _wins = value;
        }
    }

	public int losses
	{
		get
		{
			return _losses;
		}
		set
		{
			_losses = value;
		}
	}

	public int lifetimeWins
	{
		get
		{
			return _lifetimeWins;
		}
		private set
		{
			_lifetimeWins = value;
		}
	}

	public int lifetimeLoses
	{
		get
		{
			return _lifetimeLoses;
		}
		private set
		{
			_lifetimeLoses = value;
		}
	}

	public int numberOfLockersWon
	{
		get
		{
			return _numberOfLockersWon;
		}
		set
		{
			_numberOfLockersWon = value;
		}
	}

    public string userName
    {
        get
        {
            return _userName;
        }
        // Writes to PlayerPrefs without calling Save, so the value reaches disk on the next
        // PlayerPrefs.Save elsewhere.
        set
        {
            _userName = value;
            PlayerPrefs.SetString(USERNAME, _userName);
        }
    }

    public string userCityName
    {
        get
        {
            return _userCityName;
        }
    }

    /// <summary>
    /// Returns the stored string parsed as an int. A string that does not parse gives 0, because
    /// TryParse sets its out value to 0 on failure.
    /// </summary>
    public int userLogoName
    {
        get
        {
            int result = 0;
            if (Int32.TryParse(_userLogoName, out result))
            {
                return result;
            }
            return result;
        }
        set
        {
            _userLogoName = value.ToString();
        }
    }

    public int userColorName
    {
        get
        {
            int result = 0;
            if (Int32.TryParse(_userColorName, out result))
            {
                return result;
            }
            return result;
        }
        set
        {
            _userColorName = value.ToString();
        }
    }

    public int musicOff
    {
        get
        {
            return _musicOff;
        }
        // This setter and the ones that follow write and flush PlayerPrefs immediately but do not
        // trigger a sync.
        set
        {
            _musicOff = value;
            PlayerPrefs.SetInt(MUSIC_OFF, _musicOff);
            PlayerPrefs.Save();
        }
    }

    public int soundsOff
    {
        get
        {
            return _soundsOff;
        }
        set
        {
            _soundsOff = value;
            PlayerPrefs.SetInt(SOUNDS_OFF, _soundsOff);
            PlayerPrefs.Save();
        }
    }

    public int tosVerAccepted
    {
        get
        {
            return _tosVerAccepted;
        }
        set
        {
            _tosVerAccepted = value;
            PlayerPrefs.SetInt(TOS_VER_ACCEPTED, _tosVerAccepted);
            PlayerPrefs.Save();
        }
    }

    public int teamNameChangeCount
    {
        get
        {
            return _teamNameChangeCount;
        }
        set
        {
            _teamNameChangeCount = value;
            PlayerPrefs.SetInt(TEAM_NAME_CHANGE_COUNT, _teamNameChangeCount);
            PlayerPrefs.Save();
        }
    }

    public int playoffRewardHasDistributed
    {
        get
        {
            return _playoffRewardHasDistributed;
        }
        set
        {
            _playoffRewardHasDistributed = value;
            PlayerPrefs.SetInt(UserInfo.PLAYOFF_REWARD_HAS_DISTRIBUTED, _playoffRewardHasDistributed);
            PlayerPrefs.Save();
        }
    }

    /// <summary>
    /// Derived from regular wins: 7 wins give 14 points.
    /// </summary>
    public int points
    {
	  get
	  { 
		return _wins * POINTS_PER_WIN; 
	  }
    }

    /// <summary>
    /// Returns a new list of the slot values, so adding to it does not change the lineup; it can
    /// contain null for empty slots.
    /// </summary>
    public List<PlayerInfo> lineup
    {
        get
        {
            List<PlayerInfo> lineupPlayers = new List<PlayerInfo>();
            lineupPlayers.AddRange(_lineup.Values);
            return lineupPlayers;
        }
    }

    /// <summary>
    /// Returns the live roster list, not a copy.
    /// </summary>
    public List<PlayerInfo> roster
    {
        get
        {
            return _roster;
        }
    }

    public int hiUnlockedMapIdx
    {
        get
        {
            return _hiUnlockedMapIdx;
        }
        // Each set writes, flushes and syncs, including the assignment made in LoadUserInfo.
        set
        {
            _hiUnlockedMapIdx = value;
            PlayerPrefs.SetInt(HI_UNLOCKED_MAP_IDX, _hiUnlockedMapIdx);
            PlayerPrefs.Save();

            Game.syncManager.SaveData("UserInfo - Save HiUnlockedMapIdx" + _hiUnlockedMapIdx);
        }
    }

    /// <summary>
    /// Read straight from PlayerPrefs on every get, with -1 when the key is missing. The setter
    /// writes without flushing, so trackNextGame and the clear methods call Save once after setting
    /// all five values.
    /// </summary>
    public int mapOfStartedGame
    {
        get
        {
            return PlayerPrefs.HasKey(MAP_OF_STARTED_GAME) ? (PlayerPrefs.GetInt(MAP_OF_STARTED_GAME)) : ( -1 ) ;
        }
        set
        {
            PlayerPrefs.SetInt(MAP_OF_STARTED_GAME, value);
        }
    }

    public int idOfStartedGame
    {
        get
        {
            return PlayerPrefs.HasKey(ID_OF_STARTED_GAME) ? (PlayerPrefs.GetInt(ID_OF_STARTED_GAME)) : ( -1);
        }
        set
        {
            PlayerPrefs.SetInt(ID_OF_STARTED_GAME, value);
        }
    }

    /// <summary>
    /// 1 for a playoff game, 0 for a regular game, and -1 when no game is recorded.
    /// </summary>
    public int hasStartedaPlayoffGame
    {
        get
        {
            return PlayerPrefs.HasKey(STARTED_PLAYOFF_GAME) ? (PlayerPrefs.GetInt(STARTED_PLAYOFF_GAME)) : ( -1 );
        }
        set
        {
            PlayerPrefs.SetInt(STARTED_PLAYOFF_GAME, value);
        }
    }

    /// <summary>
    /// Home and away scores stay -1 until updateResultOfLastGame stores them.
    /// </summary>
    public int homeScoreOfStartedGame
    {
        get
        {
            return PlayerPrefs.HasKey(HS_OF_STARTED_GAME) ? (PlayerPrefs.GetInt(HS_OF_STARTED_GAME)) : ( -1 );
        }
        set
        {
            PlayerPrefs.SetInt(HS_OF_STARTED_GAME, value);
        }
    }

    public int awayScoreOfStartedGame
    {
        get
        {
            return PlayerPrefs.HasKey(AS_OF_STARTED_GAME) ? (PlayerPrefs.GetInt(AS_OF_STARTED_GAME)) : ( -1 );
        }
        set
        {
            PlayerPrefs.SetInt(AS_OF_STARTED_GAME, value);
        }
    }
    
    /// <summary>
    /// Builds a new AM_LineUp from the current lineup on every access.
    /// </summary>
    public AM_LineUp amLineup
    {
        get
        {
            if (_lineup != null)
            {
                return new AM_LineUp(_lineup);
            }
            return null;
        }
    }

    /// <summary>
    /// Writes to PlayerPrefs without flushing.
    /// </summary>
    public string startDate
    {
        get
        {
            return _startDate;
        }
        set
        {
            _startDate = value;
            PlayerPrefs.SetString(START_DATE, _startDate);
        }
    }

    /// <summary>
    /// Appends without checking for duplicates, then rewrites the whole list as JSON and flushes.
    /// </summary>
    public void AddGemSeen(eGemType gemType)
	{	    
	    _gemTypesSeen.Add(gemType);
	    var gemTypeCollection = new eGemTypeCollection {EGemTypes = _gemTypesSeen};
	    var output = JsonUtility.ToJson(gemTypeCollection);
	    PlayerPrefs.SetString(GEM_TYPES_SEEN, output);
	    PlayerPrefs.Save();
    }

	/// <summary>
	/// Writes JSON with an empty EGemTypes array, the same shape AddGemSeen produces.
	/// </summary>
	public void RemoveAllGemsSeen()
	{
		_gemTypesSeen.Clear();
		PlayerPrefs.SetString(GEM_TYPES_SEEN, "{\"EGemTypes\":[]}");
		PlayerPrefs.Save();
	}

	public void AddBonusGemSeen(eGemBonusType bonusType)
    {
        _eGemBonusTypesSeen.Add(bonusType);
        var gemBonusTypeCollection = new eGemBonusTypeCollection() { EGemBonusTypes = _eGemBonusTypesSeen };
        var output = JsonUtility.ToJson(gemBonusTypeCollection);
        PlayerPrefs.SetString(BONUS_GEM_TYPES_SEEN, output);
        PlayerPrefs.Save();
    }

    public void RemoveAllBonusGemsSeen()
    {
        _eGemBonusTypesSeen.Clear();
        PlayerPrefs.SetString(BONUS_GEM_TYPES_SEEN, "{\"eGemBonusType\":[]}");
        PlayerPrefs.Save();
    }    

    /// <summary>
    /// Same append-and-rewrite pattern as AddGemSeen, storing the FTUE event descriptors.
    /// </summary>
    public void AddFtueEventSeen(FTUE.FtueEventDescriptor ftueEvent)
    {
        _ftueEventsSeen.Add(ftueEvent);
        var ftueEventCollection = new ftueEventCollection() { FtueEvents = _ftueEventsSeen };
        var output = JsonUtility.ToJson(ftueEventCollection);
        PlayerPrefs.SetString(FTUE_EVENTS_SEEN, output);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// These getters return the live lists, so anything a caller adds is included the next time an
    /// Add method serializes the list.
    /// </summary>
    public List<eGemType> gemTypesSeen
    {
        get { return _gemTypesSeen; }
    }

    public List<eGemBonusType> gemBonusTypesSeen
    {
        get { return _eGemBonusTypesSeen; }
    }
    
    public List<FTUE.FtueEventDescriptor> ftueEventsSeen
    {
        get { return _ftueEventsSeen; }
    }


    /// <summary>
    /// Stores the index for each opponent under CHALLENGE_OPPONENT_LOGO_IDX_ plus the user ID.
    /// </summary>
    public void AddMatchUpOpponentLogoId(string userId, int logoIdx)
    {
        PlayerPrefs.SetInt(string.Format("{0}_{1}", CHALLENGE_OPPONENT_LOGO_IDX, userId), logoIdx);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns null when nothing is stored for that opponent, because the -1 default fails the
    /// non-negative check; a stored negative index also yields null.
    /// </summary>
    public int? GetMatchUpOpponentLogoId(string userId)
    {
        int logoIdx = PlayerPrefs.GetInt(string.Format("{0}_{1}", CHALLENGE_OPPONENT_LOGO_IDX, userId), -1);
        return logoIdx >= 0 ? (int?) logoIdx : null;
    }

    public void AddMatchUpOpponentColourId(string userId, int colourIdx)
    {
        PlayerPrefs.SetInt(string.Format("{0}_{1}", CHALLENGE_OPPONENT_COLOUR_IDX, userId), colourIdx);
        PlayerPrefs.Save();
    }

    public int? GetMatchUpOpponentColourId(string userId)
    {
        int colourIdx = PlayerPrefs.GetInt(string.Format("{0}_{1}", CHALLENGE_OPPONENT_COLOUR_IDX, userId), -1);
        return colourIdx >= 0 ? (int?) colourIdx : null;
    }

    /// <summary>
    /// Appends the challenge ID to the history without a duplicate check, rewrites the history
    /// JSON, and makes the challenge current. Both writes are flushed by the single Save at the
    /// end.
    /// </summary>
    public void AddChallengeParticipating(Challenge challenge)
    {
        _challengeParticipationHistory.Add(challenge.Id);
        var challengeCollection = new ChallengeCollection() { ChallengeIds = _challengeParticipationHistory};
        var output = JsonUtility.ToJson(challengeCollection);
        PlayerPrefs.SetString(UserInfo.CHALLENGE_PARTICIPATION_HISTORY, output);

        _currentChallengeId = challenge.Id;
        PlayerPrefs.SetString(UserInfo.CHALLENGE_CURRENT_ID, _currentChallengeId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Appends the reward ID and rewrites the claimed list as JSON. Duplicates are not filtered.
    /// </summary>
    public void AddBonusRewardCollected(ChallengeReward challengeReward)
    {
        _bonusChallengeRewardIdsClaimed.Add(challengeReward.Id);
        var challengeRewardCollection = new ChallengeRewardCollection()
        {
            ChallengeRewardIds = _bonusChallengeRewardIdsClaimed
        };
        var output = JsonUtility.ToJson(challengeRewardCollection);
        PlayerPrefs.SetString(UserInfo.CHALLENGE_BONUS_REWARD_IDS, output);
        PlayerPrefs.Save();
    }


    public void ClearChallengeParticipating()
    {
        _currentChallengeId = null;
        PlayerPrefs.SetString(UserInfo.CHALLENGE_CURRENT_ID, _currentChallengeId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Stores the matchup ID in memory and in PlayerPrefs and flushes; ClearChallengeMatchup stores
    /// null the same way.
    /// </summary>
    public void AddChallengeMatchup(string matchUpId)
    {
        _matchupId = matchUpId;
        PlayerPrefs.SetString(UserInfo.CHALLENGE_MATCHUP_ID, _matchupId);
        PlayerPrefs.Save();
    }

    public void ClearChallengeMatchup()
    {
        _matchupId = null;
        PlayerPrefs.SetString(UserInfo.CHALLENGE_MATCHUP_ID, _matchupId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Exposed as IEnumerable, but the object returned is the live list.
    /// </summary>
    public IEnumerable<string> ChallengeParticipationHistory
    {
        get { return _challengeParticipationHistory; }
    }

    public string CurrentChallengeId
    {
        get { return _currentChallengeId; }
    }

    public string MatchUpId
    {
        get { return _matchupId; }
    }

    public IEnumerable<string> BonusChallengeRewardIdsClaimed
    {
        get { return _bonusChallengeRewardIdsClaimed; }
    }

    /// <summary>
    /// Resets the five started-game values to -1, as clearRecordOfLastGame does, then flushes and
    /// syncs.
    /// </summary>
    public void ClearRecordOfChallengeMatchupGame()
    {
        /* Reset persistence for start of 'new' game */
        mapOfStartedGame = -1;
        idOfStartedGame = -1;
        hasStartedaPlayoffGame = -1;
        homeScoreOfStartedGame = -1;
        awayScoreOfStartedGame = -1;
        PlayerPrefs.Save();
        Game.syncManager.SaveData("UserInfo - ClearRecordOfLastGame");
    }

    /* If a game is quit or abandoned mid-match-up, then persisted state for the ongoing match-up will exist. 
     * But on closing and reopening the app, need to avoid using the persisted state of the match-up for a 'new' match-up*/
    public void trackNextGame(int mapId, int gameId, bool isPlayoff)
    {
        // Records which game is starting. isPlayoff is stored as 1 or 0, and both scores as -1
        // until updateResultOfLastGame supplies them. Everything is flushed once and then synced.
        mapOfStartedGame = mapId;
        idOfStartedGame = gameId;
        hasStartedaPlayoffGame = isPlayoff ? 1 : 0;
        homeScoreOfStartedGame = -1;
        awayScoreOfStartedGame = -1;
        PlayerPrefs.Save();

        Game.syncManager.SaveData("UserInfo - TrackNextGame");
    }

    /// <summary>
    /// Stores the scores of the tracked game and leaves the map, game and playoff flag as they are.
    /// </summary>
    public void updateResultOfLastGame(int homeScore, int awayScore)
    {
        homeScoreOfStartedGame = homeScore;
        awayScoreOfStartedGame = awayScore;
        PlayerPrefs.Save();

        Game.syncManager.SaveData("UserInfo - Update Result of Last Game");
    }

    /// <summary>
    /// Only the map key decides whether a game counts as recorded.
    /// </summary>
    public bool anyRecordOfLastGame()
    {
        return mapOfStartedGame != -1;
    }

    public void clearRecordOfLastGame()
    {
        mapOfStartedGame = -1;
        idOfStartedGame = -1;
        hasStartedaPlayoffGame = -1;
        homeScoreOfStartedGame = -1;
        awayScoreOfStartedGame = -1;

        PlayerPrefs.Save();
        Game.syncManager.SaveData("UserInfo - ClearRecordOfLastGame");
    }

    /// <summary>
    /// isPlayOffGame is true only when the stored flag is exactly 1, so the -1 of a cleared record
    /// reads as false.
    /// </summary>
    public void getStartedGameInfo(out int mapId, out int gameId, out bool isPlayOffGame, out int homeScore, out int awayScore)
    {
        mapId = mapOfStartedGame;
        gameId = idOfStartedGame;
        isPlayOffGame = hasStartedaPlayoffGame == 1;
        homeScore = homeScoreOfStartedGame;
        awayScore = awayScoreOfStartedGame;
    }

    public string printStartedGameInfo()
    {
        return "has started a game with map id : " + mapOfStartedGame + " game id: " + idOfStartedGame + " at playoff: " + hasStartedaPlayoffGame + " Score; " + homeScoreOfStartedGame + " > " + awayScoreOfStartedGame;
    }

    /// <summary>
    /// Returns the name under which this object's sync data is stored.
    /// </summary>
    public string DataPath()
    {
        return USERINFO_DATAPATH;
    }

    /// <summary>
    /// Refreshes the reused dictionary each time it is read with a subset of profile fields, keyed
    /// by their PlayerPrefs keys.
    /// </summary>
    public Dictionary<string, object> PublicData
    {
        get
        {       
            if (_publicData == null)
            {
                _publicData = new Dictionary<string, object>();
            }

            // hiUnlockedMapIdx
            _publicData[UserInfo.HI_UNLOCKED_MAP_IDX] = hiUnlockedMapIdx;
            // coins
            _publicData[UserInfo.COINS_ID] = coins;
            // gems
            _publicData[UserInfo.GEMS_ID] = gems;
            // xp
            _publicData[UserInfo.XP_ID] = xp;
            // level_xp
            _publicData[UserInfo.LEVEL_XP_ID] = levelXp;
            // wins
            _publicData[UserInfo.WINS] = wins;
            // losses
            _publicData[UserInfo.LOSSES] = losses;
            // userName
            _publicData[UserInfo.USERNAME] = _userName;
            // logo
            _publicData[UserInfo.LOGO] = _userLogoName;
            // color
            _publicData[UserInfo.COLOR] = _userColorName;           

            return _publicData;
        }
    }

    /// <summary>
    /// Assembles the backup in nine sections keyed status, roster, lineup, result, chest, tutorial,
    /// timers, challenges and pso. Each section maps PlayerPrefs keys to values, and
    /// parsePrivateData relies on that to restore them. The chest and tutorial sections come from
    /// their managers.
    /// </summary>
    public Dictionary<string, object> PrivateData
    {
        get
        {
            if (_privateData == null)
            {
                _privateData = new Dictionary<string, object>();
            }

            //BACKUP user info

            Dictionary<string, object> userInfoData = prepareUserInfo4Backup();
            _privateData["status"] = userInfoData;


            // BACKUP roster

            Dictionary<string, object> rosterData = prepareRosterInfo4Backup();
            _privateData["roster"] = rosterData;


            // BACKUP lineup

            Dictionary<string, object> lineupData = prepareLineupInfo4Backup();
            _privateData["lineup"] = lineupData;


            // BACKUP game result

            Dictionary<string, object> gameResultData = prepareGameResult4Backup();
            _privateData["result"] = gameResultData;


            Dictionary<string, object> chestData = Game.chestManager.prepareChestData4Backup();
            _privateData["chest"] = chestData;


            Dictionary<string, object> tutData = Game.tutManager.prepareTutData4Backup();
            _privateData["tutorial"] = tutData;


            Dictionary<string, object> timerData = prepareTimesData4Backup();
            _privateData["timers"] = timerData;


            Dictionary<string, object> challengesData = PrepareChallengeDataForBackup();
            _privateData["challenges"] = challengesData;

            Dictionary<string, object> dataOfSpecialOffer = preparePurchasedSpecialOffers4Backup();
            _privateData["pso"] = dataOfSpecialOffer;


            return _privateData;
        }
    }


    /// <summary>
    /// Snapshot of the scalar profile values. The friend-invitation counts are read through their
    /// properties, which load them lazily if they have not been read yet.
    /// </summary>
    private Dictionary<string, object> prepareUserInfo4Backup()
    {
        return(
                new Dictionary<string, object>
                {
                        // hiUnlockedMapIdx
                        {UserInfo.HI_UNLOCKED_MAP_IDX, hiUnlockedMapIdx},
                        // coins
                        {UserInfo.COINS_ID, coins},
                        // gems
                        {UserInfo.GEMS_ID, gems},
                        // xp
                        {UserInfo.XP_ID, xp},
                        // level_xp
                        {UserInfo.LEVEL_XP_ID, levelXp},
                        // wins
                        {UserInfo.WINS, wins},
                        // losses
                        {UserInfo.LOSSES, losses},
                        // number of lockers wom
                        {UserInfo.NUMBER_OF_LOCKERS_WON, numberOfLockersWon},

                        // userName
                        {UserInfo.USERNAME, _userName},
                        // logo
                        {UserInfo.LOGO, _userLogoName},
                        // color
                        {UserInfo.COLOR, _userColorName},
                        // start day
                        {UserInfo.START_DATE, _startDate},
                        {UserInfo.FRIEND_INVITATION_REWARD_GRANTED, friendInvitationRewardGrantedCount},
                        {UserInfo.FRIEND_INVITATION_REWARD_COLLECTED, friendInvitationRewardCollectedCount},
                        {UserInfo.ACCEPTED_FRIEND_INVITATION, acceptedFriendInvitationCount},
                        {UserInfo.TOS_VER_ACCEPTED, tosVerAccepted},
                        {UserInfo.TEAM_NAME_CHANGE_COUNT, teamNameChangeCount},
                        {UserInfo.PLAYOFF_REWARD_HAS_DISTRIBUTED, playoffRewardHasDistributed},
                }
            );

    }

    /// <summary>
    /// Uses the same keys and layout as SaveRoster, so restoring these entries into PlayerPrefs
    /// lets LoadRoster read them back.
    /// </summary>
    private Dictionary<string, object> prepareRosterInfo4Backup()
    {
        Dictionary<string, object> roosterData = new Dictionary<string, object>();
        int rosterSize = _roster.Count;
        roosterData[UserInfo.ROSTER_SIZE_ID] = rosterSize;
        for (int r = 0; r < rosterSize; r++)
        {
            roosterData[UserInfo.ROSTER_IDX_ID + r.ToString()] = _roster[r]._idx;
            roosterData[UserInfo.ROSTER_LEVEL_ID + _roster[r]._idx.ToString()] = _roster[r]._level;
        }

        foreach (var card in _rosterCardCount)
        {
            roosterData[UserInfo.ROSTER_CARDCOUNT_ID + card.Key.ToString()] = card.Value;
        }
        return roosterData;
    }


    /// <summary>
    /// Uses the same keys as SaveLineup.
    /// </summary>
    private Dictionary<string, object> prepareLineupInfo4Backup()
    {
        Dictionary<string, object> lineupData = new Dictionary<string, object>();
        foreach (var kvp in _lineup)
        {
            lineupData[UserInfo.LINEUP_ID + kvp.Key.ToString()] = kvp.Value._idx;
        }
        return lineupData;
    }


    /// <summary>
    /// Uses the same keys as SaveResults and SavePlayoffResults, plus the unlocked map index, which
    /// the status section also carries.
    /// </summary>
    private Dictionary<string, object> prepareGameResult4Backup()
    {
        Dictionary<string, object> gameResultsData = new Dictionary<string, object>();

        gameResultsData[UserInfo.HI_UNLOCKED_MAP_IDX] = _hiUnlockedMapIdx;
        gameResultsData[UserInfo.GAME_RESULT_NUM_MAPS] = _gameResults.Count;
        for (int mapId = 0; mapId < _gameResults.Count; mapId++)
        {
            for (int gameId = 0; gameId < _gameResults[mapId].Count; gameId++)
            {
                gameResultsData[UserInfo.GAME_RESULT + mapId.ToString() + "_" + gameId.ToString()] = (int)GetGameResult(mapId, gameId);
            }
        }

        gameResultsData[UserInfo.PLAYOFF_GAME_RESULT_NUM_MAPS] = _playoffGameResults.Count(x => true);
        for (int mapId = 0; mapId < _playoffGameResults.Count(x => true); mapId++)
        {
            for (int gameId = 0; gameId < _playoffGameResults[mapId].Count(x => true); gameId++)
            {
                gameResultsData[UserInfo.PLAYOFF_GAME_RESUKT_NUM_GAMES + mapId.ToString() + "_" + gameId.ToString()] = _playoffGameResults[mapId][gameId].Count(x => true);
                for (int gameAttemptId = 0; gameAttemptId < _playoffGameResults[mapId][gameId].Count(x => true); gameAttemptId++)
                {
                    GameInfo.eResult result = _playoffGameResults[mapId][gameId][gameAttemptId];
                    gameResultsData[UserInfo.PLAYOFF_GAME_RESULT + mapId.ToString() + "_" + gameId.ToString() 
                                    + "_" + gameAttemptId.ToString()] = (int)result;
                }
            }
        }

        return gameResultsData;
    }

    /// <summary>
    /// Copies raw PlayerPrefs strings for timers and daily deals; a missing key yields GetString's
    /// default.
    /// </summary>
    public Dictionary<string, object> prepareTimesData4Backup()
    {
        return (
                new Dictionary<string, object>
                {
                        {"FREE_CHEST_SYS_TIMER", PlayerPrefs.GetString("FREE_CHEST_SYS_TIMER")},
                        {"FREE_CHEST_SERVER_TIMER", PlayerPrefs.GetString("FREE_CHEST_SERVER_TIMER")},
                        {"FREE_AGENT_SYS_TIMER", PlayerPrefs.GetString("FREE_AGENT_SYS_TIMER")},
                        {"FREE_AGENT_SERVER_TIMER", PlayerPrefs.GetString("FREE_AGENT_SERVER_TIMER")},
                        {"store_dailydeals_players", PlayerPrefs.GetString("store_dailydeals_players")},
                        {"NEXT_VIDEO_AD_SYS_TIMER", PlayerPrefs.GetString("NEXT_VIDEO_AD_SYS_TIMER")},
                        {"NEXT_VIDEO_AD_SERVER_TIMER", PlayerPrefs.GetString("NEXT_VIDEO_AD_SERVER_TIMER")}

                }
            );
    }

    /// <summary>
    /// Copies the stored challenge JSON and IDs as strings, in the same form LoadUserInfo parses.
    /// </summary>
    private static Dictionary<string, object> PrepareChallengeDataForBackup()
    {
        return (
            new Dictionary<string, object>
                {
                     {UserInfo.CHALLENGE_PARTICIPATION_HISTORY, PlayerPrefs.GetString(UserInfo.CHALLENGE_PARTICIPATION_HISTORY)},
                     {UserInfo.CHALLENGE_CURRENT_ID, PlayerPrefs.GetString(UserInfo.CHALLENGE_CURRENT_ID)},
                     {UserInfo.CHALLENGE_MATCHUP_ID, PlayerPrefs.GetString(UserInfo.CHALLENGE_MATCHUP_ID)},
                     {UserInfo.CHALLENGE_BONUS_REWARD_IDS, PlayerPrefs.GetString(UserInfo.CHALLENGE_BONUS_REWARD_IDS)}
            }
        );
    }

    #region ISyncable
    /// <summary>
    /// Restores a server backup into PlayerPrefs. In-memory fields are not updated here, and they
    /// pick up the restored values only when the Load methods next run.
    /// </summary>
    public void ResetData(IDictionary<string, object> publicDataBlock, IDictionary<string, object> privateDataBlock)
    {
        Debug.Log("UserInfo - Restore data from server");
        parsePublicData(publicDataBlock);
        parsePrivateData(privateDataBlock);
    }


    #endregion

    /// <summary>
    /// Only logs the public block; nothing in it is restored.
    /// </summary>
    private void parsePublicData(IDictionary<string, object> publicDataBlock)
    {
        foreach (var key in publicDataBlock.Keys)
        {
            Debug.Log("UserInfo - parsePublicData key:" + key + ", value: " + publicDataBlock[key] + " of type: " + publicDataBlock[key].GetType());
        }        
    }

    /// <summary>
    /// Each known section whose value is a dictionary is passed to parseData; unknown keys and
    /// other value types are ignored. A single Save at the end flushes all restored entries.
    /// </summary>
    private void parsePrivateData(IDictionary<string, object> privateDataBlock)
    {
        foreach (var key in privateDataBlock.Keys)
        {
            Debug.Log("UserInfo - parsePrivateData key:" + key + ", value: " + privateDataBlock[key] + " of type: " + privateDataBlock[key].GetType());

            switch (key)
            {
                case "status":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "roster":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "lineup":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "result":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "chest":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "tutorial":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "timers":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "challenges":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                case "pso":
                    {
                        if (privateDataBlock[key] != null && privateDataBlock[key] is IDictionary<string, object>)
                        {
                            parseData(key, (IDictionary<string, object>)privateDataBlock[key]);
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        Debug.LogWarning("Saving Recovered Data");
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Writes each entry back into PlayerPrefs under its own key. A double value is converted with
    /// DataUtil.TryGetInt and stored as an int, a string is stored as a string, and null or any
    /// other type is skipped. Example: a status entry COINS holding 250.0 becomes PlayerPrefs int
    /// COINS = 250.
    /// </summary>
    private void parseData(string type, IDictionary<string, object> data)
    {
        foreach (var key in data.Keys)
        {
            Debug.Log("UserInfo - process: " + type + " type - key:" + key + ", value: " + data[key]);

            var value = data[key];

            if (value != null)
            {
                var intValue = 0;
                var strOut = "";
                if (value is double && DataUtil.TryGetInt(data, key, out intValue))
                {
                    PlayerPrefs.SetInt(key, intValue);
                    Debug.Log("UserInfo - SetInt - key:" + key + ", value: " + data[key] + " of type: " + data[key].GetType());
                }
                else if (value is string && DataUtil.TryGetString(data, key, out strOut))
                {
                    PlayerPrefs.SetString(key, strOut);
                    Debug.Log("UserInfo - SetString: key:" + key + ", value: " + data[key] + " of type: " + data[key].GetType());
                }
            }
        }
    }


    /// <summary>
    /// Read from PlayerPrefs once and cached, giving an empty string when the key is absent. The
    /// setter writes, flushes and syncs.
    /// </summary>
    public string rewaredToken
    {        
        get
        {
            if (_rewaredToken == null)
            {
                if (PlayerPrefs.HasKey(REWARD_TOKEN))
                {
                    _rewaredToken = PlayerPrefs.GetString(REWARD_TOKEN);
                    if (_rewaredToken == null)
                    {
                        _rewaredToken = String.Empty;
                    }
                }
                else
                {
                    _rewaredToken = String.Empty;
                }
            }

            return _rewaredToken;
        }
        set
        {
            _rewaredToken = value;
            PlayerPrefs.SetString(REWARD_TOKEN, _rewaredToken);
            PlayerPrefs.Save();
            Game.syncManager.SaveData("UserInfo - RewardToken");
        }
    }




    /// <summary>
    /// The -1 sentinel makes the first get read PlayerPrefs, with 0 when the key is absent. The
    /// setter persists, flushes and syncs.
    /// </summary>
    public int friendInvitationRewardGrantedCount
    {        
        get
        {
            if (_friendInvitationRewardGrantedCount < 0)
            {
                if (PlayerPrefs.HasKey(FRIEND_INVITATION_REWARD_GRANTED))
                {
                    _friendInvitationRewardGrantedCount = PlayerPrefs.GetInt(FRIEND_INVITATION_REWARD_GRANTED , 0);
                }
                else
                {
                    _friendInvitationRewardGrantedCount = 0;
                }
            }

            return _friendInvitationRewardGrantedCount;
        }
        set
        {
            _friendInvitationRewardGrantedCount = value;
            PlayerPrefs.SetInt(FRIEND_INVITATION_REWARD_GRANTED, _friendInvitationRewardGrantedCount);
            PlayerPrefs.Save();
            Game.syncManager.SaveData("UserInfo - FriendInvitationRewardGrantedCount");
        }
    }


    /// <summary>
    /// Same lazy load as friendInvitationRewardGrantedCount, but the setter does not trigger a
    /// sync.
    /// </summary>
    public int friendInvitationRewardCollectedCount
    {        
        get
        {
            if (_friendInvitationRewardCollectedCount < 0)
            {
                if (PlayerPrefs.HasKey(FRIEND_INVITATION_REWARD_COLLECTED))
                {
                    _friendInvitationRewardCollectedCount = PlayerPrefs.GetInt(FRIEND_INVITATION_REWARD_COLLECTED , 0);
                }
                else
                {
                    _friendInvitationRewardCollectedCount = 0;
                }
            }

            return _friendInvitationRewardCollectedCount;
        }
        set
        {
            _friendInvitationRewardCollectedCount = value;
            PlayerPrefs.SetInt(FRIEND_INVITATION_REWARD_COLLECTED, _friendInvitationRewardCollectedCount);
            PlayerPrefs.Save();
        }
    }


    public int acceptedFriendInvitationCount
    {        
        get
        {
            if (_acceptedFriendInvitationCount < 0)
            {
                if (PlayerPrefs.HasKey(ACCEPTED_FRIEND_INVITATION))
                {
                    _acceptedFriendInvitationCount = PlayerPrefs.GetInt(ACCEPTED_FRIEND_INVITATION , 0);
                }
                else
                {
                    _acceptedFriendInvitationCount = 0;
                }
            }
            return _acceptedFriendInvitationCount;
        }
        set
        {
            _acceptedFriendInvitationCount = value;
            PlayerPrefs.SetInt(ACCEPTED_FRIEND_INVITATION, _acceptedFriendInvitationCount);
            PlayerPrefs.Save();
            Game.syncManager.SaveData("UserInfo - AcceptedFriendInvitationCount");
        }
    }

    /// <summary>
    /// Skipped entirely when the lineup is empty, and the callback is not called in that case.
    /// </summary>
    public void SubmitXPWithLineUpToLeaderboard(Action<bool> callback)
    {
        Debug.Log("UserInfo - Submit XP To LB");
        if (_lineup != null && _lineup.Count > 0)
        {
            GameService.SubmitXPWithLineUpInfoToLeaderboard(_xp, _lineup , callback);
        }
    }

    /// <summary>
    /// amLineup builds a new AM_LineUp on each access, so this constructs two: one for the strength
    /// and one for the string form.
    /// </summary>
    public void SubmitTeamStrengthtoLeaderboard(Action<bool> callback)
    {
        if (amLineup != null)
        {
            GameService.SubmitTeamStrengthEvent(amLineup.teamStrength, _hiUnlockedMapIdx, amLineup.ToString(), callback);
        }
    }

    /// <summary>
    /// Builds one ChallengeLineupItem per lineup slot with the player's idx, position and level. It
    /// serializes them through the JsonUtility wrapper and submits them with the team strength and
    /// the parsed logo and colour ints.
    /// </summary>
    public void SubmitStrengthMetricToLeaderboard(bool overrideDebug = false)
    {
        if (_lineup == null)
        {
            return;
        }

        var teamStrength = new AM_LineUp(_lineup).teamStrength;

       var lineups =
            new List<ChallengeLineupItem>();

        foreach (var position in _lineup.Keys)
        {
            var lineupPosition = new ChallengeLineupItem()
            {
                PlayerId = _lineup[position]._idx,
                Position = position,
                Level = _lineup[position]._level
            };
            lineups.Add(lineupPosition);
        }

        var linupCollection = new ChallengeLineupItemCollection()
        {
            ChallengeLineupItems = lineups
        };

        var linupCollectionAsJson = JsonUtility.ToJson(linupCollection);
        GameService.SubmitStrengthMetricEvent(teamStrength, linupCollectionAsJson, userLogoName, userColorName, null, overrideDebug);
    }

    
    /// <summary>
    /// Loads customUserTeam.json from the config folder. When the file has a line_up, the lineup is
    /// replaced with the listed players at the listed levels, and those players are also added to
    /// the roster. Returns true only in that case; a missing file or a missing line_up returns
    /// false and leaves the lineup untouched.
    /// </summary>
    private bool LoadCustomUserTeamFromFile()
    {
        string fileName = "customUserTeam.json";

        string folderPath = Game.configController.GetConfigFolderPath();

        string filePath = Path.Combine(folderPath, fileName);
        
		if (File.Exists(filePath))
        {
            string contents = File.ReadAllText(filePath);
            if (contents != null)
            {
                _customUserTeam =  JsonUtility.FromJson<CustomUserTeam>(contents);
                if (_customUserTeam != null)
                {
                    var lineUp = _customUserTeam.line_up;
                    if (lineUp != null)
                    {
                        Debug.LogWarning("Loaded Custom Starting lineup: " + lineUp.ToString() + " with team jersey: " + _customUserTeam.jersey_id + " and logo: " + _customUserTeam.logo_id + " from file " + filePath);
                        _lineup.Clear();
                        foreach (var pos in (PlayerInfo.ePosType[])Enum.GetValues(typeof(PlayerInfo.ePosType)))
                        {
                            PlayerInfo rosterInfo = null;
                            switch (pos)
                            {
                                case PlayerInfo.ePosType.C:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.c_id).Clone();
                                        rosterInfo._level = lineUp.c_lvl;
                                        break;
                                    }
                                case PlayerInfo.ePosType.G:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.g_id).Clone();
                                        rosterInfo._level = lineUp.g_lvl;
                                        break;
                                    }
                                case PlayerInfo.ePosType.LD:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.ld_id).Clone();
                                        rosterInfo._level = lineUp.ld_lvl;
                                        break;
                                    }
                                case PlayerInfo.ePosType.RD:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.rd_id).Clone();
                                        rosterInfo._level = lineUp.rd_lvl;
                                        break;
                                    }
                                case PlayerInfo.ePosType.LW:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.lw_id).Clone();
                                        rosterInfo._level = lineUp.lw_lvl;
                                        break;
                                    }
                                case PlayerInfo.ePosType.RW:
                                    {
                                        rosterInfo = Game.playerDB.GetPlayerByIdx(lineUp.rw_id).Clone();
                                        rosterInfo._level = lineUp.rw_lvl;
                                        break;
                                    }
                                default:
                                    {
                                        break;
                                    }
                            }

                            if (rosterInfo != null)
                            {
                                // Each player is added to the roster before being placed in its
                                // slot. If the player is already owned, AddPlayerToRoster only
                                // raises the card count, and the lineup holds this clone rather
                                // than the roster's object.
                                rosterInfo.InitValues(1, 1, 1);
                                AddPlayerToRoster(rosterInfo);
                                rosterInfo.currentPosType = pos;
                                _lineup.Add(pos, rosterInfo);
                            }
                        }
                       
                        // Persists the roster, then fills any position the file left out.
                        // FillEmptyLineupSlots saves the lineup only if it filled something.
                        SaveRoster();
                        FillEmptyLineupSlots();
                        return true;
                    }

                }
            }           
        }
        return false;
    }

    //Trace for special offer purchases
    public void LoadPurchasedSpecialOffers()
    {        
        // Appends each stored SKU, from PUR_SO_ITEM_0 up to the stored count, to the in-memory
        // list; the list is not cleared first.
        int purchasedSpecialOffers = PlayerPrefs.GetInt(NUM_OF_SPECIAL_OFFERS_PURCHASED , 0);

        for (int idx = 0; idx < purchasedSpecialOffers; idx++)
        {
            string skuOfSpecialOffer = PlayerPrefs.GetString(PURCHASED_SPECIAL_OFFER_ITEM + idx.ToString());
            if (skuOfSpecialOffer != null)
            {
                _purchasedSpecialOffersList.Add(skuOfSpecialOffer);
            }
        }
    }

    /// <summary>
    /// Writes every SKU by index, then the count, then flushes and syncs. The count bounds what
    /// LoadPurchasedSpecialOffers reads.
    /// </summary>
    public void SavePurchasedSpecialOffers()
    {
        int purchasedSpecialOffers = _purchasedSpecialOffersList.Count;
        for (int idx = 0; idx < purchasedSpecialOffers; idx++)
        {
            PlayerPrefs.SetString(PURCHASED_SPECIAL_OFFER_ITEM + idx.ToString(), _purchasedSpecialOffersList[idx]);
        }

        PlayerPrefs.SetInt(NUM_OF_SPECIAL_OFFERS_PURCHASED, _purchasedSpecialOffersList.Count);

        PlayerPrefs.Save();
        Game.syncManager.SaveData("UserInfo - SavePurchasedSpecialOffers");
    }

    public Dictionary<string, object> preparePurchasedSpecialOffers4Backup()
    {
        Dictionary<string, object> dataOfSpecialOffers = new Dictionary<string, object>();
        int purchasedSpecialOffers = _purchasedSpecialOffersList.Count;
        for (int idx = 0; idx < purchasedSpecialOffers; idx++)
        {
            dataOfSpecialOffers[PURCHASED_SPECIAL_OFFER_ITEM + idx.ToString()] = _purchasedSpecialOffersList[idx];
        }

        dataOfSpecialOffers[NUM_OF_SPECIAL_OFFERS_PURCHASED] = purchasedSpecialOffers;

        return dataOfSpecialOffers;
    }

    public bool HasThisSpecialOfferPurchased(string sku)
    {
        return _purchasedSpecialOffersList.Contains(sku);
    }

    /// <summary>
    /// Ignores null or empty SKUs and ones already recorded. A new SKU is appended and the whole
    /// list is saved.
    /// </summary>
    public void TrackNewlyPurchasedSpecialOffer(string sku)
    {
        if (!string.IsNullOrEmpty(sku))
        {
            if (!HasThisSpecialOfferPurchased(sku))
            {
                _purchasedSpecialOffersList.Add(sku);
                SavePurchasedSpecialOffers();
            }            
        }
    }

    /// <summary>
    /// The key is END_TIME_SO_ITEM_ plus the SKU; it is written without flushing.
    /// </summary>
    public void SaveSpecialOfferEventEpochEndTime(string sku, long epochEndTime)
    {
        string uniqueKey = SPECIAL_OFFER_EVENT_END_TIME + sku;
        PlayerPrefs.SetString(uniqueKey, epochEndTime.ToString());
    }

    /// <summary>
    /// Returns 0 when nothing is stored or the text does not parse, because TryParse leaves 0 on
    /// failure.
    /// </summary>
    public long GetSpecialOfferEventEpochEndTime(string sku)
    {
        string uniqueKey = SPECIAL_OFFER_EVENT_END_TIME + sku;

        string value = PlayerPrefs.GetString(uniqueKey);
        long epochEndTime = 0;
        if (value != null)
        {
            Int64.TryParse(value, out epochEndTime);
        }

        return epochEndTime;
    }

    /// <summary>
    /// Loaded from JSON on first access and cached. A missing value gives a new instance whose skus
    /// field is unset.
    /// </summary>
    public SkusOfSpecialOffer ViewedSpecialOfferSkus
    {
        get
        {
            if (_viewedSpecialOfferSkus == null)
            {
                string skuJson = PlayerPrefs.GetString(VIEWED_SPECIAL_OFFERS);
                if (!string.IsNullOrEmpty(skuJson))
                {
                    _viewedSpecialOfferSkus = JsonUtility.FromJson<SkusOfSpecialOffer>(skuJson);
                }
                else
                {
                    _viewedSpecialOfferSkus = new SkusOfSpecialOffer();
                }
            }

            return _viewedSpecialOfferSkus;
        }
        // A null value, or one with null skus, is replaced by a new instance before being written
        // as JSON and flushed.
        set
        {            
            if (value == null || value.skus == null)
            {
                _viewedSpecialOfferSkus = new SkusOfSpecialOffer();
            }
            else
            {
                _viewedSpecialOfferSkus = value;
            }
            
            string skuJson = JsonUtility.ToJson(_viewedSpecialOfferSkus);
            PlayerPrefs.SetString(VIEWED_SPECIAL_OFFERS, skuJson);
            PlayerPrefs.Save();
        }
    }


}
