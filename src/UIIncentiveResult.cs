/*
 * Displays the win or loss result for an incentive reward and reports when that display has
 * finished. SetupIncentiveReward sets the reward icon, picks the win or loss sprite and glow
 * color, and stores isCompleted, which PlayAnimation and AnimationLength read later, so it must
 * run first. PlayAnimation starts the Animator through its Animate flag and runs it 1.5 times
 * faster for a loss. OnAnimationCompleteAction fires either when the animation completes or from
 * ShowImmdeiately.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIIncentiveResult : MonoBehaviour
{
    [SerializeField]
    private Image icon;
    [SerializeField]
    private Image resultIcon;
    [SerializeField]
    private Image resultGlow;
    [SerializeField]
    private Sprite winIcon;
    [SerializeField]
    private Sprite looseIcon;
    [SerializeField]
    private Color winColor;
    [SerializeField]
    private Color looseColor;

    public Action OnAnimationCompleteAction;

    private Animator _animator;
    private bool isCompleted;

    [SerializeField]
    private float animationLength = 1f;
    
    /// <summary>
    /// A loss reports 0.66 of the length to match the faster playback: with animationLength 1 it
    /// gives 0.66 seconds.
    /// </summary>
    public float AnimationLength { get { return animationLength * (isCompleted ? 1f : 0.66f); } }

    /// <summary>
    /// The Animator is looked up on first use and cached.
    /// </summary>
    private Animator animator
    {
        get
        {
            if (_animator == null)
            {
                animator = GetComponent<Animator>();
            }
            return _animator;
        }
        set
        {
            _animator = value;
        }
    }

    public void SetupIncentiveReward(Sprite icon, bool isCompleted)
    {
        this.icon.sprite = icon;
        this.isCompleted = isCompleted;
        if (isCompleted)
        {
            resultIcon.sprite = winIcon;
            resultGlow.color = winColor;
        }
        else
        {
            resultIcon.sprite = looseIcon;
            resultGlow.color = looseColor;
        }
    }

    //This function is triggerred via animation event 'VideoWatched'
    public void PlayAnimation()
    {
        animator.speed *= isCompleted ? 1f : 1.5f;
        animator.SetBool("Animate", true);
    }

    public void ShowImmdeiately(bool triggerOnAnimationComplete = true)
    {
        resultGlow.gameObject.SetActive(true);
        resultIcon.gameObject.SetActive(true);
        if (triggerOnAnimationComplete)
        {
            OnAnimationComplete();
        }
    }

    //This function is triggerred via animation event 'ResultShown'
    private void OnAnimationComplete()
    {
        if (OnAnimationCompleteAction != null)
        {
            OnAnimationCompleteAction();
        }
    }
}
