/*
 * Shows a full-screen debug window of tools that change game state directly: currency, map
 * progress, game results, gameplay flags and a dev environment prefix. Awake builds an ordered
 * list of BaseDebugMenuItem rows. Each OnGUI pass rescales the shared skin to the screen height
 * and draws the rows inside a scroll view, and a pressed row calls one of the private actions
 * below. Show activates the object and refreshes the rows whose text depends on live state; Hide,
 * bound to the Exit row, deactivates it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DebugMenu : MonoBehaviour
{
    [SerializeField]
    private GUISkin skin;

    /// <summary>
    /// Reference height for scaling; the default sizes below are multiplied by Screen.height /
    /// 1136.
    /// </summary>
    private int screenHeight = 1136;
    private float resizeRatio = 1.0f;
    private int scrollPaddingTop = 80;
    private float defaultButtonHeight = 100.0f;
    private int defaultFontSize = 25;
    private int defaultWindowFontSize = 50;
    private int dafaultSpaceSize = 50;

    /// <summary>
    /// Rows in draw order; DoMyWindow calls OnGUI on each of them in this sequence.
    /// </summary>
    private List<BaseDebugMenuItem> gui = new List<BaseDebugMenuItem>();

    /// <summary>
    /// Rows kept in fields so that their captions can be rewritten after a toggle or on Show.
    /// </summary>
    private DebugMenuItemLabel currentMapLabel;
    private DebugMenuItemButton zonesButton;
    private DebugMenuItemButton betterRinkPanel;
    private DebugMenuItemButton scoreboardStateButton;
    private DebugMenuItemButton puckmeterStateButton;
    private DebugMenuItemButton rinkPanelStateButton;
	private DebugMenuItemTextField textField;

    private Vector2 scrollPosition;

    /// <summary>
    /// Holds the scaled spacing from ApplySettings. The Space rows copy this value when they are
    /// built in Awake, before any scaling, so they use 50.
    /// </summary>
    private int currentSpaceSize = 50;

    private void Awake()
    {
        // The map label, zones button and text field start empty and get their text from
        // SetDebugText when Show is called.
        this.currentMapLabel = new DebugMenuItemLabel(string.Empty);
        this.zonesButton = new DebugMenuItemButton(string.Empty, this.ToggleNumZones);
        // State-dependent captions are read once here and afterwards rewritten by their toggle
        // methods.
        this.scoreboardStateButton = new DebugMenuItemButton(this.ScoreboardText, this.ChangeScoreboardState);
        this.puckmeterStateButton = new DebugMenuItemButton(this.PuckMeterText, this.ChangePuckMeterState);
        this.rinkPanelStateButton = new DebugMenuItemButton(this.UseBefferRinkPanelText, this.ChangeRinkPanelState);
		this.textField = new DebugMenuItemTextField("");

        this.gui.Add(currentMapLabel);
        this.gui.Add(new DebugMenuItemButtonHorizontal(new[] { 
            new GUIButton("+", this.IncrementMapIdx), 
            new GUIButton("-", this.DecrementMapIdx) }));
        this.gui.Add(new DebugMenuItemButtonHorizontal(new[] {
            new GUIButton("Loose next game", this.LooseNextGame),
            new GUIButton("Win next game", this.WinNextGame) }));
        this.gui.Add(this.zonesButton);
        this.gui.Add(new DebugMenuItemButtonHorizontal(new[] { 
            new GUIButton("Set gold to 0", this.ResetGold), 
            new GUIButton("Set diamonds to 0", this.ResetGems) }));
        this.gui.Add(new DebugMenuItemButtonHorizontal(new[] { 
            new GUIButton("Add 50 Gold", this.GetFreeGold), 
            new GUIButton("Add 10000 Gems", this.GetFreeGems) }));
        this.gui.Add(new DebugMenuItemButton("Restart Game", this.RestartGame));
		this.gui.Add(new DebugMenuItemButton("Get All Players", this.GetAllPlayers));
        this.gui.Add(new DebugMenuItemButton("Toggle Detection of Early Terminated Game", this.ToggleChecingOfIncompletedGame));
        this.gui.Add(new DebugMenuItemButton("Enable Free Agent Debug", this.EnableFreeAgentDebugMode));
        this.gui.Add(new DebugMenuItemButton("Enable LB Submission Under Debug Mode", this.EnableLBSubmissionUnderDebugMode));
        this.gui.Add(new DebugMenuItemButton("Toggle Debug Mode of Lineup Assist", this.ToggleLineupAssistDebugMode));
        this.gui.Add(new DebugMenuItemSpace(currentSpaceSize));
		this.gui.Add(this.textField);
		this.gui.Add(new DebugMenuItemButton("Apply Env Name", this.SaveDevEnvPrefix));
        this.gui.Add(new DebugMenuItemSpace(currentSpaceSize));
        this.gui.Add(new DebugMenuItemLabel("Board UI Settings"));
        this.gui.Add(this.scoreboardStateButton);
        this.gui.Add(this.puckmeterStateButton);
        this.gui.Add(this.rinkPanelStateButton);
        this.gui.Add(new DebugMenuItemSpace(currentSpaceSize));
        this.gui.Add(new DebugMenuItemButton("Generate Analytic Test Data", this.GenerateAnalyticTestData));
        this.gui.Add(new DebugMenuItemButton("Exit", this.Hide));
    }

    private string CurrentMapText
    {
        get
        {
            return string.Format("{0} {1}", "Current map", Game.userInfo.hiUnlockedMapIdx);
        }
    }

    private string ZonesModeText
    {
        get
        {
            return Game.instance.useTwoZoneGameplayHack ? "2 Zones" : "3 Zones";
        }
    }

    private string ScoreboardText
    {
        get
        {
            // Each toggle caption names the action a press would take, so it flips with the flag:
            // with disableScoreboard true it reads Enable Scoreboard.
            return Game.instance.disableScoreboard ? "Enable Scoreboard" : "Disable Scoreboard";
        }
    }

    private string PuckMeterText
    {
        get
        {
            return Game.instance.disablePuckMeter ? "Enable Puck Meter" : "Disable Puck Meter";
        }
    }

    private string UseBefferRinkPanelText
    {
        get
        {
            return Game.instance.useBetterRinkPanel ? "Default RinkPanel" : "Better RinkPanel";
        }
    }

    private void ApplySettings()
    {
        // Example: on a 2272-pixel-high screen the ratio is 2.0, so buttons are 200 high, fonts
        // 50, the window title font 100 and the scroll top margin 160. The int casts truncate
        // fractional sizes.
        resizeRatio = (float)Screen.height / screenHeight;

        skin.button.fixedHeight = defaultButtonHeight * resizeRatio;
        skin.textField.fixedHeight = defaultButtonHeight * resizeRatio;

        int fontSize = (int)(defaultFontSize * resizeRatio);
        int windowFontSize = (int)(defaultWindowFontSize * resizeRatio);

        skin.textField.fontSize = fontSize;
        skin.label.fontSize = fontSize;
        skin.button.fontSize = fontSize;
        skin.window.fontSize = windowFontSize;

        skin.scrollView.margin.top = (int)(scrollPaddingTop * resizeRatio);

        currentSpaceSize = (int)(dafaultSpaceSize * resizeRatio);

        // The skin asset is changed in place and reassigned on every pass, so the scale follows
        // changes in screen height.
        GUI.skin = skin;
    }

	private	void OnGUI()
    {
        ApplySettings();

		// Full-screen window with id 0 whose contents are drawn by DoMyWindow.
		GUI.ModalWindow(0, new Rect(0, 0, Screen.width, Screen.height), DoMyWindow, "Debug Window");
	}

    private void Update()
    {
        // Only a single-finger drag scrolls, and the touch's movement since the last frame is
        // added straight to the scroll position.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.touches[0];

            if (touch.phase == TouchPhase.Moved)
            {
                scrollPosition = scrollPosition + touch.deltaPosition;
            }
        }
    }

    private void DoMyWindow(int windowID)
    {
        // BeginScrollView returns the position after any scrollbar input, so it is written back on
        // each pass alongside the touch scrolling from Update.
        scrollPosition = GUILayout.BeginScrollView(scrollPosition);

		this.gui.ForEach(r => r.OnGUI());

        GUILayout.EndScrollView();
    }

    public void Show()
    {
        this.gameObject.SetActive(true);
        SetDebugText();
    }

    private void Hide()
    {
        this.gameObject.SetActive(false);
    }

	private void SetDebugText()
	{
        this.zonesButton.SetName(this.ZonesModeText);
        this.currentMapLabel.SetName(this.CurrentMapText);

		// The field starts from the stored prefix; edits take effect only when Apply Env Name is
		// pressed.
		string DevEnvPrefix = Game.configController.DevEnvPrefix;
		Debug.LogWarning ("Read DevEnvPrefix: [" + DevEnvPrefix + "]");
		this.textField.SetName(DevEnvPrefix);
	}

	private void SaveDevEnvPrefix()	{
		string textFieldValue = this.textField.GetText();

		// A null text is not saved, but an empty string is.
		if (textFieldValue != null) {
			Debug.LogWarning ("Save DevEnvPrefix: [" + textFieldValue + "]");
			Game.configController.DevEnvPrefix = textFieldValue;
		}
	}

    private void GetAllPlayers()
    {
        List<PlayerInfo> __CurrentRoster = Game.userInfo.roster;

        // Every player in the database from index 0 to numPlayers - 1 goes through
        // AddPlayerToRoster, and the roster is saved once after the loop.
        for (int i = 0; i < Game.playerDB.numPlayers; i++)
        {
            PlayerInfo __PlayerInfo = Game.playerDB.GetPlayerByIdx(i);

            Game.userInfo.AddPlayerToRoster(__PlayerInfo);
        }

        Game.userInfo.SaveRoster();
    }

    private void ResetGold()
    {
        // Each currency change is saved first and then the top strip is redrawn so the display
        // matches.
        Game.userInfo.coins = 0;
        Game.userInfo.SaveUserInfo();
        Game.mainScreen.TopStrip.UpdateDisplay();
    }

    private void ResetGems()
    {
        Game.userInfo.gems = 0;
        Game.userInfo.SaveUserInfo();
        Game.mainScreen.TopStrip.UpdateDisplay();
    }

    private void GetFreeGold()
    {
        int __Coins = 50;
        Game.userInfo.coins += __Coins;
        Game.userInfo.SaveUserInfo();

        Game.mainScreen.TopStrip.UpdateDisplay();
    }

    private void GetFreeGems()
    {
        int __Gems = 10000;
		Game.userInfo.gems += __Gems;
		Game.userInfo.SaveUserInfo();

		// The granted gems are also reported through the analytics manager as a gem package
		// purchase with a 0.0m amount.
		Game.analyticsManager.AM_StoreGemPkgsPurchased(Game.userInfo.hiUnlockedMapIdx, 0, 0, "free-gems", __Gems, 0, "CAD", 0.0m);

		Game.mainScreen.TopStrip.UpdateDisplay();
    }

	private void RestartGame()
	{
		Debug.LogWarning ("################## Restarting Game #####################");

		Game.instance.RestartGame ();
	}

    private void GenerateAnalyticTestData()
    {
        Game.analyticsManager.RunChallengeTest();
    }

    private void IncrementMapIdx()
    {
        // Both the increment and the decrement go through SetCurrentMapIdx, which clamps the
        // result.
        SetCurrentMapIdx(Game.userInfo.hiUnlockedMapIdx + 1);
    }

    private void DecrementMapIdx()
    {
        SetCurrentMapIdx(Game.userInfo.hiUnlockedMapIdx - 1);
    }

    private void WinNextGame()
    {
        // Lifetime win and loss counts are bumped only outside playoff mode; the map result is set
        // in both cases.
        if (!Game.instance._isPlayoffMode)
        {
            Game.userInfo.IncrementLifetimeWinLose(GameInfo.eResult.WIN);
        }
        
        SetGameResult(GameInfo.eResult.WIN);
    }

    private void LooseNextGame()
    {
        if (!Game.instance._isPlayoffMode)
        {
            Game.userInfo.IncrementLifetimeWinLose(GameInfo.eResult.LOSS);
        }

        SetGameResult(GameInfo.eResult.LOSS);
    }

    private void EnableFreeAgentDebugMode()
    {
        StoreInventoryManager.EnableFreeAgentDebugMode();
    }

    private void EnableLBSubmissionUnderDebugMode()
    {
    }

    private void ToggleLineupAssistDebugMode()
    {
        Game.lineupManager.debugMode = !Game.lineupManager.debugMode;
    }

    private void SetCurrentMapIdx(int mapIdx)
    {
        // Example: with 5 map schedules, 7 becomes 4 and -1 becomes 0. This requires at least one
        // schedule.
        mapIdx = Mathf.Clamp(mapIdx, 0, Game.mainScreen._mapSchedules.Count - 1);
        Game.userInfo.hiUnlockedMapIdx = mapIdx;

        // Every game of the chosen map is reset to PENDING, both on its in-memory game info and in
        // the saved user results.
        foreach (MapGame mapGame in Game.mainScreen._mapSchedules[mapIdx]._games)
        {
            mapGame._gameInfo.result = GameInfo.eResult.PENDING;
            Game.userInfo.SetGameResult(mapIdx, mapGame._gameInfo._id, GameInfo.eResult.PENDING);
        }

        Game.mainScreen.UpdateCurrentMap();
        this.currentMapLabel.SetName(this.CurrentMapText);
    }

    private void SetGameResult(GameInfo.eResult result)
    {
        // Only the first game still PENDING in memory gets the result, which is written to user
        // info. If no game is pending, nothing is recorded, but the map is still refreshed.
        foreach (MapGame mapGame in Game.mainScreen._mapSchedules[Game.userInfo.hiUnlockedMapIdx]._games)
        {
            if (mapGame._gameInfo.result == GameInfo.eResult.PENDING)
            {
                Game.userInfo.SetGameResult(Game.userInfo.hiUnlockedMapIdx, mapGame._gameInfo._id, result);
                break;
            }
        }

        Game.mainScreen.UpdateCurrentMap();
    }

    private void ToggleNumZones()
    {
        Game.instance.useTwoZoneGameplayHack = !Game.instance.useTwoZoneGameplayHack;
        this.zonesButton.SetName(this.ZonesModeText);
    }

    private void ToggleChecingOfIncompletedGame()
    {
        // A missing key counts as 1, meaning checking is on, so the first press turns checking
        // off; each new value is saved at once.
        int __CheckUnFinishedGame = PlayerPrefs.GetInt("checkUnFinishedGame", 1);

        if (__CheckUnFinishedGame == 1)
        {
            PlayerPrefs.SetInt("checkUnFinishedGame", 0);
            PlayerPrefs.Save();
            Debug.LogWarning ("Disabled Checking of unfinished game");
        }
        else
        {
            PlayerPrefs.SetInt("checkUnFinishedGame", 1);
            PlayerPrefs.Save();
            Debug.LogWarning ("Enabled Checking of unfinished game");
        }
    }

    private void ChangeScoreboardState()
    {
        // Each board toggle flips its flag and then renames its button so that the caption shows
        // the next action.
        Game.instance.disableScoreboard = !Game.instance.disableScoreboard;
        this.scoreboardStateButton.SetName(this.ScoreboardText);
    }

    private void ChangePuckMeterState()
    {
        Game.instance.disablePuckMeter = !Game.instance.disablePuckMeter;
        this.puckmeterStateButton.SetName(this.PuckMeterText);
    }

    private void ChangeRinkPanelState()
    {
        Game.instance.useBetterRinkPanel = !Game.instance.useBetterRinkPanel;
        this.rinkPanelStateButton.SetName(this.UseBefferRinkPanelText);
    }
}
