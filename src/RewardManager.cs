/*
 * Reads reward tables from JSON at Start and turns them into randomized rewards for regular games,
 * playoffs, challenges, daily deals and custom free agent offers. Locker rewards go through one
 * pipeline: look up the locker's basic and per-rarity configs, split a random card count and
 * distinct-card count across rarities, draw card ids per rarity from weight tables that depend on
 * owned-card flags and retirement, then roll coins and gems. Regular game rewards also attach a
 * per-game instance reward and scale all currency by a damping table keyed by wins today. The
 * single System.Random and the loaded config fields are shared by every method, so Start must have
 * run before any public method is called.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

/// <summary>
/// Unity component; Unity calls Start once before the first frame update, and that is where _rnd
/// and every config field are set. The lookup helpers return null when their config field is null
/// or its list is empty, and callers fall back to zero or empty rewards.
/// </summary>
public class RewardManager : MonoBehaviour
{
    /// <summary>
    /// League rows, searched by _kLeagueId for the playoff winner and loser locker ids and for the
    /// starting-playoff coins, gems and xp.
    /// </summary>
    private RM_LeagueConfigList _leagueConfig;
    /// <summary>
    /// Instance reward rows for regular games, keyed by league id and game id.
    /// </summary>
    private RM_RegularGameInstanceRewardConfigList _regularGameRewardConfig;
    /// <summary>
    /// Instance reward rows for playoff games, keyed by league id and game id; these also carry xp.
    /// </summary>
    private RM_PlayOffGameInstanceRewardConfigList _playOffGameRewardConfig;
    /// <summary>
    /// Ordered cycle of locker ids; the n-th locker earned in regular games uses entry n modulo the
    /// list length.
    /// </summary>
    private RM_RegularGameLockerCycleConfigList _regularGameLockerCycleConfig;
    /// <summary>
    /// One row per league and locker: inclusive ranges for card count, distinct card count, coins
    /// and gems.
    /// </summary>
    private RM_LockerBasicConfigList _lockerBasicConfig;
    /// <summary>
    /// Several rows per league and locker, one per rarity, each with a guaranteed minimum card
    /// count and a weight for extra cards.
    /// </summary>
    private RM_LockerRarityConfigList _lockerRarityConfig;
    /// <summary>
    /// Raw damping rows; at load they are copied into _vcRewardDamper, which is what the lookups
    /// read.
    /// </summary>
    private RM_VirutalCurrencyRewardDamperConfigList _vcRewardDamperConfig;
    /// <summary>
    /// Rows keyed by card id and rarity giving draw weights for owned and not-owned cards; its row
    /// count also fixes the range of usable card ids.
    /// </summary>
    private RM_CardDrawProbabilityConfigList _cardDrawProbabilityConfig;
    /// <summary>
    /// Daily deal candidate rows per league, each with a card id and owned and not-owned weights.
    /// </summary>
    private RM_DailyDealsConfigList _dailyDealsConfig;
    /// <summary>
    /// Single object handed back as is by GetInviteBasicConfig.
    /// </summary>
    private RM_InviteBasicConfig _InviteBasicConfig;
    /// <summary>
    /// Per-league ad watch reward rows read by GetAdWatchRewardConfig.
    /// </summary>
    private RM_AdWatchRewardConfigList _AdWatchRewardConfig;
    /// <summary>
    /// Holds _vM, _vN, _vOM, _vK and _vP, the constants of the custom free agent multiplier
    /// formula.
    /// </summary>
    private RM_CustomFreeAgentBasicConfig _customFreeAgentBasicConfig;
    /// <summary>
    /// One row per candidate card with its rarity and base weight for custom free agent deals.
    /// </summary>
    private RM_CustomFreeAgentCardConfigList _customFreeAgentCardConfig;
    /// <summary>
    /// Per league and rarity: the card, coin and gem quantities of a custom free agent deal plus
    /// its _vRm weight factor.
    /// </summary>
    private RM_CustomFreeAgentDealsConfigList _customFreeAgentDealsConfig;

    /// <summary>
    /// Damping percent indexed by games won today; null if the damping config had no rows, which
    /// LookupDampingPct treats as no damping.
    /// </summary>
    private int[] _vcRewardDamper;
    /// <summary>
    /// The one random source for every draw; it is created only in Start, so no reward method works
    /// before Start has run.
    /// </summary>
    private System.Random _rnd;

    /// <summary>
    /// Size of every per-rarity array; rows with a rarity at or above this value are ignored. Being
    /// public, Unity serializes it, so an inspector value can replace the 4.
    /// </summary>
    public int MaxNumOfRarityTypes = 4;

    /// <summary>
    /// Creates the random source before loading configs; loading itself does not use _rnd, but
    /// every reward method does.
    /// </summary>
    private void Start()
    {
        _rnd = new System.Random();
        LoadConfig();
    }

    /// <summary>
    /// Exercises challenge rewards and logs them: a bonus with and without a locker, then prizes on
    /// locker 1 of league 7 whose bonuses grow with t, e.g. t=2 adds 18 coins, 20 gems, 20 cards,
    /// 10 card types and 2 cards per rarity.
    /// </summary>
    private void challengeTest()
    {
        // All 200 ids start unowned, so every draw uses the not-owned weights; bool arrays already
        // default to false, and the loop only makes that explicit.
        bool[] ownedCardTypes = new bool[200];
        for(int c = 0; c < ownedCardTypes.Length; c ++)
        {
            ownedCardTypes[c] = false;
        }
        RM_Reward reward;

        // Both locker ids are null, so the reward holds only the 111 coins and 222 gems instance
        // part.
        reward = GetRewardOfChallengeBonus(111, 222, null, null, ownedCardTypes);
        Debug.LogWarning("Challenge bonus Reward without locker: " + reward);

        // League 1, locker 1 supplies a full locker; the instance part is still overwritten with
        // 111 coins and 222 gems.
        reward = GetRewardOfChallengeBonus(111, 222, 1, 1, ownedCardTypes);
        Debug.LogWarning("Challenge bonus Reward with locker: " + reward);


        for (int t = 0; t < 5; t ++)
        {
            reward = GetRewardOfChallengePrize(
                7, 1, 9 * t, 10 * t, 10 * t, 5 * t, new int[] { t,t,t,t }, ownedCardTypes);
            Debug.LogWarning("Challenge Reward after " + t + " game won : " + reward);
        }

    }

    /// <summary>
    /// Runs 1000 draws of three custom free agent deals for each league 0-9 with nothing excluded,
    /// logging the three chosen card ids or a note when fewer than three came back.
    /// </summary>
    private void customFreeAgentTest()
    {

        for (int i = 0; i < 10; i ++)
        {
            for (int j = 0; j < 1000; j ++)
            {
                var freeAgentDeals = GetCustomFreeAgentDeals(i, 3, null);
                if (freeAgentDeals != null && freeAgentDeals.Length == 3)
                {
                    Debug.Log("RM - CFA l: " + i + " i: " + j + " D: " + freeAgentDeals[0].cardId + "/" + freeAgentDeals[1].cardId + "/" + freeAgentDeals[2].cardId);
                }
                else
                {
                    Debug.Log("RM - CFA l: " + i + " i: " + j + " Has less deals than 3");
                }
            }
        }
    }
    /// <summary>
    /// Draws one locker 7 of league 8 with nothing owned; the result is visible only through the
    /// log written inside GetRewardOfSpecifiedLockerId.
    /// </summary>
    private void rareLockerTest()
    {
        bool[] ownedCardTypes = new bool[200];
        for (int c = 0; c < ownedCardTypes.Length; c++)
        {
            ownedCardTypes[c] = false;
        }
        RM_Reward reward;
        reward = GetRewardOfSpecifiedLockerId(8, 7, ownedCardTypes);
    }
    /// <summary>
    /// Samples 100 lockers of league 0, locker 0 and logs each rarity's share of all cards drawn.
    /// The counter array has 4 slots, matching the default MaxNumOfRarityTypes; if nothing is
    /// drawn, sum stays 0 and each share prints as NaN.
    /// </summary>
    private void mitchTest()
    {
        int[] countOfCardsPerRarity = new int[4];
        for(int r= 0; r < countOfCardsPerRarity.Length; r ++)
        {
            countOfCardsPerRarity[r] = 0;
        }

        int sum = 0;

        bool[] ownedCardTypes = new bool[200];
        for (int c = 0; c < ownedCardTypes.Length; c++)
        {
            ownedCardTypes[c] = false;
        }
        RM_Reward reward;
        for (int l = 0; l < 100; l++)
        {
            reward = GetRewardOfSpecifiedLockerId(0, 0, ownedCardTypes);
            List<RM_Card> cardList = reward.lockerReward.cards;
            foreach (RM_Card card in cardList)
            {
                // card.rarity comes from the allocation array index, so it is always below
                // MaxNumOfRarityTypes.
                countOfCardsPerRarity[card.rarity] += card.quantity;
                sum += card.quantity;
            }
        }
        for (int r = 0; r < countOfCardsPerRarity.Length; r++)
        {
            Debug.LogWarning(" Count of rarity: " + r + " is " + (((double)countOfCardsPerRarity[r]) / ((double)sum)));
        }
    }
    /// <summary>
    /// Smoke run: regular game rewards at 19, 20, 21 and 30 wins today to probe the end of the
    /// damping table, ten daily deal draws of three for league 0, then regular and playoff game
    /// rewards for leagues 0-7 and games 0-2, and starting playoff rewards per league.
    /// </summary>
    private void runSanityTest()
    {
        int index = 0;
        bool[] ownedCardTypes = new bool[200];
        for (int c = 0; c < ownedCardTypes.Length; c++)
        {
            ownedCardTypes[c] = false;
        }

        // With index 0 the locker comes from the first cycle entry; a win count at or past the
        // damping table length gives 0 percent, so all currency floors to 0.
        GetRewardOfRegularGame(0, 0, ownedCardTypes, index, 19);
        GetRewardOfRegularGame(0, 0, ownedCardTypes, index, 20);
        GetRewardOfRegularGame(0, 0, ownedCardTypes, index, 21);
        GetRewardOfRegularGame(0, 0, ownedCardTypes, index, 30);

        for(int t = 0; t < 10; t ++)
        {
            var deals = GetDailyDeals(0, 3, ownedCardTypes);
            string dealInfo = string.Empty;
            foreach (RM_DailyDeals deal in deals)
            {
                dealInfo = dealInfo + "D Deal Card:" + deal.cardId + " Q: " + deal.cardQty + " C: " + deal.coinQty + " G: " + deal.gemQty + "\n";
            }
            Debug.Log("# Get " + deals.Count +" Daily Deals:\n" + dealInfo);
        }

        for (int l = 0; l < 8; l ++)
        {
            for (int g = 0; g < 3; g ++)
            {
                // index rises with each call, so successive calls walk through the locker cycle
                // modulo its length.
                GetRewardOfRegularGame(l, g, ownedCardTypes, index,0); index++;
            }
        }
        for (int l = 0; l < 8; l++)
        {
            for (int g = 0; g < 3; g++)
            {
                GetRewardOfPlayoffGame(l, g, ownedCardTypes); index++;
            }
        }

        for (int l = 0; l < 8; l++)
        {
            GetRewardOfStartingPlayoff(l);
        }

    }

    /// <summary>
    /// Stress run: 1000 rounds of fresh random ownership over 200 ids, each drawing lockers 0-2 for
    /// leagues 0-7, then regular, playoff and starting playoff rewards using the last ownership
    /// pattern.
    /// </summary>
    private void runLoadTest()
    {
        Debug.Log("RM - Run Test");
        bool[] ownedCardTypes = new bool[200];
        for (int c = 0; c < ownedCardTypes.Length; c++)
        {
            ownedCardTypes[c] = false;
        }
        for (int u = 0; u < 1000; u ++)
        {
            for (int c = 0; c < ownedCardTypes.Length; c++)
            {
                // Next(0, 2) returns 0 or 1, so each id is owned with probability one half.
                ownedCardTypes[c] = _rnd.Next(0, 2) == 1? true : false;
            }
            for (int l = 0; l < 8; l++)
            {
                for (int g = 0; g < 3; g++)
                {
                    // Locker ids 0-2 are used directly here, not through the regular game cycle.
                    GetRewardOfSpecifiedLockerId(l, g, ownedCardTypes);
                }
            }
        }

        int index = 0;
        for (int l = 0; l < 8; l++)
        {
            for (int g = 0; g < 3; g++)
            {
                RM_Reward reward = GetRewardOfRegularGame(l, g, ownedCardTypes, index, 0);
                // The result of verifyLocker is not checked here; GetRewardOfSpecifiedLockerId
                // already logs a warning when it fails.
                reward.verifyLocker();
                index++;
            }
        }
        index = 0;
        for (int l = 0; l < 8; l++)
        {
            for (int g = 0; g < 3; g++)
            {
                RM_Reward reward = GetRewardOfPlayoffGame(l, g, ownedCardTypes);
                reward.verifyLocker();
                index++;
            }
        }
        for (int l = 0; l < 8; l++)
        {
            RM_Reward reward = GetRewardOfStartingPlayoff(l);
            reward.verifyLocker();
        }
    }

    /// <summary>
    /// Loads each table in turn; none of the loaders reads another's field, so their order does not
    /// matter to them. A config whose list comes back null or empty is only logged, and later
    /// lookups on it return null. A missing local file makes File.ReadAllText throw, which ends
    /// LoadConfig before the remaining tables load.
    /// </summary>
    private void LoadConfig()
    {
        Load_RM_LeagueConfigList();

        Load_RM_RegularGameInstanceRewardConfigList();
        Load_RM_PlayOffGameInstanceRewardConfigList();

        Load_RM_RegularGameLockerCycleConfigList();
        Load_RM_LockerBasicConfigList();
        Load_RM_LockerRarityConfigList();
        Load_RM_VirutalCurrencyRewardDamperConfigList();
        Load_RM_CardDrawProbabilityConfigList();
        Load_RM_DailyDealsConfigList();

        Load_RM_InviteBasicConfig();

        Load_RM_AdWatchRewardConfig();

        Load_RM_CustomFreeAgentBasicConfig();

        Load_RM_CustomFreeAgentCardConfig();

        Load_RM_CustomFreeAgentDealsConfig();
        
    }
    /// <summary>
    /// Parses a single JSON object, so no list wrapper is needed; a null text leaves
    /// _InviteBasicConfig unset without any log.
    /// </summary>
    private void Load_RM_InviteBasicConfig()
    {
        string jsonFileName = "RM_InviteBasicConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        if (null != jsonData)
        {
            _InviteBasicConfig = JsonUtility.FromJson<RM_InviteBasicConfig>(jsonData);
        }
    }
       
    private void Load_RM_AdWatchRewardConfig()
    {
        string jsonFileName = "RM_AdWatchRewardConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        // JsonUtility cannot parse a top-level JSON array, so the array text is wrapped as
        // {"list": ...} to match the list field of the wrapper class. Every list loader below uses
        // the same wrapping.
        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _AdWatchRewardConfig = JsonUtility.FromJson<RM_AdWatchRewardConfigList>(customJsonData);
        if (null == _AdWatchRewardConfig || null == _AdWatchRewardConfig.list
            || 0 == _AdWatchRewardConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _AdWatchRewardConfig.list.Count + " records");
        }
    }

    private void Load_RM_LeagueConfigList()
    {
        string jsonFileName = "RM_LeagueConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _leagueConfig = JsonUtility.FromJson<RM_LeagueConfigList>(customJsonData);
        if (null == _leagueConfig || null == _leagueConfig.list
            || 0 == _leagueConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _leagueConfig.list.Count + " records");
        }
    }

    /// <summary>
    /// List.Find returns null when no row has this league id, and null also comes back when the
    /// config is missing or empty; callers then fall back to locker 0 or to no instance reward.
    /// </summary>
    private RM_LeagueConfig DetermineLeagueConfig(int leagueId)
    {
        if (null != _leagueConfig && _leagueConfig.list.Count > 0)
        {
            // The first row with a matching league id wins if several exist.
            var leagueCfg = _leagueConfig.list.Find(o => o._kLeagueId == leagueId);
            return leagueCfg;
        }
        return null;
    }

    private void Load_RM_RegularGameInstanceRewardConfigList()
    {
        string jsonFileName = "RM_RegularGameRewardConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _regularGameRewardConfig = JsonUtility.FromJson<RM_RegularGameInstanceRewardConfigList>(customJsonData);
        if (null == _regularGameRewardConfig || null == _regularGameRewardConfig.list 
            || 0 == _regularGameRewardConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _regularGameRewardConfig.list.Count + " records");
        }

    }

    /// <summary>
    /// Matches on both league and game id; the first matching row wins, null if none.
    /// </summary>
    private RM_RegularGameInstanceRewardConfig LookupRegularGameInstanceRewardConfig(int leagueId, int gameId)
    {
        if (null != _regularGameRewardConfig && _regularGameRewardConfig.list.Count > 0)
        {
            var regularGameRewardCfg = _regularGameRewardConfig.list.Find(o => o._kLeagueId == leagueId && o._kGameId == gameId);
            return regularGameRewardCfg;
        }
        return null;
    }

    private void Load_RM_PlayOffGameInstanceRewardConfigList()
    {
        string jsonFileName = "RM_PlayoffGameRewardConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _playOffGameRewardConfig = JsonUtility.FromJson<RM_PlayOffGameInstanceRewardConfigList>(customJsonData);
        if (null == _playOffGameRewardConfig || null == _playOffGameRewardConfig.list
            || 0 == _playOffGameRewardConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _playOffGameRewardConfig.list.Count + " records");
        }
    }


    /// <summary>
    /// Same first-match lookup as the regular game table, over the playoff rows.
    /// </summary>
    private RM_PlayOffGameInstanceRewardConfig LookupPlayOffGameInstanceRewardConfig(int leagueId, int gameId)
    {
        if (null != _playOffGameRewardConfig && _playOffGameRewardConfig.list.Count > 0)
        {
            var playoffGameRewardCfg = _playOffGameRewardConfig.list.Find(o => o._kLeagueId == leagueId && o._kGameId == gameId);
            return playoffGameRewardCfg;
        }
        return null;
    }


    private void Load_RM_RegularGameLockerCycleConfigList()
    {
        string jsonFileName = "RM_RegularGameLockerCycleConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _regularGameLockerCycleConfig = JsonUtility.FromJson<RM_RegularGameLockerCycleConfigList>(customJsonData);
        if (null == _regularGameLockerCycleConfig || null == _regularGameLockerCycleConfig.list
            || 0 == _regularGameLockerCycleConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _regularGameLockerCycleConfig.list.Count + " records");
        }
    }


    /// <summary>
    /// Walks the locker cycle: with 4 entries, a count of 6 gives 6 % 4 = 2, so the third entry's
    /// _lockerTypes is used as the locker id. Returns 0 when the cycle is missing. A negative count
    /// gives a negative remainder that ElementAt rejects, so counts must be zero or more.
    /// </summary>
    private int LookupLockerForRegularGame(int numOfLockerEarnedViaRegularGame)
    {
        if (null != _regularGameLockerCycleConfig && 0 < _regularGameLockerCycleConfig.list.Count)
        {
            int n = numOfLockerEarnedViaRegularGame % _regularGameLockerCycleConfig.list.Count;
            var regularGameLockerCycleCfg = _regularGameLockerCycleConfig.list.ElementAt<RM_RegularGameLockerCycleConfig>(n);
            if (null != regularGameLockerCycleCfg)
            {
                return regularGameLockerCycleCfg._lockerTypes;
            }
        }
        return 0;
    }

    private void Load_RM_LockerBasicConfigList()
    {
        string jsonFileName = "RM_LockerBasicConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _lockerBasicConfig = JsonUtility.FromJson<RM_LockerBasicConfigList>(customJsonData);
        if (null == _lockerBasicConfig || null == _lockerBasicConfig.list
            || 0 == _lockerBasicConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _lockerBasicConfig.list.Count + " records");
        }
    }

    /// <summary>
    /// First row matching both league and locker id; null when absent, and then the allocation step
    /// returns an all-zero locker.
    /// </summary>
    private RM_LockerBasicConfig LookupLockerBasicConfiguration(int leagueId, int lockerId)
    {
        if (null != _lockerBasicConfig && _lockerBasicConfig.list.Count > 0)
        {
            var lockerBasicCfg = _lockerBasicConfig.list.Find(o => o._kLeagueId == leagueId && o._kLockerId == lockerId);
            return lockerBasicCfg;
        }
        return null;
    }

    private void Load_RM_LockerRarityConfigList()
    {
        string jsonFileName = "RM_LockerRarityConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _lockerRarityConfig = JsonUtility.FromJson<RM_LockerRarityConfigList>(customJsonData);
        if (null == _lockerRarityConfig || null == _lockerRarityConfig.list
            || 0 == _lockerRarityConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _lockerRarityConfig.list.Count + " records");
        }
    }
    /// <summary>
    /// Unlike the basic lookup, collects every row for the locker, one per rarity; an empty match
    /// becomes null so callers need only one check.
    /// </summary>
    private List<RM_LockerRarityConfig> LookupLockerRarityConfig(int leagueId, int lockerId)
    {
        if (null != _lockerRarityConfig && _lockerRarityConfig.list.Count > 0)
        {
            // FindAll never returns null, so the later null test matters only for the empty case.
            var lockerRarityCfgList = _lockerRarityConfig.list.FindAll(o => o._kLeagueId == leagueId && o._kLockerId == lockerId);
            if (null != lockerRarityCfgList && lockerRarityCfgList.Count > 0)
            {
                return lockerRarityCfgList;
            }
        }
        return null;
    }

    private void Load_RM_VirutalCurrencyRewardDamperConfigList()
    {
        string jsonFileName = "RM_VirutalCurrencyRewardDamperConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _vcRewardDamperConfig = JsonUtility.FromJson<RM_VirutalCurrencyRewardDamperConfigList>(customJsonData);
        if (null == _vcRewardDamperConfig || null == _vcRewardDamperConfig.list
            || 0 == _vcRewardDamperConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _vcRewardDamperConfig.list.Count + " records");
        }

        // Reset before rebuilding so a failed config leaves the array null rather than stale.
        _vcRewardDamper = null;

        if (null != _vcRewardDamperConfig && null != _vcRewardDamperConfig.list && _vcRewardDamperConfig.list.Count > 0)
        {
            // The array is sized by the row count and indexed by _kGameWonToday, so keys should
            // run 0..n-1: rows {0:100, 1:80, 2:50} give [100, 80, 50]; with keys {0, 1, 5} the key
            // 5 row is skipped and slot 2 stays 0, which zeroes currency at 2 wins.
            int n = _vcRewardDamperConfig.list.Count;
            _vcRewardDamper = new int[n];

            foreach (var vcRewardDamperCfg in _vcRewardDamperConfig.list)
            {
                int numOfGameWonToday = vcRewardDamperCfg._kGameWonToday;
                int dampingPct = vcRewardDamperCfg._vDampingPct;
                // we don't expect duplicated or configuration, because the database or json both use game won today as Key
                // not that json will use last one to over write previous settings if there is duplicated definition
                if (0 <= numOfGameWonToday && numOfGameWonToday < n)
                {
                    _vcRewardDamper[numOfGameWonToday] = dampingPct;
                }
            }
        }

    }

    private void Load_RM_CardDrawProbabilityConfigList()
    {
        string jsonFileName = "RM_CardDrawProbabilityConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _cardDrawProbabilityConfig = JsonUtility.FromJson<RM_CardDrawProbabilityConfigList>(customJsonData);
        if (null == _cardDrawProbabilityConfig || null == _cardDrawProbabilityConfig.list
            || 0 == _cardDrawProbabilityConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _cardDrawProbabilityConfig.list.Count + " records");
        }
    }
    /// <summary>
    /// Single object like the invite config, parsed without the list wrapper.
    /// </summary>
    private void Load_RM_CustomFreeAgentBasicConfig()
    {
        string jsonFileName = "RM_CustomFreeAgentBasicConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        _customFreeAgentBasicConfig = JsonUtility.FromJson<RM_CustomFreeAgentBasicConfig>(jsonData);
        if (null == _customFreeAgentBasicConfig)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " ok");
        }
    }
    private void Load_RM_CustomFreeAgentCardConfig()
    {
        string jsonFileName = "RM_CustomFreeAgentCardConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _customFreeAgentCardConfig = JsonUtility.FromJson<RM_CustomFreeAgentCardConfigList>(customJsonData);
        if (null == _customFreeAgentCardConfig || null == _customFreeAgentCardConfig.list
            || 0 == _customFreeAgentCardConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _customFreeAgentCardConfig.list.Count + " records");
        }
    }

    private void Load_RM_CustomFreeAgentDealsConfig()
    {
        string jsonFileName = "RM_CustomFreeAgentDealsConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _customFreeAgentDealsConfig = JsonUtility.FromJson<RM_CustomFreeAgentDealsConfigList>(customJsonData);
        if (null == _customFreeAgentDealsConfig || null == _customFreeAgentDealsConfig.list
            || 0 == _customFreeAgentDealsConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _customFreeAgentDealsConfig.list.Count + " records");
        }
    }
    
    private void Load_RM_DailyDealsConfigList()
    {
        string jsonFileName = "RM_DailyDealsConfig.json";
        string cfgFolder = Game.configController.GetConfigFolderPath();
        string jsonData = LoadConfigJsonData(cfgFolder, jsonFileName);

        string customJsonData = '{' + "\"list\":" + jsonData + '}';
        _dailyDealsConfig = JsonUtility.FromJson<RM_DailyDealsConfigList>(customJsonData);
        if (null == _dailyDealsConfig || null == _dailyDealsConfig.list
            || 0 == _dailyDealsConfig.list.Count)
        {
            Debug.LogError("Reward Manger - Invalid " + jsonFileName);
        }
        else
        {
            Debug.Log("RewardManager - read " + jsonFileName + " contains " + _dailyDealsConfig.list.Count + " records");
        }
    }

    /// <summary>
    /// Joins folder and file name. A path containing :// is fetched with Unity's WWW and the loop
    /// spins until the download is done, holding the calling frame; any other path is read
    /// synchronously with File.ReadAllText, which throws if the file is missing.
    /// </summary>
    private string LoadConfigJsonData(string cfgFolder, string fileName)
    {
        string fullFileName = Path.Combine(cfgFolder, fileName);
        string jsonData;

        if (fullFileName.Contains("://") || fullFileName.Contains(":///"))
        {
            var www = new WWW(fullFileName);
            while (!www.isDone)
            {
                
            }
            jsonData = www.text;
        } 
        else
        {
            jsonData = File.ReadAllText(fullFileName);
        }

        return jsonData;
    }

    /// <summary>
    /// Returns all candidate rows of the league, or null when there are none.
    /// </summary>
    private List<RM_DailyDealsConfig> LookupDailyDealsConfig(int leagueId)
    {
        if (null != _dailyDealsConfig && _dailyDealsConfig.list.Count > 0)
        {
            // Several rows may share a card id; GetDailyDeals handles that when it removes picked
            // cards.
            var dailyDealsCfgList = _dailyDealsConfig.list.FindAll(o => o._kLeagueId == leagueId);
            if (null != dailyDealsCfgList && dailyDealsCfgList.Count > 0)
            {
                return dailyDealsCfgList;
            }
        }
        return null;
    }

    /// <summary>
    /// Weighted random index: draws an integer in 1..sum and subtracts weights in order until it
    /// falls inside one. With weights {3, 0, 2} a draw of 4 passes slot 0 (4-3=1), skips slot 1
    /// since 1 &gt; 0, and lands on slot 2, so slot 2 wins 2 times in 5 and zero-weight slots are
    /// never picked. Returns -1 for a null array or all-zero weights.
    /// </summary>
    private int PickASlot(int[] preference)
    {
        if (null == preference)
        {
            return -1;
        }
        int n = preference.Length;

        int sum = 0;
        for (int i = 0; i < n; i++)
        {
            sum += preference[i];
        }
        if (0 == sum)
        {
            // all choice has no weight, which suggest not card is allowed to be selected
            return -1;
        }
        // Next's upper bound is exclusive, hence sum + 1 to make sum itself reachable.
        int anInt = _rnd.Next(1, (sum + 1));

        for (int i = 0; i < n; i++)
        {
            if (anInt <= preference[i])
            {
                return i;
            }
            else
            {
                anInt = anInt - preference[i];
            }
        }
        // With non-negative weights and a draw no larger than sum, the loop returns before
        // reaching this line.
        return -1;
    }

    /*
        rarityPreference contains up to 4 integers, these integers are the preferences of pick which rarity is to add cards to the locker.
    */
    private int SelectRarityOfCardRandomlyBasedOnPreference(int[] cardRarityPreference)
    {
        // A -1 from PickASlot (all weights zero) falls back to rarity 0, so callers always get a
        // usable index.
        int anInt = PickASlot(cardRarityPreference);
        if (anInt < 0)
        { 
            // This just happened when Rarity which has been expected to have minCardQty < 0, 
            // therefore all the remaining card is forced to have rarity 0
            return 0;
        }
        return anInt;
    }

    /*
        cardPreference contains multi preference defined in the preference list. Note: there must be no retired player.
    */
    private int selectCardRandomlyBasedOnPreference(int[] cardPreference)
    {
        // Unlike the rarity picker, -1 passes straight through and DetermineCardTypes logs it.
        return PickASlot(cardPreference);
    }

    /// <summary>
    /// Builds one log block with a line per rarity; the allocator concatenates these snapshots to
    /// trace its stages.
    /// </summary>
    private string printCardsAllocation4EachRarity(string prefix, RM_RarityAllocation[] allocation)
    {
        string text = "RM_Reward - rarity allocation: " + prefix + " \n";
        if (null != allocation)
        {
            for (int i = 0; i < allocation.Length; i ++)
            {
                text = text + "  rarity " + i
                            + " cardQty: " + allocation[i].cardQty
                            + " cardTypes: " + allocation[i].cardTypeQty
                            + "\n";
            }
        }
        return text;
    }

    /// <summary>
    /// Working tally for one rarity: total cards and how many distinct cards they spread over. The
    /// allocator keeps cardTypeQty from exceeding cardQty where it can, so each type has at least
    /// one card behind it.
    /// </summary>
    private class RM_RarityAllocation
    {
        public int cardQty;
        public int cardTypeQty;
    }

    /// <summary>
    /// Splits a locker's card total across rarities in stages: roll the total card and
    /// distinct-card counts from the locker ranges, grant each rarity its promised minimum and one
    /// type, hand out remaining cards by rarity weight, then hand out remaining types to rarities
    /// with spare cards. Example: 10 cards and 3 types with rows r1 min 2 and r2 min 1 leave 7
    /// cards and 1 type after the minimums. The log out-parameter collects a snapshot after each
    /// stage.
    /// </summary>
    private RM_RarityAllocation[] DetermineCardAllocation4EachRarity(RM_LockerBasicConfig lockerConfig, List<RM_LockerRarityConfig> lockerRarityConfigList, out string log)
    {
        log = string.Empty;
        // Entries are created up front so a missing locker config still yields MaxNumOfRarityTypes
        // zero rows rather than nulls.
        RM_RarityAllocation[] cardsAllocation4EachRarity = new RM_RarityAllocation[MaxNumOfRarityTypes];
        for (int n = 0; n < MaxNumOfRarityTypes; n ++)
        {
            cardsAllocation4EachRarity[n] = new RM_RarityAllocation();
        }
        if (null == lockerConfig)
        {
            log = "Missing Locker Config\n";
            return cardsAllocation4EachRarity;
        }

        // Inclusive ranges via +1 on the exclusive upper bound; Random.Next throws if a configured
        // minimum exceeds its maximum.
        int cardQtyLeft = _rnd.Next(lockerConfig._vMinCardQty, lockerConfig._vMaxCardQty + 1);
        int cardTypeQtyLeft = _rnd.Next(lockerConfig._vMinCardTyQty, lockerConfig._vMaxCardTyQty + 1);
        log = log + printCardsAllocation4EachRarity("1 initial - card Left: " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);

        if (null != lockerRarityConfigList)
        {
            int[] rarityWeight = new int[MaxNumOfRarityTypes];
 
            foreach (var c in lockerRarityConfigList)
            {
                // Rows with a rarity of MaxNumOfRarityTypes or more are skipped entirely, weight
                // included.
                int r = c._kRarity;
                int minCardQty = c._vMinCardQty;

                if (MaxNumOfRarityTypes > r)
                {
                    // I assume that the rarity promised card qty < overall promised card qty and promised card qty < total cardTypeQty
                    if (cardQtyLeft >= minCardQty && cardTypeQtyLeft > 0)
                    {
                        // A minimum is granted only while enough cards remain and a type is still
                        // free; otherwise the rarity starts empty and competes by weight. A zero
                        // minimum opens no type.
                        cardsAllocation4EachRarity[r].cardQty = minCardQty;
                        cardQtyLeft = cardQtyLeft - minCardQty;
                        if (minCardQty > 0)
                        {
                            cardsAllocation4EachRarity[r].cardTypeQty = 1;
                            cardTypeQtyLeft--;
                        }
                    }

                    // Recorded whether or not the minimum fit, so the rarity can still win extra
                    // cards; a later row for the same rarity overwrites it.
                    rarityWeight[r] = c._vWeight;
                }
            }
            log = log + printCardsAllocation4EachRarity("2 after assign promised allocation - card Left: " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);
            
            for (; cardQtyLeft > 0; cardQtyLeft --)
            {
                int[] rarityWeightForFurtherAssignment = new int[MaxNumOfRarityTypes];  // caution : this will never be null
                // While distinct types remain, every weighted rarity may be chosen, including
                // empty ones that would open a new type; once types run out only rarities already
                // holding cards keep their weight, so no new type is opened.
                if (cardTypeQtyLeft > 0)
                {
                    // if there is card type to be allocated, there is no zero allocation among rarity
                    for( int i= 0; i < MaxNumOfRarityTypes; i ++)
                    {
                        rarityWeightForFurtherAssignment[i] = rarityWeight[i];
                    }
                }
                else
                {
                    for (int i = 0; i < MaxNumOfRarityTypes; i++)
                    {
                        rarityWeightForFurtherAssignment[i] = cardsAllocation4EachRarity[i].cardQty > 0 ? rarityWeight[i] : 0;
                    }
                }
                int r = SelectRarityOfCardRandomlyBasedOnPreference(rarityWeightForFurtherAssignment);

                // An empty rarity can take the card only by opening a new type with it.
                if (0 == cardsAllocation4EachRarity[r].cardQty)
                {
                    if (cardTypeQtyLeft > 0)
                    {
                        cardTypeQtyLeft--;
                        cardsAllocation4EachRarity[r].cardQty = 1;
                        cardsAllocation4EachRarity[r].cardTypeQty = 1;
                    }
                }
                else
                {
                    cardsAllocation4EachRarity[r].cardQty++;    // this is the only place to add the card qty for rarity w/ card
                }
            }
            log = log + printCardsAllocation4EachRarity("3 after distribute remaining card - card Left: " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);
            // Leftover types go only to rarities holding more cards than types, so each added type
            // still has a card behind it. Example: rarity 0 with 5 cards and 1 type is eligible,
            // rarity 1 with 2 cards and 2 types is not.
            for (; cardTypeQtyLeft > 0; cardTypeQtyLeft--)
            {
                int[] rarityWeightForFurtherAssignment = new int[MaxNumOfRarityTypes];
                for (int i = 0; i < MaxNumOfRarityTypes; i++)
                {
                    rarityWeightForFurtherAssignment[i] = cardsAllocation4EachRarity[i].cardQty > cardsAllocation4EachRarity[i].cardTypeQty ? rarityWeight[i] : 0;
                }
                // If no rarity qualifies, the picker falls back to rarity 0.
                int r = SelectRarityOfCardRandomlyBasedOnPreference(rarityWeightForFurtherAssignment);
                cardsAllocation4EachRarity[r].cardTypeQty++;
            }
            log = log + printCardsAllocation4EachRarity("4 - after distribute remaining card type - card left : " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);
        }
        log = log + printCardsAllocation4EachRarity("5 - don't expect any card Left: " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);
        // cardQtyLeft is still positive only when there were no rarity rows, since the loop above
        // counts it down to 0; then every card and type goes to rarity 0, e.g. 5 cards over 2
        // types.
        if (cardQtyLeft > 0)
        {
            cardsAllocation4EachRarity[0].cardQty = cardQtyLeft;
            cardsAllocation4EachRarity[0].cardTypeQty = cardTypeQtyLeft;
        }

        log = log + printCardsAllocation4EachRarity("6 - after force allocation for remaining card, card Left: " + cardQtyLeft + " type Left: " + cardTypeQtyLeft, cardsAllocation4EachRarity);
        return cardsAllocation4EachRarity;
    }

    /// <summary>
    /// Turns per-rarity counts into concrete cards: builds a weight row per rarity indexed by card
    /// id, then for each rarity draws cardQty cards while steering toward cardTypeQty distinct ids,
    /// and returns one RM_Card per drawn id and rarity with its count. Returns an empty list for an
    /// allocation array of the wrong length or a missing draw config.
    /// </summary>
    private List<RM_Card> DetermineCardTypes(RM_RarityAllocation[] cardsAllocation4EachRarity, bool[] ownedCardTypes)
    {
        List<RM_Card> allocatedCard = new List<RM_Card>();


        if (null == cardsAllocation4EachRarity || cardsAllocation4EachRarity.Length != MaxNumOfRarityTypes)
        {
            return allocatedCard;
        }

        if (null != _cardDrawProbabilityConfig && _cardDrawProbabilityConfig.list.Count > 0)
        {
            // Card ids are used as array indexes, so they must lie in 0..row count-1; rows outside
            // that range are ignored.
            int numOfPlayer = _cardDrawProbabilityConfig.list.Count;
            int[][] cardProb4EachRarity = new int[MaxNumOfRarityTypes][];
            for(int r = 0; r < MaxNumOfRarityTypes; r ++)
            {
                cardProb4EachRarity[r] = new int[numOfPlayer];
                for (int i = 0; i < numOfPlayer; i ++)
                {
                    cardProb4EachRarity[r][i] = 0;
                }
            }

            foreach (var e in _cardDrawProbabilityConfig.list)
            {
                if (MaxNumOfRarityTypes > e._vRarity && numOfPlayer > e._kCardId)
                {
                    int weight = 0;
                    // Ids beyond the owned-flags array, or a null array, count as not owned.
                    if (null != ownedCardTypes && ownedCardTypes.Length > e._kCardId
                        && ownedCardTypes[e._kCardId])
                    {
                        weight = e._vProbIfHave;
                    }
                    else
                    {
                        weight = e._vProbIfNotHave;

                        // if the career path lead to retirement, the player shouldn't be drawn from
                        // first using the idx in .json to look up the player object,
                        // the player must not be null. then we check if the character is retired, 
                        // if this player is retired, then we suppress the card draw probability to 0
                        PlayerInfo playerInfo = Game.playerDB.GetPlayerByIdx(e._kCardId);
                        // Retirement is checked only for cards the user does not own, so an owned
                        // card keeps its owned-case weight.
                        if (playerInfo != null && playerInfo.HasRetired)
                        {
                            weight = 0;
                        }
                    }
                    // A later row with the same rarity and id overwrites this weight.
                    cardProb4EachRarity[e._vRarity][e._kCardId] = weight;
                }
            }

            for (int r = 0; r < MaxNumOfRarityTypes; r++)
            {
                RM_RarityAllocation wp = cardsAllocation4EachRarity[r];
                // The weight row for this rarity is edited during the draws below; it is rebuilt
                // on each call, so the edits do not carry over.
                int cardQtyLeft = wp.cardQty;
                int cardTypeQtyLeft = wp.cardTypeQty;
                int[] tempCount = new int[numOfPlayer];
                for (int i = 0; i < numOfPlayer; i++)
                {
                    tempCount[i] = 0;
                }
                for (;cardQtyLeft > 0; cardQtyLeft --)
                {
                    // Three cases per draw: with more cards than types left and types still open,
                    // any id may be drawn; with more cards than types but none open, only ids
                    // already drawn stay eligible; when cards left do not exceed types left, drawn
                    // ids are zeroed so the draw must be a new id. Example, 5 cards and 2 types:
                    // draws A, A, B use up the types, then draws 4-5 can only repeat A or B; if A
                    // repeats through draw 4, draw 5 is forced to a new id.
                    if (cardQtyLeft > cardTypeQtyLeft)
                    {
                        if (0 ==  cardTypeQtyLeft)
                        {
                            for (int i = 0; i < numOfPlayer; i++)
                            {
                                if (0 == tempCount[i])
                                {
                                    cardProb4EachRarity[r][i] = 0;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < numOfPlayer; i++)
                        {
                            if (0 < tempCount[i])
                            {
                                cardProb4EachRarity[r][i] = 0;
                            }
                        }
                    }
                    if (null == cardProb4EachRarity[r])
                    {
                        Debug.LogWarning("### RM - DetermineCardTypes - cardProb4EachRarity is null & r is " + r);
                    }
                    int seletedCardId = selectCardRandomlyBasedOnPreference(cardProb4EachRarity[r]);
                    // A failed pick (all weights zero) is logged and that card is not issued.
                    if (seletedCardId >= 0 && numOfPlayer > seletedCardId)
                    {
                        // Only the first copy of an id uses up a type.
                        if (tempCount[seletedCardId] == 0)
                        {
                            cardTypeQtyLeft--;
                        }
                        tempCount[seletedCardId] = tempCount[seletedCardId] + 1;
                    }
                    else
                    {
                        Debug.LogWarning("### RM - DetermineCardTypes - selected unexpected card:" + seletedCardId);
                    }
                }

                // Cards are emitted in ascending id within each rarity, rarities in ascending
                // order.
                for (int i = 0; i < numOfPlayer; i++)
                {
                    if (tempCount[i] > 0)
                    {
                        RM_Card aCard = new RM_Card(i, r, tempCount[i]);
                        allocatedCard.Add(aCard);
                    }
                }
            }
        }


        return allocatedCard;
    }

    /// <summary>
    /// Full locker pipeline for one league and locker id: rarity allocation, card draws, a promise
    /// built from the raw configs, then coin and gem rolls within the locker's inclusive ranges. A
    /// missing locker config still yields a reward whose locker has zero coins, gems and cards; a
    /// failed verifyLocker is only logged, and the reward is returned either way.
    /// </summary>
    public RM_Reward GetRewardOfSpecifiedLockerId(int leagueId, int lockerId, bool[] ownedCardTypes)
    {
        string log = string.Empty;
 
        RM_Reward reward = new RM_Reward();
        RM_LockerBasicConfig lockerBasicCfg = LookupLockerBasicConfiguration(leagueId, lockerId);
        List<RM_LockerRarityConfig> lockerRarityCfgList = LookupLockerRarityConfig(leagueId, lockerId);

        RM_RarityAllocation[] cardsAllocation4EachRarity = DetermineCardAllocation4EachRarity(lockerBasicCfg, lockerRarityCfgList, out log);

        List<RM_Card> allocatedCardList = DetermineCardTypes(cardsAllocation4EachRarity, ownedCardTypes);

        // The promise comes from the configs, so it shows the configured ranges, while
        // lockerReward holds what was actually rolled.
        reward.lockerPromise = new RM_LockerPromise(lockerBasicCfg, lockerRarityCfgList);

        int coins = 0;
        int gems = 0;
        if (null != lockerBasicCfg)
        {
            coins = _rnd.Next(lockerBasicCfg._vMinCoinQty, lockerBasicCfg._vMaxCoinQty + 1);
            gems = _rnd.Next(lockerBasicCfg._vMinGemQty, lockerBasicCfg._vMaxGemQty + 1);
        }
        reward.lockerReward = new RM_LockerReward(lockerId, coins, gems, allocatedCardList);

        if (!reward.verifyLocker())
        {
            Debug.LogWarning("RM - GetRewardOfSpecifiedLockerId - Failed Locker Verification - allocation log: \n" + log + "\n Reward:\n" + reward);
        }

        Debug.Log("RM - GetRewardOfSpecifiedLockerId( " + leagueId + "," + lockerId + ", ... ) - Reward:\n" + reward);

        return reward;
    }

    /// <summary>
    /// Returns 100 when no damping table was built, the table value when the win count falls inside
    /// it, and 0 past its end. With [100, 80, 50], 1 win gives 80 and 3 wins give 0.
    /// </summary>
    private int LookupDampingPct(int numOfRegularGameWonToday)
    {
        if (null != _vcRewardDamper)
        {
            int n = _vcRewardDamper.Length;
            if (n > numOfRegularGameWonToday)
            {
                return _vcRewardDamper[numOfRegularGameWonToday];
            }
            return 0;
        } 
        return 100;
    }

    /// <summary>
    /// Scales instance coins, gems and xp, the promised coin and gem ranges and the rolled locker
    /// coins and gems by the percentage, flooring each: 80 percent of 25 coins is floor(20.0) = 20,
    /// of 7 gems floor(5.6) = 5. Card quantities are not changed.
    /// </summary>
    private RM_Reward applyDamping(RM_Reward reward, int numOfRegularGameWonToday)
    {
        int dampingPct = LookupDampingPct(numOfRegularGameWonToday);
        // Dividing by 100.0 keeps the fraction; integer division would turn every value below 100
        // into 0.
        double dp = dampingPct / 100.0;
        if (null != reward)
        {
            if (null != reward.instanceReward)
            {
                reward.instanceReward.coins = Convert.ToInt32(Math.Floor(dp * reward.instanceReward.coins));
                reward.instanceReward.gems = Convert.ToInt32(Math.Floor(dp * reward.instanceReward.gems));
                reward.instanceReward.xps = Convert.ToInt32(Math.Floor(dp * reward.instanceReward.xps));
            }
            if (null != reward.lockerPromise)
            {
                reward.lockerPromise.maxCoinQty = Convert.ToInt32(Math.Floor(dp * reward.lockerPromise.maxCoinQty));
                reward.lockerPromise.minCoinQty = Convert.ToInt32(Math.Floor(dp * reward.lockerPromise.minCoinQty));
                reward.lockerPromise.maxGemQty = Convert.ToInt32(Math.Floor(dp * reward.lockerPromise.maxGemQty));
                reward.lockerPromise.minGemQty = Convert.ToInt32(Math.Floor(dp * reward.lockerPromise.minGemQty));
            }
            if (null != reward.lockerReward)
            {
                reward.lockerReward.coins = Convert.ToInt32(Math.Floor(dp * reward.lockerReward.coins));
                reward.lockerReward.gems = Convert.ToInt32(Math.Floor(dp * reward.lockerReward.gems));
            }
        }
        return reward;
    }


    public RM_InviteBasicConfig GetInviteBasicConfig()
    {
        return _InviteBasicConfig;
    }

    /// <summary>
    /// First ad watch row of the league, or null when none matches.
    /// </summary>
    public RM_AdWatchRewardConfig GetAdWatchRewardConfig(int leagueId)
    {
        return _AdWatchRewardConfig.list.Find(o => o._kLeagueId == leagueId);
    }

    /// <summary>
    /// Picks the locker from the cycle position, draws it, attaches the game's coin and gem
    /// instance reward with 0 xp, then damps all currency by today's win count. Without an instance
    /// row the reward keeps RM_Reward's default instanceReward.
    /// </summary>
    public RM_Reward GetRewardOfRegularGame(int leagueId, int gameId, bool[] ownedCardTypes, int numOfLockerEarnedViaRegularGame, int numOfRegularGameWonToday)
    {
        // The cycle position alone picks the locker id; the league then selects which locker
        // config rows apply.
        int lockerId = LookupLockerForRegularGame(numOfLockerEarnedViaRegularGame);
        RM_Reward reward = GetRewardOfSpecifiedLockerId(leagueId, lockerId, ownedCardTypes);
        RM_RegularGameInstanceRewardConfig regularGameRewardCfg = LookupRegularGameInstanceRewardConfig(leagueId, gameId);
        if (null != regularGameRewardCfg)
        {
            reward.instanceReward = new RM_InstanceReward(regularGameRewardCfg._vCoinQty, regularGameRewardCfg._vGemQty, 0);
        }

        // Damping runs last so it also covers the locker coins and gems just rolled.
        reward = applyDamping(reward, numOfRegularGameWonToday);
        
        Debug.Log("RM - GetRewardOfRegularGame( " 
            + leagueId + "," 
            + gameId + ", ... , "
            + numOfLockerEarnedViaRegularGame + " ,"
            + numOfRegularGameWonToday
            + ") - Reward:\n" + reward);

        return reward;
    }

    /// <summary>
    /// Instance-only reward with coins, gems and xp from the playoff row; no locker is drawn and no
    /// damping applies.
    /// </summary>
    public RM_Reward GetRewardOfPlayoffGame(int leagueId, int gameId, bool[] ownedCardTypes)
    {
        RM_PlayOffGameInstanceRewardConfig playoffGameRewardCfg = LookupPlayOffGameInstanceRewardConfig(leagueId, gameId);
        RM_Reward reward = new RM_Reward();
        if (null != playoffGameRewardCfg)
        {
            reward.instanceReward = new RM_InstanceReward(playoffGameRewardCfg._vCoinQty, playoffGameRewardCfg._vGemQty, playoffGameRewardCfg._vXpQty);
        }
        Debug.Log("RM - GetRewardOfPlayoffGame( "
            + leagueId + ","
            + gameId + ", ... )"
            + " - Reward:\n" + reward);

        return reward;
    }

    /// <summary>
    /// Chooses the league's winner or loser locker and draws it; with no league row the locker id
    /// stays 0.
    /// </summary>
    public RM_Reward GetRewardOfPlayoff(bool winner, int leagueId, bool[] ownedCardTypes)
    {
        int lockerId = 0;
        RM_LeagueConfig leagueCfg = DetermineLeagueConfig(leagueId);
        if (null != leagueCfg)
        {
            lockerId = (winner) ? leagueCfg._vWinnerLockerId : leagueCfg._vLoserLockerId;
        }

        RM_Reward reward = GetRewardOfSpecifiedLockerId(leagueId, lockerId, ownedCardTypes);

        Debug.Log("RM - GetRewardOfPlayoff( "
            + winner + ","
            + leagueId
            + ", ... )"
            + " - Reward:\n" + reward);


        return reward;
    }

    public RM_Reward GetRewardOfStartingPlayoff(int leagueId)
    {
        RM_Reward reward = new RM_Reward();

        // at the moment, no locker prize for starting playoff

        RM_LeagueConfig leagueCfg = DetermineLeagueConfig(leagueId);
        // Instance reward from the league's starting coins, gems and xp; without a league row the
        // reward stays empty.
        if (null != leagueCfg)
        {
            reward.instanceReward = 
                new RM_InstanceReward(leagueCfg._vStartingCoins, leagueCfg._vStartingGems, leagueCfg._vStartingXp);
        }

        Debug.Log("RM - GetRewardOfStartingPlayoff( "
            + leagueId + ")"
            + " - Reward:\n" + reward);
        return reward;
    }


    /// <summary>
    /// A locker is drawn only when both nullable ids have values; otherwise the reward starts
    /// empty. Either way the instance part is set to the given coins and gems with 0 xp, and no
    /// damping applies.
    /// </summary>
    public RM_Reward GetRewardOfChallengeBonus(int coinQty, int gemQty, int? leagueIdOfBonusLocker, int? idOfBonusLocker, bool[] ownedCardTypes)
    {
        RM_Reward reward;
        if (leagueIdOfBonusLocker.HasValue && idOfBonusLocker.HasValue)
        {
            reward = GetRewardOfSpecifiedLockerId(leagueIdOfBonusLocker.Value, idOfBonusLocker.Value, ownedCardTypes);
        } else
        {
            reward = new RM_Reward();
        }
         
        // for challenge bonus, the locker promise is NOT overloaded as specified, rather it only offer coins/gems
        reward.instanceReward = new RM_InstanceReward(coinQty, gemQty, 0);

        return reward;
    }


    /*
        I overload the locker promise, in other design I should bind it with the INSTANCE promise.
        
    */
    public RM_Reward GetRewardOfChallengePrize(
        int leagueIdOfBaseLocker, int idOfBaseLocker, 
        int qtyOfCoinsWon, int qtyOfGemsWon, 
        int additionalQtyOfCardsWon, int additionalQtyOfCardTypesWon, 
        int[] additionalQtyOfCardAllocatedPerRarity, 
        bool[] ownedCardTypes)
    {
        // Builds the prize from a base locker raised by the challenge bonuses: extra card counts
        // are first lifted to cover the extra types and per-rarity extras, then added to the base
        // ranges, and the result runs through the same allocation and card draw as an ordinary
        // locker.
        string log = string.Empty;
        RM_LockerBasicConfig lockerBasicCfgRef = LookupLockerBasicConfiguration(leagueIdOfBaseLocker, idOfBaseLocker);
        RM_LockerBasicConfig lockerBasicCfg = null;
        if (null != lockerBasicCfgRef)
        {
            // The bonuses below are added to the Clone() results, not to the rows held in
            // _lockerBasicConfig and _lockerRarityConfig.
            lockerBasicCfg = lockerBasicCfgRef.Clone();
        }

        List<RM_LockerRarityConfig> lockerRarityCfgListRef = LookupLockerRarityConfig(leagueIdOfBaseLocker, idOfBaseLocker);

        List<RM_LockerRarityConfig> lockerRarityCfgList = null;

        if (null != lockerRarityCfgListRef)
        {
            lockerRarityCfgList = new List<RM_LockerRarityConfig>();
            foreach (var cfg in lockerRarityCfgListRef)
            {
                lockerRarityCfgList.Add(cfg.Clone());
            }
        }

        // The final locker prize will be based on the base locker prize and add bonus promised by winning challenge
        RM_LockerPromise lockerPrize = new RM_LockerPromise(lockerBasicCfg, lockerRarityCfgList);
        // Snapshot of the unadjusted base promise.
        log = log + "0 - Pre-processing - challenge base prize: " + lockerPrize.ToString() + "\n";

        // in the code below we adjust the total qty to make it be greater than sum of qty defined in per rarity list
        if (additionalQtyOfCardsWon < additionalQtyOfCardTypesWon)
        {
            // Lifts the extra card count so it covers the extra types and the per-rarity extras.
            // Example: 3 cards, 5 types and {2, 2, 1, 0} become 5 cards from the types, then stay
            // 5 since the extras also sum to 5; with 3 cards, 1 type and the same extras the count
            // rises to 5 from the sum.
            additionalQtyOfCardsWon = additionalQtyOfCardTypesWon;
        }
        int sum = 0;
        if (null != additionalQtyOfCardAllocatedPerRarity && additionalQtyOfCardAllocatedPerRarity.Length > 0)
        {
            for (int i = 0; i < additionalQtyOfCardAllocatedPerRarity.Length; i++)
            {
                sum += additionalQtyOfCardAllocatedPerRarity[i];
            }
            if (additionalQtyOfCardsWon < sum)
            {
                additionalQtyOfCardsWon = sum;
            }
        }

        // locker promise might be 'overloaded' by add extra bonus promised by challenge that has won.
        if (null != lockerBasicCfg)
        {
            // Min and max grow by the same amount, so a fixed bonus shifts the whole range; e.g. a
            // base of 10-20 coins with 18 won becomes 28-38.
            lockerBasicCfg._vMinCoinQty += qtyOfCoinsWon;
            lockerBasicCfg._vMaxCoinQty += qtyOfCoinsWon;
            lockerBasicCfg._vMinGemQty += qtyOfGemsWon;
            lockerBasicCfg._vMaxGemQty += qtyOfGemsWon;
            // Cards, currency and distinct players are all added on top of the base locker.
            lockerBasicCfg._vMinCardQty += additionalQtyOfCardsWon;
            lockerBasicCfg._vMaxCardQty += additionalQtyOfCardsWon;
            lockerBasicCfg._vMinCardTyQty += additionalQtyOfCardTypesWon;
            lockerBasicCfg._vMaxCardTyQty += additionalQtyOfCardTypesWon;
        }
        if (null != lockerRarityCfgList && null != additionalQtyOfCardAllocatedPerRarity)
        {
            foreach (var cfg in lockerRarityCfgList)
            {
                // Extras are matched by rarity index; rarities beyond the array's length get none.
                if (cfg._kRarity < additionalQtyOfCardAllocatedPerRarity.Length)
                {
                    cfg._vMinCardQty += additionalQtyOfCardAllocatedPerRarity[cfg._kRarity];
                }
            }
        }

        RM_RarityAllocation[] cardsAllocation4EachRarity = DetermineCardAllocation4EachRarity(lockerBasicCfg, lockerRarityCfgList, out log);

        List<RM_Card> allocatedCardList = DetermineCardTypes(cardsAllocation4EachRarity, ownedCardTypes);

        RM_Reward reward = new RM_Reward();
        // Unlike the base snapshot logged above, this promise reflects the raised ranges.
        reward.lockerPromise = new RM_LockerPromise(lockerBasicCfg, lockerRarityCfgList);

        int coins = 0;
        int gems = 0;
        if (null != lockerBasicCfg)
        {
            coins = _rnd.Next(lockerBasicCfg._vMinCoinQty, lockerBasicCfg._vMaxCoinQty + 1);
            gems = _rnd.Next(lockerBasicCfg._vMinGemQty, lockerBasicCfg._vMaxGemQty + 1);
        }

        // The locker keeps the base locker id.
        reward.lockerReward = new RM_LockerReward(idOfBaseLocker, coins, gems, allocatedCardList);

        if (!reward.verifyLocker())
        {
            Debug.LogWarning("RM - GetRewardOfChallengePrize - Failed Locker Verification - allocation log: \n" + log + "\n Reward:\n" + reward);
        }

        Debug.Log("RM - GetRewardOfChallengePrize( "
            + leagueIdOfBaseLocker + ","
            + idOfBaseLocker + ", ... )"
            + " - Reward:\n" + reward);

        return reward;
    }

    /// <summary>
    /// Draws up to numOfDealsNeeded distinct cards from the league's daily deal rows by weight,
    /// with owned cards using _vProbIfHave and retired unowned cards excluded. Returns fewer deals,
    /// or an empty list, when weights run out or the league has no rows.
    /// </summary>
    public List<RM_DailyDeals> GetDailyDeals(int leagueId, int numOfDealsNeeded, bool[] ownedCardTypes)
    {
        List<RM_DailyDeals> deals = new List<RM_DailyDeals>();
        // A null owned array counts as owning nothing.
        int numOfCardTypes = (null == ownedCardTypes) ? 0 : ownedCardTypes.Length;

        List<RM_DailyDealsConfig> dailyDealsCfgRef = LookupDailyDealsConfig(leagueId);

        if (null != dailyDealsCfgRef)
        {
            int n = dailyDealsCfgRef.Count;
            int[] dealProbs = new int[n];   
            /*
            copy from configuration the probability corresponding with card Id,
            depending on whether the player owns the card; retired players are not selectable
            */

            RM_DailyDeals[] dealAsTemplate = new RM_DailyDeals[n];

            int c = 0;
            foreach (var cfg in dailyDealsCfgRef)
            {
                // The range check guards the index; an id outside it counts as not owned.
                if (0 <= cfg._vCardId && numOfCardTypes > cfg._vCardId && ownedCardTypes[cfg._vCardId])
                {
                    dealProbs[c] = cfg._vProbIfHave;
                }
                else
                {
                    dealProbs[c] = cfg._vProbIfNotHave;
                    // if the career path lead to retirement, the player shouldn't be drawn from
                    // first using the idx in .json to look up the player object,
                    // the player must not be null. then we check if the character is retired, 
                    // if this player is retired, then we suppress the card draw probability to 0
                    PlayerInfo playerInfo = Game.playerDB.GetPlayerByIdx(cfg._vCardId);
                    // As in card draws, retirement only zeroes not-owned entries.
                    if (playerInfo != null && playerInfo.HasRetired)
                    {
                        dealProbs[c] = 0;
                    }

                }


                // Templates are built from every row in the same order as dealProbs, so a picked
                // index maps straight to its deal.
                dealAsTemplate[c] = new RM_DailyDeals(cfg);
                
                c++;
            }

            int selectionNeeded = numOfDealsNeeded;
            int upperboundForTry = n;    // only try WITHIN the number of weight otherwise it may get in to dead loop when the acl player "has all"
            // At most n picks are made. Example: 5 rows and 3 deals needed give up to 5 tries; a
            // -1 pick from all-zero weights still spends a try.
            while(upperboundForTry > 0 && selectionNeeded > 0)
            {
                upperboundForTry--;
                int idx = PickASlot(dealProbs);
                if (idx >= 0) 
                {
                    selectionNeeded--;
                    RM_DailyDeals selectDeal = dealAsTemplate[idx];
                    // The template object itself is added, so each listed deal is the one built
                    // from its row.
                    deals.Add(selectDeal);
                    // remove the probability of getting the card player
                    for (int i = 0; i < dealAsTemplate.Length; i ++)
                    {
                        // Several rows may share a card id; all are zeroed so the same card cannot
                        // come back at a different price.
                        if (dealAsTemplate[i].cardId == selectDeal.cardId)
                        {
                            // find out the player has been selected, remove the weight, 
                            // the dealProb should be an array that contains probabiliy of selecting player corresponding to cardId
                            dealProbs[i] = 0;
                        }
                    }

                }
            }
        }

        return deals;
    }

    /// <summary>
    /// Per-card scratch record for the free agent draw: config inputs, roster progress, and the
    /// derived multiplier and final weight that PickAFreeAgentDeal reads and zeroes.
    /// </summary>
    private class CustomFreeAgentWorkspace
    {
        public int _cardId;
        public int _rarity;
        public float _weight;
        public float _rm;
        public int _cardQty;
        public int _coinQty;
        public int _gemQty;

        public int _numOfCardsOwned;
        public int _numOfCardToLevel;
        public int _dNumOfCardsNeeded;
        public float _dMultiplier;
        public float _dFinalWeight;
    }
    /// <summary>
    /// Builds a weighted candidate for each card row, where final weight = base weight × the deal's
    /// _vRm × a multiplier from how far the deal's card quantity closes the gap to the next level,
    /// zeroes excluded cards, then draws numOfDealsNeeded deals without repeats. Fewer deals come
    /// back when weights run out; an empty array when any config is missing.
    /// </summary>
    public RM_DailyDeals[] GetCustomFreeAgentDeals(int leagueId, int numOfDealsNeeded, RM_DailyDeals[] excludedDeals)
    {
        Debug.Log("RM - GetCustomFreeAgentDeals - start");
        List<CustomFreeAgentWorkspace> freeAgentWorkspaces = new List<CustomFreeAgentWorkspace>();

        List<RM_DailyDeals> selectedFreeAgentDelas = new List<RM_DailyDeals>();

        if (null == _customFreeAgentBasicConfig 
            || null == _customFreeAgentCardConfig || null == _customFreeAgentCardConfig.list
            || null == _customFreeAgentDealsConfig || null == _customFreeAgentDealsConfig.list)
        {
            Debug.LogError("Reward Manager - GetCustomFreeAgentDeals - missing configuration");
            return selectedFreeAgentDelas.ToArray();
        }

        float m = _customFreeAgentBasicConfig._vM;
        float n = _customFreeAgentBasicConfig._vN;
        float om = _customFreeAgentBasicConfig._vOM;
        float k = _customFreeAgentBasicConfig._vK;
        float p = _customFreeAgentBasicConfig._vP;

        foreach (var cardCfg in _customFreeAgentCardConfig.list)
        {
            CustomFreeAgentWorkspace fw = new CustomFreeAgentWorkspace();
            fw._cardId = cardCfg._kCardId;
            fw._rarity = cardCfg._vRarity;
            fw._weight = cardCfg._vWeight;
            // Deal terms depend on the league and the card's rarity; no matching row, or a card
            // quantity of 0 or less, zeroes the weight.
            var customDealCfg = _customFreeAgentDealsConfig.list.Find(o => o._kLeagueId == leagueId && o._kRarity == cardCfg._vRarity);
            if (null != customDealCfg)
            {
                fw._cardQty = customDealCfg._vCardQty;
                fw._coinQty = customDealCfg._vCoinQty;
                fw._gemQty = customDealCfg._vGemQty;
                fw._rm = customDealCfg._vRm;

                if ( 0 >= fw._cardQty)
                {
                    fw._weight = 0;
                }
            } else
            {
                fw._weight = 0;
            }
            // Roster cards use their real count and level; other cards count as 0 owned at level 0
            // of their configured rarity, and only those are checked for retirement.
            PlayerInfo myCard = Game.userInfo.GetRosterPlayerByIdx(fw._cardId);
            if (null != myCard)
            {
                fw._numOfCardsOwned = Game.userInfo.GetRosterCardCount(myCard._idx);
                fw._numOfCardToLevel = Game.playerDB.GetUpgradeCardInfo(myCard._cardRarity,
                    Mathf.FloorToInt(myCard._level)).cards;
            } else
            {
                fw._numOfCardsOwned = 0;
                fw._numOfCardToLevel = Game.playerDB.GetUpgradeCardInfo(fw._rarity,
                    Mathf.FloorToInt(0f)).cards;
                PlayerInfo unknownCard = Game.playerDB.GetPlayerByIdx(cardCfg._kCardId);
                if (null != unknownCard && unknownCard.HasRetired)
                {
                    fw._weight = 0;
                }
            }
            // Cards still missing for the next level; 0 or less means the user already holds
            // enough.
            fw._dNumOfCardsNeeded = fw._numOfCardToLevel - fw._numOfCardsOwned;

            fw._dMultiplier = 1.0f;
            try
            {
                float mp = 0;
                // Multiplier cases: no copies owned gives 1; enough owned gives _vN; a deal larger
                // than the gap gives _vM; otherwise an exponential curve in ratio = cardQty / gap.
                if (0 == fw._numOfCardsOwned)
                {
                    mp = 1.0f;
                } else if (0 >= fw._dNumOfCardsNeeded)
                {
                    mp = n;
                }
                else
                {
                    float ratio = (float) fw._cardQty / (float) fw._dNumOfCardsNeeded;
                    if (ratio > 1.0f)
                    {
                        mp = m;
                    } else
                    {
                        // Worked example with m=2, om=1.5, k=0.5, p=1 and ratio 0.5 (5 cards
                        // against a gap of 10): 0.5 + 0.5 × e^0.5 × (2 - 0.5) = 0.5 + 0.5 × 1.6487
                        // × 1.5 ≈ 1.74.
                        mp = om - 1.0f + k * (float) Math.Exp((double) (p * ratio)) * (m - (om - 1.0f));
                    }
                }
                fw._dMultiplier = mp;
            } catch (Exception e)
            {
                // On an exception the multiplier keeps its 1.0 default.
                Debug.LogError("Reward Manager - GetCustomFreeAgentDeals - got execption when determine multipler " + e);
            }
  
            // E.g. base weight 10, _vRm 1 and multiplier 1.74 give a final weight of 17.4; any
            // zero factor removes the card from the draw.
            fw._dFinalWeight = fw._weight * fw._rm * fw._dMultiplier;

            freeAgentWorkspaces.Add(fw);
        }

        if (null != excludedDeals)
        {
            foreach (RM_DailyDeals deal in excludedDeals)
            {
                // Only the first workspace with that card id is zeroed.
                CustomFreeAgentWorkspace fw = freeAgentWorkspaces.Find(o => o._cardId == deal.cardId);
                if (null != fw)
                {
                    fw._dFinalWeight = 0;
                    Debug.Log("Reward Manager - CFA - Excluded : " + deal.cardId);
                }
            }
        }
        // count the number of qty to promise for leveling the card up.
        CustomFreeAgentWorkspace[] aFreeAgentWorkspace = freeAgentWorkspaces.ToArray();
        // Each pick zeroes the chosen card, so successive deals differ; a null pick means all
        // weights are spent and is skipped.
        for (int i = 0; i < numOfDealsNeeded; i ++)
        {
            RM_DailyDeals deal = PickAFreeAgentDeal(aFreeAgentWorkspace, true);
            if (null != deal)
            {
                selectedFreeAgentDelas.Add(deal);
            }
        }
        return selectedFreeAgentDelas.ToArray();
    }

    /// <summary>
    /// Float version of the weighted pick: scales a uniform draw in [0, 1) by the total weight and
    /// subtracts weights in order. With weights {0, 3, 1} and a draw of 3.5, slot 0 leaves 3.5,
    /// slot 1 leaves 0.5, and slot 2 (1 &gt;= 0.5) is chosen. Returns null when the total is 0 or
    /// less.
    /// </summary>
    private RM_DailyDeals PickAFreeAgentDeal(CustomFreeAgentWorkspace[] deals, bool removeSelectedDeal)
    {
        if (deals == null)
        {
            return null;
        }
        int n = deals.Length;
        float totalWeight = 0;
        for (int i = 0; i < n; i++)
        {
            totalWeight += deals[i]._dFinalWeight;
        }
        if (0 >= totalWeight)
        {
            // all choice has no weight, which suggest not card is allowed to be selected
            // e.g  level up guaranteed;
            return null;
        }

        float anFloat = (float) _rnd.NextDouble() * totalWeight;

        for (int i = 0; i < n; i++)
        {
            if (deals[i]._dFinalWeight >= anFloat)
            {
                CustomFreeAgentWorkspace d = deals[i];
                Debug.Log("Reward Manager - Seleted CFA - id: " + d._cardId
                    + " R: " + d._rarity + " W: " + d._weight + " RM: " + d._rm
                    + " Q: " + d._cardQty + " $: " + d._coinQty
                    + " O: " + d._numOfCardsOwned + " L: " + d._numOfCardToLevel + " N: " + d._dNumOfCardsNeeded
                    + " RATIO: " + d._cardQty + "/(" + d._numOfCardToLevel + " - " + d._numOfCardsOwned
                    + ")"
                    + " M: " + d._dMultiplier + " F: " + d._dFinalWeight);
                // Zeroing the chosen weight lets the caller draw without replacement across calls
                // on the same array.
                if (removeSelectedDeal)
                {
                    deals[i]._dFinalWeight = 0;
                }
                // A new deal object is built from the workspace, carrying its card id and its
                // card, coin and gem quantities.
                return new RM_DailyDeals(
                    deals[i]._cardId,
                    deals[i]._cardQty,
                    deals[i]._coinQty,
                    deals[i]._gemQty);
            }
            else
            {
                anFloat = anFloat - deals[i]._dFinalWeight;
            }
        }
        return null;
    }

}
