/*
 * Collects game, store, social and progression events and sends each one to Unity Analytics,
 * Firebase Analytics and, for some events, AppsFlyer. Awake configures Unity Analytics and starts
 * Firebase's dependency check, and Start queues a launch report for five seconds later. Most
 * public AM_ methods call a Unity_ builder, then a Firebase_ builder, then any AppsFlyer call, all
 * inside one try block, so an exception stops the later services for that event. Unity builders
 * fill string-to-object dictionaries and leave out absent optional fields. Firebase builders fill
 * Parameter arrays, use -1, 0 or empty strings for absent values, and often log a second standard
 * event. Two enum-indexed counter arrays collect per-game statistics, which each game-ended method
 * reads, encodes and clears after it reports the result.
 */
using System;
using System.Collections ;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Firebase ;
using Firebase.Analytics ;

/// <summary>
/// Must sit on a scene object so that Unity runs Awake and Start. The power-up tracker further down
/// reaches the counters through Game.analyticsManager instead of through this.
/// </summary>
public class AnalyticsManager : MonoBehaviour {
	/// <summary>
	/// Set to true once the Firebase dependencies check out, either directly in Awake or later in
	/// the repair continuation. No code here sets it back to false.
	/// </summary>
	private bool _isFirebaseSDKInitialized = false ;
    private Firebase.DependencyStatus dependencyStatus = Firebase.DependencyStatus.UnavailableOther;
    /// <summary>
    /// One counter per InGameStatsType, indexed by the enum's int value. It is null until the first
    /// reset or increment allocates it, and it is zeroed after every game-ended report.
    /// </summary>
    private int[] _inGameStatsCollector ;
    /// <summary>
    /// Same layout, for the BoardAttackAnalyticEvent counters. It is encoded and cleared together
    /// with the stats array at the end of each game.
    /// </summary>
    private int[] _inGameBoardAttackStatsCollector ;

	/// <summary>
	/// Member order sets both the array index and the field order of the colon-joined string sent
	/// as all. Inserting a member shifts every later field in reports. There are 26 members, which
	/// gives 26 fields.
	/// </summary>
	public enum InGameStatsType {
		/// <summary>
		/// PLAY_SHOOTING plus PLAY_BREAK_AWAY make up shots_for.
		/// </summary>
		PLAY_SHOOTING,
		PLAY_BREAK_AWAY,
		/// <summary>
		/// PLAY_ONE_TIMER, PLAY_PASSING, PLAY_HITTING and PLAY_CHECKING feed no aggregate. They
		/// reach reports only through the encoded string.
		/// </summary>
		PLAY_ONE_TIMER,
		PLAY_PASSING,
		/// <summary>
		/// PLAY_GOALIE alone is reported as shots_against.
		/// </summary>
		PLAY_GOALIE,
		PLAY_HITTING,
		PLAY_CHECKING,
		/// <summary>
		/// MATCHES_4 and MATCHES_5 have their own reader methods, but no event parameter carries
		/// them except the encoded string.
		/// </summary>
		MATCHES_4,
		MATCHES_5,
		/// <summary>
		/// The three PUCK_METER zones are summed into puck_meter_used.
		/// </summary>
		PUCK_METER_USED_AT_ATTACKING_ZONE,
		PUCK_METER_USED_AT_DEFENDING_ZONE,
		PUCK_METER_USED_AT_NEUTRAL_ZONE,
		/// <summary>
		/// The thirteen POWER_UP members, from here through POWER_UP_EXPLODE_COLUMN_USED, are
		/// summed into power_ups_used. They are the counters that AM_trackInGameStatsPowerUpUsed
		/// increments.
		/// </summary>
		POWER_UP_ADD_COLOR_USED,
		POWER_UP_BUFF_USED,
		POWER_UP_DEBUFF_USED,
		POWER_UP_BOARD_DEFENSE_USED,
		POWER_UP_ADD_ATTACK_USED,
		POWER_UP_KILL_OPPONENT_USED,
		POWER_UP_ATTACK_NOW_USED,
		POWER_UP_ADD_PUCK_USED,
		POWER_UP_ADD_ENERGY_USED,
		POWER_UP_BOARD_SHUFFLE_USED,
		POWER_UP_EXPLODE_GEMS_USED,
		POWER_UP_EXPLODE_ROW_USED,
		POWER_UP_EXPLODE_COLUMN_USED,
		/// <summary>
		/// PASS_SUCCESS has the last index, 25. It appears only in the encoded string and in
		/// printouts.
		/// </summary>
		PASS_SUCCESS
	}

	/// <summary>
	/// 27 board-attack counters in the same index-equals-order layout. In the Unity player-data
	/// event their encoded string is appended after the 26 stats fields.
	/// </summary>
	public enum BoardAttackAnalyticEvent {
		CHERRY_ADDED,
		CHERRY_TRIGGERED,
		CHERRY_ADDED_BY_BOMB,
		CHERRY_ADDED_BY_MYSTERY,
		ICE_ADDED,
		ICE_ADDED_BY_BOMB,
		ICE_ADDED_BY_MYSTERY,
		INJURY_ADDED,
		INJURY_TRIGGERED,
		INJURY_ADDED_BY_BOMB,
		INJURY_ADDED_BY_MYSTERY,
		DOUBLE_ADDED,
		DOUBLE_TRIGGERED,
		DOUBLE_ADDED_BY_BOMB,
		DOUBLE_ADDED_BY_MYSTERY,
		BOMB_ADDED,
		BOMB_TRIGGERED,
		BOMB_ADDED_BY_MYSTERY,
		MYSTERY_ADDED,
		MYSTERY_TRIGGERED,
		MASK_ADDED,
		MASK_TRIGGERED,
		MASK_ADDED_BY_MYSTERY,
		REF_ADDED,
		REF_TRIGGERED,
		REF_ADDED_BY_MYSTERY,
		CHAMELEON_ADDED
	}


	/// <summary>
	/// Turns on device stats. If the auth service already has a non-empty id, Unity events are
	/// tagged with it. An empty id here is filled in later, because Unity_AppLaunched and
	/// Unity_Registered both call Analytics.SetUserId.
	/// </summary>
	private void InitialieUnityAnalyticsAndStart() {
		Analytics.deviceStatsEnabled = true;

		if( string.IsNullOrEmpty(AuthService.UserId) == false )
			Analytics.SetUserId (AuthService.UserId) ;
	}

	private void InitializeFirebaseAndStart() {
		// CheckDependencies is a synchronous probe. When it reports Available, the SDK is marked
		// ready and the user properties are set before Awake returns.
		if (FirebaseApp.CheckDependencies() == Firebase.DependencyStatus.Available) {
			Debug.Log("_isFirebaseSDKInitialized = true;");
            _isFirebaseSDKInitialized = true ;
            InitializeFirebaseUserProperty();
        } else  {
            // Otherwise FixDependenciesAsync attempts a repair, and the second check runs in its
            // continuation. Until then IsFirebaseSDKInitialized reads false. It stays false if the
            // repair does not make the dependencies available.
            FirebaseApp.FixDependenciesAsync().ContinueWith(task =>
            {
                if (FirebaseApp.CheckDependencies() == Firebase.DependencyStatus.Available)  {
                    Debug.Log("_isFirebaseSDKInitialized = true;");
                    _isFirebaseSDKInitialized = true ;
                    InitializeFirebaseUserProperty();
                } else {
                    // No retry follows this branch, so readiness stays false for the rest of the
                    // session.
                    Debug.LogError(
                        "Could not resolve all Firebase dependencies: " + dependencyStatus);
                    // Firebase Unity SDK is not safe to use here.
                }
            });
        }
	}

	/// <summary>
	/// Reads the flag that InitializeFirebaseAndStart sets. It is false while the asynchronous
	/// repair is still pending and after a failed repair.
	/// </summary>
	public bool IsFirebaseSDKInitialized() {
		return _isFirebaseSDKInitialized ;
	}

	/// <summary>
	/// Runs only after a successful dependency check. It enables collection, stores a fixed sign-up
	/// method user property, and sets the Firebase user id if the auth service has a non-empty one
	/// at that moment.
	/// </summary>
	private void InitializeFirebaseUserProperty() {
		Debug.Log("Enabling data collection.");
      	FirebaseAnalytics.SetAnalyticsCollectionEnabled (true);
		Debug.Log ("Set user properties.") ;
		FirebaseAnalytics.SetUserProperty(
            FirebaseAnalytics.UserPropertySignUpMethod,
            "GameSparks");
		
		// When there is no id yet, Firebase_Registered calls FirebaseAnalytics.SetUserId later for
		// the new user.
		if( string.IsNullOrEmpty(AuthService.UserId) == false)
			FirebaseAnalytics.SetUserId (AuthService.UserId) ;
	}

	// Use this for initialization
	void Awake () {
		// Unity's SDK is set up first and Firebase's second. Both run before any Start, so the
		// delayed launch report comes after configuration, although Firebase's repair path may
		// still be running.
		InitialieUnityAnalyticsAndStart();
		InitializeFirebaseAndStart();
	}

	void Start() {
		// The launch report is deferred through a coroutine instead of being sent here.
		// Deactivating or destroying this GameObject during the delay cancels the report.
		StartCoroutine(Delat_AM_AppLaunched());
	}


	/// <summary>
	/// Waits, then gathers the launch fields and reports them through AM_AppLaunched, which reaches
	/// Unity Analytics only.
	/// </summary>
	protected IEnumerator Delat_AM_AppLaunched() {
		// WaitForSeconds counts scaled time. With Time.timeScale at 0, the launch report waits
		// until time resumes.
		yield return new WaitForSeconds(5f) ;
		// The id is read after the delay, so a sign-in that finishes within the five seconds shows
		// up in the reported id.
		string userId = AuthService.UserId ;
		string launchedBy = "USER" ;
		// Empty strings rather than null. Unity_AppLaunched adds every non-null optional field, so
		// source_type, source_id and sub_id are still sent, as empty values.
		string sourceType = string.Empty ;
		string sourceId = string.Empty ;
		string subId = string.Empty ; 
		string build = "n/a";
		// Appends the build marker to the application version: a version of X gives X-n/a.
		string version = string.Format("{0}-{1}", UnityEngine.Application.version, build) ;
		AM_AppLaunched(userId, launchedBy, sourceType, sourceId, subId, version) ;
	}

	/// <summary>
	/// Sends a scripted challenge run with fixed sample data through the public AM_ methods, so
	/// these events reach the live services just like real ones.
	/// </summary>
	public void RunChallengeTest() {
		RM_Reward rewards = new RM_Reward();
		rewards.instanceReward = new RM_InstanceReward(10, 20, 30);
		// A non-null promise with league 0 gives the reward a league id for the locker-reward
		// paths that read lockerPromise.leagueId.
		rewards.lockerPromise = new RM_LockerPromise(null, null);
		rewards.lockerPromise.leagueId = 0;
		List<RM_Card> cards = new List<RM_Card>();
		cards.Add(new RM_Card(44, 0, 10));
		cards.Add(new RM_Card(55, 0, 8));
		rewards.lockerReward = new RM_LockerReward(2, 100, 30, cards);
		// Twelve constructor arguments for the sample line-up. The same object is used for all
		// three challenge events.
		AM_LineUp lineUp = new AM_LineUp(1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6);
		Debug.Log ("runChallengeTest - start") ;
		AM_ChallengeJoined(7, "Test Challenge X", lineUp, 10, 11) ;
		// This call reads and clears both in-game counter arrays. Any counts collected before the
		// test are reported here and are not available to the next real game.
		AM_ChallengeGameEnded(7, "Test Challenge X", 1, lineUp, 3, 2, rewards, false) ;
		AM_ChallengeEnded(7, "Test Challenge X", lineUp, 10, 1, true, rewards) ;
		Debug.Log ("runChallengeTest - end") ;
	}
	/// <summary>
	/// Runs the full runTest sequence, not only the tutorial events.
	/// </summary>
	public void runTutorialTest () {
		runTest() ;
	}

	/// <summary>
	/// Sends a fixed sequence of tutorial, store, team, season, playoff, locker, level and invite
	/// events with sample values through the public AM_ methods, roughly in the order a player
	/// would trigger them.
	/// </summary>
	public void runTest () {
		RM_Reward rewards = new RM_Reward();
		rewards.instanceReward = new RM_InstanceReward(10, 20, 30);
		rewards.lockerPromise = new RM_LockerPromise(null, null);
		rewards.lockerPromise.leagueId = 0;
		List<RM_Card> cards = new List<RM_Card>();
		cards.Add(new RM_Card(44, 0, 10));
		cards.Add(new RM_Card(55, 0, 8));
		rewards.lockerReward = new RM_LockerReward(2, 100, 30, cards);
		Debug.Log ("runTutorialTest - start") ;
		// Tutorial flow for id T2: a start, four steps, then completion. Completion also fires the
		// AppsFlyer tutorial event.
		AM_TutorialStarted("T2") ;
		AM_TutorialStepped("T2", "1") ;
		AM_TutorialStepped("T2", "2") ;
		AM_TutorialStepped("T2", "3") ;
		AM_TutorialStepped("T2", "4") ;
		AM_TutorialCompleted("T2") ;
		Debug.Log ("runTutorialTest - end") ;

		// Store flow: browsing and buying daily deals, coin packages, lockers and gem packages.
		// The gem purchase is the only one here that also reaches AppsFlyer.
		AM_StoreViewOpened(0) ;
		AM_StoreDailyDealsBrowsed(0, 0, 0, 1, 2, 10, 0) ;
		AM_StoreDailyDealsBrowsed(0, 1, 0, 3, 10, 100, 0) ;
		AM_StoreDailyDealsPurchased(0, 0, 0, 1, 2, 10, 0) ;
		AM_StoreDailyDealsPurchased(0, 1, 0, 3, 10, 100, 0) ;
		AM_StoreCoinsPkgsBrowsed(0, 0, 1, "coinPkg2", 100, 20) ;
		AM_StoreCoinPkgsPurchased(0, 0, 1, "coinPkg2", 100, 20) ;
		AM_StoreLockersBrowsed(0, 1, 1, 0, 100, 20) ;
		AM_StoreLockersPurchased(0, 1, 1, 0, 100, 20, rewards) ;
		AM_StoreGemsPkgsBrowsed(0, 2, 2, "gems_pkg_3", 100, 10) ;
		AM_StoreGemsPkgsBeganCheckout(0, 2, 2, "gems_pkg_3", 100, 10, "USD", (decimal)9.99f) ;
		AM_StoreGemPkgsPurchased(0, 2, 2, "gems_pkg_3", 100, 10, "USD", (decimal)9.99f) ;

		// Two line-ups, so the swap event carries distinct before and after values. lineUp2 is
		// then used for the season and playoff events.
		AM_LineUp lineUp = new AM_LineUp(1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6);
		AM_LineUp lineUp2 = new AM_LineUp(11, 1, 12, 2, 13, 3, 14, 4, 15, 5, 16, 6);
		AM_PlayerSwapped(0, lineUp, lineUp2) ;
		AM_PlayerUpgraded(1, 1, 1, 11, 11, 20) ;
		AM_GameViewOpened(1, 7, false, 4, 2) ;
		AM_RegularSeasonStarted(1, lineUp2) ;
		AM_RegularGameStarted(1, 7, lineUp2) ;
		AM_RegularGamePaused(1, 7, lineUp2, 5, 7) ;
		AM_RegularGameResumed(1, 7, lineUp2, 4, 3) ;
		// Reads and clears the in-game counters. AM_PlayoffGameEnded below then finds them zeroed,
		// unless something increments them in between.
		AM_RegularGameEnded(1, 7, lineUp2, 6, 4, rewards, false) ;
		AM_RegularSeasonEnded(1, lineUp2) ;
		AM_PlayoffGameStarted(1, 0, lineUp2) ;
		AM_PlayoffGamePaused(1, 0, lineUp2, 3, 2) ;
		AM_PlayoffGameResumed(1, 0, lineUp2, 3, 2) ;
		AM_PlayoffGameEnded(1, 0, lineUp2, 4, 3, rewards, true) ;
		AM_PlayoffEnded(1, 5, 2, true, rewards, lineUp2) ;
		// Locker flow: the timer starts with duration 300, the locker is collected for 2 gems,
		// then the reward is logged with the sample cards, each card getting its own card_earned
		// event.
		AM_LockerUnlockTimerStarted(2, 300) ;
		AM_LockerCollected(1, 2, 200, 2) ;
		AM_LockerRewarded(rewards) ;
		// xpAt 777, xpRequired 500, league 2. Firebase sets the level user property to 2, and
		// AppsFlyer reports af_level 2 with af_score 777.
		AM_LevelUp(777, 500, 2) ;
		AM_FriendInviteButtonClicked(1) ;
		// The URL's query is parsed for tag and token, so the sent events carry xxxxx and ttttt.
		AM_FriendInviteSent("1234567", "https://abc.com/invite?tag=xxxxx&token=ttttt", "sms", "v1") ;
		AM_FriendInviteOpened("xxxxx", "ttttt", "firefox", "ios") ;
		// The five-argument overload records the chosen action and also sends the AppsFlyer invite
		// event. The one-argument overload above only tracks the click.
		AM_FriendInviteButtonClicked("action 1", "xxxxx", "ttttt", "firefox", "ios") ;
		// The AppsFlyer side of acceptance is sent under the af_login event name, with tag, token
		// and both user ids.
		AM_FriendInviteAccepted("1234567", "765432d1", "https://abc.com/invite?tag=xxxxx&token=ttttt", "firefox", "ios") ;
	}


	/*
	 * App launch / activation
	 * Analytics event: app_launched
	 */
	public void AM_AppLaunched(string userId, string launchedBy, string sourceType, string sourceId, string subId, string version) {
		// Only the Unity path is called for this event. Any exception is swallowed, so the launch
		// coroutine completes.
		try {
			Unity_AppLaunched (userId, launchedBy, sourceType, sourceId, subId, version) ;
		
		} catch (Exception ex) {
		}
	}

	/*
	 * User connected to another service (Example: Facebook)
	 * Analytics event: connect_started
	 */
	public void AM_ConnectStarted(string type) {
		// Unity is called first and Firebase second. The empty catch absorbs every exception, so a
		// throw in the Unity call also skips the Firebase call for this event.
		try {
			Unity_ConnectStarted (type) ;
			Firebase_ConnectStarted(type);
			
		} catch (Exception ex) {
		}
	}

	/*
	 * User connected to another otherservice (Example: Facebook)
	 * Analytics event: connect_completed
	 */
	public void AM_ConnectCompleted(string type) {
		try {
			Unity_ConnectCompleted (type) ;
			Firebase_ConnectCompleted(type);
			// AppsFlyer records the connect type as its registration method. No user id is passed,
			// so no AppsFlyer customer id is set here.
			AppsFlyer_Registration(type);
		
		} catch (Exception ex) {
		}
	}

	/*
	 * Analytics event: registered
	 */
	public void AM_Registered(string userId) {
		try {
			// Unity and Firebase both set their user id to the given id before logging. AppsFlyer
			// gets a fixed method string plus the id, which also sets its customer id when the id
			// is non-empty.
			Unity_Registered(userId) ;
			Firebase_Registered(userId);
			AppsFlyer_Registration("GameSparks", userId);
			
		} catch (Exception ex) {
		}
	}

	/****************************** Tutorial *************************/
	/*
	 * Analytics event: tutorial_started
	 */
	public void AM_TutorialStarted(string tutorialId) {
		try {
			// Firebase logs both a custom event and a standard tutorial-begin event for this one
			// call.
			Unity_TutorialStarted (tutorialId) ;
			Firebase_TutorialStarted (tutorialId) ;
			
		} catch (Exception ex) {
		}
	}

