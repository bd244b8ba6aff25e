/*
 * Connects the game to Unity IAP. On Start it loads gem packs and special offers from two JSON
 * files in the config folder, registers their ids as consumables and initializes the store, whose
 * callback then copies localized names and prices onto those entries. BuyProductID sends a
 * checkout event, remembers the chosen entry in _newPurchase and starts the purchase.
 * ProcessPurchase validates the receipt, grants gems for a matching gem pack and, if the
 * remembered entry is a special offer with the same id, grants its gems, coins or locker.
 * OnPurchaseFailed clears the remembered entry and shows a popup.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using System.Text.RegularExpressions;
using System.Linq;
using UnityEngine.Purchasing.Security; 

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class PurchaseService : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Filled from storeData.json; its gems entries are registered with the store and later receive
    /// localized names and prices in OnInitialized.
    /// </summary>
    public ProductInfoCollection productInfoCollection;
    /// <summary>
    /// Filled from specialOfferStoreData.json; registered and localized like the gems, and matched
    /// against _newPurchase when an offer is bought.
    /// </summary>
    public SpecialOfferCollection specialOfferCollection;

    // The Unity Purchasing system.
    private IStoreController m_StoreController;

    // The store-specific Purchasing subsystems.
    private IExtensionProvider m_StoreExtensionProvider;

    /// <summary>
    /// Every product the store reported, assigned in OnInitialized; null until then.
    /// </summary>
    public Product[] Products;

    /// <summary>
    /// Entry chosen by the last BuyProductID call; ProcessPurchase compares the bought id against
    /// it to grant a special offer, and OnPurchaseFailed clears it.
    /// </summary>
    private ProductInfo _newPurchase;

    public delegate void SpecialOfferPurchasedHandler();
    public static event SpecialOfferPurchasedHandler OnSpecialOfferPurchased;
    /// <summary>
    /// The null check keeps the raise from throwing when nothing has subscribed to the static
    /// event.
    /// </summary>
    public static void SpecialOfferPurchased()
    {
        if (OnSpecialOfferPurchased != null)
            OnSpecialOfferPurchased();
    }

    /// <summary>
    /// Start this instance.
    /// </summary>
    void Start()
    {
        // The store controller is set only by OnInitialized, so on a fresh component
        // initialization starts here.
        Debug.Log("PurchaseService - Start");

        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            StartCoroutine(InitializePurchasing());
        }
        else
            Debug.LogWarning("PurchaseService - m_StoreController is Up and not running InitializePurchasing");
    }

    /// <summary>
    /// Raises the destroy event.
    /// </summary>
    void OnDestroy()
    {
        Debug.Log("PurchaseService - OnDestroy");
    }

    /// <summary>
    /// Read by InitializePurchasing, which waits on it before registering products.
    /// </summary>
    protected bool _isLoaded;     // Set this to true when download is done
    /// <summary>
    /// Both loaders run synchronously one after the other, so the flag is already true when this
    /// returns.
    /// </summary>
    protected void LoadProducts()
    {
        Load_StoreDataFromFile();
        
        Load_SpecialOfferStoreDataFromFile();

        _isLoaded = true;
    }

    // Load a text file from disk
    private void Load_StoreDataFromFile()
    {
        string filename = @"storeData.json";
        
        // The file is looked up in the folder the config controller reports; a path containing
        // "://" is fetched as a URL, any other is read as a local file.
        string path = Game.configController.GetConfigFolderPath();
        Debug.Log("Purchase - read " + filename + " from " + path);

        var filepath = System.IO.Path.Combine(path, filename);
        string jsonString;
        if(filepath.Contains("://") || filepath.Contains(":///"))
        {
            // isDone is polled in a loop, so this call does not return until the download ends.
            var www = new WWW(filepath);
            while (!www.isDone) {}

            jsonString = www.text;
        }
        else
        {
            // File.ReadAllText throws if the file is missing, and the exception passes up through
            // LoadProducts into the initializing coroutine.
            jsonString = System.IO.File.ReadAllText(filepath);
        }
        
        // JsonUtility fills the gems array from a field of the same name; a missing or empty array
        // only logs an error and loading carries on.
        this.productInfoCollection = JsonUtility.FromJson<ProductInfoCollection> (jsonString);

        if (productInfoCollection == null || productInfoCollection.gems == null ||  productInfoCollection.gems.Length == 0)
        {
            Debug.LogError("Purcahse Service Failed to load " + filename);
        }
        else
        {
            Debug.Log("Purcahse - read " + filename + " contains " + productInfoCollection.gems.Length + " entries");
        }
    }

    // Load a text file from disk
    private void Load_SpecialOfferStoreDataFromFile()
    {
        string filename = @"specialOfferStoreData.json";
        
        string path = Game.configController.GetConfigFolderPath();
        Debug.Log("Purchase - read " + filename + " from " + path);

        var filepath = System.IO.Path.Combine(path, filename);
        string jsonString;
        if(filepath.Contains("://") || filepath.Contains(":///"))
        {
            var www = new WWW(filepath);
            while (!www.isDone) {}

            jsonString = www.text;
        }
        else
        {
            jsonString = System.IO.File.ReadAllText(filepath);
        }
        
        this.specialOfferCollection = JsonUtility.FromJson<SpecialOfferCollection> (jsonString);

        // A missing or empty offer list logs only a warning, where the gem file logs an error.
        if (specialOfferCollection == null || specialOfferCollection.specialOffers == null ||  specialOfferCollection.specialOffers.Length == 0)
        {
            Debug.LogWarning("Purcahse Service Failed to load " + filename);
        }
        else
        {
            Debug.Log("Purcahse - read " + filename + " contains " + specialOfferCollection.specialOffers.Length + " entries");
        }
    }

    /// <summary>
    /// Loads both lists, registers every entry id as a consumable and hands this listener to
    /// UnityPurchasing, which later answers through OnInitialized or OnInitializeFailed.
    /// </summary>
    public IEnumerator InitializePurchasing() 
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            yield break;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        LoadProducts();

        // LoadProducts has already finished, so this wait passes at once; it keeps the order of
        // loading before registering.
        yield return new WaitUntil(() => { return _isLoaded; });

        // Add a product to sell / restore by way of its identifier, associating the general identifier
        if (productInfoCollection != null && productInfoCollection.gems != null)
        {
            foreach (ProductInfo gemPackage in productInfoCollection.gems)      
            {
                // Entries without an id are skipped; every other id from both lists is registered
                // as consumable, so it can be bought repeatedly.
                if (!string.IsNullOrEmpty(gemPackage.Id))
                {
                    builder.AddProduct(gemPackage.Id, ProductType.Consumable);
                }
            }
        }

        if (specialOfferCollection != null && specialOfferCollection.specialOffers != null)
        {
            foreach (ProductInfo gemPackage in specialOfferCollection.specialOffers)      
            {
                if (!string.IsNullOrEmpty(gemPackage.Id))
                {
                    builder.AddProduct(gemPackage.Id, ProductType.Consumable);
                }
            }
        }

        // This call returns immediately; the result arrives later through the listener callbacks
        // below.
        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Both references are set only by OnInitialized, so this stays false until the store answers
    /// successfully, and BuyProductID refuses to buy before then.
    /// </summary>
    public bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// The store must know the id and list it as available; otherwise nothing is bought and
    /// _newPurchase keeps its previous value.
    /// </summary>
    public void BuyProductID(ProductInfo productInfo)
    {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        string productId = productInfo.Id;

        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                // The checkout event depends on purchase type; a type that is neither DIAMOND nor
                // SPECIAL_OFFER sends no event but still goes on to purchase.
                if (productInfo.purchaseType == ProductInfo.PurchaseType.DIAMOND)
                {
                    Game.analyticsManager.AM_StoreGemsPkgsBeganCheckout(
                        Game.userInfo.hiUnlockedMapIdx,
                        0,
                        0, productInfo.Id, productInfo.Quantity, 0, productInfo.LocalizedCurrencyCode, productInfo.LocalizedPrice);
                }
                else if (productInfo.purchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER)
                {
                    Game.analyticsManager.AM_StoreSpecialOfferPkgsBeganCheckout(
                        Game.userInfo.hiUnlockedMapIdx,
                        0,
                        0, productInfo.Id, productInfo.Quantity, 0, productInfo.LocalizedCurrencyCode, productInfo.LocalizedPrice);
                }

                // Set before InitiatePurchase so ProcessPurchase knows which offer to grant; a
                // second BuyProductID before the first answer replaces it.
                _newPurchase = productInfo;

                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.LogError("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.LogError("PurchaseService not initialized.");
        }
    }

    public void RestorePurchases()
    {
    }

    //  
    // --- IStoreListener
    //
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("PurchaseService Initialized!");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;

        // Each store product is compared by exact id against every gem and offer entry, and
        // matches receive the title, price text, numeric price and ISO currency code.
        Products = m_StoreController.products.all;

        foreach (var p in m_StoreController.products.all)
        {            
            // heavy-gem packages
            foreach (var gemPackage in productInfoCollection.gems)      
            {
                if (p.definition.id.Equals(gemPackage.Id))
                {
                    // On Android the title passes through GetCleanAndroidIapTitle; other platforms
                    // use it as given.
                    gemPackage.LocalizedName = (Application.platform == RuntimePlatform.Android) ? 
                        GetCleanAndroidIapTitle (p.metadata.localizedTitle) : p.metadata.localizedTitle;
                    gemPackage.LocalizedPriceText = p.metadata.localizedPriceString;
                    gemPackage.LocalizedPrice = p.metadata.localizedPrice;
                    gemPackage.LocalizedCurrencyCode = p.metadata.isoCurrencyCode;
                 }
            }

            // special offer packages
            foreach (var offer in specialOfferCollection.specialOffers)
            {
                if (p.definition.id.Equals(offer.Id))
                {
                    offer.LocalizedName = (Application.platform == RuntimePlatform.Android) ? 
                        GetCleanAndroidIapTitle (p.metadata.localizedTitle) : p.metadata.localizedTitle;
                    // Only offers also take the localized description.
                    offer.localizedDescription = p.metadata.localizedDescription;
                    offer.LocalizedPriceText = p.metadata.localizedPriceString;
                    offer.LocalizedPrice = p.metadata.localizedPrice;
                    offer.LocalizedCurrencyCode = p.metadata.isoCurrencyCode;

                    Debug.Log("Purchase Service - special - offer:" + offer.LocalizedName + " desc: " + offer.localizedDescription +
                        " price: " + offer.LocalizedPriceText);
                }
            }
            
        }
    }

    /// <summary>
    /// Removes every parenthesized part, then collapses runs of two or more whitespace characters
    /// to one space; "Big Pack (Soccer) x2" becomes "Big Pack  x2" and then "Big Pack x2".
    /// </summary>
    private static string GetCleanAndroidIapTitle(string localizedTitle)
    {
        var newTitle = localizedTitle;
        // The lazy .*? stops at the first closing parenthesis, so "(a) b (c)" loses each group
        // separately and keeps " b ".
        newTitle = Regex.Replace(newTitle, @"\(.*?\)", string.Empty);
        // A single leading or trailing space stays, so "Pack (X)" gives "Pack ".
        newTitle = Regex.Replace(newTitle, @"\s{2,}", " ");
        return newTitle;
    }
    
    /// <summary>
    /// After this, IsInitialized stays false, so later BuyProductID calls only log an error.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        var failMessage = string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason);
        Debug.LogError(failMessage);

        // Cleared so a later ProcessPurchase does not grant the failed special offer.
        _newPurchase = null;

        string title = "Sorry!";
        string message = "Your purchase is canceled. Please retry.";        
        // The same fixed text is shown for every failure reason, including a user cancel.
        Game.mainScreen.PopupWindow.Show(title, message, true, false, false, null, 
            null, null, "OK", "Cancel",
            "#92FF33FF", "#FF0000FF", "#FFFFFFFF", "#FFFFFFFF", true ,
            true,
            "",
            "",
            null,
            null,
            null,
            null);        
    }


    /// <summary>
    /// Called by Unity IAP for each bought product: validates the receipt, grants the gem pack
    /// whose id matches, then grants the special offer held in _newPurchase if its id matches too.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        // Stays true only if validation throws no IAPSecurityException and a receipt entry carries
        // this purchase's transaction id.
        bool validPurchase = true;

        // Built from the Google Play and Apple tangle data and the app identifier, so receipts
        // issued for another app fail validation.
        var validator = new CrossPlatformValidator(
                                GooglePlayTangle.Data(), 
                                AppleTangle.Data(),
                                Application.identifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            var result = validator.Validate(e.purchasedProduct.receipt);

            bool validPurchaseFromReceipt = false;

            // The receipt counts only if one of its entries has the same transaction id as the
            // product being processed; any other entries are ignored.
            foreach (IPurchaseReceipt productReceipt in result) 
            {
                Debug.Log(productReceipt.productID);
                Debug.Log(productReceipt.purchaseDate);
                Debug.Log(productReceipt.transactionID);

                // http://answers.unity3d.com/questions/958804/unity5-inapppurchaseing-how-to-check-for-duplicate.html
                if (string.Equals(productReceipt.transactionID, e.purchasedProduct.transactionID)) {
                    validPurchaseFromReceipt = true;

                    // treat purchase as valid
                    break; 
                }
            }

            validPurchase = validPurchaseFromReceipt;

            // Sends the Apple app receipt to the game server; the callback only logs a rejection
            // and does not change validPurchase.
            VerifyAppleReceipt();
        }
        catch (IAPSecurityException)
        {
            // A receipt that fails validation lands here and nothing is granted.
            Debug.LogError("Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        if (validPurchase) 
        {
            // heavy-gem package
            foreach (ProductInfo gemPackage in productInfoCollection.gems)
            {
                // Matched by exact ordinal id; the first matching pack awards its Quantity in
                // gems, saves, opens the chest screen and ends the loop, so a Quantity of 500
                // raises gems by exactly 500.
                if (string.Equals(e.purchasedProduct.definition.id, gemPackage.Id, StringComparison.Ordinal)) {

                    Game.analyticsManager.AM_StoreGemPkgsPurchased(
                        Game.userInfo.hiUnlockedMapIdx,
                        0,
                        0,
                        gemPackage.Id, gemPackage.Quantity, 0, gemPackage.LocalizedCurrencyCode, gemPackage.LocalizedPrice);
                    
                    // hookup to third party party analytics
                    GameService.SubmitIAPEvent(gemPackage.LocalizedPrice, gemPackage.LocalizedCurrencyCode, "IAP:" + gemPackage.Id, null);
                    GameService.SubmitDiamondsEarnedEvent(gemPackage.Quantity, "IAP:" + gemPackage.Id, null);
                    
                    int newDiamonds = gemPackage.Quantity;

                    Debug.Log("VALID PURCHASE! Award user " + newDiamonds.ToString() + " Diamonds");
                    Game.userInfo.gems += newDiamonds;                
                    Game.userInfo.SaveUserInfo();

                    // show Chest Opening Screen to reward diamonds
                    Game.mainScreen._chestOpenScreen.Show(gemPackage);

                    break;
                }
            }

            // Special Offer Pacakge
            if (_newPurchase != null && _newPurchase.ePurchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER)
            {
                // An offer is granted only when BuyProductID remembered an offer entry and the
                // store's id equals it exactly; a mismatch just logs an error.
                if (string.Equals(e.purchasedProduct.definition.id, _newPurchase.Id, StringComparison.Ordinal))
                {
                    Debug.Log("PurchaseService - Has purchased Special Offer with id " + _newPurchase.Id);
                    // Records the offer's sku on the user, then raises OnSpecialOfferPurchased for
                    // listeners.
                    Game.userInfo.TrackNewlyPurchasedSpecialOffer(_newPurchase.sku);
                    SpecialOfferPurchased();

                    // check Gems not 0
                    if (_newPurchase.gemsSubItemQuantity > 0 || _newPurchase.goldSubItemQuantity > 0)
                    {
                        // show Chest Opening Screen to reward gems
                        Game.mainScreen._chestOpenScreen.AddProductItemForAnimation(_newPurchase);

                        //Gems
                        if (_newPurchase.gemsSubItemQuantity > 0)
                        {
                            Debug.Log("PurchaseService - add gems " + _newPurchase.gemsSubItemQuantity);
                            // Gems and coins are added separately and saved once below; an offer
                            // with 100 gems and 0 coins adds 100 gems and leaves coins unchanged.
                            Game.userInfo.gems += _newPurchase.gemsSubItemQuantity;
                        }
                        // Coins
                        if (_newPurchase.goldSubItemQuantity > 0)
                        {
                            Debug.Log("PurchaseService - add coins  " + _newPurchase.goldSubItemQuantity);
                            Game.userInfo.coins += _newPurchase.goldSubItemQuantity;
                        }

                        Game.userInfo.SaveUserInfo();
                    }

                    // player/lockers    
                    if (_newPurchase.lockerSubItemQuantity > 0)
                    {                        
                        // The reward is picked by league id and locker id given the players the
                        // user owns, and the same object goes to analytics and to the chest
                        // screen.
                        var lockerReward = Game.rewardManager.GetRewardOfSpecifiedLockerId(
                            _newPurchase.lockerSubItemLeagueId, 
                            _newPurchase.lockerSubItemId, 
                            Game.userInfo.GetPlayersOwned());

                        Game.analyticsManager.AM_StoreSpecialOfferPkgsPurchased(
                            Game.userInfo.hiUnlockedMapIdx,
                            0,
                            0, _newPurchase.Id, 1, 0, _newPurchase.LocalizedCurrencyCode, _newPurchase.LocalizedPrice,
                            _newPurchase.gemsSubItemQuantity, _newPurchase.goldSubItemQuantity, _newPurchase.lockerSubItemLeagueId,
                            lockerReward);
                        
                        // Locker mode on the chest screen presents the reward; any gems or coins
                        // were queued for animation above.
                        Game.mainScreen._chestOpenScreen.Show(
                            lockerReward,
                            false,
                            true, // only for locker rewards
                            null,
                            UIChestOpenScreen.GachaVisualMode.LockerMode,
                            false
                            );
                    }
                    else
                    {
                        // Without a locker the analytics event gets a null reward but still
                        // records gems, coins and league id.
                        Game.analyticsManager.AM_StoreSpecialOfferPkgsPurchased(
                            Game.userInfo.hiUnlockedMapIdx,
                            0,
                            0, _newPurchase.Id, 1, 0, _newPurchase.LocalizedCurrencyCode, _newPurchase.LocalizedPrice,
                            _newPurchase.gemsSubItemQuantity, _newPurchase.goldSubItemQuantity, _newPurchase.lockerSubItemLeagueId,
                            null);
                    }
                }
                else
                {
                    Debug.LogError("PurchaseService - product id from first party : " 
                        + e.purchasedProduct.definition.id + " doesn't match with purchase under processing : " + _newPurchase.Id);
                }
            }
        }

        // Complete is returned in every path, including invalid receipts, which tells Unity IAP
        // the transaction is finished and need not be delivered again.
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Reads the Apple app receipt through a new configuration builder and passes it to the network
    /// manager for server-side checking; the outcome is only logged.
    /// </summary>
    protected void VerifyAppleReceipt()
    {
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        
        var apple = builder.Configure<IAppleConfiguration>();      // iOS & Mac   

        Game.networkManager.STORE_VerifyReceipt(apple.appReceipt,
            (bool success) =>
            {
                if (success == false)
                {
                    Debug.Log("Invalid receipt, rejected by App Store");
                }
            }
        );       
    }    

}                         
