// The Board scene: the match. Hockey with its rink (battle zones, the puck, the CPU players' models), the user's
// and the CPU's cards, the health and puck meters, the scoreboard, rink meter, goal lights, effect pop-ups, the three
// minigames and the game over screen, on top of the board part (Scenes.BuildBoardPart), whose metagame is Hockey.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The CPU's skaters by zone (two zones: the neutral zone and the attacking zone, mirrored for the user's end).
    static readonly PlayerInfo.ePosType[] Forwards = { PlayerInfo.ePosType.C, PlayerInfo.ePosType.LW, PlayerInfo.ePosType.RW };
    static readonly PlayerInfo.ePosType[] Defense = { PlayerInfo.ePosType.LD, PlayerInfo.ePosType.RD };

    static void BuildBoard()
    {
        var canvas = Build.Add<Canvas>("Board").transform;
        var hockey = BuildUi.Add<Hockey>("Hockey", canvas, false, "_scoreboard", "_rinkMeter", "_gameOverScreen");
        hockey._objectivesController = Build.Add<ObjectivesController>("Objectives", canvas);
        hockey._uiMessage = BuildUi.Add<UIMessage>("Message", canvas);
        hockey._effectPopup = Popup("EffectPopup", canvas);
        hockey._effectPopupFullScreen = Popup("EffectPopupFullScreen", canvas);
        hockey._goalLights = BuildUi.Add<GoalLights>("GoalLights", canvas);
        hockey._stadiumColorSetter = BuildUi.Add<StadiumColorsSetter>("Stadium", canvas);
        hockey._battleZones.Add(Zone(Hockey.CENTER, Forwards));
        hockey._battleZones.Add(Zone(Hockey.BLUE_LINE, Defense));

        // The cards: the CPU's five skaters (tapped to target), the user's five (tapped for their power-up),
        // the team's health and the puck meter.
        // Laid out around the board (centred on the canvas), so no card lies over a gem: the rink view above it, where
        // the CPU's cards follow their players, and the user's cards below it.
        var rinkView = (RectTransform)hockey._rinkViewTransform;
        rinkView.localPosition = new Vector3(0f, 650f, 0f);
        rinkView.sizeDelta = new Vector2(700f, 300f);
        var cpuCards = (RectTransform)hockey._cpuCardParent;
        cpuCards.localPosition = rinkView.localPosition;
        foreach (var pos in new[] { PlayerInfo.ePosType.C, PlayerInfo.ePosType.LW, PlayerInfo.ePosType.RW, PlayerInfo.ePosType.LD, PlayerInfo.ePosType.RD })
        {
            var card = Card("Cpu" + pos, cpuCards, pos, false, hockey._cpuModelsParent);
            var tap = card.gameObject.AddComponent<Button>();
            tap.targetGraphic = card.gameObject.AddComponent<Image>();
            tap.onClick.AddListener(card.OnTapped);
            card.transform.localPosition = new Vector3(120f * hockey._cpuPlayerCards.Count - 240f, 0f, 0f);
            hockey._cpuPlayerCards.Add(card);
        }
        var userCards = Build.Obj("UserCards", canvas).transform;
        userCards.localPosition = new Vector3(0f, -600f, 0f);
        foreach (var pos in new[] { PlayerInfo.ePosType.C, PlayerInfo.ePosType.LW, PlayerInfo.ePosType.RW, PlayerInfo.ePosType.LD, PlayerInfo.ePosType.RD })
        {
            var card = PowerupCard("User" + pos, userCards, pos);
            card.transform.localPosition = new Vector3(120f * hockey._userPlayerCards.Count - 240f, 0f, 0f);
            hockey._userPlayerCards.Add(card);
        }
        hockey._userHealthCard = Card("Health", canvas, PlayerInfo.ePosType.G, true, null);
        hockey._userHealthCard.transform.localPosition = new Vector3(-300f, -750f, 0f);
        hockey._puckCooldownCard = PowerupCard("PuckMeter", canvas, PlayerInfo.ePosType.C);
        hockey._puckCooldownCard.transform.localPosition = new Vector3(300f, -750f, 0f);
        hockey._puckCooldownCard._playerInfo._gemType = eGemType.Puck;

        hockey._scoreboard = BuildUi.Add<Scoreboard>("Scoreboard", canvas);
        Build.Set(hockey._scoreboard, "_objectivesController", hockey._objectivesController);
        for (int i = 0; i < 5; i++)
        {
            hockey._scoreboard.playerScoresText[i] = Build.Label("Home" + i, hockey._scoreboard.transform);
            hockey._scoreboard.opponentScorestext[i] = Build.Label("Away" + i, hockey._scoreboard.transform);
        }
        var objectives = new List<ObjectiveFeedback>();
        for (int i = 0; i < 3; i++)
        {
            // A slot's count shows when its ObjectiveAdd clip ends (BoardMinigames registers the clip's event).
            var slot = BuildUi.Add<ObjectiveFeedback>("Objective", hockey._objectivesController.transform);
            slot.gameObject.AddComponent<Animation>();
            Build.Set(slot, "_objectivesController", hockey._objectivesController);
            objectives.Add(slot);
        }
        Build.Set(hockey._objectivesController, "Objectives", objectives);
        hockey._rinkMeter = BuildUi.Add<RinkMeter>("RinkMeter", canvas);
        hockey._gameOverScreen = GameOver(canvas);
        hockey._goalieModelCustomizers_Cpu = new List<PlayerModelCustomizer> { Model("CpuGoalie", hockey._metaGameActors.transform).GetComponent<PlayerModelCustomizer>() };
        hockey._goalieModelCustomizer_User = Model("UserGoalie", hockey._metaGameActors.transform).GetComponent<PlayerModelCustomizer>();
        hockey._crowdAmbienceAudio.Add((AudioClip)BuildUi.Asset(typeof(AudioClip), "CrowdAmbience"));
        hockey._rinkViewCam.targetTexture = new RenderTexture(512, 512, 16, RenderTextureFormat.ARGB32);
        BoardMinigames(hockey, canvas);
        BoardTutorial(hockey, canvas);

        var board = BuildBoardPart(canvas);
        board._metagame = hockey;
        Build.Wire(hockey.gameObject);
        hockey.gameObject.SetActive(true);
    }

    /// <summary>Where the tutorial's manager (TutorialManager, with its Tutorial Master data) goes in the Board
    /// scene; the tutorial's own builder fills it.</summary>
    static void BoardTutorial(Hockey hockey, Transform canvas)
    {
        BoardTutorialParts(hockey, canvas);
    }

    /// <summary>An effect pop-up: its text, in a (blank) font whose material takes the glow colour, and its animator.</summary>
    static EffectPopUp Popup(string name, Transform canvas)
    {
        var popup = BuildUi.Add<EffectPopUp>(name, canvas);
        popup.GetComponentInChildren<TMPro.TextMeshProUGUI>().font = (TMPro.TMP_FontAsset)BuildUi.Asset(typeof(TMPro.TMP_FontAsset), "PopupFont");
        return popup;
    }

    static BattleZone Zone(float z, PlayerInfo.ePosType[] players)
    {
        var zone = new BattleZone { zPos = z };
        for (int i = 0; i < players.Length; i++)
            zone._players.Add(new BattlePlayerInfo { _pos = players[i], _localPos = new Vector3(2f * i - players.Length + 1, 0f, 0f) });
        return zone;
    }

    /// <summary>A card in the match: its texts, bars, icons and blocked marks; a CPU card has a player model.</summary>
    static PlayerCard Card(string name, Transform parent, PlayerInfo.ePosType pos, bool human, Transform models)
    {
        var card = Build.Add<PlayerCard>(name, parent, false);
        card._isHuman = human;
        card._playerInfo = new PlayerInfo { _posType = pos, currentPosType = pos };
        card._damageSfx = new List<AudioClip>();
        if (models != null) card._modelObj = Model(name + "Model", models);
        // A CPU card's animator is its model's; the damage effect (art) is left out: the turn waits while it shows,
        // and nothing here would end it.
        BuildUi.Fill(card, "_animator", "_damageFx");
        foreach (var slider in new[] { card._healthSlider, card._healthAnimatedSlider, card._powerupCoolDownSlider })
            slider.fillRect = Build.Add<Image>("Fill", slider.transform).rectTransform;
        card.gameObject.SetActive(true);
        return card;
    }

    static PlayerCard PowerupCard(string name, Transform parent, PlayerInfo.ePosType pos)
    {
        var card = Card(name, parent, pos, true, null);
        Build.Button("Powerup", card.transform, null, card.OnPowerupTapped);
        return card;
    }

    /// <summary>A player's 3D model: the heads, hair and beards the customiser picks from, and its animator.</summary>
    static GameObject Model(string name, Transform parent)
    {
        var model = Build.Add<PlayerModelCustomizer>(name, parent);
        foreach (var (list, part, count) in new[] { (model._heads, "Head", 3), (model._hairs, "Hair", 4), (model._beards, "Beard", 3) })
            for (int i = 1; i <= count; i++) list.Add(Build.Add<SkinnedMeshRenderer>(part + i, model.transform).gameObject);
        model.gameObject.AddComponent<Animator>();
        return model.gameObject;
    }

    /// <summary>The game over screen: the result and box score, the rewards flying to a top strip of its own, the
    /// objectives' results, the locker promise's reveal, and the button back to the home screen.</summary>
    static GameOverScreen GameOver(Transform canvas)
    {
        var screen = BuildUi.Add<GameOverScreen>("GameOver", canvas, false);
        foreach (var reward in new[] { screen.instanceCoinsReward, screen.instanceGemsReward, screen.instanceXpReward, screen.lockerReward })
            reward.AddComponent<Animation>();
        screen._resultsScreen = BuildUi.Add<ResultScreen>("Results", screen.transform);
        var rewards = BuildUi.Add<IncentivesRewardVisualizer>("Objectives", screen.transform, false);
        Build.Set(rewards, "incentiveSlot", BuildUi.Add<UIIncentiveRewardSlots>("IncentiveSlot", rewards.transform).gameObject);
        using (Engine.Prefabs())
        {
            var result = BuildUi.Add<UIIncentiveResult>("IncentiveResult", null);
            result.gameObject.AddComponent<Animator>();
            Build.Set(rewards, "incentivePrefab", result.gameObject);
        }
        rewards.gameObject.SetActive(true);
        screen.incentivesRewardVisualizer = rewards;
        screen.rewardMovement = BuildUi.Add<RewardMovement>("RewardMovement", screen.transform);
        var chest = screen._chestOpenScreen = BuildUi.Add<UIChestOpenScreen>("ChestOpen", canvas, false);
        Build.Set(chest, "_gacha", Gacha(chest.transform));
        Build.Set(chest, "_rewardCard", RewardCard(chest.transform));
        Build.Set(chest, "_objectTweenMovement", Build.Add<RewardMovement>("Movement", chest.transform));
        chest.pendingProduct = BuildUi.Add<PendingPurchasedProduct>("PendingProduct", chest.transform);
        Build.Set(screen, "topStrip", TopStrip(canvas));
        Build.Button("Continue", screen.transform, "CONTINUE", screen.OnDismiss);
        return screen;
    }

}