	/*
	 * Analytics event: tutorial_stepped
	 */
	public void AM_TutorialStepped (string tutorialId, string stepId) {
		try {
			Unity_TutorialStepped (tutorialId, stepId) ;
			Firebase_TutorialStepped(tutorialId, stepId);
			
		} catch (Exception ex) {
		}
	}

	/*
	 * Analytics event: tutorial_skipped
	 */
	public void AM_TutorialSkipped(string tutorialId, string skippedAtStepId) {
		try {
			Unity_TutorialSkipped(tutorialId, skippedAtStepId) ;
			Firebase_TutorialSkipped(tutorialId, skippedAtStepId);
			
		} catch (Exception ex) {
		}
	}

	/*
	 * Analytics event: tutorial_completed
	 */
	public void AM_TutorialCompleted(string tutorialId) {
		try {
			Unity_TutorialCompleted(tutorialId) ;
			Firebase_TutorialCompleted(tutorialId);
			// The AppsFlyer tutorial-completion event runs last, so it is skipped if either
			// earlier call throws.
			AppsFlyer_TutorialCompleted(tutorialId);
			
		} catch (Exception ex) {
		}
	}

	/****************************** Store *************************/
	/*
	 * Analytics event: store_view_opened
	 */
	public void AM_StoreViewOpened(int leagueId) {
		try {
			// Both services log the view name itself as the event name, with league_id as the only
			// parameter.
			Unity_StoreViewOpened(leagueId) ;
			Firebase_StoreViewOpened(leagueId);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Browsing a daily deal sends a store_item_clicked event in category daily_deals, keyed by
	/// card id. Nothing is spent.
	/// </summary>
	public void AM_StoreDailyDealsBrowsed(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		try {
			Unity_StoreDailyDealsBrowsed(leagueId, xPos, yPos, cardId, quantity, coinsCost, gemsCost) ;
			Firebase_StoreDailyDealsBrowsed(leagueId, xPos, yPos, cardId, quantity, coinsCost, gemsCost);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Lockers are browsed one at a time, so the builders pass a quantity of 1 instead of taking
	/// one.
	/// </summary>
	public void AM_StoreLockersBrowsed(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost) {
		try {
			Unity_StoreLockersBrowsed(leagueId, xPos, yPos, lockerId, coinsCost, gemsCost) ;
			Firebase_StoreLockersBrowsed(leagueId, xPos, yPos, lockerId, coinsCost, gemsCost) ;
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Coin packages cost only gems, so coinsCost is passed as null. The Unity event leaves it out
	/// and Firebase sends 0.
	/// </summary>
	public void AM_StoreCoinsPkgsBrowsed(int leagueId, int xPos, int yPos, string coinsPkgId, int quantity, int gemsCost) {
		try {
			Unity_StoreCoinsPkgsBrowsed(leagueId, xPos, yPos, coinsPkgId, quantity, gemsCost) ;
			Firebase_StoreCoinsPkgsBrowsed(leagueId, xPos, yPos, coinsPkgId, quantity, gemsCost);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Gem packages are priced in app dollars, so both the coin and gem costs are null here.
	/// </summary>
	public void AM_StoreGemsPkgsBrowsed(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost) {
		try {
			Unity_StoreGemsPkgsBrowsed(leagueId, xPos, yPos, gemsPkgId, quantity, appDollarsCost) ;
			Firebase_StoreGemsPkgsBrowsed(leagueId, xPos, yPos, gemsPkgId, quantity, appDollarsCost) ;
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Each service logs three events for a daily-deal purchase: store_item_purchased, vc_spent for
	/// the coins and gems paid, and card_earned for the card.
	/// </summary>
	public void AM_StoreDailyDealsPurchased(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		try {
			Unity_StoreDailyDealsPurchased(leagueId, xPos, yPos, cardId, quantity, coinsCost, gemsCost) ;
			Firebase_StoreDailyDealsPurchased(leagueId, xPos, yPos, cardId, quantity, coinsCost, gemsCost);			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Each service logs the purchase, the currency spent and then the locker's contents. A null
	/// lockerReward skips the contents but not the first two events.
	/// </summary>
	public void AM_StoreLockersPurchased(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost, RM_Reward lockerReward) {
		try {
			Unity_StoreLockersPurchased(leagueId, xPos, yPos, lockerId, coinsCost, gemsCost, lockerReward) ;
			Firebase_StoreLockersPurchased(leagueId, xPos, yPos, lockerId, coinsCost, gemsCost, lockerReward) ;
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// The quantity bought is reported as coins earned and the gem cost as gems spent. For quantity
	/// 100 and cost 20, vc_spent carries 20 gems and vc_earned carries 100 coins.
	/// </summary>
	public void AM_StoreCoinPkgsPurchased(int leagueId, int xPos, int yPos, string coinPkgId, int quantity, int gemsCost) {
		try {
			Unity_StoreCoinPkgsPurchased(leagueId, xPos, yPos, coinPkgId, quantity, gemsCost) ;
			Firebase_StoreCoinPkgsPurchased(leagueId, xPos, yPos, coinPkgId, quantity, gemsCost) ;
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Checkout start goes to Unity and Firebase only. AppsFlyer hears about the package only when
	/// the purchase completes.
	/// </summary>
	public void AM_StoreGemsPkgsBeganCheckout(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		try {
			Unity_StoreGemsPkgsBeganCheckout(leagueId, xPos, yPos, gemsPkgId, quantity, appDollarsCost, currency, price) ;
			Firebase_StoreGemsPkgsBeganCheckout(leagueId, xPos, yPos, gemsPkgId, quantity, appDollarsCost, currency, price);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Real-money purchase. Unity and Firebase log the purchase, the app-dollar spend and the gems
	/// gained. AppsFlyer gets the package id, quantity, currency and price as af_purchase.
	/// </summary>
	public void AM_StoreGemPkgsPurchased(int leagueId, int xPos, int yPos, string gemPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		try {
			Unity_StoreGemPkgsPurchased(leagueId, xPos, yPos, gemPkgId, quantity, appDollarsCost, currency, price) ;
			Firebase_StoreGemPkgsPurchased(leagueId, xPos, yPos, gemPkgId, quantity, appDollarsCost, currency, price) ;
			AppsFlyer_StoreGemPkgsPurchased(leagueId, xPos, yPos, gemPkgId, quantity, appDollarsCost, currency, price);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Special offers reuse the gem-package checkout builders under a different category.
	/// </summary>
	public void AM_StoreSpecialOfferPkgsBeganCheckout(int leagueId, int xPos, int yPos, string pkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		try {
			Unity_StoreSpecialOfferPkgsBeganCheckout (leagueId, xPos, yPos, pkgId, quantity, appDollarsCost, currency, price) ;
			Firebase_StoreSpecialOfferPkgsBeganCheckout(leagueId, xPos, yPos, pkgId, quantity, appDollarsCost, currency, price);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// gemsQuantity and goldQuantity become the gems and coins of a vc_earned event. lockerReward
	/// is reported under lockerLeagueId rather than leagueId.
	/// </summary>
	public void AM_StoreSpecialOfferPkgsPurchased(int leagueId, int xPos, int yPos, string pkgId, int quantity, int appDollarsCost, string currency, decimal price,
			int gemsQuantity, int goldQuantity, int lockerLeagueId, RM_Reward lockerReward) {
		try {
			Unity_StoreSpecialOfferPkgsPurchased (leagueId, xPos, yPos, pkgId, quantity, appDollarsCost, currency, price, gemsQuantity, goldQuantity, lockerLeagueId, lockerReward) ;
			Firebase_StoreSpecialOfferPkgsPurchased(leagueId, xPos, yPos, pkgId, quantity, appDollarsCost, currency, price, gemsQuantity, goldQuantity,
				lockerLeagueId, lockerReward);
			AppsFlyer_StoreSpecialOfferPkgsPurchased(leagueId, xPos, yPos, pkgId, quantity, appDollarsCost, currency, price);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Reports the granted coins and gems as vc_earned tagged with type, then sends an AppsFlyer
	/// bonus_claimed with the same type.
	/// </summary>
	public void AM_Reward(string type, int leagueId, int coins, int gems) {
		try {
			Unity_Reward(type, leagueId, coins, gems) ;
			Firebase_Reward(type, leagueId, coins, gems);
			AppsFlyer_ClaimBonus(type);
			
		} catch (Exception ex) {
		}
	}

	/***************************** Team Management *********************/
	/*
	 * Analytics event: team_mgmt_view_opened
	 */
	public void AM_TeamMgmtViewOpened(int leagueId) {
		// Unlike its neighbours, this method has no try block, so an exception from either call
		// reaches the caller.
		Unity_TeamMgmtViewOpened (leagueId) ;
		Firebase_TeamMgmtViewOpened(leagueId);
	}

	/// <summary>
	/// Both line-ups must be non-null. Unity_PlayerSwapped calls ToString on each one first, and a
	/// throw there is absorbed, which leaves both services without the event.
	/// </summary>
	public void AM_PlayerSwapped(int leagueId, AM_LineUp before, AM_LineUp after) {
		try {
			Unity_PlayerSwapped (leagueId, before, after) ;
			Firebase_PlayerSwapped(leagueId, before, after);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Each service logs player_upgraded, the coins and gems spent, and the experience earned as
	/// three separate events.
	/// </summary>
	public void AM_PlayerUpgraded(int leagueId, int cardId, int nextLevel, int coinsCost, int gemsCost, int xpEarned) {
		try {
			Unity_PlayerUpgraded (leagueId, cardId, nextLevel, coinsCost, gemsCost, xpEarned) ;
			Firebase_PlayerUpgraded(leagueId, cardId, nextLevel, coinsCost, gemsCost, xpEarned);
			
		} catch (Exception ex) {
		}
	}

	/***************************** Game *********************/
	public void AM_GameViewOpened(int leagueId, int nextGameId, bool isPlayoff, int numOfGamesWon, int numOfGamesLost) {
		// isPlayoff only selects the event name, playoff_game_view_opened or
		// regular_game_view_opened. The parameters are the same either way.
		try {
			Unity_GameViewOpened(leagueId, nextGameId, isPlayoff, numOfGamesWon, numOfGamesLost) ;
			Firebase_GameViewOpened(leagueId, nextGameId, isPlayoff, numOfGamesWon, numOfGamesLost);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Pre-game screens are tracked as plain named clicks that carry only the league id.
	/// </summary>
	public void AM_preGameLineUpViewOpened(int leagueId) {
		try {
			Unity_preGameLineUpViewOpened(leagueId) ;
			Firebase_preGameLineUpViewOpened(leagueId);
			
		} catch (Exception ex) {
		}
	}

	public void AM_preGameTeamEditViewOpened(int leagueId) {
		try {
			Unity_preGameTeamEditViewOpened(leagueId) ;
			Firebase_preGameTeamEditViewOpened(leagueId);
			
		} catch (Exception ex) {
		}
	}
		
	/* Regular Season
	 * Analytics event: 
	 */
	public void AM_RegularSeasonStarted(int leagueId, AM_LineUp lineUp) {
		// A null lineUp throws at the teamStrength read, before either service is called, and the
		// catch absorbs it.
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularSeasonStarted (leagueId, teamStrength, lineUp) ;
			Firebase_RegularSeasonStarted(leagueId, teamStrength, lineUp);
			
		} catch (Exception ex) {
			
		}
	}

	/// <summary>
	/// The Unity event receives only the team strength. The Firebase event also lists each line-up
	/// slot's id and level.
	/// </summary>
	public void AM_RegularGameStarted(int leagueId, int gameId, AM_LineUp lineUp) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularGameStarted (leagueId, gameId, teamStrength) ;
			Firebase_RegularGameStarted(leagueId, gameId, teamStrength, lineUp);
			
		} catch (Exception ex) {
		}
	}

	public void AM_RegularGamePaused(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularGamePaused (leagueId, gameId, teamStrength, playerScore, opponentScore) ;
			Firebase_RegularGamePaused(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore);
			
		} catch (Exception ex) {
		}
	}

	public void AM_RegularGameResumed(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularGameResumed (leagueId, gameId, teamStrength, playerScore, opponentScore) ;
			Firebase_RegularGameResumed(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Reward and abort flag are optional. With no reward, the Firebase result event carries zero
	/// earnings and locker id -1, and neither service sends an instance-reward event.
	/// </summary>
	public void AM_RegularGameEnded(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward = null, bool hasAborted = false) {
		try {
			// One GUID per game links the result events to the player-data events sent below, in
			// both services.
			string guid = Guid.NewGuid ().ToString () ;
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularGameEnded (leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid) ;
			Firebase_RegularGameEnded(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid);

			// The counter reads must come before the reset below. The result events are sent
			// first, so a throw in them leaves the counters uncleared for the next game.
			int shotsFor = _getInGameStats4ShotsFor() ;
			int shotsAgainst = _getInGameStats4ShotsAgainst() ;
			int powerUpsUsed = _getInGameStats4PowerUpUsed() ;
			int puckMeterUsed = _getInGameStats4PuckMeterUsed() ;
			// Encoded before the reset for the same reason. See _getEncodedInGameStats for the
			// string layout.
			string all = this._getEncodedInGameStats() ;
			this.AM_resetInGameStatsCollector() ;

			string boardAttackStats = this._getEncodedInGameBoardAttackStats() ; 
			// Both arrays are cleared here, so counts from this game do not carry into the next
			// game's report.
			this.AM_resetInGameBoardAttackStatsCollector() ;
			// The player-data events reuse the same line-up and GUID. The Unity version joins the
			// two encoded strings into a single all value.
			Unity_RegularGameEndedPlayerData(leagueId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
			Firebase_RegularGameEndedPlayerData(leagueId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
		
		} catch (Exception ex) {
		}
	}

	public void AM_RegularSeasonEnded(int leagueId, AM_LineUp lineUp) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_RegularSeasonEnded (leagueId, teamStrength, lineUp) ;
			Firebase_RegularSeasonEnded(leagueId, teamStrength, lineUp);		
			
		} catch (Exception ex) {
		}
	}
	
	/// <summary>
	/// Unity receives the entry reward but no line-up, while Firebase receives both. Each service
	/// also logs the reward as an instance reward under game id 0.
	/// </summary>
	public void AM_PlayoffStarted(int leagueId, AM_LineUp lineUp, RM_Reward reward) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_PlayoffStarted (leagueId, teamStrength, reward) ;
			Firebase_PlayoffStarted(leagueId, teamStrength, lineUp, reward);
			
		} catch (Exception ex) {
		}
	}

	/* Playoff
	 * Analytics event: 
	 */
	public void AM_PlayoffGameStarted(int leagueId, int gameId, AM_LineUp lineUp) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_PlayoffGameStarted (leagueId, gameId, teamStrength) ;
			Firebase_PlayoffGameStarted(leagueId, gameId, teamStrength, lineUp);
			
		} catch (Exception ex) {
		}
	}

	public void AM_PlayoffGamePaused(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_PlayoffGamePaused(leagueId, gameId, teamStrength, playerScore, opponentScore) ;
			Firebase_PlayoffGamePaused(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore);
			
		} catch (Exception ex) {
		}
	}

	public void AM_PlayoffGameResumed(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_PlayoffGameResumed (leagueId, gameId, teamStrength, playerScore, opponentScore) ;
			Firebase_PlayoffGameResumed(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Same sequence as AM_RegularGameEnded with the playoff flag set. A null reward means zero
	/// earnings and no instance-reward event.
	/// </summary>
	public void AM_PlayoffGameEnded(int leagueId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward = null, bool hasAborted = false) {
		try {
			string guid = Guid.NewGuid().ToString() ;
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			// Unity_PlayoffGameEnded takes reward before lineUp, unlike its regular-season and
			// Firebase counterparts.
			Unity_PlayoffGameEnded (leagueId, gameId, teamStrength, playerScore, opponentScore, reward, lineUp, hasAborted, guid) ;
			Firebase_PlayoffGameEnded(leagueId, gameId, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid);

			int shotsFor = _getInGameStats4ShotsFor() ;
			int shotsAgainst = _getInGameStats4ShotsAgainst() ;
			int powerUpsUsed = _getInGameStats4PowerUpUsed() ;
			int puckMeterUsed = _getInGameStats4PuckMeterUsed() ;
			string all = this._getEncodedInGameStats() ;
			this.AM_resetInGameStatsCollector() ;
			
			string boardAttackStats = this._getEncodedInGameBoardAttackStats() ; 
			this.AM_resetInGameBoardAttackStatsCollector() ;
			Unity_PlayoffGameEndedPlayerData(leagueId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
			Firebase_PlayoffGameEndedPlayerData(leagueId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;

		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Logs playoff_ended, the instance reward under game id 0, and the locker reward, whose type
	/// depends on whether the championship game was won.
	/// </summary>
	public void AM_PlayoffEnded(int leagueId, int gamesWon, int gamesLost, bool champGameWon, RM_Reward reward, AM_LineUp lineUp) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_PlayoffEnded (leagueId, gamesWon, gamesLost, champGameWon, teamStrength, reward, lineUp) ;
			Firebase_PlayoffEnded(leagueId, gamesWon, gamesLost, champGameWon, teamStrength, reward, lineUp);			
		} catch (Exception ex) {
		}
	}

	/************************** Locker *********************/
	/*
	 * Analytics event: locker_unlock_timer_started
	 */
	public void AM_LockerUnlockTimerStarted(int lockerId, int duration) {
		try {
			Unity_LockerUnlockTimerStarted(lockerId, duration) ;
			Firebase_LockerUnlockTimerStarted(lockerId, duration);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Besides locker_collected, each service logs a vc_spent of gemsPaid gems and no coins, tagged
	/// with the locker id. Paying 2 gems gives gems_spent 2.
	/// </summary>
	public void AM_LockerCollected(int leagueId, int lockerId, int remainingTime, int gemsPaid) {
		try {
			Unity_LockerCollected(leagueId, lockerId, remainingTime, gemsPaid) ;
			Firebase_LockerCollected(leagueId, lockerId, remainingTime, gemsPaid) ;			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Both services need a non-null reward with a lockerPromise, and the promise's leagueId
	/// becomes the event's league.
	/// </summary>
	public void AM_LockerRewarded (RM_Reward lockerReward) {
		try {
			Unity_LockerRewarded(lockerReward) ;
			Firebase_LockerRewarded(lockerReward);
			
		} catch (Exception ex) {
		}
	}

	public void AM_FreeLockerRewarded (RM_Reward lockerReward) {
		try {
			Unity_FreeLockerRewarded(lockerReward) ;
			Firebase_FreeLockerRewarded(lockerReward);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// The Unity side needs no promise and uses Game.userInfo.hiUnlockedMapIdx as the league. The
	/// Firebase side still requires lockerPromise and uses its leagueId.
	/// </summary>
	public void AM_GiftLockerRewarded (RM_Reward lockerReward) {
		try {
			Unity_GiftLockerRewarded(lockerReward) ;
			Firebase_GiftLockerRewarded(lockerReward);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Besides the locker contents, AppsFlyer receives both an ad view and a bonus claim, each
	/// tagged unity_ad. As with gift lockers, only the Firebase side needs a lockerPromise.
	/// </summary>
	public void AM_AdWatchedRewarded (RM_Reward lockerReward) {
		try {
			Unity_AdWatchedRewarded(lockerReward) ;
			Firebase_AdWatchedRewarded(lockerReward);
			AppsFlyer_AdViewed("unity_ad");
			AppsFlyer_ClaimBonus("unity_ad");
			
		} catch (Exception ex) {
		}
	}
	
	/**************************** League ********************************/
	/*
	 * Analytics event: level_up
	 */
	public void AM_LevelUp(int xpAt, int xpRequired, int leagueId) {
		// Level-up goes to all three services. Unity and Firebase log level_up, and AppsFlyer logs
		// af_level_achieved keyed by league id and current experience.
		try {
			Unity_LevelUp(xpAt, xpRequired, leagueId) ;
			Firebase_LevelUp(xpAt, xpRequired, leagueId);
			AppsFlyer_Levelup(xpAt, leagueId);
			
		} catch (Exception ex) {
		}
	}
	
	/*************************** social *************************/
	public void AM_SocialViewOpened(int leagueId) {
		// Social screens and leaderboards are tracked as named clicks with the league id, through
		// each service's click helper.
		try {
			Unity_SocialViewOpened(leagueId) ;
			Firebase_SocialViewOpened(leagueId);
			
		} catch (Exception ex) {
		}
	}

	public void AM_FriendLbBrowsed(int leagueId) {
		try {
			Unity_FriendLbBrowsed(leagueId) ;
			Firebase_FriendLbBrowsed(leagueId);
			
		} catch (Exception ex) {
		}
	}

	public void AM_GlobalLbBrowsed(int leagueId) {
		try {
			Unity_GlobalLbBrowsed(leagueId) ;
			Firebase_GlobalLbBrowsed(leagueId);
			
		} catch (Exception ex) {
		}
	}

	public void AM_LocalLbBrowsed(int leagueId) {
		try {
			Unity_LocalLbBrowsed(leagueId) ;
			Firebase_LocalLbBrowsed(leagueId);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Overload that takes only the league id: a plain click with no invitation details.
	/// </summary>
	public void AM_FriendInviteButtonClicked(int leagueId) {
		try {
			Unity_FriendInviteButtonClicked(leagueId) ;
			Firebase_FriendInviteButtonClicked(leagueId);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// The invite URL is parsed for its tag and token query values. Both services record those
	/// instead of the URL itself.
	/// </summary>
	public void AM_FriendInviteSent(string invitorId, string url, string network, string messageId) {
		try {
			Unity_FriendInviteSent(invitorId, url, network, messageId) ;
			Firebase_FriendInviteSent(invitorId, url, network, messageId);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Tag and token arrive already separated, so no URL parsing happens here.
	/// </summary>
	public void AM_FriendInviteOpened(string tag, string token, string browser, string os) {
		try {
			Unity_FriendInviteOpened(tag, token, browser, os) ;
			Firebase_FriendInviteOpened(tag, token, browser, os);
			
		} catch (Exception ex) {
		}
	}	

	/// <summary>
	/// Five-argument overload. It logs invitation_action_selected in both services and an AppsFlyer
	/// af_invite whose deep link is rebuilt from tag and token.
	/// </summary>
	public void AM_FriendInviteButtonClicked(string actionSelected, string tag, string token, string browser, string os) {
		try {
			Unity_FriendInviteButtonClicked(actionSelected, tag, token, browser, os) ;
			Firebase_FriendInviteButtonClicked(actionSelected, tag, token, browser, os);
			AppsFlyer_Invite("friendInvite", tag, token);
			
		} catch (Exception ex) {
		}
	}

	/// <summary>
	/// Each service parses the acceptance from the URL. AppsFlyer receives it as af_login, with the
	/// inviter and invitee ids as extra parameters.
	/// </summary>
	public void AM_FriendInviteAccepted(string invitorId, string inviteeId, string url, string browser, string os) {
		try {
			Unity_FriendInviteAccepted(invitorId, inviteeId, url, browser, os) ;
			Firebase_FriendInviteAccepted(invitorId, inviteeId, url, browser, os);
			AppsFlyer_FriendInviteAccepted("friendInviteAccepted", invitorId, inviteeId, url);
			
		} catch (Exception ex) {
		}
	}

	/**************************** Challenge ********************************/
	public void AM_ChallengeJoined(int leagueId, string challengeId, AM_LineUp lineUp, int coinsCost, int gemsCost) {
		// Unlike most wrappers, the challenge methods log the caught exception instead of
		// discarding it.
		try {
			Unity_ChallengeJoined (leagueId, challengeId, lineUp, coinsCost, gemsCost) ;
			Firebase_ChallengeJoined(leagueId, challengeId, lineUp, coinsCost, gemsCost);

		} catch (Exception ex) {
			Debug.Log ("AM_ChallengeJoined - Exception: " + ex) ;
		}
	}
	
	/// <summary>
	/// Same order as AM_RegularGameEnded: result events, counter reads, counter reset, then
	/// player-data events tagged with the challenge id.
	/// </summary>
	public void AM_ChallengeGameEnded(int leagueId, string challengeId, int gameId, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted) {
		try {
			string guid = Guid.NewGuid().ToString() ;
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_ChallengeGameEnded (leagueId, challengeId, gameId, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid) ;
			Firebase_ChallengeGameEnded(leagueId, challengeId, gameId, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid);

			int shotsFor = _getInGameStats4ShotsFor() ;
			int shotsAgainst = _getInGameStats4ShotsAgainst() ;
			int powerUpsUsed = _getInGameStats4PowerUpUsed() ;
			int puckMeterUsed = _getInGameStats4PuckMeterUsed() ;
			string all = this._getEncodedInGameStats() ;
			this.AM_resetInGameStatsCollector() ;
			
			string boardAttackStats = this._getEncodedInGameBoardAttackStats() ; 
			this.AM_resetInGameBoardAttackStatsCollector() ;
			Unity_ChallengeGameEndedPlayerData(leagueId, challengeId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
			Firebase_ChallengeGameEndedPlayerData(leagueId, challengeId, gameId, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
			
		} catch (Exception ex) {
			Debug.Log ("AM_ChallengeGameEnded - Exception: " + ex) ;
		}
	}
	
	/// <summary>
	/// Logs challenge_ended and the challenge's locker reward in both services. teamStrength is
	/// read before either call, so a null line-up sends nothing and is only logged.
	/// </summary>
	public void AM_ChallengeEnded(int leagueId, string challengeId, AM_LineUp lineUp, int gamesWon, int gamesLost, bool challengeWon, RM_Reward reward) {
		try {
			int teamStrength = lineUp.teamStrength ; // this must be independent thread value
			Unity_ChallengeEnded (leagueId, challengeId, gamesWon, gamesLost, challengeWon, teamStrength, reward, lineUp) ;
			Firebase_ChallengeEnded(leagueId, challengeId, gamesWon, gamesLost, challengeWon, teamStrength, reward, lineUp);			
		} catch (Exception ex) {
			Debug.Log ("AM_ChallengeEnded - Exception: " + ex) ;
		}
	}

	/**************************** internal call *****************************/
	private void Unity_ChallengeJoined(int leagueId, string challengeId, AM_LineUp lineUp, int coinsCost, int gemsCost) {
		// Logs the join, then the entry cost as vc_spent tagged with the challenge id, with no
		// card, quantity, package or locker.
		_challengeJoined(leagueId, challengeId, lineUp, coinsCost, gemsCost);
		_vcSpent("challenge_joined", coinsCost, gemsCost, leagueId, null, null, null, null, challengeId);
	}

	/// <summary>
	/// Reuses the regular-game builders with the playoff flag off. The non-null challenge id is
	/// what selects the challenge event names inside them.
	/// </summary>
	private void Unity_ChallengeGameEnded(int leagueId, string challengeId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid) {
		_GameEnded(leagueId, gameId, false, teamStrength, playerScore, opponentScore, reward, lineUp, hasAborted, guid, challengeId);
		_instanceRewardEarned("challenge_game_instance_reward", leagueId, gameId, false, reward, challengeId);
	}

	/// <summary>
	/// Passes the challenge id last, so _GameEndedPlayerData sends challenge_game_player_data
	/// instead of a regular or playoff event.
	/// </summary>
	private void Unity_ChallengeGameEndedPlayerData(int leagueId, string challengeId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_GameEndedPlayerData(
			leagueId, gameId, false, playerScore, opponentScore,
			powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid, challengeId
		) ;
	}

	/// <summary>
	/// After challenge_ended, the reward's locker coins, gems and cards are logged under the type
	/// challenge_locker_reward.
	/// </summary>
	private void Unity_ChallengeEnded(int leagueId, string challengeId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		_challengeEnded(leagueId, challengeId, gamesWon, gamesLost, champGameWon, teamStrength, lineUp);
		_lockerRewardEarned("challenge_locker_reward", leagueId, null, false, reward, challengeId);
	}

	/// <summary>
	/// Line-up keys are added only when a line-up exists. With one, six keys plus the debug flag
	/// are sent.
	/// </summary>
	private void _challengeJoined(int leagueId, string challengeId, AM_LineUp lineUp, int coinsCost, int gemsCost) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();

		eventData.Add("league_id", leagueId);
		// A null challenge id becomes an empty string, so the key is present in every join event.
		eventData.Add("challenge_id", challengeId != null ? challengeId : string.Empty) ;
		eventData.Add("coins_cost", coinsCost);
		eventData.Add("gems_cost", gemsCost);

		if (lineUp != null) {
			eventData.Add("team_strength", lineUp.teamStrength);
			eventData.Add("line_up", lineUp.ToString());
		}

		IncludeDebugParam(eventData);
		Analytics.CustomEvent("challenged_joined", eventData);
	}

	/// <summary>
	/// Six fixed keys, plus line_up when present, then the debug flag, which is added because the
	/// count stays under ten.
	/// </summary>
	private void _challengeEnded(int leagueId, string challengeId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, AM_LineUp lineUp) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("league_id", leagueId);
		eventData.Add("challenge_id", challengeId != null ? challengeId : string.Empty) ;
		eventData.Add("games_won", gamesWon);
		eventData.Add("games_lost", gamesLost);
		// Booleans are sent as 1 or 0.
		eventData.Add("champ_game_won", champGameWon ? 1 : 0);
		eventData.Add("team_strength", teamStrength);

		if (lineUp != null) {
			eventData.Add("line_up", lineUp.ToString());
		}

		IncludeDebugParam(eventData);
		Analytics.CustomEvent("challenge_ended", eventData);
	}

    /// <summary>
    /// Mirrors Unity_ChallengeJoined: the join event, then the entry cost as currency spent.
    /// </summary>
    private void Firebase_ChallengeJoined(int leagueId, string challengeId, AM_LineUp lineUp, int coinsCost, int gemsCost) {
    	_firebaseChallengeJoined(leagueId, challengeId, lineUp, coinsCost, gemsCost);
		_firebaseVcSpent("challenge_joined", coinsCost, gemsCost, leagueId, null, null, null, null, challengeId);
	}
	
	/// <summary>
	/// Mirrors Unity_ChallengeGameEnded with the Firebase builders. The challenge id selects the
	/// challenge event names.
	/// </summary>
	private void Firebase_ChallengeGameEnded(int leagueId, string challengeId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid) {
		_firebaseGameEnded(leagueId, gameId, false, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid, challengeId);
		_firebaseInstanceRewardEarned("challenge_game_instance_reward", leagueId, gameId, false, reward, challengeId);
	}
	
	private void Firebase_ChallengeGameEndedPlayerData(int leagueId, string challengeId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_firebaseGameEndedPlayerData(
			leagueId, gameId, false, playerScore, opponentScore,
			powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid, challengeId
		) ;
	}

	/// <summary>
	/// Sends challenge_ended, then the locker reward's currency and one card_earned per card.
	/// </summary>
	private void Firebase_ChallengeEnded(int leagueId, string challengeId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		_firebaseChallengeEnded(leagueId, challengeId, gamesWon, gamesLost, champGameWon, teamStrength, lineUp);
		_firebaseLockerRewardEarned("challenge_locker_reward", leagueId, null, true, reward, challengeId);
	}

	/// <summary>
	/// Returns before logging anything when lineUp is null. In that case there is no Firebase join
	/// event, although the Unity one is still sent.
	/// </summary>
	private void _firebaseChallengeJoined(int leagueId, string challengeId, AM_LineUp lineUp, int coinsCost, int gemsCost) {
		if( lineUp == null )
			return ;

		// Each line-up slot is sent as its own id and level parameters, because Firebase
		// parameters carry single values.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty),
			new Parameter("coins_cost", coinsCost),
			new Parameter("gems_cost", gemsCost),
			new Parameter("gems_cost", gemsCost),
			new Parameter("team_strength", lineUp.teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl)
		} ;

		FirebaseAnalytics.LogEvent ("challenged_joined", firebaseEventParams) ;
	}
	
	/// <summary>
	/// lineUp is dereferenced without a null check, so callers must supply one. AM_ChallengeEnded
	/// already fails earlier on a null line-up, when it reads teamStrength.
	/// </summary>
	private void _firebaseChallengeEnded(int leagueId, string challengeId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, AM_LineUp lineUp) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("games_won", gamesWon),
			new Parameter("games_lost", gamesLost),
			new Parameter("champ_game_won", champGameWon ? 1 : 0),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),

			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;

		FirebaseAnalytics.LogEvent ("challenge_ended", firebaseEventParams) ;
	}
	
	/// <summary>
	/// Public so that other code can call it directly. AM_ConnectCompleted passes only a connect
	/// type; AM_Registered also passes a user id.
	/// </summary>
	public void AppsFlyer_Registration(string type, string userId = null) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add("af_registration_method", type);  // login type
		AppsFlyer.trackRichEvent("af_complete_registration", eventValue);

		// Skipped for null or empty ids, so a connect-only registration does not change the
		// AppsFlyer customer id.
		if(!string.IsNullOrEmpty(userId))
			AppsFlyer.setCustomerUserID(userId);
	}	
	
	/// <summary>
	/// Keeps only the package id, quantity, currency and price. League, position and app-dollar
	/// cost are not sent to AppsFlyer.
	/// </summary>
	public void AppsFlyer_StoreGemPkgsPurchased(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		AppsFlyer_StorePkgsPurchased(gemsPkgId, quantity, currency, price);		
	}
	
	public void AppsFlyer_StoreSpecialOfferPkgsPurchased (int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		AppsFlyer_StorePkgsPurchased(gemsPkgId, quantity, currency, price);	
	}
	
	/// <summary>
	/// Sends af_purchase with an order id built from the current time, used as both order_id and
	/// af_receipt_id.
	/// </summary>
	public void AppsFlyer_StorePkgsPurchased(string pkgId, int quantity, string currency, decimal price) {
		DateTime myUTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Whole seconds since the Unix epoch, truncated to int. Two purchases within the same
        // second share one order id.
        int myTimestamp = (int)(DateTime.UtcNow - myUTC).TotalSeconds; //Seconds since epoch
		string orderId = myTimestamp.ToString() ;
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		// AppsFlyer values here are all strings, so numbers are converted with ToString before
		// they are added.
		eventValue.Add("af_revenue", price.ToString());  // price
		eventValue.Add("af_currency", currency);  // currency of price
		eventValue.Add("af_quantity", quantity.ToString());  // quantity
		eventValue.Add("af_content_id", pkgId);  // product id
		eventValue.Add("order_id", orderId);
		eventValue.Add("af_receipt_id", orderId);
		AppsFlyer.trackRichEvent("af_purchase", eventValue);
		
	}
	
	
	
	/// <summary>
	/// af_level carries the league id and af_score the experience reached. League 2 at 777
	/// experience sends 2 and 777 as strings.
	/// </summary>
	public void AppsFlyer_Levelup(int xpAt, int leagueId) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("af_level", leagueId.ToString());
		eventValue.Add ("af_score", xpAt.ToString());
		AppsFlyer.trackRichEvent("af_level_achieved", eventValue);
	}
	
	/// <summary>
	/// The tutorial id fills both the id and content fields, and success is the fixed string true.
	/// </summary>
	public void AppsFlyer_TutorialCompleted(string tutorialId) {
	    Dictionary<string, string> eventValue = new Dictionary<string, string>();
	    eventValue.Add ("af_success", "true");
	    eventValue.Add ("af_tutorial_id", tutorialId);
	    eventValue.Add ("af_tutorial_content", tutorialId); // tutorial_name
		AppsFlyer.trackRichEvent("af_tutorial_completion", eventValue);
	}

	/// <summary>
	/// Sends af_share with a free-text description and the platform name.
	/// </summary>
	public void AppsFlyer_Share(string desc, string platform) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("af_description", desc); 
		eventValue.Add ("platform", platform); 
		AppsFlyer.trackRichEvent("af_share", eventValue);
	}
	
	/// <summary>
	/// Rebuilds the deep-link query from its parts: tag a and token b give tag=a&amp;token=b. Each
	/// part is also sent on its own.
	/// </summary>
	public void AppsFlyer_Invite(string desc, string tag, string token) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("af_description", desc); 
		eventValue.Add ("af_deep_link", "tag=" + tag + "&token=" + token); 
		eventValue.Add ("af_param_1", tag); 
		eventValue.Add ("af_param_2", token); 
		AppsFlyer.trackRichEvent("af_invite", eventValue);
	}
	
	/// <summary>
	/// Parses tag and token from the URL the same way the invitation builders do, falling back to
	/// unknown. It then sends af_login with both user ids as extra parameters.
	/// </summary>
	public void AppsFlyer_FriendInviteAccepted(string desc, string invitorId, string inviteeId, string url) {
		string tag = "unknown" ;
		string token = "unknown" ;
		getTagAndTokenFromInvitationURL(url, out tag, out token) ;
		
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("af_description", desc); 
		eventValue.Add ("af_deep_link", "tag=" + tag + "&token=" + token); 
		eventValue.Add ("af_param_1", tag); 
		eventValue.Add ("af_param_2", token); 
		eventValue.Add ("af_param_3", invitorId); 
		eventValue.Add ("af_param_4", inviteeId); 
		AppsFlyer.trackRichEvent("af_login", eventValue);
	}
	
	/// <summary>
	/// Sends bonus_claimed with the given bonus type as its only value.
	/// </summary>
	public void AppsFlyer_ClaimBonus(string type) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("bouns_type", type) ;
		AppsFlyer.trackRichEvent("bonus_claimed", eventValue) ;
	}
	
	/// <summary>
	/// Sends af_ad_view with the ad type. AM_AdWatchedRewarded passes unity_ad.
	/// </summary>
	public void AppsFlyer_AdViewed(string type) {
		Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add ("ad_type", type) ;
		AppsFlyer.trackRichEvent("af_ad_view", eventValue);	
	}
	
	/************************* Firebase SDK **************************/
	/*
	 * Analytics event: app_launched
	 */
	public void Firebase_AppLaunched(string userId, string launchedBy, string sourceType, string sourceId, string subId, string version) {
		// Each string is replaced with an empty one when null, so all five parameters are sent.
		Parameter[] firebaseEventParams = {
			new Parameter("userId", userId != null ? userId : string.Empty),
			new Parameter("launched_by", launchedBy != null ? launchedBy : string.Empty),
			new Parameter("source_type", sourceType != null ? sourceType : string.Empty),
			new Parameter("sub_id", subId != null ? subId : string.Empty),
			new Parameter("version", version != null ? version : string.Empty)
		} ;

		// Each value is echoed to the Unity log as a warning before sending.
		Debug.LogWarning("Firebase_AppLaunched userId:[" + (userId != null ? userId : string.Empty) + "]") ;
		Debug.LogWarning("Firebase_AppLaunched launched_by:[" + (launchedBy != null ? launchedBy : string.Empty) + "]") ;
		Debug.LogWarning("Firebase_AppLaunched source_type:[" + (sourceType != null ? sourceType : string.Empty) + "]") ;
		Debug.LogWarning("Firebase_AppLaunched sub_id:[" + (subId != null ? subId : string.Empty) + "]") ;
		Debug.LogWarning("Firebase_AppLaunched version:[" + (version != null ? version : string.Empty) + "]") ;

		// The same parameter array is then sent a second time as the standard app-open event.
		FirebaseAnalytics.LogEvent ("app_launched", firebaseEventParams) ;
		Debug.LogWarning ("Firebase_AppLaunched - sent  app_launched") ;

		// Duplicate with standard GA4  FirebaseAnalytics.EventAppOpen event
		FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen, firebaseEventParams) ;
		Debug.LogWarning ("Firebase_AppLaunched - sent  FirebaseAnalytics.EventAppOpen") ;
	}

	public void Firebase_Registered (string userId) {
		// Whole weeks since the Unix epoch. 70 days gives 10, and 76 days also gives 10 after
		// truncation.
		int weeksSinceEpoch = (int) (System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalDays / 7);;

		Debug.Log("Firebase_Registered --- weeksSinceEpoch : " + weeksSinceEpoch.ToString());

		// Binds later Firebase events to the new user's id.
		FirebaseAnalytics.SetUserId (userId) ;
		// Stores the registration week number as a string user property.
		FirebaseAnalytics.SetUserProperty("eweeks_started", weeksSinceEpoch.ToString());
        // Resets the level user property to 0 at registration. Firebase_LevelUp later overwrites
        // it with the league id.
        FirebaseAnalytics.SetUserProperty ("level", "0") ;
		FirebaseAnalytics.SetUserProperty ("debug", "0") ; // make integration filter happy

		Parameter[] firebaseEventParams = {
			new Parameter("userId", userId != null ? userId : string.Empty)
		} ;

		FirebaseAnalytics.LogEvent ("registered", firebaseEventParams) ;
    }
	 

	/*
	 * User connected to another service (Example: Facebook)
	 * Analytics event: connect_started
	 */
	public void Firebase_ConnectStarted(string type) {
		// A null type becomes an empty string.
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("connect_started", firebaseEventParams) ;
	}

	/*
	 * User connected to another otherservice (Example: Facebook)
	 * Analytics event: connect_completed
	 */
	public void Firebase_ConnectCompleted(string type) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty)
		} ;

		FirebaseAnalytics.LogEvent ("connect_completed", firebaseEventParams) ;
	}

	/****************************** Tutorial *************************/
	/*
	 * Analytics event: tutorial_started
	 */
	public void Firebase_TutorialStarted(string tutorialId) {
		// Logs a custom tutorial_started and the standard tutorial-begin event, both with the same
		// parameters.
		Parameter[] firebaseEventParams = {
			new Parameter("tutorial_id", tutorialId)
		} ;

		FirebaseAnalytics.LogEvent ("tutorial_started", firebaseEventParams) ;
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventTutorialBegin, firebaseEventParams) ;
	}

	/*
	 * Analytics event: tutorial_stepped
	 */
	public void Firebase_TutorialStepped (string tutorialId, string stepId) {
		// Logs only the custom event. Tutorial steps have no standard counterpart in this code.
		Parameter[] firebaseEventParams = {
			new Parameter("tutorial_id", tutorialId),
			new Parameter("step_id", stepId)
		} ;
		
		FirebaseAnalytics.LogEvent ("tutorial_stepped", firebaseEventParams) ;
	}

	/*
	 * Analytics event: tutorial_skipped
	 */
	public void Firebase_TutorialSkipped(string tutorialId, string skippedAtStepId) {
		Parameter[] firebaseEventParams = {
			new Parameter("tutorial_id", tutorialId),
			new Parameter("step_id", skippedAtStepId)
		} ;
		
		FirebaseAnalytics.LogEvent ("tutorial_skipped", firebaseEventParams) ;
	}

	/*
	 * Analytics event: tutorial_completed
	 */
	public void Firebase_TutorialCompleted(string tutorialId) {
		Parameter[] firebaseEventParams = {
			new Parameter("tutorial_id", tutorialId)
		} ;

		FirebaseAnalytics.LogEvent ("tutorial_completed", firebaseEventParams) ;
		// Also sent as the standard tutorial-complete event with the same parameters.
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventTutorialComplete, firebaseEventParams) ;
	}

	/****************************** Store *************************/
	/*
	 * Analytics event: store_view_opened
	 */
	public void Firebase_StoreViewOpened(int leagueId) {
		// Handled by _firebaseTrackClick, which logs the view name as an event and also logs a
		// standard select-content event.
		_firebaseTrackClick("store_view_opened", leagueId);
	}
	
	public void Firebase_StoreDailyDealsBrowsed(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		// The nulls for locker and package ids become -1 and empty strings in the helper.
		_firebaseStoreItemClicked ("daily_deals", leagueId, xPos, yPos, cardId, null, null, null, quantity, coinsCost, gemsCost, null);
	}
	
	public void Firebase_StoreLockersBrowsed(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost) {
		_firebaseStoreItemClicked ("locker", leagueId, xPos, yPos, null, lockerId, null, null, 1, coinsCost, gemsCost, null);
	}
	
	public void Firebase_StoreCoinsPkgsBrowsed(int leagueId, int xPos, int yPos, string coinsPkgId, int quantity, int gemsCost) {
		_firebaseStoreItemClicked ("coins_pkg", leagueId, xPos, yPos, null, null, coinsPkgId, null, quantity, null, gemsCost, null);
	}
	
	public void Firebase_StoreGemsPkgsBrowsed(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost) {
		_firebaseStoreItemClicked ("gems_pkg", leagueId, xPos, yPos, null, null, null, gemsPkgId, quantity, null, null, appDollarsCost);
	}
	
	public void Firebase_StoreGemsPkgsBeganCheckout(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_firebaseStoreItemBeginCheckout ("gems_pkg", leagueId, xPos, yPos, null, null, null, gemsPkgId, quantity, null, null, appDollarsCost, currency, price);
	}
	
	public void Firebase_StoreSpecialOfferPkgsBeganCheckout(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_firebaseStoreItemBeginCheckout ("special_offer_pkg", leagueId, xPos, yPos, null, null, null, gemsPkgId, quantity, null, null, appDollarsCost, currency, price);
	}
	
	public void Firebase_StoreDailyDealsPurchased(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		// No currency and a price of 0. The helper therefore sends currency CAD and price 0 for
		// in-game purchases.
		_firebaseStoreItemPurchased("daily_deals", leagueId, xPos, yPos, cardId, null, null, null, quantity, coinsCost, gemsCost, null, null, 0.0m);
		// The coins and gems spent are tagged with the card id and quantity.
		_firebaseVcSpent("purchased_daily_deals", coinsCost, gemsCost, leagueId, cardId, quantity, null, null, null);
		// Also records the card as card_earned with type daily_deal_purchased.
		_firebaseCardPurchased(leagueId, cardId, quantity, coinsCost, gemsCost);
	}
	
	public void Firebase_StoreLockersPurchased(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost, RM_Reward lockerReward) {
		_firebaseStoreItemPurchased ("locker", leagueId, xPos, yPos, null, lockerId, null, null, 1, coinsCost, gemsCost, null, null, 0.0m);
		_firebaseVcSpent ("purchased_locker", coinsCost, gemsCost, leagueId, null, 1, null, lockerId, null);
		// The locker contents are logged under purchased_locker. A null reward skips them.
		_firebaseLockerRewardEarned ("purchased_locker", leagueId, null, null, lockerReward, null);
	}
	
	public void Firebase_StoreCoinPkgsPurchased(int leagueId, int xPos, int yPos, string coinPkgId, int quantity, int gemsCost) {
		_firebaseStoreItemPurchased ("coins_pkg", leagueId, xPos, yPos, null, null, coinPkgId, null, quantity, null, gemsCost, null, null, 0.0m);
		// Coin packages are paid for in gems only, so coins_spent is 0.
		_firebaseVcSpent ("purchased_coins_pkg", 0, gemsCost, leagueId, null, quantity, coinPkgId, null, null);
		// The quantity bought becomes coins earned, and gems earned is 0.
		_firebaseVcPurchased ("purchased_coins_pkg", leagueId, quantity ,0);
	}
	
	public void Firebase_StoreGemPkgsPurchased(int leagueId, int xPos, int yPos, string gemPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_firebaseStoreItemPurchased("gem_pkgs", leagueId, xPos, yPos, null, null, null, gemPkgId, quantity, null, null, appDollarsCost, currency, price);
		// The app dollars spent are logged with the package id and quantity.
		_friebaseAppDollarSpent("gems_pkgs", appDollarsCost, leagueId, gemPkgId, quantity) ;
		// The package quantity becomes gems earned, and coins earned is 0.
		_firebaseVcPurchased("purchased_gems_pkg", leagueId, 0, quantity) ;
	}
	
	public void Firebase_StoreSpecialOfferPkgsPurchased(int leagueId, int xPos, int yPos, string pkgId, int quantity, int appDollarsCost, string currency, decimal price,
														int gemsQuantity, int goldQuantity, int lockerLeagueId, RM_Reward lockerReward) {
		_firebaseStoreItemPurchased("special_offer_pkgs", leagueId, xPos, yPos, null, null, null, pkgId, quantity, null, null, appDollarsCost, currency, price);
		_friebaseAppDollarSpent("special_offer_pkgs", appDollarsCost, leagueId, pkgId, quantity) ;
		// goldQuantity is passed as coins and gemsQuantity as gems.
		_firebaseVcPurchased("purchased_special_offer_vc_pkg", leagueId, goldQuantity, gemsQuantity) ;
		// The locker is reported under lockerLeagueId, with no game or playoff context.
		_firebaseLockerRewardEarned("purchased_special_offer_locker_pkg", lockerLeagueId, null, null, lockerReward) ;
	}
		
	public void Firebase_Reward (string type, int leagueId, int coins, int gems) {
		_vcPurchased (type, leagueId, coins, gems) ;
	}
	
	/***************************** Team Management *********************/
	/*
	 * Analytics event: team_mgmt_view_opened
	 */
	public void Firebase_TeamMgmtViewOpened(int leagueId) {
		_TrackClick("team_mgmt_view_opened", leagueId);
	}
	
	/*
	 * Analytics event: player_swapped
	 */
	public void Firebase_PlayerSwapped(int leagueId, AM_LineUp before, AM_LineUp after) {
		// 25 parameters: the league id, then each slot of the before line-up prefixed b_ and each
		// slot of the after line-up prefixed a_.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("b_lw_id", before.lw_id),
			new Parameter("b_lw_lvl", before.lw_lvl),
			new Parameter("b_c_id", before.c_id),
			new Parameter("b_c_lvl", before.c_lvl),
			new Parameter("b_rw_id", before.rw_id),
			new Parameter("b_rw_lvl", before.rw_lvl),
			new Parameter("b_ld_id", before.ld_id),
			new Parameter("b_ld_lvl", before.ld_lvl),
			new Parameter("b_rd_id", before.rd_id),
			new Parameter("b_rd_lvl", before.rd_lvl),
			new Parameter("b_g_id", before.g_id),
			new Parameter("b_g_lvl", before.g_lvl),

			new Parameter("a_lw_id", after.lw_id),
			new Parameter("a_lw_lvl", after.lw_lvl),
			new Parameter("a_c_id", after.c_id),
			new Parameter("a_c_lvl", after.c_lvl),
			new Parameter("a_rw_id", after.rw_id),
			new Parameter("a_rw_lvl", after.rw_lvl),
			new Parameter("a_ld_id", after.ld_id),
			new Parameter("a_ld_lvl", after.ld_lvl),
			new Parameter("a_rd_id", after.rd_id),
			new Parameter("a_rd_lvl", after.rd_lvl),
			new Parameter("a_g_id", after.g_id),
			new Parameter("a_g_lvl", after.g_lvl)
		} ;
		
		FirebaseAnalytics.LogEvent ("player_swapped", firebaseEventParams) ;
	}
	
	public void Firebase_PlayerUpgraded(int leagueId, int cardId, int nextLevel, int coinsCost, int gemsCost, int xpEarned) {
		// Three events: the upgrade itself, the currency spent with no card or quantity, and the
		// experience earned as vc_earned.
		_firebasePlayerUpgraded(leagueId, cardId, nextLevel, coinsCost, gemsCost, xpEarned) ;
		_firebaseVcSpent("upgraded_player", coinsCost, gemsCost, leagueId, null, null, null, null, null);
		_firebaseXpEarned("upgrade_player", leagueId, xpEarned);
	}
	
	/***************************** Game *********************/
	public void Firebase_GameViewOpened(int leagueId, int nextGameId, bool isPlayoff, int numOfGamesWon, int numOfGamesLost) {
		// Unlike the Unity version, this event includes next_game_id.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("next_game_id", nextGameId),
			new Parameter("num_of_games_won", numOfGamesWon),
			new Parameter("num_of_games_lost", numOfGamesLost)
		} ;
		
		// isPlayoff only picks the event name.
		if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_view_opened", firebaseEventParams);	
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_view_opened", firebaseEventParams);	
		}
	}
	
	public void Firebase_preGameLineUpViewOpened(int leagueId) {
		_TrackClick("pre_game_line_up_view_opened", leagueId);
	}
	
	public void Firebase_preGameTeamEditViewOpened(int leagueId) {
		_TrackClick("pre_game_team_edit_view_opened", leagueId);
	}
	
	/* Regular Season
	 * Analytics event: 
	 */
	public void Firebase_RegularSeasonStarted(int leagueId, int teamStrength, AM_LineUp lineUp) {
		// The full line-up, as per-slot id and level parameters, alongside the team strength.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl)
		} ;
		
		FirebaseAnalytics.LogEvent ("regular_season_started", firebaseEventParams) ;			
	}
	
	public void Firebase_RegularGameStarted(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp) {
		// The regular-season wrappers pass false as the playoff flag, and the playoff wrappers
		// below pass true.
		_firebaseGameStarted(leagueId, gameId, false, teamStrength, lineUp) ;	
	}
	
	public void Firebase_RegularGamePaused(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		_firebaseGamePaused(leagueId, gameId, false, teamStrength, lineUp, playerScore, opponentScore);
	}
	
	public void Firebase_RegularGameResumed(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		_firebaseGameResumed(leagueId, gameId, false, teamStrength, lineUp, playerScore, opponentScore);			
	}
	
	public void Firebase_RegularGameEnded(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid) {
		// The game result is logged first, then the instance reward, which
		// _firebaseInstanceRewardEarned skips for a null reward.
		_firebaseGameEnded(leagueId, gameId, false, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid);
		_firebaseInstanceRewardEarned("regular_game_instance_reward", leagueId, gameId, false, reward);
	}

	public void Firebase_RegularGameEndedPlayerData(int leagueId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_firebaseGameEndedPlayerData(
			leagueId, gameId, false, playerScore, opponentScore,
			powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid
		) ;
	}

	public void Firebase_RegularSeasonEnded(int leagueId, int teamStrength, AM_LineUp lineUp) {
		_firebaseRegularSeasonEnded(leagueId, teamStrength, lineUp);		
	}
	
	public void Firebase_PlayoffStarted(int leagueId, int teamStrength, AM_LineUp lineUp, RM_Reward reward) {
		_firebasePlayoffStarted(leagueId, teamStrength, lineUp, reward);
		// Entry rewards belong to no game, so game id 0 is used.
		_firebaseInstanceRewardEarned("enter_playoff_reward", leagueId, 0, true, reward);
	}
	
	/* Playoff
	 * Analytics event: 
	 */
	public void Firebase_PlayoffGameStarted(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp) {
		_firebaseGameStarted(leagueId, gameId, true, teamStrength, lineUp) ;	
	}
	
	public void Firebase_PlayoffGamePaused(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		_firebaseGamePaused(leagueId, gameId, true, teamStrength, lineUp, playerScore, opponentScore);
	}
	
	public void Firebase_PlayoffGameResumed(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		_firebaseGameResumed(leagueId, gameId, true, teamStrength, lineUp, playerScore, opponentScore);			
	}
	
	public void Firebase_PlayoffGameEnded(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid) {
		_firebaseGameEnded(leagueId, gameId, true, teamStrength, lineUp, playerScore, opponentScore, reward, hasAborted, guid);
		_firebaseInstanceRewardEarned("playoff_game_reward", leagueId, gameId, true, reward);
	}

	public void Firebase_PlayoffGameEndedPlayerData(int leagueId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_firebaseGameEndedPlayerData(
			leagueId, gameId, true, playerScore, opponentScore,
			powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid
		) ;
	}
	
	public void Firebase_PlayoffEnded(int leagueId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		_firebasePlayoffEnded(leagueId, gamesWon, gamesLost, champGameWon, teamStrength, reward, lineUp);
		// Instance rewards at the end of the playoffs also use game id 0.
		_firebaseInstanceRewardEarned("playoff_ended_instance_reward", leagueId, 0, true, reward);
		// The locker reward type records whether the championship game was won.
		string type = champGameWon ? "playoff_won_locker_reward" : "playoff_lost_locker_reward";
		_firebaseLockerRewardEarned(type, leagueId, null, true, reward);
	}
	
	/************************** Locker *********************/
	/*
	 * Analytics event: locker_unlock_timer_started
	 */
	public void Firebase_LockerUnlockTimerStarted(int lockerId, int duration) {
		// The locker id and duration are sent as given.
		Parameter[] firebaseEventParams = {
			new Parameter("locker_id", lockerId),
			new Parameter("duration", duration)
		} ;
		
		FirebaseAnalytics.LogEvent ("locker_unlock_timer_started", firebaseEventParams) ;
	}
	
	public void Firebase_LockerCollected(int leagueId, int lockerId, int remainingTime, int gemsPaid) {
		Parameter[] firebaseEventParams = {
			new Parameter("locker_id", lockerId),
			new Parameter("remaining_time", remainingTime),
			new Parameter("gems_paid", gemsPaid)
		} ;

		FirebaseAnalytics.LogEvent ("locker_collected", firebaseEventParams) ;
		
		// Paying gems to open a locker early is also logged as currency spent, with 0 coins and
		// the locker id.
		_firebaseVcSpent("unlock_locker_by_gems", 0, gemsPaid, leagueId, null, null, null, lockerId, null);
	}
	
	public void Firebase_LockerRewarded (RM_Reward lockerReward) {
		// Without a promise there is no league id, so nothing is logged.
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_firebaseLockerRewardEarned("regular_game_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}
	
	public void Firebase_FreeLockerRewarded (RM_Reward lockerReward) {
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_firebaseLockerRewardEarned("free_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}
	
	public void Firebase_GiftLockerRewarded (RM_Reward lockerReward) {
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_firebaseLockerRewardEarned("gift_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}
	
	public void Firebase_AdWatchedRewarded (RM_Reward lockerReward) {
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_firebaseLockerRewardEarned("ad_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}

	/**************************** League ********************************/
	/*
	 * Analytics event: level_up
	 */
	public void Firebase_LevelUp(int xpAt, int xpRequired, int leagueId) {
		// The level user property holds the league id as text: league 3 stores 3.
		FirebaseAnalytics.SetUserProperty ("level", leagueId.ToString ()) ;

		// COD-Reporting
		Parameter[] firebaseEventParams = {
			new Parameter("xp_at", xpAt),
			new Parameter("xp_required", xpRequired),
			new Parameter("league_id", leagueId)
		};
		// The custom event is logged first, then the standard level-up event, with the league as
		// its level parameter.
		FirebaseAnalytics.LogEvent("level_up", firebaseEventParams);
		
		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter("xp_at", xpAt),
			new Parameter("xp_required", xpRequired),
			new Parameter("league_id", leagueId),
			new Parameter(FirebaseAnalytics.ParameterLevel, leagueId)
		} ;

		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventLevelUp, firebaseReportingEventParams);
	}
	
	/*************************** social *************************/
	public void Firebase_SocialViewOpened(int leagueId) {
		_firebaseTrackClick("social_view_opened", leagueId);
	}
	
	public void Firebase_FriendLbBrowsed(int leagueId) {
		_firebaseTrackClick("friend_lb_browsed", leagueId);
	}
	
	public void Firebase_GlobalLbBrowsed(int leagueId) {
		_firebaseTrackClick("global_lb_browsed", leagueId);
	}
	
	public void Firebase_LocalLbBrowsed(int leagueId) {
		_firebaseTrackClick("local_lb_browsed", leagueId);
	}
	
	public void Firebase_FriendInviteButtonClicked(int leagueId) {
		_firebaseTrackClick("friend_invite_button_clicked", leagueId);
	}
	
	public void Firebase_FriendInviteSent(string invitorId, string url, string network, string messageId) {
		// Every invitation builder tags its events with the invitation type friends_invite.
		_firebaseInvitationSent("friends_invite", invitorId, url, network, messageId);
	}
	
	public void Firebase_FriendInviteOpened(string tag, string token, string browser, string os) {
		_firebaseInvitationOpened("friends_invite", tag, token, browser, os);
	}
	
	public void Firebase_FriendInviteButtonClicked(string actionSelected, string tag, string token, string browser, string os) {
		_firebaseInvitationButtonClicked(actionSelected, "friends_invite", tag, token, browser, os);
	}
	
	public void Firebase_FriendInviteAccepted(string invitorId, string inviteeId, string url, string browser, string os) {
		_firebaseInvitationAccpeted(invitorId, inviteeId, "friends_invite", url, browser, os);
	}
	
	/// <summary>
	/// Parses tag and token from the URL, using unknown when they are absent. The type, browser and
	/// os fall back to empty strings when null; the two user ids are passed as given.
	/// </summary>
	private void _firebaseInvitationAccpeted(string invitorId, string inviteeId, string invitationType, string url, string browser, string os) {
		string tag = "unknown" ;
		string token = "unknown" ;
		getTagAndTokenFromInvitationURL(url, out tag, out token) ;

		Parameter[] firebaseEventParams = {
			new Parameter("invitor_id", invitorId),
			new Parameter("invitee_id", inviteeId),
			new Parameter("invitation_type", invitationType != null ? invitationType : string.Empty),
			new Parameter("tag", tag != null ? tag : string.Empty),
			new Parameter("token", token != null ? token : string.Empty),
			new Parameter("browser", browser != null ? browser : string.Empty),
			new Parameter("os", os != null ? os : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("invitation_accepted", firebaseEventParams);
	}

	/// <summary>
	/// Records which action the invitee chose, with the invitation's tag and token. Nulls become
	/// empty strings.
	/// </summary>
	private void _firebaseInvitationButtonClicked(string actionSelected, string invitationType, string tag, string token, string browser, string os) {
		Parameter[] firebaseEventParams = {
			new Parameter("action_selected", actionSelected != null ? actionSelected : string.Empty),
			new Parameter("invitation_type", invitationType != null ? invitationType : string.Empty),
			new Parameter("tag", tag != null ? tag : string.Empty),
			new Parameter("token", token != null ? token : string.Empty),
			new Parameter("browser", browser != null ? browser : string.Empty),
			new Parameter("os", os != null ? os : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("invitation_action_selected", firebaseEventParams);
	}

	/// <summary>
	/// Logs invitation_open with the link's tag and token and the opening browser and OS. Nulls
	/// become empty strings.
	/// </summary>
	private void _firebaseInvitationOpened(string invitationType, string tag, string token, string browser, string os) {
		Parameter[] firebaseEventParams = {
			new Parameter("invitation_type", invitationType != null ? invitationType : string.Empty),
			new Parameter("tag", tag != null ? tag : string.Empty),
			new Parameter("token", token != null ? token : string.Empty),
			new Parameter("browser", browser != null ? browser : string.Empty),
			new Parameter("os", os != null ? os : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("invitation_open", firebaseEventParams);
	}
	
	/// <summary>
	/// Parses tag and token from the invitation URL before logging invitation_sent. The URL itself
	/// is not sent.
	/// </summary>
	private void _firebaseInvitationSent(string invitationType, string invitorId, string url, string network, string messageId) {
		string tag = "unknown" ;
		string token = "unknown" ;
		getTagAndTokenFromInvitationURL(url, out tag, out token) ;

		Parameter[] firebaseEventParams = {
			new Parameter("invitor_id", invitorId != null ? invitorId : string.Empty),
			new Parameter("invitation_type", invitationType != null ? invitationType : string.Empty),
			new Parameter("tag", tag != null ? tag : string.Empty),
			new Parameter("token", token != null ? token : string.Empty),
			new Parameter("network", network != null ? network : string.Empty),
			new Parameter("message_id", messageId != null ? messageId : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("invitation_sent", firebaseEventParams);
	}

	/***************************** Compte *********************************/
	private void _firebasePlayoffEnded(int leagueId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		// Earnings default to 0 and the locker id to -1 when the reward or its parts are missing.
		// lineUp must be non-null.
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		int lockerId = -1 ;

		if (reward != null) {
			if (reward.instanceReward != null) {
				coinsEarned = reward.instanceReward.coins ;
				gemsEarned = reward.instanceReward.gems ;
				xpEarned = reward.instanceReward.xps ;
			}

			if (reward.lockerReward != null) {
				lockerId = reward.lockerReward.lockerId ;
			}
		}
		
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("games_won", gamesWon),
			new Parameter("games_lost", gamesLost),
			new Parameter("champ_game_won", champGameWon ? 1 : 0),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),

			new Parameter("xp_earned", xpEarned),
			new Parameter("coins_earned", coinsEarned),
			new Parameter("gems_earned", gemsEarned),
			new Parameter("locker_id", lockerId)
		} ;
		
		FirebaseAnalytics.LogEvent ("playoff_ended", firebaseEventParams) ;
	}
	
	private void _firebasePlayoffStarted(int leagueId, int teamStrength, AM_LineUp lineUp, RM_Reward reward) {
		// Only the instance part of the reward is read here; a playoff start has no locker id.
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		
		if (reward != null && reward.instanceReward != null) {
			coinsEarned = reward.instanceReward.coins ;
			gemsEarned = reward.instanceReward.gems ;
			xpEarned = reward.instanceReward.xps ;
		}
		
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),

			new Parameter("xp_earned", xpEarned),
			new Parameter("coins_earned", coinsEarned),
			new Parameter("gems_earned", gemsEarned)
		} ;

		FirebaseAnalytics.LogEvent ("playoff_started", firebaseEventParams) ;
	}
	
	private void _firebaseRegularSeasonEnded(int leagueId, int teamStrength, AM_LineUp lineUp) {
		// Same per-slot line-up layout as the season-start event.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl)
		} ;
		
		FirebaseAnalytics.LogEvent ("regular_season_ended", firebaseEventParams) ;			
	}
	
	/// <summary>
	/// Builds one parameter set and picks the event name by priority: the challenge id first, then
	/// the playoff flag.
	/// </summary>
	private void _firebaseGameEndedPlayerData(
		int leagueId, int gameId, bool isPlayoff, int playerScore, int opponentScore,
		int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid,
		string challengeId = null
	) {
		// The counter aggregates and both encoded strings are sent as separate parameters here,
		// unlike the Unity event, which joins the strings.
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("gameId", gameId),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),
			
			new Parameter("player_score", playerScore),
			new Parameter("opponent_score", opponentScore),

			new Parameter("power_ups_used", powerUpsUsed),
			new Parameter("shots_for", shotsFor),
			new Parameter("shots_against", shotsAgainst),
			new Parameter("puck_meter_used", puckMeterUsed),
			new Parameter("all", all != null ? all : string.Empty),
			new Parameter("boardAttackStats", boardAttackStats != null ? boardAttackStats : string.Empty),

			new Parameter("guid", guid != null ? guid : string.Empty),
			new Parameter("team_strength", lineUp.teamStrength),

			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;
		
		// A non-null challenge id wins over isPlayoff; the challenge callers pass false anyway.
		if (challengeId != null) {
			FirebaseAnalytics.LogEvent ("challenge_game_player_data", firebaseEventParams) ;			
		} else if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_player_data", firebaseEventParams) ;	
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_player_data", firebaseEventParams) ;			
		}
	}
	
	/// <summary>
	/// Logs vc_earned only for a non-null reward. A reward without an instance part is still
	/// logged, with all earnings 0.
	/// </summary>
	private void _firebaseInstanceRewardEarned(string type, int leagueId, int gameId, bool isPlayoff, RM_Reward reward, string challengedId=null) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		
		if (reward != null) {
			if (reward.instanceReward != null) {
				coinsEarned += reward.instanceReward.coins ;
				gemsEarned += reward.instanceReward.gems ;
				xpEarned = reward.instanceReward.xps ;
			}
			
			Parameter[] firebaseEventParams = {
				new Parameter("type", type),
				new Parameter("league_id", leagueId),
				new Parameter("is_playoff", isPlayoff ? 1 : 0),
				new Parameter("game_id", gameId),
				new Parameter("xp_earned", xpEarned),
				new Parameter("coins_earned", coinsEarned),
				new Parameter("gems_earned", gemsEarned),
				new Parameter("challenge_id", challengedId != null ? challengedId : string.Empty)
			} ;
			
			FirebaseAnalytics.LogEvent ("vc_earned", firebaseEventParams) ;		
		}
	}
	
	/// <summary>
	/// Derives a one-letter result and the earnings, then updates the weeks_old user property. It
	/// then logs the mode-specific result event and a standard post-score event.
	/// </summary>
	private void _firebaseGameEnded(int leagueId, int gameId, bool isPlayoff, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid,
	                               string challengeId = null) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		int lockerId = -1 ;
		string result;

		// The scores decide the result only when the game was not aborted: 3 to 2 gives W, 1 to 4
		// gives L, and 2 to 2 gives D.
		if (!hasAborted) {
			if (playerScore > opponentScore) {
				result = "W";			
			} else if (playerScore < opponentScore) {
				result = "L";			
			} else {
				result = "D";
			}

			// Earnings are read only for finished games. An aborted game keeps 0 earnings and
			// locker id -1.
			if (reward != null) {
				if (reward.instanceReward != null) {
					coinsEarned = reward.instanceReward.coins ;
					gemsEarned = reward.instanceReward.gems ;
					xpEarned = reward.instanceReward.xps ;
				}
				
				if (reward.lockerReward != null) {
					lockerId = reward.lockerReward.lockerId ;
				}
			}
		} else {
			// An aborted game is A whatever the scores are.
			result = "A";
		}


		try {
            // Player age in weeks since the account's start date. A missing or unparsable date, or
            // any other failure inside the try, skips the update.
            string startDate = Game.userInfo.startDate;
			if (startDate != null)
			{
				// DateTime.Parse reads the stored string using the current culture.
				System.DateTime parsedStartDateTime = System.DateTime.Parse(startDate);

				// Whole weeks: 20 days since the start date gives 2.
				int weeksSinceStarted = (int)(System.DateTime.UtcNow.Subtract(parsedStartDateTime).TotalDays / 7);;
				FirebaseAnalytics.SetUserProperty("weeks_old", weeksSinceStarted.ToString());
			}
		} catch {}

		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),
			new Parameter("player_score", playerScore),
			new Parameter("opponent_score", opponentScore),
			new Parameter("result", result),
			new Parameter("xp_earned", xpEarned),
			new Parameter("coins_earned", coinsEarned),
			new Parameter("gems_earned", gemsEarned),
			new Parameter("locker_id", lockerId),
			new Parameter("guid", guid != null ? guid : string.Empty),
			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;

		// Same event-name priority as the player-data builder: challenge, then playoff, then
		// regular.
		if (challengeId != null) {
			FirebaseAnalytics.LogEvent ("challenge_game_ended", firebaseEventParams) ;			
		} else if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_ended", firebaseEventParams) ;			
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_ended", firebaseEventParams) ;
		}		

		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),
			new Parameter("player_score", playerScore),
			new Parameter("opponent_score", opponentScore),
			new Parameter("result", result),
			new Parameter("xp_earned", xpEarned),
			new Parameter("coins_earned", coinsEarned),
			new Parameter("gems_earned", gemsEarned),
			new Parameter("locker_id", lockerId),
			
			new Parameter("opponent_score", opponentScore),
			new Parameter("is_playoff", isPlayoff ? 1 : 0),
			new Parameter(FirebaseAnalytics.ParameterLevel, leagueId),
			new Parameter(FirebaseAnalytics.ParameterScore, (playerScore - opponentScore))
		} ;
		
		// The standard score is the goal difference: 3 to 2 gives 1, and 2 to 4 gives -2.
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventPostScore, firebaseReportingEventParams) ;
	}
	
	/// <summary>
	/// Same line-up layout as game start, plus the scores at the moment of resuming.
	/// </summary>
	private void _firebaseGameResumed(int leagueId, int gameId, bool isPlayoff, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),
			
			new Parameter("player_score", playerScore),
			new Parameter("opponent_score", opponentScore)
		} ;
		
		if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_resumed", firebaseEventParams) ;
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_resumed", firebaseEventParams) ;			
		}
	}
	
	/// <summary>
	/// Same layout, with the scores at the moment of pausing.
	/// </summary>
	private void _firebaseGamePaused(int leagueId, int gameId, bool isPlayoff, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl),
			
			new Parameter("player_score", playerScore),
			new Parameter("opponent_score", opponentScore)
		} ;

		if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_paused", firebaseEventParams) ;
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_paused", firebaseEventParams) ;			
		}
	}
	
	/// <summary>
	/// The per-slot line-up with the team strength. The flag picks the playoff or the regular
	/// event.
	/// </summary>
	private void _firebaseGameStarted(int leagueId, int gameId, bool isPlayoff, int teamStrength, AM_LineUp lineUp) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId),
			new Parameter("team_strength", teamStrength),
			new Parameter("lw_id", lineUp.lw_id),
			new Parameter("lw_lvl", lineUp.lw_lvl),
			new Parameter("c_id", lineUp.c_id),
			new Parameter("c_lvl", lineUp.c_lvl),
			new Parameter("rw_id", lineUp.rw_id),
			new Parameter("rw_lvl", lineUp.rw_lvl),
			new Parameter("ld_id", lineUp.ld_id),
			new Parameter("ld_lvl", lineUp.ld_lvl),
			new Parameter("rd_id", lineUp.rd_id),
			new Parameter("rd_lvl", lineUp.rd_lvl),
			new Parameter("g_id", lineUp.g_id),
			new Parameter("g_lvl", lineUp.g_lvl)
		} ;

		if (isPlayoff) {
			FirebaseAnalytics.LogEvent ("playoff_game_started", firebaseEventParams) ;
		} else {
			FirebaseAnalytics.LogEvent ("regular_game_started", firebaseEventParams) ;			
		}
	}
	
	/// <summary>
	/// The upgrade details go in one event. The caller logs the costs again as vc_spent.
	/// </summary>
	private void _firebasePlayerUpgraded(int leagueId, int cardId, int nextLevel, int coinsCost, int gemsCost, int xpEarned) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("card_id", cardId),
			new Parameter("next_level", nextLevel),
			new Parameter("coins_cost", coinsCost),
			new Parameter("gems_cost", gemsCost),
			new Parameter("xp_earned", xpEarned)
		} ;
		
		FirebaseAnalytics.LogEvent ("player_upgraded", firebaseEventParams) ;
	}
	
	/// <summary>
	/// Experience is logged under the vc_earned event name, with only type, league and xp_earned.
	/// </summary>
	private void _firebaseXpEarned(string type, int leagueId, int xpEarned) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("league_id", leagueId),
			new Parameter("xp_earned", xpEarned)
		} ;
		
		FirebaseAnalytics.LogEvent ("vc_earned", firebaseEventParams) ;		
	}
	
	/// <summary>
	/// Logged as apps_dollars_spent. A null package id becomes an empty string.
	/// </summary>
	private void _friebaseAppDollarSpent(string type, int appDollarsSpent, int leagueId, string gemsPkgId, int quantity) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("league_id", leagueId),
			new Parameter("app_dollars_spent", appDollarsSpent),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId : string.Empty),
			new Parameter("quantity", quantity)
		} ;

		FirebaseAnalytics.LogEvent ("apps_dollars_spent", firebaseEventParams) ;			
	}
	
	/// <summary>
	/// Returns without logging for a null reward. Otherwise it logs one vc_earned with the locker's
	/// coins and gems, which are zero when there is no locker part, then one card_earned per card.
	/// </summary>
	private void _firebaseLockerRewardEarned(string type, int leagueId, int? gameId, bool? isPlayoff, RM_Reward reward, string challengeId = null) {
		int coinsEarned = 0 ;
		int gemsEarned = 0 ;
		List<RM_Card> cardsEarned = null ;
		
		if (reward != null) {
			if (reward.lockerReward != null) {
				coinsEarned += reward.lockerReward.coins ;
				gemsEarned += reward.lockerReward.gems ;
				cardsEarned = reward.lockerReward.cards ;
			}
		} else {
			return ;
		}

		// The locker's coins and gems travel together in one vc_earned event.
		_firebaseVcEarned(type, leagueId, gameId, isPlayoff, coinsEarned, gemsEarned, challengeId) ;
		
		if (cardsEarned != null && cardsEarned.Count > 0) {
			foreach (RM_Card card in cardsEarned) {
				// Cards from lockers cost nothing, so both cost fields are 0.
				_firebaseCardEarned(type, leagueId, gameId, isPlayoff, card.cardId, card.quantity, 0, 0, challengeId) ;
			}
		}
	}
	
	/// <summary>
	/// A missing game id and a missing playoff flag are sent as -1; a present flag is sent as 1 or
	/// 0.
	/// </summary>
	private void _firebaseCardEarned(string type, int leagueId, int? gameId, bool? isPlayoff, int cardId, int quantity, int coinsCost, int gemsCost,
	                                 string challengeId = null) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId.HasValue ? gameId.Value : -1),
			new Parameter("is_playoff", isPlayoff.HasValue ? (isPlayoff.Value ? 1 : 0) : -1),
			new Parameter("card_id", cardId),
			new Parameter("quantity", quantity),
			new Parameter("coins_earned", coinsCost),
			new Parameter("gems_earned", gemsCost),
			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("card_earned", firebaseEventParams) ;		
	}
	
	/// <summary>
	/// Daily-deal purchases reuse the card_earned event name, with costs in place of earnings.
	/// </summary>
	private void _firebaseCardPurchased(int leagueId, int cardId, int quantity, int coinsCost, int gemsCost) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("type", "daily_deal_purchased"),
			new Parameter("card_id", cardId),
			new Parameter("quantity", quantity),
			new Parameter("coins_cost", coinsCost),
			new Parameter("gems_cost", gemsCost)
		} ;
		
		FirebaseAnalytics.LogEvent ("card_earned", firebaseEventParams) ;		
	}
	
	/// <summary>
	/// Purchases have no game or playoff context, so both are sent as -1.
	/// </summary>
	private void _firebaseVcPurchased(string type, int leagueId, int coinsPurchased, int gemsPurchased) {
		_firebaseVcEarned(type, leagueId, null, null, coinsPurchased, gemsPurchased, null) ;
	}
	
	/// <summary>
	/// Logs vc_earned with every parameter present, then a standard earn-virtual-currency event.
	/// </summary>
	private void _firebaseVcEarned(string type, int leagueId, int? gameId, bool? isPlayoff, int coinsPurchased, int gemsPurchased,
		string challengeId = null) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId.HasValue ? gameId.Value : -1),
			new Parameter("is_playoff", isPlayoff.HasValue ? (isPlayoff.Value ? 1 : 0) : -1),
			new Parameter("coins_earned", coinsPurchased),
			new Parameter("gems_earned", gemsPurchased),
			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("vc_earned", firebaseEventParams) ;		

		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("league_id", leagueId),
			new Parameter("game_id", gameId.HasValue ? gameId.Value : -1),
			new Parameter("is_playoff", isPlayoff.HasValue ? (isPlayoff.Value ? 1 : 0) : -1),
			new Parameter("coins_earned", coinsPurchased),
			new Parameter("gems_earned", gemsPurchased),
			
