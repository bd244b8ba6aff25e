using System;
using System.Collections.Generic;

/// <summary>
/// Who may enter a challenge, and the gem fee of each entry: EntranceCost[n] is the fee of the
/// user's n+1th entry.
/// </summary>
[Serializable]
public class EntranceCriteria
{
    public int MinXp;
    public int MaxXp;
    public int MinLevel;
    public int MaxLevel;
    public List<int> EntranceCost = new List<int>();
}
