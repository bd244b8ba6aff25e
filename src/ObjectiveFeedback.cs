/*
 * Drives one objective slot in the in-game HUD. Init fills the icon, counter and localized
 * description and shows the slot. After that, the controller calls UpdateValue, SetDone or
 * SetLost, and each of these plays a named clip on this object's Animation component. UpdateValue
 * changes Value without touching the labels, while SetValue copies Value into both labels. Tapping
 * the icon toggles a tooltip, and _isOpened keeps track of whether it is open.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class ObjectiveFeedback : MonoBehaviour
{
    /// <summary>
    /// Set true by Init; the controller uses it to choose between first-time setup and progress
    /// updates.
    /// </summary>
    public bool IsSet;
    /// <summary>
    /// Remaining count for the objective; it is 0 when no counter was set up or after SetDone.
    /// </summary>
    public int Value = 0;

    [SerializeField]
    private ObjectivesController _objectivesController;
    [SerializeField]
    private Image Icon;
    [SerializeField]
    private GameObject Counter;
    [SerializeField]
    private TextMeshProUGUI AmountText;
    [SerializeField]
    private TextMeshProUGUI AmountOutline;
    [SerializeField]
    private GameObject Check;
    [SerializeField]
    private GameObject Cross;
    [SerializeField]
    private Image Light;
    [SerializeField]
    private Animation _objectiveTooltipAnimation;
    [SerializeField]
    private Text _objectiveDescription;
    private bool _isOpened = false;
    [SerializeField]
    private GameObject Border;
    
    public void Init(Sprite icon, int value, string description)
    {
        Icon.sprite = icon;
        // A zero value leaves the counter hidden and Value unchanged, as for a shutout objective.
        if (value != 0)
        {
            Value = value;
            AmountText.text = "x" + value;
            AmountOutline.text = "x" + value;
            Counter.SetActive(true);
        }

        // The description key is formatted with the value as its only parameter, so a remaining
        // amount of 3 is inserted as 3.
        _objectiveDescription.text = LocalizationUtil.GetStringWithParams(description, new object[] {value});
        
        IsSet = true;
        gameObject.SetActive(true);
        if (Border != null)
        {
            Border.SetActive(true);
        }
        
    }

    public void UpdateValue(int newValue)
    {
        Value = newValue;

        // Requires an Animation component with an ObjectiveAdd clip on this same object.
        Animation animation = gameObject.GetComponent<Animation>();
        animation.Play("ObjectiveAdd");
    }

    public void SetValue()
    {
        AmountText.text = "x" + Value;
        AmountOutline.text = "x" + Value;
    }
    
    public void SetDone()
    {
        // Zeroing Value matters to the controller, which only calls SetDone while Value is
        // nonzero, so the done clip plays once.
        Value = 0;
        
        Animation animation = gameObject.GetComponent<Animation>();
        animation.Play("ObjectiveDone");
    }
    
    public void SetLost()
    {
        Animation animation = gameObject.GetComponent<Animation>();
        animation.Play("ObjectiveLost");
    }

    public void OnClickOnGameObjectivesIcon()
    {
        // Closing only plays the close clip, while opening reactivates the tooltip object first so
        // its clip can run.
        if (_isOpened)
        {
            _objectiveTooltipAnimation.Play("CloseInGameTooltip");
            _isOpened = false;
        }
        else
        {
            _objectiveTooltipAnimation.gameObject.SetActive(true);
            _objectiveTooltipAnimation.Play("OpenInGameTooltip");
            _isOpened = true;
        }
    }
}