			new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, coinsPurchased > 0 ? "coins" : "gems"),
			new Parameter(FirebaseAnalytics.ParameterValue, (coinsPurchased > 0 ? coinsPurchased : gemsPurchased))
		} ;
		
		// The standard event names a single currency: coins when any coins were earned, otherwise
		// gems. 100 coins and 5 gems report coins with value 100; 0 coins and 10 gems report gems
		// with value 10.
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventEarnVirtualCurrency, firebaseReportingEventParams);		
	}
	
	/// <summary>
	/// Logs vc_spent with -1, 0 or empty values for absent details, then a standard
	/// spend-virtual-currency event.
	/// </summary>
	private void _firebaseVcSpent(string type, int coinsSpent, int gemsSpent, int leagueId, int? cardId, int? quantity, string coinsPkgId, int? lockerId, string challengeId = null) {
		Parameter[] firebaseEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("coins_spent", coinsSpent),
			new Parameter("gems_spent", gemsSpent),
			new Parameter("league_id", leagueId),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("challenge_id", challengeId != null ? challengeId : string.Empty)
		} ;
		
		FirebaseAnalytics.LogEvent ("vc_spent", firebaseEventParams) ;	

		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter("type", type != null ? type : string.Empty),
			new Parameter("coins_spent", coinsSpent),
			new Parameter("gems_spent", gemsSpent),
			new Parameter("league_id", leagueId),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			
			new Parameter(FirebaseAnalytics.ParameterVirtualCurrencyName, coinsSpent > 0 ? "coins" : "gems"),
			new Parameter(FirebaseAnalytics.ParameterValue, (coinsSpent > 0 ? coinsSpent : gemsSpent)),
			new Parameter(FirebaseAnalytics.ParameterItemName, cardId.HasValue ? cardId.Value.ToString() : (coinsPkgId != null ? coinsPkgId : string.Empty))
		} ;
		
		// Like the earn event, it names one currency: coins when coinsSpent is positive, otherwise
		// gems. The item name is the card id if present, else the coin package id, else empty.
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventSpendVirtualCurrency, firebaseReportingEventParams);		
	}
	
	/// <summary>
	/// Every parameter is present: absent ids become -1, absent package ids empty strings, and
	/// absent amounts 0.
	/// </summary>
	private void _firebaseStoreItemClicked(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId,  int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("category_id", categoryId),
			new Parameter("x_pos", xPos),
			new Parameter("y_pos", yPos),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId: string.Empty),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("gems_cost", gemsCost.HasValue ? gemsCost.Value: 0),
			new Parameter("coins_cost", coinsCost.HasValue ? coinsCost.Value : 0),
			new Parameter("app_dollars_cost", appDollarsCost.HasValue ? appDollarsCost.Value : 0)
		} ;
		
		FirebaseAnalytics.LogEvent ("store_item_clicked", firebaseEventParams) ;		
	}
	
	/// <summary>
	/// A missing currency falls back to CAD, and the decimal price is sent as a double. The same
	/// values go into the standard begin-checkout event.
	/// </summary>
	private void _firebaseStoreItemBeginCheckout(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId,  int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost,
	                                             string currency, decimal price) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("category_id", categoryId),
			new Parameter("x_pos", xPos),
			new Parameter("y_pos", yPos),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId: string.Empty),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("gems_cost", gemsCost.HasValue ? gemsCost.Value: 0),
			new Parameter("coins_cost", coinsCost.HasValue ? coinsCost.Value : 0),
			new Parameter("app_dollars_cost", appDollarsCost.HasValue ? appDollarsCost.Value : 0),
			new Parameter("currency", currency != null ? currency : "CAD"),
			new Parameter("price", (double)price)
		} ;
		
		FirebaseAnalytics.LogEvent ("store_item_began_checkout", firebaseEventParams) ;		

		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("category_id", categoryId),
			new Parameter("x_pos", xPos),
			new Parameter("y_pos", yPos),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId: string.Empty),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("gems_cost", gemsCost.HasValue ? gemsCost.Value: 0),
			new Parameter("coins_cost", coinsCost.HasValue ? coinsCost.Value : 0),
			new Parameter("app_dollars_cost", appDollarsCost.HasValue ? appDollarsCost.Value : 0),
			new Parameter("currency", currency != null ? currency : "CAD"),
			new Parameter("price", (double)price),
			
			new Parameter(FirebaseAnalytics.ParameterCurrency, currency != null ? currency : "CAD"),
			new Parameter(FirebaseAnalytics.ParameterValue, (double)price)
		} ;
		
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventBeginCheckout, firebaseReportingEventParams);		
	}
	
	/// <summary>
	/// Same layout as the checkout builder. The second event is the standard purchase event, with
	/// currency and value.
	/// </summary>
	private void _firebaseStoreItemPurchased(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId,  int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost,
	                                             string currency, decimal price) {
		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("category_id", categoryId),
			new Parameter("x_pos", xPos),
			new Parameter("y_pos", yPos),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId: string.Empty),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("gems_cost", gemsCost.HasValue ? gemsCost.Value: 0),
			new Parameter("coins_cost", coinsCost.HasValue ? coinsCost.Value : 0),
			new Parameter("app_dollars_cost", appDollarsCost.HasValue ? appDollarsCost.Value : 0),
			new Parameter("currency", currency != null ? currency : "CAD"),
			new Parameter("price", (double)price)
		} ;

		FirebaseAnalytics.LogEvent ("store_item_purchased", firebaseEventParams) ;

		Parameter[] firebaseReportingEventParams = {
			new Parameter("league_id", leagueId),
			new Parameter("category_id", categoryId),
			new Parameter("x_pos", xPos),
			new Parameter("y_pos", yPos),
			new Parameter("card_id", cardId.HasValue ? cardId.Value : -1),
			new Parameter("locker_id", lockerId.HasValue ? lockerId.Value : -1),
			new Parameter("coins_pkg_id", coinsPkgId != null ? coinsPkgId : string.Empty),
			new Parameter("gems_pkg_id", gemsPkgId != null ? gemsPkgId: string.Empty),
			new Parameter("quantity", quantity.HasValue ? quantity.Value : 0),
			new Parameter("gems_cost", gemsCost.HasValue ? gemsCost.Value: 0),
			new Parameter("coins_cost", coinsCost.HasValue ? coinsCost.Value : 0),
			new Parameter("app_dollars_cost", appDollarsCost.HasValue ? appDollarsCost.Value : 0),
			new Parameter("currency", currency != null ? currency : "CAD"),
			

			new Parameter("price", (double)price),
			new Parameter(FirebaseAnalytics.ParameterCurrency, currency != null ? currency : "CAD"),
			new Parameter(FirebaseAnalytics.ParameterValue, (double)price)
		} ;
		
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventEcommercePurchase, firebaseReportingEventParams) ;		
	}
	
	/// <summary>
	/// The type is the event name itself, so a null type sends nothing. The standard select-content
	/// event carries the type as its content type.
	/// </summary>
	private void _firebaseTrackClick(string type, int leagueId) {
		if (type == null) {
			return ;
		}

		Parameter[] firebaseEventParams = {
			new Parameter("league_id", leagueId)
		} ;
		
		FirebaseAnalytics.LogEvent (type, firebaseEventParams) ;

		// Firebase Reporting
		Parameter[] firebaseReportingEventParams = {
			new Parameter(FirebaseAnalytics.ParameterContentType, type),
			new Parameter("league_id", leagueId)
		} ;
		
		FirebaseAnalytics.LogEvent (FirebaseAnalytics.EventSelectContent, firebaseReportingEventParams) ;		
	}

	/***************************** support method *************************************/
	/*
	 * Analytics event: app_launched
	 */
	public void Unity_AppLaunched(string userId, string launchedBy, string sourceType, string sourceId, string subId, string version) {
		// Sets the Unity user id from the argument even when it is null or empty.
		Analytics.SetUserId (userId) ;
		
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();

		// launched_by is added unconditionally and the rest only when non-null. With an id and the
		// coroutine's empty strings, that is six fields plus the debug flag.
		eventData.Add ("launched_by", launchedBy) ;
		
		if (userId != null)
			eventData.Add ("user_id", userId);
		
		if (sourceType != null)
			eventData.Add ("source_type", sourceType);
		
		if (sourceId != null)
			eventData.Add ("source_id", sourceId);
		
		if (subId != null)
			eventData.Add ("sub_id", subId);
		
		if (version != null)
			eventData.Add ("version", version);

		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("app_launched", eventData);
	}
	
	/*
	 * User has just registered.
	 * Analytics event: registered
	 */
	public void Unity_Registered (string userId) {
		// Binds later Unity events to the new user's id before logging registered.
		Analytics.SetUserId (userId) ;
		
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		if (userId != null)
			eventData.Add ("user_id", userId);
		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("registered", eventData);
	}
	
	/*
	 * User connected to another service (Example: Facebook)
	 * Analytics event: connect_started
	 */
	public void Unity_ConnectStarted(string type) {
		// The type key is left out when it is null.
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		if (type != null)
			eventData.Add ("type", type);

		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("connect_started", eventData);
	}
	
	/*
	 * User connected to another otherservice (Example: Facebook)
	 * Analytics event: connect_completed
	 */
	public void Unity_ConnectCompleted(string type) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		if (type != null)
			eventData.Add ("type", type);

		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("connect_completed", eventData);
	}

	/****************************** Tutorial *************************/
	/*
	 * Analytics event: tutorial_started
	 */
	public void Unity_TutorialStarted(string tutorialId) {
		// tutorial_id is added even when null.
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();

		eventData.Add ("tutorial_id", tutorialId);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("tutorial_started", eventData);
	}
	
	/*
	 * Analytics event: tutorial_stepped
	 */
	public void Unity_TutorialStepped (string tutorialId, string stepId) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add ("tutorial_id", tutorialId);
		eventData.Add ("step_id", stepId);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("tutorial_stepped", eventData);
	}
	
	/*
	 * Analytics event: tutorial_skipped
	 */
	public void Unity_TutorialSkipped(string tutorialId, string skippedAtStepId) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add ("tutorial_id", tutorialId);
		eventData.Add ("skipped_at_step_id", skippedAtStepId);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("tutorial_skipped", eventData);
	}
	
	/*
	 * Analytics event: tutorial_completed
	 */
	public void Unity_TutorialCompleted(string tutorialId) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add ("tutorial_id", tutorialId);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("tutorial_completed", eventData);
	}
	
	/****************************** Store *************************/
	/*
	 * Analytics event: store_view_opened
	 */
	public void Unity_StoreViewOpened(int leagueId) {
		// Unity click tracking logs the view name as the event name, with league_id.
		_TrackClick ("store_view_opened", leagueId);		
	}
	
	public void Unity_StoreDailyDealsBrowsed(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		// The unused item fields are null, and _storeItemClicked leaves their keys out.
		_storeItemClicked("daily_deals", leagueId, xPos, yPos, cardId, null, null, null,  quantity, coinsCost, gemsCost, null);
	}
	
	public void Unity_StoreLockersBrowsed(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost) {
		_storeItemClicked("locker", leagueId, xPos, yPos, null, lockerId, null, null,  1, coinsCost, gemsCost, null);
	}
	
	public void Unity_StoreCoinsPkgsBrowsed(int leagueId, int xPos, int yPos, string coinsPkgId, int quantity, int gemsCost) {
		_storeItemClicked("coins_pkg", leagueId, xPos, yPos, null, null, coinsPkgId, null,  quantity, null, gemsCost, null);
	}
	
	public void Unity_StoreGemsPkgsBrowsed(int leagueId, int xPos, int yPos, string gemsPkgId, int quantity, int appDollarsCost) {
		_storeItemClicked("gems_pkg", leagueId, xPos, yPos, null, null, null, gemsPkgId,  quantity, null, null, appDollarsCost);
	}
	
	public void Unity_StoreDailyDealsPurchased(int leagueId, int xPos, int yPos, int cardId, int quantity, int coinsCost, int gemsCost) {
		// No currency is passed, so _storeItemPurchased leaves out both currency and price for
		// in-game purchases.
		_storeItemPurchased("daily_deals", leagueId, xPos, yPos, cardId, null, null, null,  quantity, coinsCost, gemsCost, null, null, 0.0m);
		_vcSpent("purchased_daily_deals", coinsCost, gemsCost, leagueId, cardId, quantity, null, null, null);
		_cardPurchased(leagueId, cardId, quantity, coinsCost, gemsCost);
	}
	
	public void Unity_StoreLockersPurchased(int leagueId, int xPos, int yPos, int lockerId, int coinsCost, int gemsCost, RM_Reward lockerReward) {
		_storeItemPurchased ("locker", leagueId, xPos, yPos, null, lockerId, null, null, 1, coinsCost, gemsCost, null, null, 0.0m);
		_vcSpent ("purchased_locker", coinsCost, gemsCost, leagueId, null, 1, null, lockerId, null);
		// The locker contents go to _lockerRewardEarned, which does nothing for a null reward.
		_lockerRewardEarned ("purchased_locker", leagueId, null, null, lockerReward, null);
	}
	
	public void Unity_StoreCoinPkgsPurchased(int leagueId, int xPos, int yPos, string coinPkgId, int quantity, int gemsCost) {
		_storeItemPurchased ("coins_pkg", leagueId, xPos, yPos, null, null, coinPkgId, null, quantity, null, gemsCost, null, null, 0.0m);
		_vcSpent ("purchased_coins_pkg", 0, gemsCost, leagueId, null, quantity, coinPkgId, null, null);
		// The coins bought are reported with zero gems earned, and gems spent carries the price.
		_vcPurchased ("purchased_coins_pkg", leagueId, quantity ,0);
	}
	
	public void Unity_StoreGemsPkgsBeganCheckout(int leagueId, int xPos, int yPos, string gemPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_storeItemBeginCheckout ("gem_pkgs", leagueId, xPos, yPos, null, null, null, gemPkgId, quantity, null, null, appDollarsCost, currency, price);
	}
	
	public void Unity_StoreGemPkgsPurchased(int leagueId, int xPos, int yPos, string gemPkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_storeItemPurchased("gem_pkgs", leagueId, xPos, yPos, null, null, null, gemPkgId, quantity, null, null, appDollarsCost, currency, price);
		_appDollarSpent("gems_pkgs", appDollarsCost, leagueId, gemPkgId, quantity) ;
		// The gems bought are reported with zero coins earned.
		_vcPurchased("purchased_gems_pkg", leagueId, 0, quantity) ;
	}
	
	public void Unity_StoreSpecialOfferPkgsBeganCheckout(int leagueId, int xPos, int yPos, string pkgId, int quantity, int appDollarsCost, string currency, decimal price) {
		_storeItemBeginCheckout ("special_offer_pkgs", leagueId, xPos, yPos, null, null, null, pkgId, quantity, null, null, appDollarsCost, currency, price);
	}
	
	public void Unity_StoreSpecialOfferPkgsPurchased(int leagueId, int xPos, int yPos, string pkgId, int quantity, int appDollarsCost, string currency, decimal price,
		int gemsQuantity, int goldQuantity, int lockerLeagueId, RM_Reward lockerReward) {
		_storeItemPurchased("special_offer_pkgs", leagueId, xPos, yPos, null, null, null, pkgId, quantity, null, null, appDollarsCost, currency, price);
		_appDollarSpent("special_offer_pkgs", appDollarsCost, leagueId, pkgId, quantity) ;
		// Gold is reported as coins, alongside the gems bought.
		_vcPurchased("purchased_special_offer_vc_pkg", leagueId, goldQuantity, gemsQuantity) ;
		_lockerRewardEarned("purchased_special_offer_locker_pkg", lockerLeagueId, null, null, lockerReward) ;
	}
	
	public void Unity_Reward (string type, int leagueId, int coins, int gems) {
		// Grants are logged as vc_earned under the caller's type.
		_vcPurchased (type, leagueId, coins, gems) ;
	}

	/***************************** Team Management *********************/
	/*
	 * Analytics event: team_mgmt_view_opened
	 */
	public void Unity_TeamMgmtViewOpened(int leagueId) {
		_TrackClick("team_mgmt_view_opened", leagueId);
	}
	
	/// <summary>
	/// Each line-up is sent as its ToString text, so both must be non-null.
	/// </summary>
	public void Unity_PlayerSwapped(int leagueId, AM_LineUp before, AM_LineUp after) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("league_id", leagueId) ;
		eventData.Add("before", before.ToString()) ;
		eventData.Add("after", after.ToString()) ;
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("player_swapped", eventData);
	}
	
	public void Unity_PlayerUpgraded(int leagueId, int cardId, int nextLevel, int coinsCost, int gemsCost, int xpEarned) {
		_playerUpgraded(leagueId, cardId, nextLevel, coinsCost, gemsCost, xpEarned) ;
		_vcSpent("upgraded_player", coinsCost, gemsCost, leagueId, null, null, null, null, null);	
		_xpEarned("upgrade_player", leagueId, xpEarned);
	}

	/***************************** Game *********************/
	public void Unity_GameViewOpened(int leagueId, int nextGameId, bool isPlayoff, int numOfGamesWon, int numOfGamesLost) {
		// isPlayoff selects the event name only. The event has three fields plus the debug flag.
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("league_id", leagueId) ;
		eventData.Add("num_of_games_won", numOfGamesWon) ;
		eventData.Add("num_of_games_lost", numOfGamesLost) ;
		IncludeDebugParam(eventData);

		if (isPlayoff) {
			Analytics.CustomEvent("playoff_game_view_opened", eventData);	
		} else {
			Analytics.CustomEvent("regular_game_view_opened", eventData);	
		}
	}
	
	public void Unity_preGameLineUpViewOpened(int leagueId) {
		_TrackClick("pre_game_line_up_view_opened", leagueId);
	}
	
	public void Unity_preGameTeamEditViewOpened(int leagueId) {
		_TrackClick("pre_game_team_edit_view_opened", leagueId);
	}
		
	/* Regular Season
	 * Analytics event: 
	 */
	public void Unity_RegularSeasonStarted(int leagueId, int teamStrength, AM_LineUp lineUp) {
		_RegularSeasonStarted(leagueId, teamStrength, lineUp);
	}
	
	public void Unity_RegularGameStarted(int leagueId, int gameId, int teamStrength) {
		// Unity game-start events carry no line-up, only the team strength.
		_GameStarted(leagueId, gameId, false, teamStrength) ;
	}
	
	public void Unity_RegularGamePaused(int leagueId, int gameId, int teamStrength, int playerScore, int opponentScore) {
		_GamePaused(leagueId, gameId, false, teamStrength, playerScore, opponentScore);
	}
	
	public void Unity_RegularGameResumed(int leagueId, int gameId, int teamStrength, int playerScore, int opponentScore) {
		_GameResumed(leagueId, gameId, false, teamStrength, playerScore, opponentScore) ;
	}
	
	public void Unity_RegularGameEnded(int leagueId, int gameId, int teamStrength, AM_LineUp lineUp, int playerScore, int opponentScore, RM_Reward reward, bool hasAborted, string guid) {
		_GameEnded(leagueId, gameId, false, teamStrength, playerScore, opponentScore, reward, lineUp, hasAborted, guid);
		_instanceRewardEarned("regular_game_instance_reward", leagueId, gameId, false, reward);
	}

	public void Unity_RegularGameEndedPlayerData(int leagueId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_GameEndedPlayerData (leagueId, gameId, false, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
	}
	
	public void Unity_RegularSeasonEnded(int leagueId, int teamStrength, AM_LineUp lineUp) {
		_RegularSeasonEnded(leagueId, teamStrength, lineUp);
	}
	
	/// <summary>
	/// The entry reward is logged twice: inside playoff_started and again as an instance reward
	/// under game id 0.
	/// </summary>
	public void Unity_PlayoffStarted(int leagueId, int teamStrength, RM_Reward reward) {
		_PlayoffStarted(leagueId, teamStrength, reward);
		_instanceRewardEarned("enter_playoff_reward", leagueId, 0, true, reward);
	}
	
	/* Playoff
	 * Analytics event: 
	 */
	public void Unity_PlayoffGameStarted(int leagueId, int gameId, int teamStrength) {
		_GameStarted(leagueId, gameId, true, teamStrength) ;
	}
	
	public void Unity_PlayoffGamePaused(int leagueId, int gameId, int teamStrength, int playerScore, int opponentScore) {
		_GamePaused(leagueId, gameId, true, teamStrength, playerScore, opponentScore);
	}
	
	public void Unity_PlayoffGameResumed(int leagueId, int gameId, int teamStrength, int playerScore, int opponentScore) {
		_GameResumed(leagueId, gameId, true, teamStrength, playerScore, opponentScore) ;
	}
	
	public void Unity_PlayoffGameEnded(int leagueId, int gameId, int teamStrength, int playerScore, int opponentScore, RM_Reward reward, AM_LineUp lineUp, bool hasAborted, string guid) {
		// Same builders as the regular game, with the playoff flag set.
		_GameEnded(leagueId, gameId, true, teamStrength, playerScore, opponentScore, reward, lineUp, hasAborted, guid);
		_instanceRewardEarned("playoff_game_reward", leagueId, gameId, true, reward);
	}

	public void Unity_PlayoffGameEndedPlayerData(int leagueId, int gameId, int playerScore, int opponentScore, int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid) {
		_GameEndedPlayerData (leagueId, gameId, true, playerScore, opponentScore, powerUpsUsed, shotsFor, shotsAgainst, puckMeterUsed, all, boardAttackStats, lineUp, guid) ;
	}
	
	public void Unity_PlayoffEnded(int leagueId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		_PlayoffEnded(leagueId, gamesWon, gamesLost, champGameWon, teamStrength, reward, lineUp);
		_instanceRewardEarned("playoff_ended_instance_reward", leagueId, 0, true, reward);
		string type = champGameWon ? "playoff_won_locker_reward" : "playoff_lost_locker_reward";
		// The locker reward type depends on whether the championship game was won.
		_lockerRewardEarned(type, leagueId, null, true, reward);
	}
	
	/************************** Locker *********************/
	/*
	 * Analytics event: locker_unlock_timer_started
	 */
	public void Unity_LockerUnlockTimerStarted(int lockerId, int duration) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("locker_id", lockerId) ;
		eventData.Add("duration", duration) ;
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("locker_unlock_timer_started", eventData);
	}
	
	/// <summary>
	/// Also logs the gems paid as currency spent, tagged with the locker id.
	/// </summary>
	public void Unity_LockerCollected(int leagueId, int lockerId, int remainingTime, int gemsPaid) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("locker_id", lockerId) ;
		eventData.Add("remaining_time", remainingTime) ;
		eventData.Add("gems_paid", gemsPaid) ;
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("locker_collected", eventData);
		
		_vcSpent("unlock_locker_by_gems", 0, gemsPaid, leagueId, null, null, null, lockerId, null);
	}
	
	public void Unity_LockerRewarded (RM_Reward lockerReward) {
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_lockerRewardEarned("regular_game_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}
	
	public void Unity_FreeLockerRewarded (RM_Reward lockerReward) {
		if (lockerReward != null && lockerReward.lockerPromise != null) {
			_lockerRewardEarned("free_locker_reward", lockerReward.lockerPromise.leagueId, null, false, lockerReward);
		}
	}
	
	public void Unity_GiftLockerRewarded (RM_Reward lockerReward) {
		if (lockerReward != null) {
			// The league id comes from the user's highest unlocked map index rather than from a
			// locker promise, so no promise is needed.
			_lockerRewardEarned("gift_locker_reward", Game.userInfo.hiUnlockedMapIdx, null, false, lockerReward);
		}
	}
	
	public void Unity_AdWatchedRewarded (RM_Reward lockerReward) {
		if (lockerReward != null) {
			_lockerRewardEarned("ad_locker_reward", Game.userInfo.hiUnlockedMapIdx, null, false, lockerReward);
		}
	}

	/**************************** League ********************************/
	/*
	 * Analytics event: level_up
	 */
	public void Unity_LevelUp(int xpAt, int xpRequired, int leagueId) {
		_LevelUp(xpAt, xpRequired, leagueId);
	}
	
	/*************************** social *************************/
	public void Unity_SocialViewOpened(int leagueId) {
		_TrackClick("social_view_opened", leagueId);
	}
	
	public void Unity_FriendLbBrowsed(int leagueId) {
		_TrackClick("friend_lb_browsed", leagueId);
	}
	
	public void Unity_GlobalLbBrowsed(int leagueId) {
		_TrackClick("global_lb_browsed", leagueId);
	}
	
	public void Unity_LocalLbBrowsed(int leagueId) {
		_TrackClick("local_lb_browsed", leagueId);
	}
	
	public void Unity_FriendInviteButtonClicked(int leagueId) {
		_TrackClick("friend_invite_button_clicked", leagueId);
	}
	
	public void Unity_FriendInviteSent(string invitorId, string url, string network, string messageId) {
		// Tag and token are parsed from the URL inside _invitationSent.
		_invitationSent("friends_invite", invitorId, url, network, messageId);
	}
	
	public void Unity_FriendInviteOpened(string tag, string token, string browser, string os) {
		_invitationOpened("friends_invite", tag, token, browser, os);
	}
	
	public void Unity_FriendInviteButtonClicked(string actionSelected, string tag, string token, string browser, string os) {
		_invitationButtonClicked(actionSelected, "friends_invite", tag, token, browser, os);
	}
	
	public void Unity_FriendInviteAccepted(string invitorId, string inviteeId, string url, string browser, string os) {
		_invitationAccpeted(invitorId, inviteeId, "friends_invite", url, browser, os);
	}
	
	/// <summary>
	/// Logs nothing for a null reward. With a reward, it sends eight fields plus the debug flag.
	/// </summary>
	private void _instanceRewardEarned(string type, int leagueId, int gameId, bool isPlayoff, RM_Reward reward, string challengeId = null) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;

		if (reward != null) {
			if (reward.instanceReward != null) {
				coinsEarned += reward.instanceReward.coins ;
				gemsEarned += reward.instanceReward.gems ;
				xpEarned = reward.instanceReward.xps ;
			}
			
			System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
			
			eventData.Add("coins_earned", coinsEarned) ;
			eventData.Add("gems_earned", gemsEarned) ;
			eventData.Add("xp_earned", xpEarned) ;
			eventData.Add("type", type) ;
			eventData.Add("league_id", leagueId) ;
			eventData.Add("game_id", gameId) ;
			eventData.Add ("is_playoff", isPlayoff ? 1 : 0) ;
			eventData.Add("challenge_id", challengeId != null ? challengeId : string.Empty) ;

			IncludeDebugParam(eventData);

			Analytics.CustomEvent ("vc_earned", eventData);			
		}
	}
	
	/// <summary>
	/// The coins and gems granted, tagged with the source type: four fields plus the debug flag.
	/// </summary>
	private void _vcPurchased(string type, int leagueId, int coinsPurchased, int gemsPurchased) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("type", type) ;		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("coins_earned", coinsPurchased);
		eventData.Add ("gems_earned", gemsPurchased);		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("vc_earned", eventData);
	}
	
	/// <summary>
	/// Experience shares the vc_earned event name and is told apart by the xp_earned key.
	/// </summary>
	private void _xpEarned(string type, int leagueId, int xpEarned) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("type", type) ;		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("xp_earned", xpEarned);
		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("vc_earned", eventData);
	}
	
	/// <summary>
	/// Returns for a null reward. Otherwise it logs one vc_earned with the locker's coins and gems,
	/// then a card_earned for each card.
	/// </summary>
	private void _lockerRewardEarned(string type, int leagueId, int? gameId, bool? isPlayoff, RM_Reward reward, string challengeId = null) {
		int coinsEarned = 0 ;
		int gemsEarned = 0 ;
		List<RM_Card> cardsEarned = null ;
		if (reward != null) {
			if (reward.lockerReward != null) {
				coinsEarned += reward.lockerReward.coins ;
				gemsEarned += reward.lockerReward.gems ;
				cardsEarned = reward.lockerReward.cards ;
			}
		} else {
			return ;
		}

		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("type", type) ;		
		eventData.Add ("league_id", leagueId) ;
		// The game id and playoff flag keys appear only when the caller supplied them.
		if (gameId != null) {
			eventData.Add ("game_id", gameId.Value);
		}

		if (isPlayoff != null) {
			eventData.Add ("is_playoff", isPlayoff.Value ? 1 : 0);
		}
		
		eventData.Add ("coins_earned", coinsEarned);
		eventData.Add ("gems_earned", gemsEarned);
		eventData.Add("challenge_id", challengeId != null ? challengeId : string.Empty) ;

		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("vc_earned", eventData);
		
		if (cardsEarned != null && cardsEarned.Count > 0) {
			foreach (RM_Card card in cardsEarned) {
				// A fresh dictionary for each card, so keys from the previous card do not carry
				// over and Add does not hit duplicate keys.
				eventData = new System.Collections.Generic.Dictionary <string, object> ();

				eventData.Add ("type", type) ;		
				eventData.Add ("league_id", leagueId) ;
				if (gameId != null) {
					eventData.Add ("game_id", gameId);
				}

				if (isPlayoff != null) {
					eventData.Add ("is_playoff", isPlayoff.Value ? 1 : 0);
				}
				
				eventData.Add ("card_id", card.cardId);
				eventData.Add ("quantity", card.quantity);
				eventData.Add("challenge_id", challengeId != null ? challengeId : string.Empty) ;

				IncludeDebugParam(eventData);

				Analytics.CustomEvent ("card_earned", eventData);
			}
		}
	}
	
	/// <summary>
	/// Daily-deal cards reuse card_earned, with costs in place of earnings.
	/// </summary>
	private void _cardPurchased(int leagueId, int cardId, int quantity, int coinsCost, int gemsCost) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		eventData.Add ("type", "daily_deal_purchased") ;		
		eventData.Add ("card_id", cardId);
		eventData.Add ("quantity", quantity) ;
		eventData.Add ("coins_cost", coinsCost) ;
		eventData.Add ("gems_cost", gemsCost) ;

		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("card_earned", eventData);
	}
	
	/// <summary>
	/// Optional details are added only when supplied. A challenge join therefore carries just the
	/// currencies, type, league and challenge id.
	/// </summary>
	private void _vcSpent(string type, int coinsSpent, int gemsSpent, int leagueId, int? cardId, int? quantity, string coinsPkgId, int? lockerId, string challengeId = null) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		eventData.Add ("coins_spent", coinsSpent) ;
		eventData.Add ("gems_spent", gemsSpent) ;
		eventData.Add ("type", type) ;
		eventData.Add ("league_id", leagueId) ;
		
		if (cardId != null)
			eventData.Add ("card_id", cardId.Value);
		
		if (quantity != null)
			eventData.Add ("quantity", quantity.Value);
		
		if (lockerId != null)
			eventData.Add ("locker_id", lockerId.Value);
		
		if (coinsPkgId != null)
			eventData.Add ("coins_pkg_id", coinsPkgId);
		
		if (challengeId != null)
			eventData.Add ("challenge_id", challengeId);
		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("vc_spent", eventData);

	}
	
	/// <summary>
	/// The gem package id is left out when null; quantity is sent in every case.
	/// </summary>
	private void _appDollarSpent(string type, int appDollarsSpent, int leagueId, string gemsPkgId, int quantity) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("type", type);
		eventData.Add("app_dollars_spent", appDollarsSpent);
		eventData.Add("league_id", leagueId);
		
		if (gemsPkgId != null) {
			eventData.Add("gems_pkg_id", gemsPkgId);
		}

		eventData.Add("quantity", quantity);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("apps_dollars_spent", eventData);
	}
	
	/// <summary>
	/// Extracts the tag and token query values, defaulting each one to unknown when it is absent.
	/// </summary>
	private void getTagAndTokenFromInvitationURL(string url, out string tag, out string token) {
		tag = "unknown" ;
		token = "unknown" ;
		
		if (url != null) {
			// Splitting x?tag=a&token=b on ? and & gives x, tag=a and token=b. The first piece is
			// the part before the query.
			string[] fields = url.Split( new char[] {'?', '&'} );
			if (fields.Length > 1) {
				// Index 0 is skipped because it is the address part.
				for (int i = 1 ; i < fields.Length ; i++) {
					if (fields[i] != null) {
						string[] kv = fields[i].Split( '=' );
						// Only pieces with exactly one = are read. A value containing = splits
						// into three parts and is ignored, which leaves unknown. If a key repeats,
						// its last value wins.
						if (kv != null && kv.Length == 2) {
							switch (kv[0]) {
							case "tag" :
								tag = kv[1];
								break;
							case "token" :
								token = kv[1];
								break;
							default:
								break;
							}
						}
					}
				}						
			}
		}
	}
	
	/// <summary>
	/// Parses the URL for tag and token, then logs them with the inviter, network and message id.
	/// </summary>
	private void _invitationSent(string invitationType, string invitorId, string url, string network, string messageId) {
		string tag = "unknown" ;
		string token = "unknown" ;
		getTagAndTokenFromInvitationURL(url, out tag, out token) ;
		
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("invitor_id", invitorId);
		eventData.Add("invitation_type", invitationType);
		eventData.Add("tag", tag);
		eventData.Add("token", token);
		eventData.Add("network", network);
		eventData.Add("message_id", messageId);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("invitation_sent", eventData);
	}
	
	private void _invitationOpened(string invitationType, string tag, string token, string browser, string os) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("invitation_type", invitationType);
		eventData.Add("tag", tag);
		eventData.Add("token", token);
		eventData.Add("browser", browser);
		eventData.Add("os", os);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("invitation_open", eventData);
	}
	
	private void _invitationButtonClicked(string actionSelected, string invitationType, string tag, string token, string browser, string os) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("action_selected", actionSelected);
		eventData.Add("invitation_type", invitationType);
		eventData.Add("tag", tag);
		eventData.Add("token", token);
		eventData.Add("browser", browser);
		eventData.Add("os", os);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("invitation_action_selected", eventData);
	}
	
	private void _invitationAccpeted(string invitorId, string inviteeId, string invitationType, string url, string browser, string os) {
		string tag = "unknown" ;
		string token = "unknown" ;
		getTagAndTokenFromInvitationURL(url, out tag, out token) ;
		
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("invitor_id", invitorId);
		eventData.Add("invitee_id", inviteeId);
		eventData.Add("invitation_type", invitationType);
		eventData.Add("tag", tag);
		eventData.Add("token", token);
		eventData.Add("browser", browser);
		eventData.Add("os", os);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("invitation_accepted", eventData);
	}
	
	/// <summary>
	/// Shared by the view and leaderboard trackers. The type is the event name, and league_id is
	/// the only field besides the debug flag.
	/// </summary>
	private void _TrackClick(string type, int leagueId) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		eventData.Add ("league_id", leagueId) ;
		IncludeDebugParam(eventData);

		Analytics.CustomEvent (type, eventData);
	}
	
	/*
	 * Analytics event: level_up
	 */
	private void _LevelUp(int xpAt, int xpRequired, int leagueId) {
		// Experience reached, experience required and league, plus the debug flag.
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		eventData.Add ("xp_at", xpAt) ;
		eventData.Add ("xp_required", xpRequired) ;
		eventData.Add ("league_id", leagueId) ;
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("level_up", eventData);
	}
	
	/// <summary>
	/// The playoff flag selects the event name. No line-up is included.
	/// </summary>
	private void _GameStarted(int leagueId, int gameId, bool isPlayoff, int teamStrength) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("game_id", gameId) ;
		eventData.Add ("team_strength", teamStrength) ;

		IncludeDebugParam(eventData);

		if (isPlayoff) {
			Analytics.CustomEvent("playoff_game_started", eventData);
		} else {
			Analytics.CustomEvent("regular_game_started", eventData);
		}
	}
	
	private void _GamePaused(int leagueId, int gameId, bool isPlayoff, int teamStrength, int playerScore, int opponentScore) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("game_id", gameId) ;
		eventData.Add ("team_strength", teamStrength) ;
		eventData.Add ("player_score", playerScore) ;
		eventData.Add ("opponent_score", opponentScore) ;
		IncludeDebugParam(eventData);

		if (isPlayoff) {
			Analytics.CustomEvent("playoff_game_paused", eventData);
		} else {
			Analytics.CustomEvent("regular_game_paused", eventData);
		}
	}
	
	private void _GameResumed(int leagueId, int gameId, bool isPlayoff, int teamStrength, int playerScore, int opponentScore) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("game_id", gameId) ;
		eventData.Add ("team_strength", teamStrength) ;
		eventData.Add ("player_score", playerScore) ;
		eventData.Add ("opponent_score", opponentScore) ;
		IncludeDebugParam(eventData);

		if (isPlayoff) {
			Analytics.CustomEvent("playoff_game_resumed", eventData);
		} else {
			Analytics.CustomEvent("regular_game_resumed", eventData);
		}
	}
	
	/// <summary>
	/// Derives the W, L, D or A result by the same rules as _firebaseGameEnded and logs it with the
	/// scores and GUID.
	/// </summary>
	private void _GameEnded(int leagueId, int gameId, bool isPlayoff, int teamStrength, int playerScore, int opponentScore, RM_Reward reward, AM_LineUp lineUp, bool hasAborted, string guid,
	                       string challengeId = null) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		int lockerId = -1 ;
		string result;

		if (!hasAborted) {
			if (playerScore > opponentScore) {
				result = "W";			
			} else if (playerScore < opponentScore) {
				result = "L";			
			} else {
				result = "D";
			}

			if (reward != null) {
				if (reward.instanceReward != null) {
					coinsEarned = reward.instanceReward.coins ;
					gemsEarned = reward.instanceReward.gems ;
					xpEarned = reward.instanceReward.xps ;
				}
				
				if (reward.lockerReward != null) {
					lockerId = reward.lockerReward.lockerId ;
				}
			}
		} else {
			result = "A";
		}
		
		// Seven fields. A challenge game adds challenge_id, and in either case the debug flag
		// brings the total to eight or nine.
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("game_id", gameId) ;
		eventData.Add ("team_strength", teamStrength) ;
		eventData.Add ("player_score", playerScore) ;
		eventData.Add ("opponent_score", opponentScore) ;
		eventData.Add ("result", result) ;
		eventData.Add("guid", guid) ;

		// A challenge id selects challenge_game_ended ahead of the playoff flag.
		if (challengeId != null) {
			eventData.Add ("challenge_id", challengeId) ;
			IncludeDebugParam(eventData);

			Analytics.CustomEvent ("challenge_game_ended", eventData);			
		} else {
			IncludeDebugParam(eventData);

			if (isPlayoff) {
				Analytics.CustomEvent("playoff_game_ended", eventData);
			} else {
				Analytics.CustomEvent("regular_game_ended", eventData);
			}
		}

		// Echoes the sent fields to the log for inspection.
		dumpEventData("_GameEnded: ", eventData) ;
	}

	/// <summary>
	/// Builds one multi-line warning with a Key and V entry for each field.
	/// </summary>
	private void dumpEventData(string prefix,  System.Collections.Generic.Dictionary <string, object> data) {
		string s = prefix + "\n" ;
		foreach (KeyValuePair<string,object> entry in data) {
			s = s + " Key: " + entry.Key + " " + "V: " + entry.Value.ToString() + "\n" ;
		}
		Debug.LogWarning (s) ;
		
	}

	/// <summary>
	/// Unity counterpart of the Firebase player-data builder. It joins the two encoded strings into
	/// one all field.
	/// </summary>
	private void _GameEndedPlayerData(
		int leagueId, int gameId, bool isPlayoff, int playerScore, int opponentScore,
		int powerUpsUsed, int shotsFor, int shotsAgainst, int puckMeterUsed, string all, string boardAttackStats, AM_LineUp lineUp, string guid, string challengeId = null
	) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("game_id", gameId) ;
		eventData.Add ("player_score", playerScore) ;
		eventData.Add ("opponent_score", opponentScore) ;
		eventData.Add ("shots_for", shotsFor) ;
		eventData.Add ("shots_against", shotsAgainst) ;
		// The strings are joined directly: stats 1:0: followed by board 2:0: gives 1:0:2:0:. With
		// full arrays that is 26 stats fields followed by 27 board fields.
		string allStats = (all != null ? all : string.Empty) ;
		// An empty board string adds nothing, so all then holds only the stats fields.
		if (!string.IsNullOrEmpty(boardAttackStats)) {
			allStats = allStats + boardAttackStats ;
		}

		eventData.Add ("all", allStats) ;
		eventData.Add("guid", guid) ;
		
		if (lineUp != null) {
			eventData.Add("line_up", lineUp.ToString());
			eventData.Add("team_strength", lineUp.teamStrength);
		}

		// Challenge events carry challenge_id and no league_id; all other events carry league_id.
		if (challengeId != null) {
			eventData.Add ("challenge_id", challengeId) ;
			Analytics.CustomEvent("challenge_game_player_data", eventData);
		} else {
			eventData.Add ("league_id", leagueId) ;

			if (isPlayoff) {
				Analytics.CustomEvent("playoff_game_player_data", eventData);
			} else {
				Analytics.CustomEvent("regular_game_player_data", eventData);
			}
		}

		dumpEventData("_GameEndedPlayData: ", eventData) ;
	}
	
	/// <summary>
	/// League and strength, plus the line-up text when present, then the debug flag.
	/// </summary>
	private void _RegularSeasonStarted(int leagueId, int teamStrength, AM_LineUp lineUp) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("team_strength", teamStrength) ;
		

		if (lineUp != null) {
			eventData.Add("line_up", lineUp.ToString());
		}

		IncludeDebugParam(eventData);
		Analytics.CustomEvent("regular_season_started", eventData);
	}
	
	private void _RegularSeasonEnded(int leagueId, int teamStrength, AM_LineUp lineUp) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("team_strength", teamStrength) ;

		if (lineUp != null) {
			eventData.Add("line_up", lineUp.ToString());
		}

		IncludeDebugParam(eventData);

		Analytics.CustomEvent("regular_season_ended", eventData);
	}
	
	/// <summary>
	/// Reads only the instance part of the reward, with zeros when it is missing.
	/// </summary>
	private void _PlayoffStarted(int leagueId, int teamStrength, RM_Reward reward) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		
		if (reward != null && reward.instanceReward != null) {
			coinsEarned = reward.instanceReward.coins ;
			gemsEarned = reward.instanceReward.gems ;
			xpEarned = reward.instanceReward.xps ;
		}

		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("team_strength", teamStrength) ;
		eventData.Add ("coins_earned", coinsEarned) ;
		eventData.Add ("xp_earned", xpEarned) ;
		eventData.Add ("gems_earned", gemsEarned) ;
		IncludeDebugParam(eventData);
		Analytics.CustomEvent("playoff_started", eventData);
	}
	
	/// <summary>
	/// Earnings default to 0 and the locker id to -1 when absent. The line-up text is added when
	/// present.
	/// </summary>
	private void _PlayoffEnded(int leagueId, int gamesWon, int gamesLost, bool champGameWon, int teamStrength, RM_Reward reward, AM_LineUp lineUp) {
		int coinsEarned = 0 ;
		int xpEarned = 0 ;
		int gemsEarned = 0 ;
		int lockerId = -1 ;
		
		if (reward != null) {
			if (reward.instanceReward != null) {
				coinsEarned = reward.instanceReward.coins ;
				gemsEarned = reward.instanceReward.gems ;
				xpEarned = reward.instanceReward.xps ;
			}

			if (reward.lockerReward != null) {
				lockerId = reward.lockerReward.lockerId ;
			}
		}
		
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add ("league_id", leagueId) ;
		eventData.Add ("games_won", gamesWon) ;
		eventData.Add ("games_lost", gamesLost) ;
		eventData.Add ("champ_game_won", champGameWon ? 1 : 0) ;
		eventData.Add ("team_strength", teamStrength) ;
		eventData.Add ("coins_earned", coinsEarned) ;
		eventData.Add ("xp_earned", xpEarned) ;
		eventData.Add ("gems_earned", gemsEarned) ;
		eventData.Add ("locker_id", lockerId) ;

		if (lineUp != null) {
			eventData.Add("line_up", lineUp.ToString());
		}

		Analytics.CustomEvent("playoff_ended", eventData);
	}
	
	private void _playerUpgraded(int leagueId, int cardId, int nextLevel, int coinsCost, int gemsCost, int xpEarned) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add ("league_id", leagueId);
		eventData.Add ("card_id", cardId);
		eventData.Add ("next_level", nextLevel);
		eventData.Add ("coins_cost", coinsCost);
		eventData.Add ("gems_cost", gemsCost);
		eventData.Add ("xp_earned", xpEarned);
		IncludeDebugParam(eventData);

		Analytics.CustomEvent ("player_upgraded", eventData) ;
	}

	/// <summary>
	/// Optional keys are added only when supplied. A daily deal gives four fixed keys plus card,
	/// quantity, gems and coins, which is nine with the debug flag.
	/// </summary>
	private void _storeItemClicked(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId, int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();

		eventData.Add("league_id", leagueId) ;
		eventData.Add("category_id", categoryId);
		eventData.Add("x_pos", xPos);
		eventData.Add("y_pos", yPos);
		
		if (cardId != null)
			eventData.Add("card_id", cardId.Value);
		
		if (lockerId != null)
			eventData.Add("locker_id", lockerId.Value);
		
		if (coinsPkgId != null)
			eventData.Add("coins_pkg_id", coinsPkgId);
		
		if (gemsPkgId != null)
			eventData.Add("gems_pkg_id", gemsPkgId);
		
		if (quantity != null)
			eventData.Add("quantity", quantity.Value);
		
		if (gemsCost != null) 
			eventData.Add("gems_cost", gemsCost.Value);
		
		if (coinsCost != null) 
			eventData.Add("coins_cost", coinsCost.Value);
		
		if (appDollarsCost != null)
			eventData.Add("app_dollars_cost", appDollarsCost.Value);
		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("store_item_clicked", eventData) ;
	}
	
	/// <summary>
	/// Currency and price are added as a pair, and only when currency is non-null. A gem package
	/// checkout fills nine fields, and the debug flag makes ten.
	/// </summary>
	private void _storeItemBeginCheckout(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId,  int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost, string currency, decimal price) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object> ();
		
		eventData.Add("league_id", leagueId) ;
		eventData.Add("category_id", categoryId);
		eventData.Add("x_pos", xPos);
		eventData.Add("y_pos", yPos);
		
		if (cardId != null)
			eventData.Add("card_id", cardId.Value);
		
		if (lockerId != null)
			eventData.Add("locker_id", lockerId.Value);
		
		if (coinsPkgId != null)
			eventData.Add("coins_pkg_id", coinsPkgId);
		
		if (gemsPkgId != null)
			eventData.Add("gems_pkg_id", gemsPkgId);
		
		if (quantity != null)
			eventData.Add("quantity", quantity.Value);
		
		if (gemsCost != null)
			eventData.Add("gems_cost", gemsCost.Value);
		
		if (coinsCost != null)
			eventData.Add("coins_cost", coinsCost.Value);
		
		if (appDollarsCost != null)
			eventData.Add("app_dollars_cost", appDollarsCost.Value);
		
		if (currency != null) {
			eventData.Add("currency", currency);
			eventData.Add("price", price);
		}
		
		IncludeDebugParam(eventData);

		Analytics.CustomEvent("store_item_began_checkout", eventData) ;
	}
	
	/// <summary>
	/// Same optional-key rules as checkout. In-game purchases pass no currency, so price is left
	/// out as well.
	/// </summary>
	private void _storeItemPurchased(string categoryId, int leagueId, int xPos, int yPos, int? cardId, int? lockerId, string coinsPkgId, string gemsPkgId,  int? quantity, int? coinsCost, int? gemsCost, int? appDollarsCost,
	                                             string currency, decimal price) {
		System.Collections.Generic.Dictionary <string, object> eventData = new System.Collections.Generic.Dictionary <string, object>();
		
		eventData.Add("league_id", leagueId) ;
		eventData.Add("category_id", categoryId);
		eventData.Add("x_pos", xPos);
		eventData.Add("y_pos", yPos);
		
		if (cardId != null)
			eventData.Add("card_id", cardId.Value);
		
		if (lockerId != null)
			eventData.Add("locker_id", lockerId.Value);
		
		if (coinsPkgId != null)
			eventData.Add("coins_pkg_id", coinsPkgId);
		
		if (gemsPkgId != null)
			eventData.Add("gems_pkg_id", gemsPkgId);
		
		if (quantity != null)
			eventData.Add("quantity", quantity.Value);
		
		if (gemsCost != null)
			eventData.Add("gems_cost", gemsCost.Value);
		
		if (coinsCost != null)
			eventData.Add("coins_cost", coinsCost.Value);
		
		if (appDollarsCost != null)
			eventData.Add("app_dollars_cost", appDollarsCost.Value);

		if (currency != null) {
			eventData.Add("currency", currency);
			eventData.Add("price", price);
		}
		
		IncludeDebugParam(eventData);
		
		Analytics.CustomEvent ("store_item_purchased", eventData) ;
	}

	/// <summary>
	/// Adds debug = 0 only while the dictionary holds fewer than ten entries: nine becomes ten, and
	/// ten or more stays as it is. Dictionary.Add throws if a debug key is already present, and
	/// none of the builders here add one themselves.
	/// </summary>
	private void IncludeDebugParam(System.Collections.Generic.Dictionary <string, object> eventData) {
		if (eventData != null) {
			if (eventData.Count < 10) {
				eventData.Add ("debug", 0);
			}
		}
	}

	/*
	 * AM_inGameStats*()
	 */
	public void AM_trackInGameStatsPowerUpUsed(PlayerInfo.ePowerupType type) {
		// Maps each power-up type to its counter; types without a case are ignored. The increment
		// goes through Game.analyticsManager, so it lands on that instance's counters.
		switch (type) {
		case PlayerInfo.ePowerupType.AddColor:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_ADD_COLOR_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.Buff:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_BUFF_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.Debuff:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_DEBUFF_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.BoardDefense:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_BOARD_DEFENSE_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.AddAttackCounter:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_ADD_ATTACK_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.KillOpponent:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_KILL_OPPONENT_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.AttackNow:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_ATTACK_NOW_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.AddPucks:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_ADD_PUCK_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.AddEnergy:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_ADD_ENERGY_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.BoardShuffle:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_BOARD_SHUFFLE_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.ExplodeGems:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_EXPLODE_GEMS_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.ExplodeRow:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_EXPLODE_ROW_USED, 1) ;
			break ;
		case PlayerInfo.ePowerupType.ExplodeColumn:
			Game.analyticsManager.AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType.POWER_UP_EXPLODE_COLUMN_USED, 1) ;
			break ;
		default:
			break ;
		}
	}

	/// <summary>
	/// Allocates the array once, sized from the enum's 26 names, then zeroes every slot. Later
	/// calls reuse the same array.
	/// </summary>
	public void AM_resetInGameStatsCollector() {
		int length = System.Enum.GetNames (typeof(AnalyticsManager.InGameStatsType)).Length ;

		if (_inGameStatsCollector == null) {
			_inGameStatsCollector = new int[length] ;
		} 

		for(int i = 0; i < length; i++) {
			_inGameStatsCollector[i] = 0 ;
		}
	}

	/// <summary>
	/// Allocates and zeroes the array on first use. The value is added as given, so a negative
	/// value lowers the count.
	/// </summary>
	public void AM_incrementInGameStatsCollectorWith(AnalyticsManager.InGameStatsType type, int value = 1) {
		if (_inGameStatsCollector == null) {
			AM_resetInGameStatsCollector() ;
		}

		_inGameStatsCollector[(int) type] = _inGameStatsCollector[(int) type] + value ;
	}

	/// <summary>
	/// One line per member in enum order, such as PLAY_SHOOTING : 3. Returns an empty string when
	/// nothing has been collected.
	/// </summary>
	public string AM_printInGameStatsCollector(){
		string message = string.Empty ;

		if (_inGameStatsCollector != null) {
			foreach (AnalyticsManager.InGameStatsType type in System.Enum.GetValues(typeof(AnalyticsManager.InGameStatsType))) {
				message = message + string.Empty +
					type.ToString () + " : " + 
					_inGameStatsCollector[(int)type] + "\n" ;
			}
		}

		return message ;
	}

	/// <summary>
	/// Returns 0 until the array exists.
	/// </summary>
	public int AM_getInGameStatsWithType(AnalyticsManager.InGameStatsType type) {
		if (_inGameStatsCollector != null) {
			return _inGameStatsCollector[(int)type] ;
		}

		return 0 ;
	}

	/// <summary>
	/// Each count is followed by a colon, in enum order: counts 3, 0 and 1 followed by zeros give
	/// 3:0:1:0: and so on, 26 fields with a trailing colon. Returns an empty string if the array
	/// was never allocated.
	/// </summary>
	private string _getEncodedInGameStats() {

		if (_inGameStatsCollector == null) {
			return string.Empty; 
		}

		string inGameStats = string.Empty ;
		foreach (AnalyticsManager.InGameStatsType type in System.Enum.GetValues(typeof(AnalyticsManager.InGameStatsType))) {
			inGameStats = inGameStats + string.Empty + _inGameStatsCollector [(int)type] + ":";
		} 

		return inGameStats ;
	}

	/// <summary>
	/// Shooting plus breakaway plays: 4 and 1 give 5.
	/// </summary>
	private int _getInGameStats4ShotsFor() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.PLAY_SHOOTING] + _inGameStatsCollector [(int)InGameStatsType.PLAY_BREAK_AWAY] ;
	}

	/// <summary>
	/// Goalie plays only.
	/// </summary>
	private int _getInGameStats4ShotsAgainst() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.PLAY_GOALIE] ;
	}

	/// <summary>
	/// Sum of the three zones: 2, 0 and 3 give 5.
	/// </summary>
	private int _getInGameStats4PuckMeterUsed() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.PUCK_METER_USED_AT_ATTACKING_ZONE] + 
			_inGameStatsCollector [(int)InGameStatsType.PUCK_METER_USED_AT_DEFENDING_ZONE] + 
				_inGameStatsCollector [(int)InGameStatsType.PUCK_METER_USED_AT_NEUTRAL_ZONE] ;
	}

	private int _getInGameStats4Match4s() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.MATCHES_4] ;
	}

	private int _getInGameStats4Match5s() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.MATCHES_5] ;
	}

	/// <summary>
	/// Sum of the thirteen power-up counters, one for each case handled by
	/// AM_trackInGameStatsPowerUpUsed.
	/// </summary>
	private int _getInGameStats4PowerUpUsed() {
		if (_inGameStatsCollector == null) {
			return 0 ;
		}
		
		return _inGameStatsCollector [(int)InGameStatsType.POWER_UP_ADD_COLOR_USED] + 
			_inGameStatsCollector [(int)InGameStatsType.POWER_UP_BUFF_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_DEBUFF_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_BOARD_DEFENSE_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_ADD_ATTACK_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_KILL_OPPONENT_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_ATTACK_NOW_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_ADD_PUCK_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_ADD_ENERGY_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_BOARD_SHUFFLE_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_EXPLODE_GEMS_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_EXPLODE_ROW_USED] +
				_inGameStatsCollector [(int)InGameStatsType.POWER_UP_EXPLODE_COLUMN_USED] ;
	}

	/// <summary>
	/// Same allocate-once-and-zero pattern, for the 27 board-attack counters.
	/// </summary>
	public void AM_resetInGameBoardAttackStatsCollector() {
		int length = System.Enum.GetNames (typeof(AnalyticsManager.BoardAttackAnalyticEvent)).Length ;
		
		if (_inGameBoardAttackStatsCollector == null) {
			_inGameBoardAttackStatsCollector = new int[length] ;
		} 
		
		for(int i = 0; i < length; i++) {
			_inGameBoardAttackStatsCollector[i] = 0 ;
		}
	}

	/// <summary>
	/// Allocated on first use like the stats counters. The value defaults to 1.
	/// </summary>
	public void AM_trackBoardAttackEvent(AnalyticsManager.BoardAttackAnalyticEvent type, int value = 1) {
		if (_inGameBoardAttackStatsCollector == null) {
			AM_resetInGameBoardAttackStatsCollector() ;
		}
		
		_inGameBoardAttackStatsCollector[(int) type] = _inGameBoardAttackStatsCollector[(int) type] + value ;
	}

	/// <summary>
	/// One NAME : count line per board-attack member. Returns an empty string before allocation.
	/// </summary>
	public string AM_printInGameBoardAttackStatsCollector(){
		string message = string.Empty ;
		
		if (_inGameBoardAttackStatsCollector != null) {
			foreach (AnalyticsManager.BoardAttackAnalyticEvent type in System.Enum.GetValues(typeof(AnalyticsManager.BoardAttackAnalyticEvent))) {
				message = message + string.Empty +
					type.ToString () + " : " + 
					_inGameBoardAttackStatsCollector[(int)type] + "\n" ;
			}
		}
		
		return message ;
	}

	/// <summary>
	/// 27 colon-terminated counts in enum order. _GameEndedPlayerData appends this string to the
	/// stats string.
	/// </summary>
	private string _getEncodedInGameBoardAttackStats() {
		
		if (_inGameBoardAttackStatsCollector == null) {
			return string.Empty; 
		}
		
		string inGameBoardAttackStats = string.Empty ;
		foreach (AnalyticsManager.BoardAttackAnalyticEvent type in System.Enum.GetValues(typeof(AnalyticsManager.BoardAttackAnalyticEvent))) {
			inGameBoardAttackStats = inGameBoardAttackStats + string.Empty + _inGameBoardAttackStatsCollector [(int)type] + ":";
		} 

		return inGameBoardAttackStats ;
	}
}
