/*
 * Shows the player's name, tag, record, XP and playoff trophy count on a panel. While the panel is
 * enabled, it polls every ten seconds and, on each poll, either prompts for an app upgrade,
 * prompts to reload for new assets, or refreshes the stats. OnEnable fills the user fields and
 * starts the MonitorEvents loop, which calls updateTitleField on each pass. OnDisable clears the
 * _monitoring flag so the loop exits after its current wait. The upgrade prompt is throttled by a
 * Unix-seconds reminder time, cached in a field and persisted in PlayerPrefs through
 * nextReminderForAppUpgrade.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameSparks;
using GameSparks.Api.Messages;
using GameSparks.Core;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UINewsViewer : MonoBehaviour {

    private const string _storeURL = "https://play.google.com/store/apps/details?id=co.allevan.puzzlehockey";
	public Text TitleText;
	public TextMeshProUGUI User;
	public Text Number;
	public TextMeshProUGUI Other;
	public TextMeshProUGUI XP;
	public TextMeshProUGUI Wins;
    private const int IntervalBetweenAppUpgradeReminder = 1800; // seconds = 30 minutes
    
    private const string NextReminderForAppUpgradeKey = "NEXT_REMINDER_FOR_APP_UPGARDE_KEY";
    /// <summary>
    /// Unix-seconds time after which the next upgrade prompt may appear; 0 means it has not yet
    /// been read, so the property loads it lazily on first access.
    /// </summary>
    private int _nextReminderForAppUpgrade = 0;

	/// <summary>
	/// Each target widget is optional and skipped when unassigned, so layouts that omit some fields
	/// still work.
	/// </summary>
	public void UpdateUserInfo()
	{
        if (User != null) {            
            User.text = Game.userInfo.userName;
        }
        if (Number != null)
		{
			Number.text = AuthService.TagId;
		}

		if(Other != null)
		{
			var wins = Game.userInfo.lifetimeWins;
			var losses = Game.userInfo.lifetimeLoses;
			// For example, 12 wins and 5 losses give "W 12   L 5".
			Other.text = "W " + wins + "   L " + losses;
		}
	}

	void OnEnable () {

        Debug.Log("UINewsViewer - OnEnable - Start Monitor Events");

		UpdateUserInfo();
        // The flag must be set before the coroutine starts, because a previous OnDisable leaves it
        // false and the loop would exit on its first check.
        _monitoring = true;
        StartCoroutine(MonitorEvents()); // Start the monitoring loop
	}

    void OnDisable()
    {
        Debug.Log("UINewsViewer - OnDisable - Stop Monitor Events");
        _monitoring = false;
    }

    void OnDestroy() 
    {
        Debug.Log("UINewsViewer - OnDestroy - No Action");
    }

    bool _monitoring = true;

    protected IEnumerator MonitorEvents()
    {
        Debug.Log ("UINewsViewer - MonitorEvents - Start");
        // One WaitForSeconds instance is reused, and the first poll happens ten seconds after
        // enabling, not immediately.
        var timer = new WaitForSeconds(10);
        while (_monitoring) 
        {
            yield return timer;
            updateTitleField();
        }
    }

    /// <summary>
    /// Only one branch runs per poll, in priority order: an expired app outranks new assets, and XP
    /// and trophies are refreshed only when neither prompt condition holds.
    /// </summary>
    private void updateTitleField()
    {
        if (Game.configController.CurAppHasExpired ()) {
            bool isTime2remind = IsItTimeToRemindAppUpgrade();
            if (isTime2remind) {
                string strTitle = LocalizationUtil.GetString("APP_EXPIRED_TITLE");
                string strMsg = LocalizationUtil.GetString("APP_EXPIRED_MSG");       
                // Once the tutorial has ended the reminder is rescheduled before the map index is
                // checked, so with hiUnlockedMapIdx 0 the reminder moves 30 minutes ahead without
                // the popup being shown.
                if (Game.mainScreen._tutManager.isEndOfTutorial ()) {
                    SetNextReminderOfAppUpgrade();
                    if (Game.userInfo.hiUnlockedMapIdx != 0)
                    Game.mainScreen.PopupWindow.Show(strTitle, strMsg,
                        true, false, true, () => {
                            // Confirming opens the app's store page; no action is passed for the
                            // second button.
                            Application.OpenURL(_storeURL);
                        },
                        null, null,
                        LocalizationUtil.GetString("LOAD_CONFIG_BUTTON"),
                        "Cancel",
                        "#92FF33FF", "#FF0000FF",
                        "#FFFFFFFF", "#FFFFFFFF");
                }
            }
        } else if (Game.configController.AnyNewAssetsUpdate ()) {
            string strTitle = LocalizationUtil.GetString("NEW_CONFIG_TITLE");
            string strMsg = LocalizationUtil.GetString("NEW_CONFIG_MSG");        
            // This prompt has no reminder throttle, so it is requested on every ten-second poll
            // while new assets are reported and both conditions hold.
            if (Game.mainScreen._tutManager.isEndOfTutorial () && Game.userInfo.hiUnlockedMapIdx != 0) 
                Game.mainScreen.PopupWindow.Show(strTitle, strMsg,
                    true, false, false, () => {
                        // Confirming calls ReloadGame.
                        Game.instance.ReloadGame ();
                    },
                    null, null,
                    LocalizationUtil.GetString("LOAD_CONFIG_BUTTON"),
                    "Cancel",
                    "#92FF33FF", "#FF0000FF",
                    "#FFFFFFFF", "#FFFFFFFF");
        } else {
            var xp = Game.userInfo.xp;
            XP.text = xp.ToString();
            var wins = GetNumOfPlayOffTrophyWon ();
            // A null count leaves the previous trophy text in place.
            if (wins != null) {
                Wins.text = wins.ToString();
            }
        }   
    }

    /// <summary>
    /// Counts maps with a non-zero id where the player's playoff wins reach that map's number of
    /// playoff games; for example, a map with 3 playoff game infos and 3 recorded wins adds one.
    /// Returns null when the schedule list is missing or any entry in it is null, discarding any
    /// partial count.
    /// </summary>
    private int? GetNumOfPlayOffTrophyWon() {        
        var mapSchedules = Game.mapScheduleManager.mapSchedules;
        int numOfTrophyWon = 0;
        if (mapSchedules != null) {
            foreach (var mapSchedule in mapSchedules) {
                if (mapSchedule != null) {
                    var numOfPlayOffWinsForMap =  Game.userInfo.GetTotalPlayoffWinsForMap(mapSchedule._id);
                    if (mapSchedule._id != 0 && numOfPlayOffWinsForMap >= mapSchedule._playoffGameInfos.Count) {
                        numOfTrophyWon++;
                    }
                } else {
                    return null;
                }
            }
        } else {
            return null;
        }
        return numOfTrophyWon;
    }

    public void DidTapOnFrame()
	{
	}

    /// <summary>
    /// Accept calls AcceptTos; the second button opens the terms page without accepting.
    /// </summary>
    private void NotifyNewTos ()
    {
        Game.mainScreen.PopupWindow.Show(
            LocalizationUtil.GetString("ACCEPT_TOS_TITLE"),
            LocalizationUtil.GetString("ACCPET_TOS_MSG"),
            true, true, true,
            () => {
                Game.configController.AcceptTos();
            },
            () => { Application.OpenURL("https://link.game.example/tos/"); },
            null,
            LocalizationUtil.GetString("TOS_ACCEPT_BUTTON"),
            LocalizationUtil.GetString("TOS_VIEW_BUTTON"),
            "#92FF33FF", "#3b5998FF",
            "#FFFFFFFF", "#FFFFFFFF",
            true, false);     
    }

    /// <summary>
    /// Reading caches the stored value, defaulting to the current time when none is saved; that
    /// default is not written back. Setting updates the field and saves it to PlayerPrefs at once.
    /// </summary>
    public int nextReminderForAppUpgrade
    {
        get
        {
            if (_nextReminderForAppUpgrade == 0) {
                // Whole seconds since the Unix epoch, truncated to int.
                int now = (int)(System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1)).TotalSeconds);
                _nextReminderForAppUpgrade = PlayerPrefs.GetInt (NextReminderForAppUpgradeKey, now);
            }
            return _nextReminderForAppUpgrade;
        }

        set
        {
            _nextReminderForAppUpgrade = value;
            PlayerPrefs.SetInt(NextReminderForAppUpgradeKey, _nextReminderForAppUpgrade);
            PlayerPrefs.Save();
        }
    }

    private void SetNextReminderOfAppUpgrade()
    {
        int now = (int)(System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1)).TotalSeconds);
        nextReminderForAppUpgrade = now + IntervalBetweenAppUpgradeReminder;
        Debug.Log ("UINewsViewer - SetNextReminderOfAppUpgrade: " + nextReminderForAppUpgrade);
    }

    /// <summary>
    /// The comparison is strictly greater. With nothing saved, the getter caches the current time
    /// t, so the first check gives t &gt; t, which is false. The poll at t+10 returns true.
    /// </summary>
    private bool IsItTimeToRemindAppUpgrade()
    {
        int now = (int)(System.DateTime.UtcNow.Subtract (new System.DateTime (1970, 1, 1)).TotalSeconds);
        return now > nextReminderForAppUpgrade;
    }
}
