/*
 * A list cell that shows a challenge's name, region, start and end dates and live flag, and passes
 * that challenge to its subscribed handlers when tapped.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ChallengeCell : MonoBehaviour
{
    public Text ChallengeTitle;
    public Text ChallengeRegion;
    public Text ChallengeDate;
    public Text ChallengeIsLive;

    Challenge _challenge;

    public delegate void DidTapChallengeCellDelegate(Challenge challenge);
    event DidTapChallengeCellDelegate Delegate;

    public void Init(Challenge challenge, DidTapChallengeCellDelegate cellDelegate)
    {
        _challenge = challenge;
        // Subscribing with += means each Init call adds a handler, so a reused cell calls every
        // handler it was given.
        Delegate += cellDelegate;
        InitChallenge();
    }

    void InitChallenge()
    {
        ChallengeTitle.text = _challenge.DisplayName;
        ChallengeRegion.text = _challenge.Region;
        ChallengeDate.text = String.Format("{0} - {1}", MathUtil.UnixTimestampToDateTime(_challenge.StartDate).DateTime,
            MathUtil.UnixTimestampToDateTime(_challenge.EndDate).DateTime);
        ChallengeIsLive.text = String.Format("Is Live: {0}", _challenge.IsLive());
    }

    public void DidTapCell()
    {
        // Tapping before any Init call does nothing.
        if (Delegate != null)
        {
            Delegate(_challenge);
        }
    }
}
