/*
 * Shows the matchmaking panel for a chosen challenge, sends the player's lineup to the challenge
 * server and reports the outcome to a delegate. Init fills the panel and calls Join, which starts
 * the StartLoading coroutine before sending the request. The request callback, the coroutine and
 * Update all share the _matchMakingProgress struct: the callback fills in the result and sets
 * RequestDone, StartLoading waits for that, and Update moves the slider until the state is
 * Finished. StartLoading then calls DidFinishJoining or DidFailToJoin.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ChallengesMatchMaking : MonoBehaviour
{
  [SerializeField]
  private       Text                      _titleText;
  [SerializeField]
  private       GameObject                _ClassicGameMode, _SearchingObject;
  [SerializeField]
  private       Animation                 _ContentContainer;
  [SerializeField]
  private       Slider                    _progressSlider;
  [SerializeField]
  private       ChallengeNetworkManager   _challengeNetworkManager;

  private       Challenge                 _challenge;
  private       List<PlayerInfo>          _lineup;

  private       IChallengesMatchMaking    _delegate;

  /// <summary>
  /// Extends IChallenge, so the delegate also receives ErrorOccurred when joining fails.
  /// </summary>
  public interface IChallengesMatchMaking : ChallengesScreen.IChallenge
  {
    void DidFinishJoining(Challenge challenge);
    void DidFailToJoin(Challenge challenge);
  }

  private struct MatchMakingProgress
  {
    public MatchMakingState State;
    public float            Progress;
    public bool             IsSuccess;
    public string           ErrorMessage;
    public string           MatchupId;
  }

  private enum MatchMakingState
  {
    Loading, RequestDone, Finished
  }

  public void Init(Challenge challenge, List<PlayerInfo> lineup, IChallengesMatchMaking @delegate)
  {
    _challenge              = challenge;
    _lineup                 = lineup;
    _delegate               = @delegate;
    _titleText.text         = _challenge.DisplayName;

    gameObject.SetActive(true);
    _ClassicGameMode.SetActive(true);
    _SearchingObject.SetActive(true);
    _progressSlider.gameObject.SetActive(true);
    _ContentContainer.Play("ContentSlideIn");
    Join();
  }

  public void Deinit()
  {
    _progressSlider.value   = 0;
    _progressSlider.gameObject.SetActive(false);
    _SearchingObject.SetActive(false);
  }

  public void ChallengeInfo()
  {

  }

  private const float MaxTime = 3.0f;

  /// <summary>
  /// The callback and the coroutine write into this field's members directly, and Update reads
  /// them, so all three see the same values.
  /// </summary>
  private MatchMakingProgress _matchMakingProgress;

  void Update()
  {
    if (_matchMakingProgress.State == MatchMakingState.Finished)
      return;

    _progressSlider.value   = _matchMakingProgress.Progress;
    // Progress grows by frame time over MaxTime: at 60 fps each frame adds about 0.0056, which
    // reaches 1.0 after three seconds. It keeps growing while the request is still outstanding.
    _matchMakingProgress.Progress += Time.deltaTime / MaxTime;
  }

  private IEnumerator StartLoading()
  {
    _matchMakingProgress = new MatchMakingProgress
    {
      State = MatchMakingState.Loading,
      Progress = 0
    };

    // Keeps the panel up for at least MaxTime seconds even when the server answers sooner.
    yield return new WaitForSecondsRealtime(MaxTime);

    yield return new WaitUntil(() => _matchMakingProgress.State == MatchMakingState.RequestDone);

    _matchMakingProgress.State = MatchMakingState.Finished;

    // On failure the error is shown, the panel is reset and then the delegate is told, in that
    // order, and no matchup id is recorded.
    if (!_matchMakingProgress.IsSuccess)
    {
      _delegate.ErrorOccurred(_matchMakingProgress.ErrorMessage ?? "Unknown error occurred. Please try again.");
      Deinit();
      _delegate.DidFailToJoin(_challenge);
      yield break;
    }

    Game.userInfo.AddChallengeMatchup(_matchMakingProgress.MatchupId);

    _delegate.DidFinishJoining(_challenge);

    // Reset search UI
    var anim  = _SearchingObject.GetComponent<Animation>();
    anim.Play("ScaleZero");
    Deinit();
  }

  private void Join()
  {
    if (_delegate == null)
      return;

    if (_challenge == null)
      return;

    if (_lineup == null)
      return;

    // StartCoroutine runs StartLoading up to its first yield at once, so _matchMakingProgress is
    // reset to Loading before the request below can set RequestDone.
    StartCoroutine(StartLoading());

    var challengeLineup = _lineup.ConvertAll(playerInfo => new ChallengeLineupItem
    {
      Level = playerInfo._level,
      PlayerId = playerInfo._idx,
      Position = playerInfo._posType
    });

    var participant = new ChallengeParticipant
    {
      DisplayName = Game.userInfo.userName,
      Lineup = challengeLineup,
      StrengthMetric = 0,
      UserId = AuthService.UserId,
      JerseyId = Game.userInfo.userColorName,
      LogoId = Game.userInfo.userLogoName,
    };
    Game.userInfo.SubmitStrengthMetricToLeaderboard(true);
    _challengeNetworkManager.Join(_challenge, participant, delegate(bool success, string message, Dictionary<string, object> data)
    {
      if (!success)
      {
        _matchMakingProgress.IsSuccess = false;
        _matchMakingProgress.ErrorMessage = message;
      }
      else
      {
        Debug.Log($"SUCCESSFUL JOIN: {((Dictionary<string, object>) data["Matchup"])["Id"]}");
        _matchMakingProgress.IsSuccess = true;
        // The id is read from data["Matchup"]["Id"], and the as string cast yields null when that
        // value is not a string.
        _matchMakingProgress.MatchupId = ((Dictionary<string, object>) data["Matchup"])["Id"] as string;
      }

      _matchMakingProgress.State = MatchMakingState.RequestDone;
    });
  }
}
