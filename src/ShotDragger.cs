using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// This is a hack that wraps a class in the Shooting Minigame to handle 
/// making it a drag target.  EventSystems for UI Objects only support
/// MonoBehaviours, but we don't really want a ton of extra Monobehaviours
/// so used this proxy to make just the drag aspect a MonoBehaviour.
/// </summary>
public class ShotDragger : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public ShootingGame _shootingGame;

    /// <summary>
    /// Looks up the RectTransform on first access and caches it.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if (_rectTransform == null)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }

    public RectTransform _rectTransform;

    /// <summary>
    /// Each handler just forwards the UI drag event unchanged to the shooting game.
    /// </summary>
    public void OnBeginDrag(PointerEventData eventData)
    {
        _shootingGame.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        _shootingGame.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _shootingGame.OnEndDrag(eventData);
    }
}
