/*
 * Builds a visual schedule of season maps in a Unity scene from JSON and writes it back out in two
 * formats. Input comes either as one nested document through LoadSeasons or as seven flat tables
 * through ImportJsonConfTables. The tables are keyed by map id, game id and playoff flag, and
 * ImportJsonConfTables joins them back into the nested form. Both routes end in InstantiateMapGOs,
 * which spawns one map object per season and one marker per game and playoff game, then records
 * each season in MapSchedules. ExportJson writes MapSchedules as one nested MapSchedule.json, and
 * ExportJsonConfTables splits it into seven table files under MapScheduleTables. The
 * SeasonsProvided flag accepts one load per session and must be set before either export will run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using System.Linq;

/// <summary>
/// Scene component holding the loaded schedule; LoadSeasons, ImportJsonConfTables, ExportJson and
/// ExportJsonConfTables are its public entry points, and Start is its only Unity callback.
/// </summary>
public class MapGenerator : MonoBehaviour
{
    /// <summary>
    /// Nested schedule document read by LoadSeasons; when it is unassigned LoadSeasons returns
    /// without logging and without setting the load flag.
    /// </summary>
    public TextAsset MapJson;

    /// <summary>
    /// Live schedule components, appended in ascending _id order by InstantiateMapGOs and never
    /// cleared; both export paths read from this list, so it holds what an edited scene saves.
    /// </summary>
    public List<MapSchedule> MapSchedules = new List<MapSchedule>();

    /// <summary>
    /// Parent for spawned season maps; if left unassigned, InstantiateMapGOs looks it up by the
    /// name MapContainer.
    /// </summary>
    public Transform _mapContainer;
    /// <summary>
    /// InstantiateMapGOs expects a MapSchedule component on this prefab's root and a RawImage on it
    /// or beneath it.
    /// </summary>
    public GameObject _mapPrefab;
    /// <summary>
    /// Instantiated once per regular game and once per playoff game, parented to its season map;
    /// InstantiateMapGOs reads a MapGame component from each instance.
    /// </summary>
    public GameObject _mapGamePrefab;
    public GameObject _pendingLinePrefab;
    
    /// <summary>
    /// Background textures chosen by GetTextureFromMapName, mostly by substring match on the
    /// season's map name.
    /// </summary>
    public Texture _canadaMapTexture;
    public Texture _northAmericaTexture;
    public Texture _canadaEastTexture;
    public Texture _canadaWestTexture;
    public Texture _usTexture;
    public Texture _usNorthEastTexture;
    public Texture _usSouthEastTexture;
    public Texture _usNorthTexture;
    public Texture _usSouthTexture;
    public Texture _usWestTexture;
    public Texture _swedenTexture;
    public Texture _swissTexture;
    public Texture _germanyTexture;
    public Texture _finlandTexture;

    public InputField _seasonNumberText;
    /// <summary>
    /// Template season copied by GenerateSeasons; its _games and _playoffs lists are iterated
    /// without null checks.
    /// </summary>
    public MapSchedule DummyData;

    /// <summary>
    /// Set by the first load that passes its guard and never reset, so only one load per session is
    /// accepted; both exports refuse to run while it is false.
    /// </summary>
    bool SeasonsProvided;

    /// <summary>
    /// The seven table assets read by ImportConfTablesToJsonFiles; each one's text is read without
    /// a null check, so all must be assigned before ImportJsonConfTables runs.
    /// </summary>
    public TextAsset PlayoffConfigTableJson;
    public TextAsset MapScheduleConfigTableJson;
    public TextAsset UniformColorTableJson;
    public TextAsset GameInfoTableJson;
    public TextAsset IncentiveTableJson;
    public TextAsset SecondaryIncentiveTableJson;
    public TextAsset RosterInfoTableJson;

    /// <summary>
    /// Flat tables filled either by ConvertMapSchedule2ConfTables for export or by
    /// ImportConfTablesToJsonFiles for import; rows relate through map id, game id and playoff flag
    /// rather than by nesting.
    /// </summary>
    public List<PlayoffConfig> _playoffConfigTable = new List<PlayoffConfig>();
    public List<MapScheduleConfig> _mapScheduleConfigTable = new List<MapScheduleConfig>();
    public List<UniformColor> _uniformColorTable = new List<UniformColor>();
    public List<GameInfo> _gameInfoTable = new List<GameInfo>();
    public List<Incentive> _incentiveTable = new List<Incentive>();
    public List<SecondaryIncentive> _secondaryIncentiveTable = new List<SecondaryIncentive>();
    public List<RosterInfo> _rosterInfoTable = new List<RosterInfo>();

    /// <summary>
    /// Unity calls Start once, before the first frame in which this component is active.
    /// </summary>
    void Start()
    {
        LocalizationUtil.instance.Init();
    }

    public void LoadSeasons()
    {
        // An unassigned document leaves SeasonsProvided false, so a table import can still be done
        // afterwards.
        if (MapJson == null)
        {
            return;
        }

        if (SeasonsProvided)
        {
            Debug.LogError("Maps are loaded already. Pls restart App and load Map from either MapSchedule.json or MapScheduleTables Folder");
            return;
        }

        // The flag is set before parsing, so a document that fails to parse still blocks any later
        // load until the app restarts.
        SeasonsProvided = true;
        MapScheduleConfigList newJson = JsonUtility.FromJson<MapScheduleConfigList>(MapJson.text);
        InstantiateMapGOs(newJson);
    }

    /// <summary>
    /// Produces numberOfSeasons copies of DummyData with ids 0 to numberOfSeasons-1, zero xp and no
    /// playoff config; for 3 it yields ids 0, 1 and 2. The template's GameInfo objects are added by
    /// reference, so every generated season shares the same instances. A count of zero or less
    /// yields an empty list.
    /// </summary>
    MapScheduleConfigList GenerateSeasons(int numberOfSeasons)
    {
        MapScheduleConfigList seasonsConfig = new MapScheduleConfigList();

        List<MapScheduleConfig> seasonsList = new List<MapScheduleConfig>();

        for (int i = 0; i < numberOfSeasons; i++)
        {
            MapScheduleConfig tempSeason = new MapScheduleConfig();
            tempSeason._id = i;
            tempSeason._mapName = DummyData._mapName;
            tempSeason._xpNeededToLevelUp = 0;

            List<GameInfo> tempGames = new List<GameInfo>();
            foreach (var tempGame in DummyData._games)
            {
                tempGames.Add(tempGame._gameInfo);
            }
            tempSeason._games = tempGames;

            List<GameInfo> tempPlayoffs = new List<GameInfo>();
            foreach (var tempPO in DummyData._playoffs)
            {
                tempPlayoffs.Add(tempPO._gameInfo);
            }
            tempSeason._playoffs = tempPlayoffs;

            seasonsList.Add(tempSeason);
        }
        seasonsConfig.mapSchedules = seasonsList;
        return seasonsConfig;
    }

    /// <summary>
    /// Spawns one map object per season with its image, then one marker per game and per playoff
    /// game, and records each season in MapSchedules.
    /// </summary>
    void InstantiateMapGOs(MapScheduleConfigList mapJson)
    {
        if (_mapContainer == null)
        {
            // GameObject.Find returns null when no active object has that name, and the transform
            // access then throws.
            _mapContainer = GameObject.Find("MapContainer").transform;
        }
        // The sorted list is written back into the argument, so the caller's config is reordered
        // too. Names use the sorted position i, not the id: seasons with ids 4 and 9 become Season
        // Map - 0 and Season Map - 1.
        mapJson.mapSchedules = mapJson.mapSchedules.OrderBy(config => config._id).ToList();
        for (int i = 0; i < mapJson.mapSchedules.Count; i++)
        {
            var mapScheduleSeason = mapJson.mapSchedules[i];

            GameObject map = Instantiate(_mapPrefab, _mapContainer);
            map.name = "Season Map - " + i;

            // GetComponentInChildren returns the first RawImage found, searching the root as well;
            // if the prefab has several, only that one is configured.
            RawImage img = map.GetComponentInChildren<RawImage>();
            // The texture lookup matches mostly by substring, while position and size mostly need
            // exact names, so a name can receive a texture yet keep a zero position and size.
            img.texture = GetTextureFromMapName(mapScheduleSeason._mapName);
            img.gameObject.transform.localPosition = GetPosForMapName(mapScheduleSeason._mapName);
            img.gameObject.GetComponent<RectTransform>().sizeDelta = GetSizeForMapName(mapScheduleSeason._mapName);
            MapSchedule mapSchedule = map.GetComponent<MapSchedule>();
            mapSchedule._id = mapScheduleSeason._id;
            mapSchedule._mapName = mapScheduleSeason._mapName;
            mapSchedule._xpNeededToLevelUp = mapScheduleSeason._xpNeededToLevelUp;
            mapSchedule._playoffConfig = mapScheduleSeason._playoffConfig;

            List<MapGame> tempGames = new List<MapGame>();
            for (int j = 0; j < mapScheduleSeason._games.Count; j++)
            {
                var gameInfo = mapScheduleSeason._games[j];

                GameObject gObj = Instantiate(_mapGamePrefab, map.transform);
                gObj.name = string.Format("Season - {0}, Game - {1}", i.ToString(), j.ToString());
                // The marker's local position depends on both the game's city and the season's map
                // name.
                gObj.transform.localPosition = MapScheduleManager.GetPositionForCity(gameInfo.GetCity(), mapScheduleSeason._mapName);

                MapGame tempMapGame = gObj.GetComponent<MapGame>();

                // The marker holds the result of GameInfo.Clone, not the parsed GameInfo itself.
                GameInfo cloneGameInfo = gameInfo.Clone();
                tempMapGame._gameInfo = cloneGameInfo;
                tempGames.Add(tempMapGame);
            }
            mapSchedule._games = tempGames;

            // Playoff markers are built the same way but named with the Playoff prefix and kept in
            // a separate list, so both exports can tell the two kinds apart.
            List<MapGame> tempPlayoffs = new List<MapGame>();
            for (int k = 0; k < mapScheduleSeason._playoffs.Count; k++)
            {
                var playoffInfo = mapScheduleSeason._playoffs[k];

                GameObject gObj = Instantiate(_mapGamePrefab, map.transform);
                gObj.name = string.Format("Playoff - {0}, Game - {1}", i.ToString(), k.ToString());
                gObj.transform.localPosition = MapScheduleManager.GetPositionForCity(playoffInfo.GetCity(), mapScheduleSeason._mapName);

                MapGame tempMapGame = gObj.GetComponent<MapGame>();

                GameInfo cloneGameInfo = playoffInfo.Clone();
                tempMapGame._gameInfo = cloneGameInfo;
                tempPlayoffs.Add(tempMapGame);
            }
            mapSchedule._playoffs = tempPlayoffs;

            MapSchedules.Add(mapSchedule);
        }
    }

    /// <summary>
    /// Rebuilds a nested config from the live components, taking each marker's current _gameInfo.
    /// It then overwrites MapSchedule.json in persistentDataPath with pretty-printed JSON; the
    /// logged path shows where the file lands.
    /// </summary>
    public void ExportJson()
    {
        if (!SeasonsProvided)
        {
            Debug.LogError("No Maps!!! Pls load Maps from either MapSchedule.json or MapScheduleTables Folder");
            return;
        }

        MapScheduleConfigList mapSchedule = new MapScheduleConfigList();
        List<MapScheduleConfig> tempSeasonsList = new List<MapScheduleConfig>();
        foreach (var map in MapSchedules)
        {
            MapScheduleConfig season = new MapScheduleConfig();
            List<GameInfo> tempGameList = new List<GameInfo>();
            foreach (var tG in map._games)
            {
                tempGameList.Add(tG._gameInfo);
            }
            season._id = map._id;
            season._games = tempGameList;
            season._mapName = map._mapName;

            List<GameInfo> tempPlayoffsList = new List<GameInfo>();
            foreach (var tPO in map._playoffs)
            {
                tempPlayoffsList.Add(tPO._gameInfo);
            }
            season._playoffs = tempPlayoffsList;
            season._playoffConfig = map._playoffConfig;
            season._xpNeededToLevelUp = map._xpNeededToLevelUp;


            tempSeasonsList.Add(season);
        }

        mapSchedule.mapSchedules = tempSeasonsList;

        Debug.Log(Application.persistentDataPath);
        string json = JsonUtility.ToJson(mapSchedule, true);
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "MapSchedule.json"), json);

    }

    /// <summary>
    /// Checks run in order and the first hit wins. Only Canada West needs an exact match; the rest
    /// match by substring, so Canada East 2 gets the Canada East texture and US North East gets the
    /// US North one. Unknown names return null, leaving the image without a texture, and a null
    /// name throws.
    /// </summary>
    Texture GetTextureFromMapName(string mapName)
    {
        if (mapName.Equals("Canada West"))
        {
            return _canadaWestTexture;
        }

        if (mapName.Contains("Canada East"))
        {
            return _canadaEastTexture;
        }

        if (mapName.Contains("Canada Map"))
        {
            return _canadaMapTexture;
        }

        if (mapName.Contains("US West"))
        {
            return _usWestTexture;
        }

        if (mapName.Contains("US North"))
        {
            return _usNorthTexture;
        }

        if (mapName.Contains("US South East"))
        {
            return _usSouthEastTexture;
        }

        if (mapName.Contains("NorthAmerica"))
        {
            return _northAmericaTexture;
        }

        if(mapName.Contains("Sweden"))
        {
            return _swedenTexture;
        }

        if(mapName.Contains("Swiss"))
        {
            return _swissTexture;
        }

        if(mapName.Contains("Germany"))
        {
            return _germanyTexture;
        }

        if(mapName.Contains("Finland"))
        {
            return _finlandTexture;
        }

        return null;
    }

    /// <summary>
    /// Local offset for the map image. The first eight names need an exact, case-sensitive match
    /// and the last three a substring match; any other name falls back to the origin.
    /// </summary>
    Vector2 GetPosForMapName(string mapName)
    {
        if (mapName.Equals("Canada West"))
        {
            return new Vector2(181, -22);
        }

        if (mapName.Equals("Canada East"))
        {
            return new Vector2(-303, 17);
        }

        if (mapName.Equals("Canada Map"))
        {
            return new Vector2(60, -85);
        }

        if (mapName.Equals("US West"))
        {
            return new Vector2(35, -150);
        }

        if (mapName.Equals("US North"))
        {
            return new Vector2(33, 264);
        }

        if (mapName.Equals("US South East"))
        {
            return new Vector2(31, -90);
        }

        if (mapName.Equals("NorthAmerica"))
        {
            return new Vector2(-22, -152);
        }

        if(mapName.Equals("Sweden"))
        {
            return new Vector2(-14, 81);
        }

        if(mapName.Contains("Swiss"))
        {
            return new Vector2(-5.55f, -3.75f);
        }

        if(mapName.Contains("Germany"))
        {
            return new Vector2(5.34f, -1.5f);
        }

        if(mapName.Contains("Finland"))
        {
            return new Vector2(164, 171);
        }

        return new Vector2(0.0f, 0.0f);
    }

    /// <summary>
    /// The result becomes the image's RectTransform sizeDelta, with names matched as in
    /// GetPosForMapName; an unmatched name gets a zero size.
    /// </summary>
    Vector2 GetSizeForMapName(string mapName)
    {
        if (mapName.Equals("Canada West"))
        {
            return new Vector2(2496.4f, 2496.2f);
        }

        if (mapName.Equals("Canada East"))
        {
            return new Vector2(2896.5f, 3592.7f);
        }

        if (mapName.Equals("Canada Map"))
        {
            return new Vector2(2507, 3110);
        }

        if (mapName.Equals("US West"))
        {
            return new Vector2(2487, 3084);
        }

        if (mapName.Equals("US North"))
        {
            return new Vector2(1916.6f, 2377.3f);
        }

        if (mapName.Equals("US South East"))
        {
            return new Vector2(1824, 2263);
        }

        if (mapName.Equals("NorthAmerica"))
        {
            return new Vector2(2122.5f, 2632.6f);
        }

        if(mapName.Equals("Sweden"))
        {
            return new Vector2(1487, 1843.6f);
        }

        if(mapName.Contains("Swiss"))
        {
            return new Vector2(1429f, 1185.6f);
        }

        if(mapName.Contains("Germany"))
        {
            return new Vector2(1572.9f, 1074.4f);
        }

        if(mapName.Contains("Finland"))
        {
            return new Vector2(1856, 2301.4f);
        }

        return new Vector2(0.0f, 0.0f);
    }

    /// <summary>
    /// Assigns new lists instead of clearing the old ones, so each conversion starts from empty
    /// tables and a second export does not repeat earlier rows.
    /// </summary>
    void ResetJsonConfTables ()
    {
        _playoffConfigTable = new List<PlayoffConfig>();
        _mapScheduleConfigTable = new List<MapScheduleConfig>();
        _uniformColorTable = new List<UniformColor>();
        _gameInfoTable = new List<GameInfo>();
        _incentiveTable = new List<Incentive>();
        _secondaryIncentiveTable = new List<SecondaryIncentive>();
        _rosterInfoTable = new List<RosterInfo>();
    }

    /// <summary>
    /// Flattens every live season into table rows: one schedule row, an optional playoff config row
    /// tagged with the map id, and game rows via ConvertGameInfo2ConfTables. Example: a map with id
    /// 2, three games and one playoff game adds one schedule row, four game rows and sixteen
    /// uniform color rows.
    /// </summary>
    void ConvertMapSchedule2ConfTables ()
    {
        ResetJsonConfTables();

        foreach (var map in MapSchedules)
        {
            MapScheduleConfig season = new MapScheduleConfig();

            season._id = map._id;
            season._mapName = map._mapName;
            season._xpNeededToLevelUp = map._xpNeededToLevelUp;

            // Games get their own table, so the schedule row carries only its scalar fields.
            season._games = null;
            season._playoffs = null;

            _mapScheduleConfigTable.Add(season);

            // A season without a playoff config gets no row here, and the import side then logs it
            // as missing.
            if (map._playoffConfig != null)
            {
                PlayoffConfig playoffCfg = map._playoffConfig.Clone();
                playoffCfg.__mapScheduleId = map._id;
                _playoffConfigTable.Add(playoffCfg);
            }

            foreach (var tG in map._games)
            {
                ConvertGameInfo2ConfTables(map._id, tG._gameInfo, false);
            }

            foreach (var tPO in map._playoffs)
            {
                ConvertGameInfo2ConfTables(map._id, tPO._gameInfo, true);
            }
        }

        Debug.Log("Export Map Schedule Table to this path: " + Application.persistentDataPath);
    }

    /// <summary>
    /// Turns one game into rows: the game itself, four uniform color rows, a secondary incentive
    /// row plus one row per nested incentive, and one row per CPU roster entry, each tagged with
    /// map id, game id and playoff flag. Nested data is nulled on the copied game after its rows
    /// are written, so the game row holds only its own fields.
    /// </summary>
    void ConvertGameInfo2ConfTables ( int mapScheduleId, GameInfo gameinfo, bool isPlayoff)
    {
        GameInfo newGame = gameinfo.Clone();
        newGame.__mapScheduleId = mapScheduleId;
        newGame.__isPlayOffGame = isPlayoff;

        // Color rows are keyed by the game's _id. Import looks them up by map id, game id, playoff
        // flag and type, so two games in one map and category with the same id produce duplicate
        // keys that import resolves to white.
        UniformColor uColor = new UniformColor ( mapScheduleId, gameinfo._id, newGame.__isPlayOffGame, UniformType.Jersery, newGame._jerseryColor);
        _uniformColorTable.Add(uColor);
        uColor = new UniformColor ( mapScheduleId, gameinfo._id, newGame.__isPlayOffGame, UniformType.Pant, newGame._pantColor);
        _uniformColorTable.Add(uColor);
        uColor = new UniformColor ( mapScheduleId, gameinfo._id, newGame.__isPlayOffGame, UniformType.Stripe, newGame._stripeColor);
        _uniformColorTable.Add(uColor);
        uColor = new UniformColor ( mapScheduleId, gameinfo._id, newGame.__isPlayOffGame, UniformType.Accent, newGame._accentColor);
        _uniformColorTable.Add(uColor);

        if (newGame.secondaryIncentives != null)
        {
            // The cloned header row has its nested list cleared. The nested incentives are read
            // through newGame before newGame.secondaryIncentives is nulled below, so reversing
            // that order would lose them. A null nested list makes the foreach throw.
            SecondaryIncentive secIncentive = newGame.secondaryIncentives.Clone();
            secIncentive.updateExtRef(mapScheduleId, newGame._id, isPlayoff);
            secIncentive.secondaryIncentives = null;
            _secondaryIncentiveTable.Add(secIncentive);

            foreach (var incentive in newGame.secondaryIncentives.secondaryIncentives)
            {
                Incentive newInc = incentive.Clone();
                newInc.updateExtRef(mapScheduleId, newGame._id, isPlayoff);
                _incentiveTable.Add(newInc);
            }

            newGame.secondaryIncentives = null;
        }

        // Each roster entry is tagged with its map, game and playoff flag so that
        // ConvertConfTable3GameInfo can regroup the entries per game.
        if (newGame._cpuRoster != null)
        {
            foreach (var ri in newGame._cpuRoster)
            {
                RosterInfo ri2 = ri.Clone();
                ri2.updateRef(mapScheduleId, newGame._id, isPlayoff);
                _rosterInfoTable.Add(ri2);
            }

            newGame._cpuRoster = null;
        }

        _gameInfoTable.Add(newGame);
    }

    /// <summary>
    /// Writes the seven tables as separate pretty-printed files under MapScheduleTables in
    /// persistentDataPath, overwriting existing files. CreateDirectory does nothing if the folder
    /// already exists. Each list is wrapped in a holder class because JsonUtility cannot serialize
    /// a bare list as the top-level value.
    /// </summary>
    void ExportConfTablesToJsonFiles ()
    {
        string json;

        string MapScheduleTablesDir = Path.Combine(Application.persistentDataPath, "MapScheduleTables");
        Directory.CreateDirectory(MapScheduleTablesDir);

        PlayoffConfigExtTable playoffCfgTable = new PlayoffConfigExtTable() { list = _playoffConfigTable };
        json = JsonUtility.ToJson(playoffCfgTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_PlayoffConfigTable.json"), json);
        Debug.Log("Exported MS_PlayoffConfigTable.json with " + _playoffConfigTable.Count + " records");

        MapScheduleConfigList mapScheduleTable = new MapScheduleConfigList { mapSchedules = _mapScheduleConfigTable };
        json = JsonUtility.ToJson(mapScheduleTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_MapScheduleConfigTable.json"), json);
        Debug.Log("Exported MS_MapScheduleConfigTable.json with " + _mapScheduleConfigTable.Count + " records");

        UniformColorExtTable uniformColorTable = new UniformColorExtTable () { list = _uniformColorTable };
        json = JsonUtility.ToJson(uniformColorTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_UniformColorTable.json"), json);
        Debug.Log("Exported MS_UniformColorTable.json with " + _uniformColorTable.Count + " records");

        GameInfoExtTable gameInfoTable = new GameInfoExtTable() { list = _gameInfoTable };
        json = JsonUtility.ToJson(gameInfoTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_GameInfoTable.json"), json);
        Debug.Log("Exported MS_GameInfoTable.json with " + _gameInfoTable.Count + " records");

        SecondaryIncentiveExtTable secondaryIncentiveTable = new SecondaryIncentiveExtTable() { list = _secondaryIncentiveTable };
        json = JsonUtility.ToJson(secondaryIncentiveTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_SecondaryIncentiveTable.json"), json);
        Debug.Log("Exported MS_SecondaryIncentiveExtTable.json with " + _secondaryIncentiveTable.Count + " records");

        IncentiveExtTable incentiveTable = new IncentiveExtTable() { list = _incentiveTable };
        json = JsonUtility.ToJson(incentiveTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_IncentiveTable.json"), json);
        Debug.Log("Exported MS_IncentiveTable.json with " + _incentiveTable.Count + " records");

        RosterInfoExtTable rosterInfoTable = new RosterInfoExtTable() { list = _rosterInfoTable };
        json = JsonUtility.ToJson(rosterInfoTable, true);
        File.WriteAllText(Path.Combine(MapScheduleTablesDir, "MS_RosterInfoTable.json"), json);
        Debug.Log("Exported MS_RosterInfoTable.json with " + _rosterInfoTable.Count + " records");
    }

    /// <summary>
    /// Replaces each table with the list read from its asset, in a fixed order. A missing asset or
    /// malformed text throws, so the tables already read stay replaced and the later ones keep
    /// their old contents.
    /// </summary>
    void ImportConfTablesToJsonFiles ()
    {
        PlayoffConfigExtTable playOffCfgInfo = JsonUtility.FromJson<PlayoffConfigExtTable>(PlayoffConfigTableJson.text);
        _playoffConfigTable = playOffCfgInfo.list;
        Debug.Log("Imported MS_PlayoffConfigTable.json with " + _playoffConfigTable.Count + " records");

        MapScheduleConfigList mapSchedulesInfo = JsonUtility.FromJson<MapScheduleConfigList>(MapScheduleConfigTableJson.text);
        _mapScheduleConfigTable = mapSchedulesInfo.mapSchedules;
        Debug.Log("Imported MS_MapScheduleConfigTable.json with " + _mapScheduleConfigTable.Count + " records");

        UniformColorExtTable uniformColorInfo = JsonUtility.FromJson<UniformColorExtTable>(UniformColorTableJson.text);
        _uniformColorTable = uniformColorInfo.list;
        Debug.Log("Imported MS_UniformColorTable.json with " + _uniformColorTable.Count + " records");

        GameInfoExtTable gameInfo = JsonUtility.FromJson<GameInfoExtTable>(GameInfoTableJson.text);
        _gameInfoTable = gameInfo.list;
        Debug.Log("Imported MS_GameInfoTable.json with " + _gameInfoTable.Count + " records");

        SecondaryIncentiveExtTable secondaryIncentiveInfo = JsonUtility.FromJson<SecondaryIncentiveExtTable>(SecondaryIncentiveTableJson.text);
        _secondaryIncentiveTable = secondaryIncentiveInfo.list;
        Debug.Log("Imported MS_SecondaryIncentiveExtTable.json with " + _secondaryIncentiveTable.Count + " records");

        IncentiveExtTable incentiveInfo = JsonUtility.FromJson<IncentiveExtTable>(IncentiveTableJson.text);
        _incentiveTable = incentiveInfo.list;
        Debug.Log("Imported MS_IncentiveTable.json with " + _incentiveTable.Count + " records");

        RosterInfoExtTable rosterInfo = JsonUtility.FromJson<RosterInfoExtTable>(RosterInfoTableJson.text);
        _rosterInfoTable = rosterInfo.list;
        Debug.Log("Imported MS_RosterInfoTable.json with " + _rosterInfoTable.Count + " records");

    }

    /// <summary>
    /// Rebuilds nested seasons from the tables in ascending map id order. The schedule rows
    /// themselves are reused and filled in with their playoff config and game lists. A map without
    /// a playoff config row only logs an error and is still included.
    /// </summary>
    MapScheduleConfigList ConvertConfTables2MapScheduleConfigList ()
    {
        List<MapScheduleConfig> orderedMSCalenderTable = _mapScheduleConfigTable.OrderBy(config => config._id).ToList();

        List<MapScheduleConfig> seasonsList = new List<MapScheduleConfig>();
        for (int ii = 0; ii < orderedMSCalenderTable.Count; ii++)
        {
            MapScheduleConfig temp = orderedMSCalenderTable[ii];
            int mapScheduleId = temp._id;

            Debug.Log("Processing Map " + mapScheduleId);
            
            // Find returns the first row with this map id, so any further rows for the same map
            // are ignored.
            PlayoffConfig playoffCfg = _playoffConfigTable.Find(o => o.__mapScheduleId == mapScheduleId);
            if (playoffCfg != null)
            {
                temp._playoffConfig = playoffCfg.Clone();
            } else
            {
                Debug.LogError("Processing Map " + mapScheduleId + " PlayoffConfig is missing");
            }

            temp._games = ConvertConfTable3GameInfo(mapScheduleId, false);
            temp._playoffs = ConvertConfTable3GameInfo(mapScheduleId, true);

            seasonsList.Add(temp);
        }

        return new MapScheduleConfigList { mapSchedules = seasonsList };
    }

    /// <summary>
    /// Looks up one color row by map, game, playoff flag and uniform part. Exactly one match
    /// returns its channels cast to bytes. No match (Find then yields null) or several matches
    /// (each logged) fall through to opaque white; for example, two Jersey rows for map 2, game 5
    /// are both logged and the jersey becomes 255/255/255/255.
    /// </summary>
    Color32 extractUnitformColor ( int mapId, int gameId, bool isPlayoff, UniformType type )
    {
        var queryRes = _uniformColorTable.FindAll(o => o.__mapScheduleId == mapId &&
                                                       o.__gameId == gameId &&
                                                       o.__isPlayOffGame == isPlayoff &&
                                                       o.__type == type);

        if (queryRes == null) 
        {
            Debug.LogError("Can't find uniform color for Map " + mapId + " Game " + gameId + " isPlayoff " + isPlayoff + " type " + type);
        } else if (queryRes.Count > 1)
        {
            Debug.LogError("Find " + queryRes.Count + " colors for Map " + mapId + " Game " + gameId + " isPlayoff " + isPlayoff + " type " + type);
            foreach ( var color in queryRes) {
                Debug.LogWarning("Find map " + color.__mapScheduleId + " game " + color.__gameId + " isPO " + color.__isPlayOffGame + " type " + color.__type + 
                                 " color: " + color.r + "/" + color.g + "/" + color.b + "/" + color.a);
            }
        }
        else
        {

            UniformColor uColor = _uniformColorTable.Find(o => o.__mapScheduleId == mapId &&
                                                               o.__gameId == gameId &&
                                                               o.__isPlayOffGame == isPlayoff &&
                                                               o.__type == type);
            
            if (uColor != null) { 
                return new Color32 ((byte)uColor.r, (byte)uColor.g, (byte)uColor.b, (byte)uColor.a);
            }
        }

        Debug.LogWarning("Use Default Color for Map " + mapId + " Game " + gameId + " isPlayoff " + isPlayoff + " type " + type);
        return new Color32 (255, 255, 255, 255);
    }

    /// <summary>
    /// Rebuilds one map's regular or playoff games in ascending _id order. Each is a clone of its
    /// table row with colors, incentives and roster joined back in; when there are no matching rows
    /// it returns an empty list.
    /// </summary>
    List<GameInfo> ConvertConfTable3GameInfo (int mapId, bool isPlayoff)
    {
        List<GameInfo> allGameInfo = _gameInfoTable.FindAll(o => o.__mapScheduleId == mapId && o.__isPlayOffGame == isPlayoff);

        List<GameInfo> generatedList = new List<GameInfo>();

        if (allGameInfo != null)
        { 
            allGameInfo = allGameInfo.OrderBy(o => o._id).ToList();

            for (int ii = 0; ii < allGameInfo.Count; ii++)
            {
                GameInfo game = allGameInfo[ii].Clone();

                Debug.Log("Processing Map " + mapId + " Game " + game._id);

                game._jerseryColor = extractUnitformColor ( mapId, game._id, isPlayoff, UniformType.Jersery );
                game._pantColor = extractUnitformColor(mapId, game._id, isPlayoff, UniformType.Pant);
                game._stripeColor = extractUnitformColor(mapId, game._id, isPlayoff, UniformType.Stripe);
                game._accentColor = extractUnitformColor(mapId, game._id, isPlayoff, UniformType.Accent);

                // Every matching incentive row is attached; when there are none the list is empty.
                List<Incentive> cIncentives = _incentiveTable.FindAll(o => o.__mapScheduleId == mapId && o.__gameId == game._id && o.__isPlayOffGame == isPlayoff);
                if (cIncentives == null) 
                {
                    cIncentives = new List<Incentive>();
                }

                // The matched table row itself receives the incentive list before it is cloned
                // onto the game. A game without a row keeps the secondaryIncentives its clone
                // already had, and an error is logged.
                SecondaryIncentive cSecIncentive = _secondaryIncentiveTable.Find(o => o.__mapScheduleId == mapId && o.__gameId == game._id && o.__isPlayOffGame == isPlayoff);
                if (cSecIncentive != null) 
                { 
                    cSecIncentive.incentives = cIncentives;
                    game.secondaryIncentives = cSecIncentive.Clone();
                } else
                {
                    Debug.LogError("Processing Map " + mapId + " Game " + game._id + " -- no secondaryIncentives");
                }

                // A team of six roster rows is expected; any other count is logged but still used
                // unchanged.
                List<RosterInfo> tempRI = _rosterInfoTable.FindAll ( o => o.__mapScheduleId == mapId && o.__gameId == game._id && o.__isPlayoffGame == isPlayoff );
                if (tempRI == null) {
                    tempRI = new List<RosterInfo>();
                    Debug.LogError("Processing Map " + mapId + " Game " + game._id + " -- missing roster info");
                } else if (tempRI.Count != 6) {
                    Debug.LogError("Processing Map " + mapId + " Game " + game._id + " -- got an opponent team of " + tempRI.Count);

                }

                game._cpuRoster = tempRI.Select(item => item.Clone()).ToList();

                generatedList.Add(game);
            }
        }

        return generatedList;
    }

    /// <summary>
    /// Conversion must run first, because the export step only serializes the tables as they
    /// currently stand.
    /// </summary>
    public void ExportJsonConfTables ()
    {
        if (!SeasonsProvided)
        {
            Debug.LogError("No Maps!!! Pls load Maps from either MapSchedule.json or MapScheduleTables Folder");
            return;
        }

        ConvertMapSchedule2ConfTables();
        ExportConfTablesToJsonFiles();
    }

    /// <summary>
    /// The flag is set before the import, so a failed import also blocks further loads. On success
    /// the tables are read, joined into nested seasons and spawned through the same path
    /// LoadSeasons uses.
    /// </summary>
    public void ImportJsonConfTables()
    {
        if (SeasonsProvided)
        {
            Debug.LogError("Maps are loaded already. Pls restart App and load Map from either MapSchedule.json or MapScheduleTables Folder");
            return;
        }

        SeasonsProvided = true;
        ImportConfTablesToJsonFiles();
        MapScheduleConfigList mapJson = ConvertConfTables2MapScheduleConfigList();
        InstantiateMapGOs(mapJson);
    }
}

/// <summary>
/// Nested shape of one season, used in MapSchedule.json and, with its game lists nulled, as a row
/// of the schedule table.
/// </summary>
[Serializable]
public class MapScheduleConfig
{
    public int _id;
    public string _mapName = "Canada Map";
    public int _xpNeededToLevelUp;
    public PlayoffConfig _playoffConfig;
    public List<GameInfo> _games = new List<GameInfo>();
    public List<GameInfo> _playoffs = new List<GameInfo>();
}

/// <summary>
/// Wrapper needed because JsonUtility reads and writes an object, not a bare list, at the top
/// level.
/// </summary>
[Serializable]
public class MapScheduleConfigList
{
    public List<MapScheduleConfig> mapSchedules;
}

/// <summary>
/// Holds three playoff thresholds and, when it is stored as a table row, the id of its season.
/// </summary>
[Serializable]
public class PlayoffConfig
{
    public int _minXpToEnter;
    public int _minWinToEnter;
    public int _maxLostAllowed;

    /// <summary>
    /// Stays -1 until ConvertMapSchedule2ConfTables tags the row with its season id; import matches
    /// rows on this value.
    /// </summary>
    public int __mapScheduleId = -1;
    // for easy references

    public PlayoffConfig Clone()
    {
        // MemberwiseClone copies every field, and since all of them are ints the copy shares
        // nothing with the original.
        return (PlayoffConfig)MemberwiseClone();
    }
}

  // this is the playoffCfg part
  [Serializable]
  public class PlayoffConfigExtTable
  {
      /// <summary>
      /// Holder for the rows written to and read from MS_PlayoffConfigTable.json.
      /// </summary>
      public List<PlayoffConfig> list;
  }

/// <summary>
/// Version numbers kept in short-named fields and exposed through read-only properties.
/// </summary>
[Serializable]
public class Setup
{

    public int cfg; // config file version
    public string msw; // min sw version
    public string csw; // cur sw version
    public int tos;    // terms of service version
    public int msg;    // motd version
    public int alert;  // alert version


    /// <summary>
    /// Each property returns its field unchanged, giving readable names while the serialized field
    /// names stay short.
    /// </summary>
    public int CfgVersion
    {
        get { return cfg; }
    }
    public string MinSwVersion
    {
        get { return msw; }
    }
    public string CurSwVersion
    {
        get { return csw; }
    }
    public int Tos
    {
        get { return tos; }
    }
    public int MsgVersion
    {
        get { return msg; }
    }
    public int AlertVersion
    {
        get { return alert; }
    }

    /// <summary>
    /// A shallow copy whose two string fields point to the same strings, which cannot be modified
    /// in place.
    /// </summary>
    public Setup Clone()
    {
        return (Setup)MemberwiseClone();
    }
}
