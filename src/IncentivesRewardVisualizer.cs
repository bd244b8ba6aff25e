/*
 * Lays out one result view per secondary incentive and plays the views in order, flying coins and
 * gems to the top strip for passed ones. Calls must come in order: AddIncentiveResult for each
 * incentive, which adds slot containers as needed, then SetUpIncentivesRewards, which builds the
 * views and fills the slots, then PlayRewardAnimations. The incentives and incentiveViews lists
 * grow in step, so index i refers to the same incentive in both.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IncentivesRewardVisualizer : MonoBehaviour
{
    [SerializeField]
    private GameObject incentiveSlot;
    [SerializeField]
    private Transform rewardsContainer;
    private List<UIIncentiveRewardSlots> incentiveSlots = new List<UIIncentiveRewardSlots>();
    [SerializeField]
    private GameObject incentivePrefab;

    //Animation
    public bool isAnimating { get { return animationCoroutine != null; } }
    /// <summary>
    /// Non-null while IncentivesAnimation runs; isAnimating reads it.
    /// </summary>
    private Coroutine animationCoroutine = null;

    //List
    private List<UIIncentiveResult> incentiveViews = new List<UIIncentiveResult>();
    private List<Incentive> incentives = new List<Incentive>();


    void Awake()
    {
        // The scene's template slot becomes slot 0 and stays hidden until SetUpIncentivesRewards
        // shows it.
        incentiveSlots.Add(incentiveSlot.GetComponent<UIIncentiveRewardSlots>());
        incentiveSlot.SetActive(false);
    }

    public void AddIncentiveResult(Incentive incentive)
    {
        incentives.Add(incentive);

        // Adds a container when the slots needed exceed those held. With SlotsPerSlotObject 3, the
        // fourth incentive gives ceil(4/3) = 2 > 1 and clones one.
        if(Mathf.CeilToInt((float)incentives.Count/UIIncentiveRewardSlots.SlotsPerSlotObject) > incentiveSlots.Count)
        {
            GameObject slots = Instantiate(incentiveSlot, rewardsContainer);
            incentiveSlots.Add(slots.GetComponent<UIIncentiveRewardSlots>());
        }
    }

    public void SetUpIncentivesRewards(bool applyMultiplier)
    {
        if (incentives.Count > 0)
        {
            float rewardMultiplier = 1f;
            if (applyMultiplier)
                rewardMultiplier = 1f;
            int slotIndex = 0;
            for (int i = 0; i < incentives.Count; i++)
            {
                // Incentives fill containers in order; with SlotsPerSlotObject 3, indexes 0 to 2
                // go to slot 0 and 3 to 5 to slot 1.
                slotIndex = Mathf.FloorToInt(i / UIIncentiveRewardSlots.SlotsPerSlotObject);
                UIIncentiveResult incentiveResult = CreateNewIncentiveView(i, incentiveSlots[slotIndex].rectTransform, rewardMultiplier);
                incentiveSlots[slotIndex].AddToSlots(incentiveResult.transform);
            }
            foreach (var slot in incentiveSlots)
            {
                slot.gameObject.SetActive(true);
                slot.Attach();
            }
        }
        else
        {
            // With no incentives every container, the template included, stays hidden.
            foreach (var slot in incentiveSlots)
            {
                slot.gameObject.SetActive(false);
            }
        }
    }

    public void PlayRewardAnimations(float delay = 0f)
    {
        // A second call while an animation runs is ignored.
        if (animationCoroutine == null)
            animationCoroutine = StartCoroutine(IncentivesAnimation(delay));
    }

    private UIIncentiveResult CreateNewIncentiveView(int incentiveIndex, RectTransform cashAnimationStartPoint, float rewardMultiplier = 1f)
    {
        GameObject clone = Instantiate(incentivePrefab);									
        UIIncentiveResult ir = clone.GetComponent<UIIncentiveResult>();
        int xthresh = incentives[incentiveIndex].xThreshold;
        int xval = incentives[incentiveIndex].xValue;
        // Passed when xValue is at least xThreshold, the same test CalculateIncentivesResults
        // uses.
        bool pass = (xthresh - xval <= 0);
        ir.SetupIncentiveReward(SpriteUtils.GetObjectiveSprite(incentives[incentiveIndex].type), pass);
        if (pass && Game.gameOverScreen != null)
        {            
            // Cash flights start only when this view's animation completes, from its container's
            // position converted into the rewards container's space.
            ir.OnAnimationCompleteAction += () =>
            {
                RectTransform animationTarget = rewardsContainer.gameObject.GetComponent<RectTransform>();
                var roiLocalPosition = MathUtil.SwitchToRectTransform(cashAnimationStartPoint, animationTarget);
                if (incentives[incentiveIndex].coinsReward > 0)
                {
                    Game.gameOverScreen.rewardMovement.MoveCashTo(CashType.Coins, () =>
                    {
                        // The strip changes by the reward times rewardMultiplier, rounded to an
                        // int.
                        Game.TopStrip.ChangeCash(CashType.Coins, Mathf.RoundToInt(incentives[incentiveIndex].coinsReward * rewardMultiplier));
                    }, roiLocalPosition);
                }
                if (incentives[incentiveIndex].gemsReward > 0)
                {
                    Game.gameOverScreen.rewardMovement.MoveCashTo(CashType.Gems, () =>
                    {
                        Game.TopStrip.ChangeCash(CashType.Gems, Mathf.RoundToInt(incentives[incentiveIndex].gemsReward * rewardMultiplier));
                    }, roiLocalPosition);
                }
                    
                
            };
        }
        incentiveViews.Add(ir);
        return ir;
    }



    private IEnumerator IncentivesAnimation(float delay = 0f)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        for (int i = 0; i < incentiveViews.Count; i++)
        {
            incentiveViews[i].PlayAnimation();
            float waitTime;
            if (Game.gameOverScreen != null)
            {
                // A view with cash waits an extra CashMovingTime so its flight lands before the
                // next view starts.
                if (incentives[i].coinsReward > 0 || incentives[i].gemsReward > 0)
                {
                    waitTime = incentiveViews[i].AnimationLength + Game.gameOverScreen.rewardMovement.CashMovingTime;
                }
                else
                {
                    waitTime = incentiveViews[i].AnimationLength;
                }
            }
            else
            {
                waitTime = incentiveViews[i].AnimationLength;
            }
            yield return new WaitForSeconds(waitTime);
        }
        // Cleared at the end so PlayRewardAnimations can run the sequence again.
        animationCoroutine = null;
    }
}
