/*
 * Lists challenges fetched from the server. Init stores the delegate and network manager, then
 * fetches at once or after a delay. A fetch empties the list and table, queries challenges with a
 * positive start date, and converts each returned record into a Challenge. It then builds one cell
 * per challenge and runs the optional completion callback. Cell and create clicks are forwarded to
 * the delegate when one is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Challenges.Query;
using MiniJSON;
using UnityEngine;

public class ChallengesList : MonoBehaviour
{
    public GameObject ChallengeCell;
    
    public GameObject ScrollView;

    public interface IChallengesListDelegate
    {
        void DidClickCreateChallange();
        void DidClickChallengeCell(Challenge challenge);
    }
    
    private IChallengesListDelegate _delegate;
    
    private ChallengeNetworkManager _challengeNetworkManager = null;

    private readonly List<Challenge> _challenges = new List<Challenge>();
    
    private Action _fetchCompleted;
    
    public void Init(IChallengesListDelegate @delegate, ChallengeNetworkManager challengeNetworkManager, int fetchDelay = 0, Action fetchCompleted = null)
    {
        _delegate = @delegate;
        _challengeNetworkManager = challengeNetworkManager;
        _fetchCompleted = fetchCompleted;

        gameObject.SetActive(true);
        ScrollView.SetActive(true);
        
        FetchChallenges(fetchDelay);
    }

    /// <summary>
    /// The real-time wait ignores Time.timeScale; the delayed call uses the default delay of 0, so
    /// it fetches instead of scheduling again.
    /// </summary>
    IEnumerator DelayFetch(int delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        FetchChallenges();
    }
    
    private void ClearTable()
    {
        _challenges.Clear();
        
        foreach (var cell in ScrollView.GetComponentsInChildren<ChallengeCell>())
        {
            Destroy(cell.gameObject);
        }
    }
    
    private void FetchChallenges(int fetchDelay = 0)
    {
        if (fetchDelay > 0)
        {
            IEnumerator coroutine = DelayFetch(fetchDelay);
            StartCoroutine(coroutine);
            return;
        }
        
        // The table is cleared before the request is sent, so the list is empty while waiting and
        // stays empty if the query fails.
        ClearTable();
        IQueryConditionBuilder queryBuilder = Where("STARTDATE").GreaterThan(0).SortOn("STARTDATE", /*asc=*/ false);
        _challengeNetworkManager.QueryData("CHALLENGES_Query", queryBuilder, new ChallengeNetworkManager.QueryDataResponseCallback<IDictionary<string, object>>((success, message, data, errorDictionary) =>
        {
            // On failure only the message is logged; the completion callback is not run.
            if (!success)
            {
                Debug.LogError(message);
                return;
            }
            
            foreach (var key in data.Keys)
            {
                // Each value is expected to be a dictionary holding the record under CHALLENGE;
                // entries that are not are skipped without logging.
                var challengeDataWrapper = data[key] as IDictionary<string, object>;

                if (challengeDataWrapper == null)
                {
                    continue;
                }

                var challengeData = challengeDataWrapper["CHALLENGE"] as IDictionary<string, object>;

                if (challengeData == null)
                {
                    continue;
                }
                                
                // Convert to Challenge (for some reason challengeData is LinkedList<string, *>)
                // Can't just do challengeData as Challenge, throws InvalidCastException
                string serializedChallengeData = Json.Serialize(challengeData);
                // JsonUtility maps JSON keys onto Challenge fields by name, so keys without a
                // matching field are dropped.
                Challenge challenge = JsonUtility.FromJson<Challenge>(serializedChallengeData);
                if (challenge != null)
                {
                    _challenges.Add(challenge);
                }
            }
            
            GenerateChallengeListUi();
            
            if (_fetchCompleted != null)
            {
                _fetchCompleted.Invoke();
            }
        }));
    }

    /// <summary>
    /// Returns the internal list itself, so callers see it emptied and refilled on the next fetch.
    /// </summary>
    public IEnumerable<Challenge> GetChallenges()
    {
        return _challenges;
    }
    
    private void GenerateChallengeListUi()
    {
        foreach (var challenge in _challenges)
        {
            ChallengeCell cell;
            GameObject createPrefab = Instantiate(ChallengeCell, ScrollView.transform, false);
            cell = createPrefab.GetComponent<ChallengeCell>();
            cell.Init(challenge, DidClickChallengeCellDelegate);
        }
    }

    private void DidClickChallengeCellDelegate(Challenge challenge)
    {
        if (_delegate != null)
        {
            _delegate.DidClickChallengeCell(challenge);
        }
    }
    
    public void DidClickCreateChallenge()
    {
        if (_delegate != null)
        {
            _delegate.DidClickCreateChallange();
        }
    }
}
