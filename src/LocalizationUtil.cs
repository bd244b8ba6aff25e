using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Globalization;
using System;
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// Reads Localizations Sheet from a JSON file 
/// Singleton system
/// </summary>
public class LocalizationUtil : MonoBehaviour {

    /// <summary>
    /// The static GetString reads _instance directly, so instance must have been read at least once
    /// first. Init does this through SetLanguage.
    /// </summary>
    protected static LocalizationUtil _instance = null;

    protected static CultureInfo _cultureInfo;

    // Language toggle
    protected static Lang currentLang;

    // Dictionary containing all languages data
    private Dictionary<string, string> _localizedText;
    
    // Flag to indicate when file loaded
    private bool _isReady;
    
    // Language settings/toggling
    public delegate void DidToggleLanguage();
    public event DidToggleLanguage onLanguageToggle;
    private string playerPrefLanguageKey;

    //Used to disable all localization logs
    public static bool showLocalTextLogs;

    // This dictionary contains the key to the different files
    private Dictionary<Lang, string> localizations;

    /// <summary>
    /// Unity constructs MonoBehaviours itself. This map links each Lang to a file name in the
    /// config folder. A Lang without an entry here makes SetLanguage throw KeyNotFoundException.
    /// </summary>
    public LocalizationUtil()
    {
        playerPrefLanguageKey = "player_language";

        Dictionary<Lang, string> myLocalizations = new Dictionary<Lang, string>();
        myLocalizations.Add(Lang.EN, "English.json");
        myLocalizations.Add(Lang.FR, "French.json");
        localizations = myLocalizations;
    }

    /// <summary>
    /// Used for encapsulation, in case implementation needs to change
    /// </summary>
    public static LocalizationUtil instance
    {
        get {

            if (_instance == null)
            {
                _instance = FindObjectOfType<LocalizationUtil>();
            }            return _instance;
        }
    }

    /// <summary>
    /// Is the language data loaded from file?
    /// </summary>
    public static bool isReady
    {
        get {
            return instance._isReady;
        }
    }

    protected void Awake()
    {

    }

    /// <summary>
    /// Performs initial configuration
    /// </summary>
    public void Init()
    {
        _cultureInfo = CultureInfo.CurrentCulture;
        // The language comes from the saved PlayerPrefs value and defaults to EN. _cultureInfo is
        // the device culture whatever language is chosen, and it is used only to format
        // parameters.
        currentLang = ConvertLanguageString();
        SetLanguage(currentLang);
    }

    /// <summary>
    /// Runs once
    /// Loads data and sets _isLoaded to be true
    /// </summary>
    public void SetLanguage(Lang newLanguage)
    {
        // PlayerPrefs stores the enum name, for example "FR", which ConvertLanguageString parses
        // back on the next Init.
        currentLang = newLanguage;
        // remember this for next time the game is opened
        PlayerPrefs.SetString(playerPrefLanguageKey, newLanguage.ToString());

        // A local file never yields, so it loads completely inside StartCoroutine. A URL load
        // returns at the request and finishes on a later frame.
        instance.LoadData(localizations[newLanguage]);
    }

    /// <summary>
    /// The language argument is only checked for length. The value parsed is the saved PlayerPrefs
    /// value, with language as the fallback when nothing is saved. A saved "FR" gives FR, and an
    /// unknown name logs a warning and gives EN.
    /// </summary>
    private Lang ConvertLanguageString(string language = "EN")
    {
        Lang myLanguage = Lang.EN;
        if (language.Length == 2)
        {
            try
            {
                return (Lang)Enum.Parse(typeof(Lang), PlayerPrefs.GetString(playerPrefLanguageKey, language));
            }
            catch
            {
                Debug.LogWarningFormat("{0} is not a member of Lang enumeration", language);
                return myLanguage;
            }
        }
        else
        {
            Debug.LogWarningFormat("Expected a two letter language code, got {0} - defaulting to EN", language.Length);
            return myLanguage;
        }
    }

    public Lang GetLanguage()
    {
        // With nothing saved, GetString returns an empty string. Its length of 0 fails the
        // two-letter check, so the result is EN.
        return ConvertLanguageString(PlayerPrefs.GetString(playerPrefLanguageKey));
    }

    public string GetLanguageString()
    {
        return PlayerPrefs.GetString(playerPrefLanguageKey, "EN");
    }

    /// <summary>
    /// Executes Coroutine that loads language data from disk
    /// </summary>
    /// <param name="fileName"> name of the language file to load </param>
    public void LoadData(string fileName)
    {
        StartCoroutine(LoadLocalizedText(fileName));
    }

