using System;
using UnityEngine;

/// <summary>
/// Lets an animation clip call back into code through an animation event.
/// </summary>
public class AnimationEventHandler : MonoBehaviour
{
    private Action doAction;
    public void SetAction(Action action)
    {
        doAction = action;
    }

    //To be used as animation event
    public void Do()
    {
        // Does nothing when no action has been set.
        doAction?.Invoke();
    }
}
