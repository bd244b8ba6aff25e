using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// What one pass of the board matched: the runs of three or more found in rows and in columns,
/// and every gem the pass removed (matched gems plus those caught by stripes, bombs and blockers
/// next to a match). One move makes one result per cascade step.
/// </summary>
public class Match3Results {
    public List<MatchSet> _horizontals = new List<MatchSet>();
    public List<MatchSet> _verticals = new List<MatchSet>();
    public List<Match3Gem> _affectedGems = new List<Match3Gem>();

    /// <summary>0 for the pass made by the move itself, then 1, 2... for each cascade.</summary>
    public int _cascade;

    public IEnumerable<MatchSet> allSets { get { return _horizontals.Concat(_verticals); } }

    public IEnumerable<Match3Gem> affectedGems { get { return _affectedGems; } }

    public bool hasMatches { get { return _horizontals.Count > 0 || _verticals.Count > 0; } }
}

/// <summary>
/// One run of matching gems, in board order (left to right, or bottom to top).
/// </summary>
public class MatchSet {
    public List<Match3Gem> _gems = new List<Match3Gem>();
    public bool _isHorizontal;

    public MatchSet(bool isHorizontal) {
        _isHorizontal = isHorizontal;
    }

    public eGemType gemType { get { return _gems[0]._gemType; } }

    /// <summary>
    /// The middle of the run in world space, where the match effects are placed.
    /// </summary>
    public Vector3 center {
        get {
            Vector3 sum = Vector3.zero;
            foreach (Match3Gem gem in _gems) {
                sum += gem.rectTransform.position;
            }
            return _gems.Count > 0 ? sum / _gems.Count : sum;
        }
    }
}
