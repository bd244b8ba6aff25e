/*
 * Describes one scheduled game: opponent name, city and icon, uniform colours and logo index, shot
 * lists, CPU board-attack cooldowns, per-gem spawn weights, rosters, challenge identifiers and the
 * game's result. The class is serializable, and several private fields carry SerializeField with
 * getters only, so their values can only arrive through serialized data. Clone copies the shot
 * list and secondary incentives independently, while the other references stay shared with the
 * original. GetCity maps the opponent city string onto the City enum.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GameInfo 
{
	
	/// <summary>
	/// PENDING is the default until a value is assigned through the result property.
	/// </summary>
	public enum eResult
	{
		PENDING, WIN, LOSS, TIE
	}

	public bool __isPlayOffGame = false;
    public int __mapScheduleId = -1;


	/// <summary>
	/// GetCity parses _oppCity against these names after upper-casing, so a multi-word city must be
	/// stored with underscores, e.g. "Salt_Lake_City".
	/// </summary>
	public enum City
	{
		VICTORIA, VANCOUVER,    KELOWNA, CALGARY,   EDMONTON, REGINA,         SASKATOON, WINNIPEG, 
		OTTAWA,   TORONTO,      MONTREAL,QUEBEC_CITY,FREDERICTON, HALIFAX,   SAINT_JOHNS, SAN_DIEGO, 
		LOS_ANGELES, ANAHEIM,   SAN_JOSE,SAN_FRANCISCO,SACRAMENTO, PORTLAND, SEATTLE,  HELENA, 
		BOISE, SALT_LAKE_CITY,  LAS_VEGAS,PHOENIX,  SANTA_FE, DENVER,        CHEYENNE,PIERRE,
		BISMARK, LINCOLN,       TOPEKA,  OKLAHOMA_CITY,AUSTIN,BATON_ROUGE,   LITTLE_ROCK,ST_LOUIS, 
		DES_MOINES, ST_PAUL,    CHICAGO, DETROIT,   INDIANAPOLIS,NASHVILLE,  JACKSON,    MONTGOMERY, 
		ATLANTA,  COLUMBIA,     RALEIGH, FRANKFORT, RICHMOND,    CHARLESTON, HARTFORD,   BOSTON, 
		AUGUSTA,  MADISON,      MEMPHIS, DALLAS,    BUFFALO,     PITTSBURGH,  MIAMI,      MONTANA, 
		HOUSTON,  COLUMBUS,     WASHINGTON,TAMPA_BAY,NEW_YORK,   CAROLINA,    PHILADELPHIA,MANNHEIM, 
		AUGSBURGER,DUSSELDORF,  INGOLSTADT,WOLFSBURG,ISERLOHN,   COLOGNE,     KREFELD, NURNBERG, 
		STRAUBING,BERLIN,       BREMERHAVEN,MUNICH,  SCHWENNINGER,AMBRI,      BERN,    BIEL, 
		DAVOS,    FRIBOURG,     GENEVA,  LAUSANNE,  LUGANO,      RAPPERSWIL,  LANGNAU,  ZURICH, 
		ZUG,      OULU,         KUOPIO,  JYVASKYLA, MIKKELI,     LAPPEENRANTA,KOUVOLA,  LAHTI, 
		HELSINKI, HAMEENLINNA,  TAMPERE_T,VAASA,    PORI,        TAMPERE_I,   RAUMA,    TURKU, 
		GAVLE,    STOCKHOLM,    GOTHENBURG,KARLSTAD,JONKOPING,   TIMRA,       LINKOPING, LULEA,
		MALMO,    MORA,         ANGELHOLM,SKELLEFTEA,VAXJO,      OREBRO,
		BALTIMORE
	}

	public int _id;
		
	//-------------------------------------------------------

	public string _oppName = "Wolverines";
	/// <summary>
	/// The default upper-cases to BALTIMORE, so GetCity succeeds on an unedited instance.
	/// </summary>
	public string _oppCity = "Baltimore";
    public string _iconName = "IconName";

	protected eShotType _userShotType = eShotType.SHOT1;
	protected eShotType _cpuShotType = eShotType.SHOT1;

	public int _teamJerseyIdx = 0;

	/// <summary>
	/// Defaults are a red jersey, black pants, blue stripe and white accent, all fully opaque.
	/// </summary>
	public Color32 _jerseryColor = new Color32(255, 0, 0, 255);
	public Color32 _pantColor = new Color32(0, 0, 0, 255);
	public Color32 _stripeColor = new Color32(0, 0, 255, 255);
	public Color32 _accentColor = new Color32(255, 255, 255, 255);
	public int _teamLogoIdx = 2;

    

    /// <summary>
    /// May be null; Clone treats a null list as empty.
    /// </summary>
    public List<ShotOnNet> ShotsOnNet;

    
	public int _cpuBoardAttackCooldownMin = 4;
	public int _cpuBoardAttackCooldownMax = 20;
	public int _randomCooldownDelta = 1;

	[SerializeField]
	private bool _isSpecialGame = false;
	[SerializeField]
	private bool _isScoutReport = false;
	[SerializeField]
	private string _specialGameDescLocKey;
	[SerializeField]
	private string _scoutReportLocKey;


    [SerializeField]
    private string _matchupId;
    [SerializeField]
    private string _matchupGameId;
    [SerializeField]
    private string _challengeId;
    [SerializeField]
    private string _opponentId;
    [SerializeField]
    private int _matchupGameIndex = 0;

	[SerializeField]
	protected eResult _result = eResult.PENDING;

	public bool _isTutorialGame = false;

	public float _userAttackScale = 1.0f;
	public float _userHealthStartValue = 1.0f;
	public float _puckMeterStartValue = 0.0f;
	public float _userPowerupStartValue = 0f;

	/// <summary>
	/// Per-gem weights returned by GetChanceForGemType, all starting equal at 1.
	/// </summary>
	public float _gemChanceDefense = 1f;
	public float _gemChanceHeart = 1f;
	public float _gemChancePuckHandling = 1f;
	public float _gemChancePassing = 1f;
	public float _gemChanceSniper = 1f;
	public float _gemChanceToughness = 1f;
	public float _gemChancePuck = 1f;

	public float _mysteryGemChance;
	public float _chameleonGemChance;
	public float _breakawayBoostChance;

	public int _permanentIceBlockerFormationIdx = -1;

	/// <summary>
	/// Clone does not copy this list, so a clone shares it with the original; the same holds for
	/// _userRoster.
	/// </summary>
	public List<RosterInfo>	_cpuRoster = new List<RosterInfo>();
	[SerializeField]
	private List<PlayerInfo> _userRoster = new List<PlayerInfo>();
	[SerializeField]
	private SecondaryIncentive _secondaryIncentives = new SecondaryIncentive();

	//----------------------------------------------------
	public GameInfo()
	{
	}
	
	//----------------------------------------------------
	public City GetCity()
	{
		// Enum.Parse throws ArgumentException when the upper-cased text matches no member, e.g.
		// "Salt Lake City" written with spaces, and throws on a null _oppCity.
		return (City)System.Enum.Parse(typeof(City), (_oppCity.ToUpper()));
	}

	//----------------------------------------------------
	public GameInfo Clone()
	{
		// MemberwiseClone copies fields shallowly, which is enough for value fields and immutable
		// strings, but the list and object fields still point at the original's instances.
		GameInfo copy = (GameInfo)this.MemberwiseClone();
        // ShotsOnNet is rebuilt from cloned entries, so changes to the copy's shots leave the
        // original untouched; a null source yields an empty list.
        copy.ShotsOnNet = new List<ShotOnNet>();
        if (ShotsOnNet != null)
        {
            foreach (ShotOnNet shot in ShotsOnNet)
            {
                copy.ShotsOnNet.Add(shot.Clone());
            }
        }
		// Secondary incentives are cloned as well, which dereferences _secondaryIncentives, so
		// that field must not be null.
		copy._secondaryIncentives = _secondaryIncentives.Clone();
		return copy;
	}

	//----------------------------------------------------
	public float GetChanceForGemType(eGemType gemType)
	{
		// Gem types without their own weight fall through to the default of 1.
		switch(gemType)
		{
			case eGemType.Defense: return _gemChanceDefense;
			case eGemType.Heart: return _gemChanceHeart;
			case eGemType.Passing: return _gemChancePassing;
			case eGemType.Puck: return _gemChancePuck;
			case eGemType.PuckHandling: return _gemChancePuckHandling;
			case eGemType.Sniper: return _gemChanceSniper;
			case eGemType.Toughness: return _gemChanceToughness;
			default: return 1f;
		}
	}

	//----------------------------------------------------
	public eShotType userShotType
	{
		get { return _userShotType; }
		set { _userShotType = value; }
	}

	//----------------------------------------------------
	public eShotType cpuShotType
	{
		get { return _cpuShotType; }
		set { _cpuShotType = value; }
	}

	//----------------------------------------------------
	public float offRating
	{
		get
		{
			return 1f;
		}
	}

	//----------------------------------------------------
	public float defRating
	{
		get
		{
			return 1f;
		}
	}

	//----------------------------------------------------
	public float goalRating
	{
		get
		{
			return 1f;
		}
	}

	public eResult result
	{
		get{ return _result; }
		set{ _result = value; }
	}

    public string MatchupId
    {
        get { return _matchupId; }
        set { _matchupId = value; }
    }

    public string MatchupGameId
    {
        get { return _matchupGameId; }
        set { _matchupGameId = value; }
    }

    public string ChallengeId
    {
        get { return _challengeId; }
        set { _challengeId = value; }
    }

    public List<PlayerInfo> UserRoster
    {
        get { return _userRoster; }
        set { _userRoster = value; }
    }

    public string OpponentId
    {
        get { return _opponentId; }
        set { _opponentId = value; }
    }

    public int MatchupGameIndex
    {
        get { return _matchupGameIndex; }
        set { _matchupGameIndex = value; }
    }
	
    /// <summary>
    /// True when any one of the challenge, matchup-game or matchup ids is non-empty; all three null
    /// or empty means a regular game.
    /// </summary>
    public bool IsChallengeGame()
    {
        return !string.IsNullOrEmpty(_challengeId) || !string.IsNullOrEmpty(_matchupGameId) || !string.IsNullOrEmpty(_matchupId);
    }

	public SecondaryIncentive secondaryIncentives{
		get{ return _secondaryIncentives; }
		set{ _secondaryIncentives = value; }
	}
		
	/// <summary>
	/// These four properties have no setters, so their fields change only through Unity
	/// serialization.
	/// </summary>
	public bool isSpecialGame{
		get{ return _isSpecialGame; }
	}

	public string scoutReportLocKey{
		get{ return _scoutReportLocKey; }
	}

	public bool isScoutReport{
		get{ return _isScoutReport; }
	}

	public string specialGameDescLocKey{
		get{ return _specialGameDescLocKey; }
	}
}
