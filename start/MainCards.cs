// The cards screen of the Main scene (bottom-menu screen 1): the lineup grids, the bench with its filter and sort,
// the swap panel, the team stats and the auto-select button; the player card prefab; the player info popup with
// the card's front and back; the team create/edit panel MainScreen instantiates.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>The cards screen, active as in the scene file: its first enable builds the lineup, the bottom menu
    /// then hides it, and each later visit fills the bench.</summary>
    static UICardsScreen BuildCards(MainScreen main, Transform parent)
    {
        var cards = Build.Add<UICardsScreen>("Cards", parent);
        using (Engine.Prefabs()) Build.Set(cards, "_playerCardPrefab", PlayerCard("PlayerCard", null).gameObject);

        var bench = Build.Obj("Bench", cards.transform);
        bench.AddComponent<CanvasGroup>();
        Build.Set(cards, "_swapCardsParent", bench.transform);
        var swapPanel = Build.Obj("SwapPanel", cards.transform, false);
        Build.Set(cards, "_swapCardParent", swapPanel);
        var swapCard = PlayerCard("SwapCard", swapPanel.transform);
        swapCard._isSwapCard = true;
        Build.Set(cards, "_swapCard", swapCard);
        Build.Button("Cancel", swapPanel.transform, "CANCEL", cards.CancelSwapPlayers);

        var filter = Build.Add<CardFilter>("Filter", cards.transform);
        filter._gridToFilter = (RectTransform)bench.transform;
        filter._filterLabel = Build.Label("Label", filter.transform).transform;
        Build.Button("Next", filter.transform, ">", () => filter.AdvanceFilter(true));
        Build.Button("Previous", filter.transform, "<", () => filter.AdvanceFilter(false));
        var sort = Build.Add<CardSort>("Sort", cards.transform);
        sort._gridToFilter = (RectTransform)bench.transform;
        sort._filterLabel = Build.Label("Label", sort.transform).transform;
        Build.Button("Next", sort.transform, ">", () => sort.AdvanceFilter(true));

        var stats = BuildUi.Add<UITeamStats>("TeamStats", cards.transform);
        stats._upColor = new Color(0f, 1f, 0f);
        stats._downColor = Color.red;
        Build.Button("AutoSelect", cards.transform, "AUTO SELECT", cards.onAutoPlayerSelect);
        BuildUi.Fill(cards);

        main.teamEditPrefab = TeamEditPrefab();
        UserTeamLogos(Game.colorSettings);
        return cards;
    }

    /// <summary>A player card: tapped for its menu (Info, Use), with its name, level, position, power, upgrade
    /// progress, rarity frames and the mask that dims it during a swap.</summary>
    static FePlayerCard PlayerCard(string name, Transform parent)
    {
        var card = Build.Add<FePlayerCard>(name, parent);
        var button = card.gameObject.AddComponent<Button>();
        button.targetGraphic = card.gameObject.AddComponent<Image>();
        button.onClick.AddListener(card.OnPressed);
        card._glowEffectObj = Build.Add<Image>("Glow", card.transform).gameObject;
        card._contextualMenuObj = Build.Obj("Menu", card.transform, false);
        card._infoBtnText = Build.Button("Info", card._contextualMenuObj.transform, "INFO", card.OnInfoPressed).GetComponentInChildren<Text>();
        var use = Build.Button("Use", card._contextualMenuObj.transform, "USE", card.OnUsePressed);
        card._useBtnObj = use.gameObject;
        card._useBtnText = use.GetComponentInChildren<Text>();
        return BuildUi.Fill(card);
    }

    /// <summary>The player info popup: the card, its front and back, Upgrade (with its cost), Use, Close, help and
    /// the league caps. Its animator's "appear" plays the level-up on the card back.</summary>
    static UIPlayerInfo BuildPlayerInfo(Transform parent)
    {
        var info = Build.Add<UIPlayerInfo>("PlayerInfoPopup", parent, false);
        info._fePlayerCard = PlayerCard("Card", info.transform);
        info._cardFront = CardFront(info.transform);
        info._cardBack = BuildUi.Add<CardBackController>("Back", info.transform);
        // The "+N" previews sit under the upgrade wrapper, which the card back hides when no upgrade is possible.
        foreach (var preview in new[] { info._cardBack._attackUpgradeValue, info._cardBack._defenceUpgradeValue, info._cardBack._healthUpgradeValue, info._cardBack._levelUpgrade })
            preview.transform.SetParent(info._cardBack._upgradeWrapper.transform, false);
        info._cardBack.gameObject.AddComponent<Button>();
        foreach (var boost in new[] { info._cardBack._healthBoostIndicator, info._cardBack._attackBoostIndicator, info._cardBack._defenseBoostIndicator })
            Build.Label("Text", boost.transform);
        Build.Button("BoostInfo", info._cardBack.transform, "?", info._cardBack.OpenBoostInfoPanel);

        var upgrade = Build.Button("Upgrade", info.transform);
        info._upgradeButtonObj = upgrade.gameObject;
        info._upgradeLabel = Build.Label("Label", upgrade.transform);
        Build.Label("Cost", upgrade.transform);
        info._useButtonObj = Build.Button("Use", info.transform, "USE").gameObject;
        info._closeButtonObj = Build.Button("Close", info.transform, "CLOSE", info.Hide).gameObject;
        Build.Button("Help", info.transform, "?", info.DidTapOnHelpButton);
        Build.Button("LevelInfo", info.transform, "LEVEL CAP", info.DidTapOnLevelInfoButton);
        info._cardAnimation = info.gameObject.AddComponent<Animator>();
        Build.Set(info, "_objectTweenMovement", info.gameObject.AddComponent<RewardMovement>());
        var levelUp = info.gameObject.AddComponent<LevelUpAnimator>();
        levelUp.Card = info._cardBack;
        levelUp.CardPopUp = info.gameObject;
        foreach (var step in new[] { "LevelUp", "StatsUp", "BoostUp" }) AnimationEvents.Register("appear", 0.5f, step);
        return BuildUi.Fill(info);
    }

    /// <summary>The card's front face: border, highlights, arena, rarity frame and gem as images, the names and the
    /// level as texts, and a blank frame and arena per rarity.</summary>
    static CardFrontController CardFront(Transform parent)
    {
        var front = Build.Add<CardFrontController>("Front", parent);
        front._cardBorder = Build.Add<Image>("Border", front.transform).gameObject;
        front._colorHightlights = Build.Add<Image>("Highlights", front.transform).gameObject;
        front._arenaBackground = Build.Add<Image>("Arena", front.transform).gameObject;
        front._rarityFrame = Build.Add<Image>("RarityFrame", front.transform).gameObject;
        front._gemIcon = Build.Add<Image>("Gem", front.transform).gameObject;
        front._firstName = Build.Label("FirstName", front.transform).gameObject;
        front._lastName = Build.Label("LastName", front.transform).gameObject;
        front._levelNumber = Build.Label("Level", front.transform).gameObject;
        front._rarityFrames = new List<Sprite>();
        front._arenas = new List<Sprite>();
        for (int rarity = 0; rarity < 4; rarity++)
        {
            front._rarityFrames.Add(Resources.Load<Sprite>("RarityFrame" + rarity));
            front._arenas.Add(Resources.Load<Sprite>("Arena" + rarity));
        }
        return BuildUi.Fill(front);
    }

    /// <summary>Stands in for a logo or colour swatch whose On Click passes its index to the panel.</summary>
    class TeamEditChoice : MonoBehaviour
    {
        public UITeamEdit _edit;
        public int _index;
        public bool _isLogo;
        public void Pick() { if (_isLogo) _edit.SelectLogo(_index); else _edit.SelectColor(_index); }
    }

    /// <summary>The team create/edit panel: title, name and its input, a warning line, the logos and colours to pick
    /// from, Confirm and Cancel.</summary>
    static GameObject TeamEditPrefab()
    {
        using (Engine.Prefabs())
        {
            var edit = Build.Add<UITeamEdit>("TeamEdit", null);
            edit._panelTitle = Build.Label("Title", edit.transform);
            edit._teamName = Build.Label("TeamName", edit.transform);
            edit._teamNameInput = Build.Add<InputField>("NameInput", edit.transform);
            edit._teamNameInput.onValueChanged.AddListener(edit.UpdateTeamName);
            edit._warningMsg = Build.Label("Warning", edit.transform);
            edit._currentLogo = Build.Obj("Logos", edit.transform);
            edit._colorPanel = Build.Obj("Colors", edit.transform);
            for (int i = 0; i < PaletteSize; i++)
            {
                edit._logos.Add(Choice("Logo" + i, edit._currentLogo.transform, edit, i, true));
                edit._colors.Add(Choice("Color" + i, edit._colorPanel.transform, edit, i, false));
            }
            edit._confirm = Build.Button("Confirm", edit.transform, "CONFIRM", edit.Confirm);
            edit._cancel = Build.Button("Cancel", edit.transform, "CANCEL", edit.Cancel);
            return BuildUi.Fill(edit).gameObject;
        }
    }

    static Button Choice(string name, Transform parent, UITeamEdit edit, int index, bool isLogo)
    {
        var choice = Build.Add<TeamEditChoice>(name, parent);
        choice._edit = edit;
        choice._index = index;
        choice._isLogo = isLogo;
        var button = choice.gameObject.AddComponent<Button>();
        button.targetGraphic = choice.gameObject.AddComponent<Image>();
        button.onClick.AddListener(choice.Pick);
        return button;
    }

    const int PaletteSize = 3;

    /// <summary>The user team's logos in the colour settings, blank as the art is missing (its colours come with
    /// the palette). The Game hub outlives the Main scene, so they are added once.</summary>
    static void UserTeamLogos(PlayerModelColorSettings colors)
    {
        for (int i = colors._userLogos.Count; i < PaletteSize; i++) colors._userLogos.Add(Resources.Load<Texture>("UserLogo" + i));
    }
}
