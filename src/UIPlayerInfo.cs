/*
 * Shows a detail panel for one player card and drives its Use, upgrade and store-purchase buttons.
 * Show copies the given card into the panel. For roster cards, it uses the roster card count, the
 * coin balance and the level cap of the highest unlocked map to pick the upgrade button's label
 * and click handler. For store products, it wires Buy and Cancel to a caller-supplied callback
 * instead. OnUpgradePressed re-checks the same costs, spends cards and coins, adds XP, saves and
 * reports the change, then starts a coroutine that animates the XP reward. Show disables
 * main-screen swiping, and Hide restores it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIPlayerInfo : MonoBehaviour
{
    /// <summary>
    /// Static, so subscribers hear upgrades from every panel instance; UpgradePlayer raises it at
    /// the end of each OnUpgradePressed that passes the coin check.
    /// </summary>
    public delegate void UpgradeHandler();
    public static event UpgradeHandler OnPlayerUpgrade;
    public static void UpgradePlayer()
    {
        OnPlayerUpgrade?.Invoke();
    }

    public delegate void PurchaseHandler();
    /// <summary>
    /// Per-instance event, raised through PurchasePlayer.
    /// </summary>
    public event PurchaseHandler OnPlayerCardPurchase;
    public void PurchasePlayer()
    {
        OnPlayerCardPurchase?.Invoke();
    }

    public FePlayerCard _fePlayerCard;
    public GameObject _upgradeButtonObj;
    public Text _upgradeLabel;
    public GameObject _useButtonObj;
    public GameObject _closeButtonObj;
    public Image _cardBackground;

    public Animator _cardAnimation;
    public CardFrontController _cardFront;
    public CardBackController _cardBack;
    public SwipeController _swipeController;

    /// <summary>
    /// The card whose data the panel displays; OnUpgradePressed, the help handlers and OnUsePressed
    /// read it, so Show or SetSourceCard must set it first.
    /// </summary>
    [SerializeField]
    protected FePlayerCard _sourceCard;

    [SerializeField]
    RewardMovement _objectTweenMovement;

    bool _cardIsFlipping;
    bool _frontVisible = true;

    public void Show(FePlayerCard sourceCard, bool isStoreProduct = false, bool isBuyable = false, int gemsRequiredToPurchase = 0, int productCost = 0, Action callback = null)
    {
        // Swiping stays off while the panel is open; Hide turns it back on.
        Game.mainScreen.SwipeEnabled = false;
        Game.Tutorial.HandleFirstTimeCardBack(false);
        _sourceCard = sourceCard;

        gameObject.SetActive(true);
        _fePlayerCard.Init(sourceCard._playerInfo, true);
        _cardBackground.gameObject.SetActive(true);
        _cardBack.GetComponent<Button>().enabled = false;

        _cardFront.Init(sourceCard._playerInfo);
        int level = _sourceCard._playerInfo._level;

        // A level-capped card's own level may be stale, so the live level is read from the roster
        // entry with the same idx.
        if (_sourceCard.IsLevelCapped)
        {
            PlayerInfo pi = Game.userInfo.GetRosterPlayerByIdx(_sourceCard._playerInfo._idx);
            level = pi._level;
        }

        int cards = 0;
        cards = Game.userInfo.GetRosterCardCount(_sourceCard._playerInfo._idx);

        // Cards and coins needed for the next level depend on rarity and current level;
        // OnUpgradePressed repeats this lookup at tap time.
        UpgradeInfo upgradeInfo = Game.playerDB.GetUpgradeCardInfo(_sourceCard._playerInfo._cardRarity, Mathf.FloorToInt(level));
        bool hasCards = cards >= upgradeInfo.cards;
        bool hasCoins = Game.userInfo.coins >= upgradeInfo.coins;
        bool shouldEnableUpgradeButton = hasCards && hasCoins;
        // True when the cap for the highest unlocked map is at or below the next level, e.g. cap 5
        // at level 4 gives 5 <= 5, so the upgrade is blocked.
        bool isLevelCapped = Game.mapScheduleManager.GetLevelCap(Game.userInfo.hiUnlockedMapIdx, _sourceCard._playerInfo._cardRarity) <= level + 1;

        Button buttonUpgrade = _upgradeButtonObj.GetComponent<Button>();
        Button buttonUse = _useButtonObj.GetComponent<Button>();

        // Clearing first keeps repeated Show calls from stacking upgrade handlers.
        buttonUpgrade.onClick.RemoveAllListeners();
        // Use listeners are cleared too, so each Show leaves a single OnUsePressed.
        buttonUse.onClick.RemoveAllListeners();
        buttonUse.onClick.AddListener(OnUsePressed);
        _useButtonObj.GetComponentInChildren<Text>(true).text = LocalizationUtil.GetString("USE");
        _useButtonObj.GetComponent<Image>().color = new Color32(146, 229, 35, 255);

        // Roster mode picks one of four states: upgradable, enough resources but capped (popup
        // naming the map), enough cards but too few coins (popup with the coin cost), or nothing
        // to do (button hidden).
        if (!isStoreProduct)
        {
            if (shouldEnableUpgradeButton && !isLevelCapped)
            {
                _upgradeButtonObj.SetActive(true);
                _upgradeLabel.text = LocalizationUtil.GetString("UPGRADE");
                buttonUpgrade.onClick.AddListener(OnUpgradePressed);
            }
            else if (shouldEnableUpgradeButton && isLevelCapped)
            {
                _upgradeButtonObj.SetActive(true);
                _upgradeLabel.text = LocalizationUtil.GetString("MAX_LEVEL_REACHED");
                string popupText = LocalizationUtil.GetStringWithParams("MAX_LEVEL_DIALOG", new object[] { Game.userInfo.hiUnlockedMapIdx });
                buttonUpgrade.onClick.AddListener(delegate { Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("MAX_LEVEL_REACHED"), popupText); });
            }
            else if (hasCards && !hasCoins)
            {
                _upgradeButtonObj.SetActive(true);
                _upgradeLabel.text = LocalizationUtil.GetString("NOT_ENOUGH_GOLD");
                string popupText = LocalizationUtil.GetStringWithParams("NOT_ENOUGH_GOLD_DIALOG", new object[] { upgradeInfo.coins });
                buttonUpgrade.onClick.AddListener(delegate { Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("NOT_ENOUGH_GOLD"), popupText); });
            }
            else
            {
                _upgradeButtonObj.SetActive(false);
            }

            _cardBack.Init(sourceCard._playerInfo, shouldEnableUpgradeButton);
            _upgradeButtonObj.transform.Find("Cost").GetComponent<Text>().text = upgradeInfo.coins.ToString();
            // Use appears only when no lineup slot holds this player's idx; an empty lineup makes
            // All return true, so the button shows.
            _useButtonObj.SetActive(Game.userInfo.lineup.All(x => x._idx != _sourceCard._playerInfo._idx));

            // The back-of-card tutorial is offered only past map index 1; its completion callback
            // queues the help text.
            if (Game.userInfo.hiUnlockedMapIdx > 1)
            {
                Game.tutManager.BackOfCardDidShow(() => StartCoroutine(ShowHelpAfterBackOfCardTutorial()));
            }
        }
        else
        {
            // The Use button becomes Cancel here, so its OnUsePressed listener is removed again
            // before Cancel's handler is added.
            buttonUse.onClick.RemoveAllListeners();
            _cardBack.Init(sourceCard._playerInfo, shouldEnableUpgradeButton);
            _upgradeButtonObj.transform.Find("Cost").GetComponent<Text>().text = productCost.ToString();

            if (isBuyable)
            {
                _upgradeButtonObj.SetActive(true);
                _upgradeLabel.text = LocalizationUtil.GetString("BUY_NOW");
            }
            else
            {
                _upgradeButtonObj.SetActive(true);
                _upgradeLabel.text = LocalizationUtil.GetString("NOT_ENOUGH_GOLD");
                string popupText = LocalizationUtil.GetStringWithParams("NOT_ENOUGH_GOLD_DIALOG", new object[] { productCost });
            }
            // In store mode the upgrade button, buyable or not, runs the caller's callback and
            // then closes the panel.
            buttonUpgrade.onClick.AddListener(delegate
            {
                callback();
                Hide();
            });

            buttonUse.GetComponentInChildren<Text>().text = LocalizationUtil.GetString("CANCEL");
            buttonUse.GetComponent<Image>().color = new Color(255, 0, 0, 255);
            buttonUse.onClick.AddListener(delegate
            {
                Hide();
            });
        }
    }

    /// <summary>
    /// Waits until the tutorial controller is no longer active so the help dialogue does not open
    /// over the tutorial.
    /// </summary>
    IEnumerator ShowHelpAfterBackOfCardTutorial()
    {
        yield return new WaitUntil(() => !Game.Tutorial.tutController.isActiveAndEnabled);
        DidTapOnHelpButton();
    }

    /// <summary>
    /// Builds the localization key from the powerup type in upper case; for AddColor,
    /// _minPowerupValue is cast to a gem type and appended as a second suffix.
    /// </summary>
    public void DidTapOnHelpButton()
    {
        if (Game.userInfo.hiUnlockedMapIdx > 0)
        {
            if (_sourceCard._playerInfo._powerupType == PlayerInfo.ePowerupType.AddColor)
            {
                eGemType gemType = (eGemType)_sourceCard._playerInfo._minPowerupValue;
                Game.Tutorial.tutController.DisplaySingleDialogueText(LocalizationUtil.GetString("BACK_OF_CARD_HELP_" + _sourceCard._playerInfo._powerupType.ToString().ToUpper() + "_" + gemType.ToString().ToUpper()));
            }
            else
            {
                Game.Tutorial.tutController.DisplaySingleDialogueText(LocalizationUtil.GetString("BACK_OF_CARD_HELP_" + _sourceCard._playerInfo._powerupType.ToString().ToUpper()));
            }
        }
    }

    public void DidTapOnLevelInfoButton()
    {
        if (Game.userInfo.hiUnlockedMapIdx > 0)
        {
            string popupTitle = LocalizationUtil.GetString("LEVEL_CAP_TITLE");
            string popupText = GetMaxLevelString(_sourceCard._playerInfo._cardRarity);
            Game.mainScreen.PopupWindow.Show(popupTitle, popupText);
        }
    }

    /// <summary>
    /// rarity indexes both cardRarityText and the start-league choice, so it must be 0 to 3. The
    /// list runs from startIdx to league 10: rarity 0 or 1 starts at 1, 2 at 4 and 3 at 6. For
    /// example, rarity 2 gives seven lines, LEAGUE_4 to LEAGUE_10, and the player's current map
    /// gets a trailing asterisk.
    /// </summary>
    public string GetMaxLevelString(int rarity)
    {
        string[] cardRarityText = new string[] { "COMMON", "RARE", "EPIC", "LEGENDARY" };
        string str = LocalizationUtil.GetStringWithParams("MAX_LEVEL_INFO_PREFIX", new object[] { LocalizationUtil.GetString(cardRarityText[rarity]) });
        str += "\n\n";

        int startIdx = 1;

        switch (rarity)
        {
            case 2: startIdx = 4; break;
            case 3: startIdx = 6; break;
        }

        for (int i = startIdx; i <= 10; i++)
        {
            string mapName = LocalizationUtil.GetString("LEAGUE_" + i);
            string levelWord = LocalizationUtil.GetString("LEVEL");
            string currLevelChar = Game.userInfo.hiUnlockedMapIdx == i ? "*" : string.Empty;
            str += (mapName + " - " + levelWord + " " + Game.mapScheduleManager.GetLevelCap(i, rarity) + " " + currLevelChar + "\n");
        }

        str += "\n " + LocalizationUtil.GetString("CURRENT_LEVEL_INDICATOR");

        return str;
    }

    /// <summary>
    /// Also resets the top strip's sort order, which UpgradeCardXP raises to 1 during the XP
    /// animation.
    /// </summary>
    public void Hide()
    {
        Game.mainScreen.SwipeEnabled = true;
        Game.mainScreen.TopStrip.SetUISortOrder();
        gameObject.SetActive(false);
    }


    /// <summary>
    /// Plays the disappear animation and refreshes the cards screen; unlike Hide, it neither
    /// deactivates the panel nor restores swiping.
    /// </summary>
    public void LevelUpHide()
    {
        _cardAnimation.SetTrigger("disappear");
        Game.mainScreen._cardsScreen.OnShowCardsScreen(true);
    }

    /// <summary>
    /// Forwards to the source card when one is set, otherwise to the panel's own card copy, then
    /// closes the panel.
    /// </summary>
    public void OnUsePressed()
    {
        if (_sourceCard != null)
        {
            _sourceCard.OnUsePressed();
        }
        else if (_fePlayerCard != null)
        {
            _fePlayerCard.OnUsePressed();
        }

        Hide();
    }

    public void OnUpgradePressed()
    {
        Button buttonUpgrade = _upgradeButtonObj.GetComponent<Button>();
        // Removing itself stops a second tap during the animation from upgrading twice; the next
        // Show adds the listener back.
        buttonUpgrade.onClick.RemoveListener(OnUpgradePressed);

        int cards = Game.userInfo.GetRosterCardCount(_sourceCard._playerInfo._idx);

        int level = _sourceCard._playerInfo._level;
        if (_sourceCard.IsLevelCapped)
        {
            level = Game.userInfo.GetRosterPlayerByIdx(_sourceCard._playerInfo._idx).Clone()._level;
        }

        UpgradeInfo upgradeInfo = Game.playerDB.GetUpgradeCardInfo(_sourceCard._playerInfo._cardRarity, Mathf.FloorToInt(level));
        int cardsRequiredforUpgrade = upgradeInfo.cards;

        int coinsForNextUpgrade = upgradeInfo.coins;
        // Too few coins returns before any change, so the listener stays removed and no upgrade
        // event fires.
        if (Game.userInfo.coins < coinsForNextUpgrade)
        {
            return;
        }

        // Example: 12 cards against 10 required, 500 coins against a 200 cost, leaves the player
        // one level higher with 2 cards and 300 coins. With too few cards nothing is spent, but
        // team stats still refresh and the event still fires.
        if (cards >= cardsRequiredforUpgrade)
        {
            Game.userInfo.IncrementRosterPlayerLevel(_sourceCard._playerInfo._idx);
            Game.userInfo.SetRosterCardCount(_sourceCard._playerInfo._idx, cards - cardsRequiredforUpgrade);
            Debug.Log("UPGRADE INFO XP:: " + upgradeInfo.xp);
            Debug.Log("UPGRADE INFO COINS:: " + upgradeInfo.coins);

            Game.userInfo.coins -= upgradeInfo.coins;
            Game.userInfo.xp += upgradeInfo.xp;
            Game.userInfo.levelXp += upgradeInfo.xp;
            Game.mainScreen.TopStrip.ChangeCash(CashType.Coins, -upgradeInfo.coins);

            Game.userInfo.SaveUserInfo();
            Game.analyticsManager.AM_PlayerUpgraded(Game.userInfo.hiUnlockedMapIdx, _sourceCard._playerInfo._idx, level,
                upgradeInfo.coins, 0, upgradeInfo.xp);

            // Re-initialises the source card so it shows the new level and is no longer flagged as
            // capped.
            _sourceCard.Init(_sourceCard._playerInfo, isLevelCapped: false);
            Game.userInfo.SaveRoster();

            Game.userInfo.SubmitTeamStrengthtoLeaderboard(null);
            Game.userInfo.SubmitStrengthMetricToLeaderboard(false);

            _cardAnimation.SetTrigger("appear");
            StartCoroutine(UpgradeCardXP(upgradeInfo));
        }

        UICardsScreen.UpdateTeamStats(Game.userInfo.lineup);

        UpgradePlayer();
    }

    /// <summary>
    /// Raises the top strip's sort order to 1 so it draws above the panel, waits 2 seconds, slides
    /// the strip in, then tweens the reward to the XP counter and adds the XP once the tween
    /// completes.
    /// </summary>
    IEnumerator UpgradeCardXP(UpgradeInfo upgradeInfo)
    {
        var wait = new WaitForSeconds(2f);
        Game.mainScreen.TopStrip.SetUISortOrder(1);
        yield return wait;
        Game.mainScreen.TopStrip.ShowTopStrip(true);

        _objectTweenMovement.MoveCashTo(CashType.XP, () =>
        {
            Game.mainScreen.TopStrip.ChangeCash(CashType.XP, upgradeInfo.xp);
        });
    }

    /// <summary>
    /// Copies another panel's source card; passing null leaves the current one in place.
    /// </summary>
    public void SetSourceCard(UIPlayerInfo original = null)
    {
        if (original != null)
            _sourceCard = original._sourceCard;
    }
}
