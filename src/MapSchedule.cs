/*
 * Drives one league map screen in Unity. UpdateMap reads each regular game's saved result, picks
 * the first pending game as the next game, draws connector lines between consecutive game icons
 * and shows that game's details. In playoff mode it instead rebuilds playoff games, loss markers,
 * a win track and reward totals from the user's playoff record. _nextGame is cleared at the start
 * of UpdateMap and set by whichever path runs; DrawPendingLines reads it to widen the gap around
 * the next game's icon. A coroutine started on enable sweeps a shader progress value across the
 * background for a periodic sheen.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Marked serializable so Unity's serializer can store it, pairing a league id and rarity with a
/// level cap.
/// </summary>
[System.Serializable]
public class MS_LevelCapConfig
{
    public int _kLeagueId;
    public int _kRarity;
    public int _vLevelCap;
}

/// <summary>
/// Wraps the list in an object, since Unity's JsonUtility serializes objects but not bare top-level
/// lists.
/// </summary>
[System.Serializable]
public class MS_LevelCapConfigList
{
    public List<MS_LevelCapConfig> list;
    
}

public class MapSchedule : MonoBehaviour
{
    /// <summary>
    /// Map key for every saved-result, playoff win and playoff loss lookup, and part of the
    /// displayed league label.
    /// </summary>
    public int _id;
    /// <summary>
    /// Order matters: DrawPendingLines joins each game to the entry before it in this list.
    /// </summary>
    public List<MapGame> _games = new List<MapGame>();
    public int _xpNeededToLevelUp = 0;
    public string _mapName = "Canada Map";
    public Text _mapNameText = null;

    //    Playoff

        public Text _playOffWinText = null;
        public Transform _playoffLossContainer = null;
        public GameObject _playoffLossPrefab = null;
        public Transform _playoffGamesTrack = null;
        public GameObject _playoffGameSlotPrefab = null;

        /// <summary>
        /// First pending regular game or first unwon playoff game; null once none remain.
        /// </summary>
        protected MapGame _nextGame = null;
        protected bool _isComplete=false;
        /// <summary>
        /// Connector lines owned by DrawPendingLines, destroyed and rebuilt on each call.
        /// </summary>
        private List<GameObject> _pendingLines = new List<GameObject>();
        /// <summary>
        /// Everything the playoff setup instantiates (playoff games, loss markers, track slots),
        /// destroyed together on the next setup.
        /// </summary>
        private List<GameObject> _playoffSlots = new List<GameObject>();
        
        public GameObject _playoffPrefab = null;
        public PlayoffConfig _playoffConfig = null;
        public GameObject _playoffGameWindow = null;
        public Transform _playoffGamesContainer = null;
        
        /// <summary>
        /// Sorted by _id before use; after sorting, the last entry becomes the championship game.
        /// </summary>
        public List<GameInfo> _playoffGameInfos = new List<GameInfo>();
        public List<MapGame> _playoffs = new List<MapGame>();

        public Text _playoffText = null;
    
// PrizePanel

[Header("Prizes")]
   public Text TotalCoinsText    = null;
   public Text TotalXPText       = null;
   public Text NextCoinsText     = null;
   public Text NextXPText        = null;
    
    public RawImage _bgImage=null;
    public Material _bgMaterial =null;

    /// <summary>
    /// The material is cloned so the sheen's _Progress writes change only this map's image, not the
    /// shared asset.
    /// </summary>
    private void Start()
    {
        if (_bgMaterial != null)
        {
            _bgImage.material = Instantiate(_bgMaterial);
        }
    }

    private void OnEnable()
    {
        StartCoroutine(AnimateSheen());
    }

    /// <summary>
    /// The first sweep starts once Time.time passes the enable time. Each sweep raises _Progress
    /// from 0 to 1 at 0.5 per second (about 2 seconds), then waits 4 to 8 seconds. The loop ends
    /// when the component is disabled.
    /// </summary>
    IEnumerator AnimateSheen()
    {
        float time = Time.time;

        while (this.enabled)
        {
            if (Time.time > time)
            {
                // time is reused as the sweep's progress value here.
                time = 0;
                while (time < 1)
                {
                    _bgImage.material.SetFloat("_Progress", time);
                    time += Time.deltaTime * 0.5f;
                    yield return null;
                }
                // time becomes the timestamp of the next sweep.
                time = Time.time + Random.Range(4f, 8f);
                _bgImage.material.SetFloat("_Progress", 0);
            }
           
            yield return null;
        }
    }

    public void UpdateMap()
    {
        // Cleared so the next game is chosen fresh and a game from an earlier call is not kept.
        _nextGame = null;

        if(Game.instance._isPlayoffMode)
        {
            SetupPlayoffs();
            return;
        }

        _playoffGameWindow.SetActive(false);




        foreach(MapGame game in _games)
        {
            // Results are refreshed only while mainScreen.currentMap is set; otherwise each game
            // keeps its existing result.
            if (Game.mainScreen.currentMap != null)
                game._gameInfo.result = Game.userInfo.GetGameResult(_id, game._gameInfo._id);
            

            // First pending game in list order: results WON, WON, PENDING, PENDING make the third
            // game the next one.
            if(_nextGame == null && game._gameInfo.result == GameInfo.eResult.PENDING)
                _nextGame = game;
            
            game.UpdateIcon(false);
        }

        // Runs after _nextGame is chosen, because line gap sizes depend on it.
        DrawPendingLines();

        Game.mainScreen.TopStrip.UpdateDisplay();

        
        if (_nextGame != null)
        {
            Game.mainScreen.gameinfo.ShowUI();
            Game.mainScreen.gameinfo.UpdateDisplay(_nextGame._gameInfo);
        }

        _mapNameText.text = "LEAGUE_" + _id;

    }

    /// <summary>
    /// Order matters here: old slots are destroyed, then GeneratePlayoffGames sets _nextGame. If
    /// none is found, the playoffs are finished before any markers or rewards are built.
    /// </summary>
    void SetupPlayoffs()
    {
        Debug.Log("SETTING UP PLAYOFFS");

        foreach (GameObject slot in _playoffSlots)
            Destroy(slot);
        _playoffSlots.Clear();
        GeneratePlayoffGames();

        foreach (MapGame game in _games)
        {
            game.gameObject.SetActive(false);
        }

        _playoffGameWindow.SetActive(true);

        Game.mainScreen.TopStrip.UpdateDisplay();

        if (_nextGame == null)
        {
            Debug.Log("PLAY OFFS OVER --- NO NEXT GAME");

            Game.mainScreen.FinishPlayoffs();
            return;
        }


        int losses = Game.userInfo.GetTotalPlayoffLossesForMap(_id);
        int wins = Game.userInfo.GetTotalPlayoffWinsForMap(_id);

        _playOffWinText.text = wins.ToString();


        // One slot per allowed loss; the first 'losses' slots show the lose icon and a red tint.
        // The slots of an earlier call are removed first.
        for (int i = 0; i < _playoffConfig._maxLostAllowed; i++)
        {
            GameObject o = Instantiate(_playoffLossPrefab, _playoffLossContainer);
            _playoffSlots.Add(o);


            Transform iconTransform = o.transform.Find("LoseIcon");
            Image img = o.GetComponent<Image>();


            // With three allowed losses and one loss, the first slot shows the lose icon with a
            // red tint and the other two stay plain.
            if (i < losses)
            {
                iconTransform.gameObject.SetActive(true);
                img.color = new Color32(255, 111, 111, 255);
            }
            else
            {
                iconTransform.gameObject.SetActive(false);
            }

        }





        //Game Track
        _playoffGameInfos = _playoffGameInfos.OrderBy(x => x._id).ToList();

        // One track slot per playoff game. With four games and two wins, slots 0 and 1 are tinted
        // blue.
        int gameCount = _playoffGameInfos.Count();




        for (int i = 0; i < gameCount; i++)
        {
            GameObject o = Instantiate(_playoffGameSlotPrefab, _playoffGamesTrack);
            _playoffSlots.Add(o);


            Image img = o.GetComponent<Image>();

            if (i < wins)
            {
                img.color = new Color32(29, 65, 220, 255);
            }
        }

        // DO REWARDS
        List<RM_Reward> rewards = new List<RM_Reward>();
        // Totals are the reward for starting the playoffs, keyed by hiUnlockedMapIdx, plus the
        // reward of every playoff game already won on this map.
        rewards.Add(Game.rewardManager.GetRewardOfStartingPlayoff(Game.userInfo.hiUnlockedMapIdx));
        for (int i = 0; i < _playoffGameInfos.Count; ++i)
        {
            GameInfo info = _playoffGameInfos[i];
            bool isGameCompleted = Game.userInfo.IsPlayoffGameWon(_id, info._id);
            if (isGameCompleted)
            {
                RM_Reward rewardOfGame = Game.rewardManager.GetRewardOfPlayoffGame(_id, info._id, Game.userInfo.GetPlayersOwned());
                rewards.Add(rewardOfGame);
            }
        }


        int totalCoin = 0;
        int totalXP = 0;
        foreach (var eachReward in rewards)
        {
            totalCoin += eachReward.instanceReward.coins;
            totalXP += eachReward.instanceReward.xps;
        }

        TotalCoinsText.text = string.Format("{0}", totalCoin);
        TotalXPText.text = string.Format("{0}", totalXP);

        //Next Reward

        RM_Reward nextReward = Game.rewardManager.GetRewardOfPlayoffGame(Game.userInfo.hiUnlockedMapIdx, _nextGame._gameInfo._id, Game.userInfo.GetPlayersOwned());
        // With no reward or reward payload, the next-game prize shows 0 coins and 0 XP.
        if (nextReward != null && nextReward.instanceReward != null)
        {
            NextCoinsText.text = string.Format("{0}", nextReward.instanceReward.coins);
            NextXPText.text = string.Format("{0}", nextReward.instanceReward.xps);
        }
        else
        {
            NextCoinsText.text = string.Format("{0}", 0);
            NextXPText.text = string.Format("{0}", 0);
        }

    }

    /// <summary>
    /// Returns early on an empty list, which leaves _nextGame null so SetupPlayoffs ends the
    /// playoffs. Example: ids 3, 1, 2 sort to 1, 2, 3, and game 3 is the championship game. If only
    /// game 1 is won, game 2 becomes the next game.
    /// </summary>
    void GeneratePlayoffGames()
    {
        if (_playoffGameInfos.Any() == false)
        {
            return;
        }



        _playoffGameInfos = _playoffGameInfos.OrderBy(x => x._id).ToList();

        int gameCount = _playoffGameInfos.Count();

        Debug.Log("PLAYOFF GAME COUNT: " + gameCount);

        
        for (int i = 0; i < gameCount; i++)
        {
            GameInfo info = _playoffGameInfos[i];

            GameObject o = Instantiate(_playoffPrefab, _playoffGamesContainer);
            _playoffSlots.Add(o);

            MapGame mg = o.GetComponent<MapGame>();

            mg._gameInfo = info;
            mg._isChampionshipGame = (i == gameCount - 1);
            // Created inactive.
            o.SetActive(false);

            bool won = Game.userInfo.IsPlayoffGameWon(_id, mg._gameInfo._id);
            if (_nextGame == null && won == false)
            {
                _nextGame = mg;
            }
        }
    }



    /// <summary>
    /// Each game with a nonzero _id is joined to the previous list entry. This relies on the game
    /// with _id 0 being first, since any other game at index 0 would read index -1.
    /// </summary>
    private void DrawPendingLines()
    {
        foreach (GameObject line in _pendingLines)
            Destroy(line);
        _pendingLines.Clear();
        for (int index = 0; index < _games.Count; index++)
        {
            MapGame game = _games[index];

            {
                if (game._gameInfo._id == 0)
                {
                    continue;
                }

                MapGame pMapGame = _games[index - 1];

                GameObject o = Instantiate(Game.mapScheduleManager._pendingLinePrefab, Game.mapScheduleManager._mapContainer);
                _pendingLines.Add(o);
                UIMeshLine meshLine = o.GetComponent<UIMeshLine>();
                LinePoint p1, p2;
                // The gap radius around an icon is 35, or 50 for the next game's icon.
                const float size = 35;
                const float xlSize = 50;
                Vector3 p1Inter = game.transform.localPosition;
                Vector3 p2Inter = pMapGame.transform.localPosition;
                float p1Size = nextGame != null && nextGame._gameInfo._id == game._gameInfo._id ? xlSize : size;
                float p2Size = nextGame != null && nextGame._gameInfo._id == pMapGame._gameInfo._id ? xlSize : size;
                // Each endpoint is pulled back from its icon's center until it clears that icon's
                // radius; the out values replace the initial positions.
                FindLinePointVector(game.transform.localPosition, pMapGame.transform.localPosition,
                    out p1Inter, p1Size);
                FindLinePointVector(pMapGame.transform.localPosition, game.transform.localPosition,
                    out p2Inter, p2Size);
                p1 = new LinePoint(p1Inter);
                p2 = new LinePoint(p2Inter);
                p2.isPrvCurve = true;
                meshLine.AddPoint(p1);
                meshLine.AddPoint(p2);

                // Reparented under this map at the game's index, so the line sits among the icons
                // in draw order.
                o.transform.SetParent(this.gameObject.transform);
                o.transform.SetSiblingIndex(index);
            }
        }
    }

    /// <summary>
    /// Steps from p1 toward p2 in tenths until the point lies outside radius. With p1 (0,0), p2
    /// (200,0) and radius 35, t 0.1 gives 20 (inside) and t 0.2 gives 40, so x is (40,0). If no
    /// step clears the radius, x stays at the last point tried, near p2.
    /// </summary>
    static void FindLinePointVector(Vector3 p1, Vector3 p2, out Vector3 x, float radius,
                                    float interpolant = .1f)
    {
        x = Vector3.Lerp(p1, p2, interpolant);
        if (!IsOutSidePerimeter(x, p1, radius))
        {
            if ((interpolant += .1f) > 1) return;
            FindLinePointVector(p1, p2, out x, radius, interpolant);
        }
    }

    /// <summary>
    /// Strictly greater, so a point exactly on the radius counts as inside.
    /// </summary>
    static bool IsOutSidePerimeter(Vector3 point, Vector3 center, float radius)
    {
        Vector3 relativePoint = point - center;
        bool outSide = relativePoint.magnitude > radius;
        return outSide;
    }

    private struct Line
    {
        public Vector3 p1;
        public Vector3 p2;
    }

    /// <summary>
    /// Returns quantity points from p1 to p2, rounded to whole units and offset by p1, with the
    /// last point set exactly to p2. With p1 (0,0), p2 (10,0) and quantity 3, grad is 0 and the
    /// points are (0,0), (5,0), (10,0). On a vertical segment, grad is infinite, so y/grad gives an
    /// x offset of 0.
    /// </summary>
    Vector3[] getPoints(Line line, int quantity)
    {
        Vector3[] points = new Vector3[quantity];

        quantity--;

        var yMove = line.p2.y - line.p1.y;
        var xMove = line.p2.x - line.p1.x;
        var grad = (double) (line.p2.y - line.p1.y) / (line.p2.x - line.p1.x);

        for (double i = 0; i < quantity; i++)
        {
            var y = grad == 0
                        ? 0
                        : (yMove) * (i / quantity);
            var x = grad == 0
                        ? (xMove) * (i / quantity)
                        : y / grad;
            points[(int) i] = new Vector3((int) System.Math.Round(x) + line.p1.x, (int) System.Math.Round(y) + line.p1.y);
        }

        points[quantity] = line.p2;

        return points;
    }

    /// <summary>
    /// Read-only view of _nextGame; null when no game remains.
    /// </summary>
    public MapGame nextGame
    {
        get
        {
            return _nextGame;
        }
    }

    /// <summary>
    /// Reads saved results directly rather than each game's cached result. True when no game is
    /// pending, including when _games is empty.
    /// </summary>
    public bool isComplete
    {
        get
        {
            foreach (MapGame game in _games)
            {
                if (Game.userInfo.GetGameResult(_id, game._gameInfo._id) == GameInfo.eResult.PENDING)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