public static partial class Scenes
{
    /// <summary>The Main scene's parts of playing a league game: the pre-game lineup, the league map's playoff parts
    /// and the story dialogue the playoffs speak through.</summary>
    public static void MatchParts(MainScreen main, Transform canvas)
    {
        LineupParts(main._feLineup);
        using (Engine.Prefabs()) MapPlayoffParts(Game.mapScheduleManager._mapPrefab.GetComponent<MapSchedule>());
        var story = Build.Add<DialogueController>("StoryDialogue", canvas);
        story.SearchForStoryManager = true;
        story.Dialogue = Build.Obj("Dialogue", story.transform, false);
        story.TitleText = Build.Label("Title", story.Dialogue.transform);
        story.BodyText = Build.Label("Body", story.Dialogue.transform);
        story.ButtonLabel = Build.Label("Label", Build.Button("Next", story.Dialogue.transform, null, story.DidClickButtonAction).transform);
    }

    /// <summary>The pre-game lineup's parts: the two lineups with their card prefab, the next game's info, and the
    /// Play button that starts the match.</summary>
    static void LineupParts(FeLineup lineup)
    {
        using (Engine.Prefabs())
        {
            var card = BuildUi.Add<FePlayerCard>("MatchUpCard", null);
            card._glowEffectObj.AddComponent<Image>();
            card._specPower.AddComponent<Image>();
            Build.Set(lineup, "_matchUpCardPrefab", card.gameObject);
        }
        lineup._uiGameInfo = BuildUi.Add<UIGameInfo>("GameInfo", lineup.transform, true, "_logo", "_oppLogo", "_userPanel", "_oppPanel", "_userLine", "_oppLine");
        Build.Button("Play", lineup.transform, "PLAY", lineup.OnPlayPressed);
    }
}

