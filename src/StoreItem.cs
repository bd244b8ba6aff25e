/*
Store Item Slot UI 
prefab associated : StoreItem
Client Data related : GameState.Shop.Tiles 
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;

/// <summary>
/// Fills one store tile from a ProductInfo by switching on the widgets for its purchase type, and
/// forwards taps on the tile or on its locker sub item to whoever subscribed to the two events.
/// </summary>
public class StoreItem : MonoBehaviour
{

    public delegate void StoreItemClickDelegate(ProductInfo product);
    public delegate void StoreSubItemClickDelegate(ProductInfo product, ProductInfo.PurchaseType subType);

    /// <summary>
    /// Raised by DidSelectStoreItem with the tile's product; a tap with no subscriber only logs an
    /// error.
    /// </summary>
    public event StoreItemClickDelegate StoreItemClickListeners;
    /// <summary>
    /// Raised by DidSelectLockerSubItem, which always passes LOCKER as the sub type.
    /// </summary>
    public event StoreSubItemClickDelegate StoreSubItemClickListeners;

    public GameObject GoldIcon;
    public TextMeshProUGUI GoldPrice;
    public GameObject GemIcon;
    public TextMeshProUGUI GemPrice;
    public GameObject CashIcon;

    public TextMeshProUGUI CashPrice;
    public TextMeshProUGUI CashPriceShadow;

    public GameObject Sold;

    /// <summary>
    /// Price background, purple for price and verde for sold
    /// </summary>
    public Image PriceBackground;

    /// <summary>
    /// Player card used in the FreeAgent item
    /// </summary>
    public FreeAgent PlayerCard;

    /// <summary>
    /// Image noo FreeAgent
    /// </summary>
    public Image TileImage;

    /// <summary>
    /// Gold count, purple label with gold icon that goes next to the image
    /// </summary>
    public GameObject GoldOrGem;

    /// <summary>
    /// Locker image
    /// </summary>
    public Image LockerImage;    
    public GameObject LockerRays;
    public GameObject LockerLight;

    /// <summary>
    /// Locker game object, in case there is no Locker, it has to been deactivated
    /// </summary>
    public GameObject Locker;
    
    public GameObject FreeAgent;

    public Text ItemName;

    public Text CardsCount;
    public TextMeshProUGUI GemsAmount;
    public TextMeshProUGUI GoldAmount;

    public GameObject SpecialOfferRibbon1;
    public Text SpecialOfferRibbonText1;
    public GameObject SpecialOfferRibbon2;
    public Text SpecialOfferRibbonText2;
    public GameObject Gold;
    public GameObject Gem;
    public TextMeshProUGUI SpecialOfferLockerDescText;    
    public Text SpecialOfferCountDownClockText;

    /// <summary>
    /// Static, so every StoreItem shares one sprite array and the sprites are loaded once for all
    /// tiles.
    /// </summary>
    private static Sprite[] storeSprites;

    public static Sprite[] StoreSprites
    {
        get
        {
            // A null or empty array triggers a load, so an empty result from SpriteUtils is tried
            // again on the next access.
            if (storeSprites == null || storeSprites.Length == 0)
            {
                storeSprites = SpriteUtils.GetStoreItems();
            }

            return storeSprites;
        }
        private set
        {
            storeSprites = value;
        }
    }

    public ProductInfo Product;

    /// <summary>
    /// Apart from Locker, Gem and Gold in the special offer branch, the branches only switch
    /// objects on, so calling this again with another product leaves the earlier product's widgets
    /// active.
    /// </summary>
    public void SetProduct(ProductInfo product)
    {
        Product = product;

        ItemName.text = product.name.en_US;

        if (product.purchaseType == ProductInfo.PurchaseType.GOLD)
        {
            // Single throws unless exactly one sprite is named "gold_" plus the id, so each gold
            // product needs exactly one matching sprite.
            TileImage.sprite = StoreSprites.Single(s => s.name.Equals("gold_" + product.id));
            GoldOrGem.SetActive(true);
            GoldAmount.text = ConvertNumFormat(product.Quantity.ToString());
            GoldAmount.gameObject.SetActive(true);
            // Gold packs are priced in gems, so the price goes to the gem label and the gem icon
            // is shown.
            GemPrice.text = ConvertNumFormat(product.PriceText.en_US);
            GemIcon.SetActive(true);
        }

        if (product.purchaseType == ProductInfo.PurchaseType.DIAMOND) {
            // Unlike the gold name, the whole gems sprite name is lower-cased before the exact
            // match, so id "A1" looks for "gems_a1".
            string productId = ("gems_" + product.id).ToLower();
            TileImage.sprite = StoreSprites.Single(s => s.name.Equals(productId));
            GoldOrGem.SetActive(true);
            GemsAmount.text = ConvertNumFormat(product.Quantity.ToString());
            GemsAmount.gameObject.SetActive(true);
            ItemName.text = product.LocalizedName;
            // Gem packs show the localized price with the cash icon instead of a gem price.
            CashPrice.text = GetLocalizedCurrencyText(product);
            CashIcon.SetActive(true);
        }

        if (product.purchaseType == ProductInfo.PurchaseType.LOCKER)
        {
            // The chest icon and its hue both come from the chest manager keyed by
            // lockerSubItemId, while the rays and light below are keyed by the product id string.
            Sprite chestSprite = Game.chestManager.GetIconForType(product.lockerSubItemId);
            float hue = Game.chestManager.GetHueForLockerType(product.lockerSubItemId);
            setLockerImage(LockerImage, chestSprite, hue);
            if( product.id == "7" ){
                LockerRays.SetActive(true);
            }
            if( product.id == "6" ){
                LockerLight.SetActive(true);
            }
            Locker.SetActive(true);
            GemPrice.text = ConvertNumFormat(product.PriceText.en_US);
            GemIcon.SetActive(true);
        }

        if (product.purchaseType == ProductInfo.PurchaseType.FREEAGENT)
        {
            // A quantity of 3 shows as "x3".
            CardsCount.text = "x" + product.Quantity.ToString();

            // if player has the item, show the SOLD ribbon
            if (!Product.IsAvailableToPurchase)
            {
                // Green background for an item that can no longer be bought; the purple one below
                // marks an item with a price.
                PriceBackground.color = new Color32(178, 238, 65, 255);
                Sold.SetActive(true);
            }
            else
            {
                GoldPrice.text = ConvertNumFormat(product.PriceText.en_US);
                PriceBackground.color = new Color32(92, 29, 220, 255);
                GoldIcon.SetActive(true);
            }

            FreeAgent.SetActive(true);
        }

        if (product.purchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER)
        {
            ItemName.text = product.LocalizedName;

            // The price label and its shadow receive the same text.
            CashPrice.text = GetLocalizedCurrencyText(product);
            CashPriceShadow.text = GetLocalizedCurrencyText(product);
            if (product.valueText != null)
            {
                // For valueText "$20" the ribbon reads "$20 " followed by the localized
                // VALUE_LABEL string.
                SpecialOfferRibbonText2.text = product.valueText + " " + LocalizationUtil.GetString("VALUE_LABEL", null);
                SpecialOfferRibbon2.SetActive(true);
            }

            string savingDisplayValue = null;

            if (savingDisplayValue != null) {
                SpecialOfferRibbonText1.text = savingDisplayValue;
                SpecialOfferRibbon1.SetActive(true);
            }

            // Each content part (locker, gems, gold) is switched on or off explicitly, so only
            // parts with a quantity above zero appear.
            if (product.lockerSubItemQuantity > 0)
            {
                Sprite chestSprite = Game.chestManager.GetIconForType(product.lockerSubItemId);
                float hue = Game.chestManager.GetHueForLockerType(product.lockerSubItemId);
                setLockerImage(LockerImage, chestSprite, hue);
                // Here the rays and light depend on the numeric locker sub item id, not on the
                // product id as in the LOCKER branch.
                if( product.lockerSubItemId == 7 ){
                    LockerRays.SetActive(true);
                }
                if( product.lockerSubItemId == 6 ){
                    LockerLight.SetActive(true);
                }
                SpecialOfferLockerDescText.text = LocalizationUtil.GetString("LEAGUE_LABEL", null) + " " + product.lockerSubItemLeagueId;
                Locker.SetActive(true);
            }
            else
            {
                Locker.SetActive(false);
            }

            if (product.gemsSubItemQuantity > 0)
            {
                GemsAmount.text = ConvertNumFormat(product.gemsSubItemQuantity.ToString());
                Gem.SetActive(true);
            }
            else
            {
                Gem.SetActive(false);
            }

            if (product.goldSubItemQuantity > 0)
            {
                GoldAmount.text = ConvertNumFormat(product.goldSubItemQuantity.ToString());
                Gold.SetActive(true);
            }
            else
            {
                Gold.SetActive(false);
            }

            if (product.remainingTimeInSec > 0)
            {
                // Seconds are dropped: 90061 gives 1 day (86400 s), hours (90061 % 86400) / 3600 =
                // 1 and minutes (90061 % 3600) / 60 = 1, so the label ends with " 1D 1H 1M".
                long days = product.remainingTimeInSec / (60 * 60 * 24);
                long hours = (product.remainingTimeInSec % (60 * 60 * 24)) / (60 * 60);
                long minutes = (product.remainingTimeInSec % (60 * 60)) / (60);

                // Less than a minute left still shows 1 MIN rather than an empty time.
                if (days == 0 && hours == 0 && minutes == 0)
                {
                    SpecialOfferCountDownClockText.text = LocalizationUtil.GetString("OFFER_ENDS_LABEL", null) + " 1 MIN";
                }
                else
                {
                    // Zero parts are left out, so exactly 86400 seconds shows " 1D " with a
                    // trailing space.
                    SpecialOfferCountDownClockText.text = LocalizationUtil.GetString("OFFER_ENDS_LABEL", null) + string.Format(" {0}{1}{2}",
                       days > 0 ? (String.Format("{0}D ", days)) : String.Empty,
                       hours > 0 ? (String.Format("{0}H ", hours)) : String.Empty,
                       minutes > 0 ? (String.Format("{0}M", minutes)) : String.Empty);
                }
            }
            else
            {
                // A remaining time of zero or below clears the countdown.
                SpecialOfferCountDownClockText.text = String.Empty;
            }

        }
    }

    /// <summary>
    /// For CAD, USD, GBP and EUR the preformatted LocalizedPriceText is used; any other code gets
    /// LocalizedPrice followed directly by the code, so 120 with "JPY" gives "120JPY".
    /// </summary>
    private string GetLocalizedCurrencyText(ProductInfo product)
    {
        string localizedPrice = product.LocalizedPriceText;
        switch (product.LocalizedCurrencyCode)
        {
            case "CAD":
            case "USD":
            case "GBP":
            case "EUR":
                localizedPrice = product.LocalizedPriceText;
                break;
            default:
                localizedPrice = string.Format("{0}{1}", product.LocalizedPrice, product.LocalizedCurrencyCode);
                break;
        }
        return localizedPrice;
    }

    private static string ToReadableString(TimeSpan span)
    {
        string formatted = string.Format("{0}{1}{2}",
            span.Days > 0 ? (String.Format("{0:0}D ", span.Days)) : String.Empty,
            span.Hours > 0 ? (String.Format("{0:0}H ", span.Hours)) : String.Empty,
            span.Minutes > 0 ? (String.Format("{0:0}M ", span.Minutes)) : String.Empty);

        if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);
        return formatted;
    }

    public void DidSelectStoreItem()
    {
        // Sold-out products ignore taps entirely, with no event and no animation.
        if (!Product.IsAvailableToPurchase)
        {
            return;
        }

        if (StoreItemClickListeners != null)
        {
            // Listeners are notified before the tap animation; the type-specific clip is queued to
            // play after TapOn, and gold and gem products get no follow-up clip.
            StoreItemClickListeners(Product);
			Animation anim = gameObject.GetComponent<Animation> ();
			anim.Play ("TapOn");

			if( Product.purchaseType == ProductInfo.PurchaseType.SPECIAL_OFFER ){
				
				anim.PlayQueued("Offer");
			}
			if( Product.purchaseType == ProductInfo.PurchaseType.FREEAGENT ){

				anim.PlayQueued("FreeAgent");
			}
			if( Product.purchaseType == ProductInfo.PurchaseType.LOCKER ){

				anim.PlayQueued("Locker");
			}
        }
        else
        {
            Debug.LogError("Listerners of of Select Store Item event is gone !!!");
        }
    }

    public void DidSelectLockerSubItem()
    {
        // No availability check is made here, unlike the main tile tap.
        if (StoreSubItemClickListeners != null)
        {
            StoreSubItemClickListeners(Product, ProductInfo.PurchaseType.LOCKER);
        }
        else
        {
            Debug.LogError("Listerners of of Select Store Sub Item event is gone !!!");
        }
    }

    public void SetPlayerInfo(PlayerInfo playerInfo)
    {
        PlayerCard.Init(playerInfo);
    }

    public void SetBagImage(Sprite bagSprite, float hue = 1f)
    {
        setLockerImage(LockerImage, bagSprite, hue);
    }

    

    /// <summary>
    /// Inserts one space as a thousands separator; count is the index after which the space goes.
    /// For "12345" count is 1, so a space follows '2' and the result is "12 345", and "1000"
    /// becomes "1 000".
    /// </summary>
    public string ConvertNumFormat(string stringNum) {
        char[] charArray = stringNum.ToCharArray();
        int count = -1;
        // Only strings of 4 to 6 characters get a space; for any other length count stays -1 and
        // "1234567" comes back unchanged.
        if (charArray.Length > 3 && charArray.Length < 7) {
            count = charArray.Length - 4;
        }
        // One extra slot holds the possible space, and the result is cut to i characters so an
        // unused slot is not included.
        char[] reformatted = new char[charArray.Length + 1];
        int i = 0;
        foreach (char c in charArray) {
            reformatted[i] = c;
            if (count != -1 && i == count) {
                i++;
                reformatted[i] = ' ';
            }
            i++;
        }
        string result = new string(reformatted, 0, i);
        return result;
    }

    private void setLockerImage(Image lockerImage, Sprite bagSprite, float hue = 1f)
    {
        // Activates the image so a tile whose LockerImage starts hidden still shows the icon.
        if (!lockerImage.gameObject.activeSelf)
        {
            //Activate the bag icon image
            lockerImage.gameObject.SetActive(true);
        }
        lockerImage.sprite = bagSprite;
        // A new Material copied from the chest material is made on every call, so setting _Hue on
        // it leaves the shared material and other tiles unchanged.
        Material material = new Material(Game.chestManager._chestMaterial);
        lockerImage.material = material;
        lockerImage.material.SetFloat("_Hue", hue);
    }

    public void HighlightItem()
    {
        // The scroll offset is the parent grid's anchored y negated, not this tile's own position,
        // and the content's x is forced to 0.
        float posY = -GetComponentInParent<GridLayoutGroup>().GetComponent<RectTransform>().anchoredPosition.y;
        GetComponentInParent<ScrollRect>().content.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, posY);
        Animation anim = gameObject.GetComponent<Animation>();
        anim.Play("Highlight");
    }

    public void RemoveHighlightItem()
    {
    }
}
