/*
 * Loads two JSON configs and turns them into game data and scene objects. At Start it reads
 * MS_LevelCapConfig.json into a league-by-rarity table, which GetLevelCap queries. GenerateMaps
 * first calls LoadMapScheduleConfig to read MapSchedule.json into _mapScheduleConfig. It then
 * creates one map prefab per schedule, gives it a texture chosen by map name, and spawns a game
 * prefab for every game at a fixed position looked up from the city and map name. Only the map
 * whose id equals the user's highest unlocked map index is left active. Until Start has loaded a
 * valid cap file, GetLevelCap returns Int32.MaxValue for every query.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity component; Start runs once before the first frame, so the cap table is filled only after
/// the component is enabled in a scene.
/// </summary>
public class MapScheduleManager : MonoBehaviour
{

    /// <summary>
    /// Instantiated once per schedule under _mapContainer; GenerateMaps reads a RawImage from its
    /// children and a MapSchedule from its root without null checks, so the prefab needs both.
    /// </summary>
    public GameObject _mapPrefab = null;
    /// <summary>
    /// Instantiated once per game as a child of its map object; it needs a MapGame component, which
    /// receives the game's GameInfo.
    /// </summary>
    public GameObject _mapGamePrefab = null;
    public GameObject _pendingLinePrefab = null;
    /// <summary>
    /// Parent for the map objects; if left unassigned, GenerateMaps looks for a scene object named
    /// "MapContainer".
    /// </summary>
    public Transform _mapContainer = null;
    /// <summary>
    /// Textures assigned by GetTextureFromMapName according to the schedule's _mapName; a name that
    /// matches none of its checks gets a null texture.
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

    /// <summary>
    /// Written by LoadMapScheduleConfig and replaced on every call; GenerateMaps reads it right
    /// after loading, so it reflects the file as of the last generation.
    /// </summary>
    public MapScheduleConfigList _mapScheduleConfig = null;

    /// <summary>
    /// Rebuilt as a fresh list on each GenerateMaps call, with one entry per configured schedule in
    /// file order.
    /// </summary>
    public List<MapSchedule> mapSchedules = new List<MapSchedule>();

    /// <summary>
    /// Indexed as [leagueId, rarity]; it stays null until a valid cap file is loaded, and cells
    /// absent from the file hold Int32.MaxValue.
    /// </summary>
    public int[,] levelCaps4LeagueAndRarity;

    // Start is called before the first frame update


    void Start()
    {
        // A missing local cap file makes File.ReadAllText throw here, so Start stops before the
        // table exists and GetLevelCap falls back to Int32.MaxValue.
        this.Load_MS_LevelCapConfigList();
    }

    /// <summary>
    /// Logs caps for a few league and rarity pairs; pairs outside the loaded table's bounds print
    /// Int32.MaxValue through GetLevelCap's catch.
    /// </summary>
    private void RunTest()
    {
        Debug.Log(" ApplyLevelCap (8, 0) returns " + this.GetLevelCap(8, 0));
        Debug.Log(" ApplyLevelCap (8, 1) returns " + this.GetLevelCap(8, 1));
        Debug.Log(" ApplyLevelCap (8, 2) returns " + this.GetLevelCap(8, 2));
        Debug.Log(" ApplyLevelCap (8, 3) returns " + this.GetLevelCap(8, 3));
        Debug.Log(" ApplyLevelCap (9, 3) returns " + this.GetLevelCap(9, 3));
        Debug.Log(" ApplyLevelCap (8, 4) returns " + this.GetLevelCap(8, 4));
    }

    /// <summary>
    /// Stays null unless customOppTeam.json exists in the config folder and parses into a GameInfo.
    /// </summary>
    private GameInfo _customOppTeamGameInfo = null;
    /// <summary>
    /// Optional override: a missing file is silently ignored, and a found file is reported with
    /// warnings so it stands out in the log.
    /// </summary>
    private void Load_CustomOppTeam()
    {
        string fileName = "customOppTeam.json";
        string configFolder = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(configFolder, fileName);
        if (System.IO.File.Exists(filePath))
        {
            Debug.LogWarning("MapShedule - find custom opp team configuration: " + filePath);
            var dataAsJson = System.IO.File.ReadAllText(filePath);
            _customOppTeamGameInfo = JsonUtility.FromJson<GameInfo>(dataAsJson);
            if (_customOppTeamGameInfo != null)
            {
                Debug.LogWarning("MapShedule - loaded custom opp team configuration");
            }
        }
    }
    /// <summary>
    /// Builds levelCaps4LeagueAndRarity from a JSON array of records, each holding a league id, a
    /// rarity and a cap. For example, records covering leagues 0 to 9 and rarities 0 to 3 produce a
    /// 10 by 4 table. Any pair the file omits keeps Int32.MaxValue, meaning no cap.
    /// </summary>
    private void Load_MS_LevelCapConfigList()
    {
        string fileName = "MS_LevelCapConfig.json";
        string configFolder = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(configFolder, fileName);
        string dataAsJson;

        // A path with a URL scheme cannot be read with File, so it is fetched through WWW instead.
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            WWW www = new WWW(filePath);
            // Spins until the request completes, blocking the calling thread for the whole
            // download.
            while (!www.isDone) { }
            dataAsJson = www.text;
        }
        else
        {
            dataAsJson = File.ReadAllText(filePath);
        }

        // JsonUtility cannot parse a top-level JSON array, so the array is wrapped as the "list"
        // field of an object matching MS_LevelCapConfigList.
        string wrappedJson = "{\"list\":" + dataAsJson + "}";

        MS_LevelCapConfigList configList = JsonUtility.FromJson<MS_LevelCapConfigList>(wrappedJson);
        // An unparsable or empty file only logs an error; the table is left as it was (null on
        // first load), and lookups then return Int32.MaxValue.
        if (configList == null || configList.list == null || configList.list.Count == 0)
        {
            Debug.LogError("MapScheduleManger - Invalid " + fileName);
        }
        else
        {
            // Each dimension is the highest index seen plus one. Records with league ids 0, 3 and
            // 8 give 9 league rows, and rows 1, 2 and 4 to 7 stay fully uncapped.
            int numOfRarity = 0;
            int numOfLeague = 0;
            foreach (MS_LevelCapConfig lc in configList.list)
            {
                if (lc._kRarity + 1 > numOfRarity) numOfRarity = lc._kRarity + 1;
                if (lc._kLeagueId + 1 > numOfLeague) numOfLeague = lc._kLeagueId + 1;
            }
            Debug.Log("MapScheduleManger - read " + fileName + " contains " + configList.list.Count + " records");
            Debug.Log("MapScheduleManger - levelCaps4LeagueAndRarity: numOfLeague:" + numOfLeague + "numOfRarity: " + numOfRarity);
            levelCaps4LeagueAndRarity = new int[numOfLeague, numOfRarity];
            // Fill every cell with Int32.MaxValue first, so combinations the file leaves out mean
            // "no cap" rather than a cap of 0.
            for (int j = 0; j < numOfLeague; j++)
            {
                for (int i = 0; i < numOfRarity; i++)
                {
                    levelCaps4LeagueAndRarity[j, i] = System.Int32.MaxValue;
                }
            }
            
            // If two records share a league and rarity pair, the later one in the file overwrites
            // the earlier one.
            foreach (MS_LevelCapConfig lc in configList.list)
            {
                levelCaps4LeagueAndRarity[lc._kLeagueId, lc._kRarity] = lc._vLevelCap;
            }
        }
    }

    /// <summary>
    /// Looks up the cap for a league and rarity pair. Any exception, such as an index outside the
    /// table or a table that was never loaded, returns Int32.MaxValue. With 4 rarities loaded,
    /// GetLevelCap(8, 4) is out of range and returns Int32.MaxValue.
    /// </summary>
    public int GetLevelCap(int leagueId, int rarity)
    {
        try {
            int levelCap = levelCaps4LeagueAndRarity[leagueId, rarity];
            return levelCap;
        } catch (System.Exception) {
            return System.Int32.MaxValue;
        }  
    }

    /// <summary>
    /// Reads MapSchedule.json into _mapScheduleConfig, using the same URL-or-file branch as the cap
    /// loader, and blocks until the text is available.
    /// </summary>
    public void LoadMapScheduleConfig()
    {
        string configFolder = Game.configController.GetConfigFolderPath();
        string filePath = Path.Combine(configFolder, "MapSchedule.json");
        string dataAsJson;

        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            WWW www = new WWW(filePath);
            while (!www.isDone) { }
            dataAsJson = www.text;
        }
        else
        {
            dataAsJson = System.IO.File.ReadAllText(filePath);
        }


        // Unlike the cap file, this JSON must already be an object with a mapSchedules field, so
        // no wrapping is added.
        _mapScheduleConfig = JsonUtility.FromJson<MapScheduleConfigList>(dataAsJson);

        // Each schedule's games are re-sorted by ascending _id, so games listed in file order 3,
        // 1, 2 are spawned and stored as 1, 2, 3. A schedule without a games array makes OrderBy
        // throw.
        foreach (var mapSchedule in _mapScheduleConfig.mapSchedules) {
            mapSchedule._games = mapSchedule._games.OrderBy(g => g._id).ToList();    
        }

    }

    /// <summary>
    /// Re-reads MapSchedule.json and creates a new map object, with its game markers, for every
    /// schedule. The mapSchedules list is replaced, and only the schedule matching
    /// Game.userInfo.hiUnlockedMapIdx is left visible.
    /// </summary>
    public void GenerateMaps()
    {
        if (_mapContainer == null) {
            // GameObject.Find returns null when no such object exists, so the .transform access
            // throws in that case.
            _mapContainer = GameObject.Find("MapContainer").transform;
        }
        // A fresh list is created before loading, so this call's schedules are the only entries in
        // it.
        mapSchedules = new List<MapSchedule>();
        this.LoadMapScheduleConfig();

        foreach (MapScheduleConfig map in _mapScheduleConfig.mapSchedules)
        {
            // The map object is parented under the container on creation, which keeps its UI
            // layout within that container.
            GameObject mapObject = Instantiate(_mapPrefab, _mapContainer);

            RawImage mapImage = mapObject.GetComponentInChildren<RawImage>();

            // The texture is chosen by substring checks on the map name; GetPositionForCity below
            // uses exact names, so both must agree for the markers to line up.
            mapImage.texture = this.GetTextureFromMapName(map._mapName);

            MapSchedule mapSchedule = mapObject.GetComponent<MapSchedule>();

            // Copies the configured id, playoff data, XP requirement and playoff config onto the
            // scene component; the game list is built separately because it holds MapGame
            // components rather than the config's GameInfo records.
            mapSchedule._id = map._id;
            mapSchedule._playoffGameInfos = map._playoffs;
            mapSchedule._xpNeededToLevelUp = map._xpNeededToLevelUp;
            mapSchedule._playoffConfig = map._playoffConfig;
            List<MapGame> mapGames = new List<MapGame>();

            foreach (GameInfo gameInfo in map._games)
            {
                // Each game marker is a child of its map object, so the position set next is
                // relative to that map.
                GameObject gameObject = Instantiate(_mapGamePrefab, mapObject.transform);
                // Cities with no entry in the table for this map name land at the map's local
                // origin (0, 0).
                gameObject.transform.localPosition = MapScheduleManager.GetPositionForCity(gameInfo.GetCity(), map._mapName);

                MapGame mapGame = gameObject.GetComponent<MapGame>();
                mapGame._gameInfo = gameInfo;

                mapGames.Add(mapGame);
            }

                // The MapGame list follows the sorted game order from LoadMapScheduleConfig.
                mapSchedule._games = mapGames;
            mapSchedules.Add(mapSchedule);
            // Every map is still created and kept in mapSchedules; only the one whose id equals
            // the highest unlocked index is active, and all others start hidden.
            mapObject.SetActive(mapSchedule._id == Game.userInfo.hiUnlockedMapIdx);

        }

    }

    /// <summary>
    /// Checks run in order and the first match wins. Only "Canada West" needs an exact match; the
    /// rest match on substrings, so any name containing "Sweden" gets the Sweden texture. Unmatched
    /// names return null.
    /// </summary>
    Texture GetTextureFromMapName(string mapName)
    {

        if (mapName.Equals("Canada West"))
        {
            return _canadaWestTexture;
        }

        // Substring match: any name containing "Canada East" takes this branch.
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


        // Checked before "US South East"; a name containing both substrings would get the US North
        // texture.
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

        if (mapName.Contains("Sweden"))
        {
            return _swedenTexture;
        }

        if (mapName.Contains("Swiss"))
        {
            return _swissTexture;
        }

        if (mapName.Contains("Germany"))
        {
            return _germanyTexture;
        }

        if (mapName.Contains("Finland"))
        {
            return _finlandTexture;
        }

        // A null result leaves the RawImage with no texture.
        return null;
    }

    /// <summary>
    /// Returns a fixed 2D position per map name. The first eight names need an exact match, while
    /// Swiss, Germany and Finland match on substrings. Any other name gives (0, 0).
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

        if (mapName.Equals("Sweden"))
        {
            return new Vector2(-14, 81);
        }

        // From here on, names only need to contain the text, so variants such as "Swiss League"
        // still match.
        if (mapName.Contains("Swiss"))
        {
            return new Vector2(-5.55f, -3.75f);
        }

        if (mapName.Contains("Germany"))
        {
            return new Vector2(5.34f, -1.5f);
        }

        if (mapName.Contains("Finland"))
        {
            return new Vector2(164, 171);
        }

        return new Vector2(0, 0);
    }

    /// <summary>
    /// Returns a fixed width and height per map name, using the same exact-then-substring matching
    /// order as GetPosForMapName; an unknown name gives a zero size.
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

        if (mapName.Equals("Sweden"))
        {
            return new Vector2(1487, 1843.6f);
        }

        if (mapName.Contains("Swiss"))
        {
            return new Vector2(1429, 1185.6f);
        }

        if (mapName.Contains("Germany"))
        {
            return new Vector2(1572.9f, 1074.4f);
        }

        if (mapName.Contains("Finland"))
        {
            return new Vector2(1856, 2301.4f);
        }

        return new Vector2(0, 0);
    }

    /// <summary>
    /// Static lookup of a city's marker position in a named map's local space. The map name must
    /// match exactly, and the same city has different coordinates on different maps: VANCOUVER is
    /// (-439, -196) on "Canada West" but (-548, 349) on "NorthAmerica". An unknown map name, or a
    /// city not listed for that map, returns (0, 0, 0).
    /// </summary>
    public static Vector3 GetPositionForCity(GameInfo.City city, string mapName)
    {

        float x = 0f;
        float y = 0f;

        // x and y start at 0, so each branch only overwrites them for the cities it lists.
        if (mapName.Equals("Canada West"))
        {
            switch (city)
            {
                case GameInfo.City.VICTORIA: x = -549; y = -266; break;
                case GameInfo.City.VANCOUVER: x = -439; y = -196; break;
                case GameInfo.City.KELOWNA: x = -483; y = 98; break;
                case GameInfo.City.CALGARY: x = 25; y = -235; break;
                case GameInfo.City.EDMONTON: x = 144; y = -22; break;
                case GameInfo.City.REGINA: x = 582; y = -319; break;
                case GameInfo.City.SASKATOON: x = 446; y = -95; break;
                case GameInfo.City.WINNIPEG: x = 280; y = 50; break;
            }
        }

        else if (mapName.Equals("Canada East"))
        {
            switch (city)
            {
                case GameInfo.City.OTTAWA: x = -273; y = -277; break;
                case GameInfo.City.TORONTO: x = -427; y = -361; break;
                case GameInfo.City.MONTREAL: x = -149; y = -246; break;
                case GameInfo.City.QUEBEC_CITY: x = -56; y = -113; break;
                case GameInfo.City.FREDERICTON: x = 138; y = -75; break;
                case GameInfo.City.HALIFAX: x = 305; y = -161; break;
                case GameInfo.City.SAINT_JOHNS: x = 682; y = 185; break;
            }
        }

        else if (mapName.Equals("Canada Map"))
        {
            switch (city)
            {
                case GameInfo.City.VANCOUVER: x = -614; y = -115; break;
                case GameInfo.City.EDMONTON: x = -396; y = -19; break;
                case GameInfo.City.CALGARY: x = -425; y = -147; break;
                case GameInfo.City.REGINA: x = -234; y = -181; break;
                case GameInfo.City.SASKATOON: x = -259; y = -67; break;
                case GameInfo.City.WINNIPEG: x = -80; y = -196; break;
                case GameInfo.City.FREDERICTON: x = 639; y = -214; break;
                case GameInfo.City.MONTREAL: x = 508; y = -271; break;
                case GameInfo.City.TORONTO: x = 374; y = -349; break;
            }
        }

        else if (mapName.Equals("US West"))
        {
            switch (city)
            {
                case GameInfo.City.SAN_DIEGO: x = -418; y = -526; break;
                case GameInfo.City.LOS_ANGELES: x = -502; y = -411; break;
                case GameInfo.City.SAN_JOSE: x = -559; y = -242; break;
                case GameInfo.City.SAN_FRANCISCO: x = -659; y = -119; break;
                case GameInfo.City.PORTLAND: x = -502; y = 342; break;
                case GameInfo.City.SEATTLE: x = -402; y = 472; break;
                case GameInfo.City.HELENA: x = 95; y = 285; break;
                case GameInfo.City.BOISE: x = -202; y = 125; break;
                case GameInfo.City.CHEYENNE: x = 301; y = -50; break;
                case GameInfo.City.DENVER: x = 386; y = -242; break;
                case GameInfo.City.SALT_LAKE_CITY: x = -50; y = -119; break;
                case GameInfo.City.LAS_VEGAS: x = -277; y = -285; break;
            }
        }

        else if (mapName.Equals("Sweden"))
        {
            switch (city)
            {
                case GameInfo.City.GAVLE: x = -68; y = -208; break;
                case GameInfo.City.STOCKHOLM: x = -58; y = -337; break;
                case GameInfo.City.GOTHENBURG: x = -583; y = -297; break;
                case GameInfo.City.KARLSTAD: x = -403; y = -188; break;
                case GameInfo.City.JONKOPING: x = -457; y = -382; break;
                case GameInfo.City.TIMRA: x = 82; y = -20; break;
                case GameInfo.City.LINKOPING: x = -235; y = -358; break;
                case GameInfo.City.LULEA: x = 488; y = 174; break;
                case GameInfo.City.MALMO: x = -676; y = -569; break;
                case GameInfo.City.MORA: x = -205; y = -68; break;
                case GameInfo.City.ANGELHOLM: x = -648; y = -498; break;
                case GameInfo.City.SKELLEFTEA: x = 396; y = 89; break;
                case GameInfo.City.VAXJO: x = -474; y = -491; break;
                case GameInfo.City.OREBRO: x = -290; y = -266; break;
            }
        }

        else if (mapName.Equals("Germany"))
        {
            switch (city)
            {
                case GameInfo.City.MANNHEIM: x = -185; y = -62; break;
                case GameInfo.City.AUGSBURGER: x = 78; y = -328; break;
                case GameInfo.City.DUSSELDORF: x = -466; y = 159; break;
                case GameInfo.City.INGOLSTADT: x = 143; y = -250; break;
                case GameInfo.City.WOLFSBURG: x = -51; y = 317; break;
                case GameInfo.City.ISERLOHN: x = -379; y = 188; break;
                case GameInfo.City.COLOGNE: x = -350; y = 100; break;
                case GameInfo.City.KREFELD: x = -444; y = 82; break;
                case GameInfo.City.NURNBERG: x = 120; y = -129; break;
                case GameInfo.City.STRAUBING: x = 272; y = -194; break;
                case GameInfo.City.BERLIN: x = 227; y = 284; break;
                case GameInfo.City.BREMERHAVEN: x = -230; y = 359; break;
                case GameInfo.City.MUNICH: x = 202; y = -328; break;
                case GameInfo.City.SCHWENNINGER: x = -334; y = -317; break;

            }
        }

        else if (mapName.Equals("Swiss"))
        {
            switch (city)
            {
                case GameInfo.City.ZURICH: x = 47; y = 328; break;
                case GameInfo.City.ZUG: x = 41; y = 201; break;
                case GameInfo.City.RAPPERSWIL: x = 149; y = 251; break;
                case GameInfo.City.DAVOS: x = 454; y = 6; break;
                case GameInfo.City.LUGANO: x = 270; y = -432; break;
                case GameInfo.City.AMBRI: x = 143; y = -165; break;
                case GameInfo.City.LANGNAU: x = -143; y = 50; break;
                case GameInfo.City.BIEL: x = -339; y = 143; break;
                case GameInfo.City.BERN: x = -286; y = 22; break;
                case GameInfo.City.FRIBOURG: x = -358; y = -50; break;
                case GameInfo.City.LAUSANNE: x = -515; y = -231; break;
                case GameInfo.City.GENEVA: x = -658; y = -410; break;
            }
        }

        else if (mapName.Equals("Finland"))
        {
            switch (city)
            {
                case GameInfo.City.OULU: x = 242; y = 417; break;
                case GameInfo.City.KUOPIO: x = 126; y = -121; break;
                case GameInfo.City.JYVASKYLA: x = -39; y = -146; break;
                case GameInfo.City.MIKKELI: x = 82; y = -252; break;
                case GameInfo.City.LAPPEENRANTA: x = 170; y = -315; break;
                case GameInfo.City.KOUVOLA: x = 73; y = -354; break;
                case GameInfo.City.LAHTI: x = -53; y = -301; break;
                case GameInfo.City.HELSINKI: x = -209; y = -373; break;
                case GameInfo.City.HAMEENLINNA: x = -170; y = -199; break;
                case GameInfo.City.TAMPERE_T: x = -189; y = -44; break;
                case GameInfo.City.VAASA: x = -393; y = 184; break;
                case GameInfo.City.PORI: x = -563; y = 63; break;
                case GameInfo.City.TAMPERE_I: x = -281; y = -34; break;
                case GameInfo.City.RAUMA: x = -577; y = -68; break;
                case GameInfo.City.TURKU: x = -436; y = -218; break;
            }
        }

        else if (mapName.Equals("US North"))
        {
            switch (city)
            {
                case GameInfo.City.PHOENIX: x = -511; y = -138; break;
                case GameInfo.City.SANTA_FE: x = -242; y = -83; break;
                case GameInfo.City.AUSTIN: x = 81; y = -350; break;
                case GameInfo.City.DALLAS: x = 165; y = -238; break;
                case GameInfo.City.OKLAHOMA_CITY: x = 136; y = -101; break;
                case GameInfo.City.TOPEKA: x = 181; y = 62; break;
                case GameInfo.City.LINCOLN: x = 117; y = 189; break;
                case GameInfo.City.PIERRE: x = 50; y = 339; break;
                case GameInfo.City.BISMARK: x = 17; y = 469; break;
                case GameInfo.City.ST_PAUL: x = 289; y = 369; break;
                case GameInfo.City.MADISON: x = 419; y = 283; break;
                case GameInfo.City.DES_MOINES: x = 279; y = 207; break;
                case GameInfo.City.ST_LOUIS: x = 397; y = 60; break;
                case GameInfo.City.LITTLE_ROCK: x = 333; y = -127; break;
                case GameInfo.City.BATON_ROUGE: x = 370; y = -335; break;
                case GameInfo.City.JACKSON: x = 451; y = -236; break;
                // MEMPHIS breaks without setting coordinates, so on this map it is placed at (0,
                // 0).
                case GameInfo.City.MEMPHIS: break;
            }
        }

        else if (mapName.Equals("US South East"))
        {
            // ST_LOUIS, LITTLE_ROCK, BATON_ROUGE and JACKSON also appear under "US North", each
            // with different coordinates here.
            switch (city)
            {
                case GameInfo.City.ST_LOUIS: x = -213; y = 162; break;
                case GameInfo.City.LITTLE_ROCK: x = -293; y = -90; break;
                case GameInfo.City.BATON_ROUGE: x = -227; y = -336; break;
                case GameInfo.City.JACKSON: x = -149; y = -218; break;
                case GameInfo.City.MONTGOMERY: x = 50; y = -162; break;
                case GameInfo.City.TAMPA_BAY: x = 305; y = -397; break;
                case GameInfo.City.MIAMI: x = 451; y = -518; break;
                case GameInfo.City.ATLANTA: x = 171; y = -62; break;
                case GameInfo.City.NASHVILLE: x = -1.5f; y = 62; break;
                case GameInfo.City.FRANKFORT: x = 98; y = 162; break;
                case GameInfo.City.CHICAGO: x = -100; y = 342; break;
                case GameInfo.City.DETROIT: x = 126; y = 419; break;
                case GameInfo.City.INDIANAPOLIS: x = 13; y = 262; break;
                case GameInfo.City.COLUMBUS: x = 171; y = 300; break;
                case GameInfo.City.CHARLESTON: x = 257; y = 200; break;
                case GameInfo.City.COLUMBIA: x = 324; y = -26; break;
                case GameInfo.City.RALEIGH: x = 462; y = 100; break;
                case GameInfo.City.PHILADELPHIA: x = 534; y = 319; break;
                case GameInfo.City.HARTFORD: x = 629; y = 444; break;
                case GameInfo.City.PITTSBURGH: x = 316; y = 342; break;
            }
        }

        else if (mapName.Equals("NorthAmerica"))
        {
            // The largest table; cities from both the Canadian and US maps reappear here with
            // coordinates for this map's own scale.
            switch (city)
            {
                case GameInfo.City.VANCOUVER: x = -548; y = 349; break;
                case GameInfo.City.PORTLAND: x = -603; y = 197; break;
                case GameInfo.City.SAN_FRANCISCO: x = -676; y = 15; break;
                case GameInfo.City.LOS_ANGELES: x = -605; y = -152; break;
                case GameInfo.City.PHOENIX: x = -440; y = -205; break;
                case GameInfo.City.LAS_VEGAS: x = -519; y = -71; break;
                case GameInfo.City.SALT_LAKE_CITY: x = -405; y = -3; break;
                case GameInfo.City.BOISE: x = -460; y = 130; break;
                case GameInfo.City.EDMONTON: x = -317; y = 454; break;
                case GameInfo.City.REGINA: x = -180; y = 312; break;
                case GameInfo.City.PIERRE: x = -94; y = 101; break;
                case GameInfo.City.DENVER: x = -221; y = -48; break;
                case GameInfo.City.DALLAS: x = 3; y = -279; break;
                case GameInfo.City.ST_LOUIS: x = 152; y = -84; break;
                case GameInfo.City.WINNIPEG: x = -7; y = 281; break;
                case GameInfo.City.TORONTO: x = 445; y = 112; break;
                case GameInfo.City.AUGUSTA: x = 670; y = 187; break;
                case GameInfo.City.HARTFORD: x = 623; y = 66; break;
                case GameInfo.City.WASHINGTON: x = 538; y = -34; break;
                case GameInfo.City.NASHVILLE: x = 299; y = -150; break;
                case GameInfo.City.RALEIGH: x = 521; y = -149; break;
                case GameInfo.City.ATLANTA: x = 383; y = -239; break;
                case GameInfo.City.BATON_ROUGE: x = 164; y = -355; break;
                case GameInfo.City.MIAMI: x = 513; y = -463; break;
                case GameInfo.City.SEATTLE: x = -562; y = 269; break;
                case GameInfo.City.SACRAMENTO: x = -656; y = 49; break;
                case GameInfo.City.SAN_JOSE: x = -648; y = -78; break;
                case GameInfo.City.ANAHEIM: x = -585; y = -132; break;
                case GameInfo.City.SAN_DIEGO: x = -585; y = -214; break;
                case GameInfo.City.HELENA: x = -355; y = 213; break;
                case GameInfo.City.CALGARY: x = -378; y = 370; break;
                case GameInfo.City.SASKATOON: x = -190; y = 422; break;
                case GameInfo.City.BISMARK: x = -75; y = 196; break;
                case GameInfo.City.CHEYENNE: x = -221; y = 43; break;
                case GameInfo.City.SANTA_FE: x = -250; y = -177; break;
                case GameInfo.City.AUSTIN: x = -41; y = -367; break;
                case GameInfo.City.OKLAHOMA_CITY: x = -31; y = -177; break;
                case GameInfo.City.ST_PAUL: x = 80; y = 120; break;
                case GameInfo.City.MADISON: x = 192; y = 76; break;
                case GameInfo.City.CHICAGO: x = 227; y = 7; break;
                case GameInfo.City.LITTLE_ROCK: x = 129; y = -205; break;
                case GameInfo.City.JACKSON: x = 206; y = -290; break;
                case GameInfo.City.MONTGOMERY: x = 304; y = -280; break;
                case GameInfo.City.FRANKFORT: x = 341; y = -95; break;
                case GameInfo.City.INDIANAPOLIS: x = 285; y = -29; break;
                case GameInfo.City.DETROIT: x = 310; y = 69; break;
                case GameInfo.City.COLUMBUS: x = 370; y = -18; break;
                case GameInfo.City.CHARLESTON: x = 430; y = -68; break;
                case GameInfo.City.COLUMBIA: x = 476; y = -213; break;
                case GameInfo.City.TAMPA_BAY: x = 482; y = -381; break;
                case GameInfo.City.TOPEKA: x = 17; y = -78; break;
                case GameInfo.City.RICHMOND: x = 528; y = -63; break;
                case GameInfo.City.PITTSBURGH: x = 451; y = 31; break;
                case GameInfo.City.BUFFALO: x = 472; y = 87; break;
                case GameInfo.City.NEW_YORK: x = 605; y = 72; break;
                case GameInfo.City.BOSTON: x = 667; y = 107; break;
                case GameInfo.City.LINCOLN: x = -23; y = 1; break;
                case GameInfo.City.OTTAWA: x = 514; y = 152; break;
                case GameInfo.City.MONTREAL: x = 549; y = 189; break;
                case GameInfo.City.QUEBEC_CITY: x = 590; y = 232; break;
                case GameInfo.City.PHILADELPHIA: x = 557; y = 16; break;
            }
        }

        // The two-argument Vector3 constructor sets z to 0, so markers lie flat on the map plane.
        return new Vector3(x, y);
    }
}