public static partial class Scenes
{
    /// <summary>The league map's playoff parts (inside the Map prefab): a playoff game marker like a season game's, a
    /// loss mark and a slot on the playoff track.</summary>
    public static void MapPlayoffParts(MapSchedule map)
    {
        map._playoffPrefab = BuildUi.Add<MapGame>("PlayoffGame", null, true, "_teamLogo").gameObject;
        map._playoffLossPrefab = Build.Add<Image>("PlayoffLoss").gameObject;
        Build.Add<Image>("LoseIcon", map._playoffLossPrefab.transform);
        map._playoffGameSlotPrefab = Build.Add<Image>("PlayoffGameSlot").gameObject;
    }

    /// <summary>The colour settings' palette, set in the Game hub's inspector and not shipped: a few skin, hair, eye
    /// and jersey colours and the user's team colours (indices into the jersey colours), the plainest that works.</summary>
    public static void Palette(PlayerModelColorSettings colors)
    {
        colors._skinTones = new List<Color> { new Color(1f, 0.87f, 0.77f), new Color(0.87f, 0.69f, 0.55f), new Color(0.55f, 0.38f, 0.26f) };
        colors._hairColors = new List<Color> { Color.black, new Color(0.4f, 0.26f, 0.13f), new Color(0.9f, 0.8f, 0.5f), new Color(0.6f, 0.2f, 0.1f) };
        colors._eyeColors = new List<Color> { new Color(0.3f, 0.2f, 0.1f), Color.blue, new Color(0f, 1f, 0f) };
        colors._jerseyColors = new List<Color> { Color.white, Color.red, Color.blue, new Color(0f, 1f, 0f), Color.black };
        for (int i = 0; i < colors._jerseyColors.Count; i++)
            colors._userColorInfo.Add(new TeamColorInfo { _idTeam = i, _jerseyPrimary = i, _logoPrimary = i, _logo3 = i });
    }
}
