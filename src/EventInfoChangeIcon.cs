/*
 * Forwards ChangeIcon to the serialized EventInfoController, for example from a UI event.
 */
using UnityEngine;

public class EventInfoChangeIcon : MonoBehaviour
{
    [SerializeField]
    private EventInfoController Controller;

    public void ChangeIcon()
    {
        this.Controller.ChangeIcon();
    }
}
