/*
 * Builds paged dialogue content and hands it to a DialogueController. Each page is a dictionary
 * with "title", "body" and "buttonLabel" keys, and the list is passed to storyDialogue.Init
 * together with an index. The first-time sequence for games 0 and 1 uses localized strings and
 * waits for storyDialogue to be assigned. The playoff messages use fixed English text and pass -1
 * as the index.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class StoryManager : MonoBehaviour
{
    /// <summary>
    /// Must be assigned before the playoff methods run; only StartFTUE waits for it.
    /// </summary>
    public DialogueController storyDialogue;


    /// <summary>
    /// Written before StartFTUE's null check, so the waiting coroutine replays the most recent
    /// index.
    /// </summary>
    public int GameIndex;
	
	/// <summary>
	/// Polls each frame until storyDialogue is non-null, then re-enters StartFTUE with GameIndex.
	/// Unity's comparison also treats a destroyed controller as null. Each call made while the
	/// controller is missing starts its own coroutine, and each one replays the latest index.
	/// </summary>
	IEnumerator WaitUntilStoryDialogueIsReady() {
        
        yield return new WaitUntil(() => (storyDialogue != null));
                StartFTUE(GameIndex);
    }

    public void StartFTUE(int gameIndex)
    {
        GameIndex = gameIndex;

        if (storyDialogue == null)
        {
            Debug.Log("storyDialogue IS NULL");
            StartCoroutine(WaitUntilStoryDialogueIsReady());
        } else {
            // Any index other than 0 or 1 leaves this list empty, and Init still receives it.
            List<Dictionary<string, string>> speechList = new List<Dictionary<string, string>>();

            // Both indexes give two pages whose keys differ only by game number. Page 0 gets the
            // "NEXT" label and page 1 gets "GET_STARTED".
            if (gameIndex == 0) {
                speechList.Add(new Dictionary<string, string>());
                speechList[0].Add("title", LocalizationUtil.GetString("FTUE_GAME_0_START_TITLE_0"));
                speechList[0].Add("body", LocalizationUtil.GetString("FTUE_GAME_0_START_BODY_0"));
                speechList[0].Add("buttonLabel", LocalizationUtil.GetString("NEXT"));

                speechList.Add(new Dictionary<string, string>());
                speechList[1].Add("title", LocalizationUtil.GetString("FTUE_GAME_0_START_TITLE_1"));
                speechList[1].Add("body", LocalizationUtil.GetString("FTUE_GAME_0_START_BODY_1"));
                speechList[1].Add("buttonLabel", LocalizationUtil.GetString("GET_STARTED"));
            } else if (gameIndex == 1) {
                speechList.Add(new Dictionary<string, string>());
                speechList[0].Add("title", LocalizationUtil.GetString("FTUE_GAME_1_START_TITLE_0"));
                speechList[0].Add("body", LocalizationUtil.GetString("FTUE_GAME_1_START_BODY_0"));
                speechList[0].Add("buttonLabel", LocalizationUtil.GetString("NEXT"));

                speechList.Add(new Dictionary<string, string>());
                speechList[1].Add("title", LocalizationUtil.GetString("FTUE_GAME_1_START_TITLE_1"));
                speechList[1].Add("body", LocalizationUtil.GetString("FTUE_GAME_1_START_BODY_1"));
                speechList[1].Add("buttonLabel", LocalizationUtil.GetString("GET_STARTED"));
            }

            storyDialogue.Init(speechList, GameIndex);
        }
    }

    public void StartPlayoffs(int maxLost, int total)
    {
        List<Dictionary<string, string>> speechList = new List<Dictionary<string, string>>();

        // {0} is total and {1} is maxLost, so StartPlayoffs(3, 5) reads "You need 5 wins ...
        // without having 3 losses".
        string body = string.Format("Welcome to the playoffs! You need {0} wins to claim the Championship, without having {1} losses. Playoff wins earn you the XP you need to advance to the next League. There’s also a nice bonus waiting for you at the end of playoffs! Good luck!", total, maxLost);

        speechList.Add(new Dictionary<string, string>());
        speechList[0].Add("title", "Welcome to the playoffs!");
        speechList[0].Add("body", body);
        speechList[0].Add("buttonLabel", "Get Started");

        storyDialogue.Init(speechList, -1);
    }

    public void EndPlayoffsWin()
    {
        List<Dictionary<string, string>> speechList = new List<Dictionary<string, string>>();

        speechList.Add(new Dictionary<string, string>());
        speechList[0].Add("title", "Congrats!");
        speechList[0].Add("body", "Congrats! You've earned enough XP to advance to the next season!");
        speechList[0].Add("buttonLabel", "Get Started");

        storyDialogue.Init(speechList, -1);
    }

    public void EndPlayoffsLoss()
    {
        List<Dictionary<string, string>> speechList = new List<Dictionary<string, string>>();

        speechList.Add(new Dictionary<string, string>());
        speechList[0].Add("title", "Good Effort");
        speechList[0].Add("body", "Good effort! Keep building and levelling up your players and winning playoff games to earn enough XP to move on to the next league.");
        speechList[0].Add("buttonLabel", "Get Started");

        storyDialogue.Init(speechList, -1);
    }

    public void StartCardScreenIntro()
    {
    }

    public void StartStoreScreenIntro()
    {
    }

    public void StartLeaderboardIntro()
    {
    }
}
