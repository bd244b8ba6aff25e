/*
 * Runs the in-game store screen, which sells gem packs, gold packs, lockers, timed special offers
 * and daily free-agent cards. Start builds the locker and gold items at once and builds the gem
 * items once a coroutine sees the purchase service's product collection. Each enable starts two
 * coroutines and sets two run flags that OnDisable clears. One coroutine rebuilds special offers
 * every 60 seconds, or right after an offer purchase. The other builds the free-agent shelf and
 * runs its countdown. Store item clicks go through DidSelectStoreItem, then popups, PurchaseAction
 * and PurchaseItem, then a per-type purchase method that calls PayForProduct to take coins or
 * gems.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Linq;

public class StoreManager : MonoBehaviour
{
  /// <summary>
  /// Shared prefab for gem, gold, locker and free-agent items. Its StoreItem component is used
  /// without a null check. Locker instances also need an Animation with a "Locker" clip.
  /// </summary>
  public GameObject _storeListItemPrefab;
  /// <summary>
  /// Prefab for special offer entries, created under _specialOfferLayout and destroyed again on
  /// each special offer refresh.
  /// </summary>
  public GameObject _specialOfferStoreListItemPrefab;
  /// <summary>
  /// Banner animation driven only by PlayAnim, which uses its "BannerAppear" and "Banner" clips.
  /// </summary>
  public Animation _Banner;
  public GameObject _specialOfferTitle;
  public GameObject _specialOfferLayout;
  public GameObject _gridLayout;
  public GameObject _freeAgentsLayout;
  public GameObject _bagsLayout;
  public GameObject _goldLayout;
  public TextMeshProUGUI _countDownText;
  public TextMeshProUGUI _sectionTitle;
  public TextMeshProUGUI _sectionTitleShadow;
  public Transform _offersLight;
  public Transform _agentsLight;
  public FePlayerCard _cardPrefab;

  /// <summary>
  /// The two run flags are read by the free-agent and special offer coroutine loops. OnEnable sets
  /// them and OnDisable clears them, so a running loop ends at its next check.
  /// </summary>
  private bool _runFreeAgentMonitor = false;
  private bool _runSpecialOfferMonitor = false;
  private const int SpecialOfferUIUpdateInterval = 60; // how often will we update the Special Offer UI queries in seconds
  /// <summary>
  /// Seconds left before the next special offer refresh. Setting it to zero forces a refresh on the
  /// monitor's next pass.
  /// </summary>
  protected int _remainintTimeOfNextUpdate;

  /// <summary>
  /// Holds the gem-pack items only, in the order of the collection's gems list. SelectGemPackage
  /// searches this list and AreItemsReady checks that it is not empty.
  /// </summary>
  public List<StoreItem> storeItems = new List<StoreItem>();
  /// <summary>
  /// Free-agent instances from the last rebuild. They are destroyed and the list cleared on each
  /// rebuild, so old cards never pile up.
  /// </summary>
  private List<GameObject> _freeAgents = new List<GameObject>();
  /// <summary>
  /// Products built for each free-agent card, in shelf order. They are rebuilt together with
  /// _freeAgents and searched by id in _DidSelectFreeAgent.
  /// </summary>
  public List<ProductInfo> _freeAgentProductInfos = new List<ProductInfo>();
  public delegate void ScrollToDelegrate(GameObject item);
  public event ScrollToDelegrate ScrollTo;
  /// <summary>
  /// Holds the name of the _DidSelectFreeAgent method as a string.
  /// </summary>
  public static string DidSelectStoreFreeAgentSM = "_DidSelectFreeAgent";

  /// <summary>
  /// Start runs once per component, so gem, locker and gold items are built a single time. Special
  /// offers and free agents are rebuilt on every enable instead.
  /// </summary>
  private void Start()
  {
    StartCoroutine(PurchaseServiceMonitor());
    GenerateLockersUI();
    GenerateGoldUI();
    return;
  }

  /// <summary>
  /// Each enable starts new monitor coroutines and subscribes two handlers. OnDisable removes both
  /// handlers, so they are never added twice across enable cycles.
  /// </summary>
  public void OnEnable()
  {
    _runSpecialOfferMonitor = true;
    StartCoroutine(SpecialOfferUpdateMonitor());
    
    // listen for purchase event
    PurchaseService.OnSpecialOfferPurchased += RefreshSpecialOfferUINow;

    _runFreeAgentMonitor = true;
    StartCoroutine(FreeAgentUpdateMonitor());

    // Rebuilds the free-agent shelf when a player is upgraded, so each card shows the current
    // PlayerInfo.
    UIPlayerInfo.OnPlayerUpgrade += GenerateFreeAgentsUI;

    // The lockers heading is filled with the highest unlocked map index. The shadow text copies it
    // so both labels always match.
    _sectionTitle.text = LocalizationUtil.GetStringWithParams("STORE_LOCKERS_LABEL", new object[] { Game.userInfo.hiUnlockedMapIdx }).ToUpper();
    _sectionTitleShadow.text = _sectionTitle.text;

    return;
  }

  public void OnDisable()
  {
    _runSpecialOfferMonitor = false;
    _runFreeAgentMonitor = false;
    UIPlayerInfo.OnPlayerUpgrade -= GenerateFreeAgentsUI;

    PurchaseService.OnSpecialOfferPurchased -= RefreshSpecialOfferUINow;

    return;
  }

  protected void OnDestroy()
  {
    
  }


  //
  //    CORE FUNCTION
  //

  protected IEnumerator PurchaseServiceMonitor()
  {
    // Polls once a second until productInfoCollection is non-null, then builds the gem items once.
    // If the collection never arrives, the gem grid stays empty.
    Debug.Log("StoreManager - Start PurchaseServiceMonitor ");

    WaitForSeconds oneSecTimer = new WaitForSeconds(1.0f);

    while (Game.purchaseService.productInfoCollection == null)
    {
      yield return oneSecTimer;
    }

    Debug.Log("StoreManager - productInfoCollection is ready, load GenerateStoreUI ");
    GenerateStoreUI(Game.purchaseService.productInfoCollection);
  }




  // Special Offers

  public void RefreshSpecialOfferUINow()
  {
    // Zeroing the counter makes SpecialOfferUpdateMonitor refresh on its next one-second tick
    // instead of waiting out the rest of the 60-second interval.
    _remainintTimeOfNextUpdate = 0;
  }

  /// <summary>
  /// The counter starts at zero, so the first pass refreshes at once and resets it to 60. Each
  /// one-second wait then subtracts one. After 60 ticks it reaches zero and the next pass refreshes
  /// again.
  /// </summary>
  protected IEnumerator SpecialOfferUpdateMonitor()
  {
    WaitForSeconds oneSecTimer = new WaitForSeconds(1.0f);

    _remainintTimeOfNextUpdate = 0;
    while (_runSpecialOfferMonitor == true)
    {
      if (_remainintTimeOfNextUpdate <= 0)
      {
        UpdateSpecialOfferUI();
        _remainintTimeOfNextUpdate = SpecialOfferUIUpdateInterval;
      }

      yield return oneSecTimer;
      _remainintTimeOfNextUpdate--;
    }
  }

  /// <summary>
  /// Special offers are shown only when the collection exists, the network service is available and
  /// the user is authenticated. Otherwise the section is cleared at once. In the online case the
  /// old entries stay until the server time callback runs.
  /// </summary>
  protected void UpdateSpecialOfferUI()
  {
    if(Game.purchaseService.specialOfferCollection != null &&
       Game.purchaseService.specialOfferCollection.specialOffers != null)
    {
      if (Game.networkManager.IsServiceAvailable && Game.networkManager.isAuthenticated)
      {
        TimeManager.GetServerTime((unixTimeStamp) =>
        {
          // remove special offers
          // (they need to be removed anyways, or else they will duplicate)
          removeSpecialOffersUI();

          // A non-positive timestamp leaves the section cleared and hidden, because the removal
          // above has already run.
          if (unixTimeStamp > 0)
          {
            // The inventory manager picks the offers valid at the server time for the user's
            // highest unlocked map. An empty or null result leaves the section hidden.
            List<ProductInfo> offers = Game.storeInventoryManager.getAvailableSpecialOffer(Game.purchaseService.specialOfferCollection, unixTimeStamp, Game.userInfo.hiUnlockedMapIdx);

            if (offers != null && offers.Count > 0)
            {
              generateSpecialOffersUI(offers);
            }
          }
        });
      }
      else
      {
        // offline mode, remove anything special offer related
        removeSpecialOffersUI();
      }
    }
    else
    {
      removeSpecialOffersUI();
    }
  }

  /// <summary>
  /// Only children with a StoreItem are destroyed, so other children of the layout, such as
  /// _offersLight, survive. The title and the layout are hidden whether or not any entries existed.
  /// </summary>
  protected void removeSpecialOffersUI()
  {
    _specialOfferTitle.SetActive(false);
    foreach (Transform child in _specialOfferLayout.transform)
    {
      StoreItem item = child.GetComponent<StoreItem>();
      if (item != null)
      {
        Destroy(child.gameObject);
      }
    }
    _specialOfferLayout.SetActive(false);
  }

  /// <summary>
  /// Special offers are the only items that also get the sub-item click handler. That handler
  /// serves the locker bonus preview in DidSelectStoreSubItem.
  /// </summary>
  protected void generateSpecialOffersUI(List<ProductInfo> offers)
  {
    foreach (ProductInfo offerItem in offers)
    {
      GameObject listItem = Instantiate<GameObject>(_specialOfferStoreListItemPrefab, _specialOfferLayout.transform);
      StoreItem storeItemJS = listItem.GetComponent<StoreItem>();
      storeItemJS.SetProduct(offerItem);

      storeItemJS.StoreItemClickListeners += DidSelectStoreItem;
      storeItemJS.StoreSubItemClickListeners += DidSelectStoreSubItem;
    }

    // Moving the light to the last sibling keeps it drawn after all newly added offer entries.
    _offersLight.SetAsLastSibling();
    _specialOfferTitle.SetActive(true);
    _specialOfferLayout.SetActive(true);
  }

  /// <summary>
  /// Builds the daily free-agent shelf once the remaining-time figure has settled, then updates the
  /// countdown text each second until the period ends or the monitor is stopped.
  /// </summary>
  protected IEnumerator FreeAgentUpdateMonitor()
  {
    //
    // get time remaining (synchronous) feedback based on system uptime
    // and, also, get remaining time (from server), which is an asynchronous request
    //

    bool gotServerTime = false;
    // This first call passes a callback and true. The callback sets gotServerTime when the
    // server's remaining time arrives, and the wait loop below watches that flag.
    long rtBasedOnSysUpTime = Game.storeInventoryManager.GetRemainingTime(StoreInventoryManager.TwentyFourHoursInterval, (rtBasedOnServerTime) => {
      Debug.Log("StoreManager - FreeAgentUpdateMonitor -  server update of remaining time to " + rtBasedOnServerTime);
      gotServerTime = true;
    }, true);
    Debug.Log("StoreManager - FreeAgentUpdateMonitor -  initial feedback of remaining time is " + rtBasedOnSysUpTime);

    //
    // wait for server response until time's up
    // (we do wait because accuracy of time is important)
    //

    int waitintTimeForServerResponse = 5;
    // Waits at most five real-time seconds for the server reply. WaitForSecondsRealtime ignores
    // Time.timeScale, so a paused game does not stretch the wait.
    while (gotServerTime == false && waitintTimeForServerResponse > 0)
      {
        yield return new WaitForSecondsRealtime(1f);
        waitintTimeForServerResponse--;
      }

    // build the UI item before we start monitoring for time updates
    GenerateFreeAgentsUI();

    //
    // Starting monitoring loop
    //
    long remainingTime = Game.storeInventoryManager.GetRemainingTime(StoreInventoryManager.TwentyFourHoursInterval, 
      (serverRemainingTime) =>
      {
      }, false);

    // If the remaining time is not positive at this point, the loop never runs and the countdown
    // text is not updated.
    while (remainingTime > 0 && _runFreeAgentMonitor == true)
    {
      UpdateStatusText(remainingTime);

      yield return new WaitForSecondsRealtime(1f);

      remainingTime = Game.storeInventoryManager.GetRemainingTime(StoreInventoryManager.TwentyFourHoursInterval, null, false);

      // When the period runs out, the shelf is rebuilt for the new deals and the remaining time is
      // read again. If that value is still not positive, the loop ends.
      if (remainingTime <= 0)
      {
        // build free agents UI once again
        GenerateFreeAgentsUI();

        remainingTime = Game.storeInventoryManager.GetRemainingTime(StoreInventoryManager.TwentyFourHoursInterval, null, false);
      }
    }
  }


  /// <summary>
  /// TimeSpan.ToString gives "[d.]hh:mm:ss". For example, 3725 seconds shows "01:02:05" and 90000
  /// seconds shows "1.01:00:00".
  /// </summary>
  private void UpdateStatusText(long remainingTimeInSec)
  {
    _countDownText.text = String.Format("{0:g}", System.TimeSpan.FromSeconds(remainingTimeInSec).ToString());
  }

  /// <summary>
  /// Each gem item is created at the origin, then parented with worldPositionStays false and its
  /// scale reset to one, so the grid layout places it. Each item is also added to storeItems for
  /// SelectGemPackage.
  /// </summary>
  protected void GenerateStoreUI(ProductInfoCollection products)
  {
    // generate gems from productInfo
    Debug.Log("StoreManager - Generate IAP UI");
    foreach (ProductInfo item in products.gems)
    {
      GameObject listItem = Instantiate<GameObject>(_storeListItemPrefab, new Vector3(0, 0), Quaternion.identity);
      StoreItem storeItemJS = listItem.GetComponent<StoreItem>();
      storeItemJS.SetProduct(item);

      storeItemJS.StoreItemClickListeners += DidSelectStoreItem;
      listItem.transform.SetParent(_gridLayout.transform, false);
      listItem.transform.localScale = Vector3.one;

      storeItems.Add(storeItemJS);
    }
  }

  /// <summary>
  /// Gold packs are parented directly under _goldLayout and get only the plain click handler.
  /// </summary>
  private void GenerateGoldUI()
  {
    foreach (ProductInfo item in Game.storeInventoryManager.goldProductInfos)
    {
      GameObject listItem = Instantiate<GameObject>(_storeListItemPrefab, _goldLayout.transform);
      StoreItem storeItemJS = listItem.GetComponent<StoreItem>();
      storeItemJS.StoreItemClickListeners += DidSelectStoreItem;
      storeItemJS.SetProduct(item);
    }
  }

  /// <summary>
  /// A locker product's id must parse as an integer locker type, which selects its icon and hue. An
  /// id that does not parse keeps the prefab's default image and logs a warning.
  /// </summary>
  private void GenerateLockersUI()
  {
    foreach (ProductInfo item in Game.storeInventoryManager.lockerProductInfos)
    {
      GameObject listItem = Instantiate<GameObject>(_storeListItemPrefab, _bagsLayout.transform);
      StoreItem storeItemJS = listItem.GetComponent<StoreItem>();
      storeItemJS.StoreItemClickListeners += DidSelectStoreItem;
      storeItemJS.SetProduct(item);

      int lockerType;
      bool parsed = Int32.TryParse(item.id, out lockerType);

      if (parsed)
      {
        Sprite lockerSprite = Game.chestManager.GetIconForType(lockerType);
        float hue = Game.chestManager.GetHueForLockerType(lockerType);

        storeItemJS.SetBagImage(lockerSprite, hue);
      }
      else
      {
        Debug.LogWarning("Product ID Not successfully parsed! " + item.id);
      }
    }

    // Each locker starts its "Locker" clip 0.2 seconds earlier in the clip than the one before.
    // Start times run 0.6, 0.4, 0.2, then 0.0 for the first four, so the row animates in a
    // staggered way.
    float increaseTimeValue = 0f;
    foreach (Transform child in _bagsLayout.transform)
    {
      StoreItem storeItemJS = child.GetComponent<StoreItem>();
      if (storeItemJS != null)
      {
        Animation animation = child.GetComponent<Animation>();
        animation["Locker"].time = 0.6f - increaseTimeValue;
        animation.Play("Locker");
        increaseTimeValue += 0.2f;
      }
    }
    return;
  }

  /// <summary>
  /// Only destroys the tracked instances. Clearing the list is left to GenerateFreeAgentsUI.
  /// </summary>
  private void RemoveFreeAgentsUI()
  {
    foreach (GameObject freeAgent in _freeAgents)
      {
        Destroy(freeAgent);
      }
  }

  /// <summary>
  /// Rebuilds the shelf from the current daily deals. Old cards and products are discarded first,
  /// so calling this repeatedly, for example on upgrade or after a purchase, never duplicates
  /// cards.
  /// </summary>
  private void GenerateFreeAgentsUI()
  {
    RM_DailyDeals[] deals = Game.storeInventoryManager.GetDailyDeals();

    RemoveFreeAgentsUI();

    _freeAgents.Clear();
    _freeAgentProductInfos.Clear();

    // Shelf positions are 1-based: the first deal gets 1 and the second gets 2.
    int shelfPosition = 0;

    foreach (RM_DailyDeals deal in deals)
    {
      // The counter goes up before the null-layout check, so a skipped deal still uses up its
      // position.
      shelfPosition++;

      if (_freeAgentsLayout == null)
      {
        Debug.LogError("Free agent grid layout is missing");
        continue;
      }

      // Off JSON, update current freeAgents UI
      GameObject freeAgentInstance = Instantiate<GameObject>(_storeListItemPrefab, _freeAgentsLayout.transform);
      _freeAgents.Add(freeAgentInstance);
      StoreItem storeItemJS = freeAgentInstance.GetComponent<StoreItem>();
      storeItemJS.StoreItemClickListeners += DidSelectStoreItem; //Manage Click event propogation


      PlayerInfo player;
      // Starts with the player pool's copy for the deal's card id. It is replaced below if the
      // user owns that player.
      player = Game.playerDB.GetPlayerByIdx(deal.cardId);

      // Union joins roster and lineup and drops entries that compare equal, so a player in both is
      // searched only once.
      List<PlayerInfo> allPlayers = Game.userInfo.roster.Union(Game.userInfo.lineup).ToList();

      // The inner search keeps the last owned player whose _idx equals cardId. The outer loop
      // repeats that search once for each instance built so far, and every pass gives the same
      // result.
      foreach (GameObject freeAgent in _freeAgents)
      {
        for (int j = 0; j < allPlayers.Count; j++)
        {
          if (allPlayers[j]._idx == deal.cardId)
          {
            player = allPlayers[j];
          }
        }
      }

      // Generate product to pass to store item
      ProductInfo product = GetProductInfoForPlayerInfo(deal, player);
      // The shelf position travels with the product and is later sent in the daily-deals purchase
      // analytics.
      product.shelfPosition = shelfPosition;
      _freeAgentProductInfos.Add(product);

      storeItemJS.SetProduct(product);
      storeItemJS.SetPlayerInfo(player);
    }
    _agentsLight.SetAsLastSibling();
    return;
  }
  /// <summary>
  /// Builds a gold-priced FREEAGENT product from a deal. The id is the player index, the name is
  /// "first last" in both en_CA and en_US, quantity is cardQty and price is coinQty. A deal already
  /// bought once is marked unavailable and shows "xxx" as its price text, while the numeric price
  /// is kept.
  /// </summary>
  private ProductInfo GetProductInfoForPlayerInfo(RM_DailyDeals dailyDeals, PlayerInfo playerInfo)
  {
    ProductInfo product = new ProductInfo();
    product.id = playerInfo._idx.ToString();
    string playerName = string.Format("{0} {1}", playerInfo._firstName, playerInfo._lastName);
    
    Language _name = new Language();
    _name.en_CA = playerName;
    _name.en_US = playerName;
    product.name = _name;

    product.id = playerInfo._idx.ToString();
    product.purchaseType = ProductInfo.PurchaseType.FREEAGENT;
    product.quantity = dailyDeals.cardQty;
    int coinQty = dailyDeals.coinQty;

    string coinString = string.Format("{0}", coinQty.ToString());
    if (dailyDeals.purchasedQty > 0)
      {
        // Inside this branch purchasedQty is positive, so this always stores false. An unbought
        // deal keeps whatever new ProductInfo() gives the field.
        product.isAvailableToPurchase = (dailyDeals.purchasedQty == 0);
        coinString = "xxx";
      }
    
    Language _priceText = new Language();
    _priceText.en_US = coinString;
    _priceText.en_CA = coinString;
    product.priceText = _priceText;
    product.price = coinQty;

    product.currencyRequired = ProductInfo.CurrencyRequired.GOLD;

    return product;
  }

  /// <summary>
  /// Buys every free-agent product whose id matches the player's index, without the confirmation
  /// popups. Availability and payment are still checked in PurchaseFreeAgentProduct.
  /// </summary>
  public void _DidSelectFreeAgent(PlayerInfo playerInfo)
  {
    foreach (ProductInfo product in _freeAgentProductInfos)
    {
      if (product.Id.Equals(playerInfo._idx.ToString()))
      {
        PurchaseFreeAgentProduct(product);
      }
    }
  }


  /// <summary>
  /// Only the LOCKER sub-item is handled. It previews the locker reward for the offer's league and
  /// locker ids with a price of 0 and a callback that does nothing, so nothing is bought. A zero
  /// sub-item quantity and other subtypes do nothing.
  /// </summary>
  public void DidSelectStoreSubItem(ProductInfo product, ProductInfo.PurchaseType subType)
  {
    Debug.Log("StoreManager - DidSelectStoreSubItem - subType: " + subType.ToString());
    switch(subType)
    {
      case ProductInfo.PurchaseType.LOCKER:
        if (product.lockerSubItemQuantity > 0)
          {
            RM_Reward lockerBonus = Game.rewardManager.GetRewardOfSpecifiedLockerId(product.lockerSubItemLeagueId, product.lockerSubItemId, Game.userInfo.GetPlayersOwned());

            Game.mainScreen._openWithGemsPopup.ShowLockerAtStore(lockerBonus,
              0,
              () =>
              {
              });
          }
        break;
    }
  }

  public void DidSelectStoreItem(ProductInfo product)
  {
    // For GEM products this is the full price. For others it is the gem cost of the coin
    // shortfall, and 0 when coins cover the price.
    int gemsRequiredToPurchase = CalcGemsNeededToPurchase(product.currencyRequired, product.Price);
    // A zero result means coins alone cover a gold price. For a GEM product this is true only when
    // the price is 0.
    bool hasEnoughGold = gemsRequiredToPurchase == 0;
    bool hasEnoughGems = gemsRequiredToPurchase <= Game.userInfo.gems;

    //Open Player Popup for player free agent cards
    if(product.purchaseType == ProductInfo.PurchaseType.FREEAGENT)
    {
      int playerId;

      if(Int32.TryParse(product.id, out playerId))
      {
        // The card shows the user's roster copy when it exists and the pool copy otherwise.
        // Confirming in the popup goes to PurchaseAction.
        FePlayerCard cardWrapper = Instantiate(_cardPrefab);
        
        PlayerInfo playerInfo = Game.userInfo.GetRosterPlayerByIdx(playerId);

        // Get player info from poolDB.
        if(playerInfo == null)
        {
          playerInfo = Game.playerDB.GetPlayerByIdx(playerId);
        }

        cardWrapper.Init(playerInfo);

        Game.mainScreen._playerInfoPopup.Show(cardWrapper, true, hasEnoughGold, gemsRequiredToPurchase, product.Price, () =>
        {
          PurchaseAction(product, gemsRequiredToPurchase, hasEnoughGold, hasEnoughGems);
        });
      }
      else
      {
        Debug.Log("ERROR! Product not found! -----------============-----------==========-----------");
      }
    }
    else
    {

      string currencyMsg = string.Empty;

      // The currency label is used only in the first confirmation message below.
      switch(product.eCurrencyRequired)
      {
        case ProductInfo.CurrencyRequired.GEM:
          currencyMsg = LocalizationUtil.GetString("STORE_DIAMONDS_LABEL");
          break;
        case ProductInfo.CurrencyRequired.GOLD:
          currencyMsg = LocalizationUtil.GetString("STORE_GOLD_LABEL");
          break;
        case ProductInfo.CurrencyRequired.DOLLAR:
          currencyMsg = LocalizationUtil.GetString("STORE_DOLLARS_LABEL");
          break;
        default:
          break;
      }

      // Lockers always open a reward preview at the user's highest unlocked map, whether or not
      // the user can afford them. Confirming the preview goes to PurchaseAction, which handles any
      // shortfall.
      if (product.purchaseType == ProductInfo.PurchaseType.LOCKER)
      {
        int lockerType;
        bool parsed = Int32.TryParse(product.Id, out lockerType);

        if (parsed == true)
          {
            // this is the code for locker
            RM_Reward rewardOnHand = Game.rewardManager.GetRewardOfSpecifiedLockerId(Game.userInfo.hiUnlockedMapIdx, lockerType, Game.userInfo.GetPlayersOwned());

            if (product.eCurrencyRequired != ProductInfo.CurrencyRequired.GEM)
              {
                Debug.LogError("Currency design only support GEM as currency for locker ");
              }

            int priceOfGems = product.Price;

            Game.mainScreen._openWithGemsPopup.ShowLockerAtStore(rewardOnHand,
              priceOfGems, 
              () => 
              {
                PurchaseAction(product, gemsRequiredToPurchase, hasEnoughGold, hasEnoughGems);
              });
          }
        else
          {
            Debug.LogError("StoreManager - DidSelectStoreItem - product id string is not an integer " + product.Id);
          }
      }
      // if player has enough to purchase
      else if (((product.Price <= Game.userInfo.coins && product.eCurrencyRequired == ProductInfo.CurrencyRequired.GOLD) || (product.Price <= Game.userInfo.gems && product.eCurrencyRequired == ProductInfo.CurrencyRequired.GEM)))
      {
        string yes = LocalizationUtil.GetString("STORE_CONFIRM_LABEL");
        string no = LocalizationUtil.GetString("STORE_CANCEL_LABEL");
        // The message uses the en_CA name, the purchase type and the en_CA price text.
        string purchaseConfirmation_en = "Are you sure you want to purchase " + product.name.en_CA + " " + product.ePurchaseType + " for " + product.PriceText.en_CA + " " + currencyMsg + "?";

        // send popup
        Game.mainScreen.PopupWindow.Show("Purchase Item", purchaseConfirmation_en, true, true, false,
        confirmCallback: () =>
        {
          PurchaseItem(product);
        },
        cancelCallback: null,
        displayObject: null,
        confirmLabel: yes,
        cancelLabel: no);
      }
      else
      {
        // can not afford
        if (product.purchaseType == 0 || product.purchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER)
        {
          // Special offers only show once during the time period
          if (product.purchaseType != ProductInfo.PurchaseType.SPECIAL_OFFER || !Game.storeInventoryManager.hasPurchasedThisSpecialOffer(product.sku))
          {
            string yes = LocalizationUtil.GetString("STORE_CONFIRM_LABEL");
            string no = LocalizationUtil.GetString("STORE_CANCEL_LABEL");
            string purchaseConfirmation_en = string.Format("Are you sure you want to purchase {0} for {1}?", product.LocalizedName, product.LocalizedPriceText);

            // send popup
            Game.mainScreen.PopupWindow.Show("Purchase Item", purchaseConfirmation_en, true, true, false,
            confirmCallback: () =>
            {
              PurchaseItem(product);
            },
            cancelCallback: null,
            displayObject: null,
            confirmLabel: yes,
            cancelLabel: no);
          }
        }
        else
        {
          PurchaseAction(product, gemsRequiredToPurchase, hasEnoughGold, hasEnoughGems);
        }
      }
    }
  }

  /// <summary>
  /// Picks the next step from the shortfall. Example: a 100-gold item with 40 coins needs
  /// ceil(60/15) = 4 gems. With 4 or more gems the user is asked to confirm the conversion. With
  /// fewer, the user is prompted to buy gems and the first pack of at least 4 is highlighted.
  /// </summary>
  public void PurchaseAction(ProductInfo product, int gemsRequired, bool hasGold, bool hasGems)
  {
    // has enough to purchase (either gold or gems only use case, or has the exact amount gold and/or gem to purchase)
    if (gemsRequired == 0 && hasGold)
    {
      PurchaseItem(product);
    }
    else if(gemsRequired > 0 && hasGems)
    {
      // double check that this should be purchased with gold
      if (product.eCurrencyRequired == ProductInfo.CurrencyRequired.GOLD)
      {
        string title = LocalizationUtil.GetString("CONVERT_GEMS_TITLE");
        string body  = LocalizationUtil.GetStringWithParams("CONVERT_GEMS_BODY", new object[] { gemsRequired });

        // send popup
        Game.mainScreen.PopupWindow.Show(title, body, true, true, false,
        confirmCallback: () =>
        {
          PurchaseItem(product);
        },
        cancelCallback: null,
        displayObject: null,
        confirmLabel: "Confirm",
        cancelLabel: "Cancel");
      }
      else
      {
        // A gem-priced product the user can afford is bought directly.
        PurchaseItem(product);
      }
    }
    else if (product.eCurrencyRequired == ProductInfo.CurrencyRequired.GOLD)
    {
      // if this product uses gold as the currency
      // but cannot afford them with current gold / current gems combined.
      // open window asking purchase suggestions.

      string title = LocalizationUtil.GetString("BUY_MIXED_GEMS_TITLE");
      string body  = LocalizationUtil.GetStringWithParams("BUY_MIXED_GEMS_BODY", new object[] { gemsRequired });

      Game.mainScreen.PopupWindow.Show(title, body, true, true, false,
        confirmCallback: () =>
        {
          SelectGemPackage(gemsRequired);
        },
        cancelCallback: null,
        displayObject: null,
        confirmLabel: LocalizationUtil.GetString("BUY_GEMS_BUTTON_LABEL"),
        cancelLabel: "Cancel");
    }
    else
    {
      // if this product is able to purchase with gems

      Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("BUY_GEMS_TITLE"), LocalizationUtil.GetString("BUY_GEMS_BODY"), true, true, false,
        confirmCallback: () =>
        {
          SelectGemPackage(gemsRequired);
        },
        cancelCallback: null,
        displayObject: null,
        confirmLabel: LocalizationUtil.GetString("BUY_GEMS_BUTTON_LABEL"),
        cancelLabel: "Cancel");
    }
  }

  /// <summary>
  /// Highlights the first gem pack, in storeItems order, whose quantity is at least the gems
  /// needed. If no pack is large enough, nothing is highlighted.
  /// </summary>
  public void SelectGemPackage(int gemsRequired)
  {
    StoreItem gemPackage = storeItems.Find(delegate(StoreItem item) { return item.Product.quantity >= gemsRequired; });
    if (gemPackage != null)
    {
      gemPackage.HighlightItem();
    }
  }

  /// <summary>
  /// Gold shortfall is converted at 15 gold per gem and rounded up. For example, a 100-gold price
  /// with 30 coins gives 70/15 = 4.67, which rounds up to 5 gems. The decimal cast keeps the
  /// fraction so Ceiling can round it. DOLLAR prices go through the same coin path.
  /// </summary>
  private int CalcGemsNeededToPurchase(ProductInfo.CurrencyRequired type, int currencyRequired)
  {
    int GoldPerGem = 15;
    if(type == ProductInfo.CurrencyRequired.GEM)
    {
      return currencyRequired;
    }

    int gemsNeeded = 0;
    gemsNeeded = Game.userInfo.coins >= currencyRequired ? 0 : (int)(System.Math.Ceiling((decimal)(currencyRequired - Game.userInfo.coins) / GoldPerGem));

    return gemsNeeded;
  }

  /// <summary>
  /// DIAMOND and SPECIAL_OFFER products go to purchaseService.BuyProductID. Free agents, lockers
  /// and gold are paid from the user's coins and gems here. Other types do nothing.
  /// </summary>
  private void PurchaseItem(ProductInfo product)
  {
    switch (product.ePurchaseType)
    {
      case ProductInfo.PurchaseType.DIAMOND:
        if (Game.purchaseService != null)
        {
          Game.purchaseService.BuyProductID(product);
        }
        break;
      case ProductInfo.PurchaseType.FREEAGENT:
        PurchaseFreeAgentProduct(product);
        break;
      case ProductInfo.PurchaseType.LOCKER:
        PurchaseLockerProduct(product);
        break;
      case ProductInfo.PurchaseType.GOLD:
        PurchaseGoldProduct(product);
        break;
      case ProductInfo.PurchaseType.SPECIAL_OFFER:
        if (Game.purchaseService != null)
        {
          Game.purchaseService.BuyProductID(product);
        }
        break;
      default:
        break;
    }
  }

  /// <summary>
  /// Unavailable deals, such as one already bought, return before any payment.
  /// </summary>
  private void PurchaseFreeAgentProduct(ProductInfo product)
  {
    if (product.IsAvailableToPurchase == false)
    {
      return;
    }

    // Gems and coins spent are worked out before PayForProduct, because it zeroes the coins on a
    // shortfall. Example: price 100 with 40 coins records 40 gold and 4 gems.
    int gemsRequired = CalcGemsNeededToPurchase(product.eCurrencyRequired, product.price);
    int priceOfGold = gemsRequired > 0 ? Game.userInfo.coins : product.price;

    if (PayForProduct(product))
    {
      int playerIdx;
      if (Int32.TryParse(product.Id, out playerIdx))
      {
        Game.analyticsManager.AM_StoreDailyDealsPurchased(Game.userInfo.hiUnlockedMapIdx,
          product.shelfPosition,
          0,
          playerIdx,
          product.Quantity,
          priceOfGold,
          gemsRequired);

        PlayerInfo playerInfoPurchased = Game.playerDB.GetPlayerByIdx(playerIdx);
        // Adds Quantity copies of the pool player, saves the roster and records one deal purchase.
        // The shelf is then rebuilt, so the card shows as sold.
        for (int i = 0; i < product.Quantity; i++)
        {
          Game.userInfo.AddPlayerToRoster(playerInfoPurchased);
        }
        Game.userInfo.SaveRoster();
        Game.storeInventoryManager.UpdateDailyDealsWithPurchasedQtyInfo(product, 1);

        // rebuild the UI to reflect the state change
        GenerateFreeAgentsUI();
      }
    }
    else
    {
      Debug.Log("NOT ENOUGH CURRENCY AVAILABLE");
    }
  }

  /// <summary>
  /// After payment, the reward is worked out for the highest unlocked map and the locker type from
  /// the product id. The amount paid is sent to analytics as gold or gems, and the chest screen
  /// opens in locker mode.
  /// </summary>
  private void PurchaseLockerProduct(ProductInfo product)
  {
    if (PayForProduct(product))
    {
      int lockerType;
      if (Int32.TryParse(product.Id, out lockerType))
      {
        RM_Reward rewardOnHand = Game.rewardManager.GetRewardOfSpecifiedLockerId(Game.userInfo.hiUnlockedMapIdx, lockerType, Game.userInfo.GetPlayersOwned());

        int goldCurrencyAvailable = 0;
        int gemCurrencyAvailable = 0;

        if(product.eCurrencyRequired == ProductInfo.CurrencyRequired.GOLD)
          goldCurrencyAvailable = product.Price;
        else if(product.eCurrencyRequired == ProductInfo.CurrencyRequired.GEM)
          gemCurrencyAvailable = product.Price;


        Game.analyticsManager.AM_StoreLockersPurchased(Game.userInfo.hiUnlockedMapIdx,
          0,
          0,
          lockerType,
          goldCurrencyAvailable,
          gemCurrencyAvailable,
          rewardOnHand);

        Game.mainScreen._chestOpenScreen.Show(rewardOnHand, false, true, null, UIChestOpenScreen.GachaVisualMode.LockerMode, false);
      }
    }
    else
    {
      Debug.Log("NOT ENOUGH CURRENCY AVAILABLE");
    }
  }

  /// <summary>
  /// After payment, the pack's Quantity is added to coins and saved before the chest screen shows
  /// the product.
  /// </summary>
  private void PurchaseGoldProduct(ProductInfo product)
  {
    if (PayForProduct(product))
    {
      // Analytics.
      Game.analyticsManager.AM_StoreCoinPkgsPurchased(Game.userInfo.hiUnlockedMapIdx,
                                                      0, // gold just wants the map id
                                                      0, 
                                                      product.Id, 
                                                      product.quantity, 
                                                      product.Price);

      Game.userInfo.coins += product.Quantity;
      Game.userInfo.SaveUserInfo();

      Game.mainScreen._chestOpenScreen.Show(product);
    }
    else
    {
      Debug.Log("NOT ENOUGH CURRENCY AVAILABLE");
    }
  }

  /// <summary>
  /// Takes payment and returns whether it succeeded. For gold, enough coins are simply subtracted.
  /// Otherwise the gem shortfall is charged and coins are set to 0. Example: price 100, 40 coins
  /// and 10 gems leaves 0 coins and 6 gems. Gem prices need enough gems. DOLLAR products always
  /// return false.
  /// </summary>
  private bool PayForProduct(ProductInfo product)
  {
    bool hasSufficientFunds = false;

    if (product.eCurrencyRequired == ProductInfo.CurrencyRequired.GOLD)
    {
      bool hasEnoughGold = Game.userInfo.coins >= product.Price;

      if (!hasEnoughGold)
      {
        int gemsNeeded = CalcGemsNeededToPurchase(product.currencyRequired, product.Price);

        if (Game.userInfo.gems >= gemsNeeded)
        {
          Game.userInfo.coins = 0;
          Game.userInfo.gems -= gemsNeeded;
          hasSufficientFunds = true;
          Game.mainScreen.TopStrip.ChangeCash(CashType.Coins,-product.price,2f);
          Game.mainScreen.TopStrip.ChangeCash(CashType.Gems,-gemsNeeded,2f);
        }
      }
      else
      {
        Game.userInfo.coins -= product.Price;
        hasSufficientFunds = true;
        Game.mainScreen.TopStrip.ChangeCash(CashType.Coins,-product.Price,2f);
      }
    }

    if (product.eCurrencyRequired == ProductInfo.CurrencyRequired.GEM)
    {
      hasSufficientFunds = Game.userInfo.gems >= product.Price;

      if (hasSufficientFunds)
      {
        Game.userInfo.gems -= product.Price;
        Game.mainScreen.TopStrip.ChangeCash(CashType.Gems,-product.Price,2f);
        // Only gem payments are reported as diamonds spent, tagged "STORE:" plus the English name.
        GameService.SubmitDiamondsSpentEvent(product.Price, "STORE:" + product.name.en_US, null);
      }
    }

    // User info is saved after every call, including failed payments.
    Game.userInfo.SaveUserInfo();
    return hasSufficientFunds;
  }
  

  /// <summary>
  /// Mode 0 stops the banner and all offer and free-agent animations. Mode 2 plays the appear
  /// clips, then queues the looping clips. Mode 1 starts the looping clips directly. Any other
  /// value does nothing.
  /// </summary>
  public void PlayAnim(int type)
  {
    switch(type)
    {
      case(0):
        _Banner.Stop();

        foreach (Transform child in _specialOfferLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation.Stop();
          }
        }

        foreach (Transform child in _freeAgentsLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation.Stop();
          }
        }
        break;
      case(2):
        _Banner.Play("BannerAppear");
        _Banner.PlayQueued("Banner");

        foreach (Transform child in _specialOfferLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation.Play("OfferAppear");
            animation.PlayQueued("Offer");
          }
        }

        // Each free agent starts its appear clip 0.2 seconds further into the clip than the one
        // before: 0, 0.2, 0.4 and so on.
        float increaseTimeValue = 0f;
        foreach (Transform child in _freeAgentsLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation["FreeAgentAppear"].time = increaseTimeValue;
            animation.Play("FreeAgentAppear");
            animation.PlayQueued("FreeAgent");
            increaseTimeValue += 0.2f;
          }
        }
        break;
      case(1):
        _Banner.Play("Banner");
        
        foreach (Transform child in _specialOfferLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation.Play("Offer");
          }
        }

        foreach (Transform child in _freeAgentsLayout.transform)
        {
          StoreItem item = child.GetComponent<StoreItem>();
          if (item != null)
          {
            Animation animation = child.GetComponent<Animation>();
            animation.Play("FreeAgent");
          }
        }
        break;
    }
  }

  /// <summary>
  /// Both lists are filled later than Start or enable: gem items after the product collection
  /// arrives, and free-agent products after the wait of up to five seconds. This stays false until
  /// both exist.
  /// </summary>
  public bool AreItemsReady()
  {
    return storeItems.Count > 0 && _freeAgentProductInfos.Count > 0;
  }
}
