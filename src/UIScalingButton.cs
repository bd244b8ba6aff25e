/*
 * Holds a target size for a button; setting desiredSize also caches this object's RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScalingButton : MonoBehaviour
{
    protected RectTransform _rectTransform;
    protected Vector2 _desiredSize;

    public Vector2 desiredSize
    {
        set
        {
            _rectTransform = GetComponent<RectTransform>();
            _desiredSize = value;
        }
    }
}
