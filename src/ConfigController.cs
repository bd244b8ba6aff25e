/*
 * Chooses the config package folder the app reads and checks a remote store for newer packages.
 * Awake builds three sets of paths (bundled streaming assets, persistent data, and relative remote
 * keys), then Init picks the persisted downloaded setup when it is newer than the bundled one and
 * its extracted files exist, and otherwise the bundled setup. Start runs a coroutine that, every
 * 1800 seconds or sooner after CheckNewVersionNow, fetches the remote setup. If its version is at
 * least the current one, the coroutine downloads and extracts the package, stores it as _cdnSetup,
 * writes it to persistent data for the next Init, then fetches the alert package. _setup is
 * assigned only in Init, so a new package takes effect on a later launch; the public checks
 * compare both setups against the app version and the accepted terms version.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System;

public class ConfigController : MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key under which DevEnvPrefix is stored.
    /// </summary>
    private string DevEnvPrefixKey = "DEV_ENV_PREFIX";

    private Setup _setup = null;
    private string _configDirPath;
    
    private Setup _cdnSetup = null;
    
    /// <summary>
    /// Diagnostic values read by GetDownloadDiagInfo; both are reset at the start of each remote
    /// check.
    /// </summary>
    private int _lastDownloadedCDNCfgVersion = 0;
    /// <summary>
    /// Progress of the latest check: 1 request sent, 2 reply received, 3 parsed, 4 version
    /// accepted, 40 downloading, 41 package already present, 50 downloaded, 100 extracted and
    /// saved; the negative values mark failure at the matching step.
    /// </summary>
    private int _lastDownloadStatusCode = 0;
    
    /// <summary>
    /// True only when Init chose the persisted downloaded package over the bundled one.
    /// </summary>
    private bool _useDownloadVersion = false;
    
    /// <summary>
    /// In seconds; NewConfigMonitor counts it down one second at a time.
    /// </summary>
    private const int MonitorNewConfigInterval = 1800; // 30 min
    
    private const string ConfigFolderName = "config";
    private const string AlertFolderName = "alert";

    private const string _SetupFileName = "asetup.json";
    private const string PkgFileExtension = ".cpkg";
    private string _devEnvPrefix = null;

    /// <summary>
    /// The CSA paths lie under Application.streamingAssetsPath, the CPD paths under
    /// Application.persistentDataPath, and the CDN paths are relative keys passed to
    /// Game.awsController.
    /// </summary>
    private string CSAConfigFolderPath = null;
    private string CPDConfigFolderPath = null;
    private string CDNConfigFolderPath = null;
    
    private string CSAAlertFolderPath = null;
    private string CPDAlertFolderPath = null;
    private string CDNAlertFolderPath = null;

    private string CSASetupFilePath = null;
    private string CPDSetupFilePath = null;
    private string CDNSetupFilePath = null;
    
    private bool _monitorNewConfig = true;
    /// <summary>
    /// Starts at -1 and holds -1 until the monitor sets it; then it is the number of seconds left
    /// before the next check, and CheckNewVersionNow can set it to 0.
    /// </summary>
    private int _countDownTimer = -1;

    public void UsedOnlyForAOTCodeGeneration()
    {
        var aJavaObject = new AndroidJavaObject("android.os.Message");
        var code = aJavaObject.Get<Int32>("what");
    }
    
    protected void Awake()
    {
        long appVersionCode = extractSwVersionLevel(Application.version);
                
        CSAConfigFolderPath = Path.Combine(Application.streamingAssetsPath, ConfigFolderName);
        CPDConfigFolderPath = Path.Combine(Application.persistentDataPath, ConfigFolderName);
        // The remote keys are built with "/" instead of Path.Combine, so the separator does not
        // change between platforms.
        CDNConfigFolderPath = ConfigFolderName;
        
        CSAAlertFolderPath = Path.Combine(Application.streamingAssetsPath, AlertFolderName);
        CPDAlertFolderPath = Path.Combine(Application.persistentDataPath, AlertFolderName);
        CDNAlertFolderPath = AlertFolderName;

        CSASetupFilePath = Path.Combine(CSAConfigFolderPath, _SetupFileName);
        CPDSetupFilePath = Path.Combine(CPDConfigFolderPath, _SetupFileName);
        CDNSetupFilePath = CDNConfigFolderPath + "/" + _SetupFileName;
        
        // Init reads every path set above, so it must run after them.
        Init();
        
        if (LocalizationUtil.instance != null)
        {
            LocalizationUtil.instance.Init();
        }
    }

    protected void Start()
    {
        StartCoroutine(NewConfigMonitor());
    }
    
    #region Public Interface 
    /// <summary>
    /// Read from PlayerPrefs once and then cached; the setter updates the cache and saves
    /// PlayerPrefs at once.
    /// </summary>
    public string DevEnvPrefix 
    { 
        get
        {
            if (_devEnvPrefix == null)
            {
                _devEnvPrefix = PlayerPrefs.GetString(DevEnvPrefixKey);
                if (_devEnvPrefix == null) { _devEnvPrefix = ""; }
            }
            return _devEnvPrefix;
        }
        set 
        {
            _devEnvPrefix = value;
            PlayerPrefs.SetString(DevEnvPrefixKey, value);
            PlayerPrefs.Save();
        }
    }
    
    public int CurrentVersion
    {
        get
        {
            // 0 when Init found no usable bundled setup.
            return (_setup != null) ? _setup.CfgVersion : 0;
        }
    }
    
    public int CDNVersion
    {
        get
        {
            return (_cdnSetup != null) ? _cdnSetup.CfgVersion : 0;
        }
    }
    
    public Setup CurrentSetup
    {
        get
        {
            return _setup;
        }
    }
    
    public Setup CDNSetup
    {
        get
        {
            return _cdnSetup;
        }
    }
    
    public string GetDownloadDiagInfo()
    {
        // For example " D:100/12" after version 12 was extracted and saved.
        return " D:" + _lastDownloadStatusCode + "/" + _lastDownloadedCDNCfgVersion;
    }

    public string GetConfigFolderPath()
    {
        return _configDirPath;
    }

    /// <summary>
    /// Looks in this order: the persisted folder for the CDN alert version, then the persisted and
    /// the bundled folders for the loaded setup's alert version, and otherwise returns null. For
    /// example, if CDN alert 5 was never extracted and bundled alert 3 exists, it returns the
    /// streaming-assets alert/3 folder.
    /// </summary>
    public string GetAlertConfigFolderPath()
    {
        string retPath = null;
        if (_cdnSetup != null && _cdnSetup.AlertVersion > 0)
        {         
            retPath = Path.Combine(CPDAlertFolderPath, _cdnSetup.AlertVersion.ToString());
            if (Directory.Exists(retPath))
                return retPath;

            Debug.LogWarning("Config Controller - cdn alert cfg version: " + _cdnSetup.AlertVersion + " is not available");
        }
        
        if (_setup != null && _setup.AlertVersion > 0)
        {
            retPath = Path.Combine(CPDAlertFolderPath, _setup.AlertVersion.ToString());
            if (Directory.Exists(retPath))
                return retPath;           
            
            retPath = Path.Combine(CSAAlertFolderPath, _setup.AlertVersion.ToString());
            if (Directory.Exists(retPath))
                return retPath;
        
            Debug.LogWarning("Config Controller - setup alert cfg version: " + _setup.AlertVersion + " is not available");
        }

        return null;
    }

    public void CheckNewVersionNow()
    {
        Debug.LogWarning("ConfigController - CheckNewVersionNow");
        // The monitor's countdown loop ends after its next one-second wait, so a check starts
        // within about a second.
        _countDownTimer = 0;
    }
    
    public int GetRemainingTimeToNextVersionCheck()
    {
        return _countDownTimer;
    }

    public bool UseDownloadVersion()
    {
        return _useDownloadVersion;
    }
    
    /// <summary>
    /// Compares only the CDN version to the loaded one; it turns true once a newer package is
    /// extracted in this session, even though that package is used only after the next Init.
    /// </summary>
    public bool AnyNewAssetsUpdate()
    {
        if (_cdnSetup != null && _cdnSetup.CfgVersion > CurrentVersion)
            return true;
        
        return false;
    }

    /// <summary>
    /// Versions are compared as packed numbers: app "1.2.3" gives 1002003 and setup "1.3.0" gives
    /// 1003000, which is higher, so the result is true.
    /// </summary>
    public bool AnyNewAppUpdate()
    {
        long appVersionCode = extractSwVersionLevel(Application.version);
        
        long setupVersionCode = 0;
        if (_setup != null && _setup.CurSwVersion != null)
            setupVersionCode = extractSwVersionLevel(_setup.CurSwVersion);
        
        long cdnVersionCode = 0;
        if (_cdnSetup != null && _cdnSetup.CurSwVersion != null)
            cdnVersionCode = extractSwVersionLevel(_cdnSetup.CurSwVersion);
    
        return (setupVersionCode > appVersionCode) || (cdnVersionCode > appVersionCode);
    }

    /// <summary>
    /// An empty app version counts as 0, so any configured minimum above 0 marks the app as
    /// expired.
    /// </summary>
    public bool CurAppHasExpired()
    {   
        long appVersionCode = 0; 
        if (!String.IsNullOrEmpty(Application.version))
            appVersionCode = extractSwVersionLevel(Application.version);
        
        long setupMinSWCode = 0;
        if (_setup != null && !String.IsNullOrEmpty(_setup.MinSwVersion))
            setupMinSWCode = extractSwVersionLevel(_setup.MinSwVersion);
        
        long cdnMinSWCode = 0;
        if (_cdnSetup != null && !String.IsNullOrEmpty(_cdnSetup.MinSwVersion))
            cdnMinSWCode = extractSwVersionLevel(_cdnSetup.MinSwVersion);
    
        return (setupMinSWCode > appVersionCode) || (cdnMinSWCode > appVersionCode);
    }
    
    /// <summary>
    /// Only the loaded setup's Tos counts; the CDN setup is not checked.
    /// </summary>
    public bool AnyNewTos()
    {
        if (_setup != null && _setup.Tos > Game.userInfo.tosVerAccepted)
            return true;
        
        return false;
    }
    
    public void AcceptTos()
    {
        if (_setup != null)
            Game.userInfo.tosVerAccepted = _setup.Tos;
    }
    
     #endregion

    #region Private
    /// <summary>
    /// If the bundled setup is missing or its CfgVersion is 0, Init returns early and leaves _setup
    /// and _configDirPath null.
    /// </summary>
    private void Init()
    {
        CreateFolder(CPDConfigFolderPath);
        CreateFolder(CPDAlertFolderPath);
        
        Setup SASetup = ReadSetupInfo(CSASetupFilePath);
        if (SASetup == null || SASetup.CfgVersion == 0)
        {
            Debug.LogError("ConfigController - Client SA setup file at " + CSASetupFilePath + " is either missing or invalid");
            return;
        }
        
        // file exist?
        Setup PDSetup = ReadSetupInfo(CPDSetupFilePath);
        // Example: bundled version 10 and persisted version 12 with config/12/asetup.json present
        // picks the persisted config/12 folder; if that file is missing, the bundled folder for
        // version 10 is used.
        if (PDSetup != null && PDSetup.CfgVersion != 0 && File.Exists(GetSetupFilePathOfDownloadedPackage(PDSetup.CfgVersion)) && PDSetup.CfgVersion > SASetup.CfgVersion)
        {
            _useDownloadVersion = true;
            _setup = PDSetup;
            _configDirPath = GetFolderOfDownloadedPackage(_setup.CfgVersion);
            Debug.LogWarning("ConfigController - use Client PD version : " + CurrentVersion + " and config folder at " + _configDirPath );
        }
        else
        {
            _useDownloadVersion = false;
            _setup = SASetup;
            _configDirPath = GetCSAFolderOfPackage(_setup.CfgVersion) ;
            Debug.LogWarning("ConfigController - use Client SA version : " + CurrentVersion + " and config folder at " + _configDirPath );
        }

        var alertPath = Game.configController.GetAlertConfigFolderPath();
        Debug.Log("ConfigController - Alert Config Path: " + alertPath);
    }

    /// <summary>
    /// Each pass starts a check and then counts down 1800 one-second waits. The check is not waited
    /// on, so downloads can still be running during the countdown; the try only catches exceptions
    /// thrown while the check is being started.
    /// </summary>
    private IEnumerator NewConfigMonitor()
    {
        var oneSecTimer = new WaitForSeconds(1);
        
        while (_monitorNewConfig)
        {
            try { 
                // The callback runs after every extraction attempt, including one that ends with
                // status -100, so the alert download is tried either way.
                CheckAndProcessNewConfig((cdnsetup) => 
                {
                    DownloadAuxConfigurationFiles(cdnsetup);
                });
            }
            catch (Exception e)
            {
                Debug.LogWarning("ConfigController - ConfigLoader - got Exception " + e);
            }
           
            _countDownTimer = MonitorNewConfigInterval;
            while ( _countDownTimer > 0) 
            {
                yield return oneSecTimer;
                _countDownTimer -= 1;
            }
        }   
    }    
    
    private void CheckAndProcessNewConfig(Action<Setup> cb)
    {
        try { 
            // Cleared first, so a check that never replies leaves status 1 and version 0.
            _lastDownloadedCDNCfgVersion = 0;
            _lastDownloadStatusCode = 1;
            Game.awsController.GetContent(CDNSetupFilePath, cdnSetupStr => 
            {
                _lastDownloadStatusCode = 2;
                Debug.LogWarning("Config Controller - CDN Setup is: " + cdnSetupStr);
             
                Setup cdnSetup = null;
                if (!String.IsNullOrEmpty(cdnSetupStr))
                {
                    cdnSetup = JsonUtility.FromJson<Setup>(cdnSetupStr);
                }
                
                if (cdnSetup != null)
                {
                    _lastDownloadStatusCode = 3;
                    var version = cdnSetup.CfgVersion;
                    _lastDownloadedCDNCfgVersion = version;
                    
                    // Uses >= so that a CDN version equal to the loaded one is also processed: the
                    // package file is reused, extraction is skipped when its setup file exists,
                    // and _cdnSetup still gets set.
                    if (version >= CurrentVersion)
                    {
                        _lastDownloadStatusCode = 4;
                        var pkgFileName = GetCNDConfigPkgFilePath(version);
                        string destPkgFileName = GetDownloadedConfigPkgFilePath(version);
                        
                        // A package file already on disk is not downloaded again.
                        if (!File.Exists(destPkgFileName))
                        {
                            _lastDownloadStatusCode = 40;
                            Debug.LogWarning("Config Controller - Downloading: " + pkgFileName + " to: " + destPkgFileName);
                            Game.awsController.DownloadFile(pkgFileName, destPkgFileName, success =>
                            {
                                if(success)
                                {
                                    _lastDownloadStatusCode = 50;
                                    DecompressDownloadedPkg(cdnSetup, destPkgFileName);          
                                    cb(cdnSetup);
                                }
                                else 
                                {
                                    _lastDownloadStatusCode = -50;
                                    Debug.LogWarning("Config Controller - Failed to download " + destPkgFileName);
                                }
                                
                            });
                        }
                        else
                        {
                            _lastDownloadStatusCode = 41;
                            Debug.LogWarning("Config Controller - Already Downloaded: " + pkgFileName + " to: " + destPkgFileName);
                            DecompressDownloadedPkg(cdnSetup, destPkgFileName);          
                            cb(cdnSetup);
                        }
                    }
                    else
                    {
                        _lastDownloadStatusCode = -4;
                        Debug.Log("Config Controller - Ignorning CDN setup since the embedded cfg version: " + version + " is earlier than current verson " + CurrentVersion);                    
                    }
                }
                else
                {
                    _lastDownloadStatusCode = -3;
                    Debug.LogWarning("Config Controller - Invalid Server Setup " + cdnSetupStr);
                }
            });
        } catch (Exception e)
        {
            Debug.LogWarning("Config Controller - checkAndProcessNewConfig - got exception " + e);
        }
    }
    
    /// <summary>
    /// Extraction is skipped when the version folder already holds asetup.json. Success is judged
    /// by that file alone: only then is the setup written to persistent data and _cdnSetup set.
    /// </summary>
    private void DecompressDownloadedPkg(Setup cdnSetup, string destPkgFileName)
    {
        int version = cdnSetup.CfgVersion;
        string decompressDirPath = GetFolderOfDownloadedPackage(version);
        string setupFileName = GetSetupFilePathOfDownloadedPackage(version);
        
        if (!File.Exists(setupFileName)) {
            Debug.LogWarning("Config Controller - file " + setupFileName + " is missing, start decompressing version " + version + " of file: " + destPkgFileName + " to: " + decompressDirPath);
            GZipStreamUtil.DecompressToDirectory(destPkgFileName, decompressDirPath, delegate (string fileName)
            {
                Debug.Log("Config Controller - Decompressed file: " + fileName);
            });
        } else {
            Debug.LogWarning("Config Controller - Already Exracted file " + setupFileName + " exist, skip decompressing version " + version);
        }
        
        if (File.Exists(GetSetupFilePathOfDownloadedPackage(version)))
        {
            Debug.LogWarning("Config Controller - Save downloaded set file with this version : " + version);
            WriteSetupInfo(cdnSetup, CPDSetupFilePath); // in case app to be stopped before new config can get enacted.
            _cdnSetup = cdnSetup;
            _lastDownloadStatusCode = 100;
        }
        else
        {   
            _lastDownloadStatusCode = -100;
            Debug.LogWarning("Config Controller - new version " + version + " is not ready yet");
        }
    }
    
    /// <summary>
    /// Only the alert package is fetched here; MsgVersion is only logged.
    /// </summary>
    private void DownloadAuxConfigurationFiles(Setup cdnSetup)
    {
        if (cdnSetup != null) 
        {
            Debug.Log("Config Controller - DownloadAuxConfigurationFiles - alert version: " + cdnSetup.AlertVersion + " msg version: " + cdnSetup.MsgVersion);
            
            // Alert
            int version = cdnSetup.AlertVersion;
            if (version > 0)
            {
                DownloadAuxCfg(CPDAlertFolderPath, CDNAlertFolderPath, version);
            }
            else
            {
                Debug.LogWarning("Config Controller - DownloadAuxConfigurationFiles - invalid alert version: " + version);
            }
        }
        else
        {
            Debug.LogWarning("Config Controller - DownloadAuxConfigurationFiles - no CDN setup file - skip download");
        }
    }
    
    /// <summary>
    /// For version 5 with the alert paths this downloads "alert/5.cpkg" to persistent alert/5.cpkg
    /// and extracts it into persistent alert/5. Unlike config packages, an existing folder counts
    /// as already extracted whatever it contains.
    /// </summary>
    private void DownloadAuxCfg(string cpdPath, string cdnPath, int version)
    {
        try 
        {
                var pkgFileName = cdnPath + "/" + version.ToString() + PkgFileExtension;
                string destPkgFileName = Path.Combine(cpdPath, version.ToString() + PkgFileExtension);
                string decompressDirPath = Path.Combine(cpdPath, version.ToString());
                
                if (!File.Exists(destPkgFileName))
                {
                    Debug.Log("Config Controller - DownloadAuxCfg - Downloading: " + pkgFileName + " to: " + destPkgFileName);
                    Game.awsController.DownloadFile(pkgFileName, destPkgFileName, success =>
                    {
                        if(success)
                        {
                            GZipStreamUtil.DecompressToDirectory(destPkgFileName, decompressDirPath, delegate (string fileName)
                            {
                                Debug.Log("Config Controller - DownloadAuxCfg - Decompressed file: " + fileName);
                            });
                        }
                        else 
                        {
                            Debug.LogWarning("Config Controller - DownloadAuxCfg - Failed to download " + destPkgFileName);
                        }
                    });
                }
                else
                {
                    Debug.Log("Config Controller - DownloadAuxCfg - Find : " + destPkgFileName);
                    
                    if (!Directory.Exists(decompressDirPath)) 
                    {
                        GZipStreamUtil.DecompressToDirectory(destPkgFileName, decompressDirPath, delegate (string fileName)
                        {
                            Debug.Log("Config Controller - DownloadAuxCfg - Decompressed file: " + fileName);
                        });                        
                    }
                    else
                    {
                        Debug.Log("Config Controller - Skip decompressing : " + destPkgFileName);
                    }
                }
        } catch (Exception e)
        {
            Debug.LogWarning("Config Controller - DownloadAuxCfg - got exception " + e);
        }
    }

    /// <summary>
    /// For version 12 this gives persistent config/12; the setup file path inside it is used by
    /// Init and DecompressDownloadedPkg to test whether extraction finished.
    /// </summary>
    private string GetFolderOfDownloadedPackage(int version)
    {
        return Path.Combine(CPDConfigFolderPath, version.ToString());
    }
    
    private string GetSetupFilePathOfDownloadedPackage(int version)
    {
        string folder = GetFolderOfDownloadedPackage(version);
        return Path.Combine(folder, _SetupFileName);
    }    
    
    private string GetDownloadedConfigPkgFilePath(int version)
    {
        string fileName = version.ToString() + PkgFileExtension;        
        return Path.Combine(CPDConfigFolderPath, fileName);
    }

    /// <summary>
    /// Remote key such as "config/12.cpkg", built with "/" like the other CDN paths.
    /// </summary>
    private string GetCNDConfigPkgFilePath(int version)
    {
        return CDNConfigFolderPath + "/" + version.ToString() + PkgFileExtension;
    }

    private string GetCSAFolderOfPackage(int version)
    {
        return Path.Combine(CSAConfigFolderPath, version.ToString());
    }
    
    #endregion 
    
    #region Statics
    /// <summary>
    /// Only IOException is caught; other exceptions, such as UnauthorizedAccessException, reach the
    /// caller.
    /// </summary>
    private static void CreateFolder(string dirPath)
    {
        try
        {
            if (!Directory.Exists(dirPath)) 
            {
                Directory.CreateDirectory(dirPath);
            }
        } catch (IOException e)
        {
            Debug.LogWarning("ConfigController - CreateFolder - Exception: " + e);
        }
    }

    /// <summary>
    /// Paths containing "://" are read through WWW with a busy loop that blocks the calling thread
    /// until the read completes; any exception or empty content gives null.
    /// </summary>
    public static Setup ReadSetupInfo(string filename)
    {
        try 
        {
            string contents;
            if (filename.Contains("://") || filename.Contains(":///"))
            {
                WWW www = new WWW(filename);
                while( !www.isDone ) { } // Busy Wait !!!!
                contents  = www.text;
            }
            else
            {
                contents = File.ReadAllText(filename);
            }
            
            if (!String.IsNullOrEmpty(contents)) 
            {
                return JsonUtility.FromJson<Setup>(contents);
            }
        } catch (Exception e)
        {
            Debug.LogWarning("ConfigController - ReadSetupInfo - Exception: " + e);
        }
        
        return null;      
    }

    /// <summary>
    /// A null setup writes nothing; otherwise the file is overwritten with the setup's JSON and any
    /// exception is only logged.
    /// </summary>
    public static void WriteSetupInfo(Setup setup, string filename)
    {
        try 
        {
            if (setup == null)
            {
                return;
            }

            using (StreamWriter sw = File.CreateText(filename)) 
            {
                string contents = JsonUtility.ToJson(setup);
                sw.WriteLine(contents);
                sw.Flush();
                sw.Close();
            }
        } catch (Exception e)
        {
            Debug.LogWarning("ConfigController - WriteSetupInfo - Exception: " + e);
        }
    }

    /// <summary>
    /// Packs each run of digits in base 1000: "1.2.3" gives ((1 × 1000) + 2) × 1000 + 3 = 1002003.
    /// A component of 1000 or more logs an error and makes the whole result 0, as does an empty
    /// string.
    /// </summary>
    private static long extractSwVersionLevel(string swVersion)
    {
        long versionNumber = 0;
        const long multiplier = 1000;

        if (String.IsNullOrEmpty(swVersion))
        {
            Debug.LogError("SW Version: is not configured");
            return versionNumber;
        }

        long value = 0;
        bool hasValueBuffer = false;
        for (var i = 0; i < swVersion.Length; i++)
        {
           
            if (Char.IsDigit(swVersion[i]))
            {
                // Character is a digit, so add it to the previous value, multiplied by 10
                if (!hasValueBuffer)
                {
                    hasValueBuffer = true;
                    value = 0;
                }
                value = (value * 10) + (long)Char.GetNumericValue(swVersion[i]);
            }
 
            // The last character also closes the current number, so a trailing digit is added to
            // the result before the loop ends.
            if (!Char.IsDigit(swVersion[i]) || i == swVersion.Length - 1)
            {
                // Character is not a digit, or we're at the end of the stream, so add
                // the value and reinitialize the variables for the next run.
                if (value < multiplier)
                {
                    versionNumber = versionNumber * multiplier + value;
                    hasValueBuffer = false;
                }
                else
                {
                    Debug.LogError("SW Version: " + swVersion + " contains invalid sub Version: " + value + " which exceeds limit: " + multiplier);
                    return 0;
                }
            }
        }
        
        return versionNumber;
    }

    #endregion
}
