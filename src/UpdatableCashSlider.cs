/*
 * Extends the animated amount display with a slider: each write to Amount also moves the slider,
 * recolors its fill and appends the maximum to the label.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UpdatableCashSlider : UpdatableCash
{
    [SerializeField] protected Slider slider;
    [SerializeField] protected Image sliderFillImage;
    [SerializeField] protected Text secondaryText;

    public Action OnMaxValueReachedEvent;

    public Color sliderProgressColor = new Color(0f, 0.43f, 1f, 1f);
    public Color sliderFullColor = new Color(0.5f, 0.95f, 0f, 1f);

    protected string fillNeeded = string.Empty;

    protected override int Amount
    {
        get
        {
            return amount;
        }
        set
        {
            amount = value;
            if (slider != null)
            {
                slider.value = amount;
                // Slider.value is clamped to maxValue, so any amount at or over the maximum counts
                // as full, and the event fires on every such write, including each frame of an
                // animation.
                if (slider.value >= slider.maxValue)
                {
                    sliderFillImage.color = sliderFullColor;

                    if (OnMaxValueReachedEvent != null)
                    {
                        OnMaxValueReachedEvent();
                    }
                }
                else
                {
                    sliderFillImage.color = sliderProgressColor;
                }
                // Example: amount 40 with maximum 100 shows "40/100"; without a slider the suffix
                // stays empty.
                fillNeeded = "/" + slider.maxValue;
            }
            if (amountLabel == null)
            {
                Debug.LogError("Label bug detected for " + gameObject.name);
                // Recovers the label from a child Text named LevelTextReference.
                Text[] texts = GetComponentsInChildren<Text>();
                for (int i = 0; i < texts.Length; i++)
                {
                    if (texts[i].name.Equals("LevelTextReference"))
                    {
                        amountLabel = texts[i];
                        break;
                    }
                }
            }
            amountLabel.text = amount.ToString() + fillNeeded;
        }
    }

    public void UpdateSliderMaxValue(float maxValue)
    {
        if (slider != null)
        {
            // The label is not refreshed here; the new maximum appears on the next Amount write.
            slider.maxValue = maxValue;
        }
    }

    public void UpdateSecondaryText(string newText)
    {
        if (secondaryText != null)
        {
            secondaryText.text = newText;
        }
    }
}
