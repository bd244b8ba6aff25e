/*
 * Runs a tutorial as a sequence of Story panels. StartStory stores the list and LoadPanel shows
 * the current entry's dialogue. For a highlighted UI element, it moves the element or a copy into
 * focusWrapper, hooks that element's button or input events to NextPanel, and may spawn a pointer.
 * NextPanel calls UnloadPanel, which removes those listeners and clears focusWrapper, and then
 * advances. Past the last panel it hides, records the label in PlayerPrefs, re-enables swiping and
 * runs the completion action. PauseOnFrame blocks every advance while set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class TutController : MonoBehaviour
{
    // Resources
    public Image background;
    public GameObject storyPanel;
    public RectTransform storyDialogue;
    public Text storyText;
    public RectTransform imageDialogue;
    public Text imageTitle;
    public Text imageBody;
    public Text imageCaption;
    public Image image;
    public Text imageNextLabel;
    public GameObject cancelButton;
    public Transform focusWrapper;
    public GameObject pointer;
    private GameObject _newPointer;
    public Button nextButton;
    public Button nextFrameButton;
    public Text buttonLabel;

    // Story
    private List<Story> _story;
    private int _currentPanelIndex;

    // Triggers
    private bool _cloneAsChild;
    private bool _isCloneParent;
    private GameObject originalTarget;
    private GameObject clonedTarget;
    /// <summary>
    /// Each entry removes one listener added by AddClickEvent; UnloadPanel runs and clears them so
    /// a highlighted control stops advancing the story once its panel is gone.
    /// </summary>
    private readonly List<Action> _clickCleanup = new List<Action>();
    public TutEvents _events;

    // Story entrypoint
    private bool _storyHasStarted;
    private string _storyLabel;
    private Action _completionAction;

    private bool _isSingleDisplayMode;

    private bool _isPaused;

    /// <summary>
    /// While true, NextPanel returns at once, so control clicks, the frame button and event-driven
    /// auto-advance in LoadPanel are all ignored.
    /// </summary>
    public bool PauseOnFrame
    {
        get
        {
            return _isPaused;
        }
        set
        {
            _isPaused = value;
        }
    }
   
    public void StartStory(List<Story> story, string label, Action completionAction = null)
    {
        // The listener is reset before the empty check, so even an empty story leaves exactly one
        // NextPanel listener on the frame button.
        nextFrameButton.onClick.RemoveAllListeners();
        nextFrameButton.onClick.AddListener(NextPanel);

        // An empty list returns without showing anything and leaves the previous story state
        // untouched.
        if (story.Count == 0)
        {
            return;
        }

        _storyHasStarted = true;
        _storyLabel = label;
        _currentPanelIndex = 0;
        // Swiping stays off until NextPanel finishes the story and turns it back on.
        if (Game.mainScreen != null)
        {
            Game.mainScreen.SwipeEnabled = false;
        }
        gameObject.SetActive(true);
        _story = story;
        _completionAction = completionAction;
        _isSingleDisplayMode = false;
        LoadPanel();
    }

    /// <summary>
    /// Concatenates the lists in order; _story is replaced even when stories is empty, and if every
    /// inner list is empty StartStory returns early.
    /// </summary>
    public void StartCombinedStory(List<List<Story>> stories, string label, Action completionAction = null)
    {
        _story = new List<Story>();

        // Combine Stories
        if (stories.Count > 0)
        {
            foreach(List<Story> storyList in stories)
            {
                _story.AddRange(storyList);
            }
            // Execute Stories
            StartStory(_story, label, completionAction);
        }
    }
    /// <summary>
    /// Setting the index to the last panel makes NextPanel step past the end and run the completion
    /// path, unless it is paused or in single display mode.
    /// </summary>
    public void EndStory()
    {
        _currentPanelIndex = _story.Count - 1;
        NextPanel();
    }

    public void NextPanel()
    {
        if (_isPaused)
		{
            return;
		}

        // A single-display message is closed without touching the story index.
        if(_isSingleDisplayMode)
        {
            _isSingleDisplayMode = false;
            gameObject.SetActive(false);
            storyDialogue.gameObject.SetActive(false);
            imageDialogue.gameObject.SetActive(false);
            return;
        }

        if (_storyHasStarted)
        {
            UnloadPanel();
            _currentPanelIndex++;

            if (_currentPanelIndex < _story.Count)
            {
                LoadPanel();
            }
            else
            {
                _currentPanelIndex = 0;
                gameObject.SetActive(false);

                // These three labels never get a PlayerPrefs flag; every other label is stored
                // with value 1 once its story completes.
                if(_storyLabel != "FIRST_TIME_REPEAT_SHOT" && _storyLabel != "FIRST_TIME_REPEAT_GOALIE" && _storyLabel != "FIRST_TIME_REPEAT_PASSING")
                    PlayerPrefs.SetInt(_storyLabel, 1);

                if (Game.mainScreen != null)
                {
                    Game.mainScreen.SwipeEnabled = true;
                }
                _storyHasStarted = false;

                if(string.Equals(_storyLabel, "FTMS_2"))
                {
                    //start theme music
                    Game.FeAudioManager.StartMusic();
                    Game.instance.UICardScreenGridNeedsRelayout = true;
                }

                if (_completionAction != null)
                {
                    _completionAction();
                }
            }
        }
    }

    /// <summary>
    /// Precondition: the current index is above 0, because LoadPanel indexes _story directly.
    /// </summary>
    public void PreviousPanel()
    {
        UnloadPanel();
        _currentPanelIndex--;
        LoadPanel();
    }

    /// <summary>
    /// Shows a one-off message outside any story; the next NextPanel call only hides it.
    /// </summary>
    public void DisplaySingleDialogueText(string text)
    {
        gameObject.SetActive(true);
        storyText.text = text;
        buttonLabel.text = LocalizationUtil.GetString("OK");
        _isSingleDisplayMode = true;
        storyDialogue.gameObject.SetActive(true);
        storyPanel.SetActive(true);
        nextFrameButton.onClick.AddListener(NextPanel);
    }

    private void LoadPanel()
    {
        if (_story.Count == 0)
        {
            Debug.Log("No story found!");
            return;
        }

        // Moving to the last sibling index draws the tutorial above its siblings.
        transform.SetSiblingIndex(transform.parent.childCount);

        storyPanel.SetActive(true);

        Story s = _story[_currentPanelIndex];

        if (!string.IsNullOrEmpty(s.body))
        {
            // An empty image[0] selects the text-only dialogue; otherwise image[0] is a Resources
            // path for the sprite and image[1] the caption, so the array needs two entries.
            if (string.IsNullOrEmpty(s.image[0]))
            {
                storyDialogue.gameObject.SetActive(true);
                storyText.text = HandleStringParams(s.body, s.paramCollector);
                buttonLabel.text = string.IsNullOrEmpty(s.buttonLabel) ? "Next" : s.buttonLabel;
            }
            else
            {
                imageDialogue.gameObject.SetActive(true);
                imageBody.text = HandleStringParams(s.body, s.paramCollector);
                imageTitle.text = s.title;
                imageCaption.text = s.image[1];
                cancelButton.gameObject.SetActive(s.cancelButton);

                image.sprite = Resources.Load<Sprite>(s.image[0]);

                imageNextLabel.text = string.IsNullOrEmpty(s.buttonLabel) ? "Next" : s.buttonLabel;
            }
        }

        _cloneAsChild = s.isChild;
        _isCloneParent = s.isParent;

        if (!string.IsNullOrEmpty(s.highlightByTag))
        {
            // With isChild the element is highlighted where it is; otherwise CloneTarget moves it
            // or a copy into focusWrapper.
            var target = _cloneAsChild ? FindTarget(s.highlightByTag) : CloneTarget(s.highlightByTag, s.resetOriginal);
            AddClickEvent(target.gameObject);

            // Either string being non-empty makes both get parsed, and a pointer is spawned only
            // when neither value is NONE.
            if(s.pointerDir != string.Empty || s.pointerPos != string.Empty)
            {
                Direction dir = (Direction)Enum.Parse(typeof(Direction), s.pointerDir);
                Direction pos = (Direction)Enum.Parse(typeof(Direction), s.pointerPos);

                if (dir != Direction.NONE && pos != Direction.NONE)
                {
                    ClonePointer(target.GetComponent<RectTransform>(), dir, pos, s.highlightByTag);
                }
            }
        }
        else
        {
            // A panel without a highlight hides the last spawned pointer.
            if(_newPointer != null)
            {
                _newPointer.SetActive(false);
            }
           
        }

        if (!string.IsNullOrEmpty(s.eventName))
        {
            // When Handle returns true the story advances immediately, and the return skips the
            // fadeBackground line because the next panel has already been loaded.
            bool manualCompletion = _events.Handle(s.eventName);

            if (manualCompletion && !_isPaused)
            {
                NextPanel();
                return;
            }
        }

        // The controller object stays active only when this panel's fadeBackground is set.
        gameObject.SetActive(s.fadeBackground);
    }

    /// <summary>
    /// Text is a localization key; with a collector name, TutParams.Collect supplies the values
    /// substituted into the localized string.
    /// </summary>
    private static string HandleStringParams(string text, string paramCollecter = "")
    {
        
        if (!string.IsNullOrEmpty(paramCollecter))
        {
            string[] collectedParams = TutParams.Collect(paramCollecter);

            string t = LocalizationUtil.GetStringWithParams(text, collectedParams);
            return t;
        }

        return LocalizationUtil.GetString(text);
    }

    private void UnloadPanel()
    {
        // Listeners are removed before focusWrapper's children may be destroyed.
        foreach (var cleanup in _clickCleanup)
        {
            cleanup();
        }
        _clickCleanup.Clear();

        foreach (Transform child in focusWrapper)
        {
            // Unity names Instantiate copies with a "(Clone)" suffix, so this catches pointers
            // made by ClonePointer.
            if(child.name == "Pointer(Clone)")
            {
                Destroy(child.gameObject);
            }

            // Non-parent panels destroy every child; parent panels instead restore the original
            // target, once per child present.
            if (!_isCloneParent)
            {
                Destroy(child.gameObject);
            }
            else
            {
                ResetOriginalTargetPosition();
            }
        }

        storyText.text = string.Empty;
        storyDialogue.gameObject.SetActive(false);
        imageDialogue.gameObject.SetActive(false);

        pointer.SetActive(false);

        storyPanel.SetActive(false);
    }

    /// <summary>
    /// With resetOriginalTarget a copy goes into focusWrapper and is returned while the original
    /// stays in its slot. Otherwise the copy stays behind as a placeholder at the original's
    /// sibling index, and the original itself moves into focusWrapper and is returned, so its own
    /// listeners fire. ResetOriginalTargetPosition later swaps it back.
    /// </summary>
    public RectTransform CloneTarget(string targetTag, bool resetOriginalTarget = true)
    {
        originalTarget = FindTarget(targetTag).gameObject;
        int orgTargetIndex = originalTarget.transform.GetSiblingIndex();

        if (resetOriginalTarget)
        {
            clonedTarget = Instantiate(originalTarget, originalTarget.transform.parent);
            clonedTarget.transform.SetSiblingIndex(orgTargetIndex);
            clonedTarget.transform.SetParent(focusWrapper);
            originalTarget.transform.SetSiblingIndex(orgTargetIndex);
            return clonedTarget.GetComponent<RectTransform>();
        }
        else
        {
            clonedTarget = Instantiate(originalTarget, originalTarget.transform.parent);
            clonedTarget.transform.SetSiblingIndex(orgTargetIndex);
            originalTarget.transform.SetParent(focusWrapper);
            return originalTarget.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// Uses the pair stored by the latest CloneTarget: the original returns to the placeholder's
    /// parent and index, then the placeholder is destroyed.
    /// </summary>
    private void ResetOriginalTargetPosition()
    {
        int orgTargetIndex = clonedTarget.transform.GetSiblingIndex();
        originalTarget.transform.SetParent(clonedTarget.transform.parent);
        originalTarget.transform.SetSiblingIndex(orgTargetIndex);
        Destroy(clonedTarget);
    }

    /// <summary>
    /// FindGameObjectsWithTag only returns active objects, and the first match is used.
    /// </summary>
    private RectTransform FindTarget(string targetTag)
    {
        var targets = GameObject.FindGameObjectsWithTag(targetTag);

        if (targets.Length == 0)
        {
            Debug.LogError("No targets found with tag " + targetTag);
        }

        var target = targets[0];
        return target.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Only the first matching case applies, in order: the target's own Button, its own InputField,
    /// all child Buttons, then all child InputFields; if none match, nextButton is enabled.
    /// </summary>
    private void AddClickEvent(GameObject target)
    {
        var button = target.GetComponent<Button>();
        var inputField = target.GetComponent<InputField>();

        var buttons = target.GetComponentsInChildren<Button>();
        var inputFields = target.GetComponentsInChildren<InputField>();

        if (button != null)
        {
            button.onClick.AddListener(NextPanel);
            _clickCleanup.Add(() => button.onClick.RemoveListener(NextPanel));
        }
        else if (inputField != null)
        {
            // Keeping the lambda in a local lets the cleanup remove that same delegate instance
            // later.
            UnityAction<string> onEdit = (string s) =>
            {
                NextPanel();
            };
            inputField.onEndEdit.AddListener(onEdit);
            _clickCleanup.Add(() => inputField.onEndEdit.RemoveListener(onEdit));
        }
        else if (buttons.Length > 0)
        {
            foreach (var b in buttons)
            {
                b.onClick.AddListener(NextPanel);
                _clickCleanup.Add(() => b.onClick.RemoveListener(NextPanel));
            }
        }
        else if (inputFields.Length > 0)
        {
            foreach (var i in inputFields)
            {
                UnityAction<string> onEdit = (string s) =>
                {
                    NextPanel();
                };
                i.onEndEdit.AddListener(onEdit);
                _clickCleanup.Add(() => i.onEndEdit.RemoveListener(onEdit));
            }
        }
        else
        {
            nextButton.enabled = true;
        }
    }
    /// <summary>
    /// The copy lives under focusWrapper so UnloadPanel destroys it, and it is activated before
    /// Init because a coroutine cannot start on an inactive object.
    /// </summary>
    public void ClonePointer(RectTransform target, Direction dir, Direction pos, string targetTag)
    {
        _newPointer = Instantiate(pointer, focusWrapper);
        _newPointer.SetActive(true);
        _newPointer.GetComponent<PointerController>().Init(target, dir, pos, targetTag);
    }
}
