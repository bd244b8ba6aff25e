using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Challenges.Helpers;

/// <summary>
/// Root controller for the challenge admin UI; it receives callbacks from the list, create and
/// detail panels and routes them to the network manager.
/// </summary>
public class Main : MonoBehaviour, ChallengesList.IChallengesListDelegate, ChallengeCreate.IChallengeCreateDelegate, ChallengeDetail.IChallengeDetailDelegate
{
    public ChallengeNetworkManager ChallengeNetworkManager;

    public ChallengesList ChallengesList;

    public ChallengeDetail ChallengeDetail;
    public ChallengeCreate ChallengeCreate;
    public LoginPanel LoginPanel;
    
    public ChallengeDialoguePrompt DialoguePrompt;
    public ChallengeAddRewardPrompt AddRewardPrompt;
    
    private void Start()
    {
        // The login panel is shown only when no session exists yet; the main list is entered from
        // its success callback, or directly when a session already exists.
        if (!GameSparks.Core.GS.Authenticated)
        {
            LoginPanel.Init(delegate(string userId) { EnterMainUi(); });
        }
        else
        {
            EnterMainUi();
        }
    }

    private void EnterMainUi()
    {
        // Panels are closed before the list loads so only the list is visible after sign-in.
        LoginPanel.Deinit();
        ChallengeDetail.Deinit();
        ChallengesList.Init(this, ChallengeNetworkManager, 0, null);
    }

    public void DidClickCreateChallange()
    {
        ChallengeCreate.Init(this, null);
    }

    public void DidClickChallengeCell(Challenge challenge)
    {
        ChallengeDetail.Init(challenge, this);
    }

    // ChallengeCreate.IChallengeCreateDelegate
    public void SubmitChallenge(Challenge challenge)
    {
        var blockValue = JsonUtility.ToJson(challenge);
        // The whole challenge is saved as one JSON block, so any edit, including adding or
        // removing a reward, resends every field.
        ChallengeNetworkManager.SaveDataBlock("CHALLENGE", "CHALLENGES_Update", blockValue, delegate(bool success, string message) {
            // On failure the create panel stays open so the staff member keeps their input.
            if (!success)
            {
                Debug.LogError(message);
                return;
            }
            
            ChallengeCreate.Deinit();

            // determine if we should set the challenge detail or not
            if (ChallengeDetail.CurrentChallengeId() == challenge.Id)
            {
                // update the challenge detail if we refresh the list with the updated challenge
                ChallengesList.Init(this, ChallengeNetworkManager, 1, delegate {
                    // The detail panel is rebuilt from the freshly loaded list rather than the
                    // submitted object, so it shows what the server actually stored.
                    var updatedChallenge = ChallengesList.GetChallenges().FirstOrDefault(x => x.Id == challenge.Id);
                    if (updatedChallenge != null)
                    {
                        ChallengeDetail.Init(updatedChallenge, this);
                    }
                    else
                    {
                        // If the challenge is no longer in the reloaded list, the detail panel is
                        // closed instead of showing stale data.
                        ChallengeDetail.Deinit();
                    }
                });
            }
            else
            {
                // if we didn't update the current challenge then refresh the list without updating challenge detail
                ChallengesList.Init(this, ChallengeNetworkManager, 1, null);
                ChallengeDetail.Deinit();
            }
        });
    }

    public void DidClickEditChallenge(Challenge challenge)
    {
        ChallengeCreate.Init(this, challenge);
    }

    // ChallengeDetail.IChallengeDetailDelegate
    public void DidClickDeleteChallenge(Challenge challenge)
    {
        DialoguePrompt.Init("Delete This Challange?", $"Are you sure you want to delete {challenge.DisplayName}",
            () =>
            {
                // soft delete challenge by setting "isDeleted" to true
                var blockId = $"{challenge.Id}.CHALLENGE.IsDeleted";
                // Only the IsDeleted field is written through a dotted block id, so the rest of
                // the challenge record is left as it was.
                var deleteDict = new Dictionary<string, object> {
                    {
                        "IsDeleted", true
                    }
                };
                ChallengeNetworkManager.SaveDataBlock(blockId, "CHALLENGES_Update", MiniJSON.Json.Serialize(deleteDict),
                    delegate(bool success, string message)
                    {
                        if (!success)
                        {
                            Debug.LogError(message);
                            return;
                        }
            
                        ChallengeCreate.Deinit();

                        // determine if we should set the challenge detail or not
                        if (ChallengeDetail.CurrentChallengeId() == challenge.Id)
                        {
                            // update the challenge detail if we refresh the list with the updated challenge
                            ChallengesList.Init(this, ChallengeNetworkManager, 1, delegate {
                                // After a soft delete the challenge may be absent from the
                                // reloaded list, in which case the detail panel is closed.
                                var updatedChallenge = ChallengesList.GetChallenges().FirstOrDefault(x => x.Id == challenge.Id);
                                if (updatedChallenge != null)
                                {
                                    ChallengeDetail.Init(updatedChallenge, this);
                                }
                                else
                                {
                                    ChallengeDetail.Deinit();
                                }
                            });
                        }
                        else
                        {
                            // if we didn't update the current challenge then refresh the list without updating challenge detail
                            ChallengesList.Init(this, ChallengeNetworkManager, 1, null);
                            ChallengeDetail.Deinit();
                        }
                    });
            });
    }

    public void DidClickAddReward(Challenge challenge)
    {
        // The reward prompt reuses SubmitChallenge, so a new reward is saved by resending the
        // whole challenge.
        AddRewardPrompt.Init(challenge, SubmitChallenge);
    }

    public void DidClickDeleteChallengeReward(Challenge challenge, ChallengeReward reward)
    {
        DialoguePrompt.Init("Delete Reward?",
            $"are you sure you want to delete reward released at game {reward.ReleaseAtGameWin}",
            () =>
            {
                // The challenge is resubmitted only when the reward was actually in the list;
                // Remove returns false otherwise and nothing is sent.
                if (challenge.GameMode.Rewards.Remove(reward))
                {
                    // send challenge update
                    SubmitChallenge(challenge);
                }
            });
    }
}
