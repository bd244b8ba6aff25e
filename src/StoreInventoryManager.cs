/*
 * Holds the store's catalogue and the player's view of it: at start it restores the daily-deal
 * countdown from PlayerPrefs and loads the gold and locker product lists from JSON config files.
 * Special offers are filtered by league, time window, purchase history and win/loss thresholds.
 * The SKUs the player last saw are kept so later checks can spot unseen offers. A daily deal set
 * is generated, stored as JSON in PlayerPrefs and replaced when a countdown built on device
 * uptime, with a server-time backup, runs out. The countdown lives in _sysTimer and _serverTimer,
 * which LoadTimers must fill before GetRemainingTime or GetDailyDeals reads them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

/// <summary>
/// Start runs LoadTimers before the config loads, so the stored deal deadlines are in memory before
/// any store query.
/// </summary>
public class StoreInventoryManager : MonoBehaviour
{
    /// <summary>
    /// Both lists start empty and are replaced only when their config file parses with at least one
    /// entry.
    /// </summary>
    private List<ProductInfo> _lockerProductInfos = new List<ProductInfo>();
    private List<ProductInfo> _goldProductInfos = new List<ProductInfo>();
    /// <summary>
    /// Period in seconds after which a new daily deal set is made. It is public and mutable, and
    /// EnableFreeAgentDebugMode lowers it to 60.
    /// </summary>
    public static int TwentyFourHoursInterval = 86400;
    /// <summary>
    /// Number of deals requested from the classic algorithm. CreateFreeAgentDeals asks for 2
    /// classic plus 1 custom, or 3 plus 3 in debug mode.
    /// </summary>
    private static int NumOfFreeAgentWithClassicAlgorithm = 2;
    private static int NumOfFreeAgentWithCustomAlgorithm = 1;

    /// <summary>
    /// Stores the JSON of the current deal set. The observed key stores a copy of that JSON from
    /// the last time the player saw the store; the two strings are compared to detect a new set.
    /// </summary>
    private const string _dailyDealsKey = "store_dailydeals_players";
    private const string _observedDailyDealsKey = "observed_store_dailydeals_players";
    /// <summary>
    /// Deadline on the device-uptime clock from TimeManager.GetSysUpTime, in seconds. A value of 0
    /// means no countdown has been started.
    /// </summary>
    private long _sysTimer;
    /// <summary>
    /// Deadline on the server clock, set only once a server-time request answers. GetRemainingTime
    /// uses it to correct _sysTimer.
    /// </summary>
    private long _serverTimer;
    private const string SYS_TIMER_KEY = "FREE_AGENT_SYS_TIMER";
    private const string SERVER_TIMER_KEY = "FREE_AGENT_SERVER_TIMER";

    // Start is called before the first frame update
    void Start()
    {
        // Must come first so GetRemainingTime sees the stored deadlines instead of treating the
        // countdown as never started.
        LoadTimers();
        LoadGoldStoreDataFromFile();
        LoadLockersStoreDataFromFile();
    }

    /// <summary>
    /// Marks what the store currently shows as seen. The daily-deal snapshot is taken at once. The
    /// offer SKUs are recorded later, in the server-time callback, and only when online,
    /// authenticated and given a positive server time.
    /// </summary>
    public void TrackPresentedOffers()
    {
        // retrieve current special offers
        if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
        {
            TimeManager.GetServerTime((serverTime) =>
            {
                if (serverTime > 0)
                {
                    // Uses the same filter and arguments as CallMeIfThereIsNewStoreItem, so the
                    // SKUs stored here line up with the ones that method compares.
                    List<ProductInfo> currentOffers = Game.storeInventoryManager.getAvailableSpecialOffer(Game.purchaseService.specialOfferCollection, serverTime, Game.userInfo.hiUnlockedMapIdx);
                    // track skus as the last viewed ones
                    Game.storeInventoryManager.SetLastReadSpecialOffer(currentOffers);
                }
            });
        }

        SaveObservedDailyDeals();
    }

    /// <summary>
    /// Passes the callback a count from 0 to 2: one for any unseen special offer and one for a
    /// changed daily deal set. For example, an unseen offer plus a new deal set gives 2. The
    /// callback never runs when offline, unauthenticated or when server time is not positive.
    /// </summary>
    public void CallMeIfThereIsNewStoreItem(Action<int> callback)
    {
        if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
        {
            TimeManager.GetServerTime((serverTime) =>
            {
                if (serverTime > 0)
                {
                    List<ProductInfo> currentOffers = Game.storeInventoryManager.getAvailableSpecialOffer(Game.purchaseService.specialOfferCollection, serverTime, Game.userInfo.hiUnlockedMapIdx);
                    int numOfNewStoreItem = 0;

                    if (IsThereAnyUnreadOffer(currentOffers))
                    {
                        numOfNewStoreItem++;
                    }

                    if (IsThereNewDailyDeals())
                    {
                        Debug.Log("StoreInventory Manager - CallMeIfThereIsNewStoreItem - new Daily Deal ");
                        numOfNewStoreItem++;
                    }

                    callback(numOfNewStoreItem);
                }
            });
        }
    }

    /// <summary>
    /// The flag is set only inside the server-time callback, and only when IsThereNewDailyDeals
    /// holds.
    /// </summary>
    public bool CallMeIfThereIsNewDailyDeal()
    {
        bool isThereNewStoreItem = false;
        if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
        {
            TimeManager.GetServerTime((serverTime) =>
            {
                if (serverTime > 0)
                {
                    if (IsThereNewDailyDeals())
                    {
                        isThereNewStoreItem = true;
                    }
                }
            });
        }

        return isThereNewStoreItem;
    }

    /// <summary>
    /// Same pattern as CallMeIfThereIsNewDailyDeal, but the flag is set when any currently
    /// available offer has an SKU missing from the viewed list.
    /// </summary>
    public bool CallMeIfThereIsNewOffers()
    {
        bool isThereNewStoreItem = false;
        if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
        {
            TimeManager.GetServerTime((serverTime) =>
            {
                if (serverTime > 0)
                {
                    List<ProductInfo> currentOffers = Game.storeInventoryManager.getAvailableSpecialOffer(Game.purchaseService.specialOfferCollection, serverTime, Game.userInfo.hiUnlockedMapIdx);
                    if (IsThereAnyUnreadOffer(currentOffers))
                    {
                        isThereNewStoreItem = true;
                    }
                }
            });
        }

        return isThereNewStoreItem;
    }

    public List<ProductInfo> lockerProductInfos { get { return _lockerProductInfos; } }
    /// <summary>
    /// Reads lockersStoreData.json from the config folder. Paths with a URL scheme go through WWW;
    /// all others are read from disk.
    /// </summary>
    private void LoadLockersStoreDataFromFile()
    {
        string fileName = "lockersStoreData.json";
        string productInfoFolder = Game.configController.GetConfigFolderPath();

        Debug.Log("Purchase - read " + fileName + " from " + productInfoFolder);

        string pathToFile = Path.Combine(productInfoFolder, fileName);
        string dataAsJson;
        if (pathToFile.Contains("://") || pathToFile.Contains(":///"))
        {
            //WebPlayer
            WWW www = new WWW(pathToFile);
            while (!www.isDone) ;
            dataAsJson = www.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(pathToFile);
        }

        // JsonUtility needs a wrapper object, so the file must hold a top-level "lockers" array.
        LockersProductInfoCollection loadedData = JsonUtility.FromJson<LockersProductInfoCollection>(dataAsJson);

        // On a missing or empty array, an error is logged and _lockerProductInfos keeps its
        // earlier contents.
        if (loadedData == null || loadedData.lockers == null || loadedData.lockers.Length == 0)
        {
            Debug.LogError("Purcahse Service Failed to load Locker Store Configuration" + fileName);
        }
        else
        {
            _lockerProductInfos = loadedData.lockers.ToList();
            Debug.Log("Purcahse - read " + fileName + " contains " + _lockerProductInfos.Count + " entries");
        }
    }

    public List<ProductInfo> goldProductInfos { get { return _goldProductInfos; } }
    /// <summary>
    /// Same loading steps as the locker store, but the file must hold a top-level "gold" array.
    /// </summary>
    private void LoadGoldStoreDataFromFile()
    {
        string fileName = "goldStoreData.json";
        string productInfoFolder = Game.configController.GetConfigFolderPath();

        Debug.Log("Purchase - read " + fileName + " from " + productInfoFolder);

        string pathToFile = Path.Combine(productInfoFolder, fileName);
        string dataAsJson;
        if (pathToFile.Contains("://") || pathToFile.Contains(":///"))
        {
            //WebPlayer
            WWW www = new WWW(pathToFile);
            while (!www.isDone) ;
            dataAsJson = www.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(pathToFile);
        }

        GoldProductInfoCollection loadedData = JsonUtility.FromJson<GoldProductInfoCollection>(dataAsJson);

        if (loadedData == null || loadedData.gold == null || loadedData.gold.Length == 0)
        {
            Debug.LogError("Purcahse Service Failed to load Gold Store Configuration" + fileName);
        }
        else
        {
            _goldProductInfos = loadedData.gold.ToList();
            Debug.Log("Purcahse - read " + fileName + " contains " + _goldProductInfos.Count + " entries");
        }
    }

    #region Special Offer
    public bool hasPurchasedThisSpecialOffer(string specialOfferSKU)
    {
        return Game.userInfo.HasThisSpecialOfferPurchased(specialOfferSKU);
    }

    /// <summary>
    /// Returns the offers for currentLeagueId whose window holds epochTimeNow (Unix seconds) and
    /// that the player has not bought. Event-driven offers must also meet every win/loss minimum
    /// and still have time left on their per-player countdown. Each added product gets
    /// remainingTimeInSec.
    /// </summary>
    public List<ProductInfo> getAvailableSpecialOffer(SpecialOfferCollection products, long epochTimeNow, int currentLeagueId)
    {
        Debug.Log("Store Manager - getAvailableSpecialOffer - for league: " + currentLeagueId + " epochTimeNow: " + epochTimeNow);

        // save the ending time of the first instance of event type product using this universal sku
        // calculate the remaining time after loading the special offered items from config, if event type product is still valid
        System.DateTime epochTimeTicksNow_asDateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, 0, DateTimeKind.Utc);
        // Turns the server's Unix seconds into a UTC DateTime so it can be compared with the
        // parsed start and end strings.
        epochTimeTicksNow_asDateTime = epochTimeTicksNow_asDateTime.AddSeconds(epochTimeNow);

        // The league's regular season and playoff totals are read once, before the loop, and
        // checked against each event-driven offer's minimums.
        int rsGameWon = Game.userInfo.GetTotalRegularSeasonWinsForMap(currentLeagueId);
        int rsGameLost = Game.userInfo.GetTotalRegularSeasonLossesForMap(currentLeagueId);
        int rsGamesPlayed = rsGameWon + rsGameLost;

        int poGameWon = Game.userInfo.GetTotalPlayoffWinsForMap(currentLeagueId);
        int poGameLost = Game.userInfo.GetTotalPlayoffLossesForMap(currentLeagueId);
        int poGamesPlayed = poGameWon + poGameLost;

        List<ProductInfo> specialOffers = new List<ProductInfo>();
        ProductInfo product;
        foreach (ProductInfo specialProduct in products.specialOffers)
        {
            product = specialProduct;
            // The try sits inside the loop, so a bad date string or other error logs and skips
            // only that product.
            try
            {
                // Offers for other leagues, or missing a start or end time, are skipped silently.
                if (currentLeagueId == product.leagueId && !string.IsNullOrEmpty(product.startTime) && !string.IsNullOrEmpty(product.endTime))
                {
                    System.DateTime startTime = System.DateTime.Parse(product.startTime);
                    System.DateTime endTime = System.DateTime.Parse(product.endTime);
                    //convert epochTimeNow to DateTime
                    Debug.Log("Store Manager - getAvailableSpecialOffer - start time: " + startTime + " endTime: " + endTime);
                    // Both bounds are strict, so an offer is excluded at exactly its start or end
                    // instant.
                    if (epochTimeTicksNow_asDateTime.CompareTo(startTime) > 0 && epochTimeTicksNow_asDateTime.CompareTo(endTime) < 0)
                    {
                        // current offer is within a period of time, validate condition of this offer
                        int remainSecBeforeEventProductExpire = Convert.ToInt32((endTime - epochTimeTicksNow_asDateTime).TotalSeconds);

                        // The SKU built here matches GetSkusFromOffers, so purchase and
                        // viewed-state lookups use the same key.
                        if (string.IsNullOrEmpty(product.sku))
                        {
                            // generate a unique sku for each type of content
                            product.sku = GenerateSku(product);
                        }

                        if (!hasPurchasedThisSpecialOffer(product.sku))
                        {
                            // current player did not purchase this special offer period
                            // determine if this type of offer is event driven, event driven offer can only be obtained after a game is finished 
                            if (product.eventDriven > 0)
                            {
                                // save number of milsec after epochEndTime as the expire time for event driven offer
                                bool available = true;

                                // All six minimums must be met. Failing any one of them leaves
                                // available false.
                                if (rsGameWon < product.minRsGameWon)
                                {
                                    available = false;
                                }
                                if (rsGameLost < product.minRsGameLose)
                                {
                                    available = false;
                                }
                                if (rsGamesPlayed < product.minRsGamePlayed)
                                {
                                    available = false;
                                }
                                if (poGameWon < product.minPoGameWon)
                                {
                                    available = false;
                                }
                                if (poGameLost < product.minPoGameLose)
                                {
                                    available = false;
                                }
                                if (poGamesPlayed < product.minPoGamePlayed)
                                {
                                    available = false;
                                }

                                // user can start the offer before endTime
                                // but the offer duration should only count the event duration but not the expire time
                                // so if event duration is smaller than the remaining offer, we count towards the event duration
                                if (available) // so if event duration is smaller than the remaining offer, we count towards the event duration
                                {
                                    // Caps the event countdown at the time left in the window.
                                    // With 7200 seconds left, an eventDuration of 3600 gives 3600,
                                    // and 10800 gives 7200.
                                    int waitingPeriodInSec = (product.eventDuration > remainSecBeforeEventProductExpire) ? remainSecBeforeEventProductExpire : product.eventDuration;
                                    // Only the first call stores an end time (now +
                                    // waitingPeriodInSec). Later calls measure against that stored
                                    // end, so the countdown keeps running between sessions.
                                    product.remainingTimeInSec = GetRemainingTimeOfEventOffer(product.sku, waitingPeriodInSec, epochTimeNow);
                                    Debug.Log("Store Manager - getAvailableSpecialOffer - remaining time is " + product.remainingTimeInSec);
                                    // Once the stored end has passed, the result is zero or
                                    // negative and the offer is dropped.
                                    if (product.remainingTimeInSec > 0)
                                    {
                                        specialOffers.Add(product);
                                    }
                                    else
                                    {
                                        // event driven is expired
                                    }
                                }
                            }
                            else
                            {
                                // normal special offer - available for a defined period of time
                                product.remainingTimeInSec = (long)(endTime.Subtract(epochTimeTicksNow_asDateTime)).TotalSeconds;
                                // A non-event offer counts down to the window end, which is the
                                // same for every player.
                                specialOffers.Add(product);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Store Inventory Manager - got error: " + e + ",while processing special offer product: " + product.Id);
            }
        }

        return specialOffers;
    }

    /// <summary>
    /// Replaces the whole viewed list. An empty offer list stores null SKUs, so any later offer
    /// then counts as unseen.
    /// </summary>
    public void SetLastReadSpecialOffer(List<ProductInfo> offers)
    {
        UserInfo.SkusOfSpecialOffer skusOfSpecialOffer = new UserInfo.SkusOfSpecialOffer();
        skusOfSpecialOffer.skus = GetSkusFromOffers(offers);
        Game.userInfo.ViewedSpecialOfferSkus = skusOfSpecialOffer;
    }
    #endregion

    #region DailyDeals
    /// <summary>
    /// Returns the current deal set. It makes and saves a new set when the countdown has run out,
    /// or when nothing usable is stored. On the very first call the countdown is started, so the
    /// stored-data path runs and creates the first set.
    /// </summary>
    public RM_DailyDeals[] GetDailyDeals()
    {
        // This check has side effects: it can start or restart the countdown through
        // GetRemainingTime and SetTimers.
        if (IsNeedNewDailyDealSet())
        {
            RM_DailyDeals[] dailyDeals = CreateFreeAgentDeals();
            SaveDailyDeals(dailyDeals);

            return dailyDeals;
        }

        string storedDailyDealsJson = PlayerPrefs.GetString(_dailyDealsKey);
        StoreInventoryManager.DailyDealsSet storedDailyDealsSet = JsonUtility.FromJson<StoreInventoryManager.DailyDealsSet>(storedDailyDealsJson);
        RM_DailyDeals[] storedDeals;
        if (storedDailyDealsSet == null || storedDailyDealsSet.Deals == null || storedDailyDealsSet.Deals.Length <= 0)
        {
            storedDeals = CreateFreeAgentDeals();
            SaveDailyDeals(storedDeals);
        }
        else
        {
            storedDeals = storedDailyDealsSet.Deals;
        }

        return storedDeals;
    }

    /// <summary>
    /// Records a purchase in the stored deal set. The observed snapshot is then refreshed, because
    /// changing purchasedQty changes the stored JSON, which IsThereNewDailyDeals would otherwise
    /// report as a new set.
    /// </summary>
    public void UpdateDailyDealsWithPurchasedQtyInfo(ProductInfo product, int purchaseQty)
    {
        // for free agent daily deal, only purchased once.
        product.isAvailableToPurchase = false;
        
        RM_DailyDeals[] dailyDeal = GetDailyDeals();

        foreach (RM_DailyDeals deal in dailyDeal)
        {
            // The ID match is by string, and every deal with that card ID gets the quantity added.
            if (deal.cardId.ToString() == product.Id)
            {
                deal.purchasedQty += purchaseQty;
            }
        }

        SaveDailyDeals(dailyDeal);
        SaveObservedDailyDeals();
    }

    /// <summary>
    /// Passes a no-op callback without forcing calibration. In the reboot case with a stored server
    /// deadline, the server answer still updates _sysTimer even though this callback ignores it.
    /// </summary>
    bool IsNeedNewDailyDealSet()
    {
        long remainingTime = GetRemainingTime(TwentyFourHoursInterval, (serverRemainingTime) => {});
        // When the countdown has expired, SetTimers starts a full new period from now on both
        // clocks.
        if (remainingTime <= 0)
        {
            // Update the expire time for temporary free agent, which will be refresh in next login
            SetTimers(TwentyFourHoursInterval);

            // Since the old deal is expired, no need to revalidate the deal cards.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Classic deals come first, then the custom ones. The custom algorithm is given the classic
    /// deals, and the two arrays are concatenated.
    /// </summary>
    RM_DailyDeals[] CreateFreeAgentDeals()
    {
        bool[] currentPlayersOwned = Game.userInfo.GetPlayersOwned();
        RM_DailyDeals[] classicDeals = Game.rewardManager.GetDailyDeals(Game.userInfo.hiUnlockedMapIdx, NumOfFreeAgentWithClassicAlgorithm, currentPlayersOwned).ToArray();
        RM_DailyDeals[] customDeals = Game.rewardManager.GetCustomFreeAgentDeals(Game.userInfo.hiUnlockedMapIdx, NumOfFreeAgentWithCustomAlgorithm, classicDeals);

        RM_DailyDeals[] difinitionDailyDeals = new RM_DailyDeals[classicDeals.Length + customDeals.Length];

        Array.Copy(classicDeals, difinitionDailyDeals, classicDeals.Length);
        Array.Copy(customDeals, 0, difinitionDailyDeals, classicDeals.Length, customDeals.Length);

        return difinitionDailyDeals;
    }

    /// <summary>
    /// Wraps the array in DailyDealsSet because JsonUtility cannot serialize a top-level array. The
    /// result is written to PlayerPrefs and a sync save is requested.
    /// </summary>
    void SaveDailyDeals(RM_DailyDeals[] deals)
    {
        DailyDealsSet daliyDealsSet = new DailyDealsSet();
        daliyDealsSet.Deals = deals;

        String json = JsonUtility.ToJson(daliyDealsSet);

        PlayerPrefs.SetString(_dailyDealsKey, json);
        PlayerPrefs.Save();
        Game.syncManager.SaveData("Store Manager - Daily Deals");
    }

    /// <summary>
    /// Copies the current deal JSON exactly, so IsThereNewDailyDeals reports false until the stored
    /// set changes.
    /// </summary>
    void SaveObservedDailyDeals()
    {
        string json = PlayerPrefs.GetString(_dailyDealsKey);
        if (json == null)
        {
            PlayerPrefs.DeleteKey(_observedDailyDealsKey);
        }
        else
        {
            PlayerPrefs.SetString(_observedDailyDealsKey, json);
        }
    }

    /// <summary>
    /// Any difference in the serialized JSON counts as new, whether it is a different card or only
    /// a changed field.
    /// </summary>
    bool IsThereNewDailyDeals()
    {
        string json = PlayerPrefs.GetString(_dailyDealsKey);
        if (json == null)
        {
            return false;
        }

        string lastReadjson = PlayerPrefs.GetString(_observedDailyDealsKey);
        if (lastReadjson == null)
        {
            return true;
        }

        return ! string.Equals(json, lastReadjson);
    }
    #endregion

    #region DailyDeals Expire Timer
    [Serializable]
    public class DailyDealsSet
    {
        public RM_DailyDeals[] Deals;
    }


    /// <summary>
    /// Reads the stored uptime deadline straight from PlayerPrefs, not from the instance field. A
    /// missing or unparsable value gives 0.
    /// </summary>
    public static long GetDailyDealsExpireTimeBasedonSysUpTimer()
    {
        long sysTimer = 0;
        long.TryParse(PlayerPrefs.GetString(SYS_TIMER_KEY), out sysTimer);

        return sysTimer;
    }

    public static long GetDailyDealsExpireTimeBasedOnServerTimer()
    {
        long serverTimer = 0;
        long.TryParse(PlayerPrefs.GetString(SERVER_TIMER_KEY), out serverTimer);

        return serverTimer;
    }

    /// <summary>
    /// Asks for more deals on a 60-second cycle and deletes the stored set and both stored
    /// deadlines. The static changes last for the rest of the session.
    /// </summary>
    public static void EnableFreeAgentDebugMode()
    {
        NumOfFreeAgentWithClassicAlgorithm = 3;
        NumOfFreeAgentWithCustomAlgorithm = 3;
        TwentyFourHoursInterval = 60;

        PlayerPrefs.DeleteKey(_dailyDealsKey);
        PlayerPrefs.DeleteKey(SYS_TIMER_KEY);
        PlayerPrefs.DeleteKey(SERVER_TIMER_KEY);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Returns seconds left on the countdown. It starts the countdown if none exists, returns 0
    /// once the uptime deadline has passed, and treats a remainder longer than one period as a
    /// reboot. For example, with _sysTimer 90000, uptime 10000 and a period of 86400, it returns
    /// 80000; with uptime 1000 the remainder is 89000, which triggers the reboot branch.
    /// </summary>
    public long GetRemainingTime(int waitingPeriodInSec, Action<long> serverRemainingTimeCb, bool forceCalibration = false)
    {
        if (_sysTimer > 0)
        {
            // User already unlock this card before, calculate total unlock time
            long sysUpTimeNow = TimeManager.GetSysUpTime();

            if (sysUpTimeNow >= _sysTimer)
            {
                // Calibration only happens when forced, with a callback and a stored server
                // deadline. The method still returns 0 at once; the callback later gets the
                // server-based remainder.
                if (forceCalibration && serverRemainingTimeCb != null && _serverTimer > 0)
                {
                    // Local timer expire and need to recalibrate reamining time from server
                    Debug.LogWarning("StoreInventoryManager -  Has record of unlock server time, ask server for current time");
                    TimeManager.GetServerTime((serverTimeNow) =>
                    {
                        // Calculate the remaining time
                        long serverRemainingTime = _serverTimer - serverTimeNow;

                        if (serverRemainingTime > 0)
                        {
                            // active expire after remote calibration
                            _sysTimer = sysUpTimeNow + serverRemainingTime;
                        }
                        else
                        {
                            _sysTimer = sysUpTimeNow;
                        }

                        SaveTimers();
                        Debug.LogWarning("StoreInventoryManager -  Server has response, set remaining time 1 to " + serverRemainingTime);
                        serverRemainingTimeCb(serverRemainingTime);

                    });
                }

                return 0;
            }
            else
            {
                // Not expire, calculate remaining time with reboot condition
                long remainingTimer = _sysTimer - sysUpTimeNow;

                if (remainingTimer <= waitingPeriodInSec)
                {
                    if (serverRemainingTimeCb != null)
                    {
                        // User doesn't reboot, wait for servier response to calibrate remaining time
                        serverRemainingTimeCb(remainingTimer);
                    }
                    // else let GUI use the local cache first
                    return remainingTimer;
                }
                else
                {
                    // Reboot
                    Debug.LogWarning("StoreInventoryManager - The device has reboot and need to recalibrate remaining time");
                    // Reboot branch: the stored deadline is more than a full period away, so the
                    // clock must have gone back. A full period is left, and the stored deadline
                    // becomes a full period from now.
                    remainingTimer = waitingPeriodInSec;
                    _sysTimer = sysUpTimeNow + waitingPeriodInSec;
                    Debug.LogWarning("StoreInventoryManager- Reseting unlockSysUpTime to " + waitingPeriodInSec + " and remaining time is " + remainingTimer);

                    SaveTimers();

                    if (serverRemainingTimeCb != null && _serverTimer > 0)
                    {
                        //Use the stored server timer to calibacrte the remaing time.
                        Debug.LogWarning("StoreInventoryManager -  Has record of unlock server time, ask server for current time");
                        // Fires after the local reset, so the full-period value returned here may
                        // later be replaced by the server-based remainder.
                        TimeManager.GetServerTime((serverTimeNow) =>
                        {
                            // Calculate the remaining time
                            long serverRemainingTime = _serverTimer - serverTimeNow;
                            if (serverRemainingTime > 0)
                            {
                                // active expire after remote calibration
                                _sysTimer = sysUpTimeNow + serverRemainingTime;
                            }
                            else
                            {
                                _sysTimer = sysUpTimeNow;
                            }

                            SaveTimers();
                            Debug.LogWarning("StoreInventoryManager -  Server has response, set remaining time 2 to " + serverRemainingTime);
                            serverRemainingTimeCb(serverRemainingTime);

                        });
                    }


                    return remainingTimer;
                }
            }
        }
        else
        {
            // First time this card is about to be unlocked..
            SetTimers(waitingPeriodInSec);

            return waitingPeriodInSec;
        }
    }

    /// <summary>
    /// remoteBackup is true only from SetTimers' server callback, so only a newly set server
    /// deadline triggers a sync save.
    /// </summary>
    private void SaveTimers(bool remoteBackup = false)
    {
        PlayerPrefs.SetString(SYS_TIMER_KEY, _sysTimer.ToString());
        PlayerPrefs.SetString(SERVER_TIMER_KEY, _serverTimer.ToString());
        PlayerPrefs.Save();

        if (remoteBackup)
        {
            Game.syncManager.SaveData("StoreInventoryManager - Daily Deals Timers");
        }
    }

    /// <summary>
    /// The uptime deadline is set and saved at once. _serverTimer keeps its old value until the
    /// server answers, and is then saved with a sync.
    /// </summary>
    private void SetTimers(int waitingPeriodInSec)
    {
        // active expire based on the system up time
        _sysTimer = TimeManager.GetSysUpTime() + waitingPeriodInSec;
        SaveTimers();

        // active expire base on the server client
        TimeManager.GetServerTime((serverTime) =>
                                    {
                                        _serverTimer = serverTime + waitingPeriodInSec;
                                        Debug.Log("StoreInventoryManager - set server expire Timer to " + _serverTimer + " = now: " + serverTime + " + delay: " + waitingPeriodInSec);
                                        SaveTimers(true);
                                    });
    }

    /// <summary>
    /// TryParse writes 0 when parsing fails, so missing keys leave both timers at 0.
    /// </summary>
    private void LoadTimers()
    {
        _sysTimer = 0;
        _serverTimer = 0;

        long.TryParse(PlayerPrefs.GetString(SYS_TIMER_KEY), out _sysTimer);
        long.TryParse(PlayerPrefs.GetString(SERVER_TIMER_KEY), out _serverTimer);
    }

    #endregion

    /// <summary>
    /// Returns null for a null or empty list. A missing SKU is generated for the returned list only
    /// and is not written back to the offer.
    /// </summary>
    private List<string> GetSkusFromOffers(List<ProductInfo> offers)
    {
        if (offers != null && offers.Count > 0)
        {
            List<string> skus = new List<string>();
            string sku;
            foreach (ProductInfo offer in offers)
            {
                sku = offer.sku;
                if (string.IsNullOrEmpty(sku))
                {
                    // generate a unique sku for each type of content
                    sku = GenerateSku(offer);
                }
                skus.Add(sku);
            }
            return skus;
        }
        else
        {
            return null;
        }
    }

    private bool IsThereAnyUnreadOffer(List<ProductInfo> newOffers)
    {
        List<string> skusOfNewOffers = GetSkusFromOffers(newOffers);
        UserInfo.SkusOfSpecialOffer skusOfViewedOffers = Game.userInfo.ViewedSpecialOfferSkus;
        return DoesCurrentOffersHaveNewOffer(skusOfViewedOffers.skus, skusOfNewOffers);
    }

    /// <summary>
    /// Returns true when any new SKU is absent from the last-read list. For example, last-read
    /// [A,B] with new [B,C] gives true because of C, while new [A] gives false. Offers that have
    /// disappeared never count, and an empty new list always gives false.
    /// </summary>
    private bool DoesCurrentOffersHaveNewOffer(List<string> lastReadOfferSkus, List<string> newOfferSkus)
    {

        if (newOfferSkus == null || newOfferSkus.Count == 0)
        {
            return false;
        }
        else
        {
            if (lastReadOfferSkus == null || lastReadOfferSkus.Count == 0)
            {
                return true;
            }

            foreach (string skuOfNewOffer in newOfferSkus)
            {
                bool isThereAMatch = false;
                foreach (string skuOfLastReadOffer in lastReadOfferSkus)
                {
                    if (string.Equals(skuOfNewOffer, skuOfLastReadOffer))
                    {
                        isThereAMatch = true;
                    }
                }
                if (!isThereAMatch)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// For example, id 7, leagueId 2 and startTime S give "7-2-S".
    /// </summary>
    private string GenerateSku(ProductInfo product)
    {
        return product.id + "-" + product.leagueId + "-" + product.startTime;
    }

    void TrackPurchasedSpecialOffer(string specialOfferSKU)
    {
        Game.userInfo.TrackNewlyPurchasedSpecialOffer(specialOfferSKU);
    }

    /// <summary>
    /// A stored end time of 0 means the event countdown has not started, so the first call saves
    /// now + duration. With now 1000 and duration 3600 it stores 4600 and returns 3600; at now 2000
    /// it returns 2600; after 4600 the result is negative.
    /// </summary>
    private long GetRemainingTimeOfEventOffer(string sku, int duration, long epochTimeNow)
    {
        long epochEndTime = Game.userInfo.GetSpecialOfferEventEpochEndTime(sku);
        Debug.Log("Store Manager - getRemainingTimeOfEventOffer - epochEndTime: " + epochEndTime);
        if (epochEndTime == 0)
        {
            epochEndTime = epochTimeNow + duration;
            Game.userInfo.SaveSpecialOfferEventEpochEndTime(sku, epochEndTime);
        }
        return epochEndTime - epochTimeNow;
    }
}