    /// <summary>
    /// IEnumerator function which loads full list of language data
    /// </summary>
    public IEnumerator LoadLocalizedText(string fileName)
    {
        // A new dictionary replaces the old one right away, so lookups during a URL load return
        // keys or defaults. _isReady is not reset and stays true from an earlier load.
        _localizedText = new Dictionary<string, string>();
        string cfgFolder;
        // Uses the game's config folder when Game and its config controller exist. Otherwise it
        // falls back to utility-config under streaming assets.
        if (Game.instance != null && Game.configController != null)
        {
            cfgFolder = Game.configController.GetConfigFolderPath();
        }
        else
        {
            cfgFolder = Path.Combine(Application.streamingAssetsPath, "utility-config");
        }

        string filePath = Path.Combine(cfgFolder, fileName);

        // check if filePath is a url - if so construct a url request
        if (filePath.Contains("://") || filePath.Contains(":///"))
        {
            var www = UnityWebRequest.Get(filePath);
            yield return www.SendWebRequest();
            string dataAsJson = www.downloadHandler.text;
            // An empty response logs an error, leaves the dictionary empty and still marks the
            // data ready.
            if (!string.IsNullOrEmpty(dataAsJson))
            {
                LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);

                for (int i = 0; i < loadedData.items.Length; i++)
                {
                    // Dictionary.Add throws on a duplicate key. This ends the coroutine before
                    // _isReady is set.
                    _localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                }

                Debug.Log("LocalizationUtil: " + fileName + " Data loaded, dictionary contains: " + _localizedText.Count + " entries");
            }
            else
            {
                Debug.LogError("LocalizationUtil: Nothing to load in file: " + fileName);
            }
        }
        else
        {
            // A missing file throws here and also ends the coroutine without setting _isReady.
            string dataAsJson = File.ReadAllText(filePath);
            if (!string.IsNullOrEmpty(dataAsJson))
            {
                LocalizationData loadedData = JsonUtility.FromJson<LocalizationData>(dataAsJson);

                for (int i = 0; i < loadedData.items.Length; i++)
                {
                    _localizedText.Add(loadedData.items[i].key, loadedData.items[i].value);
                }

                Debug.Log("LocalizationUtil: " + fileName + " Data loaded, dictionary contains: " + _localizedText.Count + " entries");
            }
            else
            {
                Debug.LogError("LocalizationUtil: Nothing to load in file: " + fileName);
            }
        }
        // Set even when the file was empty, so ready means the load attempt finished, not that any
        // text was found.
        _isReady = true;
    }

    /// <summary>
    /// If the key exists, returns the corresponding text or if has default, returns default text and if not it send back the key
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public string GetLocalizedString(string key, string defaultText = null)
    {
        // A load must have started first, because _localizedText is null until LoadLocalizedText
        // runs. A missing key returns defaultText when given, otherwise the key itself.
        if (_localizedText.ContainsKey(key))
        {
            return _localizedText[key];
        }
        else
        {
            return defaultText == null ? key : defaultText;
        }

    }

    /// <summary>
    /// Same as GetLocalizedString except this one is a static method
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static string GetString(string key, string defaultText = null)
    {
        return _instance.GetLocalizedString(key, defaultText);
    }

    /// <summary>
    /// Gets a string with a lookup key and passes in a set of parameters to be embedded into the string
    /// </summary>
    /// <param name="key">Looks up in Localization Json</param>
    /// <param name="theParams">Values embedded into the looked up string</param>
    /// <returns></returns>
    public static string GetStringWithParams(string key, params object[] theParams)
    {
        // Parameters fill {0}, {1} and so on using the device culture, so 1.5 may print as "1,5".
        // A missing key becomes the format string. More placeholders than parameters throws
        // FormatException.
        return string.Format(_cultureInfo, GetString(key), theParams);
    }

    public static string GetStringWithParamsAndDefault(string key, string defaultText, params object[] theParams)
    {
        return string.Format(_cultureInfo, GetString(key, defaultText), theParams);
    }

    /// <summary>
    /// Get a random string from a list. key will automatically be appended with "_#" where 0 >= # < max
    /// </summary>
    /// <param name="key"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public static string GetRandomString(string key, int max)
    {
        // Random.Range with int arguments excludes max. A max of 3 picks key_0, key_1 or key_2,
        // and a max of 1 always gives key_0.
        return GetString(string.Format("{0}_{1}", key, UnityEngine.Random.Range(0, max)));
    }

    /// <summary>
    /// Get a random string from a list and add params to it. key will automatically be appended with "_#" where 0 >= # < max
    /// </summary>
    /// <param name="key"></param>
    /// <param name="max"></param>
    /// <param name="theParams"></param> 
    /// <returns></returns>
    public static string GetRandomStringWithParams(string key, int max, params object[] theParams)
    {
        return string.Format(_cultureInfo, GetRandomString(key, max), theParams);
    }

    // Toggle the language for testing, in a game this will NEED to be changed so it will not be accessible after set
    public static void ToggleLanguage()
    {
        // Only raises the event. It does not change currentLang or load a file; subscribers must
        // do that.
        if (instance.onLanguageToggle != null)
        {
            instance.onLanguageToggle();
        }
    }
}
