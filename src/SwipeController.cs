/*
 * Turns mouse drags and the first touch into left or right swipe notifications, only while
 * Game.mainScreen exists and has SwipeEnabled set. Update clears the one-frame flags, records the
 * start point on press, and while the press is held measures the offset from that start. Once the
 * offset is longer than 125 units and more horizontal than vertical, it sets the matching flag,
 * invokes the delegate and calls Reset, which ends the drag, so one press yields at most one
 * swipe.
 */
using UnityEngine;

/// <summary>
/// Horizontal swipe detection, also while the finger keeps moving
/// </summary>
public class SwipeController : MonoBehaviour {

    private bool _tap;
    private bool _swipeLeft;
    private bool _swipeRight;
    private bool _isDragging;
    private Vector2 _startTouch;
    private Vector2 _swipeDelta;

    public delegate void SwipeEvent();
    public SwipeEvent _swipeEvent;

    public delegate void SwipeLeftEvent(bool swipeLeft);
    public SwipeLeftEvent _swipeLeftEvent;

    public delegate void SwipeRightEvent(bool swipeRight);
    public SwipeLeftEvent _swipeRightEvent;

    private void Update()
    {
        if (Game.mainScreen != null && Game.mainScreen.SwipeEnabled) {
            // The flags are cleared every frame, so SwipeLeft and SwipeRight are true only during
            // the frame the swipe fired.
            _tap = _swipeLeft = _swipeRight = false;

            #region Standalone Inputs

            if (Input.GetMouseButtonDown(0))
            {
                _tap = true;
                _startTouch = Input.mousePosition;
                _isDragging = true;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                _isDragging = false;
                Reset();
            }

            #endregion

            #region Mobile Inputs

            // Touch is read after the mouse, so in a frame where both start a press the touch
            // position becomes the start point.
            if (Input.touches.Length > 0)
            {
                if (Input.touches[0].phase == TouchPhase.Began)
                {
                    _tap = true;
                    _startTouch = Input.touches[0].position;
                    _isDragging = true;
                }
                else if (Input.touches[0].phase == TouchPhase.Ended || Input.touches[0].phase == TouchPhase.Canceled)
                {
                    _isDragging = false;
                    Reset();
                }
            }

            #endregion

            // Check if the distance between the input and its start is greater than the minimum swipe distance
            _swipeDelta = Vector2.zero;
            if (_isDragging)
            {
                if (Input.touches.Length > 0)
                {
                    _swipeDelta = Input.touches[0].position - _startTouch;
                }
                else if (Input.GetMouseButton(0))
                {
                    _swipeDelta = (Vector2)Input.mousePosition - _startTouch;
                }
            }

            // For a delta of (-130, 40) the length is about 136 and x dominates and is negative,
            // so a left swipe fires; a mostly vertical delta such as (30, -130) fires nothing but
            // still resets, which ends the drag.
            if (_swipeDelta.magnitude > 125)
            {
                // Which direction should the swipe go along
                float x = _swipeDelta.x;
                float y = _swipeDelta.y;
                if (Mathf.Abs(x) > Mathf.Abs(y))
                {
                    if (x < 0)
                    {
                        _swipeLeft = true;
                        if (_swipeLeftEvent != null)
                        {
                            _swipeLeftEvent(true);
                        }
                    }
                    else
                    {
                        _swipeRight = true;
                        if (_swipeRightEvent != null)
                        {
                            _swipeRightEvent(false);
                        }
                    }
                }

                Reset();
            }
        }
    }

    private void Reset()
    {
        _startTouch = new Vector2(0, 0);
        _swipeDelta = new Vector2(0, 0);
        _isDragging = false;
    }

    public Vector2 SwipeDelta { get { return _swipeDelta; } }
    public bool SwipeLeft { get { return _swipeLeft; } }
    public bool SwipeRight { get { return _swipeRight; } }
}
