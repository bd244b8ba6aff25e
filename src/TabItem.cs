/*
 * Lets a tab button raise a selection event on click and swap its sprite to show whether it is the
 * active tab.
 */
using UnityEngine;
using UnityEngine.UI;

public class TabItem : MonoBehaviour
{
    public delegate void DidSelectTabItem();
    public event DidSelectTabItem DidSelectTabItemListeners;

    public void DidClickTab()
    {
        if (DidSelectTabItemListeners != null)
            DidSelectTabItemListeners();
    }

    public void setButtonState(bool isActive)
    {
        Button button = GetComponent<Button>();
        // The active tab shows the button's highlighted sprite and an inactive one shows its
        // disabled sprite; both come from the Button's sprite state.
        button.image.sprite = isActive ? button.spriteState.highlightedSprite : button.spriteState.disabledSprite;
    }
}
