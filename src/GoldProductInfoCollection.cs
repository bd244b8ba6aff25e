/// This is a minium version of a collection of IAPproduct infomation, debug and editor only
/// The actual product information will be downloaded from network.
/// We do this because we want the menu prefabs to be easily editable (IAP product IDs can be hard to remember)

[System.Serializable]
public class LockersProductInfoCollection
{
	/// <summary>
	/// Each collection class wraps a single array, so a product list can sit under a named field of
	/// a serializable object.
	/// </summary>
	public ProductInfo []lockers;
}

[System.Serializable]
public class GoldProductInfoCollection
{
	public ProductInfo []gold;
}


[System.Serializable]
public class ProductInfoCollection
{
	public ProductInfo []gems;
}


[System.Serializable]
public class SpecialOfferCollection
{
	public ProductInfo []specialOffers;
}


/// <summary>
/// Only two locale fields exist, so any other locale has no slot here.
/// </summary>
[System.Serializable]
public class Language {
	public string en_US;
	public string en_CA;
}

[System.Serializable]
public class ProductInfo
{
	/// <summary>
	/// Explicit values keep the stored integers stable if the members are reordered.
	/// </summary>
	public enum CurrencyRequired { 
		DOLLAR = 0, 
		GEM = 1,
		GOLD = 2
	}
	
	public enum PurchaseType { 
		DIAMOND = 0, 
		FREEAGENT = 1,
		LOCKER = 2,
		GOLD = 3,
		SPECIAL_OFFER = 4
	}
	
	public string id;
	public int quantity;
	public int price;
	public Language priceText;
	public Language name;
	public Language desc;
	public Language highlight;
	public string startTime;
	public string endTime;
	public string valueText;
    public string sku;
	
	public int leagueId;
	
	public int goldSubItemQuantity;
    public string goldSubItemImageId;
	
	public int gemsSubItemQuantity;
	public string gemsSubItemImageId;
	
	public int lockerSubItemQuantity;
	public int lockerSubItemId;
	public string lockerSubItemImageId;
	public int lockerSubItemLeagueId;
	
	//for event driven special offer
	public int eventDriven;
	public int minRsGamePlayed;
	public int minRsGameWon;
	public int minRsGameLose;
	public int minPoGamePlayed;
	public int minPoGameWon;
	public int minPoGameLose;
	public int eventDuration;

    //locals
	public bool isAvailableToPurchase = true;
	
	//localized
	public string LocalizedName;
	public string localizedDescription;
	/// <summary>
	/// Uses decimal, unlike the int price field, so fractional store prices are kept.
	/// </summary>
	public decimal LocalizedPrice;
	public string LocalizedPriceText;
	public string LocalizedCurrencyCode;
	public PurchaseType purchaseType;
	public CurrencyRequired currencyRequired;

	public int itemImageIndex;
	
	public long remainingTimeInSec;

    public int shelfPosition;

    /// <summary>
    /// MemberwiseClone is shallow: the Language objects are shared, so editing clone.name.en_US
    /// also changes the original's name.
    /// </summary>
    public ProductInfo Clone()
    {
        return (ProductInfo)this.MemberwiseClone();
    }

   
    /// <summary>
    /// These read-only properties only mirror the public fields, which stay directly writable.
    /// </summary>
    public string Id
    {
        get
        {
            return id;
        }
    }

    public int Quantity
    {
        get
        {
            return quantity;
        }
    }

 
        public int Price
    {
        get
        {
            return price;
        }
    }

    public Language PriceText
    {
        get
        {
            return priceText;
        }
    }

    public Language Name
    {
        get
        {
            return name;
        }
    }

    public Language Description
    {
        get
        {
            return desc;
        }
    }

    public Language Highlight
    {
        get
        {
            return highlight;
        }
    }

    public PurchaseType ePurchaseType
    {
        get
        {
            return purchaseType;
        }
    }

    public CurrencyRequired eCurrencyRequired {
        get
        {
            return currencyRequired;
        }
    }

    public bool IsAvailableToPurchase
    {
        get
        {
            return isAvailableToPurchase;
        }
    }

   

}
