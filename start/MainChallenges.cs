// The Challenges screen of the Main scene (bottom-menu screen 4): the challenge table and its card prefabs, the join
// detail, the lineup picker with its card prefab, matchmaking, the matchup hub with its game-slot and loss prefabs,
// the opponent lineup, the bonus reward popup, the award and the error panel; and the animation events their clips fire.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static GameObject BuildChallenges(Transform parent)
    {
        // ChallengeEvents and OpponentPalette act on state outside this screen: the clip-event
        // registry and the shared Game.colorSettings. OpponentPalette adds only to lists that are
        // still empty, so running it again adds nothing. If it runs before UserTeamLogos, that
        // loop starts at a count of 1 and loads only UserLogo1 and UserLogo2.
        ChallengeEvents();
        OpponentPalette();
        var screen = BuildUi.Add<ChallengesScreen>("Challenges", parent, false);
        // BuildUi.Add has already filled these three panel fields. Each panel gets a label whose
        // text is its own object name, and then it is hidden.
        foreach (var panel in new[] { screen.OfflinePanel, screen.NoChallengesPanel, screen.ComingSoonPanel })
        {
            Build.Label("Text", panel.transform, panel.name);
            panel.SetActive(false);
        }
        // One network manager serves the screen, the table, the matchmaking and the game.
        // Build.Set finds fields by string name, so each name here must match the target
        // component's field exactly.
        var network = Build.Add<ChallengeNetworkManager>("Network", screen.transform);
        Build.Set(screen, "_challengeNetworkManager", network);

        // The table of live challenges; a full card below three challenges, a mini card from three on.
        var table = BuildUi.Add<ChallengesTable>("Table", screen.transform, false, "ChallengeCard", "ChallengeCardMini");
        Build.Set(table, "_challengeNetworkManager", network);
        // Both prefabs come from the same builder and differ only in the name passed.
        table.ChallengeCard = ChallengeCardPrefab("ChallengeCard");
        table.ChallengeCardMini = ChallengeCardPrefab("ChallengeCardMini");
        screen.ChallengesTable = table;

        var detail = Build.Add<ChallengeJoinDetail>("JoinDetail", screen.transform, false);
        detail.gameObject.AddComponent<Animation>();
        detail.JoinButton = Build.Button("Join", detail.transform, "JOIN", detail.DidClickJoin).gameObject;
        detail.DismissButton = Build.Button("Dismiss", detail.transform, "X", detail.Deinit).gameObject;
        detail.OKButton = Build.Button("OK", detail.transform, "OK", detail.Deinit).gameObject;
        detail.BlockedButton = Build.Button("Blocked", detail.transform, "BLOCKED").gameObject;
        // Fill runs before Rows and before the PriceFree and PrizeBonus lines, because those read
        // GameObject fields that Fill creates.
        BuildUi.Fill(detail);
        // For example, the row field PriceGold gets the text field PriceGoldValue moved under it,
        // and then PriceGold is hidden. The Value row has no ValueValue text, so it is only
        // hidden.
        Rows(detail, "Value", "PriceGold", "PriceGems", "MinPrizeGold", "MinPrizeGems", "MinPrizeCards", "MaxPrizeGold", "MaxPrizeGems", "MaxPrizeCards");
        Build.Label("Text", detail.PriceFree.transform, "FREE");
        // Of the four buttons, only OK starts hidden; Join, Dismiss and Blocked stay visible.
        detail.OKButton.SetActive(false);
        Build.Label("Text", detail.PrizeBonus.transform, "BONUS");
        detail.PrizeBonus.SetActive(false);
        screen.ChallengeJoinDetail = detail;

        screen.ChallengeSelectLineup = SelectLineup(screen.transform);

        var matchMaking = Build.Add<ChallengesMatchMaking>("MatchMaking", screen.transform, false);
        Build.Set(matchMaking, "_challengeNetworkManager", network);
        // The searching object is the GameObject of a new Animation component, not a component
        // itself.
        Build.Set(matchMaking, "_SearchingObject", Build.Add<Animation>("SearchingObject", matchMaking.transform).gameObject);
        BuildUi.Fill(matchMaking);
        screen.ChallengesMatchMaking = matchMaking;

        var game = Build.Add<ChallengeGame>("Game", screen.transform, false);
        Build.Set(game, "_challengeNetworkManager", network);
        game.ClassicGameMode = ClassicGameMode(game.transform);
        screen.ChallengeGame = game;

        screen.ChallengeOverScreen = BuildUi.Add<ChallengeOver>("ChallengeOver", screen.transform, false);

        var award = Build.Add<ChallengeAward>("Award", screen.transform, false);
        award.gameObject.AddComponent<Animation>();
        BuildUi.Fill(award);
        foreach (var word in new[] { award.GoldenWord, award.SilverWord, award.BronzeWord })
        {
            // The label text is the object name without "Word", in capitals. An object named
            // GoldenWord shows GOLDEN. Every word starts hidden.
            Build.Label("Text", word.transform, word.name.Replace("Word", "").ToUpperInvariant());
            word.SetActive(false);
        }
        Build.Button("Continue", award.transform, "CONTINUE", award.Deinit);
        screen.ChallengeAward = award;

        // The error panel is added without the false argument the other panels get; only its inner
        // ErrorPopup is created inactive.
        var error = Build.Add<ChallengeErrorPanel>("ErrorPanel", screen.transform);
        error.gameObject.AddComponent<Animation>();
        error.ErrorPopup = Build.Obj("ErrorPopup", error.transform, false);
        error.ErrorMessage = Build.Label("ErrorMessage", error.ErrorPopup.transform);
        Build.Button("OK", error.ErrorPopup.transform, "OK", error.DidDismissError);
        return screen.gameObject;
    }

    /// <summary>The clip events the screens wait for.</summary>
    static void ChallengeEvents()
    {
        // Each call pairs a clip name and a time with an event name. Close is raised by three
        // different clips, and Win raises two events, StartAnim at 0.5 and AddPoint at 1.
        AnimationEvents.Register("Join", 0.3f, "JoinChallenge");
        AnimationEvents.Register("Close", 0.3f, "Close");
        AnimationEvents.Register("Claim", 0.5f, "Close");
        AnimationEvents.Register("AwardClose", 0.3f, "Close");
        AnimationEvents.Register("Collect", 0.3f, "Collect");
        AnimationEvents.Register("ErrorPanelPopupDisapear", 0.3f, "HideError");
        AnimationEvents.Register("Win", 0.5f, "StartAnim");
        AnimationEvents.Register("Lose", 0.5f, "StartAnim");
        AnimationEvents.Register("Win", 1f, "AddPoint");
    }

    /// <summary>Opponents' logos and colours are picked from the colour settings' palette, which is not shipped: a
    /// list still empty gets one blank logo, one colour set or one colour.</summary>
    static void OpponentPalette()
    {
        var colors = Game.colorSettings;
        // Each list is checked on its own, so a palette that already has logos can still receive a
        // default colour set or jersey colour.
        if (colors._userLogos.Count == 0) colors._userLogos.Add((Texture)BuildUi.Asset(typeof(Texture), "UserLogo"));
        if (colors._userColorInfo.Count == 0) colors._userColorInfo.Add(new TeamColorInfo());
        if (colors._jerseyColors.Count == 0) colors._jerseyColors.Add(Color.white);
    }

    /// <summary>Moves each row's value text (the field named row + suffix) under its row object and hides the row,
    /// as the prefab holds them.</summary>
    static void Rows(Component c, string suffix, params string[] rows)
    {
        foreach (var row in rows)
        {
            // GetField with only a name finds public instance fields only. A row name that is not
            // such a field makes GetField return null, and this line then throws; the row field
            // must also hold a GameObject.
            var rowObj = (GameObject)c.GetType().GetField(row).GetValue(c);
            // The value field is optional: the null-conditional and the as cast turn a missing or
            // non-Text field into null, which skips the move.
            var value = c.GetType().GetField(row + suffix)?.GetValue(c) as Text;
            if (value != null) value.transform.SetParent(rowObj.transform, false);
            rowObj.SetActive(false);
        }
    }

    /// <summary>A challenge card: title, mode, price, prizes and countdown; tapped to open the detail.</summary>
    static GameObject ChallengeCardPrefab(string name)
    {
        using (Engine.Prefabs())
        {
            // Every prefab in this file is built with no parent inside Engine.Prefabs().
            var card = Build.Add<ChallengeCard>(name, null);
            var button = card.gameObject.AddComponent<Button>();
            button.targetGraphic = card.gameObject.AddComponent<Image>();
            button.onClick.AddListener(card.DidClickOnCard);
            BuildUi.Fill(card);
            // GlowEffect and PriceFree are GameObjects that Fill has just created. Each gets its
            // components here, so these lines must stay after Fill.
            card.GlowEffect.AddComponent<Image>();
            card.GlowEffect.AddComponent<Animation>();
            card.PriceFree.AddComponent<Text>();
            // The Value suffix pairs PrizeCards with PrizeCardsValue, and likewise for the other
            // rows.
            Rows(card, "Value", "PriceGold", "PriceGems", "PrizeGold", "PrizeGems", "PrizeCards");
            Build.Label("Text", card.PrizeBonus.transform, "BONUS");
            card.PrizeBonus.SetActive(false);
            return card.gameObject;
        }
    }

    /// <summary>The lineup picker: the roster grid, a slot per position (in ePosType order), the swap card, the
    /// sort and filter, and the confirm panel.</summary>
    static ChallengeSelectLineup SelectLineup(Transform parent)
    {
        var select = Build.Add<ChallengeSelectLineup>("SelectLineup", parent, false);
        // This prefab comes from PlayerCardPrefab below, which is a separate builder from the
        // cards screen's PlayerCard.
        Build.Set(select, "_playerCardPrefab", PlayerCardPrefab());
        var roster = Build.Obj("Roster", select.transform);
        roster.AddComponent<CanvasGroup>();
        roster.AddComponent<GridLayoutGroup>();
        Build.Set(select, "_swapCardsParent", roster.transform);
        var swapParent = Build.Obj("SwapCardParent", select.transform, false);
        Build.Set(select, "_swapCardParent", swapParent);
        // The swap card comes from BuildUi.Add, so its _glowEffectObj already exists when the
        // Image is added to it.
        var swapCard = BuildUi.Add<FePlayerCard>("SwapCard", swapParent.transform);
        swapCard._glowEffectObj.AddComponent<Image>();
        Build.Set(select, "_swapCard", swapCard);
        var slots = new List<Transform>();
        // Enum.GetValues returns the values in ascending numeric order. Slot i in _cardSlots is
        // therefore the i-th position by value, and each slot is named after its position.
        foreach (PlayerInfo.ePosType pos in System.Enum.GetValues(typeof(PlayerInfo.ePosType)))
        {
            var slot = Build.Obj(pos.ToString(), select.transform);
            slot.AddComponent<GridLayoutGroup>();
            slots.Add(slot.transform);
        }
        Build.Set(select, "_cardSlots", slots);
        var sort = Build.Add<CardSort>("CardSort", select.transform);
        sort._gridToFilter = (RectTransform)roster.transform;
        sort._filterLabel = Build.Label("Label", sort.transform).transform;
        var filter = Build.Add<CardFilter>("CardFilter", select.transform);
        filter._gridToFilter = (RectTransform)roster.transform;
        filter._filterLabel = Build.Label("Label", filter.transform).transform;
        // ConfirmPanel holds an Animation component, and the Confirm button is parented to that
        // component's object.
        select.ConfirmPanel = Build.Add<Animation>("ConfirmPanel", select.transform);
        Build.Button("Confirm", select.ConfirmPanel.transform, "CONFIRM", select.ConfirmLineupButtonClicked);
        BuildUi.Fill(select);
        // FixedLineup and ConfirmPopup are created by Fill on the line above, so they can only be
        // hidden after it.
        select.FixedLineup.SetActive(false);
        select.ConfirmPopup.SetActive(false);
        return select;
    }

    /// <summary>A roster card: tapped to open its menu, whose Use puts it in the lineup.</summary>
    static GameObject PlayerCardPrefab()
    {
        using (Engine.Prefabs())
        {
            var card = Build.Add<FePlayerCard>("PlayerCard", null);
            var button = card.gameObject.AddComponent<Button>();
            button.targetGraphic = card.gameObject.AddComponent<Image>();
            button.onClick.AddListener(card.OnPressed);
            card._contextualMenuObj = Build.Obj("Menu", card.transform, false);
            // The button is created with a null caption, and a separate "Text" label is added
            // under it. That label is the Text stored in _useBtnText; Info gets the same treatment
            // on the next line.
            card._useBtnObj = Build.Button("Use", card._contextualMenuObj.transform, null, card.OnUsePressed).gameObject;
            card._useBtnText = Build.Label("Text", card._useBtnObj.transform);
            card._infoBtnText = Build.Label("Text", Build.Button("Info", card._contextualMenuObj.transform, null, card.OnInfoPressed).transform);
            BuildUi.Fill(card);
            card._glowEffectObj.AddComponent<Image>();
            // The disabled mask is a field that Fill filled. It starts hidden, so a new roster
            // card is not dimmed.
            card._disabledMask.gameObject.SetActive(false);
            return card.gameObject;
        }
    }

    /// <summary>The matchup hub: wins, losses, game slots, the locker prize, the last score, the play button, and
    /// the opponent lineup and bonus reward popups.</summary>
    static ChallengeClassicGameMode ClassicGameMode(Transform parent)
    {
        var mode = Build.Add<ChallengeClassicGameMode>("ClassicGameMode", parent);
        // The play button carries three captions. Only PLAY starts visible, and NEXT and COLLECT
        // start hidden.
        var play = Build.Button("Button", mode.transform, null, mode.DidClickPlay);
        play.gameObject.AddComponent<Animation>();
        mode.Button = play.gameObject;
        mode.PlayText = Build.Label("PlayText", play.transform, "PLAY").gameObject;
        mode.NextText = Build.Label("NextText", play.transform, "NEXT").gameObject;
        mode.CollectText = Build.Label("CollectText", play.transform, "COLLECT").gameObject;
        mode.NextText.SetActive(false);
        mode.CollectText.SetActive(false);
        Build.Button("Info", mode.transform, "INFO", mode.DidClickInfoButton);
        BuildUi.Fill(mode);
        foreach (var o in new[] { mode.GamesInfo, mode.LockerInfo }) o.AddComponent<Animation>();
        // With the Amount suffix, Gold takes GoldAmount, Gems takes GemsAmount and Cards takes
        // CardsAmount, and all three rows start hidden.
        Rows(mode, "Amount", "Gold", "Gems", "Cards");
        mode.Tutorial.SetActive(false);
        // The win/lose animation object gets a ChallengeWinAnimCall that points back at this mode,
        // and the object then starts hidden.
        mode.WinLoseAnimation.gameObject.AddComponent<ChallengeWinAnimCall>().parrentScript = mode;
        mode.WinLoseAnimation.gameObject.SetActive(false);

        using (Engine.Prefabs())
        {
            var slot = Build.Add<ChallengeGameSlot>("GameSlot", null);
            var button = slot.gameObject.AddComponent<Button>();
            button.targetGraphic = slot.gameObject.AddComponent<Image>();
            button.onClick.AddListener(slot.ClickEvent);
            slot.gameObject.AddComponent<Animation>();
            Build.Button("Lineup", slot.transform, "LINEUP", slot.OpenLineup);
            BuildUi.Fill(slot);
            // These are eleven state markers on the slot prefab. Each is labelled with its object
            // name in capitals and starts hidden.
            foreach (var o in new[] { slot.Gold, slot.Gem, slot.Cards, slot.Locker, slot.Cross, slot.Check, slot.NextReaward,
                         slot.CollectedReaward, slot.LostReaward, slot.CollectReaward, slot.LostLine })
            {
                Build.Label("Text", o.transform, o.name.ToUpperInvariant());
                o.SetActive(false);
            }
            mode.GameSlotPrefab = slot.gameObject;

            // The loss prefab holds only an Image and an Animation.
            var loss = Build.Add<Image>("Loss", null);
            loss.gameObject.AddComponent<Animation>();
            mode.LosePrefab = loss.gameObject;
        }

        var enemy = Build.Add<ChallengeEnemyLineup>("EnemyLineup", mode.transform, false);
        enemy.gameObject.AddComponent<Animation>();
        Build.Button("Close", enemy.transform, "X", enemy.Deinit);
        // The enemy lineup gets one position per enum value, in the same order as the picker's
        // slots. Each position is tagged with its PosType and holds a filled card whose glow
        // object gets an Image.
        foreach (PlayerInfo.ePosType pos in System.Enum.GetValues(typeof(PlayerInfo.ePosType)))
        {
            var at = Build.Add<OpponentPlayerTeamPos>(pos.ToString(), enemy.transform);
            at.PosType = pos;
            at.FePlayerCard = BuildUi.Add<FePlayerCard>("PlayerCard", at.transform);
            at.FePlayerCard._glowEffectObj.AddComponent<Image>();
            // Positions are added to OpponentPlayerTeamPoses before Fill runs on the enemy lineup.
            enemy.OpponentPlayerTeamPoses.Add(at);
        }
        BuildUi.Fill(enemy);
        mode.ChallengeEnemyLineup = enemy;

        var popup = Build.Add<ChallengeRewardPopup>("RewardPopup", mode.transform, false);
        popup.gameObject.AddComponent<Animation>();
        Build.Button("Claim", popup.transform, "CLAIM", popup.Claim);
        BuildUi.Fill(popup);
        // Each reward kind is labelled with its object name in capitals and hidden; which kinds to
        // show is left to the popup at run time.
        foreach (var o in new[] { popup.Locker, popup.Gold, popup.Gems, popup.Cards })
        {
            Build.Label("Text", o.transform, o.name.ToUpperInvariant());
            o.SetActive(false);
        }
        mode.ChallengeRewardPopup = popup;
        return mode;
    }
}
