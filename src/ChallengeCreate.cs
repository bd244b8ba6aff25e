/*
 * Drives a multi-step form for creating or editing a Challenge. The main panel holds the
 * challenge's own fields, and its submit button chains three sub-panels in turn: difficulty, then
 * reward, then entrance. Each sub-panel parses its inputs and passes a shared callback forward.
 * That callback, defined in DidClickSubmit, closes all three sub-panels, reads the main form,
 * builds a fresh GameMode and hands the challenge to the delegate. Init must run before Update or
 * submit, since it sets the challenge, the event system and the delegate; Deinit clears them and
 * hides the panel.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChallengeCreate : MonoBehaviour
{
    // Anywhere
    public Button ExitButton;
    public Text IdText;

    // Difficulty
    public ChallengeCreateDifficulty ChallengeCreateDifficulty;
    
    // Reward Parameters
    public ChallengeCreateReward ChallengeCreateReward;

    // Entrance Criteria
    public ChallengeCreateEntrance ChallengeCreateEntrance;

    // Challenge
    [Header("Region")]
    public InputField RegionInputField;
    
    // Challenge
    [Header("Display Name")]
    public InputField DisplayNameInputField;

    [Header("Description LOC")] 
    public InputField DescriptionLocInputField;
    
    // Challenge
    [Header("Start Date")]
    public InputField StartYearInputField;
    public InputField StartMonthInputField;
    public InputField StartDayInputField;
    public InputField StartHourInputField;
    public InputField StartMinInputField;

    // Challenge
    [Header("End Date")]
    public InputField EndYearInputField;
    public InputField EndMonthInputField;
    public InputField EndDayInputField;
    public InputField EndHourInputField;
    public InputField EndMinInputField;

    // GameMode
    [Header("Game Type")]
    public InputField GameTypeInputField;

    [Header("Number of Games")]
    public InputField NumberOfGamesInputField;

    [Header("Max Losses")]
    public InputField MaxLossInputField;

    [Header("Number of Rounds")]
    public InputField NumberOfRoundsInputField;

    [Header("Round Time Limit")]
    public InputField RoundTimeLimitInputField;
    
    [Header("Minimum Participants")]
    public InputField MinimumParticipantsInputField;

    public Text SaveButtonText;
    
    /// <summary>
    /// The challenge being edited, set by Init; the submit callback writes into this object, so a
    /// challenge passed to Init is itself modified.
    /// </summary>
    private Challenge _challenge;
    /// <summary>
    /// Captured in Init and dereferenced by Update without a null check; Deinit nulls it only while
    /// also deactivating the object, which stops Update from being called.
    /// </summary>
    private EventSystem system;

    public interface IChallengeCreateDelegate
    {
        void SubmitChallenge(Challenge challenge);
    }

    private IChallengeCreateDelegate _delegate;

    /// <summary>
    /// A null challenge starts a new one whose Id is a fresh GUID string; UpdateUi then copies the
    /// challenge into the fields before the panel is shown.
    /// </summary>
    public void Init(IChallengeCreateDelegate @delegate, Challenge challenge = null)
    {
        this._delegate = @delegate;
        if (challenge != null)
        {
            _challenge = challenge;
        }
        else
        {
            _challenge = new Challenge();
            Guid guid = Guid.NewGuid();
            _challenge.Id = guid.ToString();
        }
        // The button reads NEXT because submitting opens the difficulty step rather than handing
        // the challenge straight to the delegate.
        SaveButtonText.text = "NEXT";

        system = EventSystem.current;
        
        UpdateUi();
        
        gameObject.SetActive(true);
    }

    public void Deinit()
    {
        _challenge = null;
        system = null;
        _delegate = null;
        
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Moves keyboard focus along the Selectable navigation links: Tab follows
    /// FindSelectableOnDown, and Shift+Tab follows FindSelectableOnUp.
    /// </summary>
    public void Update()
    {
        // Tab functionality :(
        if (Input.GetKeyDown(KeyCode.Tab) &&
            system.currentSelectedGameObject != null &&
            system.currentSelectedGameObject.GetComponent<Selectable>() != null)
        {
            var next = (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) ? system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp() : system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();
            if (next != null)
            {
                var inputField = next.GetComponent<InputField>();
                if (inputField != null)
                {
                    inputField.OnPointerClick(new PointerEventData(system)); //if it's an input field, also set the text caret
                }
                system.SetSelectedGameObject(next.gameObject);
            }
            else
            {
                // With no neighbour in that direction, focus wraps to the first entry of
                // Selectable.allSelectables, which can be any active selectable in the scene, not
                // necessarily a field of this form.
                next = Selectable.allSelectables[0];
                system.SetSelectedGameObject(next.gameObject);
            }
        }
    }


    public void DidClickExit()
    {
        Deinit();
    }

    /// <summary>
    /// The callback given here is carried through the reward and entrance steps; it runs when the
    /// last step submits or when any step exits.
    /// </summary>
    public void DidClickSubmit()
    {
        this.ChallengeCreateDifficulty.Init((ChallengeDifficulty difficulty, RewardParameters rewardParameters, EntranceCriteria entranceCriteria) =>
        {
            // All three sub-panels are closed first, so every exit or early return below leaves
            // only this main form open.
            ChallengeCreateDifficulty.Deinit();
            ChallengeCreateReward.Deinit();
            ChallengeCreateEntrance.Deinit();
            
            // Exiting the difficulty step passes three nulls and exiting the reward step passes a
            // null reward, so these checks turn an exit into an abort with a log line. A null
            // entranceCriteria, from exiting the entrance step, passes through and is stored as
            // is.
            if (difficulty == null)
            {
                Debug.LogError("Difficulty is null");
                return;
            }
            if (rewardParameters == null)
            {
                Debug.LogError("Reward Parameter is null");
                return;
            }
            
            // The Gregorian calendar plus a zero offset means the typed fields are taken as UTC:
            // hour 23 and minute 5 give 23:05 UTC, with seconds and milliseconds fixed at 0.
            GregorianCalendar calendar = new GregorianCalendar();

            _challenge.DisplayName = DisplayNameInputField.text;
            _challenge.Description = DescriptionLocInputField.text;

            string region = RegionInputField.text;
            if (string.IsNullOrEmpty(region))
            {
                Debug.LogError("Pls specify region with one of the followings value: Debug, iOS, Android, Global");
                return;
            }

            // Matching is case-insensitive, but the lowercased value is what gets stored, so
            // typing iOS saves ios.
            region = region.ToLower();
            switch (region)
            {
                case "debug":
                case "ios":
                case "android":
                case "global":
                    break;
                default:
                    Debug.LogError("Pls specify region with one of the followings value: Debug, iOS, Android, Global");
                    return;
            }
            
            _challenge.Region = region;
            
            // int.Parse throws on empty or non-numeric text, and DateTimeOffset throws on
            // out-of-range parts such as month 13. Either exception ends the callback after the
            // sub-panels are closed and before the delegate is told, leaving the challenge partly
            // updated.
            DateTimeOffset startDate = new DateTimeOffset
            (
                int.Parse(this.StartYearInputField.text),
                int.Parse(this.StartMonthInputField.text),
                int.Parse(this.StartDayInputField.text),
                int.Parse(this.StartHourInputField.text),
                int.Parse(this.StartMinInputField.text),
                0,
                0,
                calendar,
                new TimeSpan(0, 0, 0, 0, 0)
            );
            _challenge.StartDate = MathUtil.DateTimeToUnixTimestamp(startDate);
            Debug.LogError(_challenge.StartDate);
            DateTimeOffset endDate = new DateTimeOffset
            (
                int.Parse(this.EndYearInputField.text),
                int.Parse(this.EndMonthInputField.text),
                int.Parse(this.EndDayInputField.text),
                int.Parse(this.EndHourInputField.text),
                int.Parse(this.EndMinInputField.text),
                0,
                0,
                calendar,
                new TimeSpan(0, 0, 0, 0, 0)
            );
            _challenge.EndDate = MathUtil.DateTimeToUnixTimestamp(endDate);

            _challenge.EntranceCriteria = entranceCriteria;

            // A new GameMode replaces the old one on every submit; MaxGoldReward is set to a
            // constant here rather than read from the form.
            GameMode gameMode = new GameMode
            {
                Type = GameMode.GetGameType(this.GameTypeInputField.text),
                NumberOfGames = int.Parse(this.NumberOfGamesInputField.text),
                MaxLossesPermitted = int.Parse(this.MaxLossInputField.text),
                NumberOfRounds = int.Parse(this.NumberOfRoundsInputField.text),
                RoundTimeLimit = int.Parse(this.RoundTimeLimitInputField.text),
                MinParticipantRequired = int.Parse(this.MinimumParticipantsInputField.text),
                MaxGoldReward = 20000,
                ChallengeDifficulty = difficulty,
                RewardParameters = rewardParameters,
            };
            // The bonus rewards are kept: they are edited from the detail, not in this form.
            if (_challenge.GameMode != null)
            {
                gameMode.Rewards = _challenge.GameMode.Rewards;
            }
            _challenge.GameMode = gameMode;
            
            // The challenge is passed on, but this panel is not closed here.
            if (_delegate != null)
            {
                _delegate.SubmitChallenge(_challenge);
            }
        });
    }

    /// <summary>
    /// Copies the challenge into the form. A StartDate or EndDate of 0 or less, or a null GameMode,
    /// leaves those fields untouched, so they keep whatever text they held from earlier use.
    /// </summary>
    private void UpdateUi()
    {
        IdText.text = _challenge.Id;
        RegionInputField.text = _challenge.Region;
        DisplayNameInputField.text = _challenge.DisplayName;
        DescriptionLocInputField.text = _challenge.Description;
        
        if (_challenge.StartDate > 0)
        {
            DateTimeOffset startDate = MathUtil.UnixTimestampToDateTime(_challenge.StartDate);
            StartYearInputField.text = startDate.Year.ToString();
            StartMonthInputField.text = startDate.Month.ToString();
            StartDayInputField.text = startDate.Day.ToString();
            StartHourInputField.text = startDate.Hour.ToString();
            StartMinInputField.text = startDate.Minute.ToString();
        }

        if (_challenge.EndDate > 0)
        {
            DateTimeOffset endDate = MathUtil.UnixTimestampToDateTime(_challenge.EndDate);
            EndYearInputField.text = endDate.Year.ToString();
            EndMonthInputField.text = endDate.Month.ToString();
            EndDayInputField.text = endDate.Day.ToString();
            EndHourInputField.text = endDate.Hour.ToString();
            EndMinInputField.text = endDate.Minute.ToString();
        }
        
        if (_challenge.GameMode == null)
        {
            return;
        }
        
        GameTypeInputField.text = _challenge.GameMode.Type.ToString();
        NumberOfGamesInputField.text = _challenge.GameMode.NumberOfGames.ToString();
        MaxLossInputField.text = _challenge.GameMode.MaxLossesPermitted.ToString();
        NumberOfRoundsInputField.text = _challenge.GameMode.NumberOfRounds.ToString();
        RoundTimeLimitInputField.text = _challenge.GameMode.RoundTimeLimit.ToString();
        MinimumParticipantsInputField.text = _challenge.GameMode.MinParticipantRequired.ToString();
    }
}
