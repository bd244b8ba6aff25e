/*
 * Holds one football match's state (quarter, clock, signed ball position, down, yards to go,
 * possession and a two-team score) and copies it to UI labels through UpdateScoreboard. Init must
 * run before anything else: it registers the instance as the static game and creates one gem-count
 * dictionary per team side, which every gem accessor indexes by casting eTeamSide to int.
 * HandleResults receives each match-3 result, and the first result of a playmaking phase starts
 * the play clock and switches to selecting. CalculatePlayResults takes a team's gem counts and
 * picks a carrier gem type and a yardage at random.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

public class Football : Metagame 
{
	public const int NUM_QUARTERS = 4;
	public const int NUM_DOWNS = 4;
	public const int DEFAULT_FIRST_DOWN_YARDS = 10;
	public const int NUM_MINS_PER_QUARTER = 15;
	public const int ENDZONE = 50;
	public const int TOUCHDOWN_PTS = 7;
	public const int FIELDGOAL_PTS = 3;
	public const int SAFETY_PTS = 2;
	public const int BALL_START = 30;
	public const int FIELD_GOAL_RANGE = 30;
	public const float PLAYCLOCK_TIME = 10f;



	public Playbook _playbook;

	protected int _quarter = 1;
	protected TimeSpan _remainingTime = new TimeSpan(0, NUM_MINS_PER_QUARTER, 0);
	/// <summary>
	/// Ball position is signed, and UpdateScoreboard shows ENDZONE minus its absolute value, so the
	/// starting value -30 displays as 20.
	/// </summary>
	protected int _ballPos = -1*BALL_START;
	protected int _currentDown = 1;
	protected int _yardsToFirstDown = DEFAULT_FIRST_DOWN_YARDS;
	protected eTeamSide _ballOwner;
	protected ePlayState _playState;
	protected bool _isBusy = false;
	/// <summary>
	/// Two scores, both starting at zero; index 0 feeds the home label and index 1 the away label.
	/// </summary>
	protected List<int> _score = new List<int>( new int[2] );

	public TransitionLabel _statusLabel;
	public Text _homeScoreLabel;
	public Text _awayScoreLabel;
	public Text _timeLabel;
	public Text _quarterLabel;
	public Text _fieldPosLabel;
	public Text _downLabel;
	public Text _togoLabel;
	public GameObject _homeBall;
	public GameObject _awayBall;

	/// <summary>
	/// Set by Init; the static game and playbook accessors read it, and playbook throws a
	/// NullReferenceException if Init has not run.
	/// </summary>
	protected static Football _game = null;

	protected float _playClock = PLAYCLOCK_TIME;
	/// <summary>
	/// One dictionary per team side, indexed by (int)eTeamSide; Init adds exactly two, so any side
	/// that casts outside 0 and 1 is out of range.
	/// </summary>
	protected List<Dictionary<eGemType,int>> _gemsCollectedForPlay = new List<Dictionary<eGemType, int>>();

		
	//----------------------------------------------------
	public Football()
	{
	}

	//----------------------------------------------------
	public override void Init()
	{
		_game = this;

		// Every eGemType is seeded with 0, so each key exists after Init and ClearCollectedGems
		// can assign through the indexer.
		for(int i=0;i<2;++i)
		{		
			_gemsCollectedForPlay.Add(new Dictionary<eGemType, int>());
			foreach (eGemType type in Enum.GetValues(typeof(eGemType)))
			{
				_gemsCollectedForPlay[i].Add(type, 0);
			}
		}
			
		UpdateScoreboard();
	}

	//----------------------------------------------------
	public int GetNumGemsCollected(eTeamSide team, eGemType gemType)
	{
		// A gem type with no entry reads as 0 instead of throwing.
		if (_gemsCollectedForPlay[(int)team].ContainsKey(gemType))
		{
			return _gemsCollectedForPlay[(int)team][gemType];
		}
		return 0;
	}

	//----------------------------------------------------
	public void CollectGems(eTeamSide team, eGemType gemType, int num)
	{
		// Adds num to the running count, creating the entry with num when the key is missing; a
		// negative num lowers the count.
		if (!_gemsCollectedForPlay[(int)team].ContainsKey(gemType))
		{
			_gemsCollectedForPlay[(int)team].Add(gemType, num);
		}
		else
		{
			_gemsCollectedForPlay[(int)team][gemType] += num;
		}
	}

	//----------------------------------------------------
	public void SetNumGemsCollected(eTeamSide team, eGemType gemType, int num)
	{
		// Unlike CollectGems, this overwrites the stored count rather than adding to it.
		if (!_gemsCollectedForPlay[(int)team].ContainsKey(gemType))
		{
			_gemsCollectedForPlay[(int)team].Add(gemType, num);
		}
		else
		{
			_gemsCollectedForPlay[(int)team][gemType] = num;
		}
	}
		
	//----------------------------------------------------
	public void ClearCollectedGems(eTeamSide team, int value = 0)
	{
		foreach (eGemType type in Enum.GetValues(typeof(eGemType)))
		{
			// Indexer assignment adds a missing key or overwrites an existing one, so every gem
			// type ends up equal to value.
			_gemsCollectedForPlay[(int)team][type] = value;
		}
	}
		
	//----------------------------------------------------
	public static Football game { get { return _game; } }
	public static Playbook playbook { get { return _game._playbook; } }

	//----------------------------------------------------
	public override void OnMoveStart ()
	{
		_numResultsThisTurn = 0;
	}

	//----------------------------------------------------
	public override void OnMoveEnd (bool doZoneProgress, bool countAsTurn)
	{
	}

	//----------------------------------------------------
	protected IEnumerator UpdateGameState(int yardsGained)
	{
		yield return null;
	}

	//----------------------------------------------------
	public override bool IsBusy()
	{
		return _isBusy;
	}

	//----------------------------------------------------
	protected IEnumerator DoPlayClock()
	{
		yield return null;
	}

	//----------------------------------------------------
	public override void HandleResults(Match3Results results)
	{
		// Only a result arriving while playmaking starts the play clock; moving to Selecting stops
		// later results from starting a second clock.
		if (_playState == ePlayState.Playmaking)
		{
			StartCoroutine(DoPlayClock());
			_playState = ePlayState.Selecting;
		}

		StartCoroutine(HandleResults_Internal(results));
	}

	//----------------------------------------------------
	protected int CalculatePlayResults(Dictionary<eGemType,int> gems, ref eGemType carrier, 
		ref bool isTurnover, ref bool isSack)
	{
		int yardage = 0;
		List<GemOption> options = new List<GemOption>();
		foreach (KeyValuePair<eGemType,int> gem in gems)
		{
			options.Add(new GemOption(gem.Key, gem.Value));
		}

		options.Sort(GemOption.SortByScore_Descending);

		float loseChance = 0;

		List<GemOption> choices = new List<GemOption>();
	
		// Needs at least three gem entries; the carrier is then chosen uniformly from the three
		// highest-scoring options, because the integer Random.Range excludes its upper bound.
		choices.Add(options[0]);
		choices.Add(options[1]);
		choices.Add(options[2]);

		carrier = choices[UnityEngine.Random.Range(0, choices.Count)].gemType;

		float isLose = UnityEngine.Random.Range(0.01f, 1f);
		if (isLose <= loseChance)
		{
			yardage = UnityEngine.Random.Range(-1, -16);
			isSack = true;
		}
		else
		{
			int max = (UnityEngine.Random.Range(0f, 1f)<0.05f)?105:UnityEngine.Random.Range(15, 35);

			yardage = Mathf.Clamp(yardage, -5, max);
			yardage += UnityEngine.Random.Range(-5, 5);
		}

		return yardage;
	}

	//----------------------------------------------------
	protected IEnumerator HandleResults_Internal(Match3Results results)
	{
		yield break;
	}

	//----------------------------------------------------
	protected void PickPlay(Match3Results results)
	{
	}

	//----------------------------------------------------
	protected void UpdateScoreboard()
	{
		_homeScoreLabel.text = _score[0].ToString();
		_awayScoreLabel.text = _score[1].ToString();
		// Minutes are shown as-is and seconds zero-padded, so the starting 15 minutes reads 15:00.
		_timeLabel.text = _remainingTime.Minutes.ToString() + ":" + _remainingTime.Seconds.ToString("00");
		_quarterLabel.text = _quarter.ToString();
		_fieldPosLabel.text = _ballPos.ToString();
		_downLabel.text = _currentDown.ToString();
		_togoLabel.text = _yardsToFirstDown.ToString();

		_fieldPosLabel.text = (ENDZONE - Mathf.Abs(_ballPos)).ToString();

		// The home ball shows for USER possession and the away ball for CPU; any other owner value
		// shows neither.
		_homeBall.SetActive(_ballOwner == eTeamSide.USER);
		_awayBall.SetActive(_ballOwner == eTeamSide.CPU);
	}
}
