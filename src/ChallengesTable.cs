/*
 * Shows the currently running challenges as cards and reports fetch results and card clicks to a
 * delegate. Init stores the delegate, the reward calculator and a starting list, then starts a
 * network query and builds cards from that starting list at once. When the query succeeds, the
 * filtered result replaces _challenges and the cards are rebuilt. An entry is kept only if it is
 * not deleted and its region is "global" or matches the running platform. Each card gets this
 * object as its click handler, and DidClickCard passes the click on to the delegate.
 */
using MiniJSON;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using static Challenges.Query;

public class ChallengesTable : MonoBehaviour, ChallengeCard.IChallengeCard
{
    public GameObject ChallengeCard;
    public GameObject ChallengeCardMini;
    public Transform ChallengeCardsParent;
        
    [SerializeField] private ChallengeNetworkManager _challengeNetworkManager;

    private IChallengesTable _delegate;
    private IEnumerable<Challenge> _challenges;

    /// <summary>
    /// Passed as the last argument to QueryData on every fetch; how it is used is up to
    /// ChallengeNetworkManager.
    /// </summary>
    private const int CoolDownTime = 30;
    private Challenges.Helpers.ChallengeRewardCalculator _challengeRewardCalculator; 

    /// <summary>
    /// Delegate for ChallengesTable Events 
    /// </summary>
    public interface IChallengesTable
    {
        /// <summary>
        /// Notify challenges fetch complete
        /// </summary>
        void DidFetchChallenges(IEnumerable<Challenge> challenges, string errorMessage);
        
        /// <summary>
        /// Notify challenge card clicked
        /// </summary>
        void DidClickChallengeCard(Challenge challenge);
    }

    /// <summary>
    /// The fields must be set before FetchChallenges, because its callback uses _delegate.
    /// challenges must not be null, since GenerateChallengeListUi calls ToArray on it.
    /// </summary>
    public void Init(IChallengesTable @delegate, Challenges.Helpers.ChallengeRewardCalculator challengeRewardCalculator, IEnumerable<Challenge> challenges)
    {
        _delegate = @delegate;
        _challenges = challenges;
        _challengeRewardCalculator = challengeRewardCalculator;
        // Both objects are made active again by GenerateChallengeListUi at the end of Init, so the
        // table ends up visible.
        ChallengeCardsParent.gameObject.SetActive(false);
        gameObject.SetActive(false);
        FetchChallenges();
        // Shows the passed-in list straight away; a successful fetch later clears these cards and
        // builds new ones.
        GenerateChallengeListUi(_challenges);
    }
    public void Deinit()
    {
        gameObject.SetActive(false); 
    }

    /// <summary>
    /// Destroy only takes effect at the end of the frame, so old cards still exist as children
    /// while GenerateChallengeListUi adds new ones in the same call.
    /// </summary>
    private void ClearTable()
    {
        foreach (ChallengeCard cardGo in ChallengeCardsParent.GetComponentsInChildren<ChallengeCard>())
        {
            Destroy(cardGo.gameObject);
        } 
    }

