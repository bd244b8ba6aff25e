using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out the board's particle effects by BoardVFX key. The caller activates, places and tints
/// the effect; the pool switches it off again after _lifetime seconds and then reuses it.
/// </summary>
public class VFXObjectPooler : MonoBehaviour {
    [Serializable]
    public class VFXPrefab {
        public BoardVFX key;
        public GameObject prefab;
    }

    public List<VFXPrefab> _prefabs = new List<VFXPrefab>();

    public float _lifetime = 1.5f;

    protected Dictionary<BoardVFX, List<ParticleColorChanger>> _pools = new Dictionary<BoardVFX, List<ParticleColorChanger>>();

    // Counts each hand-out, so an old timer does not switch off an effect that was handed out again.
    protected Dictionary<ParticleColorChanger, int> _handOuts = new Dictionary<ParticleColorChanger, int>();

    protected static VFXObjectPooler _instance;

    public static VFXObjectPooler Instance {
        get {
            if (_instance == null) {
                _instance = FindObjectOfType<VFXObjectPooler>();
            }
            return _instance;
        }
    }

    protected void Awake() {
        _instance = this;
    }

    protected void OnDestroy() {
        if (_instance == this) {
            _instance = null;
        }
    }

    public ParticleColorChanger GetParticleFromPool(BoardVFX key) {
        if (!_pools.TryGetValue(key, out List<ParticleColorChanger> pool)) {
            pool = new List<ParticleColorChanger>();
            _pools.Add(key, pool);
        }
        pool.RemoveAll(p => p == null);

        ParticleColorChanger particle = pool.Find(p => !p.gameObject.activeSelf);
        if (particle == null) {
            particle = CreateParticle(key, pool);
            pool.Add(particle);
        }
        _handOuts.TryGetValue(particle, out int handOut);
        _handOuts[particle] = ++handOut;
        StartCoroutine(ReturnLater(particle, handOut));
        return particle;
    }

    /// <summary>
    /// A key with no prefab still gets an (empty) effect, with the Canvas the callers sort it by,
    /// so a missing effect never stops the game.
    /// </summary>
    protected ParticleColorChanger CreateParticle(BoardVFX key, List<ParticleColorChanger> pool) {
        VFXPrefab entry = _prefabs.Find(p => p.key == key && p.prefab != null);
        GameObject obj;
        if (entry != null) {
            obj = Instantiate(entry.prefab, transform);
        } else {
            if (pool.Count == 0) {
                Debug.LogWarning("VFXObjectPooler: no prefab for " + key);
            }
            obj = new GameObject("VFX_" + key);
            obj.transform.SetParent(transform);
            obj.AddComponent<Canvas>();
        }
        obj.SetActive(false);
        ParticleColorChanger particle = obj.GetComponent<ParticleColorChanger>();
        if (particle == null) {
            particle = obj.AddComponent<ParticleColorChanger>();
        }
        return particle;
    }

    protected IEnumerator ReturnLater(ParticleColorChanger particle, int handOut) {
        yield return new WaitForSeconds(_lifetime);
        if (particle != null && _handOuts[particle] == handOut) {
            particle.gameObject.SetActive(false);
            particle.transform.SetParent(transform);
        }
    }
}
