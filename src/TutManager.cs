/*
 * Loads tutorial stories and alert definitions from JSON files in the config folder. It seeds an
 * integer PlayerPrefs entry for each story field and alert key, and wires story playback to
 * tutorial events on Game.Tutorial. Awake runs setup in a fixed order: load data, derive story
 * keys from the public fields of Stories by reflection, seed the prefs those keys name, then clear
 * and re-add the event handlers. The same PlayerPrefs keys serve as once-only flags for stories
 * and as last-shown version numbers for alerts, and prepareTutData4Backup reads them back. Alert
 * frames are only returned inside their date window on server time and for a version newer than
 * the stored one.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class TutManager : MonoBehaviour {
  public  Stories              stories = new Stories();
  public  Alerts               alerts  = new Alerts();
  private string               StoryDataFilename;
  private string               AlertDataFilename;
  private string               dataAsJson;
  private string               alertDataAsJson;
  private List<UILockerSlot>   _lockerSlots;
  /// <summary>
  /// Names of every public field on Stories, used both as PlayerPrefs keys and as the labels
  /// DoesStoryExist accepts.
  /// </summary>
  private List<string>         _storyKeys;
  /// <summary>
  /// This order sets the order in which ConstructAlertStory concatenates alert frames.
  /// </summary>
  private readonly string[]    _alertKeys = {"ALERT_REWARD", "ALERT_MESSAGE", "ALERT_ACTION", "ALERT_TIME"};


  private void Awake() {
    StoryDataFilename = "Tuts_en.json";
    AlertDataFilename = "Alerts_en.json";
    LoadStoryData();
    // Must run before SetPlayerPrefs, which iterates _storyKeys and would hit a null list
    // otherwise.
    CreateStoryKeys();
    SetPlayerPrefs();
    // Handlers are dropped before the += subscriptions below, so running Awake again does not
    // register them twice.
    Game.Tutorial.ClearListeners();
    SetupTutorialListeners();
    SetupGameTutorialListeners();
  }

  private void CreateStoryKeys() {
    if (_storyKeys == null || _storyKeys.Count == 0) {
      // Keys come from the field names, not from the loaded JSON, so a story field absent from the
      // file still gets a key.
      var keys = stories.GetType()
                        .GetFields()
                        .Select(field => field.Name)
                        .ToList();
      if (keys.Count == 0) {
        _storyKeys = new List<string>();
      } else {
        _storyKeys = keys;
      }
    }
  }

  public bool DoesStoryExist(string label) {
    // Lets callers test a built name such as LEAGUE_2_WELCOME before fetching that field by
    // reflection, where an unknown name would give a null field.
    return _storyKeys.Contains(label);
  }

  private void SetupTutorialListeners() {
    Game.Tutorial.OnFirstTimeCardSwap    += () => { Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_CARD_SWAP,    "FIRST_TIME_CARD_SWAP");    };
    Game.Tutorial.OnFirstTimeCardUpgrade += () => { Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_CARD_UPGRADE, "FIRST_TIME_CARD_UPGRADE"); };
    Game.Tutorial.OnFirstTimeCardBack    += () => { Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_CARD_BACK,    "FIRST_TIME_CARD_BACK");    };
  }

  public void SetupGameTutorialListeners()
  {
    Game.Tutorial.OnFirstGameboardAutoMatch += () => { Game.Tutorial.tutController.StartStory(Game.tutManager.stories.FIRST_TIME_MATCH_THREE_HINT, "FIRST_TIME_MATCH_THREE_HINT"); };
    // Once OnFirstGameboardMatch is raised the auto-match hint handler is removed, so the hint
    // cannot fire after the player's first real match.
    Game.Tutorial.OnFirstGameboardMatch += Game.Tutorial.ClearAutoMatchTutorialListener;
  }


  public void BackOfCardDidShow(System.Action completion) {
    var isShownBackOfCard = PlayerPrefs.GetInt("__Tut_Manager_isShownBackOfCard__", 0) == 1;

    // The flag is written and saved before the story starts, so the story plays at most once; when
    // it was already shown, completion is not called here at all.
    if (!isShownBackOfCard)
    {
      PlayerPrefs.SetInt("__Tut_Manager_isShownBackOfCard__", 1);
      PlayerPrefs.Save();

      Game.Tutorial.tutController.StartStory(stories.FIRST_TIME_BACK_CARD, "FIRST_TIME_BACK_CARD", completion);
    }
  }

  public void ChestSlotDidAttachLocker(int slotId) {
    // True only once: on slot 0, at map index 1 with exactly one win, before the tutorial league
    // is complete, and while the flag that is set right below is still 0.
    var isShownFtueChest = PlayerPrefs.GetInt("__Tut_Manager_isShownFtueChest__", 0) == 0
                           && Game.userInfo.hiUnlockedMapIdx == 1
                           && Game.userInfo.wins == 1
                           && !Game.userInfo.DidCompleteTutorialLeague()
                           && slotId == 0;

    if (isShownFtueChest) {
      PlayerPrefs.SetInt("__Tut_Manager_isShownFtueChest__", 1);
      PlayerPrefs.Save();
      switch (slotId) {
        case 0:
          // With slotId 0 the label works out to FIRST_TIME_LOCKER_0.
          Game.Tutorial.tutController.StartStory(stories.FIRST_TIME_LOCKER_0, "FIRST_TIME_LOCKER_" + slotId);
          break;

        case 1:
          break;

        case 2:
          break;

        case 3:
          break;
        default:
          Debug.LogError("Unrecognized slotId provided");
          break;
      }
    }
  }

  private void SetPlayerPrefs() {
    foreach (var stroyName in _storyKeys) {
      // Existing values are left untouched, so saved story progress and stored alert versions
      // survive; only new keys start at 0.
      if (!PlayerPrefs.HasKey(stroyName)) {
        PlayerPrefs.SetInt(stroyName, 0);
      }
    }

    // for Alert frames:
    foreach (var alertName in _alertKeys) {
      if (!PlayerPrefs.HasKey(alertName)) {
        PlayerPrefs.SetInt(alertName, 0);
      }
    }
  }

  private IEnumerator GetStoryKeys() {
    yield return new WaitForSeconds(0.2f);
    while (stories == null) {
      yield return null;
    }

    SetPlayerPrefs();
  }

  private void LoadStoryData() {
    string configFullPath = Game.configController.GetConfigFolderPath();
    string filePath       = Path.Combine(configFullPath, StoryDataFilename);
    string alertPath      = Path.Combine(configFullPath, AlertDataFilename);

    // Story Frame data
    string dataAsJson;
    if (filePath.Contains("://") || filePath.Contains(":///")) {
      WWW www = new WWW(filePath);
      while (!www.isDone) { }

      dataAsJson = www.text;
    } else {
      dataAsJson = File.ReadAllText(filePath);
    }

    if (!string.IsNullOrEmpty(dataAsJson)) {
      // FromJsonOverwrite replaces only fields present in the JSON, so stories the file lacks keep
      // their initial values; empty text leaves every default in place.
      JsonUtility.FromJsonOverwrite(dataAsJson, stories);
    } else {
      Debug.LogError("Cannot load story data!");
    }

    // Alert Frame data
    string alertDataAsJson;
    if (alertPath.Contains("://") || alertPath.Contains(":///")) {
      WWW www = new WWW(alertPath);
      while (!www.isDone) { }

      alertDataAsJson = www.text;
    } else {
      alertDataAsJson = File.ReadAllText(alertPath);
    }

    if (!string.IsNullOrEmpty(alertDataAsJson)) {
      JsonUtility.FromJsonOverwrite(alertDataAsJson, alerts);
    } else {
      Debug.LogError("Cannot load alert data!");
    }
  }

  public Dictionary<string, object> prepareTutData4Backup() {
    Dictionary<string, object> dataBackup = new Dictionary<string, object>();
    foreach (var name in _storyKeys) {
      if (PlayerPrefs.HasKey(name)) {
        // Values are boxed ints: 0 or 1 for story flags, and for alert keys the last version
        // shown.
        dataBackup[name] = PlayerPrefs.GetInt(name, 0);
      }
    }

    // for Alert frames:
    foreach (var name in _alertKeys) {
      if (PlayerPrefs.HasKey(name)) {
        dataBackup[name] = PlayerPrefs.GetInt(name, 0);
      }
    }

    return dataBackup;
  }

  public bool isEndOfTutorial() {
    return PlayerPrefs.GetInt("FTMS_2", 0) == 1;
  }

  public bool hasWonFirstLocker() {
    // Reads the flag that ChestSlotDidAttachLocker sets when it starts the first locker story.
    return PlayerPrefs.GetInt("__Tut_Manager_isShownFtueChest__", 0) == 1;
  }

  public List<Story> ConstructAlertStory() {
    var story = new List<Story>();

    // lastServerTimeResponse is read as Unix seconds, so 86400 gives 1970-01-02 00:00; with no
    // positive value the time is null and GetAlertFrames returns no frames for any alert.
    var serverDateTime = TimeManager.Instance.lastServerTimeResponse > 0
                       ? (System.DateTime?) new System.DateTime(1970, 1, 1).AddSeconds(TimeManager.Instance.lastServerTimeResponse)
                       : null;

    for (var i = 0; i < _alertKeys.Length; i++) {
      switch (_alertKeys[i]) {
        case "ALERT_REWARD":
          // Each call may write PlayerPrefs, so building this list also marks the returned alerts
          // as shown.
          story.AddRange(GetAlertFrames(alerts.ALERT_REWARD, "ALERT_REWARD", serverDateTime));
          break;
        case "ALERT_MESSAGE":
          story.AddRange(GetAlertFrames(alerts.ALERT_MESSAGE, "ALERT_MESSAGE", serverDateTime));
          break;
        case "ALERT_ACTION":
          story.AddRange(GetAlertFrames(alerts.ALERT_ACTION, "ALERT_ACTION", serverDateTime));
          break;
        case "ALERT_TIME":
          story.AddRange(GetAlertFrames(alerts.ALERT_TIME, "ALERT_TIME", serverDateTime));
          break;
      }
    }

    return story;
  }

  private List<Story> GetAlertFrames(Alert alert, string AlertPrefKey, System.DateTime? serverTime) {
    // These defaults let an alert with no start or end date pass the window test: 1 counts as
    // after the start, -1 as before the end.
    var isValidDate = 1;
    var endDateCompare = -1;

    if (serverTime != null) {
      var serverDateTime = (System.DateTime) serverTime;
      System.DateTime startDate, endDate;

      if (!string.IsNullOrEmpty(alert.startDateTime)) {
        // A failed parse leaves DateTime.MinValue, which every server time is later than, so an
        // unparsable start passes and an unparsable end blocks the alert.
        System.DateTime.TryParse(alert.startDateTime, out startDate);
        isValidDate = System.DateTime.Compare(serverDateTime, startDate);
      }

      if (!string.IsNullOrEmpty(alert.endDateTime)) {
        System.DateTime.TryParse(alert.endDateTime, out endDate);
        endDateCompare = System.DateTime.Compare(serverDateTime, endDate);
      }
    }

    // Example: version 3 with stored 0 shows and stores 3; the next call finds 3 < 3 false and
    // returns an empty list until the version becomes 4. A version of 0 never shows.
    if (alert.version > 0 && alert.showAlert && serverTime != null && isValidDate > 0 && endDateCompare < 0 &&
        PlayerPrefs.GetInt(AlertPrefKey) < alert.version) {
      PlayerPrefs.SetInt(AlertPrefKey, alert.version);
      return alert.frames;
    } else {
      return new List<Story>();
    }
  }
}
