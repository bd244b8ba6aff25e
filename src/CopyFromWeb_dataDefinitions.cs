/*
 * Serializable data classes for a reward system: configuration rows, and the runtime objects built
 * from them. Each config row class has a companion class whose only member is a `list` of those
 * rows. RM_LockerPromise copies one RM_LockerBasicConfig and a set of RM_LockerRarityConfig rows
 * into the bounds a locker must meet. RM_Reward bundles an instance reward, a locker promise and
 * the locker reward actually granted. verifyLocker checks that reward against the promise, logging
 * every bound it breaks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class RM_LeagueConfig
{
    public int                       _kLeagueId;
    public int                       _vWinnerLockerId;
    public int                       _vLoserLockerId;
    public int                       _vStartingXp;
    public int                       _vStartingCoins;
    public int                       _vStartingGems;
}

[Serializable]
public class RM_LeagueConfigList
{
    public List<RM_LeagueConfig> list;
}

[Serializable]
public class RM_RegularGameInstanceRewardConfig
{
    public int                       _kLeagueId;
    public int                       _kGameId;
    public int                       _vCoinQty;
    public int                       _vGemQty;
}

[Serializable]
public class RM_RegularGameInstanceRewardConfigList
{
    public List<RM_RegularGameInstanceRewardConfig> list;
}

[Serializable]
public class RM_PlayOffGameInstanceRewardConfig
{
    public int                       _kLeagueId;
    public int                       _kGameId;
    public int                       _vCoinQty;
    public int                       _vGemQty;
    public int                       _vXpQty;
}

[Serializable]
public class RM_PlayOffGameInstanceRewardConfigList
{
    public List<RM_PlayOffGameInstanceRewardConfig> list;
}

[Serializable]
public class RM_RegularGameLockerCycleConfig
{
    public int                       _lockerTypes;
}

[Serializable]
public class RM_RegularGameLockerCycleConfigList
{
    public List<RM_RegularGameLockerCycleConfig> list;
}

[Serializable]
public class RM_LockerBasicConfig
{
    public int                       _kLeagueId;
    public int                       _kLockerId;
    public int                       _vMinCardQty;
    public int                       _vMaxCardQty;
    public int                       _vMinCardTyQty;
    public int                       _vMaxCardTyQty;
    public int                       _vTi2Unlock;
    public int                       _vGe2Unlock;
    public int                       _vMinCoinQty;
    public int                       _vMaxCoinQty;
    public int                       _vMinGemQty;
    public int                       _vMaxGemQty;

    /// <summary>
    /// MemberwiseClone makes a shallow copy, but every field here is an int, so the clone can be
    /// edited without touching the original.
    /// </summary>
    public RM_LockerBasicConfig Clone() {
        return (RM_LockerBasicConfig) this.MemberwiseClone();
    }
}

[Serializable]
public class RM_LockerBasicConfigList
{
    public List<RM_LockerBasicConfig> list;
}

[Serializable]
public class RM_LockerRarityConfig
{
    public int                       _kLeagueId;
    public int                       _kLockerId;
    public int                       _kRarity;
    public int                       _vMinCardQty;
    public int                       _vWeight;

    /// <summary>
    /// A shallow copy of int-only fields, so the clone is fully independent of the original.
    /// </summary>
    public RM_LockerRarityConfig Clone() {
        return (RM_LockerRarityConfig) this.MemberwiseClone();
    }
}

[Serializable]
public class RM_LockerRarityConfigList
{
    public List<RM_LockerRarityConfig> list;
}

[Serializable]
public class RM_VirutalCurrencyRewardDamperConfig
{
    public int                       _kGameWonToday;
    public int                       _vDampingPct;
}

[Serializable]
public class RM_VirutalCurrencyRewardDamperConfigList
{
    public List<RM_VirutalCurrencyRewardDamperConfig> list;
}

[Serializable]
public class RM_CardDrawProbabilityConfig
{
    public int                       _kCardId;
    public int                       _vRarity;
    public int                       _vProbIfHave;
    public int                       _vProbIfNotHave;
}

[Serializable]
public class RM_CardDrawProbabilityConfigList
{
    public List<RM_CardDrawProbabilityConfig> list;
}

[Serializable]
public class RM_DailyDealsConfig 
{
    public int                       _kLeagueId;
    public int                       _vCardId;
    public int                       _vProbIfHave;
    public int                       _vProbIfNotHave;
    public int                       _vCardQty;
    public int                       _vCoinQty;
    public int                       _vGemQty;
}

[Serializable]
public class RM_DailyDealsConfigList {
    public List<RM_DailyDealsConfig> list;
}

[Serializable]
public class RM_InviteBasicConfig
{
    public int                       _vCoinQty;
    public int                       _vGemQty;
    public int                       _vXpQty;
    public int                       _vInviteLimit;
}

[Serializable]
public class RM_AdWatchRewardConfigList
{
    public List<RM_AdWatchRewardConfig> list;
}

[Serializable]
public class RM_AdWatchRewardConfig
{
    public int                       _kLeagueId;
    public int                       _vCoinQty;
    public int                       _vGemQty;
    public int                       _vMinIntervalInSec;
    public string                    _vPlacementAd;
}

/// <summary>
/// A deal built from config starts with purchasedQty at zero. The config's _kLeagueId, _vProbIfHave
/// and _vProbIfNotHave are not carried over.
/// </summary>
[Serializable]
public class RM_DailyDeals {
    public int     cardId;
    public int     cardQty;
    public int     coinQty;
    public int     gemQty;
    public int     purchasedQty;

    /// <summary>
    /// Reads fields off config directly, so a null config throws NullReferenceException.
    /// </summary>
    public RM_DailyDeals(RM_DailyDealsConfig config) {
        this.cardId       = config._vCardId;
        this.cardQty      = config._vCardQty;
        this.coinQty      = config._vCoinQty;
        this.gemQty       = config._vGemQty;
        this.purchasedQty = 0;
    }

    /// <summary>
    /// The same result as the config constructor, for callers that already have the four values;
    /// purchasedQty again starts at zero.
    /// </summary>
    public RM_DailyDeals(int cardId, int cardQty, int coinQty, int gemQty) {
        this.cardId       = cardId;
        this.cardQty      = cardQty;
        this.coinQty      = coinQty;
        this.gemQty       = gemQty;
        this.purchasedQty = 0;
    }
}

/// <summary>
/// One per-rarity minimum inside a locker promise. verifyLocker uses rarity as an index into a
/// four-slot array, so it must be 0 to 3.
/// </summary>
[Serializable]
public class RM_LockerRarityPromise {
    public int rarity;
    public int minCardQty;

    public RM_LockerRarityPromise(int rarity, int minCardQty) {
        this.rarity      = rarity;
        this.minCardQty  = minCardQty;
    }

    public override string ToString () {
        return "Promise Card Rarity: " + rarity + " q: " + minCardQty;
    }
}

[Serializable]
public class RM_LockerPromise {
    public int leagueId;
    public int lockerId;
    public int minCardQty;
    public int maxCardQty;
    public int minCardTypes;
    public int maxCardTypes;
    public int time2Unlock;
    public int gem2Unlock;
    public int minCoinQty;
    public int maxCoinQty;
    public int minGemQty;
    public int maxGemQty;

    /// <summary>
    /// Initialised at declaration, so the list is empty rather than null when the constructor gets
    /// no rarity configs.
    /// </summary>
    public List<RM_LockerRarityPromise>   rarityPromiseList = new List<RM_LockerRarityPromise>();

    /// <summary>
    /// Either argument may be null. A null basicConfig leaves every bound at 0, so a later check
    /// expects zero coins, gems and cards. A null rarityConfigs leaves the list empty. Each rarity
    /// config adds one promise, in list order, and duplicates are kept. Only _kRarity and
    /// _vMinCardQty are copied; _vWeight is not.
    /// </summary>
    public RM_LockerPromise(RM_LockerBasicConfig basicConfig, List<RM_LockerRarityConfig> rarityConfigs) {
        if(basicConfig != null) {
            this.leagueId     =   basicConfig._kLeagueId;
            this.lockerId     =   basicConfig._kLockerId;
            this.minCardQty   =   basicConfig._vMinCardQty;
            this.maxCardQty   =   basicConfig._vMaxCardQty;
            this.minCardTypes =   basicConfig._vMinCardTyQty;
            this.maxCardTypes =   basicConfig._vMaxCardTyQty; 
            this.time2Unlock  =   basicConfig._vTi2Unlock; 
            this.gem2Unlock   =   basicConfig._vGe2Unlock; 
            this.minCoinQty   =   basicConfig._vMinCoinQty; 
            this.maxCoinQty   =   basicConfig._vMaxCoinQty; 
            this.minGemQty    =   basicConfig._vMinGemQty; 
            this.maxGemQty    =   basicConfig._vMaxGemQty; 
        }

        if(rarityConfigs != null) {
            foreach(RM_LockerRarityConfig rConfig in rarityConfigs) {
                RM_LockerRarityPromise promise = new RM_LockerRarityPromise(rConfig._kRarity, rConfig._vMinCardQty);
                rarityPromiseList.Add (promise);
            }
        }
    }

    public override string ToString () {
        // Builds a multi-line dump of all bounds, then one indented line per rarity promise, using
        // that class's ToString.
        string result = "Promise league : " + leagueId + " lockerId: " + lockerId + "\n";
        result += "  minCard: " + minCardQty + " maxCard: " + maxCardQty + " minCardTy: " + minCardTypes + " maxCardTy: " + maxCardTypes + "\n";
        result += "  minCoin: " + minCoinQty + " maxCoin: " + maxCoinQty + " minGem: " + minGemQty + " maxGem: " + maxGemQty + "\n";
        result += "  time2Un: " + time2Unlock + " gem2Un: " + gem2Unlock + "\n";

        // Guards against the list having been set to null after construction.
        if(rarityPromiseList != null) {
            foreach(RM_LockerRarityPromise promise in rarityPromiseList) {
                result += "  " + promise + "\n";
            }
        }

        return result;
    }
}

[Serializable]
public class RM_Card {
    public int cardId;
    public int rarity;
    public int quantity;

    public RM_Card(int cardId, int rarity, int quantity) {
        this.cardId   = cardId;
        this.rarity   = rarity;
        this.quantity = quantity;
    }

    public override string ToString () {
        return  "Card: " + cardId + " r: " + rarity + " q: " + quantity;
    }
}

[Serializable]
public class RM_InstanceReward {
    public int coins;
    public int gems;
    public int xps;

    public RM_InstanceReward(int coins, int gems, int xps) {
        this.coins = coins;
        this.gems  = gems;
        this.xps   = xps;
    }

    public override string ToString () {
        return "Instance Reward c: " + coins + " g: " + gems + " xp: " + xps;
    }
}

/// <summary>
/// The cards list is stored by reference, so later changes to the caller's list show up in this
/// reward.
/// </summary>
[Serializable]
public class RM_LockerReward {
    public int          lockerId;
    public int          coins;
    public int          gems;
    public List<RM_Card> cards;

    public RM_LockerReward(int lockerId, int coins, int gems, List<RM_Card> cards) {
        this.lockerId     = lockerId;
        this.coins        = coins;
        this.gems         = gems;
        this.cards        = cards;
    }

    public override string ToString () {
        var result = "Locker Reward c: " + coins + " g: " + gems + "\n";
        // A null list and an empty list both print "no cards".
        if(cards != null && cards.Count > 0) {
            foreach(RM_Card card in cards) {
                result += "  " + card + "\n";
            }
        }
        else {
            result += "  no cards\n";
        }

        return result;
    }
}

[Serializable]
public class RM_Reward {
    public RM_InstanceReward instanceReward;
    public RM_LockerPromise lockerPromise;
    public RM_LockerReward lockerReward;

    public override string ToString () {
        var result = "######\n-RM_InstanceReward:\n" + instanceReward
            + "\n-RM_LockerPromise:\n" + lockerPromise
            + "\n-RM_LockerReward:\n" + lockerReward;
        return result;
    }

    /// <summary>
    /// A shallow copy: the clone shares the same instanceReward, lockerPromise and lockerReward
    /// objects. Changing clone.lockerReward.coins therefore also changes the original.
    /// </summary>
    public RM_Reward Clone() {
        return (RM_Reward) this.MemberwiseClone();
    }

    /// <summary>
    /// lockerPromise plays no part here. Only positive amounts count, so negative or zero coins,
    /// gems, xps and card counts all leave the reward empty. Example: instanceReward with xps 5
    /// returns false at once; a lockerReward with 0 coins, 0 gems and an empty card list returns
    /// true.
    /// </summary>
    public bool IsEmpty() {
        if(instanceReward != null) {
            if(instanceReward.coins > 0 || instanceReward.gems > 0 || instanceReward.xps > 0) {
                return false;
            }
        }
        if(lockerReward != null) {
            // A locker reward with a null card list counts as having no cards.
            if((lockerReward.cards != null && lockerReward.cards.Count > 0) || lockerReward.coins > 0 || lockerReward.gems > 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// With no promise this returns true. Otherwise every check runs, even after one fails, so each
    /// broken bound gets its own warning. All min/max bounds are inclusive: coins equal to
    /// maxCoinQty pass.
    /// </summary>
    public bool verifyLocker() {
        bool passAll = true;

        if(lockerPromise != null) {
            if(lockerReward != null) {
                if(lockerReward.coins < lockerPromise.minCoinQty || lockerReward.coins > lockerPromise.maxCoinQty) {
                    Debug.LogWarning("coins allocation is not expected for reward: " + this);
                    passAll = false;
                }

                if(lockerReward.gems < lockerPromise.minGemQty || lockerReward.gems > lockerPromise.maxGemQty) {
                    Debug.LogWarning("gems allocation is not expected for reward: " + this);
                    passAll = false;
                }

                List<RM_Card> cardList = lockerReward.cards;
                if(cardList != null) {
                    // Types are counted as list entries, so two entries with the same cardId count
                    // as two types.
                    var totalTypes = cardList.Count;
                    if(totalTypes < lockerPromise.minCardTypes || totalTypes > lockerPromise.maxCardTypes) {
                        Debug.LogWarning("card types allocation is not expected for reward: " + this);
                        passAll = false;
                    }
                    int totalQty = 0;
                    // The array holds rarities 0 to 3. A card or rarity promise with rarity
                    // outside that range throws IndexOutOfRangeException.
                    int[] totalQtyByRarity = new int[4];

                    foreach(RM_Card card in cardList) {
                        totalQty += card.quantity;
                        // Example: cards (rarity 1, qty 3), (rarity 1, qty 2), (rarity 2, qty 1)
                        // give totalQty 6, totalQtyByRarity[1] = 5 and totalQtyByRarity[2] = 1.
                        totalQtyByRarity[card.rarity] += card.quantity;
                    }
                    if(totalQty < lockerPromise.minCardQty || totalQty > lockerPromise.maxCardQty) {
                        Debug.LogWarning("card quantity allocation is not expected for reward: " + this);
                        passAll = false;
                    }

                    // Only per-rarity minimums are checked; no rarity has an upper bound. Example:
                    // a promise of rarity 2 min 2 against the cards above (1 card of rarity 2)
                    // fails.
                    foreach(RM_LockerRarityPromise rarityPromise in lockerPromise.rarityPromiseList) {
                        var totalQtyForRarity = totalQtyByRarity[rarityPromise.rarity];
                        if(totalQtyForRarity < rarityPromise.minCardQty) {
                            Debug.LogWarning("min card quantity for rarity " + rarityPromise.rarity + " is not expected for reward: " + this);
                            passAll = false;
                        }
                    }
                }
                else {
                    // A null card list fails. An empty list instead takes the branch above and is
                    // checked as 0 types and 0 cards.
                    Debug.LogWarning("no cards allocation for reward: " + this);
                    passAll = false;
                }
            }
            else {
                // A promise with no matching locker reward always fails verification.
                Debug.LogWarning("locker is missing for reward: " + this);
                passAll = false;
            }
        }

        return passAll;
    }
}

[Serializable]
public class RM_CustomFreeAgentBasicConfig{
    public float                       _vN;
    public float                       _vM;
    public float                       _vOM;
    public float                       _vP;
    public float                       _vK;
}

[Serializable]
public class RM_CustomFreeAgentCardConfig{
    public int                         _kCardId;
    public int                         _vRarity;
    public int                         _vWeight;
}

[Serializable]
public class RM_CustomFreeAgentCardConfigList
{
    public List<RM_CustomFreeAgentCardConfig> list;
}

[Serializable]
public class RM_CustomFreeAgentDealsConfig 
{
    public int                       _kLeagueId;
    public int                       _kRarity;
    public int                       _vRm;
    public int                       _vCardQty;
    public int                       _vCoinQty;
    public int                       _vGemQty;
}

[Serializable]
public class RM_CustomFreeAgentDealsConfigList {
    public List<RM_CustomFreeAgentDealsConfig> list;
}
