/*
 * Abstract base for a metagame that consumes match-3 results; OnMoveStart clears the per-turn
 * result counter that subclasses may increment.
 */
using UnityEngine;

public abstract class Metagame : MonoBehaviour
{
    protected int _numResultsThisTurn;

    public abstract bool IsBusy();

    public abstract void HandleResults(Match3Results results);

    public virtual void Init()
    {
    }

    public virtual void OnMoveStart()
    {
        _numResultsThisTurn = 0;
    }

    public virtual void OnMoveEnd(bool doZoneProgress, bool countAsTurn)
    {
    }
}
