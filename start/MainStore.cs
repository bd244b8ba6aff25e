// The Main scene's store and locker parts: the store screen and its item prefab, the locker slots with the free
// locker frame and the ad button, the reward reveal screen (locker, reward card, pending product, cash flights)
// and the open-now popup; and the chest manager's inspector lists in the Preloader.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static readonly string[] LockerArt = { "bronze", "silver", "gold", "platinum" };

    /// <summary>The chest manager's inspector lists: one chest and one icon per locker kind (blank art).</summary>
    static void LockerKinds(ChestManager chests)
    {
        for (int i = 0; i < LockerArt.Length; i++)
        {
            chests._chests.Add(new RewardChest { _typeId = i });
            chests._chestIconsByType.Add(Resources.Load<Sprite>("Lockers/" + LockerArt[i]));
        }
    }

    /// <summary>The events of the clips the reward screens play: the locker opens, a rare card's foil pack bursts.</summary>
    static void StoreClips()
    {
        AnimationEvents.Register("openGacha", 0.5f, "OnLockerOpenedEvent");
        AnimationEvents.Register("FoilPackTrigger", 0.5f, "FoilRevealEvent");
        AnimationEvents.Register("FoilPackTrigger", 0.6f, "TurnOnLabels");
        AnimationEvents.Register("FoilPackTrigger", 0.7f, "FinishAnimating");
    }

    /// <summary>The store screen: its shelves, titles, countdown and lights, with the item prefab it fills them from.</summary>
    static StoreManager StoreScreen(Transform parent)
    {
        StoreArt();
        var store = BuildUi.Add<StoreManager>("Store", parent, false);
        store._storeListItemPrefab = store._specialOfferStoreListItemPrefab = StoreItemPrefab();
        store._gridLayout.AddComponent<GridLayoutGroup>();
        store.gameObject.AddComponent<ScrollRect>().content = (RectTransform)store.transform;
        store._offersLight.SetParent(store._specialOfferLayout.transform, false);
        store._agentsLight.SetParent(store._freeAgentsLayout.transform, false);
        using (Engine.Prefabs()) store._cardPrefab = PlayerCard(null);
        return store;
    }

    /// <summary>The store's pictures, named as the store data names them (blank art), in the storeItems folder.</summary>
    static void StoreArt()
    {
        var names = new List<string>();
        foreach (var p in Game.storeInventoryManager.goldProductInfos) names.Add("gold_" + p.id);
        foreach (var p in Game.purchaseService.productInfoCollection.gems) names.Add(("gems_" + p.id).ToLower());
        foreach (var p in Game.purchaseService.specialOfferCollection.specialOffers) names.AddRange(new[] { p.goldSubItemImageId, p.gemsSubItemImageId });
        foreach (var n in names) if (!string.IsNullOrEmpty(n)) Resources.Load<Sprite>("storeItems/" + n);
    }

    /// <summary>A store shelf's item: its name, prices and icons, the locker and free agent parts (shown by type),
    /// tapped to buy.</summary>
    static GameObject StoreItemPrefab()
    {
        using (Engine.Prefabs())
        {
            var item = BuildUi.Add<StoreItem>("StoreItem", null);
            item.PlayerCard = BuildUi.Add<FreeAgent>("PlayerCard", item.FreeAgent.transform);
            item.gameObject.AddComponent<Animation>();
            foreach (var part in new[] { item.GoldIcon, item.GemIcon, item.CashIcon, item.Sold, item.GoldOrGem, item.LockerRays, item.LockerLight,
                item.Locker, item.FreeAgent, item.SpecialOfferRibbon1, item.SpecialOfferRibbon2, item.Gold, item.Gem, item.GoldAmount.gameObject, item.GemsAmount.gameObject })
                part.SetActive(false);
            item.LockerImage.transform.SetParent(item.Locker.transform, false);
            // A method of the item itself, so that each copy's button calls its own item.
            Build.Button("Buy", item.transform, null, item.DidSelectStoreItem);
            Build.Button("LockerInfo", item.Locker.transform, null, item.DidSelectLockerSubItem);
            return item.gameObject;
        }
    }

    /// <summary>The home screen's lockers: a slot per pending locker, the free locker frame and the ad button.</summary>
    static void HomeLockers(MainScreen main, Transform home)
    {
        for (int i = 0; i < ChestManager._maxPendingChests; i++)
        {
            var slot = BuildUi.Add<UILockerSlot>("Locker", home);
            slot._slotId = i;
            // The status and cost belong to the pending locker, which the slot hides when it is empty.
            slot._statusText.transform.SetParent(slot._pendingObj.transform, false);
            slot._costText.transform.SetParent(slot._pendingObj.transform, false);
            Build.Button("Open", slot.transform, null, slot.OnPressed);
            main._lockers.Add(slot);
        }
        var free = BuildUi.Add<UIUpcomingChest>("FreeLocker", home);
        free.gameObject.AddComponent<Animation>();
        Build.Button("Frame", free.transform, null, free.DidTapOnFrame);
        var ad = BuildUi.Add<AdViewer>("WatchAd", home, true, "Earn");
        ad.gameObject.AddComponent<Animation>();
        ad.Earn = BuildUi.Add<ToolTip>("Earn", ad.transform);
        ad.Earn.gameObject.AddComponent<Animation>();
    }

    /// <summary>The popups of lockers and rewards: the reveal screen and the open-now dialog.</summary>
    static void RewardScreens(MainScreen main, Transform canvas, StoreManager store)
    {
        StoreClips();
        // The store's new-items count sits in its badge on the menu, hidden with it.
        main._bottomMenu._shopNewItemCount.transform.SetParent(main._bottomMenu._shopNewItemIndicator.transform, false);
        var screen = BuildUi.Add<UIChestOpenScreen>("ChestOpen", canvas, false, "_chestOpenScreenAudioSource");
        Build.Set(screen, "_gacha", Gacha(screen.transform));
        Build.Set(screen, "_rewardCard", RewardCard(screen.transform));
        Build.Set(screen, "_objectTweenMovement", Build.Add<RewardMovement>("Movement", screen.transform));
        screen.pendingProduct = BuildUi.Add<PendingPurchasedProduct>("PendingProduct", screen.transform);
        Build.Button("Tap", screen.transform, null, screen.OnClick);
        // One sound on the screen for it, the locker and the bought product: the screen fades out while it plays.
        var sound = screen.gameObject.AddComponent<AudioSource>();
        Build.Set(screen, "_chestOpenScreenAudioSource", sound);
        sound.clip = Resources.Load<AudioClip>("ChestOpen");
        Build.Set(screen.pendingProduct, "productAudio", sound);
        Build.Set(Serialized(screen, "_gacha"), "lockerAudioSource", sound);
        main._chestOpenScreen = screen;

        var popup = BuildUi.Add<UIOpenWithGems>("OpenWithGems", canvas, false, "_costText", "_buttonText", "_minRare", "_minEpic", "_minLegendary", "closeButton", "_acceptButton", "_okButton");
        var accept = Build.Button("Accept", popup.transform, null, popup.OnPressed);
        popup._acceptButton = accept.gameObject;
        popup._costText = Build.Label("Cost", accept.transform);
        popup._buttonText = Build.Label("Text", accept.transform);
        popup._okButton = Build.Button("Ok", popup.transform, "OK", popup.OnPressed).gameObject;
        popup.closeButton = Build.Button("Close", popup.transform, "X", popup.Hide).gameObject;
        var mins = Build.Obj("Mins", popup._rarityWrapper.transform);
        popup._minRare = RarityMin("Rare", mins.transform);
        popup._minEpic = RarityMin("Epic", mins.transform);
        popup._minLegendary = RarityMin("Legendary", mins.transform);
        popup.Store = store;
        main._openWithGemsPopup = popup;
    }

    static GameObject RarityMin(string name, Transform parent)
    {
        var min = Build.Obj(name, parent);
        Build.Label("Count", min.transform);
        return min;
    }

    /// <summary>The locker (or challenge bag) that opens: three stage images and a door per tier, its animator.</summary>
    static GachaLocker Gacha(Transform parent)
    {
        var gacha = BuildUi.Add<GachaLocker>("Gacha", parent, true, "animator");
        Build.Set(gacha, "animator", gacha.gameObject.AddComponent<Animator>());
        var container = (GameObject)Serialized(gacha, "lockerContainer");
        var stages = new Image[3];
        for (int i = 0; i < stages.Length; i++) stages[i] = Build.Add<Image>("Stage" + i, container.transform);
        Build.Set(gacha, "lockerStageImages", stages);
        Build.Set(gacha, "lockLowerPS", Build.Add<UIParticleSystem>("LockLower", container.transform));
        Build.Set(gacha, "lockUpperPS", Build.Add<UIParticleSystem>("LockUpper", container.transform));
        var tiers = new List<LockerTierValues>();
        var bags = new List<BagTierValues>();
        foreach (var tier in LockerArt)
        {
            var art = new Sprite[3];
            for (int i = 0; i < art.Length; i++) art[i] = Resources.Load<Sprite>("Gacha/" + tier + "_stage" + i);
            tiers.Add(new LockerTierValues { stageSprites = art, doorSprite = Resources.Load<Sprite>("Gacha/" + tier + "_door"), color = Color.white });
            bags.Add(new BagTierValues { baseColor = Color.white, secondaryColor = Color.white });
        }
        Build.Set(gacha, "lockerValues", tiers);
        Build.Set(gacha, "bagValues", bags);
        ((Image)Serialized(gacha, "bagImage")).sprite = Resources.Load<Sprite>("Gacha/bag");
        return gacha;
    }

    /// <summary>The card that shows one reward at a time: labels (with their clips), icons, a player card, the
    /// particles and the tail and target of each kind of reward.</summary>
    static UIRewardCard RewardCard(Transform parent)
    {
        var card = BuildUi.Add<UIRewardCard>("RewardCard", parent, true, "rewardAnimator");
        Build.Set(card, "rewardAnimator", card.gameObject.AddComponent<Animator>());
        foreach (var label in new[] { card.titleText, card.amountText, card.newCardText })
            label.gameObject.AddComponent<Animation>().clip = new AnimationClip { name = "Label" };
        card.playerCard = PlayerCard(card.transform);
        card.cashParticle = Particles("CashParticle", card.transform);
        card.explosionParticle = Particles("ExplosionParticle", card.transform);
        Build.Set(card, "foilPackExplosionColorChanger", Particles("FoilPackExplosion", card.transform));
        Build.Set(card, "rarityColors", new List<Color> { Color.white, Color.white, Color.white, Color.white });
        card.rewardUIElements = new List<RewardUIElement>();
        foreach (var type in new[] { RewardType.Coin, RewardType.Gem, RewardType.Card, RewardType.Xp })
        {
            var element = new RewardUIElement { rewardType = type, color = Color.white };
            element.target = Build.Obj(type + "Target", card.transform, false);
            element.tail = Build.Obj(type + "Tail", card.transform, false);
            card.rewardUIElements.Add(element);
        }
        return card;
    }

    /// <summary>A player card as the cards screen shows it, its level label in a frame of its own.</summary>
    static FePlayerCard PlayerCard(Transform parent)
    {
        var card = BuildUi.Add<FePlayerCard>("PlayerCard", parent);
        card._glowEffectObj.AddComponent<Image>();
        card._levelText.transform.SetParent(Build.Obj("LevelFrame", card.transform).transform, false);
        return card;
    }

    static ParticleColorChanger Particles(string name, Transform parent)
    {
        var changer = Build.Add<ParticleColorChanger>(name, parent);
        changer.particlesToTint.Add(changer.gameObject.AddComponent<ParticleSystem>());
        return changer;
    }

    static object Serialized(object target, string name)
    {
        return target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
    }
}
