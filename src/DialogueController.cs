/*
 * Steps through a list of dialogue pages, one per button click, filling the optional title, body
 * and button texts. After the last page it hides the dialogue and clears the texts. If a game
 * index was supplied, it also sets the current game from the main screen's map and loads the
 * gameplay scene.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class DialogueController : MonoBehaviour
{
    public GameObject Dialogue;
    public bool SearchForStoryManager;
    public Text TitleText;
    public Text BodyText;
    public Text ButtonLabel;
    public int GameIndex;

    private int _currentDialogueIndex;
    private List<Dictionary<string, string>> _content = new List<Dictionary<string, string>>();
    public delegate void DidClickButton();
    public event DidClickButton DidClickButtonListeners;

	// Use this for initialization
	void Start ()
    {
        if (SearchForStoryManager)
        {
            // Registers itself as the story dialogue only when flagged, so other instances do not
            // replace it.
            Game.StoryManager.storyDialogue = this;
        }
	}

    /// <summary>
    /// The default of -1 means the dialogue closes without loading a game.
    /// </summary>
    public void Init(List<Dictionary<string, string>> content, int gameIndex = -1)
    {
        GameIndex = gameIndex;
        gameObject.SetActive(true);
        _content = content;
        _currentDialogueIndex = 0;

        // With an empty list the panel content is left unset, and the first click goes straight to
        // the finishing branch.
        if (_content.Count > 0)
        {
            SetDialogueContent();
        }
    }
	
    public void SetDialogueContent()
    {

        // Reached after the last page, e.g. on the third click of a two-page list, since the index
        // becomes 2.
        if (_currentDialogueIndex >= _content.Count)
        {
            Dialogue.gameObject.SetActive(false);
            Reset();
            if (GameIndex >= 0)
            {
                // GameIndex must be a valid index into the current map's games, or the list access
                // throws.
                Game.currentGameInfo = Game.mainScreen.currentMap._games[GameIndex]._gameInfo;
                Game.LoadScene(Game.mainScreen._gameplaySceneName);
            }
            return;
        }

        if (TitleText != null)
        {
            // Each page dictionary needs a "title", "body" and "buttonLabel" key for every text
            // that is assigned; a missing key throws KeyNotFoundException.
            TitleText.text = _content[_currentDialogueIndex]["title"];
        }

        if (BodyText != null)
        {
            BodyText.text = _content[_currentDialogueIndex]["body"];
        }

        if (ButtonLabel != null)
        {
            ButtonLabel.text = _content[_currentDialogueIndex]["buttonLabel"];
        }

        Dialogue.gameObject.SetActive(true);
    }

    public void DidClickButtonAction()
    {
        // Moving the index first lets SetDialogueContent detect the end with the same bounds
        // check.
        _currentDialogueIndex++;
        SetDialogueContent();
    }

    private void Reset()
    {
        if (TitleText != null)
        {
            TitleText.text = string.Empty;
        }

        if (BodyText != null)
        {
            BodyText.text = string.Empty;
        }

        if (ButtonLabel != null)
        {
            ButtonLabel.text = string.Empty;
        }
    }

    public int CurrentDialogueIndex
    {
        get
        {
            return _currentDialogueIndex;
        }
    }
}
