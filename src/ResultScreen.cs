/*
 * Fills the end-of-game screen with both names. It shows the reward panel on a win or a completed
 * incentive, the victory text only on a win, and the no-reward panel otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResultScreen : MonoBehaviour
{
	public Text playerName;
	public Text opponentName;

	public GameObject reward;
	public GameObject noReward;

	public GameObject _victoryText;

	public void Init(GameInfo.eResult gameResult, bool didCompleteAnyIncentive = false)
	{
		playerName.text = Game.userInfo.userName;
		opponentName.text = Game.currentGameInfo._oppName;

		bool won = gameResult == GameInfo.eResult.WIN;

		reward.SetActive(won || didCompleteAnyIncentive);
		_victoryText.SetActive(won);
		noReward.SetActive(!won && !didCompleteAnyIncentive);
	}

	public void FinishAndLoadMainScene()
	{
		Game.LoadScene("Main");
	}
}
