/*
 * Shows the names, score, period and a countdown clock for the current game, and keeps a
 * per-period box score. Start colors the score backgrounds and, for challenge games, the away
 * logo; after that, UpdateScoreBoard and UpdateShootoutScore take ScoreInfo snapshots as input.
 * Both feed UpdateBoxScore, which finds new goals by comparing the incoming scores with the stored
 * totals. The clock is animated: UpdateScoreBoard records a target time and UpdateClock_Coroutine
 * counts the shown time down to it. They share _currentTime, _desiredTime and the coroutine
 * handle.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Scoreboard : MonoBehaviour
{
    public TextMeshProUGUI _homeScoreText;
    public TextMeshProUGUI _awayScoreText;
    public TextMeshProUGUI _homeNameText;
    public TextMeshProUGUI _awayNameText;
    public TextMeshProUGUI _periodText;
    public TextMeshProUGUI _timeText;

    [SerializeField]
    private ObjectivesController _objectivesController;

    [SerializeField]
    private Animator homeScoreAnimator;
    [SerializeField]
    private Animator awayScoreAnimator;
    [SerializeField]
    private Image homeScoreBackground;
    [SerializeField]
    private Image awayScoreBackground;

    /// <summary>
    /// Five slots per side: indexes 0 to 3 hold goals for each period and index 4 holds the game
    /// total, matching playerScores and opponentScores.
    /// </summary>
    public Text[] playerScoresText = new Text[5];
    public Text[] opponentScorestext = new Text[5];
    [Header("BoxScore")]
    public TextMeshProUGUI _homeTotal;
    public TextMeshProUGUI _awayTotal;

    /// <summary>
    /// Running counts behind the box score; index 4 is the total that UpdateBoxScore compares
    /// incoming scores against to detect a new goal.
    /// </summary>
    private int[] playerScores = new int[5];
    private int[] opponentScores = new int[5];

    /// <summary>
    /// _currentTime is what the clock shows and _desiredTime is the latest remaining time reported;
    /// the coroutine moves the first toward the second.
    /// </summary>
    protected TimeSpan _currentTime = new TimeSpan(0, 0, 0);
    protected TimeSpan _desiredTime = new TimeSpan(0, 0, 0);
    protected Coroutine _updateClockCoroutine;

    /// <summary>
    /// Indexed by period minus one, so a fourth period shows as the shootout label.
    /// </summary>
    private string[] periodText = new string[] { "1st", "2nd", "3rd", "SO" };

    [SerializeField]
    private Image _awayLogo;

    /// <summary>
    /// The home background follows the user's team colors; when there is no current game info, the
    /// method returns before the away background and logo are set.
    /// </summary>
    void Start()
    {
        homeScoreBackground.color = Game.colorSettings.GetJerseyColor(Game.colorSettings.GetColorsForUserTeam(Game.userInfo.userColorName)._logo3);
        if (Game.currentGameInfo == null)
        {
            return;
        }
        awayScoreBackground.color = Game.colorSettings.GetJerseyColor(Game.colorSettings.GetColorsFromTeamIdx(Game.currentGameInfo._teamJerseyIdx)._jerseyPrimary);
        if (Game.currentGameInfo.IsChallengeGame() && _awayLogo != null)
        {
            SetUpChallengeOpponentLogo(Game.currentGameInfo.OpponentId, Game.currentGameInfo._teamLogoIdx, Game.currentGameInfo._teamJerseyIdx);
        }
    }

    /// <summary>
    /// Sets up the away logo material: the opponent texture goes in as a mask, and four team colors
    /// go into the main color and the R, G and B color slots. Each color passes through the jersey
    /// color lookup.
    /// </summary>
    private void SetUpChallengeOpponentLogo(string opponentId, int logo, int jersey)
    {
        if (Game.colorSettings == null)
        {
            return;
        }

        Texture texture = Challenge.GetTextureForOpponent(opponentId, logo);
        TeamColorInfo teamColorInfoForOpponent = Challenge.GetTeamColorInfoForOpponent(opponentId, jersey);
        _awayLogo.material.SetTexture("_MaskTex", texture);
        _awayLogo.material.SetColor("_MainColor", Game.colorSettings.GetJerseyColor(teamColorInfoForOpponent._logoPrimary));
        _awayLogo.material.SetColor("_ColorR", Game.colorSettings.GetJerseyColor(teamColorInfoForOpponent._logoSecondary));
        _awayLogo.material.SetColor("_ColorG", Game.colorSettings.GetJerseyColor(teamColorInfoForOpponent._logo4));
        _awayLogo.material.SetColor("_ColorB", Game.colorSettings.GetJerseyColor(teamColorInfoForOpponent._logo3));
    }

    /// <summary>
    /// Pushes one ScoreInfo snapshot to the names, scores, period, clock and box score, then
    /// refreshes secondary incentive progress.
    /// </summary>
    public void UpdateScoreBoard(ScoreInfo scoreInfo, bool resetCpuGoals = false)
    {
        _homeNameText.text = Game.userInfo.userName;
        if (Game.currentGameInfo != null)
        {
            _awayNameText.text = Game.currentGameInfo._oppName;
        }
        _homeScoreText.text = scoreInfo.homeScore.ToString();
        _awayScoreText.text = scoreInfo.awayScore.ToString();
        // Clamping keeps the index inside periodText: period 0 or below shows "1st", and period 5
        // or above shows "SO".
        int periodIndex = Mathf.Clamp(scoreInfo.period - 1, 0, this.periodText.Length-1);
        _periodText.text = periodText[periodIndex];

        double secondsRemaining = scoreInfo.remainingTime.TotalSeconds;
        // A negative remaining time counts as zero, so the clock never goes below 0:00.
        if (secondsRemaining < 0)
            secondsRemaining = 0;

        // A remaining time above the shown one (such as at the start of a new period) snaps the
        // clock straight there with no animation. It also sets the target to match, so the next
        // check starts no countdown.
        if (secondsRemaining > _currentTime.TotalSeconds)
        {
            _currentTime = TimeSpan.FromSeconds(secondsRemaining);
            _desiredTime = TimeSpan.FromSeconds(secondsRemaining);
            UpdateClock();
        }

        // A lower remaining time starts a new countdown toward it. Any countdown still running is
        // stopped first, so only one coroutine writes _currentTime.
        if (_desiredTime.TotalSeconds > secondsRemaining)
        {
            _desiredTime = TimeSpan.FromSeconds(secondsRemaining);
            if (_updateClockCoroutine != null)
                StopCoroutine(_updateClockCoroutine);
            _updateClockCoroutine = StartCoroutine(UpdateClock_Coroutine());
        }

        UpdateBoxScore(scoreInfo.period, scoreInfo.homeScore, scoreInfo.awayScore, resetCpuGoals);

        _objectivesController.UpdateProgressOfSecondaryIncentives(false);
    }

    /// <summary>
    /// Shows shootout goals in the main score texts, while the box score gets regular plus shootout
    /// goals, so its totals stay cumulative.
    /// </summary>
    public void UpdateShootoutScore(ScoreInfo scoreInfo)
    {
        _homeScoreText.text = scoreInfo.numUserShootoutGoals.ToString();
        _awayScoreText.text = scoreInfo.numCpuShootoutGoals.ToString();
        if (scoreInfo.period > 0 && scoreInfo.period <= this.periodText.Length)
        {
            _periodText.text = periodText[scoreInfo.period - 1];
        }
        else
        {
            _periodText.text = "SO";
        }

        UpdateBoxScore(scoreInfo.period, scoreInfo.homeScore + scoreInfo.numUserShootoutGoals, scoreInfo.awayScore + scoreInfo.numCpuShootoutGoals);
    }

    /// <summary>
    /// playerScore and oppScore are cumulative game scores, and a goal is found when one exceeds
    /// the stored total at index 4. For example, with a stored home total of 2, a call in period 2
    /// with playerScore 3 adds one to playerScores[1] and makes the total 3. Each call records at
    /// most one goal, and the home side is checked first.
    /// </summary>
    private void UpdateBoxScore(int period, int playerScore, int oppScore, bool resetCpuScore = false)
    {
        int index = period - 1;
        if (playerScore > playerScores[4])
        {
            if (homeScoreAnimator != null)
            {
                homeScoreAnimator.SetTrigger("Goal");
            }

            playerScores[index]++;
            playerScoresText[index].text = playerScores[index].ToString();

            playerScores[4]++;
            playerScoresText[4].text = _homeTotal.text = playerScores[4].ToString();
        }
        else if (oppScore > opponentScores[4])
        {
            if (awayScoreAnimator != null)
            {
                awayScoreAnimator.SetTrigger("Goal");
            }

            opponentScores[index]++;
            opponentScorestext[index].text = opponentScores[index].ToString();

            opponentScores[4]++;
            opponentScorestext[4].text = _awayTotal.text = opponentScores[4].ToString();
        }
        else if (resetCpuScore)
        {
            // Reached only when no goal was found; it zeroes the away count for the current period
            // and the away total.
            opponentScores[index] = 0;
            opponentScorestext[index].text = opponentScores[index].ToString();

            opponentScores[4] = 0;
            opponentScorestext[4].text = _awayTotal.text = opponentScores[4].ToString();
        }
    }

    /// <summary>
    /// Moves the shown time toward the target at 60 clock seconds per real second. It uses unscaled
    /// time, so it still runs when Time.timeScale is 0. A drop from 5:00 to 4:30 takes about half a
    /// second.
    /// </summary>
    protected IEnumerator UpdateClock_Coroutine()
    {
        while ((float)_desiredTime.TotalSeconds != (float)_currentTime.TotalSeconds)
        {
            // The clock keeps fractional seconds so every frame step advances it; the display
            // shows whole seconds only.
            float newTime = Mathf.MoveTowards((float)_currentTime.TotalSeconds, (float)_desiredTime.TotalSeconds, 60f * Time.unscaledDeltaTime);
            _currentTime = TimeSpan.FromSeconds(newTime);
            UpdateClock();

            yield return null;
        }

        // MoveTowards works in float, so the final value is copied from the double target to land
        // exactly on it.
        _currentTime = TimeSpan.FromSeconds(_desiredTime.TotalSeconds);
        UpdateClock();

        // Clearing the handle tells UpdateScoreBoard that there is no running countdown to stop.
        _updateClockCoroutine = null;
        yield break;
    }

    protected void UpdateClock()
    {
        // Shows minutes and zero-padded whole seconds, so 65.4 seconds reads "1:05".
        _timeText.text = _currentTime.Minutes.ToString() + ":" + _currentTime.Seconds.ToString("00");
    }
}
