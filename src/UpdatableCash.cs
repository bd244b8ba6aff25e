/*
 * Shows a currency amount in a label and animates it toward a new value. AddValue and
 * DecreaseValue compute a clamped target, snap any running animation to its own target and stop
 * it, then start AnimateValueByDuration, which interpolates the shown amount every frame and ends
 * by setting the exact target. The Amount property is the one place the label is written, and
 * subclasses override it to drive other visuals.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class UpdatableCash : MonoBehaviour
{
    [SerializeField]
    protected Text amountLabel;

    [SerializeField]
    protected Image cashImage;

    [SerializeField]
    protected CashType cashType;

    protected int amount;
    protected int expectedAmount;

    protected Coroutine coroutine;
    /// <summary>
    /// Snaps the amount to the running animation's target; InterruptionCheck calls it only while a
    /// coroutine is recorded.
    /// </summary>
    protected Action OnInterrupt;

    [Tooltip("Animation time will be 50% for small cash change values [absolute is less than Element 0], 100% for middle values [1], and 150% for values greater than [1]")]
    [SerializeField]
    protected int[] animationAmountThresholds = { 100, 1000 };

    [SerializeField]
    protected float baseAnimationTime = 1f;

    protected virtual int Amount
    {
        get
        {
            return amount;
        }
        set
        {
            amount = value;
            amountLabel.text = amount.ToString();
        }
    }

    public Sprite CashSprite
    {
        get
        {
            return cashImage.sprite;
        }
    }

    public RectTransform rectTransform
    {
        get
        {
            return cashImage.rectTransform;
        }
    }

    public CashType CashType
    {
        get
        {
            return cashType;
        }
    }

    public void SetAmount(int amount)
    {
        Amount = amount;
    }

    public void AddValue(int value, Action OnAdded = null, int maxAmount = -1, float delay = 0f, float animationDuration = -1)
    {
        if (value < 0)
        {
            Debug.LogError("AddValue method recieved a negative value! Probably something went wrong!");
        }
        // Must run before the target is counted and OnInterrupt is replaced, so the earlier
        // animation finishes at its own target.
        InterruptionCheck();
        expectedAmount = amount + value;

        // A maxAmount of 0 or less means no cap. Example: 90 plus 20 with a cap of 100 targets
        // 100.
        if (maxAmount > 0 && expectedAmount > maxAmount)
        {
            expectedAmount = maxAmount;
        }

        OnInterrupt = () =>
        {
            SetAmount(expectedAmount);
        };

        if (animationDuration >= 0)
        {
            coroutine = StartCoroutine(AnimateValueByDuration(expectedAmount, amount, animationDuration, delay));
        }
        else
        {
            coroutine = StartCoroutine(AnimateValueByDuration(expectedAmount, amount, GetScaledAnimationDuration(value), delay));
        }
    }

    public void DecreaseValue(int value, Action OnDecreased = null, int minAmount = 0, float delay = 0f, float animationDuration = -1)
    {
        InterruptionCheck();
        // The sign of value is ignored: both -30 and 30 lower the amount by 30. Example: 50 minus
        // 80 gives -30, raised to the default minimum of 0.
        if (value < 0)
        {
            expectedAmount = amount + value;
        }
        else
        {
            expectedAmount = amount - value;
        }
        if (expectedAmount < minAmount)
        {
            expectedAmount = minAmount;
        }

        OnInterrupt = () =>
        {
            SetAmount(expectedAmount);
        };

        if (animationDuration >= 0)
        {
            coroutine = StartCoroutine(AnimateValueByDuration(expectedAmount, amount, animationDuration, delay));
        }
        else
        {
            coroutine = StartCoroutine(AnimateValueByDuration(expectedAmount, amount, GetScaledAnimationDuration(value), delay));
        }
    }

    /// <summary>
    /// Does nothing once an animation has ended, because EnsureAmount clears coroutine; an
    /// OnInterrupt left from a finished animation is then never called.
    /// </summary>
    protected void InterruptionCheck()
    {
        if (coroutine != null)
        {
            if (OnInterrupt != null)
            {
                OnInterrupt();
                OnInterrupt = null;
            }
            StopCoroutine(coroutine);
            coroutine = null;
        }
    }

    /// <summary>
    /// Example with thresholds 100 and 1000 and base 1: a change of 50 takes 0.5 s, 500 takes 1 s,
    /// 5000 takes 1.5 s; negative changes are scaled by their size. The array needs at least two
    /// entries.
    /// </summary>
    protected float GetScaledAnimationDuration(int value)
    {
        value = Mathf.Abs(value);
        if (value < animationAmountThresholds[0])
        {
            return baseAnimationTime * 0.5f;
        }
        if (value < animationAmountThresholds[1])
        {
            return baseAnimationTime;
        }
        return baseAnimationTime * 1.5f;
    }

    protected IEnumerator AnimateValue(int expected, int startAmount, float delay = 0f, Action OnComplete = null)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        int sign = (int)Mathf.Sign(expected - startAmount);
        // The loop runs only while the target is above the shown amount, so this coroutine counts
        // upward by about 100 per second of frame time; any other case goes straight to the exact
        // target.
        while (expected > Amount)
        {
            Amount += ((int)(Time.deltaTime * 100f)) * sign;
            yield return new WaitForEndOfFrame();
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
        EnsureAmount(expected);
    }

    protected IEnumerator AnimateValueByDuration(int expected, int startAmount, float duration, float delay = 0f, Action OnComplete = null)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        float time = 0;
        while (time <= duration)
        {
            time += Time.deltaTime;
            // Mathf.Lerp clamps its factor to 0..1, so no frame overshoots: from 100 to 200 over 1
            // s, 0.25 s in shows 125. A zero duration gives an infinite factor, clamped to 1, and
            // ends after one frame.
            Amount = (int)Mathf.Lerp(startAmount, expected, time / duration);
            yield return new WaitForEndOfFrame();
        }
        if (OnComplete != null)
        {
            OnComplete();
        }
        EnsureAmount(expected);
    }

    protected void EnsureAmount(int expected)
    {
        // Setting the exact target covers rounding down by the int cast, and clearing coroutine
        // marks the animation finished for InterruptionCheck.
        Amount = expected;
        coroutine = null;
    }

}
