/*
 * Relays its two public calls directly to the assigned ChallengeClassicGameMode's WinOrLose and
 * AddPoint methods.
 */
using UnityEngine;

public class ChallengeWinAnimCall : MonoBehaviour
{
    public ChallengeClassicGameMode parrentScript;
    
    public void StartAnim()
    {
        parrentScript.WinOrLose();
    }

    public void AddPoint()
    {
        parrentScript.AddPoint();
    }
}