    /// <summary>
    /// fetchComplete is optional and gets the same list as the delegate: an empty list on failure,
    /// otherwise the filtered challenges.
    /// </summary>
    private void FetchChallenges(int fetchDelay = 0 , Action<IEnumerable<Challenge>> fetchComplete = null)
    {
        // With debugMode false, "debug" challenges are never added, and "ios" or "android" ones
        // are added only on the matching runtime platform.
        var debugMode = false;

        var nowTimeStamp = MathUtil.DateTimeToUnixTimestamp(DateTimeOffset.Now);

        Debug.Log(String.Format("Now Time stamp: {0}", nowTimeStamp));

        var endDateOffset = Where("ENDDATE").GreaterThan(nowTimeStamp);
        // Both bounds are strict: with now = 1000, a challenge with STARTDATE 900 and ENDDATE 1100
        // matches, while one starting at 1000 or ending at 1000 does not.
        var startDateOffset = Where("STARTDATE").LessThan(nowTimeStamp).And(endDateOffset).SortOn("STARTDATE", false);

        _challengeNetworkManager.QueryData("CHALLENGES_Query", startDateOffset, (success, message, data, errorDictionary) =>
        {
            // On failure, _challenges and the cards already shown stay as they are; only the
            // callbacks hear about it, through an empty list and the message.
            if (!success)
            {
                Debug.LogWarning(message);
                if (fetchComplete != null)
                {
                    fetchComplete(new List<Challenge>());
                }
                
                _delegate.DidFetchChallenges(new List<Challenge>(), message);
            }
            else
            {
                Debug.Log(String.Format("CHALLENGE ID: {0}", data.Keys.FirstOrDefault()));

                var challenges = new List<Challenge>();

                foreach (string key in data.Keys)
                {
                    // Each value must be a dictionary that holds a "CHALLENGE" dictionary; values
                    // of other types are skipped without notice.
                    if (data[key] is IDictionary<string, object> challengesDictionary)
                    {
                        if (challengesDictionary["CHALLENGE"] is IDictionary<string, object> challengeDictionary)
                        {
                            // The cast needs IsDeleted to be present and boolean; deleted
                            // challenges are dropped.
                            if ((bool) challengeDictionary["IsDeleted"])
                            {
                                continue;
                            }

                            // Serializes the dictionary back to JSON so that JsonUtility can map
                            // it onto the Challenge fields.
                            var json = Json.Serialize(challengeDictionary);
                            var challenge = JsonUtility.FromJson<Challenge>(json);
                            if (challenge != null && !String.IsNullOrEmpty(challenge.Region))
                            {
                                var addChallenge = false;
                                // Lower-casing means "iOS" and "IOS" both match "ios"; any region
                                // not listed in the switch leaves addChallenge false.
                                var region = challenge.Region.ToLower();
                                Debug.LogWarning("Check Challenge for region: " + region);
                                switch (region)
                                {
                                    case "debug":
                                        if (debugMode)
                                            addChallenge = debugMode;

                                        break;
                                    case "ios":
                                    {
                                        if (debugMode || Application.platform == RuntimePlatform.IPhonePlayer)
                                        {
                                            addChallenge = true;
                                        }

                                        break;
                                    }
                                    case "android":
                                    {
                                        if (debugMode || Application.platform == RuntimePlatform.Android)
                                        {
                                            addChallenge = true;
                                        }

                                        break;
                                    }
                                    case "global":
                                        addChallenge = true;
                                        break;
                                }

                                if (addChallenge)
                                {
                                    Debug.LogWarning("Added Challenge for region: " + challenge.Region);
                                    challenges.Add(challenge);
                                }
                            }

                            
                        }
                    }
                }

                // Order: the optional callback, then the delegate, then the stored list and the
                // rebuilt cards.
                if (fetchComplete != null)
                {
                    fetchComplete(challenges);
                }
                _delegate.DidFetchChallenges(challenges, null);
                _challenges = challenges;
                GenerateChallengeListUi(challenges);
            }
        }, CoolDownTime);
    }
    
    private void GenerateChallengeListUi(IEnumerable<Challenge> challenges)
    {
        ChallengeCardsParent.gameObject.SetActive(true);
        gameObject.SetActive(true);
        ClearTable();
        // Turns the sequence into an array once, so Length is available and the sequence is not
        // enumerated twice.
        var enumerable = challenges as Challenge[] ?? challenges.ToArray();
        foreach (Challenge challenge in enumerable)
        {
            // The prefab depends on the total count: with 2 challenges each gets the full
            // ChallengeCard; with 3 or more each gets ChallengeCardMini.
            GameObject card = Instantiate(enumerable.Length < 3 ? ChallengeCard : ChallengeCardMini, ChallengeCardsParent,false);

            ChallengeCard challengeCard = card.GetComponent<ChallengeCard>(); 
            // Passes this as the card's IChallengeCard handler, so clicks come back through
            // DidClickCard.
            challengeCard.Init(challenge ,_challengeRewardCalculator,this);
        }
    }

    /// <summary>
    /// Called when a challenge card has been clicked
    /// </summary>
    public void DidClickCard(Challenge challenge)
    {
        _delegate.DidClickChallengeCard(challenge);
    }
}
