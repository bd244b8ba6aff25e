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
        {
            var root = Build.Obj("TutController");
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
            Game.Tutorial.tutControllerPrefab = root;
        }
    }
}
