using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out board gems. A gem that was switched off (destroyed or replaced) goes back to the
/// pool by itself, and the next request reuses it; the pool grows from the prefab when every gem
/// is in use. All bonus types share the one prefab: Match3Gem.UpdateAppearance draws the bonus.
/// </summary>
public class Match3GemPooler : MonoBehaviour {
    public GameObject _gemPrefab;

    [Tooltip("Where new gems are parented; the board's own transform if empty.")]
    public Transform _gemParent;

    public int _numToCache = 0;

    protected List<Match3Gem> _gems = new List<Match3Gem>();

    protected static Match3GemPooler _instance;

    public static Match3GemPooler Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<Match3GemPooler>();
            }
            return _instance;
        }
    }

    protected void Awake() {
        _instance = this;
        for (int i = 0; i < _numToCache; i++) {
            CreateGem().gameObject.SetActive(false);
        }
    }

    protected void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }

    /// <summary>
    /// The gem comes back as it was left: the caller activates it and sets its type, bonus and
    /// board slot (Match3Gem.SetUpNewGem).
    /// </summary>
    public Match3Gem GetGemFromPool(eGemBonusType bonusType) {
        _gems.RemoveAll(g => g == null);
        foreach (Match3Gem gem in _gems) {
            if (!gem.gameObject.activeSelf) {
                return gem;
            }
        }
        return CreateGem();
    }

    protected Match3Gem CreateGem() {
        GameObject obj = Instantiate(_gemPrefab, _gemParent != null ? _gemParent : transform);
        obj.transform.localScale = Vector3.one;
        Match3Gem gem = obj.GetComponent<Match3Gem>();
        _gems.Add(gem);
        return gem;
    }
}
