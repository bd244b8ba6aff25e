/*
 * Plain data containers that Unity's serializer can fill through their public fields. Stories
 * holds one list of Story frames per named sequence, and Alerts holds a package version plus four
 * Alert entries, each wrapping its own Story frames with a display window and a show flag. A Story
 * is one frame: text, a button label, a tag to highlight, pointer placement, display flags and an
 * event name. Callers reach a sequence through its field; TutEvents passes FTCS_2 together with
 * the matching string "FTCS_2".
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Stories
{
    /// <summary>
    /// Every sequence list starts empty, so a newly constructed Stories has no null lists and a
    /// sequence without frames is simply an empty list.
    /// </summary>
    public List<Story> FTUE = new List<Story>();
    public List<Story> FTCS = new List<Story>();
    public List<Story> FTCS_2 = new List<Story>();
    public List<Story> FTSS = new List<Story>();
    public List<Story> FTLS = new List<Story>();
    public List<Story> FTES = new List<Story>();
    public List<Story> FTMS = new List<Story>();
    public List<Story> FTMS_2 = new List<Story>();
    public List<Story> PO_MISS_REPEAT = new List<Story>();
    public List<Story> PO_END_WIN = new List<Story>();
    public List<Story> PO_END_ADVANCE = new List<Story>();
    public List<Story> PO_END_REPEAT = new List<Story>();
    public List<Story> PO_REWARD_WIN = new List<Story>();
    public List<Story> PO_REWARD_LOSS = new List<Story>();
    public List<Story> GAME_HELP = new List<Story>();
    public List<Story> FIRST_TIME_LOCKER_0 = new List<Story>();
    public List<Story> FIRST_TIME_LOCKER_1 = new List<Story>();
    public List<Story> FIRST_TIME_LOCKER_2 = new List<Story>();
    public List<Story> FIRST_TIME_LOCKER_3 = new List<Story>();
    public List<Story> FIRST_TIME_BACK_CARD = new List<Story>();
    public List<Story> GAME_CREDITS = new List<Story>();
    public List<Story> FINAL_LEAGUE_FINISH = new List<Story>();
    public List<Story> FIRST_TIME_CARD_SWAP = new List<Story>();
    public List<Story> FIRST_TIME_CARD_UPGRADE = new List<Story>();
    public List<Story> FIRST_TIME_CARD_BACK = new List<Story>();
    public List<Story> FIRST_TIME_MATCH_THREE_HINT = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_SHOT_INTRO = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_SHOT = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_SHOT_OUTRO = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_GOALIE_INTRO = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_GOALIE = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_GOALIE_OUTRO = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_PASSING_INTRO = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_PASSING = new List<Story>();
    public List<Story> FIRST_TIME_REPEAT_PASSING_OUTRO = new List<Story>();
    public List<Story> FIRST_TIME_GAMEPLAY = new List<Story>();
    public List<Story> LEAGUE_1_FLAVOUR = new List<Story>();
    public List<Story> LEAGUE_2_WELCOME = new List<Story>();
    public List<Story> LEAGUE_2_FLAVOUR = new List<Story>();
    public List<Story> LEAGUE_3_WELCOME = new List<Story>();

}

[Serializable]
public class Alerts
{
    /// <summary>
    /// Defaults to 0 until set.
    /// </summary>
    public int PACKAGE_VERSION;
    /// <summary>
    /// Alert fields have no initializer, so any alert that is not assigned stays null.
    /// </summary>
    public Alert ALERT_REWARD;
    public Alert ALERT_MESSAGE;
    public Alert ALERT_ACTION;
    public Alert ALERT_TIME;
}

[Serializable]
public class Alert
{
    public int version;
    /// <summary>
    /// The window bounds are kept as strings, not DateTime, so they must be parsed before any time
    /// comparison.
    /// </summary>
    public string startDateTime;
    public string endDateTime;
    /// <summary>
    /// Defaults to true, so a new Alert is shown unless this is set to false.
    /// </summary>
    public bool showAlert = true;
    /// <summary>
    /// Unlike the Stories lists, frames has no initializer and is null until assigned.
    /// </summary>
    public List<Story> frames;
}

[Serializable]
public class Story
{
    public string title;
    public string body;
    public string buttonLabel;
    public string highlightByTag;
    public bool resetOriginal;
    public string pointerDir;
    public string pointerPos;
    public bool fadeBackground;
    public bool isParent;
    public bool isChild;
    public string eventName;
    public string paramCollector; // used to store parameters for an event
    public bool cancelButton;
    /// <summary>
    /// An array that stays null when nothing assigns it.
    /// </summary>
    public string[] image;
}
