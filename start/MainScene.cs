// The Main scene: the home screen (top strip, league map, next game, lockers), the five screens side by side under
// the bottom menu, the popups MainScreen hides on enable, and the prefabs the map and the tutorial instantiate.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    static void BuildMain()
    {
        var canvas = Build.Add<Canvas>("Main");
        var main = canvas.gameObject.AddComponent<MainScreen>();
        canvas.gameObject.AddComponent<SwipeController>();
        var container = Build.Obj("Container", canvas.transform).transform;
        Build.Set(main, "_container", container);
        main._tutManager = Game.tutManager;
        MainPrefabs(main);

        // The five screens, side by side under one parent: store, cards, home, social, challenges.
        var screens = Build.Obj("Screens", canvas.transform);
        var store = StoreScreen(screens.transform);
        var cards = BuildCards(main, screens.transform);
        var home = Build.Obj("Home", screens.transform);
        var social = BuildSocial(screens.transform);
        var challenges = BuildChallenges(screens.transform);
        main._cardsScreen = cards;
        main._tabOfSocialScreen = social;

        // Home: the league's name and map, the next game, the lockers and the play button.
        main._leagueName = Build.Label("LeagueName", home.transform);
        Game.mapScheduleManager._mapContainer = Build.Obj("MapContainer", home.transform).transform;
        // The team logos and panel colours come from the colour settings' palette, which is not shipped; they are left out.
        Build.Set(main, "_gameInfo", BuildUi.Add<UIGameInfo>("NextGame", home.transform, true, "_logo", "_oppLogo", "_userPanel", "_oppPanel", "_userLine", "_oppLine"));
        HomeLockers(main, home.transform);
        Build.Button("Play", home.transform, "PLAY", main.OnPlayPressed);
        BuildUi.Add<UINewsViewer>("News", home.transform);

        var strip = TopStrip(canvas.transform);
        Build.Set(main, "_topStrip", strip);

        // The bottom menu: a button per screen, each with its icon, name and selected marker.
        var menu = Build.Add<BottomMenu>("BottomMenu", canvas.transform);
        menu._screensParent = screens;
        menu._shopScreen = store.gameObject;
        menu._cardsScreen = cards.gameObject;
        menu._nextGameScreen = home;
        menu._socialScreen = social;
        menu._tropiesScreen = challenges;
        menu._storeManager = store;
        menu._shopTooltip = BuildUi.Add<ToolTip>("ShopTooltip", menu.transform);
        menu._shopTooltip.gameObject.AddComponent<Animation>();
        string[] names = { "STORE", "CARDS", "HOME", "SOCIAL", "CHALLENGES" };
        for (int i = 0; i < names.Length; i++)
        {
            int index = i;
            var button = Build.Button(names[i], menu.transform, null, () => menu.MoveToScreen(index));
            Build.Obj("Icon", button.transform);
            menu._names.Add(Build.Label("Name", button.transform, names[i]));
            menu._active.Add(Build.Obj("Selected", button.transform));
            menu._buttons.Add((RectTransform)button.transform);
        }
        BuildUi.Fill(menu);
        strip._bottomMenu = menu;
        main._bottomMenu = menu;

        // The popups, hidden until called.
        main._feLineup = BuildUi.Add<FeLineup>("Lineup", canvas.transform, false);
        Build.Set(main._feLineup, "_eventsController", BuildUi.Add<EventInfoController>("EventInfo", main._feLineup.transform));
        MatchParts(main, canvas.transform);
        RewardScreens(main, canvas.transform, store);
        main._playerInfoPopup = BuildPlayerInfo(container);
        var playoffWin = BuildUi.Add<UIPlayoffWin>("PlayoffWin", canvas.transform, false);
        playoffWin.gameObject.AddComponent<Button>();
        main._playoffWinScreen = playoffWin.gameObject;
        BuildMainSocial(main, canvas.transform);
        MainTutorial(main);
    }

    /// <summary>The prefabs: a league map with its game markers and lines, the popup.</summary>
    static void MainPrefabs(MainScreen main)
    {
        using (Engine.Prefabs())
        {
            var maps = Game.mapScheduleManager;
            maps._mapPrefab = BuildUi.Add<MapSchedule>("Map", null).gameObject;
            maps._mapGamePrefab = BuildUi.Add<MapGame>("MapGame", null, true, "_teamLogo").gameObject;
            maps._pendingLinePrefab = Build.Add<UIMeshLine>("PendingLine").gameObject;

            var popup = BuildUi.Add<Modal>("PopupWindow", null);
            popup.gameObject.AddComponent<Animation>();
            // The window's "Close" clip ends with its Close event, which hides the window.
            popup.gameObject.AddComponent<SelfHide>();
            UnityEngine.Events.UnityAction[] presses = { popup.Cancel, popup.Confirm, popup.Hide };
            foreach (var (name, i) in new[] { ("Cancel", 0), ("Confirm", 1), ("Close", 2) }) popup._buttons.Add(Build.Button(name, popup.transform, name, presses[i]).gameObject);
            main.popupWindowPrefab = popup.gameObject;
        }
    }

    /// <summary>The top strip: coins, gems and the xp bar of the league.</summary>
    static UITopStrip TopStrip(Transform parent)
    {
        var strip = BuildUi.Add<UITopStrip>("TopStrip", parent);
        Build.Set(strip, "coinCashObject", Cash<UpdatableCash>("Coins", strip.transform, CashType.Coins));
        Build.Set(strip, "gemCashObject", Cash<UpdatableCash>("Gems", strip.transform, CashType.Gems));
        Build.Set(strip, "xpCashObject", Cash<UpdatableCashSlider>("Xp", strip.transform, CashType.XP));
        Build.Set(strip, "addIconObjects", new List<GameObject>());
        Build.Set(strip, "sreensWithTopStripRevealed", new List<GameObject>());
        return strip;
    }

    /// <summary>One amount of the top strip: its label and icon, of the given currency.</summary>
    static T Cash<T>(string name, Transform parent, CashType type) where T : UpdatableCash
    {
        var cash = BuildUi.Add<T>(name, parent);
        Build.Set(cash, "cashType", type);
        return cash;
    }
}
