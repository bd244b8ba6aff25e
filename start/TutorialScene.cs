// The tutorial's parts of the scenes: in Main the story panel prefab (TutController with its TutEvents) that
// MainScreen instantiates; in Board the tutorial match (TutorialManager with its dialogue box, highlighter and the
// Tutorial Master frames as the scene sets them), the first-time hints (FTUE with its panel) and the highlight marks.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Main: the story panel prefab, a text dialogue and an image dialogue, each with its Next button, the
    /// focus wrapper that holds a highlighted target, the pointer, and the full-screen Next for a target with no button.</summary>
    static void MainTutorial(MainScreen main)
    {
        using (Engine.Prefabs())
            Game.Tutorial.tutControllerPrefab = StoryPanel(null).gameObject;

        // What the first card story finds: the bench and the swap card by their tags, the player info popup by its
        // name in the container.
        main._cardsScreen.transform.Find("Bench").tag = "FIRST_TIME_CARD_SWAP_COLLECTION";
        main._cardsScreen.transform.Find("SwapPanel/SwapCard").tag = "FIRST_TIME_CARD_SWAP_CONTAINER";
        main._playerInfoPopup.transform.SetParent(main.Container, false);
        main._playerInfoPopup.name = "PlayerInfoPopup";
    }

    static TutController StoryPanel(Transform parent)
    {
        var root = Build.Obj("TutController", parent);
        var tut = root.AddComponent<TutController>();
        tut._events = root.AddComponent<TutEvents>();
        tut.background = root.AddComponent<Image>();
        tut.nextButton = Build.Button("NextButton", root.transform, null, tut.NextPanel);
        tut.nextButton.enabled = false;
        tut.focusWrapper = Build.Obj("FocusWrapper", root.transform).transform;
        tut._events.highlightWrapper = tut.focusWrapper.gameObject;
        tut.pointer = Build.Add<PointerController>("Pointer", root.transform, false).gameObject;

        tut.storyPanel = Build.Obj("StoryPanel", root.transform, false);
        var story = Build.Obj("StoryDialogue", tut.storyPanel.transform, false);
        tut.storyDialogue = (RectTransform)story.transform;
        tut.storyText = Build.Label("StoryText", story.transform);
        tut.nextFrameButton = Build.Button("NextFrameButton", story.transform);
        tut.buttonLabel = Build.Label("ButtonLabel", tut.nextFrameButton.transform);

        var image = Build.Obj("ImageDialogue", tut.storyPanel.transform, false);
        tut.imageDialogue = (RectTransform)image.transform;
        tut.imageTitle = Build.Label("ImageTitle", image.transform);
        tut.image = Build.Add<Image>("Image", image.transform);
        tut.imageCaption = Build.Label("ImageCaption", image.transform);
        tut.imageBody = Build.Label("ImageBody", image.transform);
        tut.cancelButton = Build.Button("CancelButton", image.transform, "Cancel", tut.EndStory).gameObject;
        tut.imageNextLabel = Build.Label("Label", Build.Button("ImageNextButton", image.transform, null, tut.NextPanel).transform);
        return tut;
    }

    // The Tutorial Master frames of the two tutorial matches, as the scene's TutorialMasterScript holds them: name,
    // text key, and whether the coach's dialogue box shows it (the others are highlights, forced moves and minigames).
    // A frame left by its Next goes on to the one after it: the match lessons lead on to the attack lesson and the shot.
    static readonly string[][] OffenceFrames =
    {
        new[] { "Intro 1", "M" }, new[] { "Intro 5", "M" }, new[] { "Intro 6", "M" }, new[] { "Intro 7", "M" }, new[] { "Intro 8", "M" },
        new[] { "Match3Intro", "M" }, new[] { "Match3_Sniper", "" }, new[] { "CardsChargedUp", "M" }, new[] { "PlayersAttacked", "M" },
        new[] { "PuckMeter1", "M" }, new[] { "EnergyIntro", "M" }, new[] { "AlreadyMatched", "M" }, new[] { "DestroyedEnemy", "M" },
        new[] { "DestroyedEnemy2", "M" }, new[] { "ShootingGame", "" }, new[] { "TryShotAgain", "M" }, new[] { "NiceGoal", "M" },
        new[] { "TutorialCompleted", "M" },
    };
    static readonly string[][] DefenceFrames =
    {
        new[] { "DefenceIntro", "M" }, new[] { "CPU Attack", "" }, new[] { "Attack Damage", "M" }, new[] { "Attack Damage 3", "M" },
        new[] { "GoalieGame", "" }, new[] { "TryGoalieAgain", "M" }, new[] { "GoalieGameLetsMoveOn", "M" }, new[] { "NiceSave", "M" },
        new[] { "PassingIntro", "M" }, new[] { "Match3ForPassing", "" }, new[] { "PassingIntro2", "M" }, new[] { "PassingGame", "" },
        new[] { "TryPassAgain", "M" }, new[] { "NicePass", "M" }, new[] { "OffensiveZone", "M" }, new[] { "BreakAwayIntro", "M" },
        new[] { "BreakAway", "" }, new[] { "BreakAwayGame", "" }, new[] { "TryBreakAwayAgain", "M" }, new[] { "NiceBreakAwayGoal", "M" },
        new[] { "PowerUpFinished", "M" }, new[] { "TutorialCompleted", "M" },
    };

    /// <summary>Board: the tutorial match's manager with the coach's dialogue box, the highlighter and the Tutorial
    /// Master frames; the first-time hints with their panel; the four highlight marks; and a story panel for the
    /// match's coaching stories, handed to Game.Tutorial as MainScreen does in Main.</summary>
    public static void BoardTutorialParts(Hockey hockey, Transform canvas)
    {
        foreach (var name in new[] { "Match3BoardHighlight", "HockeyGameHighlight", "YourTeamHighlight", "CPUTeamHighlight" })
            Build.Add<UIHighlight>(name, canvas);

        var highlighter = BuildUi.Add<UIHighlighter>("Highlighter", canvas, false, "NextButton", "ViewPort");
        highlighter.ViewPort = (RectTransform)Build.Button("ViewPort", highlighter.transform, null, highlighter.DidTapViewPort).transform;
        highlighter.NextButton = Build.Button("NextButton", highlighter.transform, "Next", highlighter.DidTapOnNextButton);

        var manager = Build.Add<TutorialManager>("TutorialManager", canvas);
        manager.UiHighlighter = highlighter;
        manager.TutorialMasterScript = manager.gameObject.AddComponent<TutorialMasterScript>();
        foreach (var (frames, game) in new[] { (OffenceFrames, 0), (DefenceFrames, 1) })
        {
            var tutorial = new TutorialMasterScript.tutorialClass();
            foreach (var f in frames)
                tutorial.myFrames.Add(new TutorialMasterScript.frameClass
                {
                    frameName = f[0], isMackenzie = f[1] == "M", descriptionText = "TUT_" + game + "_" + f[0].ToUpperInvariant().Replace(' ', '_'),
                });
            manager.TutorialMasterScript.myTutorials.Add(tutorial);
        }
        manager.DialogueBox = Build.Add<DialogueController>("DialogueBox", canvas);
        manager.DialogueBox.Dialogue = Build.Obj("Dialogue", manager.DialogueBox.transform, false);
        manager.DialogueBox.TitleText = Build.Label("Title", manager.DialogueBox.Dialogue.transform);
        manager.DialogueBox.BodyText = Build.Label("Body", manager.DialogueBox.Dialogue.transform);
        manager.DialogueBox.ButtonLabel = Build.Label("Label", Build.Button("Next", manager.DialogueBox.Dialogue.transform, null, manager.OnDialogueClick).transform, "Next");

        var ftue = Build.Add<FTUE>("FTUE", canvas);
        ftue.UiHighlighter = highlighter;
        ftue.FtuePanel = BuildUi.Add<FTUEPanel>("FtuePanel", canvas, false);
        ftue.FtuePanel.ButtonText = Build.Label("Text", Build.Button("Ok", ftue.FtuePanel.transform, null, ftue.DidTapOnOkftuePanel).transform, "OK");
        ftue.EGemTypesToShow = new[] { eGemType.Puck, eGemType.Heart, eGemType.Ref, eGemType.GoalieMask };
        ftue.EGemBonusTypeToShow = (eGemBonusType[])System.Enum.GetValues(typeof(eGemBonusType));
        foreach (FTUE.FtueEvent e in System.Enum.GetValues(typeof(FTUE.FtueEvent)))
            if (e != FTUE.FtueEvent.None)
                ftue.EventPriorities.Add(new FTUE.FtueEventPriority { IsHockeyEvent = true, HockeyEvent = e, MaxNumberOfTimesToShowPerGame = 1, MaxNumberOfTimesToShowLifeTime = 3 });

        Game.Tutorial.tutController = StoryPanel(canvas);
        Game.Tutorial.tutController.gameObject.SetActive(false);
    }
}
