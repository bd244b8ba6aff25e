/*
 * Receives animation events from a player model and forwards them to the assigned
 * GoalieGamePlayer, skipping them when none is set.
 */
using UnityEngine;

public class PlayerAnimEventHandler : MonoBehaviour
{
    public GoalieGamePlayer _goalieGamePlayer;

    public void LaunchPuck()
    {
        if(_goalieGamePlayer != null)
        {
            _goalieGamePlayer.LaunchPuck();
        }
    }

    public void PuckOnSide(int side)
    {
        if(_goalieGamePlayer != null)
        {
            _goalieGamePlayer.PuckOnSide(side);
        }
    }
}
