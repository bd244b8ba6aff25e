/*
 * Runs a Unity release-management screen that reads and writes the files in an S3 bucket's config
 * folder that tell the app about new configuration packages and app versions. AWSController holds
 * one lazily created S3 client and wraps listing, reading, downloading and uploading objects in
 * callback methods that mostly report failure as a log plus a null or false result rather than
 * throwing. ReleaseManager attaches the SDK's Unity initializer in Start, then loads the four
 * platform setup files and the list of .cpkg packages into fields. OnGUI redraws one of four
 * panels from those fields on every pass, so async replies show up on a later pass. In the edit
 * panel, a typed version's StreamingAssets folder is compressed and uploaded as a package, after
 * which the list reloads. A setup row can be posted back as JSON only when its cfg is nonzero, a
 * matching package is listed, its Update toggle is on and the entered code passes VerifyCode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Amazon;
using Amazon.S3;
using Amazon.Runtime;
using Amazon.S3.Model;
using System.Linq;

public partial class ReleaseManager : AWSController
{
  /// <summary>
  /// Default row height and column width, in GUI pixels, for most labels, fields and buttons in
  /// OnGUI and editSetup.
  /// </summary>
  private const int itemHeight = 20;
  private const int itemWidth = 200;
  /// <summary>
  /// Panel flags: the four top buttons each set exactly one of these three or _viewOverview to true
  /// and the rest to false, so at most one panel is drawn per pass.
  /// </summary>
  private bool _mgmtLocalSetup = false;
  private bool _mgmtServerSetup = false;
  private bool _updateServerSetup = false;
  /// <summary>
  /// Per-row Update toggle state, kept between OnGUI passes because editSetup returns the toggle
  /// and the caller stores it here; downloadSetupFiles resets all four to false.
  /// </summary>
  private bool _selectedIosProdSetup = false;
  private bool _selectedIosDebugSetup = false;
  private bool _selectedAndroidProdSetup = false;
  private bool _selectedAndroidDebugSetup = false;
  private int _cfgVersion = 0;
  /// <summary>
  /// True at start, so the overview panel is what shows before any button is pressed.
  /// </summary>
  private bool _viewOverview = true;
  /// <summary>
  /// Scroll offset of the package list, written back from BeginScrollView each pass so the scroll
  /// position survives redraws.
  /// </summary>
  public Vector2 _cpkgScrollPosition = Vector2.zero;
  /// <summary>
  /// Editable copies of the four server setup files; downloadSetupFiles replaces them and editSetup
  /// edits them in place before they are posted as JSON.
  /// </summary>
  public Setup iosProdSetup = new Setup();
  public Setup iosDebugSetup = new Setup();
  public Setup androidProdSetup = new Setup();
  public Setup androidDebugSetup = new Setup();
  /// <summary>
  /// Text put in front of every setup file name. It is read when each request is made: downloads
  /// use the value at the last Reload, and uploads use the value at the moment Fire is pressed.
  /// </summary>
  private string _envPrefix = string.Empty;
  /// <summary>
  /// Display strings from ListBucket in the form "&lt;lastModified&gt; &lt;size&gt;B &lt;key&gt;",
  /// newest key first. The scroll list shows them, and cPkgExist matches versions against them.
  /// </summary>
  private List<string> _downloadedCpkgs = new List<string>();
  /// <summary>
  /// Raw text of the version box. Upload uses this string unchanged as the folder and key name, so
  /// "014001" passes the integer check but targets the folder "014001".
  /// </summary>
  private string _cfgVersionStringToUpload = string.Empty;
  /// <summary>
  /// Last progress message from uploadCfgPkg, shown next to the Upload button.
  /// </summary>
  private string _cpkgUploadStatus = string.Empty;
  /// <summary>
  /// Text of the password field; VerifyCode checks it before any Fire button is drawn.
  /// </summary>
  private string _code = string.Empty;

}

/// <summary>
/// The S3 client part: the game downloads config packages with it, and ReleaseManager adds the
/// release tool's GUI on top.
/// </summary>
public class AWSController : MonoBehaviour
{
  /// <summary>
  /// Folder name used twice: as the key prefix for every object in the bucket, and as the subfolder
  /// of StreamingAssets that holds the local config version folders.
  /// </summary>
  protected const string ServerCfgFolder = "config";

  // Client Impl Starts Here
  const string awsAccessKeyId = "";
  const string awsSecretAccessKey = "";
  const string bucketName = "";

  /// <summary>
  /// The region is stored as a system name and turned into a RegionEndpoint on each read of
  /// _S3Region, which serves both the client and every upload request.
  /// </summary>
  private string S3Region = RegionEndpoint.USEast1.SystemName;
  private RegionEndpoint _S3Region
  {
    get { return RegionEndpoint.GetBySystemName(S3Region); }
  }


  private IAmazonS3 _s3Client;
  /// <summary>
  /// Creates the S3 client on first use and reuses it for every later call, so all requests share
  /// one client and one region.
  /// </summary>
  private IAmazonS3 Client
  {
    get
    {
      if (_s3Client == null)
      {
        _s3Client = new AmazonS3Client(string.Empty, string.Empty, _S3Region);
      }
      return _s3Client;
    }
  }

  /// <summary>
  /// Lists objects under the config prefix and passes the .cpkg entries, formatted for display, to
  /// cb. Exceptions thrown while starting the request are logged and cb is not called.
  /// </summary>
  public void ListBucket(string bucketName, bool onlyCfgPkg, Action<List<string>> cb)
  {
    List<string> cpkgs = new List<string>();
    try
    {
      // The lambda runs when the reply arrives, after ListBucket has already returned, so callers
      // must read results inside cb, not right after the call.
      Client.ListObjectsAsync(bucketName, ServerCfgFolder, (responseObj) =>
      {
        Debug.Log("Got ListObjectsAsync Reply");
        ListObjectsResponse response = responseObj.Response;
        List<S3Object> objectList = response.S3Objects;
        foreach (var obj in objectList)
        {
          // Only keys ending in .cpkg are kept; setup JSON files and anything else under the
          // prefix are dropped.
          if (obj.Key.EndsWith(".cpkg"))
          {
            var lastModified = obj.LastModified.ToString();
            var size = obj.Size;
            // Builds the display line, for example "<date> 52341B config/14001.cpkg". cPkgExist
            // relies on the key being the last part of this string.
            cpkgs.Add(lastModified + " " + size + "B " + obj.Key);
          }
        }

        if (cb != null) { cb(cpkgs); }
      });
    }
    catch (Exception e)
    {
      Debug.LogWarning("AWSController - List Content of bucketName: " + bucketName + " Got exception e: " + e);
    }
  }

  /// <summary>
  /// Reads a whole object as text and hands it to callback. Each path ends in exactly one callback
  /// call: the text on success, or null when the reply has an exception or no stream, or when
  /// starting the request throws.
  /// </summary>
  public void GetContent(string fileName, System.Action<string> callback)
  {
    try
    {
      string content = null;
      Client.GetObjectAsync(string.Empty, fileName, (responseObj) =>
      {
        var response = responseObj.Response;
        if (responseObj.Exception == null)
        {
          if (response.ResponseStream != null)
          {
            // StreamReader reads the body to the end as one string; the reader's disposal closes
            // the response stream after callback returns.
            using (StreamReader reader = new StreamReader(response.ResponseStream))
            {
              content = reader.ReadToEnd();
              callback(content);
            }
          }
          else
          {
            Debug.LogWarning("AWSController - GetContent - file: " + fileName + " Got no response stream: ");
            callback(null);
          }
        }
        else
        {
          Debug.LogWarning("AWSController - GetContent - file: " + fileName + " Got exception msg: " + responseObj.Exception.Message);
          callback(null);
        }
      });
    }
    catch (Exception e)
    {
      // Only exceptions thrown while issuing the request land here; errors in the reply come back
      // through responseObj.Exception above.
      Debug.LogWarning("AWSController - GetContent - file: " + fileName + " Got exception e: " + e);
      callback(null);
    }
  }

  /// <summary>
  /// Saves an object to a local file and reports true or false through callback, following the same
  /// three failure paths as GetContent.
  /// </summary>
  public void DownloadFile(string srcFileName, string destFileName, System.Action<bool> callback)
  {
    try
    {
      Client.GetObjectAsync(string.Empty, srcFileName, (responseObj) =>
      {
        var response = responseObj.Response;
        if (responseObj.Exception == null)
        {
          if (response.ResponseStream != null)
          {
            // File.Create makes the destination or truncates an existing file, so a download
            // always replaces the old contents.
            using (FileStream fileToSave = File.Create(destFileName))
            {
              // The body is copied in chunks of at most 81920 bytes until Read returns 0; a
              // 200,000-byte object needs at least three reads, each logged.
              byte[] buffer = new byte[81920];
              int bytesRead;
              while ((bytesRead = response.ResponseStream.Read(buffer, 0, buffer.Length)) != 0)
              {
                Debug.LogWarning("AWSController - GetContent - Reading Data ... ");
                fileToSave.Write(buffer, 0, bytesRead);
              }
              Debug.LogWarning("AWSController - GetContent - Read all Data ... ");
              fileToSave.Flush();
              fileToSave.Close();
              // callback(true) runs only after every chunk is written and flushed, so the file is
              // complete when the caller sees success.
              callback(true);
            }
          }
          else
          {
            Debug.LogWarning("AWSController - GetContent - Got no response stream: ");
            callback(false);
          }
        }
        else
        {
          Debug.LogWarning("AWSController - DownloadFile - Got exception msg: " + responseObj.Exception.Message);
          callback(false);
        }
      });
    }
    catch (Exception e)
    {
      Debug.LogWarning("Failed to download file, got exception " + e);
      callback(false);
    }
  }

  /// <summary>
  /// Uploads a string as a private object by POST. The text is encoded as UTF-8 bytes in memory,
  /// and callback gets true only when the reply carries no exception.
  /// </summary>
  public void UploadContent(string content, string destFileName, System.Action<bool> callback)
  {
    try
    {
      MemoryStream destStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content));
      // Region is set on the request as well as on the client, both coming from _S3Region; the
      // Private canned ACL keeps the object unreadable without credentials.
      PostObjectRequest request = new PostObjectRequest()
      {
        Region = _S3Region,
        Bucket = string.Empty,
        Key = destFileName,
        InputStream = destStream,
        CannedACL = S3CannedACL.Private
      };

      Debug.LogWarning("AWSController - UploadFile - Making HTTP post call");

      Client.PostObjectAsync(request, (responseObj) =>
      {
        if (responseObj.Exception == null)
        {
          Debug.LogWarning("AWSController - UploadFile - ported ");
          callback(true);
        }
        else
        {
          // The log shows the HTTP status when a response exists and the exception message
          // otherwise, so a failure with no response still gets a reason.
          Debug.LogWarning("AWSController - UploadFile - Exception while posting the result object - receieved error " + (responseObj.Response != null ? responseObj.Response.HttpStatusCode.ToString() : responseObj.Exception.Message));
          callback(false);
        }
      });
    }
    catch (Exception e)
    {
      Debug.LogWarning("Failed to upload file, got exception " + e);
      callback(false);
    }
  }

  /// <summary>
  /// Uploads a local file as a private object. It behaves like UploadContent, except the body is
  /// streamed from disk.
  /// </summary>
  public void UploadFile(string srcFileName, string destFileName, System.Action<bool> callback)
  {
    try
    {
      // The file is opened read-only and allows other readers. A missing or locked file throws
      // here, which the catch below turns into callback(false).
      FileStream fileStream = new FileStream(srcFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      PostObjectRequest request = new PostObjectRequest()
      {
        Region = _S3Region,
        Bucket = string.Empty,
        Key = destFileName,
        InputStream = fileStream,
        CannedACL = S3CannedACL.Private
      };

      Debug.LogWarning("AWSController - UploadFile - Making HTTP post call");

      Client.PostObjectAsync(request, (responseObj) =>
      {
        if (responseObj.Exception == null)
        {
          Debug.LogWarning("AWSController - UploadFile - ported ");
          callback(true);
        }
        else
        {
          Debug.LogWarning("AWSController - UploadFile - Exception while posting the result object - receieved error " + (responseObj.Response != null ? responseObj.Response.HttpStatusCode.ToString() : responseObj.Exception.Message));
          callback(false);
        }
      });
    }
    catch (Exception e)
    {
      Debug.LogWarning("Failed to upload file, got exception " + e);
      callback(false);
    }
  }

}

public partial class ReleaseManager
{
  /// <summary>
  /// Unity calls this once before the first OnGUI. The initializer is attached before Refresh, so
  /// it is in place before the first S3 requests start.
  /// </summary>
  void Start()
  {
    Amazon.UnityInitializer.AttachToGameObject(this.gameObject);
    Refresh();
  }

  /// <summary>
  /// Starts both loads. They run independently, and either one may finish first.
  /// </summary>
  void Refresh()
  {
    downloadSetupFiles();
    downloadCpkgFiles();
  }

  /// <summary>
  /// Immediate-mode GUI that Unity may call several times per frame. Every control is rebuilt from
  /// fields on each pass, and button presses act in the pass that detects the click.
  /// </summary>
  void OnGUI()
  {
    // One full-screen area wraps the whole layout, so every Begin call below must have a matching
    // End before EndArea.
    GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
    GUILayout.BeginVertical();

    GUILayout.Label("Release Mgmt Tool ...", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
    GUILayout.Space(8);

    GUILayout.BeginHorizontal();
    // Each panel button sets its own flag and clears the other three, which keeps the panels
    // mutually exclusive.
    if (GUILayout.Button("Overview", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight)))
    {
      _viewOverview = true;
      _mgmtLocalSetup = false;
      _mgmtServerSetup = false;
      _updateServerSetup = false;
    }

    if (GUILayout.Button("Setup for Next Version", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight)))
    {
      _viewOverview = false;
      _mgmtLocalSetup = true;
      _mgmtServerSetup = false;
      _updateServerSetup = false;
    }
    if (GUILayout.Button("Setup for App/Cfg Upgrade", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight)))
    {
      _viewOverview = false;
      _mgmtLocalSetup = false;
      _mgmtServerSetup = true;
      _updateServerSetup = false;
    }
    if (GUILayout.Button("Make Configure Changes", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight)))
    {
      _viewOverview = false;
      _mgmtLocalSetup = false;
      _mgmtServerSetup = false;
      _updateServerSetup = true;
    }
    GUILayout.EndHorizontal();

    GUILayout.Space(8);

    // The overview and the two guide panels are fixed help text only; they read no state besides
    // their flags.
    if (_viewOverview == true) // overview panel
    {
      GUILayout.Label("Overview", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      GUILayout.Label("# For iOS, there are two setup files: setup.json and dsetup.json and used for production and debug build respecitvely.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  the setup files consists of the following parameters: ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  cfg - for version of configuration files ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  csw - for current available app version", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  msw - for minmium app version", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# For android, we have separate setups files: asetup.json and dasetup.json and used for production and debug build respecitvely.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  They are different from ios because our release cycle for android and ios can be different and we should seprate them.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Note that, major version for ios will always be ODD number (e.g. 1.4.0) and EVEN number (e.g. 2.3.0) for Android", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# These setup files can be found at packaged product at local config folder and at remote AWS bucket's config folder - co-allevan-icebash-cdn", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  During boot up, the config controller compares the cfg version at local setup file with any previous downloaded setup file", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    packaged setup file is located at Assets/StreamingAssets/config folder", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    downloaded setup file is located at <Download folder>/config folder", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("      <Download folder> for unity editor is at ~/Library/Application Support/AlreVan Studios/Puzzle Hoickey/config", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# At boot time, config controller compare the cfg versions at both setup file (packaged vs downloaded), ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  it will only selected the download configuration file if it has greater number.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# At runtime, the app checks any newer version of setup file at the server periodically (at boot and every 30 min interval).", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  If the server has a setup file with same or newer cfg version, it will download it locally", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  The UINewsViewer monitors any changes:.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    if min sw version is greater than current app ver, then it will prompt user to go to app store.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    if latest sw version is greater than current app ver, then it will repurpose comming soon button to launch app store", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    if cfg version is greater than current cfg, then it will prompt user to reload app", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# Notes:", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  1) As mentioned, the parameter \"cfg\" at the packaged setup file (e.g. config/setup.json) is very important", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  and must be pointing to shipped configuration folder (config/14000). Howeever the rest of the parameters ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  \"csw\", \"msw\" are not used.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  2) The setup file at the server, all these three paraemters \"cfg\", \"csw\", \"msw\" are very important", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  they drive the client to determine availability if new configuration, available of new app at app store and ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  minimum sw version supported.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
    } // panel overview

    // panel setup the local project
    if (_mgmtLocalSetup == true)
    {

      // Guide to the manual local steps for the next version; nothing in this panel touches the
      // bucket.
      GUILayout.Label("Prepare development env of next release of app or configuration", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# After a release, typically, we will work on a new version of app and/or configuration", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Here are the manual steps:", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    1) Backup configuration files to Assets/Archive Config", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    2) Optionally, backup a conf pkg at Assets/Archive Config/Release/xxxx.cpkg", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
      GUILayout.Label("       The Pack tool (at Unity Editor Top Menu Bar (LD Tools -> Config) can create config package file", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
      GUILayout.Label("    3) Rename Assets/StreamingAssets/config/<current version> to Assets/StreamingAssets/config/<new version> ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("       The name of the config version must be larger than previous one ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("       a)If plan for config version update, increment the cfg version by 1 (e.g. fropm 14000 to 14001.) ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("       b)If plan for new app update, choose a cfg version which reflect the app ver (e.g 15000 for app ver 1.5.0", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("    4) Update setup files (setup.json and dsetup.json) accordingly", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("       a) change the \"cfg\" field to match with the new cfg version. (e.g. \"cfg\": 14001)", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("       b) note that the csw and msw fields are not used", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# The tool Archive Configuration (at Unity Editor Top Menu Bar LD Tools -> Config) can be used to perform 1,2,3a", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  The tool only increments the configuration version (e.g. 14000 to 14001). If change to 15000, it need to be changed manually", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# Note that, all the changes are made locally at our project, they need to be submitted to GIT as usual!!!", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
    }

    // panel setup the config upgrade
    if (_mgmtServerSetup == true)
    {
      // Guide to which server files to change for an app or config release, with worked cfg, csw
      // and msw values.
      GUILayout.Label("Setup for notification of new App and/or configuration release", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      GUILayout.Label("# When releasing a new apps: ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  1) Make sure the app version is properly configured (e.g. 1.4.0, 1.4.1, 2.3.0)", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      GUILayout.Label("  2) As usual, standard procedure to release via app store.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Note that, anyone downloads the app from app store can use packaged configuration without any change of configuration at server,", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  because the version of packaged software is greater than what is configured at the server.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  For example, when release 1.4.0, the packaged configuration is 14000. At the server, the setup,json is still configured ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  with \"13101\". Since 14000 > 13101, the config controller will not use 13100 configuration. ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      GUILayout.Label("  3) So far, we have a common practice to want to drive existing user to download the latest software.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Note that, we should wait until the new app version is generally available WORLD WIDE !!!!", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  We achieve this by uploading the configuration pkg and the setup file at the server to notify user that new app is available.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  For example, when releasing 1.4.0 for iOS, upload 14000.cpkg and update both dsetup.json and setup.json at the server", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Use the tool below to select the configuration file folder at config/ (e.g. 14000), it will create the cpkg file and upload", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  The setup file should be modified to { \"cfg\":14000, \"csw\":\"1.4.0\", \"msw\":\"1.4.0\" } and use the tool below make changes", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  Make sure both setup.json and dsetup.json are update for iOS and dasetup.json and dsetup.son for android", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);

      GUILayout.Label("# When releasing configuration only: ", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  1) Locally, this new configuration must be well tested. During development, the local setup file", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  at config/(d)setup.json must point to the new version. It is okay to build this and run this on", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  unity editor or device as usual. However, these devices will not respond to new config update later", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      GUILayout.Label("  2) For example, when updating configuration file from 14000 to 14001", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  a) Upload configuration package by specify the version (e.g. 14001) at the tool below.", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("  b) Update \"cfg\" to 14001 for both setup and dsetup file for iOS release", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));

      GUILayout.Space(8);
      GUILayout.Label("# SUMMARY", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("   e.g. new 1.4.0 app release, specify cfg: 14000, csw: 1.4.0, msw: 1.4.0", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("   e.g. 14001 config  release, specify cfg: 14001, csw: 1.4.0, msw: 1.4.0", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.Label("   e.g. new 1.4.1 app release, specify cfg: 14100, csw: 1.4.1, msw: 1.4.1", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));

      GUILayout.Label("=================================================================================", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
    }

    // panel setup the config upgrade
    if (_updateServerSetup == true)
    {
      #region cpkg upload
      // Package section: a Reload button, the package list, and a version box that controls
      // whether the Upload button appears.
      GUILayout.BeginHorizontal();
      GUILayout.Label("Uploading Configuration Packages at Server:", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
      if (GUILayout.Button("Reload", GUILayout.Width(100), GUILayout.Height(itemHeight)))
      {
        downloadCpkgFiles();
      }
      GUILayout.EndHorizontal();
      // The list is redrawn from _downloadedCpkgs on every pass, so it changes as soon as
      // downloadCpkgFiles' callback replaces the list.
      _cpkgScrollPosition = GUILayout.BeginScrollView(_cpkgScrollPosition, GUILayout.Width(400), GUILayout.Height(100));
      foreach (string cpkg in _downloadedCpkgs)
      {
        GUILayout.Label(cpkg);
      }
      GUILayout.EndScrollView();
      GUILayout.BeginHorizontal();
      GUILayout.Label("Add New Config: ", GUILayout.Width(66), GUILayout.Height(itemHeight));
      _cfgVersionStringToUpload = GUILayout.TextField(_cfgVersionStringToUpload, GUILayout.Width(66), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      // Three cases: an empty box shows a hint, text that is not an integer shows an error, and
      // only a parsed integer shows the Upload button and the status label.
      int version = 0;
      if (string.IsNullOrEmpty(_cfgVersionStringToUpload))
      {
        GUILayout.Label("<- Enter version number of cfg package to upload at StreamingAssets/config/ folder", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      }
      else if (!int.TryParse(_cfgVersionStringToUpload, out version))
      {
        GUILayout.Label("<- Invalid version number", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      }
      else
      {
        if (GUILayout.Button("Upload", GUILayout.Width(66), GUILayout.Height(itemHeight)))
        {
          // The first lambda writes each progress message into _cpkgUploadStatus for display. The
          // second reloads the package list after the upload finishes, whether it worked or not,
          // so a new package can then pass cPkgExist.
          uploadCfgPkg(_cfgVersionStringToUpload, (status) => 
            { 
              _cpkgUploadStatus = status;
            }, (success) =>
            { 
              downloadCpkgFiles();
            });
        }
        GUILayout.Label(_cpkgUploadStatus, GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      }
      GUILayout.EndHorizontal();
      GUILayout.Label("=================================================================================", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      #endregion

      #region setup upload
      GUILayout.BeginHorizontal();
      GUILayout.Label("Updating Setup Files at Server:", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
      GUILayout.Space(8);
      if (GUILayout.Button("Reload", GUILayout.Width(100), GUILayout.Height(itemHeight)))
      {
        downloadSetupFiles();
      }
      GUILayout.Label("          ----> Enter code to enable fire button -->", GUILayout.Width(300), GUILayout.Height(itemHeight));
      // Masked input limited to 12 characters; its text feeds VerifyCode, which gates every Fire
      // button.
      _code = GUILayout.PasswordField(_code, '*', 12, GUILayout.Width(50), GUILayout.Height(itemHeight));
      GUILayout.EndHorizontal();

      GUILayout.BeginHorizontal();
      GUILayout.Label("Build", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
      GUILayout.Label("Config      (cfg)", GUILayout.Width(133), GUILayout.Height(itemHeight));
      GUILayout.Label("Latest App  (csw)", GUILayout.Width(133), GUILayout.Height(itemHeight));
      GUILayout.Label("Minimum App (msw)", GUILayout.Width(133), GUILayout.Height(itemHeight));
      GUILayout.EndHorizontal();

      // Each row edits its own Setup through ref and stores the returned toggle state. The file
      // name includes the current prefix, which is the name that row's Fire button uploads to.
      _selectedIosProdSetup = editSetup("iOS Prod      (setup.json)", _envPrefix + "setup.json", ref iosProdSetup, _selectedIosProdSetup);
      _selectedIosDebugSetup = editSetup("iOS Debug     (dsetup.json)", _envPrefix + "dsetup.json", ref iosDebugSetup, _selectedIosDebugSetup);
      _selectedAndroidProdSetup = editSetup("Android Prod  (asetup.json)", _envPrefix + "asetup.json", ref androidProdSetup, _selectedAndroidProdSetup);
      _selectedAndroidDebugSetup = editSetup("Android Debug (dasetup.json)", _envPrefix + "dasetup.json", ref androidDebugSetup, _selectedAndroidDebugSetup);

      GUILayout.Label("=================================================================================", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.BeginHorizontal();
      GUILayout.Label("Env Prefix", GUILayout.Width(100), GUILayout.Height(itemHeight));
      // Changing the prefix starts no reload by itself; the shown values keep coming from the last
      // download until Reload is pressed.
      _envPrefix = GUILayout.TextField(_envPrefix, GUILayout.Width(100), GUILayout.Height(itemHeight));
      GUILayout.Label("For custom env only, not used for production nor Debug build", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      GUILayout.EndHorizontal();
      GUILayout.Label("=================================================================================", GUILayout.Width(Screen.width), GUILayout.Height(itemHeight));
      #endregion
    }

    GUILayout.EndVertical();
    GUILayout.EndArea();
  }

  /// <summary>
  /// Replaces _downloadedCpkgs with a fresh listing. The old list stays in place until the reply
  /// arrives, and a failed listing leaves it unchanged.
  /// </summary>
  private void downloadCpkgFiles()
  {
    ListBucket(string.Empty, true, (cpkgs) =>
    {
      // S3 lists keys in ascending order, so reversing puts higher versions of the same length
      // first; for example config/14100.cpkg comes before config/14001.cpkg.
      cpkgs.Reverse();
      _downloadedCpkgs = cpkgs;
    });
  }

  /// <summary>
  /// Clears the four setups and their toggles, then fetches each file separately. Until a reply
  /// arrives, or when it fails or is empty, that row shows cfg 0 and can't be uploaded.
  /// </summary>
  private void downloadSetupFiles()
  {
    // The toggles are cleared so no row stays armed for Fire across a reload, when its values may
    // change under it.
    _selectedIosProdSetup = false;
    _selectedIosDebugSetup = false;
    _selectedAndroidProdSetup = false;
    _selectedAndroidDebugSetup = false;
    // Placeholders with cfg 0 make editSetup show the invalid warning rather than a Fire button
    // while data is missing.
    iosProdSetup = new Setup() { cfg = 0, msw = string.Empty, csw = string.Empty };
    iosDebugSetup = new Setup() { cfg = 0, msw = string.Empty, csw = string.Empty };
    androidProdSetup = new Setup() { cfg = 0, msw = string.Empty, csw = string.Empty };
    androidDebugSetup = new Setup() { cfg = 0, msw = string.Empty, csw = string.Empty };

    // The key is "config/" plus prefix plus name, for example config/setup.json with an empty
    // prefix; the same key is used when the row uploads.
    GetContent(ServerCfgFolder + "/" + _envPrefix + "setup.json", (cdnSetupStr) =>
    {
      Debug.LogWarning("downloadSetupFiles - CDN Setup is: " + cdnSetupStr);
      if (!string.IsNullOrEmpty(cdnSetupStr))
      {
        // JsonUtility fills the cfg, csw and msw fields from text such as { "cfg":14000,
        // "csw":"1.4.0", "msw":"1.4.0" }.
        iosProdSetup = JsonUtility.FromJson<Setup>(cdnSetupStr);
      }
    });

    GetContent(ServerCfgFolder + "/" + _envPrefix + "dsetup.json", (cdnSetupStr) =>
    {
      Debug.LogWarning("downloadSetupFiles - CDN Setup is: " + cdnSetupStr);
      if (!string.IsNullOrEmpty(cdnSetupStr))
      {
        iosDebugSetup = JsonUtility.FromJson<Setup>(cdnSetupStr);
      }
    });

    GetContent(ServerCfgFolder + "/" + _envPrefix + "asetup.json", (cdnSetupStr) =>
    {
      Debug.LogWarning("downloadSetupFiles - CDN Setup is: " + cdnSetupStr);
      if (!string.IsNullOrEmpty(cdnSetupStr))
      {
        androidProdSetup = JsonUtility.FromJson<Setup>(cdnSetupStr);
      }
    });

    GetContent(ServerCfgFolder + "/" + _envPrefix + "dasetup.json", (cdnSetupStr) =>
    {
      Debug.LogWarning("downloadSetupFiles - CDN Setup is: " + cdnSetupStr);
      if (!string.IsNullOrEmpty(cdnSetupStr))
      {
        androidDebugSetup = JsonUtility.FromJson<Setup>(cdnSetupStr);
      }
    });
  }

  /// <summary>
  /// Draws one setup row and returns the Update toggle's new state. The toggle and Fire button
  /// appear only when cfg is nonzero and a package with that version is listed; otherwise the
  /// incoming state is returned unchanged.
  /// </summary>
  private bool editSetup(string title, string fileName, ref Setup setup, bool readyToUpUpdate)
  {

    GUILayout.BeginHorizontal();
    GUILayout.Label(title, GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
    // The text field is rebuilt from setup.cfg on each pass, so text that does not parse turns cfg
    // into 0 and the field shows "0" on the next pass; "014001" becomes 14001.
    if (!int.TryParse(GUILayout.TextField(setup.cfg.ToString(), GUILayout.Width(133), GUILayout.Height(itemHeight)), out setup.cfg))
    {
      setup.cfg = 0;
    }
    setup.csw = GUILayout.TextField(setup.csw, GUILayout.Width(133), GUILayout.Height(itemHeight));
    setup.msw = GUILayout.TextField(setup.msw, GUILayout.Width(133), GUILayout.Height(itemHeight));
    GUILayout.Space(10);

    // Zero marks a missing or unparsed version. The package check runs only for nonzero values.
    if (setup.cfg == 0)
    {
      GUILayout.Label("!!! Invalid Cfg Version - Try Refresh!!", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
    }
    else if (!cPkgExist(setup.cfg))
    {
      GUILayout.Label("!!! Missing Cfg Package - Fix this!!", GUILayout.Width(itemWidth), GUILayout.Height(itemHeight));
    }
    else
    {
      // Fire needs both the toggle on and VerifyCode true, so clicking it takes two deliberate
      // steps.
      readyToUpUpdate = GUILayout.Toggle(readyToUpUpdate, "Update", GUILayout.Width(66), GUILayout.Height(itemHeight));
      if (readyToUpUpdate && VerifyCode())
      {
        if (GUILayout.Button("Fire", GUILayout.Width(50), GUILayout.Height(itemHeight)))
        {
          // Posts the row's current values, including unsaved edits, as JSON to config/<fileName>.
          // The outcome is only logged, and the row is not reloaded afterwards.
          uploadSetupFiles(fileName, setup, 
            (status) =>
            {
              Debug.Log(status);
            },
            (success) =>
            {
              Debug.Log("Uploaded setup to " + fileName + " " + (success ? "OK" : "Failed"));
            });
        }
      }
    }
    GUILayout.EndHorizontal();
    // The returned value becomes the caller's _selected… field, which carries the toggle across
    // OnGUI passes.
    return readyToUpUpdate;

  }

  /// <summary>
  /// Returns true only when the typed code is non-empty and ends with the fixed suffix checked
  /// here; any leading characters are accepted.
  /// </summary>
  private bool VerifyCode()
  {
    if (!string.IsNullOrEmpty(_code) && _code.EndsWith("changeme"))
    {
      return true;
    }

    return false;
  }

  /// <summary>
  /// Tells whether the current listing holds a package for this version, by suffix match on each
  /// display line.
  /// </summary>
  private bool cPkgExist(int cfgVersion)
  {
    // For 14001 the target is "14001.cpkg", which matches a line ending in config/14001.cpkg.
    // Because the match is by suffix, a line ending in 114001.cpkg also matches.
    string target = cfgVersion.ToString() + ".cpkg";
    foreach (string cpkg in _downloadedCpkgs)
    {
      if (cpkg.EndsWith(target)) { return true; }
    }
    return false;
  }

  /// <summary>
  /// Compresses StreamingAssets/config/&lt;cfgVersion&gt; into a .cpkg file next to that folder,
  /// then uploads it as config/&lt;cfgVersion&gt;.cpkg. Progress text goes to progress, and the
  /// final outcome goes to result.
  /// </summary>
  private void uploadCfgPkg(string cfgVersion, Action<string> progress, Action<bool> result)
  {
    try
    {
      // zip up 
      string cfgPkgAssetPath = System.IO.Path.Combine(Application.streamingAssetsPath, ServerCfgFolder);
      // Path.Combine builds the local paths with the platform separator, for example
      // <streamingAssets>/config/14001.
      string cfgPkgPath = System.IO.Path.Combine(cfgPkgAssetPath, cfgVersion);
      // The archive name is the folder path plus ".cpkg", so the package is written beside the
      // folder, for example config/14001.cpkg.
      string cfgPkgName = cfgPkgPath + ".cpkg";
      progress("Processing cfg folder at  ... " + cfgPkgPath);
      // Each progress message from the compressor is passed on with a "Compressing" prefix.
      GZipStreamUtil.CompressDirectory(cfgPkgPath, cfgPkgName, (progressMsg) =>
      {
        progress("Compressing : " + progressMsg);
      });

      // push to cloud
      string destFileName = ServerCfgFolder + "/" + cfgVersion + ".cpkg";
      // The bucket key is joined with "/" on purpose rather than Path.Combine, so the key uses
      // forward slashes on every OS.
      progress("uploading cfg package to " + destFileName);
      // The upload starts only after CompressDirectory returns, and it reads the archive that call
      // produced.
      UploadFile(cfgPkgName, destFileName, (success) =>
      {
        if (success)
        {
          progress("Uploaded cfg package to " + destFileName);
        }
        else
        {
          progress("Failed to upload cfg package to " + destFileName);
        }

        // result is called once the upload reply arrives, after the matching progress message.
        result(success);
      });
    }
    catch (Exception e)
    {
      // If compressing or starting the upload throws, only progress and the error log get the
      // message; result is not called, so the package list is not reloaded.
      string msg = "Failed - got exception: " + e.ToString();
      Debug.LogError(msg);
      progress(msg);
    }
  }
  /// <summary>
  /// Serializes one Setup to JSON and posts it uncompressed to config/&lt;setupFileName&gt;. The
  /// prefix is already part of the name, so it is not added again here.
  /// </summary>
  private void uploadSetupFiles(string setupFileName, Setup setup, Action<string> progress, Action<bool> result)
  {
    try
    {
      // upload setup.json contents directly, no need to zip up
      string content = JsonUtility.ToJson(setup);
      // The key has the same form that downloadSetupFiles reads, so a reload fetches exactly what
      // was written.
      string destFileName = ServerCfgFolder + "/" + setupFileName;
      UploadContent(content, destFileName, (success) =>
      {
        // The progress message is sent whether the upload worked or failed; only result tells the
        // two apart.
        progress("Upload File to " + setupFileName);
        result(success);
      });
    }
    catch (Exception e)
    {

      // As in uploadCfgPkg, an exception thrown here reports only through progress and the log,
      // and result is never called.
      string msg = "Failed - got exception: " + e.ToString();
      progress(msg);
      Debug.LogError(msg);
    }
  }
}
