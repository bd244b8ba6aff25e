// The Main scene's social parts: the Social screen (the leaderboard tabs, the team viewer, invite and find friends),
// the inbox button of the top strip, the news and messages panel, the settings menu with the debug menu; and, for
// the Preloader, the settings of the services Game holds (the inbox's repository) and the
// typed commands that stand for the outside world (a link opened, a push message, the app paused and resumed).
using System.Collections.Generic;
using Firebase.DynamicLinks;
using Firebase.Messaging;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Stands in for an inspector On Click entry that calls GameObject.SetActive on another object.</summary>
    class Panel : MonoBehaviour
    {
        public GameObject target;
        public void Open() { target.SetActive(true); }
        public void Close() { target.SetActive(false); }
    }

    static Panel PanelButtons(GameObject target, Transform openParent, string open, Transform closeParent, string close)
    {
        var panel = Build.Obj(target.name + "Switch", closeParent).AddComponent<Panel>();
        panel.target = target;
        if (open != null) Build.Button(open, openParent, open.ToUpper(), panel.Open);
        if (close != null) Build.Button(close, closeParent, close.ToUpper(), panel.Close);
        return panel;
    }

    /// <summary>Bottom-menu screen 3: three tabs (global, regional, friends), each with its panel and grid.</summary>
    static GameObject BuildSocial(Transform screens)
    {
        var social = Build.Obj("Social", screens, false);
        var tabs = social.AddComponent<TabController>();
        string[] names = { "Global", "Regional", "Friends" };
        for (int i = 0; i < names.Length; i++)
        {
            int index = i;
            var tab = Build.Button(names[i] + "Tab", social.transform, names[i].ToUpper(), () => tabs.TabClick(index));
            tab.gameObject.AddComponent<TabItem>();
            tabs.TabItems.Add(tab.gameObject);
            var panel = Build.Obj(names[i] + "Panel", social.transform, false);
            Build.Obj("LeaderboardGrid", panel.transform);
            tabs.PanelItems.Add(panel);
        }
        Build.Button("Invite", social.transform, "INVITE", tabs.FriendInviteClick);
        Build.Button("FindFriends", social.transform, "FIND FRIENDS", tabs.FriendFindClick);

        var viewer = BuildUi.Add<LeaderboardEntryViewer>("TeamViewer", social.transform, false);
        foreach (var pos in new[] { PlayerInfo.ePosType.LW, PlayerInfo.ePosType.C, PlayerInfo.ePosType.RW,
                                     PlayerInfo.ePosType.LD, PlayerInfo.ePosType.RD, PlayerInfo.ePosType.G })
        {
            var card = BuildUi.Add<FePlayerCard>(pos.ToString(), viewer.transform);
            card._glowEffectObj.AddComponent<Image>();
            card.gameObject.AddComponent<Animation>();
            card._pos = pos;
            viewer._lineupCards.Add(card);
        }
        Build.Button("Close", viewer.transform, "CLOSE", viewer.Hide);
        tabs.LbEntryViewer = viewer;

        using (Engine.Prefabs())
        {
            var row = Build.Add<LeaderboardRow>("LeaderboardRow");
            foreach (var text in new[] { "Rank", "PlayerName", "TrophyCount" }) Build.Label(text, row.transform);
            Build.Add<Image>("Logo", row.transform);
            Build.Add<Image>("TrophyIcon", row.transform);
            Build.Button("Open", row.transform, null, row.onPress);
            tabs.LeaderboardEntryPrefab = row.gameObject;
        }
        return social;
    }

    /// <summary>The inbox button with its badge, the settings button of the next game panel, and the prefabs
    /// MainScreen instantiates: the news and messages panel, the settings menu.</summary>
    static void BuildMainSocial(MainScreen main, Transform canvas)
    {
        var inbox = Build.Add<UITopBarNotifications>("Inbox", canvas, false);
        Build.Button("Open", inbox.transform, "MESSAGES");
        inbox.notification = Build.Obj("Badge", inbox.transform);
        Build.Label("Count", inbox.notification.transform);
        inbox.gameObject.SetActive(true);

        var gameInfo = main.gameinfo;
        Build.Button("Settings", gameInfo.transform, "SETTINGS", gameInfo.DidClickSettingsButton);

        using (Engine.Prefabs())
        {
            main.newsAndMessagesPrefab = NewsAndMessagesPrefab();
            main.settingsMenuPrefab = SettingsPrefab();
        }
    }

    static GameObject NewsAndMessagesPrefab()
    {
        var messages = BuildUi.Add<UIMessages>("NewsAndMessages", null, true, "messagePopup", "notificationIcon", "CheckForNewButton");
        messages.messageContainer = Build.Obj("MessageList", messages.transform);
        messages.notificationIcon = Build.Obj("NewIcon", messages.transform);
        messages.CheckForNewButton = Build.Button("CheckForNew", messages.transform, "CHECK").gameObject;
        for (int i = 0; i < 3; i++) messages.senderImages.Add((Texture)Resources.Load("Sender" + i));
        PanelButtons(messages.gameObject, null, null, messages.transform, "Close");

        var popup = BuildUi.Add<UIMessagePopup>("MessagePopup", messages.transform, false, "link");
        popup.link = Build.Button("Link", popup.transform, "", popup.OpenUrl).gameObject;
        PanelButtons(popup.gameObject, null, null, popup.transform, "Close");
        messages.messagePopup = popup;

        var preview = BuildUi.Add<UIMessagePreview>("MessagePreview", null);
        preview.gameObject.AddComponent<Button>().targetGraphic = preview.gameObject.AddComponent<Image>();
        messages.messagePreviewPrefab = preview.gameObject;

        var news = Build.Add<NewsBrowserController>("News", messages.transform, false);
        news.rectReference = (RectTransform)news.transform;
        Build.Set(news, "baseDomainProd", "file://" + System.IO.Path.Combine(Application.streamingAssetsPath, "news"));
        PanelButtons(news.gameObject, messages.transform, "NewsTab", news.transform, "Back");
        return messages.gameObject;
    }

    static GameObject SettingsPrefab()
    {
        var settings = Build.Add<SettingsMenu>("Settings");
        UnityEngine.Events.UnityAction[] calls = { settings.DidTapOnSoundsButton, settings.DidTapOnMusicButton,
            settings.DidTapLanguageToggle, settings.DidTapOnFacebookButton, settings.DidTapOnGameCenterButton,
            settings.DidTapOnGooglePlayGamesButton };
        string[] fields = { "_SoundsButtonText", "_MusicButtonText", "_languageButtonText", "FacebookButtonText",
            "GameCenterButtonText", "GooglePlayGamesButtonText" };
        string[] names = { "Sounds", "Music", "Language", "Facebook", "GameCenter", "GooglePlay" };
        for (int i = 0; i < names.Length; i++)
        {
            var button = Build.Button(names[i], settings.transform, "", calls[i]);
            Build.Set(settings, fields[i], button.GetComponentInChildren<Text>());
            if (names[i] == "GameCenter") Build.Set(settings, "gameCenterButton", button.gameObject);
            if (names[i] == "GooglePlay") Build.Set(settings, "googlePlayGamesButton", button.gameObject);
        }
        Build.Button("TeamName", settings.transform, "TEAM NAME", settings.DidTapTeamNameButton);
        Build.Button("Help", settings.transform, "HELP", settings.DidTapGameHelp);
        Build.Button("Credits", settings.transform, "CREDITS", settings.DidTapCreditsButton);
        Build.Button("Terms", settings.transform, "TERMS OF USE", settings.DidTapOnTermOfUseButton);
        Build.Button("Reset", settings.transform, "RESET", settings.DidTapResetButton);
        Build.Set(settings, "debugButton", Build.Button("Debug", settings.transform, "DEBUG", settings.DidTapOnDebugButton).gameObject);
        Build.Button("Close", settings.transform, "CLOSE", settings.Hide);
        var debug = Build.Add<DebugMenu>("DebugMenu", settings.transform, false);
        Build.Set(debug, "skin", Resources.Load<GUISkin>("DebugSkin"));
        Build.Set(settings, "debugMenu", debug);
        BuildUi.Fill(settings);
        return settings.gameObject;
    }

    /// <summary>For the Preloader: where the inbox's repository answers from (one file on this machine that holds
    /// both the refs and the messages: the part after '?' is the query, which a file does not read), and the typed
    /// commands that stand for the outside world.</summary>
    static void SocialServices(Game game)
    {
        var prismic = game._prismicManager;
        prismic.protocol = "file://";
        prismic.repoUrl = System.IO.Path.Combine(Application.streamingAssetsPath, "prismic", "inbox.json");
        prismic.apiVersion = "?api=v2";
        prismic.repoName = "inbox";
        // Unity's serializer gives a scene script's [Serializable] class fields an empty object.
        Build.Set(prismic, "_root", new ApiRoot());
        Build.Set(prismic, "_inboxUnprocessed", new InboxMessages());

        TextScreen.Commands["link"] = DynamicLinks.Receive;
        TextScreen.Commands["push"] = body => FirebaseMessaging.Receive("server", "typed", body);
        TextScreen.Commands["pause"] = rest => Pause(true);
        TextScreen.Commands["resume"] = rest => Pause(false);
        TextScreen.Commands["alert"] = rest => NativeShare.PressAlertButton();
    }

    static void Pause(bool paused)
    {
        foreach (var root in new List<GameObject>(Engine.Roots()))
            root.BroadcastMessage("OnApplicationPause", paused, SendMessageOptions.DontRequireReceiver);
    }
}
