/*
 * Runs the settings panel. Show and Hide toggle the panel together with the main screen's swipe,
 * and Start sets the toggle labels and diagnostic text. While the panel is enabled, a coroutine
 * refreshes the social-link labels and diagnostics every second. For Facebook, Game Center and
 * Google Play Games, a tap either confirms and unlinks an existing link through AuthService, or
 * shows a connecting label and starts linking, and the callbacks refresh the labels afterwards.
 * Sound and music flip 0/1 flags on Game.userInfo, and the language button switches between EN and
 * FR.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField]
    private GameObject gameCenterButton;
    [SerializeField]
    private GameObject googlePlayGamesButton; 
    [SerializeField]
    private Text FacebookButtonText;
    [SerializeField]
    private Text GameCenterButtonText;
    [SerializeField]
    private Text GooglePlayGamesButtonText;
    [SerializeField]
    private Text _SoundsButtonText;
    [SerializeField]
    private Text _MusicButtonText;
    [SerializeField]
    private Text _languageButtonText;
    [SerializeField]
    private Text versionText;
	[SerializeField]
	private Text userIdText;
    [SerializeField]
    private Text diagnosticInfoText;
    [SerializeField]
    private Text diagnosticInfoText2;
    [SerializeField]
	private DebugMenu debugMenu;
    [SerializeField]
    private GameObject debugButton;
    /// <summary>
    /// Keeps the refresh coroutine looping; OnDestroy clears it to end the loop.
    /// </summary>
    bool _MonitorSocialNetworkConnection = true;

    private void Awake()
    {
        // Lets the main screen's input events open this menu or start a Facebook connect; both are
        // skipped silently when inputEvents is null.
        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.OnCallSettingsMenu += Show;
            Game.mainScreen.inputEvents.OnCallFacebookConnect += DidTapOnFacebookButton;
        }
    }

    private void Start()
    {
        string bannerName = "n/a";
        Debug.Log(string.Format("Version: {0} Build: {1}", Application.version, bannerName));

        Debug.LogWarning("ENABLE_IB_DEBUG is off - eanble at player setting's Scripting Define Symbols");

		string on = LocalizationUtil.GetString("ON");
		string off = LocalizationUtil.GetString("OFF");

		// A flag of 0 means enabled, so any nonzero soundsOff or musicOff value shows the
		// localized OFF text.
		_SoundsButtonText.text = Game.userInfo.soundsOff == 0 ? on : off;
		_MusicButtonText.text = Game.userInfo.musicOff == 0 ? on : off;
        UpdateLanguageButton();

        _MonitorSocialNetworkConnection = true;
        SetDebugText();
        CheckDebugMode();

    }

    private void OnEnable()
    {
        // Coroutines stop when the object is disabled, so the monitor is restarted on every
        // enable, including the one caused by Show. The language button is made non-interactable
        // each time.
        StartCoroutine(SocialNetworkConnectionMonitor());
        _languageButtonText.gameObject.GetComponentInParent<Button>().interactable = false;
    }

    private void OnDestroy()
    {
        Debug.LogWarning("Debug Menu - OnDestroy");

        _MonitorSocialNetworkConnection = false;
    }


    public void Show()
    {
        gameObject.SetActive(true);

        if (Game.mainScreen != null)
        {
            // Swiping is disabled while the menu is open and turned back on in Hide.
            Game.mainScreen.SwipeEnabled = false;
        }

        UpdateFacebookButtonText();

            // If both platform buttons are assigned, Google Play Games is shown and Game Center
            // hidden. If either is missing, the method returns early and the Google Play Games
            // label is not refreshed here.
            if (googlePlayGamesButton == null || gameCenterButton == null)
                return;

            googlePlayGamesButton.SetActive(true);
            gameCenterButton.SetActive(false);

            UpdateGooglePlayGamesButtonText();
    }

    public void Hide()
    {
        gameObject.SetActive(false);

        if (Game.mainScreen != null)
        {
            Game.mainScreen.SwipeEnabled = true;
        }
    }

	private void CheckDebugMode()
	{
	}

	
	private void SetDebugText()
	{
		string idTag = AuthService.TagId;
		userIdText.text = idTag;

		int ver = Game.configController.CurrentVersion;
		bool isDwLoaded = Game.configController.UseDownloadVersion();						
		// Example: app version 1.2 with config version 7 from a download gives "V:1.2 C:7d"; a
		// config that is not downloaded ends in "p".
		string str = string.Format("V:{0} C:{1}{2}", Application.version, ver, isDwLoaded? "d" : "p");
		versionText.text = str;

		Setup p = Game.configController.CurrentSetup;
		string sContent = string.Empty;
		if (p != null)
		{
			// The C, M and L labels carry CfgVersion, MinSwVersion and CurSwVersion of the active
			// setup; without a setup the line is left empty.
			sContent += string.Format("C:{0} M:{1} L:{2} ", p.CfgVersion, p.MinSwVersion, p.CurSwVersion);
		}
		diagnosticInfoText.text = sContent;

		string prefix = Game.configController.DevEnvPrefix;
		int RemainingTime = Game.configController.GetRemainingTimeToNextVersionCheck();
		// E shows DevEnvPrefix and T shows the value returned by
		// GetRemainingTimeToNextVersionCheck.
		string sContent2 = string.Format("E:{0} T:{1} ", prefix, RemainingTime);

		string sDownloadDiag = Game.configController.GetDownloadDiagInfo();
		if (sDownloadDiag != null)
		{
			sContent2 += sDownloadDiag;
		}

		Setup pc = Game.configController.CDNSetup;
		if (pc != null)
		{
			// The "<=" marker separates the CDN setup's values, appended after any download
			// diagnostics; a null CDN setup adds nothing.
			sContent2 += string.Format("<= C:{0} M:{1} L:{2} ", pc.CfgVersion, pc.MinSwVersion, pc.CurSwVersion);
		}

		diagnosticInfoText2.text = sContent2;
    }

    protected IEnumerator SocialNetworkConnectionMonitor()
    {
        // One WaitForSeconds instance is reused, so the loop does not allocate a new one on every
        // pass.
        WaitForSeconds oneSecTimer = new WaitForSeconds(1);

        while (_MonitorSocialNetworkConnection)
        {
            // The wait comes before each refresh, so the labels set by Start and Show stay for the
            // first second. Any interim "connecting" label is replaced within a second by the
            // linked state read from AuthService.
            yield return oneSecTimer;
            UpdateFacebookButtonText();
            UpdateGameCenterButtonText();
            UpdateGooglePlayGamesButtonText();
		    SetDebugText();            
        }
    }    

    public void DidTapGameHelp()
    {
        Hide();
        Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.stories.GAME_HELP, "GAME_HELP");
    }

    public void DidTapOnGameCenterButton()
    {
        var gcManager = Game.gcManager;

        if (gcManager == null)
        {
            return;
        }
        // A linked id means the tap offers to disconnect; otherwise it starts linking.
        if (AuthService.getLinkedGameCenterId() != null)
        {
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GC_POPUP_TITLE"), LocalizationUtil.GetString("GC_DISCONNECT_QUERY"),
                true, true, false,
                () =>
                {
                // The success flag is ignored; the label is re-read from AuthService, so it
                // reflects the real state whatever the outcome.
                AuthService.UnlinkGameCenterAccount((success) =>
                    {
                        UpdateGameCenterButtonText();
                    });
                });
        }
        else
        {
            // This interim label lasts only until the link callback or the next monitor tick
            // rewrites it.
            GameCenterButtonText.text = LocalizationUtil.GetString("CONNECTING_STATUS");

            gcManager.LinkAccountToGameCenter(() =>
                {
                    UpdateGameCenterButtonText();

                    Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GC_POPUP_TITLE"), LocalizationUtil.GetString("GC_CONNECT_SUCCESS"),
                        true, false, false, null, null, null, "OK", "OK");
                });
        }
    }

    /// <summary>
    /// Update the state of Game Center button (either 'Connect' or 'Connected')
    /// </summary>
    private void UpdateGameCenterButtonText()
    {
        if (GameCenterButtonText != null)
        {
            if (AuthService.getLinkedGameCenterId() == null)
            {
                GameCenterButtonText.text = LocalizationUtil.GetString("CONNECT_CMD");
            }
            else
            {
                GameCenterButtonText.text = LocalizationUtil.GetString("CONNECTED_STATUS");
            }
        }
    }

    public void DidTapOnFacebookButton()
    {
        FBManager facebookManager = Game.fbManager;

        if (facebookManager == null)
        {
            return;
        }

        if (AuthService.getLinkedFacebookId() != null)
        {
            // Unlike the other networks, Facebook closes the menu before asking. After unlinking,
            // it also logs out of Facebook before the label is refreshed.
            Hide();
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_POPUP_TITLE"), LocalizationUtil.GetString("FB_DISCONNECT_QUERY"),
                true, true, false,
                () =>
                {
                AuthService.UnlinkFacebookAccount((success) =>
                    {
                        facebookManager.Logout();
                        UpdateFacebookButtonText();
                });
                });
        }

        else
        {
            FacebookButtonText.text = LocalizationUtil.GetString("CONNECTING_STATUS");

            // The login callback passes the number of friends found on to the follow-up popup.
            facebookManager.Login((numOfFriendsFound) =>
            {
                UpdateFacebookButtonText();
                Hide();
                HandleSuccesfulFBLogin(numOfFriendsFound);
            });
        }
    }

    public void DidTapOnGooglePlayGamesButton()
    {
        GPGManager googlePlayGamesManager = Game.gpgManager;

        if (googlePlayGamesManager == null)
        {
            return;
        }

        if (AuthService.GetLinkedGooglePlayGamesId() != null)
        {
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GPG_POPUP_TITLE"), LocalizationUtil.GetString("GPG_DISCONNECT_QUERY"),
                true, true, false,
                () =>
                {
                AuthService.UnlinkGooglePlayAccount((success) =>
                    {
                        googlePlayGamesManager.LogOut();
                        UpdateGooglePlayGamesButtonText();
                    });
                });
        }
        else
        {
            GooglePlayGamesButtonText.text = LocalizationUtil.GetString("CONNECTING_STATUS");

            googlePlayGamesManager.AuthenticateUser(() =>
            {
                UpdateGooglePlayGamesButtonText();

                Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("GPG_POPUP_TITLE"), LocalizationUtil.GetString("GPG_CONNECT_SUCCESS"),
                    true, false, false, null, null, null, "OK", "OK");
            });
        }
    }

    /// <summary>
    /// Update the state of GooglePlayGames button (either 'Connect' or 'Connected')
    /// </summary>
    private void UpdateGooglePlayGamesButtonText()
    {
        if (GooglePlayGamesButtonText != null)
        {
            if (AuthService.GetLinkedGooglePlayGamesId() == null)
            {
                GooglePlayGamesButtonText.text = LocalizationUtil.GetString("CONNECT_CMD");
            }
            else
            {
                GooglePlayGamesButtonText.text = LocalizationUtil.GetString("CONNECTED_STATUS");
            }
        }
    }

  
    /// <summary>
    /// Entry point from the main screen. If the account is already linked and authenticated, it
    /// only refreshes the friend list instead of logging in again. Both paths end in the same
    /// follow-up popup.
    /// </summary>
    public void DidTapOnFacebookButtonAtTheMainScreen()
    {
        var facebookManager = Game.fbManager;
        if (facebookManager == null)
            return;


        if (facebookManager != null)
        {

            if (AuthService.getLinkedFacebookId() != null && FBManager.IsAuthenticated)
            {
                facebookManager.UpdateFriendListFromFB(numOfFbFriendsFound =>
                {
                Debug.Log("DidTapOnFacebookButtonAtTheMainScreen - logged in already and found " + numOfFbFriendsFound + " friends ");
                HandleSuccesfulFBLogin(numOfFbFriendsFound);
                });
            }
            else
            {
                facebookManager.Login(numOfFbFriendsFound =>
                {
                Debug.Log("DidTapOnFacebookButtonAtTheMainScreen - logged in and found " + numOfFbFriendsFound + " friends ");
                HandleSuccesfulFBLogin(numOfFbFriendsFound);
                });
            }

        }
    }

    private void HandleSuccesfulFBLogin(int numOfFriendsFound)
    {
        // With friends found, the popup's action selects tab index 2 on the social screen and
        // moves the bottom menu to screen 3. With none, it opens the friend invite instead.
        if (numOfFriendsFound > 0)
        {
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_POPUP_TITLE"),
                LocalizationUtil.GetStringWithParams("FB_CONNECT_SUCCESS_AND_FIND_FRIENDS", numOfFriendsFound),
                true, true, false,
                () =>
                {
                    var tabC = Game.mainScreen._tabOfSocialScreen.GetComponent<TabController>();
                    if (tabC != null)
                    {
                        tabC.SelectedIndex = 2;
                    }
                    else
                    {
                        Debug.LogError("HandleSuccesfulFBLogin - can't find TabController");
                    }
                    Game.mainScreen._bottomMenu.MoveToScreen(3);
                },
                null, null,
                LocalizationUtil.GetString("OPEN_SOCIAL_LB_BUTTON")
                );
        }
        else
        {
            Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("FB_POPUP_TITLE"),
                LocalizationUtil.GetString("FB_CONNECT_SUCCESS_AND_NO_FRIENDS"),
                true, true, false,
                () =>
                {
                    var tabC = Game.mainScreen._tabOfSocialScreen.GetComponent<TabController>();
                    if (tabC != null)
                    {
                        tabC.FriendInviteClick();
                    }
                    else
                    {
                        Debug.LogError("HandleSuccesfulFBLogin - can't find TabController");
                    }
                },
                null, null,
                LocalizationUtil.GetString("INVITE_FRIENDS_BUTTON")
                );
        }

    }

    /// <summary>
    /// Update the state of Facebook button (either 'Connect' or 'Connected')
    /// </summary>
    private void UpdateFacebookButtonText()
    {
        if (FacebookButtonText != null)
        {
			if( AuthService.getLinkedFacebookId() == null ) {
				FacebookButtonText.text = LocalizationUtil.GetString("CONNECT_CMD");
			} else {
				FacebookButtonText.text = LocalizationUtil.GetString("CONNECTED_STATUS");
			}
        }
    }

    public void DidTapOnTermOfUseButton()
    {
        // Opens the terms of use page outside the game.
        Application.OpenURL("https://link.game.example/tos/");
    }

    public void DidTapOnMusicButton()
    {
        // The flag flips between 0 and 1, and any nonzero value is treated as off and becomes 0.
        if (Game.userInfo.musicOff == 0)
        {
            Game.userInfo.musicOff = 1;
        }
        else
        {
            Game.userInfo.musicOff = 0;
        }

        _MusicButtonText.text = Game.userInfo.musicOff == 0 ? "On" : "Off";

        // Other code learns of the music change through SettingsDidChange, tagged as Music.
        Game.instance.SettingsDidChange(new SettingsChangeEvent() { SettingsChangeType = SettingsChangeEvent.SettingsChange.Music });
    }

    public void DidTapOnSoundsButton()
    {
        if (Game.userInfo.soundsOff == 0)
        {
            Game.userInfo.soundsOff = 1;
        }
        else
        {
            Game.userInfo.soundsOff = 0;
        }

        // The label is worked out again from the new flag value.
        _SoundsButtonText.text = Game.userInfo.soundsOff == 0 ? "On" : "Off";
    }

    public void DidTapLanguageToggle()
    {
        var language = LocalizationUtil.instance.GetLanguage();

        if (LocalizationUtil.instance != null)
        {
            // EN switches to FR, and any other language switches to EN.
            if (language == Lang.EN)
                LocalizationUtil.instance.SetLanguage(Lang.FR);
            else
                LocalizationUtil.instance.SetLanguage(Lang.EN);

            // The button label is refreshed after SetLanguage and before the static ToggleLanguage
            // call.
            UpdateLanguageButton();
            LocalizationUtil.ToggleLanguage();
        }
    }

    public void UpdateLanguageButton()
    {
        if(_languageButtonText != null)
        {
            // Always shows the "ENGLISH" key, so the text depends only on the string table of the
            // current language.
            _languageButtonText.text = LocalizationUtil.GetString("ENGLISH");
        }
    }


    public void DidTapTeamNameButton()
    {
        if (Game.mainScreen.inputEvents != null)
        {
            Game.mainScreen.inputEvents.HandleTeamEdit();
        }
        else
        {
            Debug.LogWarning("WARNING: UITeamEdit not found!");
        }
    }

    public void DidTapCreditsButton()
    {
        Game.Tutorial.tutController.StartStory(Game.mainScreen._tutManager.stories.GAME_CREDITS, "GAME_CREDITS");
    }

	public void DidTapOnDebugButton()
	{
		if(debugMenu!=null) {
			debugMenu.Show();
		}
	}
    

    /// <summary>
    /// The panel is hidden with SetActive rather than Hide, so swiping stays disabled while the
    /// dialog is up. Confirming restarts the game, and the other callback reopens the menu with
    /// Show.
    /// </summary>
    public void DidTapResetButton()
    {
        // launch confirmation dialog
        Game.mainScreen.PopupWindow.Show(LocalizationUtil.GetString("RESET_GAME_TITLE"), LocalizationUtil.GetString("RESET_GAME_MSG"),
            true, true, false,
            () => {
                Game.instance.RestartGame();
            },
            ()=>{
                Show();
            });

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Carries which setting changed. Only Music is raised from this class.
    /// </summary>
    public class SettingsChangeEvent
    {
        public SettingsChange SettingsChangeType;

        public enum SettingsChange
        {
            Music,
            Sounds
        }
    }
}
