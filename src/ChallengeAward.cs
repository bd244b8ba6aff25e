/*
 * Shows a medal panel for a finished match-up. Init stores the match-up and a continue callback,
 * counts the games the home participant did not win, and picks gold, silver or bronze wording and
 * cup sprite from that count. It then activates the panel and plays its open animation. Deinit
 * only plays the close animation, and Close runs the callback and then hides the panel.
 */
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class ChallengeAward : MonoBehaviour
{
    public GameObject GoldenWord;
    public GameObject SilverWord;
    public GameObject BronzeWord;
	public UnityEngine.UI.Image Cup;
	public Sprite SilverSprite;
	public Sprite BronzeSprite;

	
	System.Action _continueHandler;
    MatchUp _matchUp;

    public void Init(MatchUp matchUp, System.Action continueHandler)
    {
        _matchUp = matchUp;
        _continueHandler = continueHandler;
        SetupUI();
    }

	public void Deinit()
	{
		Animation closeAnim = gameObject.GetComponent<Animation>();
		closeAnim.Play("AwardClose");
	}

    public void Close()
    {
        if (_continueHandler != null)
		    _continueHandler();

        gameObject.SetActive (false);
    }

    void SetupUI()
    {
        // Without a match-up no medal is chosen and the panel keeps its current active state.
        if (_matchUp == null)
            return;

        // A game counts as lost whenever its winner id differs from the home id, including a null
        // winner. For example, three games with one other winner give 1, which means silver.
        var lossCount = _matchUp.Games.Count(x => !string.Equals(x.WinnerParticipantId, x.HomeParticipantId));

        if (lossCount == 0)
        {
            // Gold keeps the cup's existing sprite; only silver and bronze replace it.
            GoldenWord.SetActive(true);
        }
        else if (lossCount == 1)
        {
            SilverWord.SetActive(true);
			Cup.sprite = SilverSprite;
        }
        else
        {
            BronzeWord.SetActive(true);
			Cup.sprite = BronzeSprite;
        }

        gameObject.SetActive(true);

		Animation openAnim = gameObject.GetComponent<Animation>();
		openAnim.Play("AwardOpen");
    }
}
