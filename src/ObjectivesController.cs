/*
 * Syncs the HUD objective slots with the current game's secondary incentives, matching the n-th
 * incentive to the n-th slot in the list. On each call, unset slots are initialized with the
 * remaining amount. Set slots are advanced, completed or lost, depending on progress and on
 * whether the game is over. Shutout incentives are judged by the away score, and their outcome is
 * written back into the incentive's xValue. With no incentives, the whole panel is hidden.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ObjectivesController : MonoBehaviour
{
    /// <summary>
    /// Must hold at least as many slots as there are incentives, in the same order; an index past
    /// the end throws.
    /// </summary>
    [SerializeField] private List<ObjectiveFeedback> Objectives = new List<ObjectiveFeedback>();
    
    public void UpdateProgressOfSecondaryIncentives(bool gameOver = false)
    {
        if (Game.currentGameInfo.secondaryIncentives.secondaryIncentives != null && Game.currentGameInfo.secondaryIncentives.secondaryIncentives.Count > 0 )
        {
            gameObject.SetActive(true);
            int incentivesIt = 0;
            
            foreach (Incentive incentive in Game.currentGameInfo.secondaryIncentives.secondaryIncentives)
            {                
                Sprite incentiveIcon = SpriteUtils.GetObjectiveSprite(incentive.type);
                
                int xThreshold = incentive.xThreshold;
                int xValue = incentive.xValue;
                // For example, threshold 5 and value 3 give 2 left, while value 7 gives 0 rather
                // than -2.
                int amount = (xThreshold >= xValue ) ? (xThreshold - xValue) : 0; //display the number left to finish incentive. Don't want to display the negative number of what's over
                
                // A slot's first call only initializes it, so progress is judged from the next
                // call on.
                if (Objectives[incentivesIt].IsSet)
                {
                    if (incentive.type == IncentiveType.GET_A_SHUTOUT)
                    {
                        if (gameOver)
                        {
                            // At game over, a zero away score completes the shutout, and xValue 1
                            // records the win.
                            if (Hockey.game.scoreInfo.awayScore == 0)
                            {
                                Objectives[incentivesIt].SetDone();
                                incentive.xValue = 1;
                            }
                            else
                            {
                                // xValue -1 marks a shutout already lost, so SetLost plays only
                                // once for it.
                                if ((incentive.xValue >= 0))
                                {
                                    Objectives[incentivesIt].SetLost();
                                    incentive.xValue = -1;
                                }
                            }
                        }
                        else
                        {
                            // Mid-game, the first away goal fails the shutout straight away.
                            if ((Hockey.game.scoreInfo.awayScore > 0) && (incentive.xValue >= 0))
                            {
                                Objectives[incentivesIt].SetLost();
                                incentive.xValue = -1;
                            }
                        }
                    }
                    else
                    {
                        // amount 0 means the threshold is reached; a nonzero Value means the done
                        // clip has not played yet, since SetDone zeroes it.
                        if (amount == 0)
                        {
                            if (Objectives[incentivesIt].Value != 0)
                            {
                                Objectives[incentivesIt].SetDone();
                            }
                        }
                        else if (gameOver)
                        {
                            // At game over, any amount still left counts as lost.
                            Objectives[incentivesIt].SetLost();
                        }
                        else
                        {
                            // Only a change in the remaining count plays the add clip; for
                            // example, Value 3 with amount 2 triggers it and stores 2.
                            if (Objectives[incentivesIt].Value != amount)
                            {
                                Objectives[incentivesIt].UpdateValue(amount);
                            }
                        }
                    }
                }
                else
                {
                    if (incentive.type == IncentiveType.GET_A_SHUTOUT)
                    {
                        // Shutouts pass 0, so no counter is shown for them.
                        Objectives[incentivesIt].Init(incentiveIcon, 0, incentive.type.ToString());
                    }
                    else
                    {
                        Objectives[incentivesIt].Init(incentiveIcon, amount, incentive.type.ToString());
                    }
                }
                // Advances in step with the incentive list so each incentive keeps the same slot.
                incentivesIt++;
            }
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
